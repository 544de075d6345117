using System.Collections.Generic;

namespace BrabeVia
{
    /// <summary>
    /// 工程信息（读取工程文件得到，交给new Project(ProjectInfo)和各音轨的信息构造函数）
    /// </summary>
    public class ProjectInfo
    {
        public string Path = "";
        public int SamplesPerSec;
        /// <summary>
        /// 工程长度（tick），即VSEditor.Duration
        /// </summary>
        public int Duration;
        public List<Tempo> Tempos = new List<Tempo>();
        public List<Beat> Beats = new List<Beat>();
        public Trill DefaultTrill = Trill.DefaultTrill;
        /// <summary>
        /// 按文件中的顺序排列的音轨信息：NoteTrackInfo、MonoTrackInfo或StereoTrackInfo
        /// </summary>
        public List<TrackInfo> TrackInfos = new List<TrackInfo>();
    }
}
