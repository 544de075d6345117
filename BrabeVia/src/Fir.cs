using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;

namespace BrabeVia
{
    /// <summary>
    /// Spectrogram of one wave of VSDXTool with its f0 (Frequency) and voicing-cutoff (ZEnd)
    /// curves. Column k of the spectrogram is a 1024-sample Blackman window centred at sample
    /// 512k+256, so the columns tile the wave (padded to a multiple of 512) in 512-sample steps.
    /// Rows are bins 1..512 (bin i is i*fs/1024 Hz), kept as bytes as Spectrum stores them: 0 is
    /// loudest, 255 quietest. Curve index k is sample 512k; index 0 is a pad, so the .vssf (which
    /// starts at 512) is the curve without it.
    /// A background thread computes every wave of VSDXTool's marker list, starting at RenderIndex;
    /// Read computes on demand what it has not reached yet. Results are kept per wave file, so
    /// entries sharing a wav share one Fir.
    /// </summary>
    public class Fir
    {
        public static VSDXTool VSDXTool;
        public static int RenderIndex;
        public static bool IsRun => isRun;
        static volatile bool isRun;
        static volatile bool pause;
        static Thread thread;
        static List<string> renderPaths = new List<string>();
        static Dictionary<string, Fir> firs = new Dictionary<string, Fir>();
        const int HalfWinLen = 512;

        byte[,] spectrogram;
        List<float> frequency;
        List<float> zEnd;

        public List<float> Frequency
        {
            get => frequency;
            set => frequency = value;
        }
        /// <summary>
        /// VSDXTool edits ZEnd within Frequency's index range, and ReFrequency can make Frequency
        /// longer, so ZEnd is extended with zeros to at least Frequency's length.
        /// </summary>
        public List<float> ZEnd
        {
            get
            {
                while (zEnd.Count < frequency.Count)
                    zEnd.Add(0);
                return zEnd;
            }
        }

        Fir(byte[,] spectrogram, List<float> frequency, List<float> zEnd)
        {
            this.spectrogram = spectrogram;
            this.frequency = frequency;
            this.zEnd = zEnd;
        }

