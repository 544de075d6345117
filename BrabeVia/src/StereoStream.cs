/*
 * Holds two-channel audio in two growable lists and reads and writes it as interleaved WAV, on the
 * same 16-bit integer scale as the other sample classes. The four-argument constructor pads the
 * right list so it is never shorter than the left one. WriteWAV relies on this, because it indexes
 * both lists up to Length, the left count. ReadWAV builds both lists frame by frame and passes
 * them through that constructor.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BrabeVia
{
    public class StereoStream : PCM
    {
        /// <summary>
        /// Public lists. Code that appends to one should append to the other, because padding only
        /// happens in the constructor.
        /// </summary>
        public List<float> leftData;
        public List<float> rightData;

        /// <summary>
        /// Sample bytes for both channels, e.g. 32 bits give 8 bytes per frame, so 500 frames take
        /// 4000.
        /// </summary>
        int Size => bitsPerSample / 4 * Length;
        public override int Length => leftData.Count;

        /// <summary>
        /// Empty stream at 44100 samples per second and 16 bits.
        /// </summary>
        public StereoStream() : base(44100, 16)
        {
            leftData = new List<float>();
            rightData = new List<float>();
        }
        public StereoStream(int samplesPerSec, short bitsPerSample, List<float> left, List<float> right) : base(samplesPerSec, bitsPerSample)
        {
            leftData = left;
            rightData = right;
            // Appends zeros to the right list until the counts match; e.g. left 5 and right 3 give
            // two zeros. A longer right list is left as it is, and its extra samples are never
            // written, since Length counts the left list. The caller's list itself is changed.
            while (leftData.Count > rightData.Count) { rightData.Add(0); }
        }
        /// <summary>
        /// Refuses anything but two channels. A missing tag ends in an end-of-stream exception and
        /// a null result, as does a declared size bigger than the remaining bytes.
        /// </summary>
        public static StereoStream ReadWAV(string filePath)
        {
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader binReader = new BinaryReader(fs, Encoding.UTF8))
                    {
                        binReader.ReadBytes(12);
                        while (!((binReader.ReadByte() == 'f') && (Encoding.UTF8.GetString(binReader.ReadBytes(3)) == "mt "))) ;
                        binReader.ReadBytes(4);
                        short AudioFormat = binReader.ReadInt16();
                        if (binReader.ReadInt16() != 2) { return null; }//不是双通道
                        int SampleRate = binReader.ReadInt32();
                        binReader.ReadBytes(6);
                        short bitsPerSample = binReader.ReadInt16();
                        while (!((binReader.ReadByte() == 'd') && (Encoding.UTF8.GetString(binReader.ReadBytes(3)) == "ata"))) ;

                        // Bytes per frame across both channels; dividing the data size by it gives
                        // frames, e.g. 4000 bytes at 16 bits give 1000.
                        int frameBytes = bitsPerSample / 4;
                        if (frameBytes <= 0) { return null; }
                        int count = binReader.ReadInt32() / frameBytes;
                        if (count < 0 || count > (fs.Length - fs.Position) / frameBytes) { return null; }
                        List<float> left = new List<float>(), right = new List<float>();
                        if (bitsPerSample == 8)
                        {
                            for (int j = 0; j < count; j++)
                            {
                                // 8-bit samples are stored unsigned; centred on zero and brought
                                // to the 16-bit scale.
                                left.Add((binReader.ReadByte() - 128) * 256);
                                right.Add((binReader.ReadByte() - 128) * 256);
                            }
                        }
                        else if (bitsPerSample == 16)
                        {
                            for (int j = 0; j < count; j++)
                            {
                                left.Add(binReader.ReadInt16());
                                right.Add(binReader.ReadInt16());
                            }
                        }
                        else if (bitsPerSample == 32)
                        {
                            // Format tag 1 reads integers and divides them by 65536; other tags
                            // read floats and scale them by PCM.Max16BitData.
                            if (AudioFormat == 1)
                            {
                                for (int j = 0; j < count; j++)
                                {
                                    left.Add(binReader.ReadInt32() / 65536f);
                                    right.Add(binReader.ReadInt32() / 65536f);
                                }
                            }
                            else
                            {
                                for (int j = 0; j < count; j++)
                                {
                                    left.Add(binReader.ReadSingle() * PCM.Max16BitData);
                                    right.Add(binReader.ReadSingle() * PCM.Max16BitData);
                                }
                            }
                        }
                        return new StereoStream(SampleRate, bitsPerSample, left, right);
                    }
                }
            }
            catch { return null; }
        }
        public override void WriteWAV(string filePath)
        {
            // An empty path writes nothing; any other path is created or overwritten.
            if (filePath == "") { return; }
            using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter binWriter = new BinaryWriter(fs, Encoding.UTF8))
                {
                    binWriter.Write(Encoding.UTF8.GetBytes("RIFF"));//ChunkID
                    // 36 bytes of header after this field plus the sample bytes, e.g. 4036 for
                    // 1000 16-bit frames.
                    binWriter.Write(Size + 36);//ChunkSize
                    binWriter.Write(Encoding.UTF8.GetBytes("WAVE"));//Format
                    binWriter.Write(Encoding.UTF8.GetBytes("fmt "));//Subchunk1ID
                    binWriter.Write(16);//Subchunk1Size
                    // 32-bit samples are written as IEEE floats (tag 3) on -1..1, the rest as integer PCM.
                    binWriter.Write((short)(bitsPerSample == 32 ? 3 : 1));//AudioFormat
                    binWriter.Write((short)2);//NumChannels
                    binWriter.Write(samplesPerSec);//SampleRate
                    binWriter.Write(samplesPerSec * bitsPerSample / 4);//ByteRate
                    binWriter.Write((short)(bitsPerSample / 4));//BlockAlign
                    binWriter.Write(bitsPerSample);//BitsPerSample
                    binWriter.Write(Encoding.UTF8.GetBytes("data"));//Subchunk2ID
                    binWriter.Write(Size);//Subchunk2Size
                    if (bitsPerSample == 16)
                    {
                        // Writes left then right in each frame, the interleaving ReadWAV reads
                        // back; the cast to short drops fractions.
                        for (int i = 0; i < Length; i++) { binWriter.Write((short)leftData[i]); binWriter.Write((short)rightData[i]); }
                    }
                    else if (bitsPerSample == 32)
                    {
                        for (int i = 0; i < Length; i++) { binWriter.Write(leftData[i] / PCM.Max16BitData); binWriter.Write(rightData[i] / PCM.Max16BitData); }
                    }
                    else if (bitsPerSample == 8)
                    {
                        // 8-bit output is unsigned: each value is divided by 256 and shifted by
                        // 128, so 0 becomes 128.
                        for (int i = 0; i < Length; i++) { binWriter.Write((byte)(leftData[i] / 256 + 128)); binWriter.Write((byte)(rightData[i] / 256 + 128)); }
                    }
                }
            }
        }
    }
}
