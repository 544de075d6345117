using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrabeVia
{
    /// <summary>
    /// Maths and signal-processing core (static).
    /// Scales: audio is on a 16-bit scale (±32768); analysis uses a 2048-point Blackman window + FFT2048, the peak envelope is the raw FFT magnitude;
    /// in synthesis Peaks (= peak/2) × Sin (amplitude maxSin) restores the original sine's amplitude; the IFFT's scale is maxSin/2,
    /// so a bin of value P (and its conjugate mirror) makes a sine of amplitude P·maxSin, as harmonic synthesis does.
    /// </summary>
    public static class VSMath
    {
        #region 由 Init 建立的表
        /// <summary>
        /// Current sample rate
        /// </summary>
        public static int SamplesPerSec { get; private set; }
        /// <summary>
        /// Bins per hertz of a 1024-point spectrum: 1024 / SamplesPerSec
        /// </summary>
        public static float hr { get; private set; }
        /// <summary>
        /// Sine table amplitude: 4 / Σw (2048-point Blackman window); FFT2048 magnitude × maxSin / 2 is the sine's amplitude
        /// </summary>
        public static float maxSin { get; private set; }
        /// <summary>
        /// Number of noise spectra
        /// </summary>
        public static int NoiseCount { get; private set; }
        /// <summary>
        /// NoiseCount 1024-point random-phase noise spectra: unit magnitude, conjugate-symmetric ([1024-i] = conj([i])), [0] = 0, [512] = ±1
        /// </summary>
        public static Complex[][] Noises { get; private set; }
        /// <summary>
        /// 256 rows of noise weights: value i-1 of row q weights bin i; bins past the row's end weigh 1
        /// </summary>
        public static float[][] Q { get; private set; }
        /// <summary>
        /// 1024-point synthesis window (periodic Hann, a two-term cosine window); overlapped at hop 512 it sums to 1
        /// </summary>
        public static float[] Blackman2CosWin { get; private set; }

        /// <summary>
        /// Sine table: sinTable[k] = maxSin·sin(2πk/SamplesPerSec), one extra point for interpolation at the wrap
        /// </summary>
        private static float[] sinTable;
        /// <summary>
        /// Noise envelope scale: white noise of variance σ², stored via GetPeakAndValley/2 and overlapped via IFFT+Hann, stays about σ
        /// </summary>
        private static float noiseScale;

        /// <summary>
        /// Number of noise spectra and random seed (fixed, so every render is the same)
        /// </summary>
        private const int noiseCount = 64;
        private const int noiseSeed = 20200707;
        /// <summary>
        /// Q table: share of noise kept below the harmonic band, and the width (bins) of the ramp from it up to 1
        /// </summary>
        private const float qFloor = 1 / 32f;
        private const float qRamp = 8f;

        public static void Init(int samplesPerSec)
        {
            SamplesPerSec = samplesPerSec;
            hr = 1024f / samplesPerSec;

            // Sum Σw and square sum Σw² of the analysis window (2048-point Blackman)
            List<float> window = BlackmanWin(2048);
            float winSum = 0, winSquareSum = 0;
            for (int i = 0; i < window.Count; i++)
            {
                winSum += window[i];
                winSquareSum += window[i] * window[i];
            }
            // A sine of amplitude A peaks at A·Σw/2 in FFT2048, half of that is stored, so maxSin = 4/Σw
            maxSin = 4f / winSum;
            // Noise: RMS of |X| = σ·sqrt(Σw²); synthesis RMS = sqrt(0.75)·(maxSin/2)·32·(envelope/2); equal RMS gives this scale
            noiseScale = winSum / (float)Math.Sqrt(winSquareSum * 1024 * 0.75);

            // Sine table, one period = SamplesPerSec points
            sinTable = new float[samplesPerSec + 1];
            for (int i = 0; i <= samplesPerSec; i++)
                sinTable[i] = maxSin * (float)Math.Sin(2 * Math.PI * i / samplesPerSec);

            // Synthesis window: w(n) = 0.5 - 0.5·cos(2πn/1024)
            Blackman2CosWin = new float[1024];
            for (int i = 0; i < 1024; i++)
                Blackman2CosWin[i] = 0.5f - 0.5f * (float)Math.Cos(2 * Math.PI * i / 1024);

            // Random-phase noise spectra (fixed seed)
            NoiseCount = noiseCount;
            Noises = new Complex[noiseCount][];
            System.Random random = new System.Random(noiseSeed);
            for (int n = 0; n < noiseCount; n++)
            {
                Complex[] noise = new Complex[1024];
                // DC is 0, so noise frames add no DC offset
                noise[0] = new Complex(0, 0);
                for (int i = 1; i < 512; i++)
                {
                    double phase = 2 * Math.PI * random.NextDouble();
                    noise[i] = new Complex((float)Math.Cos(phase), (float)Math.Sin(phase));
                    noise[1024 - i] = new Complex(noise[i].real, -noise[i].imag);
                }
                noise[512] = new Complex(random.Next(2) == 0 ? 1 : -1, 0);
                Noises[n] = noise;
            }

            // Q table: row q is for voiced cutoff ZE = 16000·(255-q)/255 Hz (Syllable has q = 255 - min(1, ZE/16000)·(255-GWL)),
            // below cutoff bin c = ZE·hr only qFloor of the noise is kept, rising linearly to 1 over [c-qRamp, c]
            Q = new float[256][];
            for (int q = 0; q < 256; q++)
            {
                float c = 16000f * (255 - q) / 255 * hr;
                int length = Math.Min(512, (int)Math.Ceiling(c) + 1);
                float[] row = new float[length];
                for (int i = 0; i < length; i++)
                    row[i] = qFloor + (1 - qFloor) * LimitRange((i + 1 - c) / qRamp + 1, 0f, 1f);
                Q[q] = row;
            }
        }
        #endregion

        #region 通用
        /// <summary>
        /// Linear interpolation: a + (b - a)·t
        /// </summary>
        public static float LineLerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }
        public static double LineLerp(double a, double b, double t)
        {
            return a + (b - a) * t;
        }

        /// <summary>
        /// Clamps to [min, max]
        /// </summary>
        public static int LimitRange(int value, int min, int max)
        {
            return value < min ? min : value > max ? max : value;
        }
        public static float LimitRange(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }
        public static double LimitRange(double value, double min, double max)
        {
            return value < min ? min : value > max ? max : value;
        }

        /// <summary>
        /// Non-negative modulo: result in [0, b)
        /// </summary>
        public static int Mod(int a, int b)
        {
            return (a % b + b) % b;
        }
        public static float Mod(float a, float b)
        {
            float r = a % b;
            return r < 0 ? r + b : r;
        }

        /// <summary>
        /// Sum
        /// </summary>
        public static float Sum(float[] values)
        {
            float sum = 0;
            for (int i = 0; i < values.Length; i++)
                sum += values[i];
            return sum;
        }
        public static float Sum(List<float> values)
        {
            float sum = 0;
            for (int i = 0; i < values.Count; i++)
                sum += values[i];
            return sum;
        }

        /// <summary>
        /// Average frequency of the values above 0 (0 is padding or a silent frame); 0 if all are 0
        /// </summary>
        public static float Average(List<float> frequency)
        {
            double sum = 0;
            int count = 0;
            foreach (float f in frequency)
            {
                if (f > 0)
                {
                    sum += f;
                    count++;
                }
            }
            return count == 0 ? 0 : (float)(sum / count);
        }

        /// <summary>
        /// Average frequency of voiced frames (zEnd > 0); without any, of all positive values; 0 if all are 0
        /// </summary>
        public static float Average(List<float> frequency, List<float> zEnd)
        {
            double sum = 0;
            int count = 0;
            for (int i = 0; i < frequency.Count && i < zEnd.Count; i++)
            {
                if (zEnd[i] > 0 && frequency[i] > 0)
                {
                    sum += frequency[i];
                    count++;
                }
            }
            return count == 0 ? Average(frequency) : (float)(sum / count);
        }

        public static List<string> ToList(string[] array)
        {
            return new List<string>(array);
        }

        /// <summary>
        /// New list: a followed by b
        /// </summary>
        public static List<Syllable> ConnectList(List<Syllable> a, List<Syllable> b)
        {
            List<Syllable> result = new List<Syllable>(a);
            result.AddRange(b);
            return result;
        }
        #endregion

        #region 曲线
        /// <summary>
        /// y of the polyline at x (points sorted by x); outside the ends, the end value
        /// </summary>
        public static float GetValue(List<Vector2> points, float x)
        {
            if (x <= points[0].x)
                return points[0].y;
            for (int i = 1; i < points.Count; i++)
            {
                if (x <= points[i].x)
                {
                    float dx = points[i].x - points[i - 1].x;
                    return dx == 0 ? points[i].y : LineLerp(points[i - 1].y, points[i].y, (x - points[i - 1].x) / dx);
                }
            }
            return points[points.Count - 1].y;
        }

        /// <summary>
        /// Maps y from [0,1] to [from, to]: y' = from + y·(to - from), x unchanged
        /// </summary>
        public static List<Vector2> ToScaled(List<Vector2> points, float from, float to)
        {
            List<Vector2> result = new List<Vector2>(points.Count);
            foreach (Vector2 p in points)
                result.Add(new Vector2(p.x, from + p.y * (to - from)));
            return result;
        }

        /// <summary>
        /// Normalises y to [0,1]: first point 0, last 1 (inverse of ToScaled), 0 if first equals last; x unchanged
        /// </summary>
        public static List<Vector2> ToNormalized(List<Vector2> points)
        {
            return ToNormalized(points, 1);
        }

        /// <summary>
        /// Normalises y to [0,height]: first point 0, last height; x unchanged
        /// </summary>
        public static List<Vector2> ToNormalized(List<Vector2> points, float height)
        {
            List<Vector2> result = new List<Vector2>(points.Count);
            float first = points[0].y;
            float range = points[points.Count - 1].y - first;
            foreach (Vector2 p in points)
                result.Add(new Vector2(p.x, range == 0 ? 0 : (p.y - first) / range * height));
            return result;
        }
        #endregion

        #region 绘制
        /// <summary>
        /// A rectangle's four vertices, in order around it: (x0,y0) (x1,y0) (x1,y1) (x0,y1)
        /// </summary>
        public static UIVertex[] GetQuad(float x0, float x1, float y0, float y1, Color color)
        {
            return new UIVertex[]
            {
                GetVertex(x0, y0, color),
                GetVertex(x1, y0, color),
                GetVertex(x1, y1, color),
                GetVertex(x0, y1, color)
            };
        }

        /// <summary>
        /// Thick segment from from to to, width wide: each end offset ±width/2 along the normal, in order around it
        /// </summary>
        public static UIVertex[] GetQuad(Vector2 from, Vector2 to, Color color, float width)
        {
            float dx = to.x - from.x, dy = to.y - from.y;
            float length = (float)Math.Sqrt(dx * dx + dy * dy);
            float nx = length == 0 ? 0 : -dy / length * width / 2;
            float ny = length == 0 ? 0 : dx / length * width / 2;
            return new UIVertex[]
            {
                GetVertex(from.x - nx, from.y - ny, color),
                GetVertex(from.x + nx, from.y + ny, color),
                GetVertex(to.x + nx, to.y + ny, color),
                GetVertex(to.x - nx, to.y - ny, color)
            };
        }

        private static UIVertex GetVertex(float x, float y, Color color)
        {
            UIVertex vertex = UIVertex.simpleVert;
            vertex.position = new Vector3(x, y);
            vertex.color = color;
            return vertex;
        }
        #endregion

        #region 参数曲线（字节）
        /// <summary>
        /// Dynamics: linear gain (dyn/128)², 1 at 128, silent at 0, about +12 dB at 255
        /// </summary>
        public static float DYN(byte dyn)
        {
            float g = dyn / 128f;
            return g * g;
        }

        /// <summary>
        /// Inverse of DYN (decibels): dyn = 128·10^(dB/40), rounded and clamped to 0..255
        /// </summary>
        public static byte SVLoudness2DYN(double loudness)
        {
            return (byte)LimitRange((int)Math.Round(128 * Math.Pow(10, loudness / 40)), 0, 255);
        }

        /// <summary>
        /// Breath (unvoiced part) gain: 2^((bre-128)/64), 1 at 128, range about ±12 dB
        /// </summary>
        public static float BRE(byte bre)
        {
            return (float)Math.Pow(2, (bre - 128) / 64.0);
        }

        /// <summary>
        /// Voiced gain: voc/255, times 2^(-(bre-128)/128) when breath is above 128 (more breath, weaker voice; half at 255)
        /// </summary>
        public static float VOC(byte voc, byte bre)
        {
            return voc / 255f * (bre > 128 ? (float)Math.Pow(2, -(bre - 128) / 128.0) : 1);
        }

        /// <summary>
        /// Growl pitch jitter (cents): a rough low-frequency modulation of ±50·gwl/255 cents; 0 when gwl is 0
        /// </summary>
        public static float GWL(byte gwl, int sampleIndex)
        {
            return gwl / 255f * 50 * Growl(sampleIndex);
        }

        /// <summary>
        /// Growl amplitude modulation of the voice: 1 - 0.5·gwl/255·(0.5 + 0.5·modulation); 1 when gwl is 0
        /// </summary>
        public static float AIR(byte gwl, int sampleIndex)
        {
            return 1 - 0.5f * gwl / 255f * (0.5f + 0.5f * Growl(sampleIndex));
        }

        /// <summary>
        /// Growl modulation signal (-1..1): 0.6·sin(2π·29t) + 0.4·sin(2π·47t), t in seconds
        /// </summary>
        private static float Growl(int sampleIndex)
        {
            double t = (double)sampleIndex / SamplesPerSec;
            return (float)(0.6 * Math.Sin(2 * Math.PI * 29 * t) + 0.4 * Math.Sin(2 * Math.PI * 47 * t));
        }

        /// <summary>
        /// Gender (formant shift): output bin reads source bin·2^((gen-128)/256) (no change at 128, higher is lower formants), at most 511.999
        /// </summary>
        public static float GEN(byte gen, float bin)
        {
            float result = gen == 128 ? bin : bin * (float)Math.Pow(2, (gen - 128) / 256.0);
            return Math.Min(result, 511.999f);
        }

        /// <summary>
        /// 1024-point bin positions after GEN of harmonics 0..count (frequency i·averageF)
        /// </summary>
        public static float[] GEN(byte gen, float averageF, int count)
        {
            float[] result = new float[count + 1];
            for (int i = 0; i <= count; i++)
                result[i] = GEN(gen, i * averageF * hr);
            return result;
        }

        /// <summary>
        /// Brightness: high shelf, gain 1 + (G-1)·f²/(f²+2000²), G = 2^((bri-128)/64) (about ±12 dB), f = i·averageF; changes harmonics 1.. in place
        /// </summary>
        public static void BRI(byte bri, float averageF, float[] harmonics)
        {
            float g = (float)Math.Pow(2, (bri - 128) / 64.0);
            for (int i = 1; i < harmonics.Length; i++)
            {
                float f = i * averageF;
                harmonics[i] *= 1 + (g - 1) * f * f / (f * f + 4000000f);
            }
        }

        /// <summary>
        /// Tension: harmonic number harmonic times harmonic^((str-128)/256) (about +3 dB per octave at 255, -3 dB at 0)
        /// </summary>
        public static float STR(byte str, int harmonic)
        {
            return (float)Math.Pow(harmonic, (str - 128) / 256.0);
        }
        #endregion

        #region 合成
        /// <summary>
        /// Table sine: maxSin·sin(2π·phase/SamplesPerSec), phase in accumulated hertz, wrapped at any size
        /// </summary>
        public static float Sin(float phase)
        {
            double p = phase % SamplesPerSec;
            if (p < 0) p += SamplesPerSec;
            int i = (int)p;
            float t = (float)(p - i);
            return LineLerp(sinTable[i], sinTable[i + 1], t);
        }

        /// <summary>
        /// Pitch-shift balance: pfpc cents above the recording, each harmonic times 2^(pfpc/2400) (equal power: an octave up halves the harmonics), clamped to ±2 octaves
        /// </summary>
        public static float Balance(int pfpc, int harmonic)
        {
            return (float)Math.Pow(2, LimitRange(pfpc, -2400, 2400) / 2400.0);
        }

        /// <summary>
        /// Cutoff ratio: min(1, sung frequency/recorded frequency); below the recorded pitch the harmonics shrink in proportion
        /// </summary>
        public static float CR(float ratio)
        {
            return Math.Min(1, ratio);
        }

        /// <summary>
        /// High roll-off below the recorded pitch: harmonic^(0.5·log2(cr)) (each octave down, about -3 dB per octave), 1 when cr = 1
        /// </summary>
        public static float Drop(int harmonic, float cr)
        {
            return (float)Math.Pow(harmonic, 0.5 * Math.Log(cr, 2));
        }

        /// <summary>
        /// Inverse FFT (spectrum.Length points, 1024 in synthesis), real part, times maxSin/2
        /// </summary>
        public static List<float> IFFT(Complex[] spectrum)
        {
            int n = spectrum.Length;
            double[] re = new double[n];
            double[] im = new double[n];
            for (int i = 0; i < n; i++)
            {
                re[i] = spectrum[i].real;
                im[i] = spectrum[i].imag;
            }
            FFT(re, im, 1);
            float scale = maxSin / 2;
            List<float> result = new List<float>(n);
            for (int i = 0; i < n; i++)
                result.Add((float)re[i] * scale);
            return result;
        }
        #endregion

        #region 分析
        /// <summary>
        /// Periodic Blackman window: 0.42 - 0.5·cos(2πn/N) + 0.08·cos(4πn/N)
        /// </summary>
        public static List<float> BlackmanWin(int length)
        {
            List<float> window = new List<float>(length);
            for (int i = 0; i < length; i++)
                window.Add((float)(0.42 - 0.5 * Math.Cos(2 * Math.PI * i / length) + 0.08 * Math.Cos(4 * Math.PI * i / length)));
            return window;
        }

        /// <summary>
        /// Frame count: (n - win)/hop + 1
        /// </summary>
        public static int GetFrameCount(int sampleCount, int winLen, int hop)
        {
            return (sampleCount - winLen) / hop + 1;
        }

        /// <summary>
        /// data[start..start+count), 0 past the data
        /// </summary>
        public static List<float> GetRange(List<float> data, int start, int count)
        {
            List<float> result = new List<float>(count);
            for (int i = start; i < start + count; i++)
                result.Add(i >= 0 && i < data.Count ? data[i] : 0);
            return result;
        }

        /// <summary>
        /// Pointwise product
        /// </summary>
        public static List<float> Multiply(List<float> window, List<float> data)
        {
            List<float> result = new List<float>(window.Count);
            for (int i = 0; i < window.Count; i++)
                result.Add(window[i] * data[i]);
            return result;
        }

        /// <summary>
        /// 2048-point forward FFT (unscaled): X[k] = Σ x[n]·e^(-2πikn/2048)
        /// </summary>
        public static Complex[] FFT2048(List<float> data)
        {
            double[] re = new double[2048];
            double[] im = new double[2048];
            for (int i = 0; i < 2048; i++)
                re[i] = data[i];
            FFT(re, im, -1);
            Complex[] result = new Complex[2048];
            for (int i = 0; i < 2048; i++)
                result[i] = new Complex((float)re[i], (float)im[i]);
            return result;
        }

        /// <summary>
        /// Peak and valley envelopes (spectrum.Length/2 + 1 bins).
        /// In the voiced band (f > 0, up to zEnd): peak joins the raw magnitudes of the harmonic peaks (log-parabolic interpolation), valley joins the minimum magnitude·noiseScale/√2 between neighbouring harmonics;
        /// elsewhere (and when f ≤ 0): overall envelope = RMS magnitude within ±8 bins·noiseScale, valley 1/√2 of it
        /// </summary>
        public static (float[] peak, float[] valley) GetPeakAndValley(Complex[] spectrum, float f, int samplesPerSec, float zEnd)
        {
            int half = spectrum.Length / 2;
            float[] mag = new float[half + 1];
            for (int i = 0; i <= half; i++)
                mag[i] = spectrum[i].Norm;

            // Overall envelope (smoothed RMS magnitude)
            double[] prefix = new double[half + 2];
            for (int i = 0; i <= half; i++)
                prefix[i + 1] = prefix[i] + (double)mag[i] * mag[i];
            float[] peak = new float[half + 1];
            float[] valley = new float[half + 1];
            const int smooth = 8;
            for (int i = 0; i <= half; i++)
            {
                int lo = Math.Max(0, i - smooth), hi = Math.Min(half, i + smooth);
                float envelope = (float)Math.Sqrt((prefix[hi + 1] - prefix[lo]) / (hi - lo + 1)) * noiseScale;
                peak[i] = envelope;
                valley[i] = envelope / (float)Math.Sqrt(2);
            }

            if (f <= 0 || zEnd <= f)
                return (peak, valley);

            // Voiced band: harmonic peaks
            float binPerHz = spectrum.Length / (float)samplesPerSec;
            float f0Bin = f * binPerHz;
            float top = Math.Min(zEnd, samplesPerSec / 2f) * binPerHz;
            float search = Math.Max(1, 0.4f * f0Bin);
            List<float> peakX = new List<float>(), peakY = new List<float>();
            for (int h = 1; h * f0Bin <= top; h++)
            {
                float centre = h * f0Bin;
                int lo = Math.Max(1, (int)Math.Ceiling(centre - search));
                int hi = Math.Min(half - 1, (int)Math.Floor(centre + search));
                if (lo > hi)
                    break;
                int m = lo;
                for (int i = lo + 1; i <= hi; i++)
                    if (mag[i] > mag[m]) m = i;
                // Parabolic interpolation of log magnitude: p = 0.5(a-c)/(a-2b+c), peak = exp(b - 0.25(a-c)p)
                double a = Math.Log(mag[m - 1] + 1e-20), b = Math.Log(mag[m] + 1e-20), c = Math.Log(mag[m + 1] + 1e-20);
                double d = a - 2 * b + c;
                double p = d < 0 ? LimitRange(0.5 * (a - c) / d, -0.5, 0.5) : 0;
                peakX.Add((float)(m + p));
                peakY.Add(d < 0 ? (float)Math.Exp(b - 0.25 * (a - c) * p) : mag[m]);
            }
            if (peakX.Count == 0)
                return (peak, valley);

            // Voiced band: valleys between harmonics
            List<float> valleyX = new List<float>(), valleyY = new List<float>();
            for (int k = 0; k + 1 < peakX.Count; k++)
            {
                int lo = (int)peakX[k] + 1, hi = (int)peakX[k + 1];
                int m = lo;
                for (int i = lo + 1; i <= hi; i++)
                    if (mag[i] < mag[m]) m = i;
                valleyX.Add(m);
                valleyY.Add(mag[m] * noiseScale / (float)Math.Sqrt(2));
            }
            if (valleyX.Count == 0)
            {
                // With one harmonic, the band's minimum magnitude
                int m = 1;
                for (int i = 2; i <= top && i <= half; i++)
                    if (mag[i] < mag[m]) m = i;
                valleyX.Add(m);
                valleyY.Add(mag[m] * noiseScale / (float)Math.Sqrt(2));
            }

            int pk = -1, vk = -1;
            for (int i = 0; i <= top && i <= half; i++)
            {
                peak[i] = Interpolate(peakX, peakY, ref pk, i);
                valley[i] = Interpolate(valleyX, valleyY, ref vk, i);
            }
            return (peak, valley);
        }

        /// <summary>
        /// Polyline interpolation (x increasing, called with increasing x), end values outside; k is the last point with xs[k] &lt; x, from -1
        /// </summary>
        private static float Interpolate(List<float> xs, List<float> ys, ref int k, float x)
        {
            while (k + 1 < xs.Count && xs[k + 1] < x)
                k++;
            if (k < 0)
                return ys[0];
            if (k == xs.Count - 1)
                return ys[k];
            return LineLerp(ys[k], ys[k + 1], (x - xs[k]) / (xs[k + 1] - xs[k]));
        }

        /// <summary>
        /// Pitch track: a frame per 512 points, frame j takes 2048 points centred on (j+1)·512 and finds the peak of normalised autocorrelation in [f/√2, f·√2] (parabolic interpolation);
        /// frames too quiet or with correlation &lt; 0.5 keep the previous frame's (f at the start); results clamped to [fs/1024, fs/2]
        /// </summary>
        public static List<float> GetFrequency(List<float> data, float f, int samplesPerSec)
        {
            const int winLen = 2048;
            float minF = samplesPerSec / 1024f, maxF = samplesPerSec / 2f;
            float last = LimitRange(f, minF, maxF);
            float lowF = Math.Max(last / (float)Math.Sqrt(2), minF);
            float highF = Math.Min(last * (float)Math.Sqrt(2), maxF);
            int minLag = Math.Max(2, (int)Math.Floor(samplesPerSec / highF));
            int maxLag = Math.Min(winLen / 2, (int)Math.Ceiling(samplesPerSec / lowF));

            int frameCount = GetFrameCount(data.Count, 1024, 512);
            List<float> result = new List<float>(Math.Max(0, frameCount));
            double[] x = new double[winLen];
            double[] prefix = new double[winLen + 1];
            double[] r = new double[maxLag + 2];
            for (int j = 0; j < frameCount; j++)
            {
                int start = (j + 1) * 512 - winLen / 2;
                double mean = 0;
                for (int i = 0; i < winLen; i++)
                {
                    int k = start + i;
                    x[i] = k >= 0 && k < data.Count ? data[k] : 0;
                    mean += x[i];
                }
                mean /= winLen;
                for (int i = 0; i < winLen; i++)
                {
                    x[i] -= mean;
                    prefix[i + 1] = prefix[i] + x[i] * x[i];
                }
                // RMS below 1 (16-bit scale) is silence
                if (prefix[winLen] / winLen < 1)
                {
                    result.Add(last);
                    continue;
                }
                // Normalised autocorrelation r(τ) = Σx[n]x[n+τ] / sqrt(Σx[n]²·Σx[n+τ]²)
                for (int lag = minLag - 1; lag <= maxLag + 1; lag++)
                {
                    double sum = 0;
                    for (int i = 0; i + lag < winLen; i++)
                        sum += x[i] * x[i + lag];
                    double energy = (prefix[winLen - lag] - prefix[0]) * (prefix[winLen] - prefix[lag]);
                    r[lag] = energy > 0 ? sum / Math.Sqrt(energy) : 0;
                }
                int best = minLag;
                for (int lag = minLag + 1; lag <= maxLag; lag++)
                    if (r[lag] > r[best]) best = lag;
                if (r[best] < 0.5)
                {
                    result.Add(last);
                    continue;
                }
                double d = r[best - 1] - 2 * r[best] + r[best + 1];
                double offset = d < 0 ? LimitRange(0.5 * (r[best - 1] - r[best + 1]) / d, -0.5, 0.5) : 0;
                last = LimitRange((float)(samplesPerSec / (best + offset)), minF, maxF);
                result.Add(last);
            }
            return result;
        }

        /// <summary>
        /// Resampling: Hann-windowed sinc, quality zero crossings a side, cutoff toFs/2 when downsampling; normalised by weight sum. Length = n·toFs/fromFs
        /// </summary>
        public static float[] ReSample(float[] data, int fromFs, int toFs, int quality)
        {
            int outLength = (int)((long)data.Length * toFs / fromFs);
            float[] result = new float[outLength];
            double step = (double)fromFs / toFs;
            double cutoff = Math.Min(1.0, (double)toFs / fromFs);
            double halfWidth = quality / cutoff;
            for (int m = 0; m < outLength; m++)
            {
                double t = m * step;
                int n0 = Math.Max(0, (int)Math.Ceiling(t - halfWidth));
                int n1 = Math.Min(data.Length - 1, (int)Math.Floor(t + halfWidth));
                double sum = 0, weight = 0;
                for (int n = n0; n <= n1; n++)
                {
                    double d = t - n;
                    double x = Math.PI * d * cutoff;
                    double w = (x == 0 ? 1 : Math.Sin(x) / x) * (0.5 + 0.5 * Math.Cos(Math.PI * d / halfWidth));
                    sum += data[n] * w;
                    weight += w;
                }
                result[m] = weight == 0 ? 0 : (float)(sum / weight);
            }
            return result;
        }
        #endregion

        /// <summary>
        /// In-place radix-2 FFT (length a power of 2), sign = -1 forward, +1 inverse (unscaled)
        /// </summary>
        private static void FFT(double[] re, double[] im, int sign)
        {
            int n = re.Length;
            // Bit-reversal reordering
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                    j ^= bit;
                j ^= bit;
                if (i < j)
                {
                    double t = re[i]; re[i] = re[j]; re[j] = t;
                    t = im[i]; im[i] = im[j]; im[j] = t;
                }
            }
            // Butterflies
            for (int len = 2; len <= n; len <<= 1)
            {
                double angle = sign * 2 * Math.PI / len;
                int halfLen = len >> 1;
                for (int k = 0; k < halfLen; k++)
                {
                    double wr = Math.Cos(angle * k), wi = Math.Sin(angle * k);
                    for (int i = k; i < n; i += len)
                    {
                        int j = i + halfLen;
                        double xr = re[j] * wr - im[j] * wi;
                        double xi = re[j] * wi + im[j] * wr;
                        re[j] = re[i] - xr;
                        im[j] = im[i] - xi;
                        re[i] += xr;
                        im[i] += xi;
                    }
                }
            }
        }
    }
}
