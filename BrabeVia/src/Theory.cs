using System;

namespace BrabeVia
{
    /// <summary>
    /// Music-theory conversions. Pitch in cents: Pitch value * 100, A4 = 5700 cents = 440Hz, equal temperament.
    /// Names are written "C4", "C#4"; GetPitch also takes the enum spelling "Cs4".
    /// </summary>
    public static class Theory
    {
        /// <summary>
        /// Frequency of A4
        /// </summary>
        const float A4Frequency = 440f;
        /// <summary>
        /// Cents of A4
        /// </summary>
        const int A4Cents = 5700;
        static readonly string[] Names = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

        /// <summary>
        /// Name to pitch; Pitch.Count if not recognised
        /// </summary>
        public static Pitch GetPitch(string name)
        {
            // "C#4" differs from enum name "Cs4" only by '#'; first letter any case. IsDefined takes names only, not numbers or comma lists
            string key = name.Trim().Replace('#', 's');
            if (key.Length == 0)
                return Pitch.Count;
            key = char.ToUpperInvariant(key[0]) + key.Substring(1);
            return Enum.IsDefined(typeof(Pitch), key) ? (Pitch)Enum.Parse(typeof(Pitch), key) : Pitch.Count;
        }

        /// <summary>
        /// Pitch to name, e.g. "C#4"
        /// </summary>
        public static string PitchString(Pitch pitch)
        {
            int value = (int)pitch;
            return Names[value % 12] + (value / 12);
        }

        /// <summary>
        /// Cents to frequency (Hz)
        /// </summary>
        public static float GetFrequency(short cents)
        {
            return A4Frequency * (float)Math.Pow(2, (cents - A4Cents) / 1200d);
        }

        /// <summary>
        /// Pitch to frequency (Hz)
        /// </summary>
        public static float GetFrequency(Pitch pitch)
        {
            return GetFrequency((short)((int)pitch * 100));
        }

        /// <summary>
        /// Frequency (Hz) to cents, rounded. 0 for an unpitched frequency (0, negative or NaN).
        /// </summary>
        public static int GetPitchPercent(float frequency)
        {
            if (!(frequency > 0))
                return 0;
            return (int)Math.Round(A4Cents + 1200 * Math.Log(frequency / A4Frequency, 2));
        }
    }
}
