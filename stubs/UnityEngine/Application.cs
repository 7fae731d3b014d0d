// Stand-in for Unity's Application: a Linux desktop player whose data folders lie under
// Engine.DataRoot. OpenURL records the address (nothing is opened) and Quit asks the Player's loop
// to end.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8,
        Android = 11, LinuxPlayer = 13, LinuxEditor = 16
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>Every address that OpenURL was given, in order.</summary>
        public static readonly List<string> OpenedURLs = new List<string>();

        /// <summary>
        /// Always LinuxPlayer, whatever machine runs it, where Unity reports the platform actually
        /// running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return false; } }
        /// <summary>
        /// Settable here, unlike Unity, where version, productName and companyName are read-only
        /// values from the build.
        /// </summary>
        public static string version { get; set; } = "1.0.0";
        public static string productName { get; set; } = "Program";
        public static string companyName { get; set; } = "Program";
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        public static string persistentDataPath
        {
            get
            {
                // Engine.DataRoot, then PROGRAM_DATA_PATH, take precedence over Unity's Linux
                // location.
                string root = Engine.DataRoot ?? Environment.GetEnvironmentVariable("PROGRAM_DATA_PATH")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", companyName, productName);
                Directory.CreateDirectory(root);
                return root;
            }
        }

        public static string dataPath { get { return Path.Combine(AppContext.BaseDirectory, "Data"); } }
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        public static void OpenURL(string url)
        {
            OpenedURLs.Add(url);
            Debug.Log("[Application] OpenURL " + url);
        }

        public static void Quit()
        {
            Engine.QuitRequested = true;
        }

        internal static void RaiseLog(string condition, string stack, LogType type)
        {
            logMessageReceived?.Invoke(condition, stack, type);
        }
    }
}
