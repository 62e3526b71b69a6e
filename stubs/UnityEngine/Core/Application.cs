// Stand-in for UnityEngine.Application (Unity engine): data paths on disk (IXVONO_DATA or a setter), platform facts, log event, Quit.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        private static string s_PersistentDataPath;
        private static readonly Dictionary<LogType, StackTraceLogType> s_StackTraceTypes = new Dictionary<LogType, StackTraceLogType>();

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;

        // Folder of saved data: the IXVONO_DATA environment variable, else a folder in the user's local data; settable for tests.
        public static string persistentDataPath
        {
            get
            {
                string path = s_PersistentDataPath
                    ?? Environment.GetEnvironmentVariable("IXVONO_DATA")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "IxvoNo");
                Directory.CreateDirectory(path);
                return path;
            }
            set => s_PersistentDataPath = value;
        }

        public static string temporaryCachePath
        {
            get
            {
                string path = Path.Combine(Path.GetTempPath(), "IxvoNo");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = "IxvoNo";
        public static string companyName { get; set; } = "IxvoNo";
        public static string unityVersion => "2020.3.0f1";
        public static string identifier => "com.ixvono.client";
        /// <summary>
        /// platform is settable in this stub, while Unity's is read-only.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// isEditor, isPlaying, isFocused and internetReachability return fixed values in this
        /// stub, whereas Unity reports the actual editor, play-mode, focus and network state.
        /// </summary>
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => false;
        public static bool isFocused => true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static string absoluteURL { get; set; } = "";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        public static void Quit() => Quit(0);

        /// <summary>
        /// exitCode is ignored in this stub, which only raises quitting and sets
        /// PlayerLoop.QuitRequested, whereas Unity's Quit closes the player with that exit code.
        /// </summary>
        public static void Quit(int exitCode)
        {
            quitting?.Invoke();
            PlayerLoop.QuitRequested = true;
        }

        // Opening a URL is reported on the console only.
        public static void OpenURL(string url) => Console.Error.WriteLine("[OpenURL] " + url);

        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) => s_StackTraceTypes[logType] = stackTraceType;

        public static StackTraceLogType GetStackTraceLogType(LogType logType) =>
            s_StackTraceTypes.TryGetValue(logType, out var t) ? t : (logType == LogType.Log || logType == LogType.Warning ? StackTraceLogType.None : StackTraceLogType.ScriptOnly);

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try
            {
                logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
                logMessageReceived?.Invoke(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[log handler failed] " + e);
            }
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
        Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
        Greek = 16, Hebrew = 17, Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22,
        Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29,
        Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36,
        Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
    }
}
