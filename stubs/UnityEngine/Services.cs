// Stand-in for the 3D engine's services (not a rebuild): clock, touch input, screen, log, application paths,
// saved preferences in memory and JSON over public fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    /// <summary>The finger as a mouse: the start and the tests press, move and release it between frames.</summary>
    public static class Input
    {
        static bool held, pressed, down;

        public static bool multiTouchEnabled;
        public static Vector3 mousePosition { get; private set; }

        public static bool GetMouseButton(int button) { return button == 0 && held; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }

        public static void Press(Vector3 position)
        {
            mousePosition = position;
            held = pressed = true;
        }

        public static void Move(Vector3 position)
        {
            mousePosition = position;
        }

        public static void Release()
        {
            held = false;
        }

        internal static void Reset()
        {
            held = pressed = down = false;
            mousePosition = Vector3.zero;
        }

        internal static void BeginFrame()
        {
            down = pressed;
            pressed = false;
        }

        internal static void EndFrame()
        {
            down = false;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed sizes on any device, unlike Unity, which reports the actual screen.
        /// </summary>
        public const int width = 1080;
        public const int height = 1920;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    public static class Application
    {
        public const string version = "1.0";
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
    }

    /// <summary>Keyed ints and strings, kept in memory for the run.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0) { return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static void SetString(string key, string value) { values[key] = value; }
        public static bool HasKey(string key) { return values.ContainsKey(key); }
        public static void DeleteKey(string key) { values.Remove(key); }
        public static void DeleteAll() { values.Clear(); }
        /// <summary>
        /// Does nothing, unlike Unity, which writes the prefs to disk.
        /// </summary>
        public static void Save() { }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// Public properties are written too, unlike Unity, which writes only serialized fields.
        /// </summary>
        public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj.GetType(), options); }
        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, options); }
    }
}
