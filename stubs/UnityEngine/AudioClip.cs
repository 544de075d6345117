// Stand-in for the game engine (UnityEngine): sound data in memory (interleaved floats, -1..1).
using System;

namespace UnityEngine
{
    public enum AudioType
    {
        WAV,
        MPEG,
    }

    public sealed class AudioClip : Object
    {
        /// <summary>Interleaved samples: samples * channels floats.</summary>
        private float[] data;

        /// <summary>Sample frames (per channel).</summary>
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels <= 0 || frequency <= 0 || lengthSamples < 0)
            {
                throw new ArgumentException("AudioClip.Create: bad length, channels or frequency.");
            }
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                data = new float[lengthSamples * channels],
            };
        }

        /// <summary>Copies interleaved samples from frame offsetSamples into data (as many as fit).</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            if (start < 0 || start > this.data.Length)
            {
                return false;
            }
            Array.Copy(this.data, start, data, 0, Math.Min(data.Length, this.data.Length - start));
            return true;
        }

        /// <summary>Writes interleaved samples from frame offsetSamples (as many as fit).</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            if (start < 0 || start > this.data.Length)
            {
                return false;
            }
            Array.Copy(data, 0, this.data, start, Math.Min(data.Length, this.data.Length - start));
            return true;
        }

        /// <summary>One sample of a frame and channel, 0 outside the clip.</summary>
        internal float Sample(int frame, int channel)
        {
            if (frame < 0 || frame >= samples)
            {
                return 0;
            }
            return data[frame * channels + Math.Min(channel, channels - 1)];
        }
    }
}
