using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrabeVia
{
    /// <summary>
    /// 数学与信号处理核心（静态）。
    /// 刻度约定：音频为 16 位刻度（±32768）；分析用 2048 点 Blackman 窗 + FFT2048，峰值包络为原始 FFT 幅度；
    /// 合成时 Peaks（= 峰值/2）× Sin（幅度 maxSin）即还原原正弦的幅度；IFFT 的刻度为 maxSin/2，
    /// 使得某个频点的值 P（及其共轭镜像）合成出幅度 P·maxSin 的正弦，与谐波合成一致。
    /// </summary>
    public static class VSMath
    {
        #region 由 Init 建立的表
        /// <summary>
        /// 当前采样率
        /// </summary>
        public static int SamplesPerSec { get; private set; }
        /// <summary>
        /// 1024 点频谱每赫兹的频点数：1024 / SamplesPerSec
        /// </summary>
        public static float hr { get; private set; }
        /// <summary>
        /// 正弦表的幅度：4 / Σw（2048 点 Blackman 窗），FFT2048 幅度 × maxSin / 2 即正弦幅度
        /// </summary>
        public static float maxSin { get; private set; }
        /// <summary>
        /// 噪声谱的个数
        /// </summary>
        public static int NoiseCount { get; private set; }
        /// <summary>
        /// NoiseCount 个 1024 点随机相位噪声谱：单位幅度，共轭对称（[1024-i] = conj([i])），[0] = 0，[512] = ±1
        /// </summary>
        public static Complex[][] Noises { get; private set; }
        /// <summary>
        /// 256 行噪声权重：第 q 行的第 i-1 个值是频点 i 的权重；行长之后的频点权重为 1
        /// </summary>
        public static float[][] Q { get; private set; }
        /// <summary>
        /// 1024 点合成窗（周期 Hann，即两项余弦窗），跳步 512 叠加后恒为 1
        /// </summary>
        public static float[] Blackman2CosWin { get; private set; }

        /// <summary>
        /// 正弦表：sinTable[k] = maxSin·sin(2πk/SamplesPerSec)，多一个点用于插值回绕
        /// </summary>
        private static float[] sinTable;
        /// <summary>
        /// 噪声包络刻度：使方差 σ² 的白噪声经 GetPeakAndValley/2 存储、再经 IFFT+Hann 叠加后仍约为 σ
        /// </summary>
        private static float noiseScale;

        /// <summary>
        /// 噪声谱个数与随机种子（固定，使每次渲染一致）
        /// </summary>
        private const int noiseCount = 64;
        private const int noiseSeed = 20200707;
        /// <summary>
        /// Q 表：谐波带以下保留的噪声比例，以及从该比例升到 1 的过渡宽度（频点）
        /// </summary>
        private const float qFloor = 1 / 32f;
        private const float qRamp = 8f;

        public static void Init(int samplesPerSec)
        {
            SamplesPerSec = samplesPerSec;
            hr = 1024f / samplesPerSec;

            // 分析窗（2048 点 Blackman）的和 Σw 与平方和 Σw²
            List<float> window = BlackmanWin(2048);
            float winSum = 0, winSquareSum = 0;
            for (int i = 0; i < window.Count; i++)
            {
                winSum += window[i];
                winSquareSum += window[i] * window[i];
            }
            // 幅度 A 的正弦在 FFT2048 中的峰值为 A·Σw/2，存储值为其一半，故 maxSin = 4/Σw
            maxSin = 4f / winSum;
            // 噪声：|X|均方根 = σ·sqrt(Σw²)；合成均方根 = sqrt(0.75)·(maxSin/2)·32·(包络/2)，两者相等得此刻度
            noiseScale = winSum / (float)Math.Sqrt(winSquareSum * 1024 * 0.75);

            // 正弦表，一个周期 = SamplesPerSec 个点
            sinTable = new float[samplesPerSec + 1];
            for (int i = 0; i <= samplesPerSec; i++)
                sinTable[i] = maxSin * (float)Math.Sin(2 * Math.PI * i / samplesPerSec);

            // 合成窗：w(n) = 0.5 - 0.5·cos(2πn/1024)
            Blackman2CosWin = new float[1024];
            for (int i = 0; i < 1024; i++)
                Blackman2CosWin[i] = 0.5f - 0.5f * (float)Math.Cos(2 * Math.PI * i / 1024);

            // 随机相位噪声谱（固定种子）
            NoiseCount = noiseCount;
            Noises = new Complex[noiseCount][];
            System.Random random = new System.Random(noiseSeed);
            for (int n = 0; n < noiseCount; n++)
            {
                Complex[] noise = new Complex[1024];
                // 直流为 0，避免噪声帧带来直流偏移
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

            // Q 表：第 q 行对应浊音截止 ZE = 16000·(255-q)/255 Hz（Syllable 中 q = 255 - min(1, ZE/16000)·(255-GWL)），
            // 截止频点 c = ZE·hr 以下只保留 qFloor 的噪声，在 [c-qRamp, c] 上线性升到 1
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
        /// 线性插值：a + (b - a)·t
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
        /// 限制在 [min, max] 之内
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
        /// 非负取模：结果在 [0, b)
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
        /// 求和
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
        /// 平均频率：只计大于 0 的值（0 为补位或无声帧），全为 0 时返回 0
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
        /// 浊音帧（zEnd > 0）的平均频率；没有浊音帧时退回所有正值的平均，全为 0 时返回 0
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
        /// 新列表：a 之后接 b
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
        /// 折线在 x 处的 y 值（点按 x 排列），两端之外取端点值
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
        /// y 从 [0,1] 映射到 [from, to]：y' = from + y·(to - from)，x 不变
        /// </summary>
        public static List<Vector2> ToScaled(List<Vector2> points, float from, float to)
        {
            List<Vector2> result = new List<Vector2>(points.Count);
            foreach (Vector2 p in points)
                result.Add(new Vector2(p.x, from + p.y * (to - from)));
            return result;
        }

        /// <summary>
        /// y 归一化到 [0,1]：首点为 0、末点为 1（ToScaled 的逆），首末相同时为 0，x 不变
        /// </summary>
        public static List<Vector2> ToNormalized(List<Vector2> points)
        {
            return ToNormalized(points, 1);
        }

        /// <summary>
        /// y 归一化到 [0,height]：首点为 0、末点为 height，x 不变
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
        /// 矩形四顶点，绕矩形依次为 (x0,y0) (x1,y0) (x1,y1) (x0,y1)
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
        /// 从 from 到 to、宽 width 的粗线段：两端各沿法线偏移 ±width/2，绕矩形依次排列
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
        /// 力度：线性增益 (dyn/128)²，128 为 1，0 为静音，255 约 +12 dB
        /// </summary>
        public static float DYN(byte dyn)
        {
            float g = dyn / 128f;
            return g * g;
        }

        /// <summary>
        /// DYN 的逆（分贝）：dyn = 128·10^(dB/40)，取整并限制在 0..255
        /// </summary>
        public static byte SVLoudness2DYN(double loudness)
        {
            return (byte)LimitRange((int)Math.Round(128 * Math.Pow(10, loudness / 40)), 0, 255);
        }

        /// <summary>
        /// 气声（清音部分）增益：2^((bre-128)/64)，128 为 1，范围约 ±12 dB
        /// </summary>
        public static float BRE(byte bre)
        {
            return (float)Math.Pow(2, (bre - 128) / 64.0);
        }

        /// <summary>
        /// 浊音增益：voc/255，气声高于 128 时再乘 2^(-(bre-128)/128)（气声越重浊音越弱，255 时减半）
        /// </summary>
        public static float VOC(byte voc, byte bre)
        {
            return voc / 255f * (bre > 128 ? (float)Math.Pow(2, -(bre - 128) / 128.0) : 1);
        }

        /// <summary>
        /// 嘶吼的音高抖动（音分）：±50·gwl/255 音分的粗糙低频调制，gwl 为 0 时为 0
        /// </summary>
        public static float GWL(byte gwl, int sampleIndex)
        {
            return gwl / 255f * 50 * Growl(sampleIndex);
        }

        /// <summary>
        /// 嘶吼的浊音幅度调制：1 - 0.5·gwl/255·(0.5 + 0.5·调制)，gwl 为 0 时为 1
        /// </summary>
        public static float AIR(byte gwl, int sampleIndex)
        {
            return 1 - 0.5f * gwl / 255f * (0.5f + 0.5f * Growl(sampleIndex));
        }

        /// <summary>
        /// 嘶吼调制信号（-1..1）：0.6·sin(2π·29t) + 0.4·sin(2π·47t)，t 为秒
        /// </summary>
        private static float Growl(int sampleIndex)
        {
            double t = (double)sampleIndex / SamplesPerSec;
            return (float)(0.6 * Math.Sin(2 * Math.PI * 29 * t) + 0.4 * Math.Sin(2 * Math.PI * 47 * t));
        }

        /// <summary>
        /// 性别（共振峰移动）：输出频点 bin 读取源频点 bin·2^((gen-128)/256)（128 不变，越大共振峰越低），上限 511.999
        /// </summary>
        public static float GEN(byte gen, float bin)
        {
            float result = gen == 128 ? bin : bin * (float)Math.Pow(2, (gen - 128) / 256.0);
            return Math.Min(result, 511.999f);
        }

        /// <summary>
        /// 第 0..count 次谐波（频率 i·averageF）经 GEN 后的 1024 点频点位置
        /// </summary>
        public static float[] GEN(byte gen, float averageF, int count)
        {
            float[] result = new float[count + 1];
            for (int i = 0; i <= count; i++)
                result[i] = GEN(gen, i * averageF * hr);
            return result;
        }

        /// <summary>
        /// 亮度：高架滤波，增益 1 + (G-1)·f²/(f²+2000²)，G = 2^((bri-128)/64)（约 ±12 dB），f = i·averageF，原地修改第 1.. 次谐波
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
        /// 张力：第 harmonic 次谐波乘 harmonic^((str-128)/256)（255 时每倍频程约 +3 dB，0 时约 -3 dB）
        /// </summary>
        public static float STR(byte str, int harmonic)
        {
            return (float)Math.Pow(harmonic, (str - 128) / 256.0);
        }
        #endregion

        #region 合成
        /// <summary>
        /// 查表正弦：maxSin·sin(2π·phase/SamplesPerSec)，phase 以“累计赫兹”为单位，任意大小都回绕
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
        /// 变调平衡：比录音高 pfpc 音分时每个谐波乘 2^(pfpc/2400)（等功率补偿：高一个八度谐波数减半），限制在 ±2 个八度
        /// </summary>
        public static float Balance(int pfpc, int harmonic)
        {
            return (float)Math.Pow(2, LimitRange(pfpc, -2400, 2400) / 2400.0);
        }

        /// <summary>
        /// 截止比：min(1, 唱出频率/录音频率)，低于录音音高时谐波数按比例减少
        /// </summary>
        public static float CR(float ratio)
        {
            return Math.Min(1, ratio);
        }

        /// <summary>
        /// 低于录音音高时的高频衰减：harmonic^(0.5·log2(cr))（每低一个八度，谐波每倍频程约 -3 dB），cr = 1 时为 1
        /// </summary>
        public static float Drop(int harmonic, float cr)
        {
            return (float)Math.Pow(harmonic, 0.5 * Math.Log(cr, 2));
        }

        /// <summary>
        /// 逆 FFT（点数 = spectrum.Length，合成时为 1024），取实部，乘 maxSin/2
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
        /// 周期 Blackman 窗：0.42 - 0.5·cos(2πn/N) + 0.08·cos(4πn/N)
        /// </summary>
        public static List<float> BlackmanWin(int length)
        {
            List<float> window = new List<float>(length);
            for (int i = 0; i < length; i++)
                window.Add((float)(0.42 - 0.5 * Math.Cos(2 * Math.PI * i / length) + 0.08 * Math.Cos(4 * Math.PI * i / length)));
            return window;
        }

        /// <summary>
        /// 帧数：(n - win)/hop + 1
        /// </summary>
        public static int GetFrameCount(int sampleCount, int winLen, int hop)
        {
            return (sampleCount - winLen) / hop + 1;
        }

        /// <summary>
        /// 取 data[start..start+count)，超出数据的部分补 0
        /// </summary>
        public static List<float> GetRange(List<float> data, int start, int count)
        {
            List<float> result = new List<float>(count);
            for (int i = start; i < start + count; i++)
                result.Add(i >= 0 && i < data.Count ? data[i] : 0);
            return result;
        }

        /// <summary>
        /// 逐点相乘
        /// </summary>
        public static List<float> Multiply(List<float> window, List<float> data)
        {
            List<float> result = new List<float>(window.Count);
            for (int i = 0; i < window.Count; i++)
                result.Add(window[i] * data[i]);
            return result;
        }

        /// <summary>
        /// 2048 点正向 FFT（不缩放）：X[k] = Σ x[n]·e^(-2πikn/2048)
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
        /// 峰值包络与谷值包络（spectrum.Length/2 + 1 个频点）。
        /// 浊音带（f > 0 且频率不高于 zEnd）内：峰值为各次谐波峰（对数抛物线插值）的原始幅度连线，谷值为相邻谐波间最小幅度·noiseScale/√2 的连线；
        /// 其余（含 f ≤ 0）：整体包络 = ±8 频点内的均方根幅度·noiseScale，谷值为其 1/√2
        /// </summary>
        public static (float[] peak, float[] valley) GetPeakAndValley(Complex[] spectrum, float f, int samplesPerSec, float zEnd)
        {
            int half = spectrum.Length / 2;
            float[] mag = new float[half + 1];
            for (int i = 0; i <= half; i++)
                mag[i] = spectrum[i].Norm;

            // 整体包络（平滑后的均方根幅度）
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

            // 浊音带：谐波峰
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
                // 对数幅度的抛物线插值：p = 0.5(a-c)/(a-2b+c)，峰值 = exp(b - 0.25(a-c)p)
                double a = Math.Log(mag[m - 1] + 1e-20), b = Math.Log(mag[m] + 1e-20), c = Math.Log(mag[m + 1] + 1e-20);
                double d = a - 2 * b + c;
                double p = d < 0 ? LimitRange(0.5 * (a - c) / d, -0.5, 0.5) : 0;
                peakX.Add((float)(m + p));
                peakY.Add(d < 0 ? (float)Math.Exp(b - 0.25 * (a - c) * p) : mag[m]);
            }
            if (peakX.Count == 0)
                return (peak, valley);

            // 浊音带：谐波之间的谷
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
                // 只有一个谐波时取带内最小幅度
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
        /// 折线插值（x 递增，逐点递增地调用），两端之外取端点值；k 为最后一个 xs[k] &lt; x 的点，从 -1 开始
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
        /// 基频轨迹：每 512 点一帧，第 j 帧以 (j+1)·512 为中心取 2048 点，在 [f/√2, f·√2] 内找归一化自相关的最大值（抛物线插值）；
        /// 能量过低或相关 &lt; 0.5 的帧沿用上一帧（开头用 f）；结果限制在 [fs/1024, fs/2]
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
                // 均方根小于 1（16 位刻度）视为静音
                if (prefix[winLen] / winLen < 1)
                {
                    result.Add(last);
                    continue;
                }
                // 归一化自相关 r(τ) = Σx[n]x[n+τ] / sqrt(Σx[n]²·Σx[n+τ]²)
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
        /// 重采样：Hann 窗 sinc 插值，每侧 quality 个过零点，降采样时截止频率为 toFs/2；按权重和归一化。长度 = n·toFs/fromFs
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
        /// 原地基 2 FFT（长度为 2 的幂），sign = -1 正变换，+1 逆变换（不缩放）
        /// </summary>
        private static void FFT(double[] re, double[] im, int sign)
        {
            int n = re.Length;
            // 位反转重排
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
            // 蝶形运算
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
