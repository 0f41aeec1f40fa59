// Stand-in for the Unity engine's rendering types (UnityEngine.dll): cameras, renderers, materials, textures, sprites, canvases, IMGUI; they hold values and draw nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Rendering types hold values and draw nothing. Camera maps between world and screen with a
    /// perspective projection built from fieldOfView and the screen aspect. Texture2D stores RGBA
    /// pixels and can write them out as a PNG.
    /// </summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        // The first enabled, active camera tagged MainCamera; a scene always has one, so one is made if none is left.
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                // Unity's Camera.main returns null when no enabled camera is tagged MainCamera,
                // but this stub makes and tags a new camera instead.
                GameObject go = new GameObject("Main Camera");
                go.tag = "MainCamera";
                return go.AddComponent<Camera>();
            }
        }

        float Aspect { get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; } }
        float TanHalfFov { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        // Perspective projection: screen pixels, with z as the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float z = Math.Abs(v.z) < 1e-6f ? 1e-6f : v.z;
            float h = TanHalfFov, w = h * Aspect;
            return new Vector3((v.x / (z * w) * 0.5f + 0.5f) * Screen.width, (v.y / (z * h) * 0.5f + 0.5f) * Screen.height, v.z);
        }

        // World direction of the ray through a screen point (inverse of the projection above).
        internal Vector3 ScreenDirection(Vector2 p)
        {
            float h = TanHalfFov, w = h * Aspect;
            float sx = Screen.width > 0 ? p.x / Screen.width : 0.5f, sy = Screen.height > 0 ? p.y / Screen.height : 0.5f;
            return (transform.rotation * new Vector3((sx * 2f - 1f) * w, (sy * 2f - 1f) * h, 1f)).normalized;
        }
    }

    public class Renderer : Component
    {
        internal List<Material> m_Materials = new List<Material>();
        public Material[] materials { get { return m_Materials.ToArray(); } }
        public Material material
        {
            // The getter returns the stored material itself, or a new blank one, whereas Unity
            // hands back a per-renderer copy on first access.
            get { if (m_Materials.Count == 0) m_Materials.Add(new Material()); return m_Materials[0]; }
            set { if (m_Materials.Count == 0) m_Materials.Add(value); else m_Materials[0] = value; }
        }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[0];
        public int positionCount { get { return m_Positions.Length; } set { Array.Resize(ref m_Positions, Math.Max(0, value)); } }
        public void SetVertexCount(int count) { positionCount = count; }
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            m_Positions[index] = position;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        public Color color { get; set; } = Color.white;
        public Vector2 mainTextureOffset { get; set; }
        public Texture GetTexture(string name) { Texture t; return m_Textures.TryGetValue(name, out t) ? t : null; }
        public void SetTexture(string name, Texture value) { m_Textures[name] = value; }
    }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12 }

    public class Texture : Object
    {
        protected int m_Width, m_Height;
        protected Texture() { }
        public virtual int width { get { return m_Width; } }
        public virtual int height { get { return m_Height; } }
    }

    // Pixels are kept (RGBA); the screen that ReadPixels reads is blank black.
    public class Texture2D : Texture
    {
        Color32[] m_Pixels;

        Texture2D() : this(2, 2) { }   // a blank asset for Resources.Load
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width; m_Height = height; format = textureFormat;
            m_Pixels = new Color32[Math.Max(0, width * height)];
        }
        public TextureFormat format { get; private set; }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
        }
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, Color.black);
        }
        /// <summary>
        /// Does nothing here, whereas Unity uploads the changed pixels to the graphics card.
        /// </summary>
        public void Apply() { }

        // An 8-bit RGBA PNG of the pixels (rows bottom-up in the texture, top-down in the file).
        public byte[] EncodeToPNG()
        {
            MemoryStream raw = new MemoryStream();
            for (int y = m_Height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < m_Width; x++) { Color32 c = m_Pixels[y * m_Width + x]; raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a); }
            }
            MemoryStream z = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            byte[] ihdr = new byte[13];
            BigEndian(ihdr, 0, (uint)m_Width); BigEndian(ihdr, 4, (uint)m_Height); ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BigEndian(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            BigEndian(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            byte[] tail = new byte[4];
            BigEndian(tail, 0, ~crc);
            s.Write(head, 0, 8); s.Write(data, 0, data.Length); s.Write(tail, 0, 4);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // pixelsPerUnit is ignored, and pivot is kept as passed, normalized, whereas Unity's
            // Sprite.pivot reports it in pixels within rect.
            return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };
        }
    }

    public class Canvas : Behaviour
    {
        /// <summary>
        /// Does nothing, whereas Unity forces every canvas to update its content.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    // The color a Graphic's fades act on (Graphic.color itself is left as set).
    public class CanvasRenderer : Component
    {
        Color m_Color = Color.white;
        public void SetColor(Color color) { m_Color = color; }
        public void SetAlpha(float alpha) { m_Color.a = alpha; }
        public float GetAlpha() { return m_Color.a; }
    }

    public static class RectTransformUtility
    {
        // Where the ray through the screen point meets the rectangle's plane (no camera: a screen-space overlay canvas).
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Vector3 origin = cam != null ? cam.transform.position : new Vector3(screenPoint.x, screenPoint.y, -100f);
            Vector3 dir = cam != null ? cam.ScreenDirection(screenPoint) : Vector3.forward;
            Vector3 normal = rect.rotation * Vector3.back;
            float denom = Vector3.Dot(dir, normal);
            if (Math.Abs(denom) < 1e-6f) return false;
            float t = Vector3.Dot(rect.position - origin, normal) / denom;
            if (t < 0) return false;
            worldPoint = origin + dir * t;
            return true;
        }
    }

    public class ParticleSystem : Component
    {
        public void Play() { }   // nothing is emitted
    }

    // Immediate-mode GUI: nothing is drawn and no button is ever pressed.
    public static class GUI
    {
        public static int depth { get; set; }
        // Stand-in only: the label of the on-screen (OnGUI) button the player presses in the next frame's OnGUI.
        public static string PressedButton;
        public static bool Button(Rect position, string text) { return text != null && text == PressedButton; }
        public static void Label(Rect position, string text) { }
    }

    public class GUIElement : Behaviour { }

    public class GUIText : GUIElement
    {
        Material m_Material;
        public int fontSize { get; set; }
        public Material material { get { return m_Material ?? (m_Material = new Material()); } set { m_Material = value; } }
    }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
        public static int pixelLightCount { get; set; }
        public static int vSyncCount { get; set; }
    }
}
