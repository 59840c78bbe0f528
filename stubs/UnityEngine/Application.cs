// Stand-in for Unity's Application, PlayerPrefs and Debug (UnityEngine) and for
// UnityEngine.SceneManagement's SceneManager and LoadSceneMode. persistentDataPath is a folder on disk
// and PlayerPrefs are kept in a file there; Debug writes to the console; no scenes exist, so loading
// one only records its name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace UnityEngine
{
    public static class Application
    {
        static string s_PersistentDataPath;
        static RuntimePlatform s_Platform = RuntimePlatform.LinuxPlayer;

        public static int targetFrameRate = -1;

        // The player runs on a desktop unless a host or test set another platform.
        public static RuntimePlatform platform { get { return s_Platform; } }

        // Test hook: the platform the player runs on (a phone's, for its branches); FrameLoop.Reset sets the desktop again.
        public static void SetPlatform(RuntimePlatform value)
        {
            s_Platform = value;
        }

        // A folder "iSlash" under the system's temp folder unless a host or test set another one.
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null) s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "iSlash");
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
        }

        // Test hook: sets the persistent folder; PlayerPrefs are read again from there.
        public static void SetPersistentDataPath(string path)
        {
            s_PersistentDataPath = path;
            PlayerPrefs.Reload();
        }
    }

    // Kept in memory and written to "PlayerPrefs.xml" in persistentDataPath by Save (and on quit),
    // read from there when first used.
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values;

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values == null) Load();
                return s_Values;
            }
        }

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.xml"); } }

        internal static void Reload() { s_Values = null; }

        static void Load()
        {
            s_Values = new Dictionary<string, object>();
            string path = FilePath;
            if (!File.Exists(path)) return;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                foreach (XmlElement e in doc.DocumentElement.ChildNodes)
                {
                    string key = e.GetAttribute("key");
                    string value = e.InnerText;
                    switch (e.Name)
                    {
                        case "int": s_Values[key] = int.Parse(value, CultureInfo.InvariantCulture); break;
                        case "float": s_Values[key] = float.Parse(value, CultureInfo.InvariantCulture); break;
                        default: s_Values[key] = value; break;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public static void Save()
        {
            if (s_Values == null) return;
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("prefs");
            doc.AppendChild(root);
            foreach (KeyValuePair<string, object> pair in s_Values)
            {
                string kind = pair.Value is int ? "int" : pair.Value is float ? "float" : "string";
                XmlElement e = doc.CreateElement(kind);
                e.SetAttribute("key", pair.Key);
                e.InnerText = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                root.AppendChild(e);
            }
            doc.Save(FilePath);
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteAll() { Values.Clear(); }

        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value; }

        // A missing key, or one holding a value of another type, answers 0 / 0 / "", as in Unity.
        public static int GetInt(string key)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is int ? (int)v : 0;
        }

        public static float GetFloat(string key)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is float ? (float)v : 0f;
        }

        public static string GetString(string key)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is string ? (string)v : "";
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }

        // Draws nothing: there is no scene view.
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    // No scenes exist: loading one records its name as the active scene and loads nothing.
    public static class SceneManager
    {
        internal static string s_ActiveSceneName = "";

        public static void LoadScene(string sceneName)
        {
            s_ActiveSceneName = sceneName;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single) s_ActiveSceneName = sceneName;
            AsyncOperation op = new AsyncOperation();
            op.isDone = true;
            return op;
        }

        internal static void Reset()
        {
            s_ActiveSceneName = "";
        }
    }
}
