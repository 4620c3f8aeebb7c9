// Part of a plain stand-in for the Unity engine that lets the SDK's code run outside the engine.
// It is not the engine: it keeps only what the SDK's code calls, written from those callers.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Arabic,
        Chinese,
        ChineseSimplified,
        ChineseTraditional,
        English,
        French,
        German,
        Indonesian,
        Japanese,
        Korean,
        Polish,
        Portuguese,
        Russian,
        Spanish,
        Thai,
        Vietnamese,
        Unknown,
    }

    public class Application
    {
        /// <summary>Names the folder that persistentDataPath answers; read on each access.</summary>
        public const string PersistentDataPathVariable = "UNITY_PERSISTENT_DATA_PATH";

        /// <summary>
        /// The folder named by the environment variable UNITY_PERSISTENT_DATA_PATH, or by default
        /// "UnityPersistentData" in the system temp folder. It is created when missing.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable(PersistentDataPathVariable);
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "UnityPersistentData");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>"StreamingAssets" in the program's folder (only compared against here).</summary>
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public static SystemLanguage systemLanguage => SystemLanguage.English;

        /// <summary>Writes the address to the console; no browser is opened.</summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine($"[Application.OpenURL] {url}");
        }

        /// <summary>
        /// Test hook, not an engine member: the application gains (true) or loses (false) focus.
        /// Each call sends OnApplicationFocus(focus) to the enabled scripts of active objects, on
        /// the caller's thread under the scene lock.
        /// </summary>
        public static void SetFocus(bool focus)
        {
            lock (Object.SceneLock)
            {
                PlayerLoop.SendFocus(focus);
            }
        }
    }

    /// <summary>
    /// Keys kept in "PlayerPrefs.json" in Application.persistentDataPath, written on every change.
    /// When persistentDataPath names another folder, the keys are read again from that folder.
    /// </summary>
    public class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.json";
        static readonly object Gate = new object();
        static string loadedFrom;
        static Store store;

        sealed class Store
        {
            public Dictionary<string, int> Ints = new Dictionary<string, int>();
            public Dictionary<string, float> Floats = new Dictionary<string, float>();
            public Dictionary<string, string> Strings = new Dictionary<string, string>();

            public void Remove(string key)
            {
                Ints.Remove(key);
                Floats.Remove(key);
                Strings.Remove(key);
            }
        }

        static Store Current()
        {
            var file = Path.Combine(Application.persistentDataPath, FileName);
            if (store == null || loadedFrom != file)
            {
                store = null;
                if (File.Exists(file))
                {
                    try
                    {
                        store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(file));
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                store = store ?? new Store();
                store.Ints = store.Ints ?? new Dictionary<string, int>();
                store.Floats = store.Floats ?? new Dictionary<string, float>();
                store.Strings = store.Strings ?? new Dictionary<string, string>();
                loadedFrom = file;
            }
            return store;
        }

        static void Write()
        {
            var temp = loadedFrom + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(store, Formatting.Indented));
            File.Move(temp, loadedFrom, true);
        }

        public static bool HasKey(string key)
        {
            lock (Gate)
            {
                var s = Current();
                return s.Ints.ContainsKey(key) || s.Floats.ContainsKey(key) || s.Strings.ContainsKey(key);
            }
        }

        public static int GetInt(string key, int defaultValue)
        {
            lock (Gate) return Current().Ints.TryGetValue(key, out var v) ? v : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            lock (Gate) return Current().Floats.TryGetValue(key, out var v) ? v : defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (Gate) return Current().Strings.TryGetValue(key, out var v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            lock (Gate)
            {
                var s = Current();
                s.Remove(key);
                s.Ints[key] = value;
                Write();
            }
        }

        public static void SetFloat(string key, float value)
        {
            lock (Gate)
            {
                var s = Current();
                s.Remove(key);
                s.Floats[key] = value;
                Write();
            }
        }

        public static void SetString(string key, string value)
        {
            lock (Gate)
            {
                var s = Current();
                s.Remove(key);
                s.Strings[key] = value ?? string.Empty;
                Write();
            }
        }

        public static void DeleteKey(string key)
        {
            lock (Gate)
            {
                Current().Remove(key);
                Write();
            }
        }

        public static void DeleteAll()
        {
            lock (Gate)
            {
                Current();
                store = new Store();
                Write();
            }
        }

        public static void Save()
        {
            lock (Gate)
            {
                Current();
                Write();
            }
        }
    }

    /// <summary>Writes to the console.</summary>
    public class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message?.ToString() ?? "Null");
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("[Warning] " + (message?.ToString() ?? "Null"));
        }

        public static void LogError(object message)
        {
            Console.WriteLine("[Error] " + (message?.ToString() ?? "Null"));
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine("[Exception] " + exception);
        }
    }

    public class TextAsset : Object
    {
        readonly string content;

        public TextAsset() : this(string.Empty)
        {
        }

        public TextAsset(string text)
        {
            content = text ?? string.Empty;
        }

        public string text => content;

        public override string ToString() => content;
    }

    /// <summary>A blank sprite: there are no images here.</summary>
    public sealed class Sprite : Object
    {
        internal Sprite()
        {
        }
    }

    /// <summary>
    /// Assets under "Resources". A text asset is read from Resources/&lt;path&gt;.* in the program's
    /// folder when such a file exists. Any other missing asset answers a blank placeholder: for a
    /// prefab, an empty GameObject named after the path's last part, which is not in the scene
    /// until it is instantiated. Repeated loads return the same placeholder.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();

        public static Object Load(string path) => Load<Object>(path);

        public static T Load<T>(string path) where T : Object
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            lock (Object.SceneLock)
            {
                var type = typeof(T);
                if (type == typeof(TextAsset) || type == typeof(Object))
                {
                    var text = ReadText(path);
                    if (text != null || type == typeof(TextAsset)) return (T)(Object)text;
                }
                if (type == typeof(Sprite))
                    return (T)Placeholder("Sprite:" + path, () => new Sprite { objectName = LastPart(path) });
                if (type.IsAssignableFrom(typeof(GameObject)))
                    return (T)Placeholder("GameObject:" + path, () => new GameObject(LastPart(path), false));
                if (typeof(Component).IsAssignableFrom(type))
                    return ((GameObject)Placeholder("GameObject:" + path, () => new GameObject(LastPart(path), false))).GetComponent<T>();
                return null;
            }
        }

        static Object Placeholder(string key, Func<Object> create)
        {
            if (!placeholders.TryGetValue(key, out var asset) || asset.destroyed)
            {
                asset = create();
                placeholders[key] = asset;
            }
            return asset;
        }

        static string LastPart(string path)
        {
            var trimmed = path.TrimEnd('/');
            int slash = trimmed.LastIndexOf('/');
            return slash >= 0 ? trimmed.Substring(slash + 1) : trimmed;
        }

        static TextAsset ReadText(string path)
        {
            var full = Path.Combine(AppContext.BaseDirectory, "Resources", path.Replace('/', Path.DirectorySeparatorChar));
            var folder = Path.GetDirectoryName(full);
            var fileName = Path.GetFileName(full);
            if (string.IsNullOrEmpty(fileName) || !Directory.Exists(folder)) return null;
            var files = Directory.GetFiles(folder, fileName + ".*");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (var file in files)
            {
                if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                return new TextAsset(File.ReadAllText(file)) { objectName = fileName };
            }
            return null;
        }
    }
}
