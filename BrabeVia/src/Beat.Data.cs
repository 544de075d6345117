namespace BrabeVia
{
    /// <summary>
    /// Time-signature marker. From bar barIndex on, beatPerBar beats a bar, a beat being a 1/barDivide note.
    /// Project.CorrectBeatIndex computes Pos (tick); the first one's is 0.
    /// </summary>
    public class Beat
    {
        public int barIndex;
        public int beatPerBar;
        public int barDivide;
        /// <summary>
        /// Start (tick)
        /// </summary>
        public int Pos;

        public Beat(int barIndex, int beatPerBar, int barDivide)
        {
            this.barIndex = barIndex;
            this.beatPerBar = beatPerBar;
            this.barDivide = barDivide;
        }
    }
}
