namespace BrabeVia
{
    /// <summary>
    /// Base of audio tracks (mono and stereo tracks)
    /// </summary>
    public abstract class AudioTrack : Track
    {
        protected AudioTrack(string name, Project project) : base(name, project) { }

        /// <summary>
        /// Lets the user pick an audio file and places it at pos (tick)
        /// </summary>
        public abstract void AddAudio(float pos);
    }
}
