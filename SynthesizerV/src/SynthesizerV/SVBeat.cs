/*
 * Holds a barIndex with its beatPerBar and barDivide values, stored as given without range checks.
 */
namespace SynthesizerV
{
    public class SVBeat
    {
        public int barIndex;
        public int beatPerBar;
        public int barDivide;
        
        public SVBeat(int barIndex, int beatPerBar, int barDivide)
        {
            this.barIndex = barIndex;
            this.beatPerBar = beatPerBar;
            this.barDivide = barDivide;
        }
    }
}
