// Stand-in for UnityEngine.Application (Unity engine): where data is kept, the platform, the version, URL opening and quitting.
// persistentDataPath comes from the GAME_PERSISTENT_DATA_PATH environment variable, else a folder under the temp folder.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        private static string s_persistentDataPath;

        public static string persistentDataPath
        {
            get
            {
                if (s_persistentDataPath == null)
                {
                    s_persistentDataPath = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
                    if (string.IsNullOrEmpty(s_persistentDataPath))
                    {
                        s_persistentDataPath = Path.Combine(Path.GetTempPath(), "game-persistent-data");
                    }
                }
                Directory.CreateDirectory(s_persistentDataPath);
                return s_persistentDataPath;
            }
        }

        /// <summary>Points persistentDataPath at another folder (host and tests); PlayerPrefs are read again from there.</summary>
        public static void SetPersistentDataPath(string path)
        {
            s_persistentDataPath = path;
            PlayerPrefs.Reload();
        }

        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public static bool isPlaying => true;

        public static string version { get; set; } = "1.0.0";

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;

        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void Quit()
        {
            foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>(true))
            {
                Engine.SendMessageTo(behaviour, "OnApplicationQuit", null);
            }
        }
    }

    public enum RuntimePlatform
    {
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }
}
