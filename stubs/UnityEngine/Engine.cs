// Stand-in for Unity's Time, Debug, Application, Resources, Input and Cursor, not the real UnityEngine package.
using System;
using System.IO;
using System.Threading;

namespace UnityEngine;

public static class Time
{
    public static float fixedDeltaTime { get; set; } = 1 / 60f;
    /// <summary>
    /// Fixed at a sixtieth of a second, and time counts frames, not clock time; Unity measures both
    /// from real frame timing.
    /// </summary>
    public static float deltaTime => 1 / 60f;
    public static float time => frameCount / 60f;
    public static int frameCount { get; internal set; }
}

public enum LogType { Error, Assert, Warning, Log, Exception }

public static class Debug
{
    public static void Log(object message) => log(message, LogType.Log);
    public static void LogWarning(object message) => log(message, LogType.Warning);
    public static void LogError(object message) => log(message, LogType.Error);

    public static void LogException(Exception exception)
    {
        print(exception.ToString());
        Application.raise(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "",
            LogType.Exception);
    }

    static void log(object message, LogType type)
    {
        string text = message?.ToString() ?? "Null";
        print(text);
        Application.raise(text, type == LogType.Log ? "" : Environment.StackTrace, type);
    }

    internal static void print(string text)
    {
        Console.Out.WriteLine(text);
        Console.Out.Flush();
    }
}

public static class Application
{
    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    public static event LogCallback logMessageReceivedThreaded;

    static readonly CancellationTokenSource exitSource = new();
    internal static bool quitRequested;

    public static int targetFrameRate { get; set; } = -1;
    public static CancellationToken exitCancellationToken => exitSource.Token;
    /// <summary>
    /// The current working directory here, unlike Unity's per-user folder for the application.
    /// </summary>
    public static string persistentDataPath => Directory.GetCurrentDirectory();

    // The player loop stops at the end of the current frame.
    public static void Quit() => quitRequested = true;

    internal static void exit() => exitSource.Cancel();

    internal static void raise(string condition, string stackTrace, LogType type) =>
        logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
}

public static class Resources
{
    // Finds Resources/<path>.* beside the program; only AudioClip is supported (length 0).
    public static T Load<T>(string path) where T : Object
    {
        string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
        string dir = Path.GetDirectoryName(full);
        if (typeof(T) != typeof(AudioClip) || !Directory.Exists(dir) ||
            Directory.GetFiles(dir, Path.GetFileName(full) + ".*").Length == 0)
            return null;
        return (T)(Object)new AudioClip { name = path };
    }
}

public enum KeyCode
{
    None, Backspace, Tab, Return, Escape, Space,
    Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    UpArrow, DownArrow, RightArrow, LeftArrow,
    F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    LeftShift, LeftControl, LeftAlt, Mouse0, Mouse1, Mouse2,
}

public static class Input
{
    // The key typed for this one frame (see PlayerLoop).
    internal static KeyCode pressed;

    public static bool GetKey(KeyCode key) => key != KeyCode.None && key == pressed;
    /// <summary>
    /// Same as GetKey, as a typed key lasts one frame; in Unity GetKey holds while the key is down.
    /// </summary>
    public static bool GetKeyDown(KeyCode key) => GetKey(key);
}

public enum CursorLockMode { None, Locked, Confined }

public static class Cursor
{
    public static CursorLockMode lockState { get; set; }
    public static bool visible { get; set; } = true;
}
