namespace BrabeVia
{
    /// <summary>
    /// 颤音参数。音符共用同一个默认颤音对象，保存工程时以引用比较判断是否为默认颤音。
    /// </summary>
    public class Trill
    {
        /// <summary>
        /// 默认颤音：音符开始0.25秒后，振幅半音的一半，5.5Hz，相位0
        /// </summary>
        public static Trill DefaultTrill = new Trill(0.25f, 0.5f, 5.5f, 0f);

        /// <summary>
        /// 颤音开始时间（秒，从音符开始算起）
        /// </summary>
        public float pos;
        /// <summary>
        /// 振幅（半音），为0时没有颤音
        /// </summary>
        public float amplitude;
        /// <summary>
        /// 颤音频率（Hz）
        /// </summary>
        public float frequency;
        /// <summary>
        /// 初始相位（以π为单位）
        /// </summary>
        public float phase;

        public Trill(float pos, float amplitude, float frequency, float phase)
        {
            this.pos = pos;
            this.amplitude = amplitude;
            this.frequency = frequency;
            this.phase = phase;
        }
    }
}
