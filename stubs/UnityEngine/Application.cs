// Stand-in for the game engine (UnityEngine): the running program's paths and its quit request.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// persistentDataPath is Root/PersistentData under RootPath (default: the current directory),
    /// with '/' separators, created when asked.
    /// </summary>
    public static class Application
    {
        private static string root;

        public static string RootPath
        {
            get => root ?? Environment.CurrentDirectory;
            set => root = value;
        }

        private static string Root => RootPath.Replace('\\', '/').TrimEnd('/');

        public static string persistentDataPath
        {
            get
            {
                string path = Root + "/PersistentData";
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>Asks the host to stop after the current event (Engine.QuitRequested).</summary>
        public static void Quit()
        {
            Engine.QuitRequested = true;
        }
    }
}
