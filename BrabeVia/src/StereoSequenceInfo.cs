namespace BrabeVia
{
    /// <summary>
    /// Stereo audio sequence info (a Sequence in the project file)
    /// </summary>
    public class StereoSequenceInfo
    {
        /// <summary>
        /// Start (tick)
        /// </summary>
        public float pos;
        public string name;
        public string path;
    }
}
