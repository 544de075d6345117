namespace BrabeVia
{
    /// <summary>
    /// Vibrato parameters. Notes share one default vibrato object; saving tells it apart by reference.
    /// </summary>
    public class Trill
    {
        /// <summary>
        /// Default vibrato: from 0.25 s into the note, amplitude half a semitone, 5.5Hz, phase 0
        /// </summary>
        public static Trill DefaultTrill = new Trill(0.25f, 0.5f, 5.5f, 0f);

        /// <summary>
        /// Vibrato start (seconds from the note's start)
        /// </summary>
        public float pos;
        /// <summary>
        /// Amplitude (semitones); 0 is no vibrato
        /// </summary>
        public float amplitude;
        /// <summary>
        /// Vibrato frequency (Hz)
        /// </summary>
        public float frequency;
        /// <summary>
        /// Initial phase (in units of π)
        /// </summary>
        public float phase;

        public Trill(float pos, float amplitude, float frequency, float phase)
        {
            this.pos = pos;
            this.amplitude = amplitude;
            this.frequency = frequency;
            this.phase = phase;
        }
    }
}
