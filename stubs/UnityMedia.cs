// Stand-in for the Unity engine (UnityEngine): renderers, textures, the camera, audio, animation, IMGUI, WWW,
// scene management, the Android bridge, Social and Analytics. Nothing is drawn or heard; what was asked is kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Material : Object
    {
        public Color color = Color.white;
        public Dictionary<string, float> floats = new Dictionary<string, float>();
        public Material() { }
        public Material(Material source) { color = source.color; floats = new Dictionary<string, float>(source.floats); }
        public void SetFloat(string property, float value) => floats[property] = value;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        public Material sharedMaterial = new Material();
        [NonSerialized] Material instance;

        /// <summary> The renderer's own copy of its material, made on first use as Unity does. </summary>
        public Material material => instance ?? (instance = new Material(sharedMaterial));
        public Material[] materials => new[] { material };
        public bool isVisible => enabled && gameObject.activeInHierarchy;
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        /// <summary> The sprite's size at 100 pixels a unit, scaled, centred on the object. </summary>
        public Bounds bounds => new Bounds(transform.position, sprite == null ? Vector3.zero
            : Vector3.Scale(transform.lossyScale, new Vector3(sprite.rect.width / 100f, sprite.rect.height / 100f, 0)));
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = texture.name };
    }

    public enum TextureFormat { ARGB32 = 5, RGB24 = 3, RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public int width, height;
        public TextureWrapMode wrapMode;
    }

    public class Texture2D : Texture
    {
        internal Color[] pixels;

        public Texture2D(int width, int height) { Resize(width, height); }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        void Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }

        /// <summary> Reads a PNG's size from its header; the pixels stay blank. </summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            Resize(ReadInt(data, 16), ReadInt(data, 20));
            return true;
        }

        public void Apply() { }

        /// <summary> Copies pixels from RenderTexture.active. </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < from.width && sy < from.height && dx < width && dy < height) pixels[dy * width + dx] = from.pixels[sy * from.width + sx];
                }
        }

        /// <summary> A real PNG of the pixels (8-bit RGBA). </summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    var c = pixels[y * width + x];
                    foreach (var v in new[] { c.r, c.g, c.b, c.a }) raw.WriteByte((byte)Mathf.Clamp(v * 255f, 0, 255));
                }
            }
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true)) raw.WriteTo(z);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var block = new byte[data.Length + 12];
            WriteInt(block, 0, data.Length);
            for (int i = 0; i < 4; i++) block[4 + i] = (byte)type[i];
            data.CopyTo(block, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < data.Length + 8; i++)
            {
                crc ^= block[i];
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            WriteInt(block, data.Length + 8, (int)~crc);
            s.Write(block);
        }

        static int ReadInt(byte[] b, int i) => b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];
        static void WriteInt(byte[] b, int i, int v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        internal Color[] pixels;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; pixels = new Color[width * height]; }
    }

    public class Camera : Behaviour
    {
        public float aspect = 16f / 9f;
        public RenderTexture targetTexture;

        /// <summary> The renderer is not rebuilt: rendering leaves the target blank. </summary>
        public void Render()
        {
            if (targetTexture != null) Array.Clear(targetTexture.pixels);
        }
    }

    public class AudioClip : Object
    {
        public float length;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    /// <summary> Keeps what it was asked to play; makes no sound. </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float spatialBlend = 1f;
        [NonSerialized] public List<AudioClip> played = new List<AudioClip>();

        public void Play() { if (clip != null) played.Add(clip); }
        public void PlayOneShot(AudioClip oneShot) { if (oneShot != null) played.Add(oneShot); }
    }

    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    /// <summary> Keeps the clip it plays; a clip lasts one second unless the host gives it a length. </summary>
    public class Animation : Behaviour
    {
        public string clip = "Default";
        [NonSerialized] public string playing;
        [NonSerialized] public int plays;

        public bool isPlaying => playing != null;
        public bool Play() => Play(clip);
        public bool Play(PlayMode mode) => Play(clip);
        public bool Play(string name) { playing = name; plays++; return true; }
        public void CrossFade(string name) => Play(name);
        public void Stop() => playing = null;
    }

    public class GUIStyle { }

    public enum EventType { MouseUp, Repaint, Layout }

    /// <summary> The GUI event that OnGUI is called for. </summary>
    public class Event
    {
        public static Event current { get; } = new Event();
        public EventType type;
    }

    /// <summary> Immediate-mode GUI: OnGUI runs for a layout, a mouse up when the pointer was released, and a repaint each frame;
    /// keeps what the repaint draws; a button is true at the mouse up inside it (GUI rects have their origin at the top left). </summary>
    public static class GUI
    {
        public static int depth;
        public static Color color = Color.white;
        public static List<string> drawn = new List<string>();

        internal static EventType[] BeginFrame()
        {
            drawn.Clear();
            return Input.GetMouseButtonUp(0) ? new[] { EventType.Layout, EventType.MouseUp, EventType.Repaint } : new[] { EventType.Layout, EventType.Repaint };
        }

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
        {
            if (Event.current.type == EventType.Repaint) drawn.Add($"texture {image?.width}x{image?.height} at {position} coords {texCoords} alpha {color.a:0.##}");
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            var p = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            return Event.current.type == EventType.MouseUp && position.Contains(p);
        }
    }

    /// <summary> Fetches over HTTP with HttpClient, honouring the proxy setting; a coroutine waiting on it resumes once it is done. </summary>
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly Task<byte[]> request;
        string failure;

        public WWW(string url)
        {
            request = client.GetByteArrayAsync(url);
        }

        internal void WaitDone()
        {
            try { request.Wait(); }
            catch (AggregateException e) { failure = e.InnerException?.Message ?? e.Message; }
        }

        public string error { get { WaitDone(); return failure; } }
        public byte[] bytes { get { WaitDone(); return failure == null ? request.Result : new byte[0]; } }
        public string text => System.Text.Encoding.UTF8.GetString(bytes);
        public void Dispose() { }
    }

    /// <summary> The device's Java bridge: keeps every call; an intent keeps its action, type and extras, and
    /// startActivity keeps the intent. </summary>
    public class AndroidJavaObject : IDisposable
    {
        public static List<AndroidJavaObject> startedActivities = new List<AndroidJavaObject>();
        public readonly string className;
        public string action, type;
        public Dictionary<string, object> extras = new Dictionary<string, object>();
        public object value;

        public AndroidJavaObject(string className, params object[] args) { this.className = className; value = args.FirstOrDefault(); }

        public void Call(string method, params object[] args)
        {
            if (method == "startActivity") startedActivities.Add((AndroidJavaObject)args[0]);
        }

        public T Call<T>(string method, params object[] args)
        {
            switch (method)
            {
                case "setAction": action = (string)args[0]; break;
                case "setType": type = (string)args[0]; break;
                case "putExtra": extras[(string)args[0]] = args[1]; break;
            }
            return (T)(object)this;
        }

        public T CallStatic<T>(string method, params object[] args) => (T)(object)new AndroidJavaObject(className + "." + method, args);

        /// <summary> Intent's constants are named as on the device; other statics are objects of the device. </summary>
        public T GetStatic<T>(string field)
        {
            if (typeof(T) == typeof(string))
                return (T)(object)(field.StartsWith("ACTION_") ? "android.intent.action." + field.Substring(7) : "android.intent.extra." + field.Substring(6));
            return (T)(object)new AndroidJavaObject(field);
        }

        public override string ToString() => value?.ToString() ?? className;
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    /// <summary> The platform's achievements: keeps the progress reported per id. </summary>
    public static class Social
    {
        public static Dictionary<string, double> progress = new Dictionary<string, double>();

        public static void ReportProgress(string achievementID, double progressValue, Action<bool> callback)
        {
            progress[achievementID] = progressValue;
            callback?.Invoke(true);
        }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    /// <summary> Keeps the events sent. </summary>
    public static class Analytics
    {
        public static List<(string name, IDictionary<string, object> data)> events = new List<(string, IDictionary<string, object>)>();

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            events.Add((customEventName, eventData));
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    /// <summary> Loads at the end of the frame the scene that the host registered under that name. </summary>
    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };
        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            Engine.RequestScene(sceneName);
            return new AsyncOperation();
        }
    }
}
