// Stand-in for Unity's application services (Application, Time, Input, Screen, SystemInfo,
// PlayerPrefs, Resources, Debug, scene loading, coroutine waits and inspector attributes): the
// members the game's scripts call. The device is an Android phone whose data folder is on disk.
// A prefab description (src/Resources/**/*.prefab) has one line a part, "#" lines being comments;
// "N:" or "N/M:" before a line makes it apply to the child at that position (child M of child N):
//   Type                         a component of that type
//   inactive                     the object starts inactive
//   Type.member = value          the starting value of a field or property of that component
//   Type.list += Type2.Method    a handler in that list calling Method of the Type2 beside it
// Instantiate gives a clone the same, pointing at the clone's own components.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class HideInInspector : Attribute { }
    public class SerializeField : Attribute { }
    public class ExecuteInEditMode : Attribute { }

    public class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { }
    }

    public enum RuntimePlatform { Android }
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { Chinese, English, German, Japanese, Korean, Portuguese, Spanish, Unknown }

    public static class Application
    {
        public static string persistentDataPath = "";
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool quitting;

        internal static void Reset(string dataPath)
        {
            persistentDataPath = Path.GetFullPath(dataPath);
            Directory.CreateDirectory(persistentDataPath);
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            quitting = false;
        }

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.Android; }
        }

        /// <summary>Follows the LANG environment variable, as a phone follows its language setting.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                string lang = (Environment.GetEnvironmentVariable("LANG") ?? "").ToLowerInvariant();
                string[] codes = { "ko", "zh", "en", "ja", "es", "pt", "de" };
                SystemLanguage[] langs = { SystemLanguage.Korean, SystemLanguage.Chinese, SystemLanguage.English, SystemLanguage.Japanese, SystemLanguage.Spanish, SystemLanguage.Portuguese, SystemLanguage.German };
                int i = Array.FindIndex(codes, lang.StartsWith);
                return i < 0 ? SystemLanguage.Unknown : langs[i];
            }
        }

        public static AsyncOperation LoadLevelAsync(string name)
        {
            Engine.pendingScene = new AsyncOperation { sceneName = name, progress = 0.9f };
            return Engine.pendingScene;
        }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            quitting = true;
        }
    }

    public class AsyncOperation
    {
        internal string sceneName;
        public float progress;
        public bool isDone;
        public bool allowSceneActivation = true;
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForEndOfFrame { }

    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime;
        public static float unscaledDeltaTime;
        public static float time;
        public static float realtimeSinceStartup;
        public static int frameCount;

        internal static void Reset()
        {
            timeScale = 1f;
            deltaTime = 0;
            unscaledDeltaTime = 0;
            time = 0;
            realtimeSinceStartup = 0;
        }

        internal static void Advance()
        {
            frameCount++;
            deltaTime = timeScale / 60f;
            time += deltaTime;
            unscaledDeltaTime = 1 / 60f;
            realtimeSinceStartup += unscaledDeltaTime;
        }
    }

    public enum KeyCode { A, Escape }
    public enum TouchPhase { Began, Ended }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    /// <summary>Keys and touches pressed by the Player last for one frame.</summary>
    public static class Input
    {
        static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static Queue<Touch> touches = new Queue<Touch>();

        internal static void Reset()
        {
            keys.Clear();
            touches.Clear();
        }

        public static void PressKey(KeyCode key)
        {
            keys.Add(key);
        }

        public static void AddTouch(Vector2 position, TouchPhase phase)
        {
            touches.Enqueue(new Touch { position = position, phase = phase });
        }

        internal static void EndFrame()
        {
            keys.Clear();
            if (touches.Count > 0)
            {
                touches.Dequeue();
            }
        }

        public static bool GetKey(KeyCode key) { return keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }
        public static int touchCount { get { return touches.Count > 0 ? 1 : 0; } }
        public static Touch GetTouch(int index) { return touches.Peek(); }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        public static int width = 720;
        public static int height = 1280;
        public static int sleepTimeout;

        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
        }
    }

    public static class SystemInfo
    {
        /// <summary>Made once and kept in the data folder.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "device-id");
                if (!File.Exists(file))
                {
                    File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                }
                return File.ReadAllText(file).Trim();
            }
        }
    }

    /// <summary>Saved as lines of key, type and value in a file of the data folder.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values = new Dictionary<string, string>();

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); }
        }

        internal static void Load()
        {
            values.Clear();
            if (File.Exists(FilePath))
            {
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    int tab = line.IndexOf('\t');
                    if (tab > 0)
                    {
                        values[line.Substring(0, tab)] = Uri.UnescapeDataString(line.Substring(tab + 1));
                    }
                }
            }
        }

        public static void Save()
        {
            File.WriteAllLines(FilePath, values.Select(p => p.Key + "\t" + Uri.EscapeDataString(p.Value)));
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string v;
            return values.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
            Save();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int v;
            return int.TryParse(GetString(key), out v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            SetString(key, value.ToString());
        }

        public static bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }
    }

    public class TextAsset : Object
    {
        public string text = "";
    }

    /// <summary>
    /// Reads src/Resources for real (text files, prefab descriptions, see the top of this file);
    /// anything else is a blank placeholder of the asked type, since the art is not here.
    /// </summary>
    public static class Resources
    {
        static Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            string top = path.Split('/')[0];
            Type type = top == "Fonts" ? typeof(Font) : top == "Texture" ? typeof(Texture2D) : top == "Sounds" ? typeof(AudioClip) : typeof(GameObject);
            return Load(path, type);
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type type)
        {
            string key = type.Name + ":" + path;
            Object asset;
            if (loaded.TryGetValue(key, out asset) && asset)
            {
                return asset;
            }
            string dir = Path.Combine(Engine.ResourcesPath, Path.GetDirectoryName(path));
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (type == typeof(GameObject))
            {
                GameObject prefab = new GameObject(Path.GetFileName(path));
                prefab.isAsset = true;
                Engine.roots.Remove(prefab);
                if (file != null)
                {
                    prefab.description = File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l != "" && !l.StartsWith("#")).ToList();
                    Engine.Describe(prefab);
                }
                asset = prefab;
            }
            else if (typeof(TextAsset).IsAssignableFrom(type) && file != null)
            {
                asset = new TextAsset { text = File.ReadAllText(file) };
            }
            else if (typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                return null;
            }
            else
            {
                asset = (Object)Activator.CreateInstance(type);
            }
            asset.name = asset is GameObject ? Path.GetFileName(path) : path;
            loaded[key] = asset;
            return asset;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }

        public static void LogException(Exception e)
        {
            Console.WriteLine("Exception: " + e);
        }
    }

    public static class LayerMask
    {
        public static int NameToLayer(string name)
        {
            return name == "MessageBox" ? 8 : 0;
        }
    }
}
