// Stand-in for the Unity engine (UnityEngine): not part of the project's own code.
// Time, input, logging, the application and the attributes scripts use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD;
        internal static double realtimeD;
        internal static bool inFixedStep;
        static float delta;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : delta;
        public static float unscaledDeltaTime { get; private set; }
        public static float time => (float)timeD;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            delta = dt * timeScale;
            timeD += delta;
            realtimeD += dt;
        }

        internal static void Reset()
        {
            timeD = realtimeD = 0;
            delta = unscaledDeltaTime = 0;
            frameCount = 0;
            timeScale = 1f;
            inFixedStep = false;
        }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        Mouse0, Mouse1, Mouse2
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> once = new HashSet<KeyCode>();

        // The buttons of Unity's default input settings.
        static readonly Dictionary<string, KeyCode[]> buttons = new Dictionary<string, KeyCode[]>
        {
            ["Fire1"] = new[] { KeyCode.LeftControl, KeyCode.Mouse0 },
            ["Fire2"] = new[] { KeyCode.LeftAlt, KeyCode.Mouse1 },
            ["Fire3"] = new[] { KeyCode.LeftShift, KeyCode.Mouse2 },
            ["Jump"] = new[] { KeyCode.Space },
            ["Submit"] = new[] { KeyCode.Return },
            ["Cancel"] = new[] { KeyCode.Escape },
        };

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetButton(string buttonName) => Array.Exists(Button(buttonName), GetKey);
        public static bool GetButtonDown(string buttonName) => Array.Exists(Button(buttonName), GetKeyDown);

        static KeyCode[] Button(string buttonName) => buttons.TryGetValue(buttonName, out KeyCode[] keys)
            ? keys
            : throw new ArgumentException($"Input Button {buttonName} is not setup.\n To change the input settings use: Edit -> Settings -> Input");

        /// <summary>
        /// A key goes down now; with oneFrame it is released at the frame's end.
        /// </summary>
        internal static void Press(KeyCode key, bool oneFrame)
        {
            if (held.Add(key)) down.Add(key);
            if (oneFrame) once.Add(key);
        }

        internal static void Release(KeyCode key) => held.Remove(key);

        internal static void EndFrame()
        {
            down.Clear();
            held.ExceptWith(once);
            once.Clear();
        }

        internal static void Reset()
        {
            held.Clear();
            down.Clear();
            once.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        // The rich-text tags a console renders; they are removed from the printed line.
        static readonly Regex tags = new Regex(@"</?(b|i|u|s|color|size|link|alpha|mark|sup|sub|font|material|style|noparse|nobr)(=[^>]*)?>", RegexOptions.IgnoreCase);

        public static string StripTags(string text) => tags.Replace(text, string.Empty);

        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogException(Exception exception) => Write($"{exception.GetType().Name}: {exception.Message}\n{exception.StackTrace}", LogType.Exception);

        static void Write(object message, LogType type)
        {
            string text = message?.ToString() ?? "Null";
            System.Console.Out.WriteLine(StripTags(text));
            Application.Report(text, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// The folder Data beside the running program.
        /// </summary>
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
        /// <summary>
        /// These are fixed values here: the stub always reports playing and never the editor, while
        /// Unity reports the actual state.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isEditor => false;

        /// <summary>
        /// The stack trace passed to listeners is always empty here, while Unity passes the
        /// message's trace.
        /// </summary>
        internal static void Report(string text, LogType type) => logMessageReceived?.Invoke(text, string.Empty, type);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute { }

    public sealed class HeaderAttribute : PropertyAttribute
    {
        /// <summary>
        /// The header text is dropped here, while Unity's attribute keeps it in a header field.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    public sealed class SpaceAttribute : PropertyAttribute
    {
        /// <summary>
        /// The height is dropped here, while Unity's attribute keeps it.
        /// </summary>
        public SpaceAttribute(float height) { }
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        /// <summary>
        /// Min and max are dropped here, while Unity's attribute keeps them as fields.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    public sealed class TextAreaAttribute : PropertyAttribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        /// <summary>
        /// Only one required type is taken here, while Unity's attribute also has constructors for
        /// two or three types.
        /// </summary>
        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    /// <summary>
    /// Inherited by subclasses here, so a script's base class sets its order.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public int order { get; }

        public DefaultExecutionOrder(int order) => this.order = order;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        public readonly string menuItem;

        public ContextMenu(string itemName) => menuItem = itemName;
    }
}
