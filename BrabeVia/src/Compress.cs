/*
 * Compresses single sample values with a threshold and gain given in decibels. Each setter caches
 * the linear value that Comp uses, so the constructor runs all three setters before any call to
 * Comp.
 */
using UnityEngine;

namespace BrabeVia
{
    public class Compress
    {
        private float threshold;
        private float thresholdValue;
        private float nthresholdValue;
        private float ratio;
        private float ratioValue;
        private float gain;
        private float gainValue;
        public float Threshold
        {
            get
            {
                return threshold;
            }
            set
            {
                threshold = value;
                // The threshold is relative to PCM.Max16BitData, so -6 dB gives about 0.5 of it.
                thresholdValue = PCM.Max16BitData * Mathf.Pow(10, threshold / 20);
                nthresholdValue = -thresholdValue;
            }
        }
        public float Ratio
        {
            get
            {
                return ratio;
            }
            set
            {
                ratio = value;
                // Caches the exponent Comp uses; a ratio of 2 gives -0.5.
                ratioValue = (1 - ratio) / ratio;
            }
        }
        public float Gain
        {
            get
            {
                return gain;
            }
            set
            {
                gain = value;
                gainValue = Mathf.Pow(10, gain / 20);
            }
        }

        public Compress(float threshold, float ratio, float gain)
        {
            Threshold = threshold;
            Ratio = ratio;
            Gain = gain;
        }

        public float Comp(float value)
        {
            // A ratio of 1, or a 0 dB threshold, leaves the sample unchanged apart from the gain.
            if (ratio == 1 || threshold == 0)
            {
                return value * gainValue;
            }

            if (value < 0)
            {
                // Negative samples are divided by the negated threshold, so the base of the power
                // stays positive.
                return (value < nthresholdValue ? value * Mathf.Pow(value / nthresholdValue, ratioValue) : value) * gainValue;
            }
            // Above the threshold the output works out to T * (v / T)^(1 / ratio): with T = 1000,
            // v = 4000 and ratio 2, 4000 * 4^-0.5 gives 2000.
            return (value > thresholdValue ? value * Mathf.Pow(value / thresholdValue, ratioValue) : value) * gainValue;
        }
    }
}
