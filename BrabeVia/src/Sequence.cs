namespace BrabeVia
{
    /// <summary>
    /// Base of audio sequences (a clip on an audio track).
    /// Setting StartPos (tick) recomputes the sample positions from the project's tempos; after a tempo change, StartPos = StartPos re-places it.
    /// </summary>
    public abstract class Sequence
    {
        protected Project project;
        float startPos;
        public bool isSelected;
        /// <summary>
        /// File name
        /// </summary>
        public string name;
        /// <summary>
        /// Audio file path
        /// </summary>
        public string path;
        /// <summary>
        /// Start sample index
        /// </summary>
        public int Index { get; private set; }
        /// <summary>
        /// End sample index (exclusive)
        /// </summary>
        public int EI { get; private set; }
        /// <summary>
        /// End (tick)
        /// </summary>
        public float EndPos { get; private set; }

        protected Sequence(Project project, string name, string path)
        {
            this.project = project;
            this.name = name;
            this.path = path;
        }

        /// <summary>
        /// Sample count (resampled to the project's rate)
        /// </summary>
        protected abstract int Length { get; }

        /// <summary>
        /// Start (tick)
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
