/*
 * Pairs a long pos with a double bpm, stored unchecked.
 */
namespace SynthesizerV
{
    public class SVTempo
    {
        public long pos;
        public double bpm;

        public SVTempo(long pos, double bpm)
        {
            this.pos = pos;
            this.bpm = bpm;
        }
    }
}
