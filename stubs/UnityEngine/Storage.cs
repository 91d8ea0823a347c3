// Stand-in for Unity's PlayerPrefs (kept in a file the host names), Resources (placeholder files copied
// beside the build and prefabs the host registers by path) and SceneManagement.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> _values = new Dictionary<string, string>();
        static string _file;

        /// <summary>Where the values are kept; null keeps them in memory only. Setting it reads the file.</summary>
        public static string FilePath
        {
            get => _file;
            set
            {
                _file = value;
                _values = _file != null && File.Exists(_file)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_file))
                    : new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Every Set, DeleteKey and DeleteAll writes the whole file at once, unlike Unity, which
        /// writes to disk on Save or when the application quits.
        /// </summary>
        static void Set(string key, string value) { _values[key] = value; Save(); }
        public static void Save() { if (_file != null) File.WriteAllText(_file, JsonSerializer.Serialize(_values)); }
        public static bool HasKey(string key) => _values.ContainsKey(key);
        public static void DeleteKey(string key) { _values.Remove(key); Save(); }
        public static void DeleteAll() { _values.Clear(); Save(); }
        public static void SetInt(string key, int value) => Set(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, value);
        /// <summary>
        /// Values are kept as untyped text, so after SetFloat("k", 2f) this parses "2" and gives 2,
        /// where Unity returns the default for a key stored as another type.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => _values.TryGetValue(key, out var v) && int.TryParse(v, out var i) ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => _values.TryGetValue(key, out var v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => _values.TryGetValue(key, out var v) ? v : defaultValue;
    }

    public static class Resources
    {
        static readonly Dictionary<string, Func<GameObject>> _prefabBuilders = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();

        public static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>The host registers a prefab: built once, outside the scene, on the first Load of its path.</summary>
        public static void RegisterPrefab(string path, Func<GameObject> build) { _prefabBuilders[path] = build; _cache.Remove("prefab:" + path); }

        internal static void ClearCache() => _cache.Clear();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type type)
        {
            if ((type == typeof(GameObject) || type == typeof(Object)) && _prefabBuilders.TryGetValue(path, out var build))
            {
                if (_cache.TryGetValue("prefab:" + path, out var p) && p) return p;
                var was = Engine.BuildingAsset;
                Engine.BuildingAsset = true;
                try { p = build(); p.name = Path.GetFileName(path); }
                finally { Engine.BuildingAsset = was; }
                return _cache["prefab:" + path] = p;
            }
            if (typeof(Component).IsAssignableFrom(type))
                return (Load(path, typeof(GameObject)) as GameObject)?.GetComponent(type);
            var file = FindFile(path, type);
            if (file == null) return null;
            var key = type.Name + ":" + file;
            if (_cache.TryGetValue(key, out var cached)) return cached;
            Object asset = null;
            if (file.EndsWith(".wav")) asset = AudioClip.FromWav(file);
            else if (file.EndsWith(".png"))
            {
                var tex = Texture2D.FromPng(file);
                asset = type == typeof(Texture2D) || type == typeof(Texture) ? (Object)tex : Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                asset.name = tex.name;
            }
            if (asset != null) _cache[key] = asset;
            return asset;
        }

        static string FindFile(string path, Type type)
        {
            var exts = type == typeof(AudioClip) ? new[] { ".wav" } : type == typeof(Sprite) || typeof(Texture).IsAssignableFrom(type) ? new[] { ".png" } : new[] { ".png", ".wav" };
            foreach (var ext in exts)
            {
                var f = Path.Combine(Root, path + ext);
                if (File.Exists(f)) return f;
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) { var one = Load<T>(path); return one == null ? new T[0] : new[] { one }; }
            // Only files on disk are listed, so prefabs registered under this folder are not
            // returned, unlike Unity, where LoadAll finds them too.
            return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Load<T>(Path.GetRelativePath(Root, Path.ChangeExtension(f, null)).Replace('\\', '/')))
                .Where(a => a != null).ToArray();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public Scene(string name) { this.name = name; }
        public string name { get; }
        public bool isLoaded => name != null;
        public bool IsValid() => name != null;
        /// <summary>
        /// Any named scene reports index 0, unlike Unity, where this is the scene's position in the
        /// build settings.
        /// </summary>
        public int buildIndex => name == null ? -1 : 0;
    }

    public static class SceneManager
    {
        static Scene _active = new Scene(null);
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() => _active;
        internal static void SetActive(Scene s) => _active = s;
        public static void LoadScene(string name, LoadSceneMode mode = LoadSceneMode.Single) => Engine.RequestLoad(name, mode);
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode = LoadSceneMode.Single) { Engine.RequestLoad(name, mode); return new AsyncOperation(); }

        // As in Unity: sceneUnloaded once the old scene's objects are destroyed, before the next scene is loaded.
        internal static void FireUnloaded(Scene old)
        {
            if (old.name != null) Invoke(sceneUnloaded, old);
        }

        internal static void Fire(Scene scene, LoadSceneMode mode, Scene old)
        {
            Invoke(sceneLoaded, scene, mode);
            if (mode == LoadSceneMode.Single) Invoke(activeSceneChanged, old, scene);
        }

        // Each handler runs on its own: one that throws is reported and the others still run.
        static void Invoke(Delegate handlers, params object[] args)
        {
            if (handlers == null) return;
            foreach (var d in handlers.GetInvocationList())
                try { d.DynamicInvoke(args); } catch (Exception e) { Engine.ReportException(e); }
        }
        internal static void ResetAll() { sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null; _active = new Scene(null); }
    }
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// This is always done, and allowSceneActivation is never read, so setting it to false does
        /// not hold back a load as it does in Unity.
        /// </summary>
        public bool isDone => true;
        public float progress => 1f;
        public bool allowSceneActivation { get; set; } = true;
    }
}
