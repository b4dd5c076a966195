// Stand-in for the Unity engine's rendering types: Shader, Material (keeps its shader and the values set on it),
// Texture2D with ImageConversion.LoadImage (reads a PNG's width and height), Sprite, Renderer, Camera, Canvas, AudioSource.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        /// <summary>
        /// An unknown name creates and caches a new shader here, whereas Unity's Shader.Find
        /// returns null when no shader has that name.
        /// </summary>
        public static Shader Find(string name) => shaders.TryGetValue(name, out var s) ? s : shaders[name] = new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; name = shader ? shader.name : ""; }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public void SetColor(string name, Color value) => values[name] = value;
        public Color GetColor(string name) => values.TryGetValue(name, out var v) ? (Color)v : default;
        public void SetFloat(string name, float value) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out var v) ? Convert.ToSingle(v) : 0f;
        public void SetInt(string name, int value) => values[name] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public static class ImageConversion
    {
        private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            // Accepts only PNG data and reads only the header's width and height, whereas Unity's
            // LoadImage also takes JPG and decodes the pixels into the texture.
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(PngSignature)) return false;
            tex.width = BigEndian(data, 16);
            tex.height = BigEndian(data, 20);
            return true;
        }

        private static int BigEndian(byte[] d, int i) => d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3];
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public class Renderer : Component
    {
        [SerializeField] private Material[] m_Materials = new Material[1];
        public Material material { get => m_Materials.FirstOrDefault(); set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; } }
        public Material[] materials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])value.Clone(); }
    }

    public enum RenderMode { ScreenSpaceCamera, WorldSpace }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Takes the first enabled camera on a scene object, whereas Unity's Camera.main only
        /// considers cameras tagged MainCamera.
        /// </summary>
        public static Camera main => Object.live.OfType<Camera>().FirstOrDefault(c => c && c.gameObject.inScene && c.isActiveAndEnabled);
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
    }

    public class AudioSource : Behaviour { }
}
