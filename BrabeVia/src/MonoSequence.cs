using System.IO;

namespace BrabeVia
{
    /// <summary>
    /// Mono audio sequence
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
        /// Reads a mono wav or mp3 and places it at pos (tick); null if the audio is not mono
        /// </summary>
        public static MonoSequence Create(MonoTrack track, float pos, string path)
        {
            return Create(track, pos, Path.GetFileName(path), path);
        }

        /// <summary>
        /// Created from the sequence info of a project file; null if the audio can't be read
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
            // Resample to the project's rate
            if (pcm.SamplesPerSec != track.project.samplesPerSec)
                pcm.ReSample(track.project.samplesPerSec);
            MonoSequence sequence = new MonoSequence(track.project, pcm, name, path);
            sequence.StartPos = pos;
            return sequence;
        }
    }
}
