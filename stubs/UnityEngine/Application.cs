// Stand-in for the Unity engine (UnityEngine): application settings from the environment, level loads, and Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum SystemLanguage { Dutch, English, French, German, Italian, Portuguese, Russian, Spanish }

    public static class Application
    {
        static string warnedLanguage;

        public static int targetFrameRate { get; set; } = -1;

        // PERSISTENT_DATA_PATH, else a folder under the system temp folder; created when missing.
        public static string persistentDataPath
        {
            get
            {
                string path = Setting("PERSISTENT_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "GamePersistentData");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        // STREAMING_ASSETS_PATH, else the StreamingAssets folder of the build output.
        public static string streamingAssetsPath =>
            Setting("STREAMING_ASSETS_PATH") ?? Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        // SYSTEM_LANGUAGE (a language name, e.g. French), else English.
        public static SystemLanguage systemLanguage
        {
            get
            {
                string value = Setting("SYSTEM_LANGUAGE");
                if (value == null) return SystemLanguage.English;
                if (Enum.TryParse(value, true, out SystemLanguage language) && Enum.IsDefined(language)) return language;
                if (warnedLanguage != value)
                {
                    warnedLanguage = value;
                    Debug.LogWarning("[engine] SYSTEM_LANGUAGE '" + value + "' is not a language the game knows; using English");
                }
                return SystemLanguage.English;
            }
        }

        // Scenes are not part of the project: a level load only destroys the scene's objects (all roots not kept
        // with DontDestroyOnLoad) and is done on the next frame.
        public static AsyncOperation LoadLevelAsync(int index)
        {
            Debug.Log("[engine] loading level " + index + " (scene content absent: nothing is loaded)");
            Object.DestroyAllButDontDestroyOnLoad();
            return AsyncOperation.DoneNextFrame();
        }

        static string Setting(string name)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;

        internal TextAsset(string name, byte[] data)
        {
            this.name = name;
            this.data = data;
        }

        public string text => new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF');
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();

        public static Object Load(string path) => Load(path, typeof(Object));

        // A TextAsset is read from Resources/<path>.<any extension> in the build output. Other assets are not part
        // of the project: a blank one named after the path is made (a GameObject when no type is named) and kept.
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                TextAsset text = LoadText(path);
                if (text != null || systemTypeInstance == typeof(TextAsset)) return text;
            }
            Type type = systemTypeInstance == typeof(Object) ? typeof(GameObject) : systemTypeInstance;
            string key = type.FullName + ":" + path;
            if (placeholders.TryGetValue(key, out Object kept) && kept != null) return kept;
            EngineLoop.LogPlaceholder("resource " + path + " (" + type.Name + ")");
            string name = Path.GetFileName(path);
            Object made = type == typeof(GameObject) ? new GameObject(name) : (Object)Activator.CreateInstance(type, true);
            made.name = name;
            placeholders[key] = made;
            return made;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Finish();
            return op;
        }

        static TextAsset LoadText(string path)
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            string name = Path.GetFileName(path);
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir, name + ".*").OrderBy(f => f, StringComparer.Ordinal)
                .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name);
            return file == null ? null : new TextAsset(name, File.ReadAllBytes(file));
        }
    }
}
