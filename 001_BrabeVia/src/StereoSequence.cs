using System.IO;

namespace BrabeVia
{
    /// <summary>
    /// 立体声音频序列
    /// </summary>
    public class StereoSequence : Sequence
    {
        public StereoAudio pcm;

        StereoSequence(Project project, StereoAudio pcm, string name, string path) : base(project, name, path)
        {
            this.pcm = pcm;
        }

        protected override int Length => pcm.Length;

        /// <summary>
        /// 读取立体声wav，放在pos（tick）处；不是立体声wav时返回null
        /// </summary>
        public static StereoSequence Create(StereoTrack track, float pos, string path)
        {
            return Create(track, pos, Path.GetFileName(path), path);
        }

        /// <summary>
        /// 由工程文件中的序列信息创建；音频无法读取时返回null
        /// </summary>
        public static StereoSequence Create(StereoTrack track, StereoSequenceInfo info)
        {
            return Create(track, info.pos, info.name, info.path);
        }

        static StereoSequence Create(StereoTrack track, float pos, string name, string path)
        {
            StereoAudio pcm = StereoAudio.ReadWAV(path);
            if (pcm == null)
                return null;
            // 重采样到工程的采样率
            if (pcm.SamplesPerSec != track.project.samplesPerSec)
                pcm.ReSample(track.project.samplesPerSec);
            StereoSequence sequence = new StereoSequence(track.project, pcm, name, path);
            sequence.StartPos = pos;
            return sequence;
        }
    }
}
