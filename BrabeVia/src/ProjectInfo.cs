using System.Collections.Generic;

namespace BrabeVia
{
    /// <summary>
    /// Project info (read from a project file, passed to new Project(ProjectInfo) and the tracks' info constructors)
    /// </summary>
    public class ProjectInfo
    {
        public string Path = "";
        public int SamplesPerSec;
        /// <summary>
        /// Project length (tick), i.e. VSEditor.Duration
        /// </summary>
        public int Duration;
        public List<Tempo> Tempos = new List<Tempo>();
        public List<Beat> Beats = new List<Beat>();
        public Trill DefaultTrill = Trill.DefaultTrill;
        /// <summary>
        /// Track infos in file order: NoteTrackInfo, MonoTrackInfo or StereoTrackInfo
        /// </summary>
        public List<TrackInfo> TrackInfos = new List<TrackInfo>();
    }
}
