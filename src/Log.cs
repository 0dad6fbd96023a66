/*
 * Sends every log line to the engine's log with its category in brackets in front. The other
 * static classes here only pass their calls on to Log, under GENERAL when they take no category.
 * Their context objects never reach the log. Info goes through Debug, so the engine shows info and
 * debug lines at the same level; only warnings and errors use LogWarning and LogError.
 */
using System;
using System.Text;

/// <summary>The category that each log line names.</summary>
public enum LogCat
{
    GENERAL,
    ACHIEVEMENTS,
    BUILD,
    DIGA,
    GAMEPLAY,
    MENU,
    PLUGINS,
    STATE,
    TRACK_ACTIVATION,
    TRACKING,
}

/// <summary>
/// The game's logger. Every other logger name forwards here; lines go to the engine's log.
/// </summary>
public static class Log
{
    public static void Debug(LogCat category, string message)
    {
        // An enum's ToString gives the member's name, so Debug(LogCat.STATE, "entered menu")
        // writes "[STATE] entered menu".
        UnityEngine.Debug.Log("[" + category + "] " + message);
    }

    public static void Info(LogCat category, string message)
    {
        // Info has no level of its own, so an info line cannot be told apart from a debug line in
        // the engine's log.
        Debug(category, message);
    }

    public static void Warning(LogCat category, string message)
    {
        UnityEngine.Debug.LogWarning("[" + category + "] " + message);
    }

    public static void Error(LogCat category, string message)
    {
        UnityEngine.Debug.LogError("[" + category + "] " + message);
    }

    public static void Error(LogCat category, string message, Exception exception)
    {
        // Concatenation uses the exception's ToString, which includes its type, message and stack
        // trace; a null exception adds nothing, leaving "message: ".
        Error(category, message + ": " + exception);
    }
}

public static class LOG
{
    public static void Info(LogCat category, string message)
    {
        Log.Info(category, message);
    }

    public static void Error(LogCat category, string message)
    {
        Log.Error(category, message);
    }

    public static void Error(LogCat category, string message, Exception exception)
    {
        Log.Error(category, message, exception);
    }

    /// <summary>Seconds since the start, unaffected by frame timing.</summary>
    public static float GetRealTime()
    {
        // A float that keeps counting while the game is paused; NetworkCalendar stores it in a
        // double as the time the calendar arrived.
        return UnityEngine.Time.realtimeSinceStartup;
    }
}

public static class Logger
{
    public static void LogInfo(LogCat category, string message)
    {
        Log.Info(category, message);
    }

    public static void LogError(LogCat category, string message)
    {
        Log.Error(category, message);
    }
}

public static class LogHandler
{
    public static void Log(string message)
    {
        // A message without a category is filed under GENERAL, as "[GENERAL] message".
        global::Log.Info(LogCat.GENERAL, message);
    }

    public static void Log(LogCat category, string message)
    {
        global::Log.Info(category, message);
    }
}

public static class BuildLog
{
    public static void LogError(LogCat category, string message, UnityEngine.Object context)
    {
        Log.Error(category, message);
    }
}

public static partial class Utility
{
    public static void Log(LogCat category, string message)
    {
        global::Log.Info(category, message);
    }

    public static void LogError(LogCat category, string message, UnityEngine.Object context)
    {
        global::Log.Error(category, message);
    }

    public static void LogError(string message, UnityEngine.Object context)
    {
        global::Log.Error(LogCat.GENERAL, message);
    }
}

public static partial class AppDiagnostics
{
    public static void Log(LogCat category, string message)
    {
        global::Log.Info(category, message);
    }

    public static void LogError(string message, UnityEngine.Object context)
    {
        global::Log.Error(LogCat.GENERAL, message);
    }
}

namespace e
{
    /// <summary>Utility hub: its logging members forward to the game's logger.</summary>
    public static partial class eO
    {
        public static void A(LogCat category, string message)
        {
            Log.Info(category, message);
        }

        public static void A(StringBuilder text)
        {
            Log.Info(LogCat.GENERAL, text.ToString());
        }

        public static void B(LogCat category, string message, UnityEngine.Object context)
        {
            // Goes to Log.Debug rather than Info, but both reach UnityEngine.Debug.Log, so the
            // output is the same.
            Log.Debug(category, message);
        }

        public static void G(string message)
        {
            Log.Info(LogCat.GENERAL, message);
        }

        public static void b(string message, UnityEngine.Object context)
        {
            // Unlike the two overloads named a below, which write errors, this one writes a
            // warning under GENERAL through LogWarning.
            Log.Warning(LogCat.GENERAL, message);
        }

        public static void a(string message, UnityEngine.Object context)
        {
            Log.Error(LogCat.GENERAL, message);
        }

        public static void a(LogCat category, string message, UnityEngine.Object context)
        {
            Log.Error(category, message);
        }

        /// <summary>An error with no message of its own, such as a missing config.</summary>
        public static void K()
        {
            // With no message passed in, the line is always "[GENERAL] Assertion failed" at error
            // level.
            Log.Error(LogCat.GENERAL, "Assertion failed");
        }
    }
}
