// Stand-in for the engine's static services: Time, Application, Screen, Input, PlayerPrefs,
// Resources, Debug, SystemInfo, Physics, ScreenCapture and SceneManager. The device they describe
// (data folder, Resources folder, screen, pointer, keyboard) is set through EngineStandIn.Device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using EngineStandIn;

namespace EngineStandIn
{
    /// <summary>The device the game runs on, as the host or a test sets it up.</summary>
    public static class Device
    {
        public static string DataFolder = Path.Combine(Path.GetTempPath(), "holdem-data");
        public static string ResourcesFolder = FindResources();
        public static string Identifier = "sysarex.android.TexasHoldem";
        public static int ScreenWidth = 640, ScreenHeight = 960;
        public static float Dpi = 160;
        public static UnityEngine.Rect? SafeArea;
        public static readonly List<string> OpenedUrls = new List<string>();
        public static readonly List<string> Screenshots = new List<string>();
        /// <summary>Printed as they are opened when set (the host sets it).</summary>
        public static bool PrintUrls;

        // Pointer and keyboard state that Input reports.
        public static UnityEngine.Vector3 MousePosition;
        public static bool MouseDown;
        public static UnityEngine.Touch[] Touches = new UnityEngine.Touch[0];
        public static string InputString = "";

        static string FindResources()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, "Resources");
                if (Directory.Exists(candidate) && File.Exists(Path.Combine(dir.FullName, "Game.csproj"))) return candidate;
            }
            return Path.Combine(AppContext.BaseDirectory, "Resources");
        }

        /// <summary>Points the data folder somewhere else and forgets the loaded preferences.</summary>
        public static void UseDataFolder(string folder)
        {
            DataFolder = folder;
            Directory.CreateDirectory(folder);
            UnityEngine.PlayerPrefs.Forget();
        }
    }
}

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Application
    {
        public static string identifier => Device.Identifier;
        public static string persistentDataPath { get { Directory.CreateDirectory(Device.DataFolder); return Device.DataFolder; } }
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Only records the URL and may print it, where the engine opens it in the browser or the
        /// app that handles it.
        /// </summary>
        public static void OpenURL(string url)
        {
            Device.OpenedUrls.Add(url);
            if (Device.PrintUrls) Console.WriteLine("OPEN URL: " + url);
        }
    }

    public static class Screen
    {
        public static int width => Device.ScreenWidth;
        public static int height => Device.ScreenHeight;
        public static float dpi => Device.Dpi;
        public static Rect safeArea => Device.SafeArea ?? new Rect(0, 0, width, height);
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
    }

    public static class Input
    {
        public static Vector3 mousePosition => Device.MousePosition;
        /// <summary>
        /// Only button 0 is ever down here; the engine also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && Device.MouseDown;
        public static int touchCount => Device.Touches.Length;
        public static Touch GetTouch(int index) => Device.Touches[index];
        public static string inputString => Device.InputString;
    }

    /// <summary>Preferences kept in one file in the data folder.</summary>
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Store store;
        static readonly object sync = new object();
        static string FilePath => Path.Combine(Device.DataFolder, "prefs.json");

        static Store Data
        {
            get
            {
                if (store != null) return store;
                store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
                return store;
            }
        }

        internal static void Forget() { lock (sync) store = null; }

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) { lock (sync) return Data.ints.TryGetValue(key, out var v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { lock (sync) { Data.strings.Remove(key); Data.ints[key] = value; } }
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) { lock (sync) return Data.strings.TryGetValue(key, out var v) ? v : defaultValue; }
        public static void SetString(string key, string value) { lock (sync) { Data.ints.Remove(key); Data.strings[key] = value; } }
        public static void Save()
        {
            lock (sync)
            {
                Directory.CreateDirectory(Device.DataFolder);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));
            }
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            if (loaded.TryGetValue(path, out var cached) && cached) return cached;
            Object asset = null;
            // Only .bytes files and PNG images are found here, where the engine loads any imported
            // asset type.
            string bytesFile = Path.Combine(Device.ResourcesFolder, path + ".bytes");
            string pngFile = Path.Combine(Device.ResourcesFolder, path + ".png");
            if (File.Exists(bytesFile)) asset = new TextAsset(File.ReadAllBytes(bytesFile)) { name = path };
            else if (File.Exists(pngFile))
            {
                var texture = new Texture2D(2, 2) { name = path };
                texture.LoadImage(File.ReadAllBytes(pngFile));
                asset = texture;
            }
            if (asset != null) loaded[path] = asset;
            return asset;
        }

        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(Sprite))
            {
                if (loaded.TryGetValue("sprite:" + path, out var s) && s) return (T)s;
                if (!(Load(path) is Texture2D texture)) return null;
                // Sprites are always whole-texture, centre-pivot and 100 pixels per unit here,
                // where the engine takes these from the texture's import settings.
                var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100);
                sprite.name = path;
                loaded["sprite:" + path] = sprite;
                return (T)(Object)sprite;
            }
            return Load(path) as T;
        }

        /// <summary>
        /// Frees nothing and is done at once, while the engine unloads assets that are no longer
        /// referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone => true;
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; }
        public TextAsset(byte[] bytes) { this.bytes = bytes; }
        public string text => System.Text.Encoding.UTF8.GetString(bytes);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("ERROR: " + message);
    }

    public static class SystemInfo
    {
        /// <summary>One identifier per data folder, as one device has one.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "device-id");
                if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                return File.ReadAllText(file).Trim();
            }
        }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
    }

    public static class ScreenCapture
    {
        /// <summary>
        /// Only records the file name and writes no image, unlike the engine, which saves a PNG of
        /// the screen.
        /// </summary>
        public static void CaptureScreenshot(string filename) => Device.Screenshots.Add(filename);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>Loads at the end of the current frame (or at the next step): every object not kept
        /// with DontDestroyOnLoad goes, and the host builds the named scene.</summary>
        public static void LoadScene(string sceneName) => Runtime.RequestScene(sceneName);
        public static Scene GetActiveScene() => new Scene { name = Runtime.ActiveScene };
    }
}

// Namespaces the scripts name only in a using directive.
namespace UnityEngine.Networking { internal static class NamespaceMarker { } }
namespace SimpleJSON { internal static class NamespaceMarker { } }
namespace Unity.Notifications { internal static class NamespaceMarker { } }
