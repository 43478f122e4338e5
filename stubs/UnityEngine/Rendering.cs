// Stand-in for the Unity engine: renderers, meshes, materials, textures, lights, particles (values kept, nothing drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps renderer, mesh, material, light and particle values so they read back, but draws
    /// nothing; Renderer.bounds is the world box around the MeshFilter mesh's corners, or a zero
    /// box at the position.
    /// </summary>
    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        [NonSerialized] bool instanced;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public Bounds bounds => WorldBounds();

        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set { mats = mats.Length > 0 ? (Material[])mats.Clone() : new Material[1]; mats[0] = value; instanced = false; }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])mats.Clone();
            set { mats = value == null ? new Material[0] : (Material[])value.Clone(); instanced = false; }
        }

        public Material material { get { Instance(); return sharedMaterial; } set { sharedMaterial = value; instanced = true; } }

        void Instance()
        {
            if (instanced) return;
            instanced = true;
            for (int i = 0; i < mats.Length; i++)
                if (mats[i] != null) mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)" };
        }

        internal virtual Bounds WorldBounds()
        {
            var mesh = GetComponent<MeshFilter>()?.sharedMesh;
            if (mesh == null) return new Bounds(transform.position, Vector3.zero);
            Vector3 min = mesh.bounds.min, max = mesh.bounds.max;
            var b = new Bounds(transform.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
            return b;
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        Vector2[] uv0 = new Vector2[0], uv1 = new Vector2[0];
        Color32[] cols = new Color32[0];
        int[] tris = new int[0];

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

        public Vector3[] vertices { get => Copy(verts); set => verts = Copy(value); }
        public Vector2[] uv { get => Copy(uv0); set => uv0 = Copy(value); }
        public Vector2[] uv2 { get => Copy(uv1); set => uv1 = Copy(value); }
        public int[] triangles { get => Copy(tris); set => tris = Copy(value); }
        public int vertexCount => verts.Length;
        public Bounds bounds { get; set; }

        public Color32[] colors32 { get => Copy(cols); set => cols = Copy(value); }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (var v in verts)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void Clear() { verts = new Vector3[0]; uv0 = new Vector2[0]; uv1 = new Vector2[0]; cols = new Color32[0]; tris = new int[0]; }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
            return id;
        }

        /// <summary>
        /// Unknown names get a new shader here, while Unity's Shader.Find returns null for a shader
        /// it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { _name = name };
            return s;
        }
    }

    public class Material : Object
    {
        Dictionary<int, object> props = new Dictionary<int, object>();
        static readonly int ColorId = Shader.PropertyToID("_Color"), TexId = Shader.PropertyToID("_MainTex"), STId = Shader.PropertyToID("_MainTex_ST");

        /// <summary>
        /// The shader argument is ignored and no shader is kept, unlike Unity, where the material
        /// uses that shader.
        /// </summary>
        public Material(Shader shader) { }
        public Material(Material source)
        {
            props = new Dictionary<int, object>(source.props);
            _name = source._name;
        }

        internal override Object CloneAsset() => new Material(this);

        T Get<T>(int id, T fallback) => props.TryGetValue(id, out var v) && v is T t ? t : fallback;

        public Color color { get => Get(ColorId, default(Color)); set => props[ColorId] = value; }
        public Texture mainTexture { get => Get<Texture>(TexId, null); set => SetTexture(TexId, value); }
        Vector4 ST => Get(STId, new Vector4(1, 1, 0, 0));
        public Vector2 mainTextureScale { get => new Vector2(ST.x, ST.y); set => SetVector(STId, new Vector4(value.x, value.y, ST.z, ST.w)); }
        public Vector2 mainTextureOffset { get => new Vector2(ST.z, ST.w); set => SetVector(STId, new Vector4(ST.x, ST.y, value.x, value.y)); }

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => props.ContainsKey(nameID);
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => props[nameID] = value;
        public float GetFloat(string name) => Get(Shader.PropertyToID(name), 0f);
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => props[nameID] = value;
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => props[nameID] = value;
        public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name), null);
    }

    public class Texture : Object { }

    public sealed class Texture2D : Texture
    {
        /// <summary>
        /// Width and height are ignored here; Unity allocates a texture of that size.
        /// </summary>
        public Texture2D(int width, int height) { }
    }

    public class RenderTexture : Texture { }

    public enum LineAlignment { View, TransformZ }
    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];

        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public bool loop { get; set; }
        public bool useWorldSpace { get; set; } = true;
        public LineAlignment alignment { get; set; }
        public LineTextureMode textureMode { get; set; }

        public void SetVertexCount(int count) => positionCount = count;
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, points, Math.Min(positions.Length, points.Length));

        internal override Bounds WorldBounds()
        {
            if (points.Length == 0) return new Bounds(transform.position, Vector3.zero);
            var b = new Bounds(useWorldSpace ? points[0] : transform.TransformPoint(points[0]), Vector3.zero);
            foreach (var p in points) b.Encapsulate(useWorldSpace ? p : transform.TransformPoint(p));
            return b;
        }
    }

    public enum LightType { Spot, Directional, Point, Area }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightType type { get; set; } = LightType.Point;
    }

    public static class RenderSettings
    {
        public static Rendering.AmbientMode ambientMode { get; set; }
        public static Color ambientLight { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
    }

    public sealed class ParticleSystem : Component
    {
        Particle[] live = new Particle[0];

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, live.Length);
            Array.Copy(live, particles, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            live = new Particle[size];
            Array.Copy(particles, live, size);
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
        }
    }
}
