// Stand-in for Unity's engine (not Unity's code): time, input, cursor, screen, application, logging, layers and attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        private static float delta;
        internal static bool inFixedStep;
        internal static float fixedAccumulator;

        public static float timeScale { get; set; } = 1f;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : delta * timeScale;
        public static float unscaledDeltaTime => delta;
        /// <summary>
        /// Inside the fixed step this still gives the frame's time, whereas Unity's Time.time reads
        /// as fixedTime during FixedUpdate.
        /// </summary>
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static int frameCount { get; private set; }
        private static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        /// <summary>
        /// Counts from when Time's static fields are set up, not from application start as in
        /// Unity.
        /// </summary>
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void BeginFrame(float unscaledDelta)
        {
            delta = unscaledDelta;
            time += delta * timeScale;
            unscaledTime += delta;
            frameCount++;
        }

        internal static void Reset()
        {
            delta = 0f;
            time = unscaledTime = fixedTime = fixedAccumulator = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }

    /// <summary>
    /// Numbered from zero in this order, unlike Unity's KeyCode, whose values follow character
    /// codes (Space is 32, A is 97), so casts between KeyCode and int differ.
    /// </summary>
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        Mouse0, Mouse1, Mouse2
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static Vector2 mouseDelta;

        /// <summary>Stand-in only: presses or releases a key; a press shows in GetKeyDown for one frame.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down && held.Add(key)) pressed.Add(key);
            if (!down) held.Remove(key);
        }

        /// <summary>Stand-in only: the mouse movement that "Mouse X" and "Mouse Y" report for the next frame.</summary>
        public static void SetMouseDelta(float x, float y) => mouseDelta = new Vector2(x, y);

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);

        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                // Jumps straight to -1, 0 or 1 with no smoothing, unlike Unity's GetAxis, which
                // eases toward the held value.
                case "Horizontal": return Axis(KeyCode.D, KeyCode.RightArrow) - Axis(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Axis(KeyCode.W, KeyCode.UpArrow) - Axis(KeyCode.S, KeyCode.DownArrow);
                case "Mouse X": return mouseDelta.x;
                case "Mouse Y": return mouseDelta.y;
                default: throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }

        private static float Axis(KeyCode key, KeyCode alternative) => GetKey(key) || GetKey(alternative) ? 1f : 0f;

        internal static void EndFrame()
        {
            pressed.Clear();
            mouseDelta = Vector2.zero;
        }

        internal static void Reset()
        {
            held.Clear();
            EndFrame();
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here, whereas Unity's Screen.width and height are read-only and follow the real
        /// window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Stand-in: this host plays like a build, never inside the editor.</summary>
        public static bool isEditor => false;

        public static event Action quitting;

        /// <summary>Raises quitting; play ends after the current frame.</summary>
        public static void Quit()
        {
            quitting?.Invoke();
            PlayerLoop.RequestQuit();
        }

        internal static void ResetQuitting() => quitting = null;
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard error with a text prefix, not to Unity's console or player log, and
        /// takes no context object.
        /// </summary>
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    public struct LayerMask
    {
        private static Dictionary<string, int> layers;

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        /// <summary>
        /// Unity's built-in layers, and the project's own from Layers.txt (one "index name" a line) beside the game.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            if (layers == null)
            {
                layers = new Dictionary<string, int> { ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5 };
                var path = Path.Combine(AppContext.BaseDirectory, "Layers.txt");
                if (File.Exists(path))
                {
                    foreach (var line in File.ReadAllLines(path))
                    {
                        var parts = line.Trim().Split(' ', 2);
                        if (parts.Length == 2 && int.TryParse(parts[0], out var index)) layers[parts[1].Trim()] = index;
                    }
                }
            }
            return layers.TryGetValue(layerName, out var layer) ? layer : -1;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public abstract class PropertyAttribute : Attribute { }

    /// <summary>
    /// The text is dropped; Unity's TooltipAttribute keeps it in a tooltip field, as
    /// HeaderAttribute and RangeAttribute keep their header and min and max.
    /// </summary>
    public sealed class TooltipAttribute : PropertyAttribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public sealed class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string header) { }
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        /// <summary>
        /// Only one required type; Unity's RequireComponent also has constructors for two and three
        /// types.
        /// </summary>
        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public readonly int order;

        public DefaultExecutionOrder(int order) => this.order = order;
    }

    /// <summary>
    /// No load-type argument, unlike Unity's, which can also take a RuntimeInitializeLoadType.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }
}
