// Stand-in for Unity's Application, SceneManager, Time, Debug, Input, PlayerPrefs, Resources, Screen and Cursor.
// Time runs at the host's fixed step; input, the save folder, the debug-build flag and the screen are host settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor, OSXPlayer, WindowsPlayer, OSXWebPlayer, OSXDashboardPlayer, WindowsWebPlayer, WindowsEditor,
        LinuxPlayer, PS4, XboxOne, WiiU
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public sealed class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        public static string persistentDataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "save");
        /// <summary>
        /// Always reports WiiU, whatever the host runs on, where Unity reports the platform the
        /// player is actually running on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.WiiU; } }
        public static string unityVersion { get { return "5.3.6f1"; } }
        public static string loadedLevelName { get { return SceneManagement.SceneManager.activeName; } }

        public static void LoadLevel(string name) { EngineHost.requestScene(name); }
        public static void Quit() { EngineHost.requestQuit(); }

        internal static void log(string condition, string stackTrace, LogType type)
        {
            if (logMessageReceived != null) logMessageReceived(condition, stackTrace, type);
        }
    }

    public sealed class Debug
    {
        public static bool isDebugBuild { get; set; }

        public static void Log(object message) { write(LogType.Log, message); }
        public static void LogWarning(object message) { write(LogType.Warning, message); }
        public static void LogError(object message) { write(LogType.Error, message); }
        public static void LogException(Exception exception) { write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace); }

        static void write(LogType type, object message, string stackTrace = "")
        {
            string text = message == null ? "Null" : message.ToString();
            if (EngineHost.echoLog) Console.WriteLine(type == LogType.Log ? text : type + ": " + text + (type == LogType.Exception ? "\n" + stackTrace : ""));
            Application.log(text, stackTrace ?? "", type);
        }
    }

    public sealed class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Advances by the host's fixed step in Time.advance, not by the wall clock as in Unity, so
        /// a slow frame counts no longer than a fast one.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
            timeSinceLevelLoad += deltaTime;
        }
    }

    public enum KeyCode
    {
        None, Backspace, Space, Escape, LeftControl, LeftCommand,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha9, A, D, E, Q, S, W
    }

    // Keys and axes are set by the host for each frame; Down and Up come from the change since the last frame.
    public sealed class Input
    {
        static readonly HashSet<string> held = new HashSet<string>(), before = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static void SetKey(string name, bool down) { if (down) held.Add(name); else held.Remove(name); }
        public static void SetKey(KeyCode key, bool down) { SetKey(key.ToString(), down); }
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

        internal static void endFrame()
        {
            before.Clear();
            before.UnionWith(held);
        }

        public static bool GetKey(string name) { return held.Contains(name); }
        public static bool GetKeyDown(string name) { return held.Contains(name) && !before.Contains(name); }
        public static bool GetKeyUp(string name) { return !held.Contains(name) && before.Contains(name); }
        public static bool GetKey(KeyCode key) { return GetKey(key.ToString()); }
        public static bool GetKeyDown(KeyCode key) { return GetKeyDown(key.ToString()); }
        public static bool GetKeyUp(KeyCode key) { return GetKeyUp(key.ToString()); }

        /// <summary>
        /// An axis the host never set gives 0 here, where Unity throws an ArgumentException for an
        /// axis that is not set up in its input settings.
        /// </summary>
        public static float GetAxisRaw(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
        /// <summary>
        /// Returns the raw value with no smoothing, unlike Unity, which eases keyboard axes toward
        /// their target over several frames.
        /// </summary>
        public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }
        public static string[] GetJoystickNames() { return new string[0]; }
    }

    // Kept in a file under persistentDataPath, written on Save and on quit. The project sets strings only.
    public sealed class PlayerPrefs
    {
        static Dictionary<string, string> prefs;

        static string file { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, string> all
        {
            get
            {
                if (prefs != null) return prefs;
                prefs = new Dictionary<string, string>();
                if (File.Exists(file))
                    foreach (var line in File.ReadAllLines(file))
                    {
                        var p = line.Split('\t');
                        if (p.Length == 2) prefs[decode(p[0])] = decode(p[1]);
                    }
                return prefs;
            }
        }

        static string encode(string s) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(s)); }
        static string decode(string s) { return Encoding.UTF8.GetString(Convert.FromBase64String(s)); }

        public static void SetString(string key, string value) { all[key] = value; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { string v; return all.TryGetValue(key, out v) ? v : defaultValue; }
        /// <summary>
        /// Ignores any stored value and always returns defaultValue, as GetFloat below does, unlike
        /// Unity, which returns what was stored under the key.
        /// </summary>
        public static int GetInt(string key, int defaultValue) { return defaultValue; }
        public static float GetFloat(string key, float defaultValue) { return defaultValue; }
        public static bool HasKey(string key) { return all.ContainsKey(key); }
        public static void DeleteAll() { all.Clear(); }

        public static void Save()
        {
            if (prefs == null) return;
            var lines = new List<string>();
            foreach (var kv in prefs) lines.Add(encode(kv.Key) + "\t" + encode(kv.Value));
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(file, lines);
        }
    }

    public sealed class Resources
    {
        public static Object Load(string path) { return EngineHost.Load(path, null); }
        public static Object Load(string path, Type systemTypeInstance) { return EngineHost.Load(path, systemTypeInstance); }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
    }

    public sealed class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static bool fullScreen { get; set; } = true;
        public static bool lockCursor { get; set; }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        public static Resolution[] resolutions { get { return new[] { currentResolution }; } }
    }

    public class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public class SceneManager
    {
        internal static string activeName = "";

        public static Scene GetActiveScene() { return new Scene { name = activeName }; }
        public static void LoadScene(string sceneName) { EngineHost.requestScene(sceneName); }
    }
}

namespace UnityEngine.SocialPlatforms
{
    // Imported by the project, no member used.
    public interface ISocialPlatform { }
}
