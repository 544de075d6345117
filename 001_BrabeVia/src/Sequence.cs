namespace BrabeVia
{
    /// <summary>
    /// 音频序列（音频轨上的一段音频）基类。
    /// 设置StartPos（tick）时按工程的速度表重新计算采样点位置，速度改变后执行 StartPos = StartPos 即可重新放置。
    /// </summary>
    public abstract class Sequence
    {
        protected Project project;
        float startPos;
        public bool isSelected;
        /// <summary>
        /// 文件名
        /// </summary>
        public string name;
        /// <summary>
        /// 音频文件路径
        /// </summary>
        public string path;
        /// <summary>
        /// 开始的采样点序号
        /// </summary>
        public int Index { get; private set; }
        /// <summary>
        /// 结束的采样点序号（不含）
        /// </summary>
        public int EI { get; private set; }
        /// <summary>
        /// 结束位置（tick）
        /// </summary>
        public float EndPos { get; private set; }

        protected Sequence(Project project, string name, string path)
        {
            this.project = project;
            this.name = name;
            this.path = path;
        }

        /// <summary>
        /// 采样点个数（已重采样到工程的采样率）
        /// </summary>
        protected abstract int Length { get; }

        /// <summary>
        /// 开始位置（tick）
        /// </summary>
        public float StartPos
        {
            get => startPos;
            set
            {
                startPos = value;
                Index = project.Pos2Index(value);
                EI = Index + Length;
                EndPos = (float)project.Index2Pos(EI);
            }
        }
    }
}
