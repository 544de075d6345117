using System;

namespace BrabeVia
{
    /// <summary>
    /// 乐理换算。音高以音分（cent）计：Pitch的值 * 100，A4 = 5700音分 = 440Hz，十二平均律。
    /// 音名写作"C4"、"C#4"，GetPitch也接受枚举名的写法"Cs4"。
    /// </summary>
    public static class Theory
    {
        /// <summary>
        /// A4的频率
        /// </summary>
        const float A4Frequency = 440f;
        /// <summary>
        /// A4的音分
        /// </summary>
        const int A4Cents = 5700;
        static readonly string[] Names = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

        /// <summary>
        /// 音名转音高，无法识别时返回Pitch.Count
        /// </summary>
        public static Pitch GetPitch(string name)
        {
            // "C#4"与枚举名"Cs4"只差'#'；首字母不分大小写。IsDefined只认名字，数字和逗号组合都不算
            string key = name.Trim().Replace('#', 's');
            if (key.Length == 0)
                return Pitch.Count;
            key = char.ToUpperInvariant(key[0]) + key.Substring(1);
            return Enum.IsDefined(typeof(Pitch), key) ? (Pitch)Enum.Parse(typeof(Pitch), key) : Pitch.Count;
        }

        /// <summary>
        /// 音高转音名，如"C#4"
        /// </summary>
        public static string PitchString(Pitch pitch)
        {
            int value = (int)pitch;
            return Names[value % 12] + (value / 12);
        }

        /// <summary>
        /// 音分转频率（Hz）
        /// </summary>
        public static float GetFrequency(short cents)
        {
            return A4Frequency * (float)Math.Pow(2, (cents - A4Cents) / 1200d);
        }

        /// <summary>
        /// 音高转频率（Hz）
        /// </summary>
        public static float GetFrequency(Pitch pitch)
        {
            return GetFrequency((short)((int)pitch * 100));
        }

        /// <summary>
        /// 频率（Hz）转音分，四舍五入。没有音高的频率（0、负数或NaN）返回0。
        /// </summary>
        public static int GetPitchPercent(float frequency)
        {
            if (!(frequency > 0))
                return 0;
            return (int)Math.Round(A4Cents + 1200 * Math.Log(frequency / A4Frequency, 2));
        }
    }
}
