using System.IO;

namespace BrabeVia
{
    /// <summary>
    /// 单声道音频序列
    /// </summary>
    public class MonoSequence : Sequence
    {
        public MonoAudio pcm;

        MonoSequence(Project project, MonoAudio pcm, string name, string path) : base(project, name, path)
        {
            this.pcm = pcm;
        }

        protected override int Length => pcm.Length;

        /// <summary>
        /// 读取单声道wav或mp3，放在pos（tick）处；不是单声道音频时返回null
        /// </summary>
        public static MonoSequence Create(MonoTrack track, float pos, string path)
        {
            return Create(track, pos, Path.GetFileName(path), path);
        }

        /// <summary>
        /// 由工程文件中的序列信息创建；音频无法读取时返回null
        /// </summary>
        public static MonoSequence Create(MonoTrack track, MonoSequenceInfo info)
        {
            return Create(track, info.pos, info.name, info.path);
        }

        static MonoSequence Create(MonoTrack track, float pos, string name, string path)
        {
            MonoAudio pcm = MonoAudio.Read(path, Track.VSEditor);
            if (pcm == null)
                return null;
            // 重采样到工程的采样率
            if (pcm.SamplesPerSec != track.project.samplesPerSec)
                pcm.ReSample(track.project.samplesPerSec);
            MonoSequence sequence = new MonoSequence(track.project, pcm, name, path);
            sequence.StartPos = pos;
            return sequence;
        }
    }
}
