/*
 * Reads and writes single-channel WAV the same way as the array-based class, but keeps the samples
 * in a List<float> so they can grow and be cut into pieces. ReadWAV brings 8, 16 and 32-bit files
 * onto the 16-bit integer scale, and WriteWAV writes them back at the instance's depth. Cut copies
 * a range into a new stream with the same rate and depth.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BrabeVia
{
    public class MonoStream : PCM
    {
        /// <summary>
        /// Backing list that Length, Size, WriteWAV and Cut all read. Data hands out this same
        /// list, so changes made through Data are seen by the stream.
        /// </summary>
        private List<float> data;
        public List<float> Data => data;
        public override int Length => data.Count;
        int Size => data.Count * BitsPerSample / 8;
        /// <summary>
        /// Empty stream at 44100 samples per second and 16 bits, ready to be filled through Data.
        /// </summary>
        public MonoStream() : base(44100, 16)
        {
            data = new List<float>();
        }
        /// <summary>
        /// Keeps the caller's list itself, so the caller and the stream see each other's later
        /// changes.
        /// </summary>
        public MonoStream(List<float> data) : base(44100, 16)
        {
            this.data = data;
        }
        public MonoStream(int samplesPerSec, short bitsPerSample) : base(samplesPerSec, bitsPerSample)
        {
            data = new List<float>();
        }
        public MonoStream(int samplesPerSec, short bitsPerSample, List<float> data) : base(samplesPerSec, bitsPerSample)
        {
            this.data = data;
        }

        public static MonoStream ReadWAV(string filePath)
        {
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader binReader = new BinaryReader(fs, Encoding.UTF8))
                    {
                        // The header walk skips the RIFF header, scans for fmt, reads format,
                        // channels, rate and depth, then scans for data. Running out of bytes
                        // throws and yields null.
                        binReader.ReadBytes(12);
                        while (!((binReader.ReadByte() == 'f') && (Encoding.UTF8.GetString(binReader.ReadBytes(3)) == "mt "))) ;
                        binReader.ReadBytes(4);
                        short AudioFormat = binReader.ReadInt16();
                        if (binReader.ReadInt16() != 1) { return null; }//不是单通道
                        int SampleRate = binReader.ReadInt32();
                        binReader.ReadBytes(6);
                        short bitsPerSample = binReader.ReadInt16();
                        while (!((binReader.ReadByte() == 'd') && (Encoding.UTF8.GetString(binReader.ReadBytes(3)) == "ata"))) ;

                        int sampleBytes = bitsPerSample / 8;
                        if (sampleBytes <= 0) { return null; }
                        // The declared data size becomes a sample count, e.g. 3000 bytes at 8 bits
                        // give 3000 samples. The count is refused if it exceeds what remains of
                        // the file.
                        int count = binReader.ReadInt32() / sampleBytes;
                        if (count < 0 || count > (fs.Length - fs.Position) / sampleBytes) { return null; }
                        List<float> data = new List<float>();
                        if (bitsPerSample == 16)
                        {
                            for (int j = 0; j < count; j++) { data.Add(binReader.ReadInt16()); }
                        }
                        else if (bitsPerSample == 32)
                        {
                            // Integer 32-bit samples are divided by 65536 and float ones
                            // multiplied by PCM.Max16BitData, putting both on the 16-bit scale.
                            if (AudioFormat == 1) { for (int j = 0; j < count; j++) { data.Add(binReader.ReadInt32() / 65536f); } }
                            else { for (int j = 0; j < count; j++) { data.Add(binReader.ReadSingle() * PCM.Max16BitData); } }
                        }
                        else if (bitsPerSample == 8)
                        {
                            for (int j = 0; j < count; j++) { data.Add((binReader.ReadByte() - 128) * 256); }
                        }
                        return new MonoStream(SampleRate, bitsPerSample, data);
                    }
                }
            }
            catch { return null; }
        }
        public override void WriteWAV(string filePath)
        {
            // Nothing is written for an empty path. The header is the 44-byte mono layout, with
            // sizes taken from the list's current count.
            if (filePath == "") { return; }
            using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter binWriter = new BinaryWriter(fs, Encoding.UTF8))
                {
                    binWriter.Write(Encoding.UTF8.GetBytes("RIFF"));//ChunkID
                    binWriter.Write(Size + 36);//ChunkSize
                    binWriter.Write(Encoding.UTF8.GetBytes("WAVE"));//Format
                    binWriter.Write(Encoding.UTF8.GetBytes("fmt "));//Subchunk1ID
                    binWriter.Write(16);//Subchunk1Size
                    // 32-bit samples are written as IEEE floats (tag 3) on -1..1, the rest as integer PCM.
                    binWriter.Write((short)(bitsPerSample == 32 ? 3 : 1));//AudioFormat
                    binWriter.Write((short)1);//NumChannels
                    binWriter.Write(samplesPerSec);//SampleRate
                    binWriter.Write(samplesPerSec * bitsPerSample / 8);//ByteRate
                    binWriter.Write((short)(bitsPerSample / 8));//BlockAlign
                    binWriter.Write(bitsPerSample);//BitsPerSample
                    binWriter.Write(Encoding.UTF8.GetBytes("data"));//Subchunk2ID
                    binWriter.Write(Size);//Subchunk2Size
                    if (bitsPerSample == 16)
                    {
                        // Each sample is cast to short, which drops any fraction, e.g. -2.9
                        // becomes -2.
                        for (int i = 0; i < Length; i++) { binWriter.Write((short)data[i]); }
                    }
                    else if (bitsPerSample == 32)
                    {
                        for (int i = 0; i < Length; i++) { binWriter.Write(data[i] / PCM.Max16BitData); }
                    }
                    else if (bitsPerSample == 8)
                    {
                        for (int i = 0; i < Length; i++) { binWriter.Write((byte)(data[i] / 256 + 128)); }
                    }
                }
            }
        }

        /// <summary>
        /// Copies positions pos to pos + length - 1 into a new stream with the same rate and depth,
        /// e.g. pos 10 and length 3 copy positions 10, 11 and 12. An end past the list makes the
        /// indexer throw, and a length of zero or less gives an empty stream.
        /// </summary>
        public MonoStream Cut(int pos, int length)
        {
            MonoStream result = new MonoStream(samplesPerSec, BitsPerSample);
            for (int i = pos; i < pos + length; i++)
                result.data.Add(Data[i]);
            return result;
        }
    }
}
