// Stand-in for the Unity engine's rendering: renderers, meshes, materials, shaders, textures, sprites, lights,
// cameras, particles, screen and quality settings, culling groups. Plain holders of the values set on them;
// nothing is drawn. A CullingGroup works out each sphere's distance band from its reference point each frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB32 = 5, RGB24 = 3, RGBA32 = 4, DXT1 = 10, DXT5 = 12, DXT1Crunched = 28, DXT5Crunched = 29 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum RenderTextureFormat { ARGB32 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
    }

    /// <summary>Holds its pixels (as colours) and raw data; nothing is compressed or decoded.</summary>
    public partial class Texture2D : Texture
    {
        Color[] pixels;
        byte[] raw;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width; this.height = height; format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
            pixels = new Color[width * height];
        }
        public Texture2D(int width, int height, Experimental.Rendering.DefaultFormat format, Experimental.Rendering.TextureCreationFlags flags) : this(width, height, TextureFormat.RGBA32, false) { }
        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }
        public bool isReadable => true;
        /// <summary>
        /// Out-of-range coordinates are always clamped here, whatever wrapMode is set, while Unity
        /// clamps or repeats them according to wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            return Color.Lerp(Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx), Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx), fy);
        }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void SetPixels(Color[] colors) { if (colors.Length == pixels.Length) colors.CopyTo(pixels, 0); }
        /// <summary>
        /// Apply, Compress and ReadPixels have empty bodies in this stub. Compress leaves format
        /// unchanged, and ReadPixels leaves the pixels as they were instead of copying from the
        /// active render target as Unity does.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
        public void Compress(bool highQuality) { }
        public void ReadPixels(Rect source, int destX, int destY) { }
        public byte[] GetRawTextureData() => raw ?? new byte[0];
        public void LoadRawTextureData(byte[] data) { raw = data; }
        internal void Reinitialize(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
    }

    public static class ImageConversion
    {
        /// <summary>No pixel decoder here: the texture takes the image's size from its PNG or JPEG header and holds the bytes as its
        /// raw data; bytes that are no image leave it as it was and answer false.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            int Int(int at, int bytes) { int v = 0; for (int i = 0; i < bytes; i++) v = v << 8 | data[at + i]; return v; }
            (int width, int height)? size = null;
            if (data.Length >= 24 && Int(0, 4) == unchecked((int)0x89504E47) && Int(4, 4) == 0x0D0A1A0A && Int(12, 4) == 0x49484452)
                size = (Int(16, 4), Int(20, 4)); // PNG: the IHDR chunk's width and height
            else if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8) // JPEG: its segments up to the frame's (SOFn): height, then width
                for (int i = 2; size == null && i + 9 <= data.Length && data[i] == 0xFF; i += data[i + 1] == 0xFF ? 1 : 2 + Int(i + 2, 2))
                    if (data[i + 1] >= 0xC0 && data[i + 1] <= 0xCF && data[i + 1] != 0xC4 && data[i + 1] != 0xC8 && data[i + 1] != 0xCC)
                        size = (Int(i + 7, 2), Int(i + 5, 2));
            if (size == null) return false;
            // Reinitialize sets every pixel to the default colour, so GetPixels after LoadImage
            // gives transparent black rather than the decoded image Unity would give. The format
            // and mipmapCount are also left unchanged.
            tex.Reinitialize(size.Value.width, size.Value.height);
            tex.LoadRawTextureData(data);
            return true;
        }
    }

    public partial class Texture2DArray : Texture
    {
        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width; this.height = height; this.depth = depth; format = textureFormat;
        }
        public int depth { get; }
        public TextureFormat format { get; }
    }

    public partial class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, Experimental.Rendering.GraphicsFormat format) { this.width = width; this.height = height; graphicsFormat = format; }
        public Experimental.Rendering.GraphicsFormat graphicsFormat { get; set; }
        public Rendering.TextureDimension dimension { get; set; } = Rendering.TextureDimension.Tex2D;
        public bool useDynamicScale { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool enableRandomWrite { get; set; }
        bool created;
        /// <summary>
        /// Create only sets a flag in this stub and allocates no texture memory.
        /// </summary>
        public bool Create() => created = true;
        public void Release() => created = false;
        public static RenderTexture active { get; set; }
        /// <summary>
        /// This stub makes a new texture on every call, unlike Unity, which reuses textures from a
        /// pool. It ignores format and readWrite, and the constructor it calls also drops
        /// depthBuffer.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) => new RenderTexture(width, height, depthBuffer, default);
        public static void ReleaseTemporary(RenderTexture temp) => temp.Release();
    }

    public partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : "" };
    }

    /// <summary>A shader is its name; global keywords and values are kept for everyone to read back.</summary>
    public partial class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly HashSet<string> keywords = new HashSet<string>();
        static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

        /// <summary>
        /// Unity returns null for a shader name it cannot find, but this stub returns a new Shader
        /// for any name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name)
        {
            // IDs are handed out as 1, 2, 3 and so on in the order names are first seen, so they
            // differ from Unity's and hold only for this run.
            if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
            return id;
        }
        public static void EnableKeyword(string keyword) => keywords.Add(keyword);
        public static void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public static bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        public static void SetGlobalFloat(string name, float value) => globals[PropertyToID(name)] = value;
        public static void SetGlobalFloat(int nameID, float value) => globals[nameID] = value;
        public static float GetGlobalFloat(string name) => GetGlobalFloat(PropertyToID(name));
        /// <summary>
        /// A global set with SetGlobalVector, or one never set, reads back as 0 here.
        /// </summary>
        public static float GetGlobalFloat(int nameID) => globals.TryGetValue(nameID, out var v) && v is float f ? f : 0f;
        public static void SetGlobalVector(string name, Vector4 value) => globals[PropertyToID(name)] = value;
        public static void SetGlobalVector(int nameID, Vector4 value) => globals[nameID] = value;
    }

    /// <summary>The values a material or property block holds, by property id.</summary>
    public abstract class PropertyValues
    {
        internal Dictionary<int, object> values = new Dictionary<int, object>();
        internal T Get<T>(int id) => values.TryGetValue(id, out var v) && v is T t ? t : default;
        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => values[nameID] = value;
        public float GetFloat(string name) => Get<float>(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => Get<float>(nameID);
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int nameID) => (int)GetFloat(nameID);
        public void SetVector(string name, Vector4 value) => values[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => values.TryGetValue(nameID, out var v) ? v is Color c ? (Vector4)c : v is Vector4 w ? w : default : default;
        public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => values[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => values.TryGetValue(nameID, out var v) ? v is Vector4 w ? (Color)w : v is Color c ? c : default : default;
        public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => values[nameID] = value;
    }

    public partial class Material : Object
    {
        readonly Values held = new Values();
        readonly HashSet<string> keywords = new HashSet<string>();
        class Values : PropertyValues { }

        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source) { name = source.name; CopyPropertiesFromMaterial(source); }
        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        /// <summary>Whether the material holds a value for the property (its shader is not known here).</summary>
        public bool HasProperty(string name) => held.values.ContainsKey(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => held.values.ContainsKey(nameID);
        public void SetFloat(string name, float value) => held.SetFloat(name, value);
        public void SetFloat(int nameID, float value) => held.SetFloat(nameID, value);
        public float GetFloat(string name) => held.GetFloat(name);
        public float GetFloat(int nameID) => held.GetFloat(nameID);
        public void SetInt(string name, int value) => held.SetInt(name, value);
        public void SetInt(int nameID, int value) => held.SetInt(nameID, value);
        public int GetInt(string name) => held.GetInt(name);
        public int GetInt(int nameID) => held.GetInt(nameID);
        public void SetVector(string name, Vector4 value) => held.SetVector(name, value);
        public void SetVector(int nameID, Vector4 value) => held.SetVector(nameID, value);
        public Vector4 GetVector(string name) => held.GetVector(name);
        public Vector4 GetVector(int nameID) => held.GetVector(nameID);
        public void SetColor(string name, Color value) => held.SetColor(name, value);
        public void SetColor(int nameID, Color value) => held.SetColor(nameID, value);
        public Color GetColor(string name) => held.GetColor(name);
        public Color GetColor(int nameID) => held.GetColor(nameID);
        public void SetTexture(string name, Texture value) => held.SetTexture(name, value);
        public void SetTexture(int nameID, Texture value) => held.SetTexture(nameID, value);
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        public void CopyPropertiesFromMaterial(Material mat)
        {
            shader = mat.shader;
            held.values = new Dictionary<int, object>(mat.held.values);
            keywords.Clear(); keywords.UnionWith(mat.keywords);
        }
    }

    public partial class MaterialPropertyBlock : PropertyValues
    {
        public bool isEmpty => values.Count == 0;
        public void Clear() => values.Clear();
        internal void CopyFrom(MaterialPropertyBlock other) => values = new Dictionary<int, object>(other.values);
    }

    public partial class Mesh : Object
    {
        readonly List<int[]> subMeshes = new List<int[]> { new int[0] };
        /// <summary>
        /// Unlike Unity, which returns a copy, the getters for vertices, normals, uv and colors
        /// return the stored array itself, so writing into the returned array changes the mesh.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int vertexCount => vertices.Length;
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Bounds bounds { get; set; }
        public Rendering.IndexFormat indexFormat { get; set; }
        public int subMeshCount
        {
            get => subMeshes.Count;
            set { while (subMeshes.Count < value) subMeshes.Add(new int[0]); if (subMeshes.Count > value) subMeshes.RemoveRange(value, subMeshes.Count - value); }
        }
        public int[] triangles { get => subMeshes.SelectMany(s => s).ToArray(); set { subMeshes.Clear(); subMeshes.Add(value); } }
        public void SetTriangles(int[] triangles, int submesh) => subMeshes[submesh] = triangles;
        public void SetTriangles(List<int> triangles, int submesh) => subMeshes[submesh] = triangles.ToArray();
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        /// <summary>
        /// Tangents are not computed; this is an empty body.
        /// </summary>
        public void RecalculateTangents() { }
    }

    public partial class Renderer : Component
    {
        readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
        Material[] shared = new Material[0];
        public bool enabled { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public Rendering.LightProbeUsage lightProbeUsage { get; set; } = Rendering.LightProbeUsage.BlendProbes;
        public Material[] sharedMaterials { get => (Material[])shared.Clone(); set => shared = value ?? new Material[0]; }
        public Material sharedMaterial { get => shared.Length > 0 ? shared[0] : null; set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; } }
        /// <summary>The first time it is read, each material becomes this renderer's own copy, as in Unity.</summary>
        public Material[] materials
        {
            get { if (!own) { shared = shared.Select(m => m == null ? null : new Material(m)).ToArray(); own = true; } return (Material[])shared.Clone(); }
            set { shared = value ?? new Material[0]; own = true; }
        }
        bool own;
        public Material material { get => materials.FirstOrDefault(); set => sharedMaterial = value; }
        readonly Dictionary<int, MaterialPropertyBlock> blocks = new Dictionary<int, MaterialPropertyBlock>();
        public void SetPropertyBlock(MaterialPropertyBlock properties) => block.CopyFrom(properties);
        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(block);
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            if (!blocks.TryGetValue(materialIndex, out var b)) blocks[materialIndex] = b = new MaterialPropertyBlock();
            b.CopyFrom(properties);
        }
        public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            if (blocks.TryGetValue(materialIndex, out var b)) properties.CopyFrom(b); else properties.Clear();
        }
    }

    public partial class MeshRenderer : Renderer { }

    public partial class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        public Mesh sharedMesh { get; set; }
        public float GetBlendShapeWeight(int index) => weights.TryGetValue(index, out var w) ? w : 0f;
        public void SetBlendShapeWeight(int index, float value) => weights[index] = value;
    }

    public partial class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public partial class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
        public Vector3 GetPosition(int index) => positions[index];
        public void SetPositions(Vector3[] positions) { for (int i = 0; i < Math.Min(positions.Length, this.positions.Length); i++) this.positions[i] = positions[i]; }
    }

    public partial class MeshFilter : Component
    {
        Mesh meshValue;
        public Mesh sharedMesh { get => meshValue; set => meshValue = value; }
        public Mesh mesh { get => meshValue ?? (meshValue = new Mesh()); set => meshValue = value; }
    }

    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public partial class Light : Behaviour
    {
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
    }

    public partial class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public float[] layerCullDistances { get; set; } = new float[32];
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        /// <summary>A perspective projection from this camera's transform onto its pixels.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var p = transform.InverseTransformPoint(position);
            float f = 0.5f * pixelHeight / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = Mathf.Abs(p.z) < 1e-6f ? 1e-6f : p.z;
            return new Vector3(pixelWidth * 0.5f + p.x / z * f, pixelHeight * 0.5f + p.y / z * f, p.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float f = 0.5f * pixelHeight / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            // Scales screen offsets by position.z, so a point at z 0 maps to the camera's own
            // position.
            return transform.TransformPoint(new Vector3((position.x - pixelWidth * 0.5f) / f * position.z, (position.y - pixelHeight * 0.5f) / f * position.z, position.z));
        }
        public Ray ScreenPointToRay(Vector3 position)
        {
            var through = ScreenToWorldPoint(new Vector3(position.x, position.y, 1f));
            // Unity starts this ray on the near clip plane, but this stub starts it at the
            // camera's position.
            return new Ray(transform.position, through - transform.position);
        }
    }

    public partial class ReflectionProbe : Behaviour
    {
        public int resolution { get; set; } = 128;
        public Rendering.ReflectionProbeRefreshMode refreshMode { get; set; }
        public int RenderProbe() => ++renders;
        int renders;
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    /// <summary>Holds its settings and whether it plays; no particles are simulated.</summary>
    public partial class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }
            public float constant { get; set; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Gradient gradient { get; set; }
        }

        public struct ColorOverLifetimeModule
        {
            internal ParticleSystem owner;
            public MinMaxGradient color { get => owner.colors; set => owner.colors = value; }
        }

        public struct MainModule
        {
            internal ParticleSystem owner;
            public int maxParticles { get => owner.max; set => owner.max = value; }
            public MinMaxCurve startLifetime { get => owner.lifetime; set => owner.lifetime = value; }
            public MinMaxCurve startSpeed { get => owner.speed; set => owner.speed = value; }
        }

        public struct EmissionModule
        {
            internal ParticleSystem owner;
            public bool enabled { get => owner.emitting; set => owner.emitting = value; }
            public MinMaxCurve rateOverTime { get => owner.rate; set => owner.rate = value; }
        }

        MinMaxCurve lifetime = 5f, speed = 5f, rate = 10f;
        bool emitting = true;
        int max = 1000;
        MinMaxGradient colors = new MinMaxGradient { gradient = new Gradient() };
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule { owner = this };
        /// <summary>
        /// Clear has an empty body because no particles are ever simulated.
        /// </summary>
        public void Clear() { }
        public MainModule main => new MainModule { owner = this };
        public EmissionModule emission => new EmissionModule { owner = this };
        public float emissionRate { get => rate.constant; set => rate = value; }
        public float startSpeed { get => speed.constant; set => speed = value; }
        public float startLifetime { get => lifetime.constant; set => lifetime = value; }
        public bool isPlaying { get; private set; }
        public void Play() => Play(true);
        public void Play(bool withChildren) { isPlaying = true; if (withChildren) foreach (var c in Children()) c.isPlaying = true; }
        public void Stop() => Stop(true);
        /// <summary>
        /// This stub ignores stopBehavior; StopEmittingAndClear behaves the same as StopEmitting.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            isPlaying = false;
            if (withChildren) foreach (var c in Children()) c.isPlaying = false;
        }
        IEnumerable<ParticleSystem> Children() => GetComponentsInChildren<ParticleSystem>().Where(p => p != this);
    }

    public static partial class Graphics
    {
        /// <summary>
        /// The Graphics calls copy, blit and draw nothing.
        /// </summary>
        public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip) { }
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, List<Matrix4x4> matrices) { }
        public static void SetRenderTarget(RenderTexture rt, int mipLevel) { }
    }

    public static partial class QualitySettings
    {
        static int level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
        public static int vSyncCount { get; set; } = 1;
        public static int masterTextureLimit { get; set; }
        public static bool streamingMipmapsActive { get; set; }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public struct DisplayInfo
    {
        public int width;
        public int height;
    }

    /// <summary>One 1920x1080 display (set by the host if it wants another).</summary>
    public static partial class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static Resolution[] resolutions { get; set; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        public static DisplayInfo mainWindowDisplayInfo => new DisplayInfo { width = resolutions[resolutions.Length - 1].width, height = resolutions[resolutions.Length - 1].height };
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate = 0)
        {
            // Takes effect at once, whereas Unity applies a resolution change at the end of the
            // frame. This stub ignores preferredRefreshRate and leaves resolutions unchanged.
            Screen.width = width; Screen.height = height; fullScreen = fullscreen;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public partial class Gradient
    {
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
    }

    /// <summary>Editor drawing: nothing is drawn; the colour and matrix are held.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
        public static void DrawWireMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
    }

    public partial struct BoundingSphere
    {
        public Vector3 position;
        public float radius;
        public BoundingSphere(Vector3 pos, float rad) { position = pos; radius = rad; }
    }

    public partial struct CullingGroupEvent
    {
        public int index { get; internal set; }
        public bool isVisible { get; internal set; }
        public int currentDistance { get; internal set; }
    }

    /// <summary>Each frame works out each sphere's band among the bounding distances from the reference point and
    /// reports the spheres whose band changed. Nothing is drawn, so a sphere counts as visible when it is in front of
    /// the target camera.</summary>
    public partial class CullingGroup : IDisposable
    {
        public delegate void StateChanged(CullingGroupEvent sphere);
        static readonly List<CullingGroup> groups = new List<CullingGroup>();
        static bool hooked;

        BoundingSphere[] spheres = new BoundingSphere[0];
        int count;
        float[] distances = new float[0];
        Transform reference;
        int[] bands = new int[0];

        public CullingGroup()
        {
            groups.Add(this);
            // Groups are updated on Engine.FixedStep rather than once per rendered frame. The
            // handler is added only once, so disposing every group leaves it running over an empty
            // list.
            if (!hooked) { hooked = true; Engine.FixedStep += () => { foreach (var g in groups.ToArray()) g.Update(); }; }
        }
        public StateChanged onStateChanged;
        public Camera targetCamera { get; set; }
        /// <summary>
        /// Resetting each band to -1 means every sphere reports on the next update, because no
        /// computed band can be -1.
        /// </summary>
        public void SetBoundingSpheres(BoundingSphere[] array) { spheres = array; bands = Enumerable.Repeat(-1, array.Length).ToArray(); }
        public void SetBoundingSphereCount(int count) => this.count = count;
        public void SetBoundingDistances(float[] distances) => this.distances = distances;
        public void SetDistanceReferencePoint(Transform point) => reference = point;
        public void Dispose() => groups.Remove(this);

        void Update()
        {
            if (reference == null || onStateChanged == null) return;
            for (int i = 0; i < Math.Min(count, spheres.Length); i++)
            {
                // The distance is measured to the sphere's surface. For example, with distances
                // {10, 20}, a sphere 25 away with radius 3 gives d = 22, which exceeds both
                // bounds, so its band is 2 (one past the last bound).
                float d = Vector3.Distance(reference.position, spheres[i].position) - spheres[i].radius;
                int band = 0;
                while (band < distances.Length && d > distances[band]) band++;
                // An event is raised only when the band changes. Unlike Unity, a change in
                // visibility by itself raises no event here.
                if (band == bands[i]) continue;
                var evt = new CullingGroupEvent { index = i, currentDistance = band, isVisible = Visible(spheres[i]) };
                bands[i] = band;
                onStateChanged(evt);
            }
        }

        bool Visible(BoundingSphere s)
        {
            if (targetCamera == null) return false;
            var p = targetCamera.transform.InverseTransformPoint(s.position);
            return p.z + s.radius > 0f;
        }
    }

    public partial struct FrameTiming { }

    public partial class OcclusionPortal : Component
    {
        public bool open { get; set; } = true;
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        internal static Texture2D texture;
        /// <summary>
        /// This stub ignores hotspot and cursorMode.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => Cursor.texture = texture;
    }

    public partial class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
        public Material materialTemplate { get; set; }
    }

    public partial class TerrainData : Object
    {
        public Vector3 size { get; set; }
    }

    public static class RenderSettings
    {
        public static Rendering.SphericalHarmonicsL2 ambientProbe { get; set; }
    }

    public partial class LightProbes : Object
    {
        public Rendering.SphericalHarmonicsL2[] bakedProbes { get; set; } = new Rendering.SphericalHarmonicsL2[0];
        public Vector3[] positions { get; set; } = new Vector3[0];
        public int count => positions.Length;
    }

    public static class LightmapSettings
    {
        public static LightProbes lightProbes { get; set; } = new LightProbes();
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
    public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }
    public enum TextureDimension { Unknown = -1, None = 0, Any = 1, Tex2D = 2, Tex3D = 3, Cube = 4, Tex2DArray = 5, CubeArray = 6 }
    public enum ReflectionProbeRefreshMode { OnAwake = 0, EveryFrame = 1, ViaScripting = 2 }
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }

    public partial class CommandBuffer { }
    public partial class RTHandle
    {
        public RenderTexture rt { get; internal set; }
        public static implicit operator Texture(RTHandle handle) => handle?.rt;
    }

    public partial struct GlobalKeyword
    {
        public string name { get; private set; }
        public static GlobalKeyword Create(string name) => new GlobalKeyword { name = name };
    }

    /// <summary>The 27 coefficients of a light probe.</summary>
    public partial struct SphericalHarmonicsL2
    {
        float[] c;
        public float this[int rgb, int coefficient]
        {
            get => c == null ? 0f : c[rgb * 9 + coefficient];
            // The coefficients sit in a float array that is allocated on the first write. Any copy
            // of the struct made after that write shares the same array, so writing through one
            // copy changes the others, unlike Unity's value-type struct.
            set { c = c == null ? new float[27] : c; c[rgb * 9 + coefficient] = value; }
        }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum DefaultFormat { LDR = 0, HDR = 1 }
    [Flags] public enum TextureCreationFlags { None = 0, MipChain = 1, Crunch = 64 }
    public struct ShaderWarmupSetup { }

    public static class ShaderWarmup
    {
        public static void WarmupShader(Shader shader, ShaderWarmupSetup setup) { }
    }

    public enum GraphicsFormat { None = 0, R8G8B8A8_UNorm = 8, R8G8B8A8_SRGB = 4, R16G16B16A16_SFloat = 48, B10G11R11_UFloatPack32 = 74 }
}

namespace UnityEngine.VFX
{
    public partial class VisualEffect : Behaviour
    {
        public readonly List<string> SentEvents = new List<string>();
        /// <summary>
        /// Only records the event name, and nothing plays.
        /// </summary>
        public void SendEvent(string eventName) => SentEvents.Add(eventName);
    }
}
