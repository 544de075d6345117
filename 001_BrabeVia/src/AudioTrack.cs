namespace BrabeVia
{
    /// <summary>
    /// 音频轨基类（单声道音轨、立体声音轨）
    /// </summary>
    public abstract class AudioTrack : Track
    {
        protected AudioTrack(string name, Project project) : base(name, project) { }

        /// <summary>
        /// 让用户选择音频文件，放在pos（tick）处
        /// </summary>
        public abstract void AddAudio(float pos);
    }
}
