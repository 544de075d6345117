// Stand-in for the game engine (UnityEngine): the clock. It runs with the frames, Engine.FrameTime
// a frame as the audio output does, so the time between two clicks of a host script is the
// frames run between them, however fast this machine runs them.
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Seconds of the frames begun so far.</summary>
        public static float realtimeSinceStartup { get; private set; }

        /// <summary>Frames begun so far (the first frame is 1).</summary>
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float frameTime)
        {
            frameCount++;
            realtimeSinceStartup += frameTime;
        }
    }
}
