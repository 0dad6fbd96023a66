// Stand-in for the Unity engine: the player loop that the host drives, frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// One world of game objects. The host resets it, runs frames and reads what each frame drew.
    /// </summary>
    public static class Player
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();

        internal static readonly Stopwatch clock = Stopwatch.StartNew();

        private static double lastFrameSeconds;

        /// <summary>Set by Application.Quit().</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>
        /// Stands for the network's name resolution: gives the URL that a WWW fetches for the URL it
        /// was made with (its url property keeps the given one). Unchanged unless the game sets it.
        /// </summary>
        public static Func<string, string> ResolveUrl = url => url;

        /// <summary>The text lines that the last frame's OnGUI drew.</summary>
        public static IReadOnlyList<string> Lines { get { return GUI.lines; } }

        /// <summary>Starts a fresh world, keeping saved data under the given folder.</summary>
        public static void Reset(string persistentDataPath)
        {
            foreach (GameObject gameObject in gameObjects.ToArray())
            {
                Object.Destroy(gameObject);
            }
            gameObjects.Clear();
            QuitRequested = false;
            Application.persistentDataPath = persistentDataPath;
            PlayerPrefs.Reload();
            Time.frameCount = 0;
            Time.time = 0f;
            Time.deltaTime = 0f;
            lastFrameSeconds = clock.Elapsed.TotalSeconds;
            GUI.Reset();
        }

        /// <summary>Ends the run, as the player does on quitting: every behaviour hears OnApplicationQuit.</summary>
        public static void Stop()
        {
            foreach (MonoBehaviour behaviour in gameObjects.ToArray().SelectMany(g => g.components.ToArray()).OfType<MonoBehaviour>())
            {
                Invoke(behaviour, "OnApplicationQuit");
            }
        }

        /// <summary>Presses the button drawn with this text (or, with no text, this id) in the next frame.</summary>
        public static void Click(string textOrId)
        {
            GUI.pendingClick = textOrId;
        }

        /// <summary>Fills the text input with this id in the next frame.</summary>
        public static void Type(string id, string text)
        {
            GUI.pendingTyping[id] = text;
        }

        /// <summary>
        /// Runs one frame: Start, Update, coroutines and OnGUI of every enabled behaviour. The frame
        /// lasts the real time since the last one unless a length is given.
        /// </summary>
        public static void Frame(float? seconds = null)
        {
            double now = clock.Elapsed.TotalSeconds;
            Time.deltaTime = seconds ?? (float)(now - lastFrameSeconds);
            lastFrameSeconds = now;
            Time.time += Time.deltaTime;
            Time.frameCount++;
            foreach (MonoBehaviour behaviour in Running())
            {
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    Invoke(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in Running())
            {
                Invoke(behaviour, "Update");
            }
            foreach (MonoBehaviour behaviour in Running())
            {
                foreach (Coroutine coroutine in behaviour.coroutines.ToArray())
                {
                    if (Ready(coroutine.waitingFor))
                    {
                        Step(behaviour, coroutine);
                    }
                }
            }
            GUI.BeginFrame();
            foreach (MonoBehaviour behaviour in Running())
            {
                Invoke(behaviour, "OnGUI");
            }
            GUI.EndFrame();
        }

        private static IEnumerable<MonoBehaviour> Running()
        {
            return gameObjects.ToArray().SelectMany(g => g.components.ToArray()).OfType<MonoBehaviour>().Where(b => b && b.enabled).ToArray();
        }

        private static bool Ready(object waitingFor)
        {
            if (waitingFor is WWW www)
            {
                return www.isDone;
            }
            return true;
        }

        // Advances a coroutine to its next yield; a yielded IEnumerator runs nested until it ends.
        internal static void Step(MonoBehaviour owner, Coroutine coroutine)
        {
            while (coroutine.stack.Count > 0)
            {
                IEnumerator current = coroutine.stack.Peek();
                bool more;
                try
                {
                    more = current.MoveNext();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                    more = false;
                    coroutine.stack.Clear();
                }
                if (!more)
                {
                    if (coroutine.stack.Count > 0)
                    {
                        coroutine.stack.Pop();
                    }
                    continue;
                }
                if (current.Current is IEnumerator nested)
                {
                    coroutine.stack.Push(nested);
                    continue;
                }
                coroutine.waitingFor = current.Current;
                return;
            }
            owner.coroutines.Remove(coroutine);
        }

        /// <summary>
        /// Calls a message by name on the most derived declaration, public or not, as Unity does.
        /// An exception is logged and does not stop the frame.
        /// </summary>
        internal static void Invoke(Component target, string methodName, params object[] args)
        {
            for (Type type = target.GetType(); type != null && type != typeof(Component); type = type.BaseType)
            {
                MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == methodName && (m.GetParameters().Length == args.Length || m.GetParameters().Length == 0));
                if (method == null)
                {
                    continue;
                }
                try
                {
                    method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
                }
                catch (TargetInvocationException exception)
                {
                    Debug.LogException(exception.InnerException);
                }
                return;
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }

        public static float time { get; internal set; }

        public static int frameCount { get; internal set; }

        public static float realtimeSinceStartup
        {
            get { return (float)Player.clock.Elapsed.TotalSeconds; }
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = Setting("UNITY_SCREEN_WIDTH", 800);

        public static int height { get; set; } = Setting("UNITY_SCREEN_HEIGHT", 480);

        private static int Setting(string name, int fallback)
        {
            return int.TryParse(Environment.GetEnvironmentVariable(name), out int value) ? value : fallback;
        }
    }

    public enum SystemLanguage
    {
        English,
        German,
        Dutch,
    }

    public enum LogType
    {
        Error,
        Warning,
        Log,
        Exception,
    }

    public static class Application
    {
        /// <summary>Where saved data goes: the setting UNITY_PERSISTENT_DATA_PATH, else ./PlayerData.</summary>
        public static string persistentDataPath { get; internal set; } =
            Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") ?? System.IO.Path.GetFullPath("PlayerData");

        /// <summary>The setting UNITY_EDITOR=1 runs as in the editor.</summary>
        public static bool isEditor
        {
            get { return Environment.GetEnvironmentVariable("UNITY_EDITOR") == "1"; }
        }

        /// <summary>The setting UNITY_LANGUAGE (German or English).</summary>
        public static SystemLanguage systemLanguage
        {
            get { return Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_LANGUAGE"), out SystemLanguage language) ? language : SystemLanguage.English; }
        }

        public static event Action<string, string, LogType> logMessageReceived;

        internal static void Report(string message, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(message, stackTrace, type);
        }

        public static void Quit()
        {
            Player.QuitRequested = true;
        }

        // There is no browser: opening a URL or running a page script is only logged.
        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL " + url);
        }

        public static void ExternalEval(string script)
        {
            Debug.Log("ExternalEval " + script);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Write(message, LogType.Log);
        }

        public static void LogWarning(object message)
        {
            Write(message, LogType.Warning);
        }

        public static void LogError(object message)
        {
            Write(message, LogType.Error);
        }

        /// <summary>Reported as Unity does: "Type: message", with the stack trace apart.</summary>
        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine(LogType.Exception + ": " + exception);
            Application.Report(exception.GetType().Name + ": " + exception.Message, exception.StackTrace, LogType.Exception);
        }

        // The log goes to standard error, so that standard output holds only what the frames draw.
        private static void Write(object message, LogType type)
        {
            string text = message?.ToString() ?? "Null";
            Console.Error.WriteLine(type == LogType.Log ? text : type + ": " + text);
            Application.Report(text, "", type);
        }
    }
}
