// Stand-in for Unity (not Unity): input, cursor, screen, time, logging and the application.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Tab, Escape, Space, Comma,
        Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        B, E, K, L, O, P, Q, R, X, Z,
        F8, F9, F10, F11,
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        internal static readonly HashSet<int> mouseHeld = new HashSet<int>(), mouseDown = new HashSet<int>(), mouseUp = new HashSet<int>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        /// <summary>
        /// Returns the same value as GetAxis in this stub, unlike Unity, where GetAxisRaw skips the
        /// smoothing that GetAxis applies.
        /// </summary>
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);
        public static bool GetMouseButton(int button) => mouseHeld.Contains(button);
        public static bool GetMouseButtonDown(int button) => mouseDown.Contains(button);
        public static bool GetMouseButtonUp(int button) => mouseUp.Contains(button);
        public static Vector3 mousePosition { get; internal set; }

        internal static void EndFrame()
        {
            down.Clear(); up.Clear(); mouseDown.Clear(); mouseUp.Clear();
        }

        internal static void Reset()
        {
            EndFrame(); held.Clear(); mouseHeld.Clear(); axes.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub, unlike Unity, which gives the size of the current
        /// window.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Time
    {
        public static float time => World.Current.time;
        public static float deltaTime => World.Current.deltaTime;
        public static float timeScale { get => World.Current.timeScale; set => World.Current.timeScale = value; }
    }

    public enum LogType { Error, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message, Object context = null) => Write(message, LogType.Log);
        public static void LogWarning(object message, Object context = null) => Write(message, LogType.Warning);
        public static void LogError(object message, Object context = null) => Write(message, LogType.Error);
        internal static void LogException(Exception e) => Write(e.ToString(), LogType.Exception);

        static void Write(object message, LogType type)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
            Application.RaiseLog(text, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        /// <summary>
        /// Always true here, whereas Unity gives false outside play mode in the editor.
        /// </summary>
        public static bool isPlaying => true;
        internal static bool quitting;

        internal static void RaiseLog(string text, LogType type) => logMessageReceived?.Invoke(text, "", type);

        public static void Quit()
        {
            if (quitting) return;
            quitting = true;
            World.Current.SendToAll("OnApplicationQuit");
        }
    }
}
