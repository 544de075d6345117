using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace BrabeVia
{
    /// <summary>
    /// 歌手（声库）。一个歌手就是一个文件夹，文件夹名即歌手名，里面放：
    /// <list type="bullet">
    /// <item>音源：&lt;样本名&gt;.vsdxindex、&lt;样本名&gt;.vsdx，可选&lt;样本名&gt;.vsdx+（VSDXPackTool打包录音文件夹得到的三个文件，样本名即录音文件夹名）。
    /// 所有.vsdxindex的文件名（不含扩展名）按序号顺序组成samples。</item>
    /// <item>读音库：至少一个*.lsd（LSD.OpenLSD的格式），文件名（不含扩展名）为LSDs的键，按文件名顺序加入，第一个是音轨的默认读音库。</item>
    /// <item>歌手配置：可选*.srdx（有多个时用文件名顺序的第一个），音高到样本的对应，格式见ReadSRDX。
    /// 没有配置的音高使用最近的有配置的音高的样本（距离相同取低音）；没有配置文件或配置里没有可用的行时全部音高使用第一个样本；
    /// 没有样本时GetSymbolIndex(Pitch, string)返回SymbolIndex.DefaultSymbolIndex。</item>
    /// <item>头像：可选，文件名顺序第一个*.png或*.jpg；没有时为空白（透明）的1x1头像。</item>
    /// </list>
    /// 文件名顺序指序号（ordinal）比较的顺序。
    /// </summary>
    public class Singer
    {
        /// <summary>
        /// 歌手名（文件夹名）
        /// </summary>
        public string Name;
        /// <summary>
        /// 歌手文件夹
        /// </summary>
        readonly string folder;
        public Sprite Head;
        public Color Color = new Color32(0, 96, 191, 255);
        public Color SelectedColor = new Color32(64, 160, 255, 255);
        /// <summary>
        /// 读音库，键为lsd文件名（不含扩展名）
        /// </summary>
        public Dictionary<string, LSD> LSDs = new Dictionary<string, LSD>();
        /// <summary>
        /// 样本名（vsdxindex文件名，不含扩展名）
        /// </summary>
        public List<string> samples = new List<string>();
        /// <summary>
        /// 每个音高使用的样本，null表示没有样本
        /// </summary>
        readonly string[] pitchSamples = new string[(int)Pitch.Count];
        /// <summary>
        /// 已读取的样本索引
        /// </summary>
        readonly Dictionary<string, VSDXIndex> VSDXIndexs = new Dictionary<string, VSDXIndex>();

        /// <summary>
        /// 读取歌手文件夹
        /// </summary>
        public Singer(string folder)
        {
            this.folder = folder.TrimEnd('/', '\\');
            Name = Path.GetFileName(this.folder);
            foreach (string file in GetFiles(this.folder, "*.lsd"))
            {
                LSDs.Add(Path.GetFileNameWithoutExtension(file), LSD.OpenLSD(file));
            }
            foreach (string file in GetFiles(this.folder, "*.vsdxindex"))
            {
                samples.Add(Path.GetFileNameWithoutExtension(file));
            }
            string[] srdx = GetFiles(this.folder, "*.srdx");
            SetPitchSamples(srdx.Length == 0 ? null : ReadSRDX(srdx[0]));
            Head = ReadHead();
        }

        /// <summary>
        /// 文件夹中符合pattern的文件，按文件名顺序（SRDXTool也用它列出样本）。
        /// 只取扩展名完全相同的文件（Directory.GetFiles的"*.vsdx"也会匹配"x.vsdx+"之类更长的扩展名）。
        /// </summary>
        public static string[] GetFiles(string folder, string pattern)
        {
            string extension = pattern.Substring(1);
            List<string> files = new List<string>();
            foreach (string file in Directory.GetFiles(folder, pattern))
            {
                if (Path.GetExtension(file) == extension)
                    files.Add(file);
            }
            files.Sort(StringComparer.Ordinal);
            return files.ToArray();
        }

        /// <summary>
        /// 由歌手配置得到每个音高使用的样本
        /// </summary>
        void SetPitchSamples(Dictionary<Pitch, string> map)
        {
            if (samples.Count == 0)
                return;
            // 配置了样本的音高（只取存在的样本）
            List<int> pitchs = new List<int>();
            if (map != null)
            {
                foreach (var item in map)
                {
                    if (samples.Contains(item.Value))
                        pitchs.Add((int)item.Key);
                }
            }
            pitchs.Sort();
            for (int p = 0; p < pitchSamples.Length; p++)
            {
                if (pitchs.Count == 0)
                {
                    pitchSamples[p] = samples[0];
                    continue;
                }
                // 最近的配置音高，距离相同时取低音
                int nearest = pitchs[0];
                foreach (int q in pitchs)
                {
                    if (Math.Abs(q - p) < Math.Abs(nearest - p))
                        nearest = q;
                }
                pitchSamples[p] = map[(Pitch)nearest];
            }
        }

        /// <summary>
        /// 读取头像，没有图片时返回空白头像
        /// </summary>
        Sprite ReadHead()
        {
            List<string> images = new List<string>(GetFiles(folder, "*.png"));
            images.AddRange(GetFiles(folder, "*.jpg"));
            images.Sort(StringComparer.Ordinal);
            Texture2D texture;
            if (images.Count == 0)
            {
                texture = new Texture2D(1, 1);
                texture.SetPixel(0, 0, Color.clear);
                texture.Apply();
            }
            else
            {
                texture = new Texture2D(2, 2);
                texture.LoadImage(File.ReadAllBytes(images[0]));
            }
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// 歌词转符号串（'#'分隔的符号组，组内以空格分隔），lsd为读音库名
        /// </summary>
        public string GetSymbols(string lyric, string lsd)
        {
            return LSDs[lsd].GetSymbol(lyric);
        }

        /// <summary>
        /// 读取（并缓存）样本的索引
        /// </summary>
        VSDXIndex GetVSDXIndex(string sample)
        {
            lock (VSDXIndexs)
            {
                if (!VSDXIndexs.TryGetValue(sample, out VSDXIndex index))
                {
                    index = VSDXIndex.ReadVSDXIndex(folder, sample);
                    VSDXIndexs.Add(sample, index);
                }
                return index;
            }
        }

        /// <summary>
        /// 音高对应样本中的符号索引，symbol为"前符号 后符号"。
        /// 不会返回null：没有样本时返回SymbolIndex.DefaultSymbolIndex，样本中没有该符号时返回SymbolIndex.BlankSymbolIndex。
        /// </summary>
        public SymbolIndex GetSymbolIndex(Pitch pitch, string symbol)
        {
            string sample = pitchSamples[(int)pitch];
            if (sample == null)
                return SymbolIndex.DefaultSymbolIndex;
            return GetVSDXIndex(sample).GetSymbolIndex(symbol);
        }

        /// <summary>
        /// 指定样本中的符号索引；歌手没有该样本时返回null，样本中没有该符号时返回SymbolIndex.BlankSymbolIndex
        /// </summary>
        public SymbolIndex GetSymbolIndex(string sample, string symbol)
        {
            if (!samples.Contains(sample))
                return null;
            return GetVSDXIndex(sample).GetSymbolIndex(symbol);
        }

        /// <summary>
        /// 读取符号索引对应的频谱数据。
        /// 数据在&lt;样本名&gt;.vsdx的dataIndex处，共dataCount字节：int帧数N，N帧[float基频, float浊音截止频率, float[513]峰]，float相位个数。
        /// &lt;样本名&gt;.vsdx+的同一位置是同样的布局，峰换成谷，相位个数后面跟相位；没有.vsdx+时谷为null。
        /// </summary>
        public VSDX GetVSDX(SymbolIndex symbolIndex)
        {
            if (symbolIndex == SymbolIndex.DefaultSymbolIndex)
                return VSDX.DefaultVSDX;
            if (symbolIndex == SymbolIndex.BlankSymbolIndex)
                return VSDX.BlankVSDX;
            List<float[]> peaks = new List<float[]>();
            List<float> frequency = new List<float>();
            List<float> zEnd = new List<float>();
            using (BinaryReader br = new BinaryReader(new MemoryStream(ReadData(symbolIndex.sample + ".vsdx", symbolIndex))))
            {
                int count = br.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    frequency.Add(br.ReadSingle());
                    zEnd.Add(br.ReadSingle());
                    peaks.Add(ReadFloats(br, 513));
                }
            }
            List<float[]> valleys = null;
            float[] phases = new float[0];
            if (File.Exists(Path.Combine(folder, symbolIndex.sample + ".vsdx+")))
            {
                valleys = new List<float[]>();
                using (BinaryReader br = new BinaryReader(new MemoryStream(ReadData(symbolIndex.sample + ".vsdx+", symbolIndex))))
                {
                    int count = br.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        // 基频和浊音截止频率与.vsdx相同
                        br.ReadSingle();
                        br.ReadSingle();
                        valleys.Add(ReadFloats(br, 513));
                    }
                    phases = ReadFloats(br, (int)br.ReadSingle());
                }
            }
            return new VSDX(peaks, frequency, zEnd, phases, 0, valleys);
        }

        /// <summary>
        /// 读取文件中dataIndex处的dataCount字节
        /// </summary>
        byte[] ReadData(string fileName, SymbolIndex symbolIndex)
        {
            using (FileStream fs = new FileStream(Path.Combine(folder, fileName), FileMode.Open, FileAccess.Read))
            {
                fs.Seek(symbolIndex.dataIndex, SeekOrigin.Begin);
                byte[] data = new byte[symbolIndex.dataCount];
                int read = 0;
                while (read < data.Length)
                {
                    int n = fs.Read(data, read, data.Length - read);
                    if (n == 0)
                        break;
                    read += n;
                }
                return data;
            }
        }

        static float[] ReadFloats(BinaryReader br, int count)
        {
            float[] floats = new float[count];
            for (int i = 0; i < count; i++)
            {
                floats[i] = br.ReadSingle();
            }
            return floats;
        }

        /// <summary>
        /// 读取歌手配置（.srdx）。UTF-8文本，每行一个音高：音名=样本名，如"C#4=a_C4"；
        /// 音名为Theory.PitchString的写法（GetPitch能识别的都可以），样本名是第一个'='之后的全部文字，空行忽略。
        /// 文件无法读取或有无法识别的行时返回null。
        /// </summary>
        public static Dictionary<Pitch, string> ReadSRDX(string path)
        {
            try
            {
                Dictionary<Pitch, string> map = new Dictionary<Pitch, string>();
                foreach (string line in File.ReadAllLines(path))
                {
                    if (line.Trim() == "")
                        continue;
                    int i = line.IndexOf('=');
                    Pitch pitch = i == -1 ? Pitch.Count : Theory.GetPitch(line.Substring(0, i));
                    string sample = i == -1 ? "" : line.Substring(i + 1);
                    if (pitch == Pitch.Count || sample == "")
                        return null;
                    map[pitch] = sample;
                }
                return map;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 写入歌手配置（.srdx），按音高从低到高，样本名为空的音高不写。格式见ReadSRDX，换行为\r\n，无BOM。
        /// </summary>
        public static void WriteSRDX(string path, Dictionary<Pitch, string> map)
        {
            StringBuilder sb = new StringBuilder();
            for (int p = 0; p < (int)Pitch.Count; p++)
            {
                if (map.TryGetValue((Pitch)p, out string sample) && !string.IsNullOrEmpty(sample))
                {
                    sb.Append(Theory.PitchString((Pitch)p)).Append('=').Append(sample).Append("\r\n");
                }
            }
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
        }
    }
}
