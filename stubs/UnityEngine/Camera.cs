// Stand-in for the Unity engine (UnityEngine): the camera's projection (plain math, no drawing) and the screen size.
using System;

namespace UnityEngine
{
    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static int sleepTimeout { get; set; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    // Looks along its transform's forward axis; perspective with a vertical fieldOfView, or orthographic with
    // orthographicSize (half the view height). The screen is Screen.width x Screen.height pixels, origin bottom left.
    [BlankPlaceholder]
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;

        // The enabled camera on an active object tagged MainCamera, else the first enabled camera.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                {
                    if (!c.enabled || !c.gameObject.activeInHierarchy) continue;
                    if (c.CompareTag("MainCamera")) return c;
                    if (first == null) first = c;
                }
                return first;
            }
        }

        float Aspect => (float)Screen.width / Screen.height;
        float HalfHeightAt1 => (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        public Ray ScreenPointToRay(Vector3 position)
        {
            float nx = position.x / Screen.width * 2 - 1, ny = position.y / Screen.height * 2 - 1;
            Transform t = transform;
            if (orthographic)
            {
                Vector3 origin = t.position + t.rotation * new Vector3(nx * orthographicSize * Aspect, ny * orthographicSize, 0);
                return new Ray(origin, t.forward);
            }
            float h = HalfHeightAt1;
            return new Ray(t.position, t.rotation * new Vector3(nx * h * Aspect, ny * h, 1));
        }

        // x, y in pixels; z is the distance in front of the camera along its forward axis.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float nx, ny;
            if (orthographic)
            {
                nx = local.x / (orthographicSize * Aspect);
                ny = local.y / orthographicSize;
            }
            else
            {
                float h = HalfHeightAt1;
                nx = local.x / (local.z * h * Aspect);
                ny = local.y / (local.z * h);
            }
            return new Vector3((nx + 1) / 2 * Screen.width, (ny + 1) / 2 * Screen.height, local.z);
        }

        // Camera space as the engine has it: x right, y up, looking down -z.
        public Matrix4x4 worldToCameraMatrix =>
            Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;
    }
}
