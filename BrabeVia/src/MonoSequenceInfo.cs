namespace BrabeVia
{
    /// <summary>
    /// Mono audio sequence info (a Sequence in the project file)
    /// </summary>
    public class MonoSequenceInfo
    {
        /// <summary>
        /// Start (tick)
        /// </summary>
        public float pos;
        public string name;
        public string path;
    }
}
