namespace BrabeVia
{
    /// <summary>
    /// 立体声音频序列信息（工程文件中的Sequence）
    /// </summary>
    public class StereoSequenceInfo
    {
        /// <summary>
        /// 开始位置（tick）
        /// </summary>
        public float pos;
        public string name;
        public string path;
    }
}