        #region 后台渲染
        /// <summary>
        /// Starts rendering the waves of the current marker list (VSDXTool.Symbols), from symbol
        /// RenderIndex on and then wrapping around. A run that is still going is stopped first,
        /// and what was computed for the previous list is dropped.
        /// </summary>
        public static void Start()
        {
            Pause();
            if (thread != null)
                thread.Join();
            lock (firs)
                firs.Clear();
            // The paths are taken here on the main thread; the worker only reads this copy.
            renderPaths = new List<string>();
            foreach (var symbol in VSDXTool.Symbols)
                renderPaths.Add(WavePath(symbol.VSDXMF.FileName));
            pause = false;
            isRun = true;
            thread = new Thread(Render);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Asks the worker to stop after the wave it is computing; IsRun turns false when it has.
        /// </summary>
        public static void Pause()
        {
            pause = true;
        }

        static void Render()
        {
            try
            {
                List<string> paths = renderPaths;
                int count = paths.Count;
                int start = count == 0 ? 0 : VSMath.Mod(RenderIndex, count);
                for (int n = 0; n < count && !pause; n++)
                {
                    RenderIndex = (start + n) % count;
                    string path = paths[RenderIndex];
                    bool done;
                    lock (firs)
                        done = firs.ContainsKey(path);
                    if (done)
                        continue;
                    try
                    {
                        Fir fir = Compute(path);
                        if (fir != null)
                            lock (firs)
                                if (!firs.ContainsKey(path))
                                    firs.Add(path, fir);
                    }
                    catch
                    {
                        // A wave that fails here is left to Read, which computes it again on the
                        // main thread, where the error shows.
                    }
                }
            }
            finally
            {
                isRun = false;
            }
        }

        /// <summary>
        /// The Fir of the wave of VSDXTool.Symbols[symbolIndex]; null when the wav cannot be read.
        /// </summary>
        public static Fir Read(int symbolIndex)
        {
            string path = WavePath(VSDXTool.Symbols[symbolIndex].VSDXMF.FileName);
            Fir fir;
            lock (firs)
                if (firs.TryGetValue(path, out fir))
                    return fir;
            Fir result = Compute(path);
            lock (firs)
            {
                // The worker may have finished the same wave meanwhile; its copy is kept.
                if (firs.TryGetValue(path, out fir))
                    return fir;
                if (result != null)
                    firs.Add(path, result);
            }
            return result;
        }

        static string WavePath(string fileName)
        {
            return Path.Combine(VSDXTool.FolderPath, fileName);
        }
        #endregion

        #region 计算
        static Fir Compute(string path)
        {
            MonoStream wave = MonoStream.ReadWAV(path);
            if (wave == null)
                return null;
            int fs = wave.SamplesPerSec;
            // Padded to a multiple of 512 as VSDXTool pads the edited wave.
            List<float> data = new List<float>(wave.Data);
            while (data.Count % 512 != 0)
                data.Add(0);
            int frames = data.Count / 512;

            // A 1024-point Blackman window in the middle of 2048 points: the even bins of the
            // 2048-point FFT are then the bins of the 1024-point spectrum.
            List<float> window = new List<float>(new float[512]);
            window.AddRange(VSMath.BlackmanWin(1024));
            window.AddRange(new float[512]);

            byte[,] spectrogram = new byte[frames, HalfWinLen];
            float[] mean = new float[HalfWinLen + 1];
            float lim = VSMath.maxSin / PCM.Max16BitData;
            for (int k = 0; k < frames; k++)
            {
                Complex[] spectrum = VSMath.FFT2048(VSMath.Multiply(window, VSMath.GetRange(data, 512 * k + 256 - 1024, 2048)));
                for (int i = 0; i <= HalfWinLen; i++)
                    mean[i] += spectrum[2 * i].Norm / frames;
                for (int j = 1; j <= HalfWinLen; j++)
                {
                    // As Spectrum: -32·log10 of the scaled magnitude, clamped to 0..255. A zero
                    // magnitude (silence, padding) is the quietest value.
                    float norm = spectrum[2 * j].Norm * lim;
                    spectrogram[k, j - 1] = norm > 0 ? (byte)VSMath.LimitRange(-(int)(Mathf.Log10(norm) * 32), 0, 255) : (byte)255;
                }
            }

            List<float> frequency;
            List<float> zEnd;
            string vssfPath = path.Substring(0, path.Length - 3) + "vssf";
            if (File.Exists(vssfPath))
            {
                VSSF vssf = VSSF.Read(vssfPath);
                frequency = new List<float>(vssf.Frequency);
                zEnd = new List<float>(vssf.ZEnd);
            }
            else
            {
                frequency = VSMath.GetFrequency(data, GuideFrequency(mean, fs), fs);
                zEnd = new List<float>(new float[frequency.Count]);
            }
            // The pad element: index k is sample 512k.
            frequency.Insert(0, 0);
            zEnd.Insert(0, 0);
            return new Fir(spectrogram, frequency, zEnd);
        }

        /// <summary>
        /// A guide f0 for GetFrequency when there is no .vssf: the candidate (1.5 to 24 bins, in
        /// 1/8 bin steps) whose harmonics carry the most of the mean spectrum, later harmonics
        /// weighing less so that octaves below do not win.
        /// </summary>
        static float GuideFrequency(float[] mean, int fs)
        {
            float best = 0;
            float bestScore = -1;
            for (float c = 1.5f; c <= 24f; c += 0.125f)
            {
                float score = 0;
                float weight = 1;
                for (float h = c; h < HalfWinLen; h += c)
                {
                    int i = (int)h;
                    float t = h - i;
                    score += (mean[i] * (1 - t) + mean[i + 1] * t) * weight;
                    weight *= 0.85f;
                }
                if (score > bestScore)
                {
                    bestScore = score;
                    best = c;
                }
            }
            return best * fs / 1024f;
        }
        #endregion

        #region 显示与保存
        /// <summary>
        /// The spectrogram as a texture one pixel per column and 512 pixels tall; row y shows bin
        /// 1 + y/scaleY (interpolated). Quiet to loud goes MinColor → MiddleColor (at MiddleRatio) →
        /// MaxColor of VSDXTool.
        /// </summary>
        public Texture2D Color2Texture(float scaleY)
        {
            Color[] palette = new Color[256];
            float middle = VSDXTool.MiddleRatio;
            for (int b = 0; b < 256; b++)
            {
                float l = 1 - b / 255f;
                if (l <= middle)
                    palette[b] = Color.Lerp(VSDXTool.MinColor, VSDXTool.MiddleColor, middle > 0 ? l / middle : 1);
                else
                    palette[b] = Color.Lerp(VSDXTool.MiddleColor, VSDXTool.MaxColor, (l - middle) / (1 - middle));
            }
            int width = spectrogram.GetLength(0);
            int bins = spectrogram.GetLength(1);
            Texture2D texture = new Texture2D(width, HalfWinLen);
            for (int y = 0; y < HalfWinLen; y++)
            {
                float r = y / scaleY;
                int r0 = Math.Min((int)r, bins - 1);
                int r1 = Math.Min(r0 + 1, bins - 1);
                float t = r - r0;
                for (int x = 0; x < width; x++)
                {
                    float b = spectrogram[x, r0] * (1 - t) + spectrogram[x, r1] * t;
                    texture.SetPixel(x, y, palette[(int)(b + 0.5f)]);
                }
            }
            texture.Apply();
            return texture;
        }

        /// <summary>
        /// Writes the curves, without the pad element, to the .vssf beside the wav.
        /// </summary>
        public void Save(string wavPath)
        {
            int count = frequency.Count - 1;
            VSSF vssf = new VSSF(frequency.GetRange(1, count), ZEnd.GetRange(1, count));
            vssf.Write(wavPath.Substring(0, wavPath.Length - 3) + "vssf");
        }
        #endregion
    }
}
