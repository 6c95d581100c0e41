// Stand-in for the Unity engine (UnityEngine): not Unity's code; just enough for the game's scripts to run here.
// Time, Input, Screen, Random, Debug, Gizmos, Application, Resources.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        internal static double time_;

        public static float timeScale { get; set; } = 1f;

        public static float deltaTime
        {
            get { return Engine.FrameStep * timeScale; }
        }

        public static float unscaledDeltaTime
        {
            get { return Engine.FrameStep; }
        }

        internal static void ResetState()
        {
            time_ = 0.0;
            timeScale = 1f;
        }
    }

    public enum KeyCode
    {
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
    }

    // The start drives the input state (engine-side: SetMousePosition, PressMouse, ReleaseMouse, PressKey).
    public static class Input
    {
        static Vector3 mousePosition_;
        static readonly HashSet<int> mouseHeld_ = new HashSet<int>();
        static readonly HashSet<int> mouseDown_ = new HashSet<int>();
        static readonly HashSet<int> mouseUp_ = new HashSet<int>();
        static readonly HashSet<KeyCode> keyDown_ = new HashSet<KeyCode>();

        public static Vector3 mousePosition
        {
            get { return mousePosition_; }
        }

        public static bool GetKeyDown(KeyCode key) => keyDown_.Contains(key);
        public static bool GetMouseButtonDown(int button) => mouseDown_.Contains(button);
        public static bool GetMouseButton(int button) => mouseHeld_.Contains(button);
        public static bool GetMouseButtonUp(int button) => mouseUp_.Contains(button);

        public static void SetMousePosition(Vector3 screenPos)
        {
            mousePosition_ = screenPos;
        }

        public static void PressMouse(int button)
        {
            mouseDown_.Add(button);
            mouseHeld_.Add(button);
        }

        public static void ReleaseMouse(int button)
        {
            mouseUp_.Add(button);
            mouseHeld_.Remove(button);
        }

        // Down this frame; released at the frame's end.
        public static void PressKey(KeyCode key)
        {
            keyDown_.Add(key);
        }

        internal static void EndFrame()
        {
            keyDown_.Clear();
            mouseDown_.Clear();
            mouseUp_.Clear();
        }

        internal static void ResetState()
        {
            mousePosition_ = Vector3.zero;
            mouseHeld_.Clear();
            mouseDown_.Clear();
            mouseUp_.Clear();
            keyDown_.Clear();
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height default to 1920 by 1080 and can be assigned; in Unity both are
        /// read-only and report the real window or screen size.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Random
    {
        /// <summary>
        /// Starts from seed 0, so every run yields the same sequence until InitState is called,
        /// whereas Unity seeds its generator differently at startup.
        /// </summary>
        static System.Random rng_ = new System.Random(0);

        public static void InitState(int seed)
        {
            rng_ = new System.Random(seed);
        }

        // 0..1, both ends included.
        static double Unit()
        {
            return rng_.Next() / (double)(int.MaxValue - 1);
        }

        public static float Range(float min, float max)
        {
            return min + (max - min) * (float)Unit();
        }

        public static int Range(int min, int max)
        {
            return min >= max ? min : rng_.Next(min, max);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = rng_.NextDouble() * Math.PI * 2.0;
                double r = Math.Sqrt(rng_.NextDouble());
                return new Vector2((float)(Math.Cos(angle) * r), (float)(Math.Sin(angle) * r));
            }
        }
    }

    // Every message is one line on the console and raised through Debug.Logged.
    public static class Debug
    {
        public static event Action<string> Logged;

        static void Write(string line)
        {
            Console.Out.WriteLine(line);
            Console.Out.Flush();
            Logged?.Invoke(line);
        }

        static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        public static void Log(object message) => Write(Text(message));
        /// <summary>
        /// Warnings and errors become plain lines with a "Warning: " or "Error: " text prefix;
        /// Unity sends them to its log with a log type and stack trace rather than a prefix.
        /// </summary>
        public static void LogWarning(object message) => Write("Warning: " + Text(message));
        public static void LogError(object message) => Write("Error: " + Text(message));
    }

    // Gizmos draw nothing here.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    public static class Application
    {
        static string dataPath_;

        public static bool isQuitRequested { get; internal set; }

        public static void Quit()
        {
            // Only raises the isQuitRequested flag for the engine side to act on; Unity's Quit
            // shuts the player down.
            isQuitRequested = true;
        }

        // Defaults to src/Assets of the checkout, found above the build output.
        public static string dataPath
        {
            get
            {
                if (dataPath_ == null)
                {
                    dataPath_ = FindAssets();
                }
                return dataPath_;
            }
            // Assignable in this stub; Unity's Application.dataPath is read-only.
            set
            {
                dataPath_ = value;
            }
        }

        static string FindAssets()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null)
            {
                string candidate = Path.Combine(dir.FullName, "src", "Assets");
                if (Directory.Exists(candidate))
                {
                    return candidate;
                }
                dir = dir.Parent;
            }
            return Path.Combine(AppContext.BaseDirectory, "Assets");
        }
    }

    public class TextAsset : Object
    {
        readonly string text_;

        public TextAsset(string text)
        {
            text_ = text ?? "";
        }

        public string text
        {
            get { return text_; }
        }

        public override string ToString()
        {
            return text_;
        }
    }

    // Text assets come from <dataPath>/Resources/<path>.json; other assets from the table the start fills.
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets_ = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        static string Key(string path)
        {
            return (path ?? "").Replace('\\', '/').Trim('/');
        }

        public static void Register(string path, Object asset)
        {
            assets_[Key(path)] = asset;
        }

        public static void Clear()
        {
            assets_.Clear();
        }

        public static T Load<T>(string path) where T : Object
        {
            string key = Key(path);
            if (assets_.TryGetValue(key, out Object asset) && asset != null)
            {
                if (asset is T t)
                {
                    return t;
                }
                if (asset is GameObject go && typeof(Component).IsAssignableFrom(typeof(T)))
                {
                    return go.GetComponent<T>();
                }
            }
            if (typeof(T).IsAssignableFrom(typeof(TextAsset)))
            {
                string file = FindFile(Path.Combine(Application.dataPath, "Resources"), key + ".json");
                if (file != null)
                {
                    TextAsset text = new TextAsset(File.ReadAllText(file));
                    text.name = Path.GetFileNameWithoutExtension(key);
                    return (T)(Object)text;
                }
            }
            return null;
        }

        // Exact path first, else matched case-insensitively part by part.
        static string FindFile(string root, string relative)
        {
            string direct = Path.Combine(root, relative);
            if (File.Exists(direct))
            {
                return direct;
            }
            string[] parts = relative.Split('/');
            string cur = root;
            for (int i = 0; i < parts.Length; i++)
            {
                if (!Directory.Exists(cur))
                {
                    return null;
                }
                bool last = i == parts.Length - 1;
                string match = null;
                foreach (string entry in last ? Directory.GetFiles(cur) : Directory.GetDirectories(cur))
                {
                    if (string.Equals(Path.GetFileName(entry), parts[i], StringComparison.OrdinalIgnoreCase))
                    {
                        match = entry;
                        break;
                    }
                }
                if (match == null)
                {
                    return null;
                }
                cur = match;
            }
            return cur;
        }
    }
}
