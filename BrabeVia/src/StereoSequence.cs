using System.IO;

namespace BrabeVia
{
    /// <summary>
    /// Stereo audio sequence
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
        /// Reads a stereo wav and places it at pos (tick); null if it is not a stereo wav
        /// </summary>
        public static StereoSequence Create(StereoTrack track, float pos, string path)
        {
            return Create(track, pos, Path.GetFileName(path), path);
        }

        /// <summary>
        /// Created from the sequence info of a project file; null if the audio can't be read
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
            // Resample to the project's rate
            if (pcm.SamplesPerSec != track.project.samplesPerSec)
                pcm.ReSample(track.project.samplesPerSec);
            StereoSequence sequence = new StereoSequence(track.project, pcm, name, path);
            sequence.StartPos = pos;
            return sequence;
        }
    }
}
