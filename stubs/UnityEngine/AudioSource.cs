// Stand-in for the game engine (UnityEngine): a sound player component, mixed by AudioOutput (no device).
namespace UnityEngine
{
    /// <summary>
    /// Plays its clip from the current position (time / timeSamples) when AudioOutput pulls
    /// samples. The end of the clip goes back to 0; Pause() keeps the position.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        [SerializeField]
        private AudioClip m_Clip;
        [System.NonSerialized]
        internal double m_Position;
        [System.NonSerialized]
        private bool m_Playing;

        public AudioClip clip
        {
            get => m_Clip;
            set
            {
                m_Clip = value;
                m_Position = 0;
                m_Playing = false;
            }
        }

        public bool isPlaying => m_Playing && m_Clip != null;

        public int timeSamples
        {
            get => (int)m_Position;
            set => m_Position = value;
        }

        public float time => m_Clip != null ? (float)(m_Position / m_Clip.frequency) : 0;

        public void Play()
        {
            m_Playing = true;
        }

        public void Pause()
        {
            m_Playing = false;
        }

        /// <summary>Writes the clip into data (interleaved, outputChannels) at the output rate, advancing the position.</summary>
        internal void Render(float[] data, int outputChannels, int outputRate)
        {
            if (!isPlaying)
            {
                return;
            }
            double step = (double)m_Clip.frequency / outputRate;
            int frames = data.Length / outputChannels;
            for (int i = 0; i < frames; i++)
            {
                if (m_Position >= m_Clip.samples)
                {
                    m_Playing = false;
                    m_Position = 0;
                    return;
                }
                int frame = (int)m_Position;
                for (int c = 0; c < outputChannels; c++)
                {
                    data[i * outputChannels + c] = m_Clip.Sample(frame, c);
                }
                m_Position += step;
            }
        }
    }
}
