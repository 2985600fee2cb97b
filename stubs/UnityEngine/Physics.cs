// Stand-in for the Unity engine (UnityEngine): colliders as box and sphere bounds, and ray casts against them.
using System;

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    // Bounds are axis-aligned, from the transform's world position and lossy scale (rotation is not applied).
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public abstract Bounds bounds { get; }

        // Distance along the ray to the entry point, or -1 when the ray misses (or starts inside).
        internal virtual float Intersect(Ray ray)
        {
            Bounds b = bounds;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i], lo = b.min[i], hi = b.max[i];
                if (Math.Abs(d) < 1e-8f)
                {
                    if (o < lo || o > hi) return -1;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
            }
            return tMax >= tMin && tMin >= 0 ? tMin : -1;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds
        {
            get
            {
                Vector3 s = Vector3.Scale(size, transform.lossyScale);
                return new Bounds(transform.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
            }
        }
    }

    public class SphereCollider : Collider
    {
        /// <summary>
        /// Fixed at Unity's default of 0.5 in this stub, unlike Unity, where the radius is a
        /// property that code can set; this stub also has no center offset, so the sphere always
        /// sits at the transform's world position.
        /// </summary>
        const float radius = 0.5f;

        float WorldRadius
        {
            get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); }
        }

        public override Bounds bounds => new Bounds(transform.position, Vector3.one * (2 * WorldRadius));

        internal override float Intersect(Ray ray)
        {
            Vector3 oc = ray.origin - transform.position;
            float r = WorldRadius, b = Vector3.Dot(oc, ray.direction), c = oc.sqrMagnitude - r * r;
            float disc = b * b - c;
            if (disc < 0 || c < 0) return -1;
            float t = -b - (float)Math.Sqrt(disc);
            return t >= 0 ? t : -1;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity);

        // Tests every enabled collider on an active object; the nearest hit wins.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            float best = float.PositiveInfinity;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || !c.gameObject.activeInHierarchy) continue;
                float t = c.Intersect(ray);
                if (t < 0 || t > maxDistance || t >= best) continue;
                best = t;
                hitInfo = new RaycastHit { collider = c };
            }
            return hitInfo.collider != null;
        }
    }
}
