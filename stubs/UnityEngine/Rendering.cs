// Stand-in for Unity's renderers, materials, meshes, lights, particles, GUITexture/GUIText, GL and Graphics: state without drawing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[1];

        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set
            {
                if (sharedMaterials.Length == 0) sharedMaterials = new Material[1];
                sharedMaterials[0] = value;
            }
        }

        /// <summary>This renderer's own copy of its shared material, made on the first read and kept.</summary>
        public Material material
        {
            get
            {
                Material m = sharedMaterial;
                if (!ReferenceEquals(m, null) && m.owner == this) return m;
                m = Instance(m);
                sharedMaterial = m;
                return m;
            }
            set { sharedMaterial = value; }
        }

        Material Instance(Material source)
        {
            Material m = ReferenceEquals(source, null) ? new Material(Shader.Find("Standard")) { name = "Default-Material" } : new Material(source);
            m.name += " (Instance)";
            m.owner = this;
            return m;
        }

        /// <summary>Whether the main camera saw it in the last render step.</summary>
        public bool isVisible { get { return Camera.IsVisible(this); } }

        /// <summary>World bounds: the object's position, sized by its lossy scale (a unit mesh).</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class ParticleSystemRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] _positions = new Vector3[0];

        public int positionCount
        {
            get { return _positions.Length; }
            set { Array.Resize(ref _positions, Math.Max(0, value)); }
        }
        public void SetVertexCount(int count) { positionCount = count; }
        public void SetPosition(int index, Vector3 position) { _positions[index] = position; }
        public Vector3 GetPosition(int index) { return _positions[index]; }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        public static Shader Find(string name)
        {
            // This never gives null: an unknown name creates and caches a new empty shader,
            // whereas Unity's Shader.Find returns null for a shader it cannot find.
            if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        // One entry per property name; a list of engine objects so Instantiate copies it.
        class Prop
        {
            public string name;
            public Color color;
            public float value;
            public Texture texture;
            public Vector2 scale = Vector2.one, offset;
        }

        List<Prop> props = new List<Prop>();
        internal Renderer owner;
        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
            SetColor("_Color", Color.white);
        }
        /// <summary>A material from shader source text; the source is only kept as the shader's name.</summary>
        public Material(string contents) : this(Shader.Find(contents)) { }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (Prop p in source.props)
                props.Add(new Prop { name = p.name, color = p.color, value = p.value, texture = p.texture, scale = p.scale, offset = p.offset });
        }

        Prop Find(string property, bool create)
        {
            foreach (Prop p in props) if (p.name == property) return p;
            if (!create) return null;
            var np = new Prop { name = property };
            props.Add(np);
            return np;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
        /// <summary>
        /// There is always one pass and SetPass always returns true, whatever the shader; Unity
        /// takes both from the shader.
        /// </summary>
        public int passCount { get { return 1; } }
        public bool SetPass(int pass) { return true; }

        public void SetColor(string property, Color value) { Find(property, true).color = value; }
        public Color GetColor(string property) { Prop p = Find(property, false); return p == null ? Color.clear : p.color; }
        public void SetFloat(string property, float value) { Find(property, true).value = value; }
        public float GetFloat(string property) { Prop p = Find(property, false); return p == null ? 0f : p.value; }
        public void SetTexture(string property, Texture value) { Find(property, true).texture = value; }
        public Texture GetTexture(string property) { Prop p = Find(property, false); return p == null ? null : p.texture; }
        public void SetTextureScale(string property, Vector2 value) { Find(property, true).scale = value; }
        public Vector2 GetTextureScale(string property) { Prop p = Find(property, false); return p == null ? Vector2.one : p.scale; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Vector3[] normals = new Vector3[0];
        public Color[] colors = new Color[0];
        public Bounds bounds;

        public void Clear()
        {
            vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; normals = new Vector3[0]; colors = new Color[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                Vector3 face = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// The property is write-only here: setting it only stores the mesh as sharedMesh, and
        /// reading mesh does not compile, whereas Unity's getter hands back an instanced copy.
        /// </summary>
        public Mesh mesh
        {
            set { sharedMesh = value; }
        }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        public bool enableEmission = true;
        public float startLifetime = 5f;
        public float startRotation;
    }

    public class GUITexture : Behaviour
    {
        public Texture texture;
        public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        public Rect pixelInset;
    }

    public class GUIText : Behaviour
    {
        public string text = "";
    }

    /// <summary>
    /// Every method has an empty body, so nothing is drawn, unlike Unity's GL, which issues
    /// immediate-mode geometry.
    /// </summary>
    public static class GL
    {
        public const int QUADS = 7;
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
    }

    public static class Graphics
    {
        /// <summary>
        /// Nothing is drawn; the call only accepts its arguments.
        /// </summary>
        public static void DrawTexture(Rect screenRect, Texture texture) { }
    }

    public static class QualitySettings
    {
        public static int vSyncCount = 1;
        public static int antiAliasing;
        public static bool softVegetation = true;

        internal static void Reset() { vSyncCount = 1; antiAliasing = 0; softVegetation = true; }
    }

    public static class Profiler
    {
        static uint Clamp(long bytes) { return (uint)Math.Min(Math.Max(bytes, 0L), uint.MaxValue); }
        /// <summary>Bytes held by live managed objects.</summary>
        public static uint GetTotalAllocatedMemory() { return Clamp(GC.GetTotalMemory(false)); }
        /// <summary>The process's working set.</summary>
        public static uint GetTotalReservedMemory() { return Clamp(Environment.WorkingSet); }
        public static uint GetTotalUnusedReservedMemory() { return Clamp(Environment.WorkingSet - GC.GetTotalMemory(false)); }
    }
}
