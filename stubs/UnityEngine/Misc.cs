// Stand-in for the Unity engine: Debug, Time, Input, PlayerPrefs, Application, Resources, Social.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Debug
    {
        static string Text(object message) => message == null ? "Null" : Convert.ToString(message, CultureInfo.InvariantCulture);
        static string Format(string format, object[] args) => string.Format(CultureInfo.InvariantCulture, format, args);
        public static void Log(object message) => Console.WriteLine(Text(message));
        public static void LogFormat(string format, params object[] args) => Console.WriteLine(Format(format, args));
        /// <summary>
        /// Warnings go to the console the same way plain messages do in this stub, unlike Unity,
        /// which logs each of them with its own log type.
        /// </summary>
        public static void LogWarning(object message) => Log(message);
        public static void LogError(object message) => Log(message);
        public static void LogException(Exception exception) => Console.WriteLine(exception);
    }

    public static class Time
    {
        internal static double now;
        public static float time => (float)now;
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float step)
        {
            frameCount++;
            deltaTime = step;
            now += deltaTime;
        }

        internal static void Reset()
        {
            now = 0;
            deltaTime = 0;
            frameCount = 0;
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Menu = 319
    }

    // The host feeds one finger and key presses; they take effect on the next frame.
    public static class Input
    {
        static bool down, wasDown;
        static Vector2 at, lastAt;
        static Touch touch;
        static int count;
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>(), keys = new HashSet<KeyCode>();

        // Host only: Began on the first frame down, Stationary (Moved if the position changed) while
        // held, Ended on the frame it is lifted, then no touch.
        public static void SetTouch(bool down, Vector2 position = default)
        {
            Input.down = down;
            if (down) at = position;
        }

        // Host only: the key is down for the next frame only.
        public static void PressKey(KeyCode key) => pressed.Add(key);

        internal static void NewFrame()
        {
            count = down || wasDown ? 1 : 0;
            var phase = down ? (wasDown ? (at == lastAt ? TouchPhase.Stationary : TouchPhase.Moved) : TouchPhase.Began) : TouchPhase.Ended;
            touch = new Touch { position = at, phase = phase };
            wasDown = down;
            lastAt = at;
            keys.Clear();
            keys.UnionWith(pressed);
            pressed.Clear();
        }

        internal static void Reset()
        {
            down = wasDown = false;
            at = lastAt = Vector2.zero;
            count = 0;
            pressed.Clear(); keys.Clear();
        }

        public static int touchCount => count;
        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= count) throw new ArgumentException("Index out of bounds.");
            return touch;
        }
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
    }

    // Kept per device in a file: PELRELIN_PREFS, or one named after PELRELIN_ACCOUNT in the current folder.
    public static class PlayerPrefs
    {
        static Dictionary<string, object> data;
        static string Path => Application.Env("PELRELIN_PREFS") ?? "pelrelin-prefs-" + (Application.Env("PELRELIN_ACCOUNT") ?? "player1") + ".json";

        static Dictionary<string, object> Data
        {
            get
            {
                if (data != null) return data;
                data = new Dictionary<string, object>();
                if (!File.Exists(Path)) return data;
                foreach (KeyValuePair<string, LitJson.JsonData> v in LitJson.JsonMapper.ToObject(File.ReadAllText(Path)))
                    data[v.Key] = v.Value.IsInt ? (int)v.Value : v.Value.IsDouble ? (double)v.Value : (object)(string)v.Value;
                return data;
            }
        }

        static void Set(string key, object value)
        {
            Data[key] = value;
            File.WriteAllText(Path, LitJson.JsonMapper.ToJson(data));
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, (double)(decimal)value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => Data.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Data.TryGetValue(key, out var v) && v is double f ? (float)f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Data.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Data.ContainsKey(key);
        /// <summary>
        /// The body is empty because each Set call here already writes the whole file, while Unity
        /// writes its changes on Save or when the application quits.
        /// </summary>
        public static void Save() { }

        // Host only: the next read loads the file again, as a new start does.
        internal static void Reset() => data = null;
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        internal static string Env(string name) { var v = Environment.GetEnvironmentVariable(name); return string.IsNullOrEmpty(v) ? null : v; }
        public static string version => Env("PELRELIN_APP_VERSION") ?? "1.0.0";
        /// <summary>
        /// The identifier is fixed here, while Unity returns the one set for the build.
        /// </summary>
        public static string identifier => "com.pelrelin.dance";
        /// <summary>
        /// The language comes from an environment variable here, English when that is unset or
        /// unknown, while Unity reports the device's language.
        /// </summary>
        public static SystemLanguage systemLanguage
            => Enum.TryParse(Env("PELRELIN_SYSTEM_LANGUAGE"), true, out SystemLanguage l) && Enum.IsDefined(typeof(SystemLanguage), l) ? l : SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        // Host only: set once Quit was called.
        public static bool isQuitting { get; private set; }

        /// <summary>
        /// The address is only printed here, while Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("Application.OpenURL " + url);
        /// <summary>
        /// The process keeps running in this stub; only the flag is set, while Unity closes the
        /// application.
        /// </summary>
        public static void Quit()
        {
            Console.WriteLine("Application.Quit");
            isQuitting = true;
        }

        internal static void Reset()
        {
            targetFrameRate = -1;
            runInBackground = false;
            isQuitting = false;
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        /// <summary>
        /// The fullscreen argument is ignored here, and only the stored size changes.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class QualitySettings
    {
        /// <summary>
        /// The body is empty in this stub, while Unity switches to the given quality level.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { }
    }

    public static class Handheld
    {
        /// <summary>
        /// The call only prints a line here, while Unity vibrates the device.
        /// </summary>
        public static void Vibrate() => Console.WriteLine("Handheld.Vibrate");
    }

    // Registered assets first; a TextAsset is also read from Resources/<path>.txt|.csv|.json next
    // to the program.
    public static class Resources
    {
        static readonly string[] extensions = { ".txt", ".csv", ".json", ".bytes", ".xml" };
        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (Host.resources.TryGetValue(path, out var o) && systemTypeInstance.IsInstanceOfType(o) && o) return o;
            if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
            foreach (var ext in extensions)
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
                if (File.Exists(file)) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            }
            return null;
        }
    }

    public static class Social
    {
        static ISocialPlatform active;
        // The sign-in platform in use; a local one, never signed in, until another is set.
        public static ISocialPlatform Active { get => active ?? (active = new Local()); set => active = value; }
        public static ILocalUser localUser => Active.localUser;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// The text is dropped here, while Unity's TooltipAttribute keeps it in a tooltip field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    /// <summary>
    /// The bounds are dropped here, while Unity's RangeAttribute keeps them in min and max fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
        public AddComponentMenu(string menuName, int order) { }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }

    public class Local : ISocialPlatform
    {
        class User : ILocalUser
        {
            public string userName => "";
            public string id => "0";
            public bool authenticated => false;
            public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
        }
        readonly ILocalUser user = new User();
        public ILocalUser localUser => user;
    }
}

namespace UnityEngine.Serialization
{
    /// <summary>
    /// This stub has no constructor argument, while Unity's attribute takes the old field name.
    /// </summary>
    public sealed class FormerlySerializedAsAttribute : Attribute { }
}

namespace UnityEngine.Networking
{
    /// <summary>
    /// The class is empty in this stub, while Unity's UnityWebRequest sends web requests.
    /// </summary>
    public class UnityWebRequest { }
}
