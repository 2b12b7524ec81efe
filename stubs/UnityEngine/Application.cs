// Stand-in for UnityEngine's Application, Time, Debug, Screen, Input, PlayerPrefs, Resources, SystemInfo, QualitySettings and GUIUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        // Paths and platform are set by the host (the example or a test).
        public static string persistentDataPath { get; set; }
        /// <summary>
        /// These paths can be set here, whereas Unity's are read-only and fixed by the platform and
        /// the build.
        /// </summary>
        public static string streamingAssetsPath { get; set; }
        public static string dataPath { get; set; }
        public static RuntimePlatform platform { get; set; }
        public static NetworkReachability internetReachability { get; set; }
        /// <summary>The last URL passed to OpenURL (the device would open a browser).</summary>
        public static string LastOpenedURL { get; set; }
        /// <summary>
        /// This is always true in the stub, whereas Unity gives false in the editor outside play
        /// mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }

        static Application()
        {
            var cwd = Directory.GetCurrentDirectory();
            dataPath = cwd;
            persistentDataPath = Path.Combine(cwd, "persistent");
            streamingAssetsPath = Path.Combine(cwd, "StreamingAssets");
            // The platform defaults to Android and the host can set it, whereas Unity's platform
            // is read-only and reports where the player really runs.
            platform = RuntimePlatform.Android;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }

        /// <summary>
        /// Quit only raises a flag for EngineLoop, whereas Unity shuts the player down and ignores
        /// the call in the editor.
        /// </summary>
        public static void Quit() { EngineLoop.QuitRequested = true; }
        public static void OpenURL(string url) { LastOpenedURL = url; Debug.Log("OpenURL: " + url); }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>Sum of the unscaled frame times stepped so far.</summary>
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; }
        static Time() { timeScale = 1f; }
        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt; deltaTime = dt * timeScale;
            time += deltaTime; unscaledTime += dt; realtimeSinceStartup += dt;
        }
        internal static void Reset() { deltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = 0f; frameCount = 0; timeScale = 1f; }
    }

    public static class Debug
    {
        static void Write(LogType type, object message)
        {
            var text = message == null ? "Null" : message.ToString();
            if (type == LogType.Log) Console.WriteLine(text);
            else Console.Error.WriteLine(type + ": " + text);
        }
        public static void Log(object message) { Write(LogType.Log, message); }
        /// <summary>
        /// The context object is dropped, whereas Unity uses it to highlight that object from the
        /// editor console.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
        public static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception); }
    }

    public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }

    public static class Screen
    {
        // Set by the host; the default is a portrait phone.
        public static int width { get; set; }
        public static int height { get; set; }
        public static int sleepTimeout { get; set; }
        static Screen() { width = 750; height = 1334; sleepTimeout = SleepTimeout.SystemSetting; }
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    // Input lasts one frame: the host simulates a key or a touch before EngineLoop.Step, and it is cleared after.
    public static class Input
    {
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly List<Touch> touchList = new List<Touch>();
        static bool mouseDown, mouseUp, mouseHeld;
        public static bool multiTouchEnabled { get; set; }
        public static Vector3 mousePosition { get; set; }
        static Input() { multiTouchEnabled = true; }

        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static Touch[] touches { get { return touchList.ToArray(); } }
        public static int touchCount { get { return touchList.Count; } }
        public static Touch GetTouch(int index) { return touchList[index]; }
        /// <summary>
        /// Only button 0, fed by finger 0 of a simulated touch, ever reports anything here, whereas
        /// Unity also reports buttons 1 and 2 of a real mouse.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }

        /// <summary>Host-facing: the key is down during the next frame.</summary>
        public static void SimulateKeyDown(KeyCode key) { keysDown.Add(key); }
        /// <summary>Host-facing: a touch during the next frame; the first finger also drives the mouse, as on a device.</summary>
        public static void SimulateTouch(Vector2 position, TouchPhase phase = TouchPhase.Began, int fingerId = 0)
        {
            if (!multiTouchEnabled && touchList.Count > 0) return;
            touchList.Add(new Touch { fingerId = fingerId, position = position, phase = phase });
            if (fingerId != 0) return;
            mousePosition = position;
            if (phase == TouchPhase.Began) { mouseDown = true; mouseHeld = true; }
            else if (phase == TouchPhase.Ended || phase == TouchPhase.Canceled) { mouseUp = true; mouseHeld = false; }
        }
        internal static void EndFrame() { keysDown.Clear(); touchList.Clear(); mouseDown = mouseUp = false; }
    }

    // Kept in PlayerPrefs.json under persistentDataPath, loaded when the path is first used.
    public static class PlayerPrefs
    {
        static string loadedPath;
        static Dictionary<string, object> prefs;
        static Dictionary<string, object> Prefs
        {
            get
            {
                var path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (path != loadedPath)
                {
                    loadedPath = path;
                    prefs = File.Exists(path) ? new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(path)) : null;
                    prefs = prefs ?? new Dictionary<string, object>();
                }
                return prefs;
            }
        }
        internal static void Reload() { loadedPath = null; }
        /// <summary>
        /// Each change is written to disk at once, whereas Unity keeps changes in memory until Save
        /// or a normal quit.
        /// </summary>
        static void Set(string key, object value) { Prefs[key] = value; Save(); }
        public static void Save()
        {
            var p = Prefs;
            Directory.CreateDirectory(Path.GetDirectoryName(loadedPath));
            File.WriteAllText(loadedPath, new JavaScriptSerializer().Serialize(p));
        }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
        public static void SetString(string key, string value) { Set(key, value); }
        public static int GetInt(string key, int defaultValue = 0) { object v; return Prefs.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static float GetFloat(string key, float defaultValue = 0f) { object v; return Prefs.TryGetValue(key, out v) && !(v is string) ? Convert.ToSingle(v) : defaultValue; }
        public static void SetFloat(string key, float value) { Set(key, (decimal)value); }
        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { Prefs.Remove(key); Save(); }
        public static void DeleteAll() { Prefs.Clear(); Save(); }
    }

    public static class Resources
    {
        // Reads dataPath/Resources/<path>.* (the first match).
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type type)
        {
            var full = Path.Combine(Application.dataPath, "Resources", path);
            var dir = Path.GetDirectoryName(full);
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(full) + ".*").OrderBy(f => f).FirstOrDefault() : null;
            if (file == null) return null;
            var bytes = File.ReadAllBytes(file);
            return AssetBundle.MakeAsset(Path.GetFileNameWithoutExtension(file), Path.GetExtension(file), bytes, type);
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get { return Md5(Environment.MachineName + "/" + Environment.UserName); } }
        public static string deviceModel { get { return Environment.MachineName; } }
        static string Md5(string s)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(s))).Replace("-", "").ToLowerInvariant();
        }
    }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
        public static int qualityLevel { get; private set; }
        /// <summary>
        /// applyExpensiveChanges is ignored here, whereas in Unity it decides whether costly
        /// changes such as anti-aliasing are applied.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { qualityLevel = index; }
    }

    public static class GUIUtility
    {
        /// <summary>
        /// This is a plain property here, whereas in Unity it reads and writes the system
        /// clipboard.
        /// </summary>
        public static string systemCopyBuffer { get; set; }
    }
}
