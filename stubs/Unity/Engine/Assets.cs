// Stand-in for the Unity engine, written for this project: asset types (textures, sprites, materials, clips, text)
// as plain value holders; nothing is rendered or played.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        internal int w, h;
        public virtual int width { get => w; set => w = value; }
        public virtual int height { get => h; set => h = value; }
    }

    public class Texture2D : Texture
    {
        internal byte[] data = Array.Empty<byte>();
        public Texture2D(int width, int height) { w = width; h = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
        /// <summary>Stores the bytes; reads width/height from a PNG header when present.</summary>
        public bool LoadImage(byte[] bytes)
        {
            // Unlike Unity, the bytes are not decoded. Only a PNG header changes the size, so
            // other images keep the old size. EncodeToPNG hands back these same bytes.
            if (bytes == null || bytes.Length == 0) return false;
            data = (byte[])bytes.Clone();
            if (bytes.Length >= 24 && bytes[0] == 0x89 && bytes[1] == (byte)'P' && bytes[2] == (byte)'N' && bytes[3] == (byte)'G')
            {
                w = (bytes[16] << 24) | (bytes[17] << 16) | (bytes[18] << 8) | bytes[19];
                h = (bytes[20] << 24) | (bytes[21] << 16) | (bytes[22] << 8) | bytes[23];
            }
            return true;
        }
        public byte[] EncodeToPNG() => (byte[])data.Clone();
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
        public Rect rect { get; internal set; }
        public Vector2 pivot { get; internal set; }
        public float pixelsPerUnit { get; internal set; } = 100f;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
    }

    /// <summary>
    /// This always returns a new shader, unlike Unity, which gives null for a name it cannot find.
    /// </summary>
    public class Shader : Object { public static Shader Find(string name) => new Shader { name = name }; }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            if (source == null) return;
            name = source.name; shader = source.shader;
            foreach (var kv in source.props) props[kv.Key] = kv.Value;
        }
        internal override Object CloneAsset() => new Material(this) { name = name + "(Clone)" };
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        T Get<T>(string key, T def) => props.TryGetValue(key, out var v) && v is T t ? t : def;
        /// <summary>
        /// _Color and _MainTex count as present whatever the shader is; in Unity the answer depends
        /// on the shader.
        /// </summary>
        public bool HasProperty(string name) => props.ContainsKey(name) || name == "_Color" || name == "_MainTex";
        public void SetColor(string name, Color value) => props[name] = value;
        public Color GetColor(string name) => Get(name, Color.white);
        public void SetFloat(string name, float value) => props[name] = value;
        public float GetFloat(string name) => Get(name, 0f);
        public void SetTexture(string name, Texture value) => props[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void SetTextureOffset(string name, Vector2 value) => props[name + "_ST_offset"] = value;
        public Vector2 GetTextureOffset(string name) => Get(name + "_ST_offset", Vector2.zero);
        public void SetTextureScale(string name, Vector2 value) => props[name + "_ST_scale"] = value;
        public Vector2 GetTextureScale(string name) => Get(name + "_ST_scale", Vector2.one);
    }

    public class AudioClip : Object { public float length { get; set; } = 1f; }

    public class TextAsset : Object
    {
        readonly byte[] content;
        public TextAsset() : this("") { }
        public TextAsset(string text) { content = Encoding.UTF8.GetBytes(text ?? ""); }
        public string text => Encoding.UTF8.GetString(content);
        public byte[] bytes => (byte[])content.Clone();
        public override string ToString() => text;
    }

    public class RuntimeAnimatorController : Object { }
    public class AnimationClip : Object { public float length { get; set; } = 1f; }
    public class Font : Object { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Runtime.FindCallback(type, "Awake")?.Invoke(so, null);
            Runtime.FindCallback(type, "OnEnable")?.Invoke(so, null);
            return so;
        }
    }
}
