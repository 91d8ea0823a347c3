// Stand-in for Unity's Time, Input, Screen, Debug and Application: one simulated pointer set by the host.
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// This follows the fixed frame steps rather than the wall clock, unlike Unity's
        /// realtimeSinceStartup.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        /// <summary>
        /// This is never reset on a scene load, whereas Unity restarts timeSinceLevelLoad from zero
        /// at each load.
        /// </summary>
        public static float timeSinceLevelLoad => time;
        public static int frameCount { get; private set; }

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step; unscaledTime += step;
            deltaTime = step * timeScale; time += deltaTime;
        }
        internal static void ResetClock() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0; frameCount = 0; timeScale = 1; }
    }

    public enum KeyCode { None, Escape, Space, Return, UpArrow, DownArrow, LeftArrow, RightArrow, E, R, D, A, S, W, Q, Mouse0 }

    public static class Input
    {
        static bool _held;
        static int _downFrame = -1, _upFrame = -1;
        static Vector3 _position;
        static bool _pendingDown, _pendingUp;

        public static Vector3 mousePosition => _position;
        public static bool GetMouseButtonDown(int button) => button == 0 && _downFrame == Time.frameCount;
        public static bool GetMouseButton(int button) => button == 0 && _held;
        public static bool GetMouseButtonUp(int button) => button == 0 && _upFrame == Time.frameCount;
        /// <summary>
        /// Keys are never reported as pressed in this stub, whatever the keyboard does, unlike
        /// Unity's Input.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyUp(KeyCode key) => false;
        public static int touchCount => 0;
        public static bool anyKeyDown => GetMouseButtonDown(0);

        /// <summary>The host moves the pointer (screen pixels); a press or release takes effect on the next frame.</summary>
        public static void SetPointer(Vector2 screen) => _position = new Vector3(screen.x, screen.y, 0);
        public static void Press(Vector2 screen) { SetPointer(screen); _pendingDown = true; }
        public static void Release(Vector2 screen) { SetPointer(screen); _pendingUp = true; }

        static Collider2D _pressedCollider;
        static UI.Selectable _pressedButton;

        internal static void DispatchPointer()
        {
            if (_pendingDown)
            {
                _pendingDown = false; _held = true; _downFrame = Time.frameCount;
                _pressedCollider = UnderPointer();
                if (_pressedCollider != null) Engine.SendToObject(_pressedCollider.gameObject, "OnMouseDown");
                _pressedButton = UI.Selectable.At(_position);
            }
            if (_pendingUp)
            {
                _pendingUp = false; _held = false; _upFrame = Time.frameCount;
                if (_pressedCollider) Engine.SendToObject(_pressedCollider.gameObject, "OnMouseUp");
                if (_pressedCollider && UnderPointer() == _pressedCollider) Engine.SendToObject(_pressedCollider.gameObject, "OnMouseUpAsButton");
                var button = UI.Selectable.At(_position);
                if (button != null && button == _pressedButton) button.Click();
                _pressedCollider = null; _pressedButton = null;
            }
        }

        static Collider2D UnderPointer() => Camera.main == null ? null : Physics2D.OverlapPoint(Camera.main.ScreenToWorldPoint(_position));

        internal static void EndFrame() { }
        internal static void Reset() { _held = false; _downFrame = _upFrame = -1; _pendingDown = _pendingUp = false; _position = Vector3.zero; }
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
        public static float dpi => 160;
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Print($"log: {message}");
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Engine.Print($"warning: {message}");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Engine.Print($"error: {message}");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception e) => Engine.ReportException(e);
        public static void DrawLine(Vector3 a, Vector3 b, Color c = default, float d = 0) { }
    }

    public enum RuntimePlatform { Android, IPhonePlayer, WindowsEditor, LinuxPlayer }

    public static class Application
    {
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = 30;
        /// <summary>
        /// This only prints a line and the loop goes on, whereas a Unity player closes.
        /// </summary>
        public static void Quit() => Engine.Print("application: quit");
        public static void OpenURL(string url) => Engine.Print($"application: open {url}");
    }
}
