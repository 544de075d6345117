using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace BrabeVia
{
    /// <summary>
    /// A singer (voice bank): a folder, whose name is the singer's name, holding:
    /// <list type="bullet">
    /// <item>Sources: &lt;sample&gt;.vsdxindex, &lt;sample&gt;.vsdx, optional &lt;sample&gt;.vsdx+ (the three files VSDXPackTool packs from a recording folder, named after it).
    /// samples is the names of all .vsdxindex files (no extension) in ordinal order.</item>
    /// <item>Dictionaries: at least one *.lsd (LSD.OpenLSD's format), keyed in LSDs by file name (no extension), added in file-name order; the first is a track's default.</item>
    /// <item>Singer setting: optional *.srdx (the first in file-name order if several), mapping pitches to samples; format in ReadSRDX.
    /// An unset pitch uses the sample of the nearest set pitch (the lower on a tie); with no setting file or no usable line, all pitches use the first sample;
    /// with no samples GetSymbolIndex(Pitch, string) returns SymbolIndex.DefaultSymbolIndex.</item>
    /// <item>Head image: optional, the first *.png or *.jpg in file-name order; else a blank (transparent) 1x1 head.</item>
    /// </list>
    /// File-name order is ordinal comparison order.
    /// </summary>
    public class Singer
    {
        /// <summary>
        /// Singer name (folder name)
        /// </summary>
        public string Name;
        /// <summary>
        /// Singer folder
        /// </summary>
        readonly string folder;
        public Sprite Head;
        public Color Color = new Color32(0, 96, 191, 255);
        public Color SelectedColor = new Color32(64, 160, 255, 255);
        /// <summary>
        /// Dictionaries, keyed by lsd file name (no extension)
        /// </summary>
        public Dictionary<string, LSD> LSDs = new Dictionary<string, LSD>();
        /// <summary>
        /// Sample names (vsdxindex file names, no extension)
        /// </summary>
        public List<string> samples = new List<string>();
        /// <summary>
        /// Sample used by each pitch, null for none
        /// </summary>
        readonly string[] pitchSamples = new string[(int)Pitch.Count];
        /// <summary>
        /// Sample indexes read so far
        /// </summary>
        readonly Dictionary<string, VSDXIndex> VSDXIndexs = new Dictionary<string, VSDXIndex>();

        /// <summary>
        /// Reads a singer folder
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
        /// Files in the folder matching pattern, in file-name order (SRDXTool lists samples with it too).
        /// Only exact extensions (Directory.GetFiles' "*.vsdx" also matches longer ones such as "x.vsdx+").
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
        /// The sample each pitch uses, from the singer setting
        /// </summary>
        void SetPitchSamples(Dictionary<Pitch, string> map)
        {
            if (samples.Count == 0)
                return;
            // Pitches set to a sample (existing samples only)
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
                // Nearest set pitch, the lower on a tie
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
        /// Reads the head image; a blank head if there is no image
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
        /// Lyric to symbol string (symbol groups split by '#', spaces within a group); lsd is the dictionary name
        /// </summary>
        public string GetSymbols(string lyric, string lsd)
        {
            return LSDs[lsd].GetSymbol(lyric);
        }

        /// <summary>
        /// Reads (and caches) a sample's index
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
        /// Symbol index in the pitch's sample; symbol is "first second".
        /// Never null: SymbolIndex.DefaultSymbolIndex with no sample, SymbolIndex.BlankSymbolIndex if the sample lacks the symbol.
        /// </summary>
        public SymbolIndex GetSymbolIndex(Pitch pitch, string symbol)
        {
            string sample = pitchSamples[(int)pitch];
            if (sample == null)
                return SymbolIndex.DefaultSymbolIndex;
            return GetVSDXIndex(sample).GetSymbolIndex(symbol);
        }

        /// <summary>
        /// Symbol index in the given sample; null if the singer lacks the sample, SymbolIndex.BlankSymbolIndex if the sample lacks the symbol
        /// </summary>
        public SymbolIndex GetSymbolIndex(string sample, string symbol)
        {
            if (!samples.Contains(sample))
                return null;
            return GetVSDXIndex(sample).GetSymbolIndex(symbol);
        }

        /// <summary>
        /// Reads the spectral data of a symbol index.
        /// The data is dataCount bytes at dataIndex of &lt;sample&gt;.vsdx: int frame count N, N frames [float pitch, float voiced cutoff, float[513] peaks], float phase count.
        /// &lt;sample&gt;.vsdx+ has the same layout there, valleys for peaks, phases after the phase count; without .vsdx+ valleys are null.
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
                        // Pitch and voiced cutoff are the same as in .vsdx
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
        /// Reads dataCount bytes at dataIndex of the file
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
        /// Reads a singer setting (.srdx). UTF-8 text, one pitch a line: name=sample, e.g. "C#4=a_C4";
        /// names as Theory.PitchString writes them (any GetPitch reads), the sample is all text after the first '='; blank lines ignored.
        /// Null if the file can't be read or has an unreadable line.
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
        /// Writes a singer setting (.srdx), pitches low to high, skipping empty samples. Format as ReadSRDX, \r\n line ends, no BOM.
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
