namespace BrabeVia
{
    /// <summary>
    /// 速度标记。pos以tick计（1920 tick一个全音符），Index和BPMConst由Project.ReBPMIndex计算。
    /// </summary>
    public class Tempo
    {
        /// <summary>
        /// 开始位置（tick），第一个速度必须为0
        /// </summary>
        public int pos;
        /// <summary>
        /// 每分钟四分音符数
        /// </summary>
        public double bpm;
        /// <summary>
        /// 每个采样点经过的tick数：bpm * 8 / samplesPerSec
        /// </summary>
        public double BPMConst;
        /// <summary>
        /// 该速度开始处的采样点序号
        /// </summary>
        public int Index;

        public Tempo(int pos, double bpm)
        {
            this.pos = pos;
            this.bpm = bpm;
        }
    }
}
