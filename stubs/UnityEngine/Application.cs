// Stand-in for Unity's Application (UnityEngine): scene loads go through the scenes that the host
// registered with PlayerLoop; Quit and OpenURL are recorded for the host.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static string loadedLevelName { get; internal set; } = string.Empty;
        public static int loadedLevel { get; internal set; } = -1;

        /// <summary>Set by Quit; the host ends its loop when it sees it.</summary>
        public static bool quitRequested { get; private set; }
        public static string lastOpenedURL { get; private set; }

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                return string.IsNullOrEmpty(path) ? Path.Combine(Path.GetTempPath(), "unity-stand-in") : path;
            }
        }

        public static void Quit()
        {
            quitRequested = true;
        }

        public static void OpenURL(string url)
        {
            lastOpenedURL = url;
        }

        /// <summary>Loads at the end of the frame, as Unity does.</summary>
        public static void LoadLevel(string name)
        {
            PlayerLoop.RequestLoad(name, false);
        }

        public static void LoadLevel(int index)
        {
            LoadLevel(PlayerLoop.SceneName(index));
        }

        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            return PlayerLoop.RequestLoad(levelName, false, new AsyncOperation());
        }

        public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
        {
            return PlayerLoop.RequestLoad(levelName, true, new AsyncOperation());
        }

        internal static void Reset()
        {
            quitRequested = false;
            lastOpenedURL = null;
            loadedLevelName = string.Empty;
            loadedLevel = -1;
        }
    }

    public class AsyncOperation
    {
        internal bool done;

        public bool isDone { get { return done; } }
        public float progress { get { return done ? 1f : 0.9f; } }
        public bool allowSceneActivation { get; set; } = true;
    }
}
