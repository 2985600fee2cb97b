// Stand-in for the Unity engine (UnityEngine): renderers, materials, sprites and meshes as plain data (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    [BlankPlaceholder]
    public class Renderer : Component
    {
        Material current;

        /// <summary>The renderer's own material: made on first access, and copied again when it is one that another
        /// renderer owns (a prefab's, or one shared with an Instantiate copy).</summary>
        public Material material
        {
            get
            {
                if (current is null || !ReferenceEquals(current.owner, this)) current = new Material(current, this);
                return current;
            }
            set => current = value;
        }
    }

    [BlankPlaceholder]
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    [BlankPlaceholder]
    public class SkinnedMeshRenderer : Renderer
    {
        /// <summary>Nothing is drawn, so the shape weight goes nowhere.</summary>
        public void SetBlendShapeWeight(int index, float value) { }
    }

    [BlankPlaceholder]
    public class LineRenderer : Renderer
    {
        /// <summary>Nothing is drawn, so the point goes nowhere.</summary>
        public void SetPosition(int index, Vector3 position) { }
    }

    public class Material : Object
    {
        internal Renderer owner;
        Dictionary<string, float> floats = new Dictionary<string, float>();

        public Color color { get; set; } = Color.white;
        public int renderQueue { get; set; } = 2000;

        public Material() { }
        public Material(Material source) : this(source, null) { }

        internal Material(Material source, Renderer owner)
        {
            this.owner = owner;
            name = (source is null ? "Default-Material" : source.name) + " (Instance)";
            if (source is null) return;
            color = source.color;
            renderQueue = source.renderQueue;
            floats = new Dictionary<string, float>(source.floats);
        }

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
    }

    public class Sprite : Object { }

    public class Mesh : Object
    {
        internal MeshFilter owner;
        public Bounds bounds { get; set; }
    }

    [BlankPlaceholder]
    public class MeshFilter : Component
    {
        Mesh current;

        /// <summary>The filter's own mesh: made on first access, copied when another filter owns it.</summary>
        public Mesh mesh
        {
            get
            {
                if (current is null || !ReferenceEquals(current.owner, this))
                    current = new Mesh { owner = this, name = current?.name, bounds = current is null ? default : current.bounds };
                return current;
            }
        }
    }
}
