// Stand-in for the game engine (UnityEngine): the audio output (no device) that pulls samples like the engine's mixer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// One output for the process: 44100 Hz, 2 channels. Each pull of a block, for every active
    /// AudioSource: a buffer of zeros gets the source's clip samples when it plays, then
    /// every MonoBehaviour on the same GameObject that declares
    /// OnAudioFilterRead(float[] data, int channels) is called with it, in component order
    /// (whether the source plays or not); the buffers of all sources are summed.
    /// What was pulled is appended to Samples (interleaved) until Clear().
    /// Engine.RunFrame pulls the frame's elapsed time (Engine.FrameTime) in 1024-frame blocks.
    /// Everything runs on the caller's thread.
    /// </summary>
    public static class AudioOutput
    {
        public const int SampleRate = 44100;
        public const int Channels = 2;
        public const int BlockFrames = 1024;

        private static double pendingFrames;

        /// <summary>Everything pulled since the last Clear(), interleaved (Channels floats per frame).</summary>
        public static readonly List<float> Samples = new List<float>();

        /// <summary>Number of frames pulled since the last Clear().</summary>
        public static int FramesPulled => Samples.Count / Channels;

        /// <summary>Forgets the pulled samples and any part block that was waiting.</summary>
        public static void Clear()
        {
            Samples.Clear();
            pendingFrames = 0;
        }

        internal static void Advance(float seconds)
        {
            pendingFrames += seconds * (double)SampleRate;
            while (pendingFrames >= BlockFrames)
            {
                pendingFrames -= BlockFrames;
                Pull(BlockFrames);
            }
        }

        /// <summary>Pulls exactly this many frames (in one call per source) into Samples.</summary>
        private static void Pull(int frames)
        {
            float[] mix = new float[frames * Channels];
            float[] data = new float[frames * Channels];
            foreach (GameObject go in Engine.ActiveObjects())
            {
                foreach (AudioSource source in go.GetComponents<AudioSource>())
                {
                    Array.Clear(data, 0, data.Length);
                    source.Render(data, Channels, SampleRate);
                    foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                    {
                        if (mb.isActiveAndEnabled)
                        {
                            Engine.Send(mb, "OnAudioFilterRead", data, Channels);
                        }
                    }
                    for (int i = 0; i < mix.Length; i++)
                    {
                        mix[i] += data[i];
                    }
                }
            }
            Samples.AddRange(mix);
        }
    }
}
