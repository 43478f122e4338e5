// Stand-in for the Unity engine: Camera (settings kept; world/viewport/screen conversions on a 1920x1080 screen).
using System;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum TransparencySortMode { Default, Perspective, Orthographic, CustomAxis }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        /// <summary>
        /// Read-only here and always the screen's ratio; in Unity aspect can also be set.
        /// </summary>
        public float aspect => (float)Screen.width / Screen.height;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; }
        /// <summary>
        /// Only stored in this stub and never used by the conversions below, unlike Unity, where
        /// setting it changes how the camera projects.
        /// </summary>
        public Matrix4x4 projectionMatrix { get; set; }
        public TransparencySortMode transparencySortMode { get; set; }
        public Vector3 transparencySortAxis { get; set; }
        public Rendering.OpaqueSortMode opaqueSortMode { get; set; }

        public static Camera main => EngineHost.FindAll<Camera>(false).Find(c => c.enabled && c.CompareTag("MainCamera"));

        Vector2 HalfSize(float z)
        {
            float h = orthographic ? orthographicSize : MathF.Tan(fieldOfView * MathF.PI / 360f) * z;
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var h = HalfSize(l.z);
            return new Vector3(0.5f + l.x / (2 * h.x), 0.5f + l.y / (2 * h.y), l.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var h = HalfSize(position.z);
            return transform.position + transform.rotation * new Vector3((position.x - 0.5f) * 2 * h.x, (position.y - 0.5f) * 2 * h.y, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        public Ray ViewportPointToRay(Vector3 position)
        {
            var o = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(o, orthographic ? transform.forward : (o - transform.position).normalized);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum OpaqueSortMode { Default, FrontToBack, NoDistanceSort }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
}
