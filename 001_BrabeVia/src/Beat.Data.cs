namespace BrabeVia
{
    /// <summary>
    /// 拍号标记。从第barIndex小节开始，每小节beatPerBar拍，以barDivide分音符为一拍。
    /// Pos（tick）由Project.CorrectBeatIndex计算，第一个拍号为0。
    /// </summary>
    public class Beat
    {
        public int barIndex;
        public int beatPerBar;
        public int barDivide;
        /// <summary>
        /// 开始位置（tick）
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
