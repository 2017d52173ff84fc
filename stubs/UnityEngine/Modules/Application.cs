// Stand-in for UnityEngine.Application (Unity engine): a Linux player, always playing, with the data folder taken from
// the environment variable PROGRAM_DATA (default ./data) and every permission granted.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        // LinuxPlayer: not a windowed desktop platform for the app's WindowManager, and logs go under persistentDataPath.
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        public static bool isPlaying => true;

        public static int targetFrameRate { get; set; } = -1;

        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        // Read on every access so a test can point it elsewhere; the folder is created if missing.
        public static string persistentDataPath
        {
            get
            {
                string configured = Environment.GetEnvironmentVariable("PROGRAM_DATA");
                string path = Path.GetFullPath(string.IsNullOrEmpty(configured) ? "data" : configured);
                Directory.CreateDirectory(path);
                return path.Replace('\\', '/');
            }
        }

        // The project's source folder (the editor's Assets folder), else the folder the program runs from.
        public static string dataPath
        {
            get
            {
                string root = Resources.SourceRoot ?? AppContext.BaseDirectory;
                return Path.TrimEndingDirectorySeparator(root).Replace('\\', '/');
            }
        }

        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            var operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }

        public static bool HasUserAuthorization(UserAuthorization mode)
        {
            return true;
        }

        // Quitting ends the player: the host that steps the frames stops when this is set.
        public static bool isQuitRequested { get; private set; }

        public static void Quit()
        {
            isQuitRequested = true;
        }
    }
}
