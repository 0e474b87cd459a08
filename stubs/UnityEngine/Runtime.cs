// Stand-in for Unity's runtime services (UnityEngine): Time, coroutine yields, Debug, Application, PlayerPrefs,
// Resources, Cursor, Screen and JsonUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class Time
    {
        private static float s_time, s_unscaledTime, s_deltaTime, s_unscaledDeltaTime, s_fixedTime;
        private static bool s_inFixed;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        public static float time => s_inFixed ? s_fixedTime : s_time;
        public static float deltaTime => s_inFixed ? fixedDeltaTime : s_deltaTime;
        public static float unscaledTime => s_unscaledTime;
        public static float unscaledDeltaTime => s_unscaledDeltaTime;

        internal static void ResetClock()
        {
            s_time = s_unscaledTime = s_deltaTime = s_unscaledDeltaTime = s_fixedTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            s_inFixed = false;
        }

        internal static void BeginFrame(float unscaledStep)
        {
            frameCount++;
            s_unscaledDeltaTime = unscaledStep;
            s_unscaledTime += unscaledStep;
            s_deltaTime = unscaledStep * timeScale;
            s_time += s_deltaTime;
        }

        internal static bool NextFixedStep()
        {
            if (s_fixedTime + fixedDeltaTime > s_time + 1E-5f) return false;
            s_fixedTime += fixedDeltaTime;
            s_inFixed = true;
            return true;
        }

        internal static void EndFixed() { s_inFixed = false; }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_root;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;
        internal int m_frame;
        internal float m_until;
        internal bool m_done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float m_until;
        public WaitForSecondsRealtime(float time) { m_until = Time.unscaledTime + time; }
        public override bool keepWaiting => Time.unscaledTime < m_until;
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_isDone;
        internal Action m_onActivate;

        public bool isDone => m_isDone;

        internal void Activate()
        {
            if (m_isDone) return;
            Action act = m_onActivate;
            m_onActivate = null;
            act?.Invoke();
            m_isDone = true;
        }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() { return Environment.StackTrace; }
    }

    /// <summary>
    /// Unity's LogType also has Assert (value 1), which this stub leaves out.
    /// </summary>
    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static void Log(object message) { Application.Emit(message?.ToString() ?? "Null", "", LogType.Log); }
        public static void LogWarning(object message) { Application.Emit(message?.ToString() ?? "Null", "", LogType.Warning); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogError(object message) { Application.Emit(message?.ToString() ?? "Null", Environment.StackTrace, LogType.Error); }

        public static void LogException(Exception exception)
        {
            Application.Emit(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }

        /// <summary>Scene-view lines: nothing is drawn here.</summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceivedThreaded;

        /// <summary>Where the host prints the log; null prints nothing.</summary>
        public static Action<string, LogType> Printer;

        internal static void Emit(string message, string stackTrace, LogType type)
        {
            Printer?.Invoke(message, type);
            logMessageReceivedThreaded?.Invoke(message, stackTrace, type);
        }

        internal static void ClearEvents()
        {
            logMessageReceivedThreaded = null;
        }

        /// <summary>Sends OnApplicationQuit to every script, then asks the host to stop.</summary>
        public static void Quit()
        {
            foreach (GameObject go in Engine.AllSceneObjects().ToList())
            {
                foreach (Component c in go.m_components.ToList())
                {
                    if (c is MonoBehaviour mb && mb.m_awoken) Engine.Send(mb, "OnApplicationQuit");
                }
            }
            Engine.QuitRequested = true;
        }

        /// <summary>No browser here: prints the address it would open.</summary>
        public static void OpenURL(string url) { Console.WriteLine("[OpenURL] " + url); }
    }

    /// <summary>Kept in a JSON file: UNITY_PLAYERPREFS names it (default playerprefs.json in the working folder).</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> s_values;
        private static string s_loadedFrom;

        private static string FilePath => Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS") ?? "playerprefs.json";

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (s_values == null || s_loadedFrom != FilePath)
                {
                    s_loadedFrom = FilePath;
                    s_values = File.Exists(s_loadedFrom)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(s_loadedFrom))
                        : new Dictionary<string, JsonElement>();
                }
                return s_values;
            }
        }

        /// <summary>
        /// Each SetFloat or SetString writes the whole file at once. Unity keeps changes in memory
        /// until PlayerPrefs.Save or a normal quit writes them.
        /// </summary>
        private static void Set(string key, object value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }

        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }

        /// <summary>Forgets the cached values, so the file is read again (a new run).</summary>
        public static void Reload() { s_values = null; }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        }
    }

    /// <summary>The assets the host registers under their Resources paths.</summary>
    public static class Resources
    {
        private static readonly Dictionary<string, List<Object>> s_assets = new Dictionary<string, List<Object>>();

        public static void Register(string path, Object asset)
        {
            if (!s_assets.TryGetValue(path, out List<Object> list)) s_assets[path] = list = new List<Object>();
            if (string.IsNullOrEmpty(asset.name)) asset.name = Path.GetFileName(path);
            list.Add(asset);
        }

        public static void Clear() { s_assets.Clear(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        /// <summary>
        /// Only assets passed to Register under exactly this path are found. Unity instead loads
        /// assets from the project's Resources folders.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (!s_assets.TryGetValue(path, out List<Object> list)) return null;
            foreach (Object o in list)
            {
                if (systemTypeInstance.IsInstanceOfType(o)) return o;
                if (o is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance)) return go.GetComponent(systemTypeInstance);
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string folder = path.TrimEnd('/');
            List<Object> found = new List<Object>();
            foreach (KeyValuePair<string, List<Object>> pair in s_assets.OrderBy(p => p.Key, StringComparer.Ordinal))
            {
                if (folder.Length > 0 && pair.Key != folder && !pair.Key.StartsWith(folder + "/")) continue;
                foreach (Object o in pair.Value)
                {
                    if (systemTypeInstance.IsInstanceOfType(o)) found.Add(o);
                    else if (o is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance) && go.GetComponent(systemTypeInstance) != null) found.Add(go.GetComponent(systemTypeInstance));
                }
            }
            return found.ToArray();
        }
    }

    public enum CursorLockMode { None = 0, Locked = 1 }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed here. Unity reports the pixel size of the current game window or
        /// screen.
        /// </summary>
        public static int width { get; } = 1920;
        public static int height { get; } = 1080;
    }

    /// <summary>Public and [SerializeField] fields, as Unity's serializer reads them.</summary>
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            JsonObject node;
            try
            {
                node = JsonNode.Parse(json) as JsonObject;
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
            if (node == null) throw new ArgumentException("JSON must represent an object type.");
            object obj = Activator.CreateInstance(type, true);
            Fill(obj, node);
            return obj;
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)));
        }

        private static void Fill(object target, JsonObject node)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                if (node.TryGetPropertyValue(f.Name, out JsonNode value) && value != null) f.SetValue(target, Read(value, f.FieldType));
            }
        }

        private static object Read(JsonNode node, Type type)
        {
            if (type == typeof(string)) return node is JsonValue v && v.TryGetValue(out string s) ? s : node.ToJsonString();
            if (type == typeof(bool)) return node.GetValue<bool>();
            if (type.IsEnum) return Enum.ToObject(type, node.GetValue<int>());
            if (type.IsPrimitive) return Convert.ChangeType(node.GetValue<double>(), type);
            if (type.IsArray)
            {
                JsonArray a = node.AsArray();
                Array arr = Array.CreateInstance(type.GetElementType(), a.Count);
                for (int i = 0; i < a.Count; i++) arr.SetValue(Read(a[i], type.GetElementType()), i);
                return arr;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (JsonNode item in node.AsArray()) list.Add(Read(item, type.GetGenericArguments()[0]));
                return list;
            }
            object obj = Activator.CreateInstance(type, true);
            Fill(obj, node.AsObject());
            return obj;
        }
    }
}
