// Stand-in for the Unity engine (UnityEngine): the player loop the host drives, time, input, the screen,
// the application, PlayerPrefs, Resources and the log. Not the engine: nothing is rendered or played.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary> The host's handle on the player loop: scenes, prefabs, frames. </summary>
    public static class Engine
    {
        internal static List<GameObject> roots = new List<GameObject>();
        internal static List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        static List<(float time, Action action)> scheduled = new List<(float, Action)>();
        static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static bool building;
        static string pendingScene;
        internal static string activeScene = "";

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary> Makes a prefab of a built object: it leaves the scene and Resources.Load finds it by path. </summary>
        public static GameObject RegisterPrefab(string path, GameObject go)
        {
            roots.Remove(go);
            go.asset = true;
            if (path != null) prefabs[path] = go;
            return go;
        }

        /// <summary> Every object of the scene, active or not, in hierarchy order. </summary>
        public static IEnumerable<GameObject> SceneObjects() =>
            roots.ToList().SelectMany(r => r.transform.Walk(true)).Select(t => t.gameObject);

        public static GameObject Find(string name) => SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy)
            ?? SceneObjects().FirstOrDefault(g => g.name == name);

        public static void LoadScene(string name)
        {
            foreach (var root in roots.ToList())
                if (!root.keepOnLoad) DestroyNow(root);
            activeScene = name;
            building = true;
            try { scenes[name](); }
            finally { building = false; }
            foreach (var root in roots.ToList()) Activate(root);
        }

        internal static void RequestScene(string name) => pendingScene = name;

        /// <summary> Runs one frame of the player loop. </summary>
        public static void Frame()
        {
            Time.Advance();
            var all = Behaviours();
            foreach (var b in all)
                if (b.isActiveAndEnabled && !b.started) { b.started = true; Call(b, "Start"); }
            foreach (var b in all)
                if (b.isActiveAndEnabled && b.started) Call(b, "Update");
            foreach (var s in scheduled.Where(s => Time.time >= s.time).ToList())
            {
                scheduled.Remove(s);
                try { s.action(); } catch (Exception e) { Debug.LogException(e); }
            }
            foreach (var b in Behaviours())
                foreach (var c in b.coroutines.ToList())
                {
                    if (!c.done && c.Ready) c.Step();
                    if (c.done) b.coroutines.Remove(c);
                }
            foreach (var b in Behaviours())
                if (b.isActiveAndEnabled && b.started) Call(b, "LateUpdate");
            foreach (var type in GUI.BeginFrame())
            {
                Event.current.type = type;
                foreach (var b in Behaviours())
                    if (b.isActiveAndEnabled && b.started) Call(b, "OnGUI");
            }
            foreach (var d in destroyQueue.Where(d => Time.time >= d.time).ToList())
            {
                destroyQueue.Remove(d);
                DestroyNow(d.obj);
            }
            Input.EndFrame();
            if (pendingScene != null)
            {
                var name = pendingScene;
                pendingScene = null;
                LoadScene(name);
            }
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        /// <summary> Runs an action on the loop once the given seconds of game time have passed. </summary>
        public static void Schedule(float delaySeconds, Action action) => scheduled.Add((Time.time + delaySeconds, action));

        /// <summary> The device pauses or resumes the app: every script hears OnApplicationPause. </summary>
        public static void Pause(bool paused)
        {
            foreach (var b in Behaviours()) CallByName(b, "OnApplicationPause", paused);
        }

        static List<MonoBehaviour> Behaviours() =>
            roots.ToList().SelectMany(r => r.transform.Walk(false)).SelectMany(t => t.gameObject.components.OfType<MonoBehaviour>()).ToList();

        internal static void Activate(GameObject go)
        {
            if (building || !go.activeInHierarchy) return;
            foreach (var t in go.transform.Walk(false).ToList())
                foreach (var b in t.gameObject.components.OfType<MonoBehaviour>().ToList())
                {
                    if (!t.gameObject.activeInHierarchy || b.destroyed) continue;
                    if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
                    if (b.enabled && !b.onEnabled && t.gameObject.activeInHierarchy) { b.onEnabled = true; Call(b, "OnEnable"); }
                }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var t in go.transform.Walk(false).ToList())
                foreach (var b in t.gameObject.components.OfType<MonoBehaviour>().ToList())
                {
                    b.StopAllCoroutines();
                    if (b.onEnabled) { b.onEnabled = false; Call(b, "OnDisable"); }
                }
        }

        internal static void SetEnabled(MonoBehaviour b, bool value)
        {
            if (value && !b.onEnabled) { b.onEnabled = true; Call(b, "OnEnable"); }
            else if (!value && b.onEnabled) { b.onEnabled = false; Call(b, "OnDisable"); }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                foreach (var t in go.transform.Walk(true).ToList())
                    foreach (var c in t.gameObject.components.ToList())
                    {
                        if (c is MonoBehaviour b && b.awoken) Call(b, "OnDestroy");
                        c.destroyed = true;
                    }
                foreach (var t in go.transform.Walk(true).ToList()) t.gameObject.destroyed = true;
                if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
                roots.Remove(go);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    b.StopAllCoroutines();
                    if (b.onEnabled) { b.onEnabled = false; Call(b, "OnDisable"); }
                    if (b.awoken) Call(b, "OnDestroy");
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            // Takes the first method of that name with at most one parameter and checks no
            // parameter type, while Unity calls a message only when its signature fits.
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return methods[(type, name)] = m;
        }

        static void Call(MonoBehaviour b, string name) => CallByName(b, name, null);

        /// <summary> Calls a method by name as Unity calls its messages; an exception is printed and the loop goes on. </summary>
        internal static void CallByName(Object target, string name, object value)
        {
            var m = Method(target.GetType(), name);
            if (m == null) return;
            try { m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { value }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, true) { tag = source.tag };
            go.SetActiveSilently(source.activeSelf);
            map[source] = go;
            foreach (var c in source.components)
            {
                var copy = (Component)Activator.CreateInstance(c.GetType());
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
            {
                var cg = CloneHierarchy(child.gameObject, map);
                cg.transform.parentTransform = go.transform;
                go.transform.children.Add(cg.transform);
            }
            if (source.transform.parentTransform == null || !map.ContainsKey(source.transform.parentTransform)) roots.Add(go);
            return go;
        }

        /// <summary> Copies what Unity serializes: public and [SerializeField] fields (all fields of the engine's own types),
        /// pointing references inside the copied hierarchy at the copies. </summary>
        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (var t = source.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Engine).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(engineType || f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    if (CopyValue(f.GetValue(source), f.FieldType, map, out var value)) f.SetValue(target, value);
                }
            }
        }

        /// <summary> As Unity's serializer does: a serialized array, list or string is never null. </summary>
        internal static void FillSerialized(object c)
        {
            // Only public fields are filled here, though Unity's serializer also gives empty
            // values to private [SerializeField] arrays, lists and strings.
            for (var t = c.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (f.GetValue(c) == null && !f.IsInitOnly && !f.IsNotSerialized)
                    {
                        if (f.FieldType.IsArray) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                        else if (f.FieldType == typeof(string)) f.SetValue(c, "");
                        else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(f.FieldType));
                    }
        }

        static bool CopyValue(object value, Type fieldType, Dictionary<Object, Object> map, out object copy)
        {
            copy = value;
            if (value == null || value is string || value.GetType().IsValueType) return true;
            if (value is Object o) { copy = map.TryGetValue(o, out var mapped) ? mapped : o; return true; }
            if (value is Array array)
            {
                var a = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) { CopyValue(array.GetValue(i), null, map, out var e); a.SetValue(e, i); }
                copy = a;
                return true;
            }
            if (value is System.Collections.IList list && value.GetType().IsGenericType)
            {
                var l = (System.Collections.IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) { CopyValue(item, null, map, out var e); l.Add(e); }
                copy = l;
                return true;
            }
            var type = value.GetType();
            if (type.IsSerializable && !(type.Namespace ?? "").StartsWith("System"))
            {
                copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                    ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, copy, map);
                return true;
            }
            return false;
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        /// <summary>
        /// Grows with the frame count at 60 frames a second rather than with wall-clock time as in
        /// Unity, so it moves only when the host runs a frame.
        /// </summary>
        public static float realtimeSinceStartup => frameCount / 60f;
        public static float timeScale = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            // Every frame lasts a fixed timeScale/60 seconds, where Unity's deltaTime is the
            // measured length of the last frame; e.g. timeScale 0.5 gives about 0.0083 seconds
            // each frame.
            deltaTime = timeScale / 60f;
            time += deltaTime;
        }
    }

    public enum KeyCode { None, Backspace = 8, Return = 13, Escape = 27, Space = 32 }

    /// <summary> Input for the next frame, set by the host: one pointer (mouse button 0) and keys. </summary>
    public static class Input
    {
        public static Vector3 mousePosition;
        static bool held, wasHeld;
        static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static void SetPointer(Vector2 position, bool down) { mousePosition = position; held = down; }
        public static void PressKey(KeyCode key) => keysDown.Add(key);

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        /// <summary>
        /// Only button 0 is modelled, so buttons 1 and 2, which Unity reports, always read false
        /// here.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonDown(int button) => button == 0 && held && !wasHeld;
        public static bool GetMouseButtonUp(int button) => button == 0 && !held && wasHeld;

        internal static void EndFrame() { wasHeld = held; keysDown.Clear(); }
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed, settable fields, while Unity's Screen.width and height are read-only
        /// properties giving the real window size.
        /// </summary>
        public static int width = 1600;
        public static int height = 900;
    }

    public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }

    public static class Application
    {
        /// <summary> The device's data folder, which always exists: the setting GAME_DATA_PATH, or ~/.game-data. </summary>
        public static string persistentDataPath => Directory.CreateDirectory(Environment.GetEnvironmentVariable("GAME_DATA_PATH") is string p && p.Length > 0
            ? p : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-data")).FullName;
        /// <summary>
        /// Always Android and never the editor, whatever machine runs the program; Unity reports
        /// the real platform.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isEditor => false;
        /// <summary>
        /// Only stored: Time advances by one sixtieth per frame whatever this holds, while Unity
        /// aims its frame rate at it.
        /// </summary>
        public static int targetFrameRate = 60;
        public static List<string> openedUrls = new List<string>();
        /// <summary>
        /// Records the address instead of opening it as Unity does.
        /// </summary>
        public static void OpenURL(string url) => openedUrls.Add(url);
    }

    /// <summary> Key-value store kept in a file under persistentDataPath. </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(FilePath)
                        ? File.ReadAllLines(FilePath).Select(l => l.Split('\t', 2)).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1]))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        static void Set(string key, string value)
        {
            Values[key] = value;
            // Each set rewrites the whole file at once, whereas Unity keeps changes in memory
            // until PlayerPrefs.Save or quitting.
            Save();
        }

        static void Save()
        {
            File.WriteAllLines(FilePath, values.Select(p => p.Key + "\t" + Uri.EscapeDataString(p.Value)));
        }

        /// <summary>
        /// Values are kept as text whatever their type, so a key set by SetString with a non-number
        /// makes int.Parse throw here, where Unity returns the default for a key of another type.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) ? int.Parse(v) : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value.ToString());
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) => Set(key, value);
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public static class Resources
    {
        /// <summary> Text assets from the Resources folder beside the program; prefabs that the host registered. </summary>
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(TextAsset))
            {
                var full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
                var file = Directory.Exists(Path.GetDirectoryName(full))
                    ? Directory.GetFiles(Path.GetDirectoryName(full), Path.GetFileName(full) + ".*").FirstOrDefault() : null;
                return file == null ? null : (T)(Object)new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
            }
            return Engine.prefabs.TryGetValue(path, out var go) ? go as T ?? go.GetComponent<T>() : null;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        /// <summary>
        /// Prints only the type, message and first stack line to standard output, where Unity logs
        /// the full stack trace to its console.
        /// </summary>
        public static void LogException(Exception e) => Console.WriteLine("Exception: " + e.GetType().Name + ": " + e.Message + Environment.NewLine + e.StackTrace?.Split('\n').FirstOrDefault()?.Trim());
    }
}
