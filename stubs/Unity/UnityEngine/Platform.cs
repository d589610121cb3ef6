// Stand-in for Unity's platform services: PlayerPrefs (a JSON file), Debug (console + Application log events),
// Application, SystemInfo, Screen and Input (state the host sets through EngineHost), KeyCode, Touch, TouchPhase.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>Saved in UNITY_PREFS_FILE (default PlayerPrefs.json in the working folder), written on every change and on Save.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        static string FilePath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("UNITY_PREFS_FILE");
                return string.IsNullOrEmpty(path) ? Path.Combine(Directory.GetCurrentDirectory(), "PlayerPrefs.json") : path;
            }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    values = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? values;
                return values;
            }
        }

        internal static void Reload() { values = null; }

        static void Set(string key, object value) { Values[key] = value; Save(); }
        static T Get<T>(string key, T defaultValue, Func<object, T> convert)
        {
            return Values.TryGetValue(key, out var v) && v != null ? convert(v) : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue, v => v is long || v is int ? Convert.ToInt32(v) : defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue, v => v is double || v is float ? Convert.ToSingle(v) : defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue, v => v as string ?? defaultValue); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void Save()
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(FilePath));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }
    }

    /// <summary>Writes to the console and raises Application.logMessageReceived(Threaded). isDebugBuild: UNITY_DEBUG=1.</summary>
    public static class Debug
    {
        public static bool isDebugBuild { get { return Environment.GetEnvironmentVariable("UNITY_DEBUG") == "1"; } }

        public static void Log(object message) { Write(LogType.Log, message, null); }
        public static void Log(object message, Object context) { Write(LogType.Log, message, null); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args), null); }
        public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message, null); }
        public static void LogError(object message) { Write(LogType.Error, message, null); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message, null); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args), null); }
        public static void LogException(Exception exception) { EngineHost.LastException = exception; Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace); }

        static readonly object gate = new object();
        static void Write(LogType type, object message, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            lock (gate)
            {
                Console.WriteLine(type == LogType.Log ? text : "[" + type + "] " + text);
                if (stackTrace != null) Console.WriteLine(stackTrace);
            }
            Application.RaiseLog(text, stackTrace ?? "", type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        /// <summary>From UNITY_LANGUAGE (a SystemLanguage name); English by default.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                return Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_LANGUAGE") ?? "", true, out SystemLanguage l) ? l : SystemLanguage.English;
            }
        }

        /// <summary>Android (Unity's value 11).</summary>
        public static RuntimePlatform platform { get { return (RuntimePlatform)11; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
        public static void Quit() { Debug.Log("Application.Quit"); EngineHost.QuitRequested = true; }
    }

    public static class SystemInfo
    {
        /// <summary>From UNITY_DEVICE_ID; by default "device-" + the machine's name.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                var id = Environment.GetEnvironmentVariable("UNITY_DEVICE_ID");
                return string.IsNullOrEmpty(id) ? "device-" + Environment.MachineName : id;
            }
        }
        public static string deviceModel { get { return "Headless"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }

    public static class Screen
    {
        public static int width { get; set; } = 720;
        public static int height { get; set; } = 1280;
        public static int sleepTimeout { get; set; }
    }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32 }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>Input that the host sets through EngineHost (PressKey, SetMouse); key presses and clicks last one frame.</summary>
    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static bool buttonDown, buttonUp, buttonHeld;
        static readonly HashSet<KeyCode> frameKeys = new HashSet<KeyCode>();
        static bool frameDown, frameUp;

        public static Vector3 mousePosition { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool GetKeyDown(KeyCode key) { return frameKeys.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return button == 0 && frameDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && frameUp; }
        public static bool GetMouseButton(int button) { return button == 0 && (buttonHeld || frameDown); }
        public static int touchCount { get { return touches.Length; } }
        /// <summary>The mouse as one touch while it is pressed or released this frame.</summary>
        public static Touch[] touches
        {
            get
            {
                if (!frameDown && !frameUp && !buttonHeld) return new Touch[0];
                var phase = frameDown ? TouchPhase.Began : frameUp ? TouchPhase.Ended : TouchPhase.Stationary;
                return new[] { new Touch { position = mousePosition, phase = phase } };
            }
        }

        internal static void BeginFrame()
        {
            frameKeys.Clear();
            frameKeys.UnionWith(keysDown);
            keysDown.Clear();
            frameDown = buttonDown;
            frameUp = buttonUp;
            buttonDown = buttonUp = false;
            if (frameDown) buttonHeld = true;
            if (frameUp) buttonHeld = false;
        }

        internal static void EndFrame()
        {
            frameKeys.Clear();
            frameDown = frameUp = false;
        }
    }
}
