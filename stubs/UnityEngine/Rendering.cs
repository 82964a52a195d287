// Stand-in for the Unity engine (UnityEngine): renderers, sprites, textures, materials and shaders — they keep their
// values and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear }
    public enum TextureFormat { RGBA32 = 4 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>A texture whose pixels are kept in memory (SetPixel/GetPixel are real; Apply uploads nothing).</summary>
    public sealed class Texture2D : Texture
    {
        Color32[] m_Pixels;
        int m_Width, m_Height;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        /// <summary>
        /// mipChain and linear are ignored in this stub, while in Unity they decide whether the
        /// texture gets mipmaps and whether it is sampled in linear color space.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            Resize(width, height);
        }

        public TextureFormat format { get; private set; }
        public override int width { get { return m_Width; } set { } }
        public override int height { get { return m_Height; } set { } }

        void Resize(int w, int h) { m_Width = Math.Max(0, w); m_Height = Math.Max(0, h); m_Pixels = new Color32[m_Width * m_Height]; }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
        }
        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < m_Pixels.Length) throw new ArgumentException("Texture2D.SetPixels32: size of data to be filled was larger than the size of data available in the source array.");
            Array.Copy(colors, m_Pixels, m_Pixels.Length);
        }
        public void Apply() { }

        /// <summary>Reads the PNG's size from its header (pixels are not decoded: the texture is left clear at that size).</summary>
        public bool LoadImage(byte[] data)
        {
            // Only PNG data is accepted here, so JPG data gives false, whereas Unity's LoadImage
            // also reads JPG.
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != (byte)'P' || data[2] != (byte)'N' || data[3] != (byte)'G') return false;
            int w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            int h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            Resize(w, h);
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect { get { return rect; } }
        /// <summary>Pivot in pixels from the rect's lower left corner.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        /// <summary>pivot is given normalized (0..1) in the rect, as Unity takes it.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly Dictionary<int, object> s_Globals = new Dictionary<int, object>();

        public static int PropertyToID(string name)
        {
            lock (s_Ids) { if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1; return id; }
        }
        /// <summary>
        /// Any name gives a new Shader in this stub, even one that exists nowhere; Unity's
        /// Shader.Find returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static void SetGlobalFloat(int nameID, float value) { s_Globals[nameID] = value; }
    }

    /// <summary>Shader properties by id, as Material and MaterialPropertyBlock keep them.</summary>
    public class ShaderProperties
    {
        internal readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();
        T Get<T>(int id) { return m_Values.TryGetValue(id, out var v) && v is T t ? t : default; }

        public void SetFloat(int nameID, float value) { m_Values[nameID] = value; }
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_Values[nameID] = value; }
        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_Values[nameID] = value; }
        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_Values[nameID] = value; }
        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public Texture GetTexture(string name) { return Get<Texture>(Shader.PropertyToID(name)); }
    }

    public sealed class Material : Object
    {
        [NonSerialized] internal ShaderProperties m_Props = new ShaderProperties();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader; color = source.color; name = source.name;
            foreach (var kv in source.m_Props.m_Values) m_Props.m_Values[kv.Key] = kv.Value;
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;

        public void SetFloat(string name, float value) { m_Props.SetFloat(name, value); }
        public void SetColor(string name, Color value) { m_Props.SetColor(name, value); }
        public void SetVector(string name, Vector4 value) { m_Props.SetVector(name, value); }
        public Texture GetTexture(string name) { return m_Props.GetTexture(name); }
        public void SetTextureOffset(string name, Vector2 value) { m_Props.SetVector(name + "_ST_Offset", new Vector4(value.x, value.y, 0f, 0f)); }
    }

    public sealed class MaterialPropertyBlock : ShaderProperties
    {
    }

    public struct SortingLayer
    {
        static readonly List<string> s_Names = new List<string> { "Default" };
        /// <summary>Layer ids by name; unknown names get the next id (the project's layer list isn't available).</summary>
        public static int NameToID(string name)
        {
            int i = s_Names.IndexOf(name);
            if (i < 0) { s_Names.Add(name); i = s_Names.Count - 1; }
            return i;
        }
        public static string IDToName(int id) { return id >= 0 && id < s_Names.Count ? s_Names[id] : ""; }
    }

    public class Renderer : Component
    {
        [NonSerialized] internal MaterialPropertyBlock m_Block;
        Material m_Material, m_SharedMaterial;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get { return SortingLayer.IDToName(sortingLayerID); } set { sortingLayerID = SortingLayer.NameToID(value); } }
        /// <summary>The renderer's own material (copied from the shared one on first use, as Unity does).</summary>
        public Material material
        {
            get { if (m_Material == null) m_Material = m_SharedMaterial != null ? new Material(m_SharedMaterial) : new Material((Shader)null); return m_Material; }
            set { m_Material = value; m_SharedMaterial = value; }
        }
        public Material sharedMaterial { get { return m_Material ?? m_SharedMaterial; } set { m_SharedMaterial = value; m_Material = null; } }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_Block = new MaterialPropertyBlock();
            if (properties != null) foreach (var kv in properties.m_Values) m_Block.m_Values[kv.Key] = kv.Value;
        }
    }

    public class SpriteRenderer : Renderer
    {
        Sprite m_Sprite;
        Vector2 m_Size;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; if (value != null) m_Size = new Vector2(value.rect.width / value.pixelsPerUnit, value.rect.height / value.pixelsPerUnit); } }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get { return m_Size; } set { m_Size = value; } }
    }

    public class TrailRenderer : Renderer { }
}

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get { return SortingLayer.IDToName(sortingLayerID); } set { sortingLayerID = SortingLayer.NameToID(value); } }
    }
}
