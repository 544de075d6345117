// Stand-in for the game engine (UnityEngine): frame time and the real clock.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static float lastReal;

        /// <summary>Real seconds since the process started.</summary>
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        /// <summary>Game time at the start of this frame (the sum of deltaTime).</summary>
        public static float time { get; private set; }

        /// <summary>Seconds of this frame (Engine.FrameTime, or the real elapsed time).</summary>
        public static float deltaTime { get; private set; }

        /// <summary>Frames begun so far (the first frame is 1).</summary>
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float frameTime)
        {
            float now = realtimeSinceStartup;
            deltaTime = frameTime > 0 ? frameTime : Math.Min(now - lastReal, 1f / 3f);
            lastReal = now;
            time += deltaTime;
            frameCount++;
        }
    }
}
