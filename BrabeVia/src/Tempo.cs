namespace BrabeVia
{
    /// <summary>
    /// Tempo marker. pos is in ticks (1920 to a whole note); Project.ReBPMIndex computes Index and BPMConst.
    /// </summary>
    public class Tempo
    {
        /// <summary>
        /// Start (tick); the first tempo's must be 0
        /// </summary>
        public int pos;
        /// <summary>
        /// Quarter notes per minute
        /// </summary>
        public double bpm;
        /// <summary>
        /// Ticks per sample: bpm * 8 / samplesPerSec
        /// </summary>
        public double BPMConst;
        /// <summary>
        /// Sample index where this tempo starts
        /// </summary>
        public int Index;

        public Tempo(int pos, double bpm)
        {
            this.pos = pos;
            this.bpm = bpm;
        }
    }
}
