// Stand-in for the Unity engine's rendering side (UnityEngine.Shader, Material, MaterialPropertyBlock, the
// renderers, Mesh, MeshFilter, Light, Camera, GL, UnityEngine.Rendering enums): plain data holders for the
// mod's calls; nothing is drawn; not the engine.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha,
        SrcAlphaSaturate, OneMinusSrcAlpha,
    }

    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }

    public enum CullMode { Off, Front, Back }

    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }

    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point, Area }

    public enum LightShadows { None, Hard, Soft }

    public enum LineAlignment { View, TransformZ }

    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment }

    // Shaders are found by any name (the game has whatever shader the mod asks for). A shader knows the
    // property names set on any material that uses it, which is what HasProperty answers from.
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        internal readonly HashSet<string> properties = new HashSet<string>();

        public static Shader Find(string name)
        {
            // Unity's Shader.Find returns null for a name it has no shader for. This stub always
            // returns a shader, making a new one when the name is unknown or its shader was
            // destroyed.
            if (!byName.TryGetValue(name, out Shader shader) || !shader) byName[name] = shader = new Shader { name = name };
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        static Material defaultMaterial;
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        Shader m_Shader;

        public Material(Shader shader)
        {
            m_Shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            m_Shader = source.m_Shader;
            renderQueue = source.renderQueue;
            foreach (var p in source.colors) colors[p.Key] = p.Value;
            foreach (var p in source.floats) floats[p.Key] = p.Value;
            foreach (var p in source.textures) textures[p.Key] = p.Value;
        }

        // The material Unity gives a new primitive.
        internal static Material Default => defaultMaterial ? defaultMaterial
            : defaultMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };

        public Shader shader { get => m_Shader; set => m_Shader = value; }
        public int renderQueue { get; set; } = (int)RenderQueue.Geometry;

        public bool HasProperty(string name) =>
            colors.ContainsKey(name) || floats.ContainsKey(name) || textures.ContainsKey(name) || (m_Shader && m_Shader.properties.Contains(name));

        public void SetColor(string name, Color value) => colors[Known(name)] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : default;
        public void SetFloat(string name, float value) => floats[Known(name)] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float f) ? f : 0f;
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetTexture(string name, Texture value) => textures[Known(name)] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out Texture t) ? t : null;
        /// <summary>
        /// This always reports success here. Unity's SetPass can return false when the pass cannot
        /// be used, and then nothing should be drawn.
        /// </summary>
        public bool SetPass(int pass) => true;

        string Known(string name)
        {
            if (m_Shader) m_Shader.properties.Add(name);
            return name;
        }

        internal override Object CopyAsset() => new Material(this);
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void SetColor(int nameID, Color value) => values[nameID] = value;
        public void SetFloat(int nameID, float value) => values[nameID] = value;
        public Color GetColor(int nameID) => values.TryGetValue(nameID, out object v) && v is Color c ? c : default;
        public float GetFloat(int nameID) => values.TryGetValue(nameID, out object v) && v is float f ? f : 0f;
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        Dictionary<int, object> block = new Dictionary<int, object>();

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])value.Clone(); }

        // The world box of the mesh drawn, or a point at the renderer when there is none.
        public Bounds bounds
        {
            get
            {
                Mesh mesh = DrawnMesh();
                return mesh ? mesh.bounds.Transformed(transform.localToWorldMatrix) : new Bounds(transform.position, Vector3.zero);
            }
        }

        internal virtual Mesh DrawnMesh() => GetComponent<MeshFilter>()?.sharedMesh;

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.values.Clear();
            foreach (var p in block) properties.values[p.Key] = p.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = new Dictionary<int, object>(properties.values);
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];
        public Mesh sharedMesh { get; set; }

        internal override Mesh DrawnMesh() => sharedMesh;
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get => positions.Length;
            set => System.Array.Resize(ref positions, value);
        }

        public bool loop { get; set; }
        public bool useWorldSpace { get; set; } = true;
        public float widthMultiplier { get; set; } = 1f;
        public LineAlignment alignment { get; set; }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
        public void SetPositions(Vector3[] positions) => this.positions = (Vector3[])positions.Clone();
    }

    public sealed class TrailRenderer : Renderer
    {
        public LineAlignment alignment { get; set; }
        public Gradient colorGradient { get; set; } = new Gradient();
        public bool emitting { get; set; } = true;
        public float minVertexDistance { get; set; } = 0.1f;
        public LineTextureMode textureMode { get; set; }
        public float time { get; set; } = 5f;
        public AnimationCurve widthCurve { get; set; } = AnimationCurve.Constant(0f, 1f, 1f);
        public float widthMultiplier { get; set; } = 1f;
    }

    public sealed class MeshFilter : Component
    {
        [System.NonSerialized] bool ownMesh;

        public Mesh sharedMesh { get; set; }

        // As in Unity, reading mesh gives this filter its own copy of the shared one.
        public Mesh mesh
        {
            get
            {
                if (!ownMesh && sharedMesh)
                {
                    sharedMesh = Instantiate(sharedMesh);
                    ownMesh = true;
                }
                return sharedMesh;
            }
            set
            {
                sharedMesh = value;
                ownMesh = true;
            }
        }
    }

    public sealed class Mesh : Object
    {
        static Mesh sphere;
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector2[] m_Uv = new Vector2[0];
        int[] m_Triangles = new int[0];
        Matrix4x4[] m_Bindposes = new Matrix4x4[0];

        // The primitive sphere: an octahedron of diameter 1 stands in for Unity's ball.
        internal static Mesh Sphere
        {
            get
            {
                if (sphere) return sphere;
                sphere = new Mesh { name = "Sphere" };
                sphere.vertices = new[] {
                    new Vector3(0.5f, 0f, 0f), new Vector3(-0.5f, 0f, 0f), new Vector3(0f, 0.5f, 0f),
                    new Vector3(0f, -0.5f, 0f), new Vector3(0f, 0f, 0.5f), new Vector3(0f, 0f, -0.5f),
                };
                sphere.triangles = new[] { 0, 2, 4, 4, 2, 1, 1, 2, 5, 5, 2, 0, 0, 4, 3, 4, 1, 3, 1, 5, 3, 5, 0, 3 };
                sphere.RecalculateNormals();
                return sphere;
            }
        }

        // The arrays are handed out and taken in as copies, as Unity does.
        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])m_Uv.Clone(); set => m_Uv = (Vector2[])value.Clone(); }
        public Matrix4x4[] bindposes { get => (Matrix4x4[])m_Bindposes.Clone(); set => m_Bindposes = (Matrix4x4[])value.Clone(); }
        public int vertexCount => m_Vertices.Length;
        public Bounds bounds { get; set; }

        // Setting the triangles recalculates the bounds, as in Unity.
        public int[] triangles
        {
            get => (int[])m_Triangles.Clone();
            set
            {
                m_Triangles = (int[])value.Clone();
                RecalculateBounds();
            }
        }

        public void SetVertices(List<Vector3> inVertices) => m_Vertices = inVertices.ToArray();

        /// <summary>
        /// The submesh index is ignored and the list replaces the whole triangle array, unlike
        /// Unity, which sets only the triangles of that submesh.
        /// </summary>
        public void SetTriangles(List<int> triangles, int submesh) => this.triangles = triangles.ToArray();

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
            bounds = b;
        }

        // Each vertex's normal: the normalized sum of its triangles' face normals.
        public void RecalculateNormals()
        {
            var sum = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                Vector3 n = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                sum[a] += n;
                sum[b] += n;
                sum[c] += n;
            }
            m_Normals = sum.Select(n => n.normalized).ToArray();
        }
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
    }

    public sealed class Camera : Behaviour
    {
        // The first running, enabled camera in the scene (Unity's is the one tagged MainCamera).
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);

        public float nearClipPlane { get; set; } = 0.3f;
    }

    // Immediate-mode drawing draws nothing here.
    public sealed class GL
    {
        public const int LINES = 1;

        // Nothing is drawn; the vertices of the last batch begun are kept with their colours, so the host can see
        // what would be.
        public static readonly List<(Vector3 position, Color color)> vertices = new List<(Vector3, Color)>();
        static Color color = UnityEngine.Color.white;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void Begin(int mode) => vertices.Clear();
        public static void End() { }
        public static void Color(Color c) => color = c;
        public static void Vertex(Vector3 v) => vertices.Add((v, color));
    }
}
