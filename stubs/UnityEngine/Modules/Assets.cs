// Stands in for the Unity engine (UnityEngine.CoreModule, AssetBundleModule, ImageConversionModule): assets.
// TextAsset holds real bytes. Texture2D keeps a real pixel buffer (LoadImage reads a PNG/JPEG's size, not its
// pixels: no decoder). AssetBundle files can't be decoded here: loading an existing bundle file gives a bundle
// whose assets are blank placeholders of the asked type (missing art), unless the host registered real ones; a
// bundle file that is a zip archive (the game-server stand-in's content) holds text assets (data, not art), one
// entry each, named by the asset's source path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's asset classes in memory, with nothing uploaded to a GPU or drawn. Textures
    /// keep a Color32 buffer, and materials and property blocks keep values in dictionaries keyed
    /// by Shader.PropertyToID. An AssetBundle loaded from a file takes its assets from host
    /// registrations and zip entries, and makes placeholders for other requests.
    /// </summary>
    public class ScriptableObject : Object
    {
        protected ScriptableObject() { }
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var ctor = type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            var so = (ScriptableObject)ctor.Invoke(null);
            var awake = type.GetMethod("Awake", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            awake?.Invoke(so, null);
            var onEnable = type.GetMethod("OnEnable", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            onEnable?.Invoke(so, null);
            return so;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes ?? new byte[0]; }
        public byte[] bytes { get { return (byte[])m_Bytes.Clone(); } }
        public string text
        {
            get
            {
                int start = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, start, m_Bytes.Length - start);
            }
        }
        public override string ToString() { return text; }
    }

    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14,
        RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, YUY2 = 21, PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31,
        PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34, ATC_RGB4 = 35, ATC_RGBA8 = 36, EAC_R = 41, EAC_R_SIGNED = 42, EAC_RG = 43,
        EAC_RG_SIGNED = 44, ETC2_RGB = 45, ETC2_RGBA1 = 46, ETC2_RGBA8 = 47, ASTC_RGB_4x4 = 48, ASTC_RGBA_4x4 = 54, ETC_RGB4Crunched = 64, ETC2_RGBA8Crunched = 65,
    }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public class Texture : Object
    {
        protected int m_Width, m_Height;
        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
        public Rendering.TextureDimension dimension { get; protected set; } = Rendering.TextureDimension.Tex2D;
        /// <summary>
        /// Always IntPtr.Zero here, where Unity returns the texture's native graphics resource
        /// pointer.
        /// </summary>
        public IntPtr GetNativeTexturePtr() { return IntPtr.Zero; }
    }

    public sealed class Texture2D : Texture
    {
        Color32[] m_Pixels;
        public TextureFormat format { get; private set; }
        /// <summary>
        /// Fixed at 1 in this stub, while Unity counts the real mip levels of a texture made with a
        /// mip chain.
        /// </summary>
        public int mipmapCount { get { return 1; } }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) { Init(width, height); format = textureFormat; }

        void Init(int w, int h) { m_Width = Math.Max(0, w); m_Height = Math.Max(0, h); m_Pixels = new Color32[m_Width * m_Height]; }


        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = color; }
        public void SetPixels(Color[] colors) { for (int i = 0; i < Math.Min(colors.Length, m_Pixels.Length); i++) m_Pixels[i] = colors[i]; }
        public void SetPixels32(Color32[] colors) { Array.Copy(colors, m_Pixels, Math.Min(colors.Length, m_Pixels.Length)); }
        /// <summary>The pixels row by row from the bottom left, as Unity returns them.</summary>
        public Color[] GetPixels() { return Array.ConvertAll(m_Pixels, p => (Color)p); }
        /// <summary>
        /// The Apply overloads do nothing here, where Unity uploads the pixels to the GPU (and can
        /// free the readable copy).
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Resize(int width, int height) { Init(width, height); return true; }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { Init(width, height); this.format = format; return true; }

        /// <summary>Raw RGBA32 bytes, 4 per pixel (other formats: the buffer is kept blank).</summary>
        public void LoadRawTextureData(byte[] data)
        {
            // Formats other than RGBA32 and ARGB32 are ignored, and data that is too short fills
            // only part of the buffer, where Unity loads any format and raises an error on too
            // little data.
            if (format != TextureFormat.RGBA32 && format != TextureFormat.ARGB32) return;
            for (int i = 0; i < m_Pixels.Length && i * 4 + 3 < data.Length; i++)
                m_Pixels[i] = format == TextureFormat.RGBA32
                    ? new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3])
                    : new Color32(data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3], data[i * 4]);
        }
        /// <summary>
        /// The pointer overload ignores its data in this stub.
        /// </summary>
        public void LoadRawTextureData(IntPtr data, int size) { }

        /// <summary>Takes the image's size from a PNG or JPEG header (pixels stay blank); false for other data.</summary>
        public bool LoadImage(byte[] data) { return LoadImage(data, false); }
        /// <summary>
        /// markNonReadable is ignored, and the format is set to RGBA32 for every image, where Unity
        /// picks the format by file type.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (!ImageSize(data, out int w, out int h)) { Init(8, 8); return false; }
            Init(w, h);
            format = TextureFormat.RGBA32;
            return true;
        }
        /// <summary>
        /// Both encoders return an empty array here, where Unity returns the encoded JPEG bytes.
        /// </summary>
        public byte[] EncodeToJPG() { return new byte[0]; }
        public byte[] EncodeToJPG(int quality) { return new byte[0]; }

        internal static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null) return false;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return true;
            }
            if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte marker = d[i + 1];
                    int len = (d[i + 2] << 8) | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        h = (d[i + 5] << 8) | d[i + 6];
                        w = (d[i + 7] << 8) | d[i + 8];
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }
    }

    public sealed class Texture2DArray : Texture
    {
        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain) { m_Width = width; m_Height = height; this.depth = depth; format = textureFormat; dimension = Rendering.TextureDimension.Tex2DArray; }
        public int depth { get; }
        public TextureFormat format { get; }
        /// <summary>
        /// Pixel writes to an array element are dropped in this stub.
        /// </summary>
        public void SetPixels(Color[] colors, int arrayElement) { }
        public void SetPixels32(Color32[] colors, int arrayElement) { }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
    }

    public sealed class Cubemap : Texture
    {
        public Cubemap(int width, TextureFormat textureFormat, bool mipChain) { m_Width = m_Height = width; format = textureFormat; dimension = Rendering.TextureDimension.Cube; }
        public TextureFormat format { get; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; }
        public static RenderTexture active { get; set; }
        /// <summary>
        /// Reports success without allocating anything, unlike Unity, which creates the GPU
        /// resource.
        /// </summary>
        public bool Create() { return true; }
        public void Release() { }
    }

    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public sealed class Sprite : Object
    {
        Sprite() { }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        /// <summary>
        /// Centred on zero whatever the pivot is, where Unity shifts the bounds by the pivot.
        /// </summary>
        public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f)); } }
        public bool packed { get { return false; } }
        public Texture2D associatedAlphaSplitTexture { get { return null; } }
        /// <summary>
        /// Fixed corner UVs, where Unity gives the UVs of the sprite's mesh within its texture.
        /// </summary>
        public Vector2[] uv { get { return new[] { Vector2.zero, Vector2.up, Vector2.one, Vector2.right }; } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border, name = texture != null ? texture.name : "" };
        }
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get; set; }
        public bool dynamic { get { return true; } }
        public int fontSize { get { return 16; } }
    }

    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        Shader() { }
        /// <summary>
        /// Gives a shader for any name, unlike Unity, which returns null for a shader it can't
        /// find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static int PropertyToID(string name) { lock (s_Ids) { if (!s_Ids.TryGetValue(name, out var id)) s_Ids[name] = id = s_Ids.Count + 1; return id; } }
        public static void SetGlobalFloat(string name, float value) { }
        public static void SetGlobalFloat(int nameID, float value) { }
        public static void EnableKeyword(string keyword) { }
        public static void DisableKeyword(string keyword) { }
        /// <summary>
        /// Always true here, as if every shader ran on the device.
        /// </summary>
        public bool isSupported { get { return true; } }
        public int renderQueue { get { return 2000; } }
    }

    /// <summary>Shader parameters kept in dictionaries (nothing is drawn).</summary>
    public class Material : Object
    {
        readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();
        readonly HashSet<string> m_Keywords = new HashSet<string>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name; renderQueue = source.renderQueue;
            foreach (var p in source.m_Values) m_Values[p.Key] = p.Value;
            m_Keywords.UnionWith(source.m_Keywords);
        }
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        T Get<T>(int id, T d) { return m_Values.TryGetValue(id, out var v) && v is T t ? t : d; }
        /// <summary>
        /// Both overloads answer true for any name, where Unity answers false when the shader lacks
        /// the property.
        /// </summary>
        public bool HasProperty(string name) { return true; }
        public bool HasProperty(int nameID) { return true; }
        public void SetFloat(string name, float value) { m_Values[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { m_Values[nameID] = value; }
        public float GetFloat(string name) { return Get(Shader.PropertyToID(name), 0f); }
        public float GetFloat(int nameID) { return Get(nameID, 0f); }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public void SetColor(string name, Color value) { m_Values[Shader.PropertyToID(name)] = value; }
        public void SetColor(int nameID, Color value) { m_Values[nameID] = value; }
        public Color GetColor(string name) { return Get(Shader.PropertyToID(name), Color.white); }
        public Color GetColor(int nameID) { return Get(nameID, Color.white); }
        public void SetVector(string name, Vector4 value) { m_Values[Shader.PropertyToID(name)] = value; }
        public void SetVector(int nameID, Vector4 value) { m_Values[nameID] = value; }
        public Vector4 GetVector(string name) { return Get(Shader.PropertyToID(name), Vector4.zero); }
        public Vector4 GetVector(int nameID) { return Get(nameID, Vector4.zero); }
        public void SetTexture(string name, Texture value) { m_Values[Shader.PropertyToID(name)] = value; }
        public void SetTexture(int nameID, Texture value) { m_Values[nameID] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(Shader.PropertyToID(name), null); }
        public Texture GetTexture(int nameID) { return Get<Texture>(nameID, null); }
        public void SetFloatArray(string name, float[] values) { m_Values[Shader.PropertyToID(name)] = values; }
        public void SetVectorArray(string name, Vector4[] values) { m_Values[Shader.PropertyToID(name)] = values; }
        public void SetMatrix(string name, Matrix4x4 value) { m_Values[Shader.PropertyToID(name)] = value; }
        public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();
        T Get<T>(int id, T d) { return m_Values.TryGetValue(id, out var v) && v is T t ? t : d; }
        public bool isEmpty { get { return m_Values.Count == 0; } }
        public void Clear() { m_Values.Clear(); }
        public void SetFloat(string name, float value) { m_Values[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { m_Values[nameID] = value; }
        public float GetFloat(string name) { return Get(Shader.PropertyToID(name), 0f); }
        public float GetFloat(int nameID) { return Get(nameID, 0f); }
        public void SetColor(string name, Color value) { m_Values[Shader.PropertyToID(name)] = value; }
        public void SetColor(int nameID, Color value) { m_Values[nameID] = value; }
        public Color GetColor(string name) { return Get(Shader.PropertyToID(name), Color.white); }
        public void SetVector(string name, Vector4 value) { m_Values[Shader.PropertyToID(name)] = value; }
        public void SetVector(int nameID, Vector4 value) { m_Values[nameID] = value; }
        public Vector4 GetVector(string name) { return Get(Shader.PropertyToID(name), Vector4.zero); }
        public void SetTexture(string name, Texture value) { m_Values[Shader.PropertyToID(name)] = value; }
        public void SetTexture(int nameID, Texture value) { m_Values[nameID] = value; }
        public void SetFloatArray(string name, float[] values) { m_Values[Shader.PropertyToID(name)] = values; }
        public void SetFloatArray(int nameID, float[] values) { m_Values[nameID] = values; }
        public void SetVectorArray(string name, Vector4[] values) { m_Values[Shader.PropertyToID(name)] = values; }
        public void SetVectorArray(int nameID, Vector4[] values) { m_Values[nameID] = values; }
        public void SetMatrix(string name, Matrix4x4 value) { m_Values[Shader.PropertyToID(name)] = value; }
    }

    /// <summary>An asset bundle file. Its contents can't be decoded here (see the file header).</summary>
    public class AssetBundle : Object
    {
        static readonly Dictionary<string, AssetBundle> s_Loaded = new Dictionary<string, AssetBundle>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Dictionary<string, Object>> s_Registered = new Dictionary<string, Dictionary<string, Object>>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Object> m_Assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        string m_Path;

        AssetBundle() { }

        /// <summary>Host/test entry: the asset named <paramref name="assetName"/> of bundles whose file name is <paramref name="bundleFileName"/>.</summary>
        public static void RegisterAsset(string bundleFileName, string assetName, Object asset)
        {
            if (!s_Registered.TryGetValue(bundleFileName, out var d)) s_Registered[bundleFileName] = d = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
            d[assetName] = asset;
        }


        public static AssetBundle LoadFromFile(string path) { return LoadFromFile(path, 0u); }
        public static AssetBundle LoadFromFile(string path, uint crc) { return LoadFromFile(path, crc, 0UL); }
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            // crc and offset are ignored here, where Unity checks the CRC and starts reading at
            // the offset.
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            var full = Path.GetFullPath(path);
            if (s_Loaded.TryGetValue(full, out var loaded) && !IsNull(loaded))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var bundle = new AssetBundle { m_Path = full, name = Path.GetFileName(path) };
            if (s_Registered.TryGetValue(bundle.name, out var assets)) foreach (var p in assets) bundle.m_Assets[p.Key] = p.Value;
            try
            {
                using (var zip = System.IO.Compression.ZipFile.OpenRead(full))
                    foreach (var entry in zip.Entries)
                        using (var data = new MemoryStream()) { using (var e = entry.Open()) e.CopyTo(data); bundle.m_Assets[entry.FullName] = new TextAsset(data.ToArray()); }
            }
            catch (InvalidDataException) { }
            s_Loaded[full] = bundle;
            return bundle;
        }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return LoadFromFileAsync(path, 0u); }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) { return LoadFromFileAsync(path, crc, 0UL); }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc, ulong offset)
        {
            // Loads synchronously and completes the request before returning it, where Unity loads
            // in the background.
            var r = new AssetBundleCreateRequest { m_Bundle = LoadFromFile(path, crc, offset) };
            r.Complete();
            return r;
        }
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { foreach (var b in s_Loaded.Values.ToArray()) b.Unload(unloadAllObjects); }

        /// <summary>
        /// True for any name in this stub, where Unity answers false for an asset the bundle does
        /// not hold.
        /// </summary>
        public bool Contains(string name) { return true; }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
        public Object LoadAsset(string name, Type type)
        {
            // A name or type the bundle lacks yields a placeholder rather than the null Unity
            // returns.
            if (m_Assets.TryGetValue(name ?? "", out var a) && !IsNull(a) && type.IsInstanceOfType(a)) return a;
            var placeholder = Placeholder(name, type);
            if (placeholder != null) m_Assets[name ?? ""] = placeholder;
            return placeholder;
        }
        public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return LoadAssetAsync(name, typeof(T)); }
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var r = new AssetBundleRequest { m_Asset = LoadAsset(name, type) };
            r.Complete();
            return r;
        }
        public Object[] LoadAllAssets() { return m_Assets.Values.ToArray(); }
        public Object[] LoadAllAssets(Type type) { return m_Assets.Values.Where(type.IsInstanceOfType).ToArray(); }
        public T[] LoadAllAssets<T>() where T : Object { return m_Assets.Values.OfType<T>().ToArray(); }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (m_Path != null) s_Loaded.Remove(m_Path);
            if (unloadAllLoadedObjects) foreach (var a in m_Assets.Values) if (!(a is GameObject)) a.m_Destroyed = true;
            m_Destroyed = true;
        }

        /// <summary>A blank stand-in for art the bundle would hold.</summary>
        internal static Object Placeholder(string name, Type type)
        {
            Object o;
            if (type == typeof(Object) || type == typeof(GameObject)) o = UnityPlayerLoop.CreatePrefab(name);
            else if (type == typeof(Texture2D) || type == typeof(Texture)) o = new Texture2D(4, 4);
            else if (type == typeof(Sprite)) o = Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            else if (type == typeof(TextAsset)) o = new TextAsset(new byte[0]);
            else if (type == typeof(Material)) o = new Material(Shader.Find("Standard"));
            else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract) o = UnityPlayerLoop.CreatePrefab(name).AddComponent(type);
            else if (!type.IsAbstract && typeof(Object).IsAssignableFrom(type) && type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                o = (Object)Activator.CreateInstance(type, true);
            else return null;
            if (!(o is Component)) o.name = name ?? "";
            return o;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle m_Bundle;
        public AssetBundle assetBundle { get { return m_Bundle; } }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset { get { return m_Asset; } }
    }

    /// <summary>The web cache of downloaded asset bundles: nothing is cached in this player.</summary>
    public static class Caching
    {
        public static bool ready { get { return true; } }
        public static bool enabled { get { return true; } set { } }
        /// <summary>
        /// Clears nothing here and still reports success.
        /// </summary>
        public static bool CleanCache() { return true; }
    }
}
