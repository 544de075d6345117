using System.Collections.Generic;
using System.IO;

namespace BrabeVia
{
    /// <summary>
    /// Per-wave f0 and voicing-cutoff curves, one value of each per 512-sample hop: index j is the
    /// window centred at sample (j+1)*512. The file sits beside its wav, named as the wav with its
    /// last 3 characters replaced by "vssf" (a.wav → a.vssf).
    /// File layout (little-endian): int32 count, then count float32 Frequency values (Hz), then
    /// count float32 ZEnd values (Hz). Both lists have the same length.
    /// </summary>
    public class VSSF
    {
        public List<float> Frequency;
        public List<float> ZEnd;

        public VSSF(List<float> frequency, List<float> zEnd)
        {
            Frequency = frequency;
            ZEnd = zEnd;
        }

        public static VSSF Read(string path)
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader br = new BinaryReader(fs))
                {
                    int count = br.ReadInt32();
                    List<float> frequency = new List<float>(count);
                    List<float> zEnd = new List<float>(count);
                    for (int i = 0; i < count; i++)
                        frequency.Add(br.ReadSingle());
                    for (int i = 0; i < count; i++)
                        zEnd.Add(br.ReadSingle());
                    return new VSSF(frequency, zEnd);
                }
            }
        }

        public void Write(string path)
        {
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter bw = new BinaryWriter(fs))
                {
                    int count = Frequency.Count;
                    bw.Write(count);
                    for (int i = 0; i < count; i++)
                        bw.Write(Frequency[i]);
                    for (int i = 0; i < count; i++)
                        bw.Write(ZEnd[i]);
                }
            }
        }
    }
}
