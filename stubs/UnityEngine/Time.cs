// Stand-in for the game engine (UnityEngine): frame time and the real clock.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        /// <summary>Real seconds since the process started.</summary>
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        /// <summary>Frames begun so far (the first frame is 1).</summary>
        public static int frameCount { get; private set; }

        internal static void BeginFrame()
        {
            frameCount++;
        }
    }
}
