/*
 * Holds two channels as separate float arrays on the same 16-bit integer scale as the mono
 * classes, and converts them to and from interleaved two-channel WAV. ReadWAV splits each frame's
 * left and right samples into the two arrays, and WriteWAV weaves them back together frame by
 * frame. ReSample passes both arrays through VSMath.ReSample with the same rates.
 */
using System.IO;
using System.Text;

namespace BrabeVia
{
    public class StereoAudio : PCM
    {
        /// <summary>
        /// Length is taken from this array, so WriteWAV reads rightData at every index below it and
        /// needs it to be at least as long.
        /// </summary>
        public float[] leftData;
        public float[] rightData;

        /// <summary>
        /// Bytes of sample data: bitsPerSample / 4 is the frame size for two channels. E.g. 16 bits
        /// give 4 bytes, so 1000 frames take 4000 bytes.
        /// </summary>
        int Size => bitsPerSample / 4 * Length;
        public override int Length => leftData.Length;


        /// <summary>
        /// Both arrays are stored as given, not copied.
        /// </summary>
        public StereoAudio(int samplesPerSec, short bitsPerSample, float[] left, float[] right) : base(samplesPerSec, bitsPerSample)
        {
            leftData = left;
            rightData = right;
        }
        public void ReSample(int fs)
        {
            leftData = VSMath.ReSample(leftData, samplesPerSec, fs, 4);
            rightData = VSMath.ReSample(rightData, samplesPerSec, fs, 4);
        }
        /// <summary>
        /// Returns null unless the file declares exactly two channels, a non-zero frame size and a
        /// data size that fits in the rest of the file. A missing fmt or data tag throws at the end
        /// of the stream and also gives null.
        /// </summary>
        public static StereoAudio ReadWAV(string filePath)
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
                        if (binReader.ReadInt16() != 2) {  return null;  }//不是双通道
                        int SampleRate = binReader.ReadInt32();
                        binReader.ReadBytes(6);
                        short bitsPerSample = binReader.ReadInt16();
                        while (!((binReader.ReadByte() == 'd') && (Encoding.UTF8.GetString(binReader.ReadBytes(3)) == "ata"))) ;

                        // Frame size in bytes for both channels together, e.g. 2 for 8-bit and 8
                        // for 32-bit. The data size divided by it gives the frames per channel.
                        int frameBytes = bitsPerSample / 4;
                        if (frameBytes <= 0) { return null; }
                        int count = binReader.ReadInt32() / frameBytes;
                        if (count < 0 || count > (fs.Length - fs.Position) / frameBytes) { return null; }
                        float[] left = new float[count], right = new float[count];
                        if (bitsPerSample == 8)
                        {
                            // Frames are interleaved, so each pass reads left then right. 8-bit
                            // bytes are unsigned, so byte 0 becomes -32768 and 128 becomes 0.
                            for (int j = 0; j < count; j++)
                            {
                                left[j] = (binReader.ReadByte() - 128) * 256;
                                right[j] = (binReader.ReadByte() - 128) * 256;
                            }
                        }
                        else if (bitsPerSample == 16)
                        {
                            for (int j = 0; j < count; j++)
                            {
                                left[j] = binReader.ReadInt16();
                                right[j] = binReader.ReadInt16();
                            }
                        }
                        else if (bitsPerSample == 32)
                        {
                            // Tag 1 marks integer PCM, which is divided by 65536 to fit the 16-bit
                            // scale; any other tag is read as float and scaled by
                            // PCM.Max16BitData.
                            if (AudioFormat == 1)
                            {
                                for (int j = 0; j < count; j++)
                                {
                                    left[j] = binReader.ReadInt32() / 65536f;
                                    right[j] = binReader.ReadInt32() / 65536f;
                                }
                            }
                            else
                            {
                                for (int j = 0; j < count; j++)
                                {
                                    left[j] = binReader.ReadSingle() * PCM.Max16BitData;
                                    right[j] = binReader.ReadSingle() * PCM.Max16BitData;
                                }
                            }
                        }
                        return new StereoAudio(SampleRate, bitsPerSample, left, right);
                    }
                }
            }
            catch { return null; }
        }
        public override void WriteWAV(string filePath)
        {
            if (filePath == "") { return; }
            using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter binWriter = new BinaryWriter(fs, Encoding.UTF8))
                {
                    binWriter.Write(Encoding.UTF8.GetBytes("RIFF"));//ChunkID
                    // 36 covers the WAVE tag, the fmt chunk and the data chunk header, so 1000
                    // 16-bit frames give a RIFF size of 4036.
                    binWriter.Write(Size + 36);//ChunkSize
                    binWriter.Write(Encoding.UTF8.GetBytes("WAVE"));//Format
                    binWriter.Write(Encoding.UTF8.GetBytes("fmt "));//Subchunk1ID
                    binWriter.Write(16);//Subchunk1Size
                    // 32-bit samples are written as IEEE floats (tag 3) on -1..1, the rest as integer PCM.
                    binWriter.Write((short)(bitsPerSample == 32 ? 3 : 1));//AudioFormat
                    binWriter.Write((short)2);//NumChannels
                    binWriter.Write(samplesPerSec);//SampleRate
                    // Two channels double the bytes per second, e.g. 44100 × 16 / 4 = 176400.
                    binWriter.Write(samplesPerSec * bitsPerSample / 4);//ByteRate
                    binWriter.Write((short)(bitsPerSample / 4));//BlockAlign
                    binWriter.Write(bitsPerSample);//BitsPerSample
                    binWriter.Write(Encoding.UTF8.GetBytes("data"));//Subchunk2ID
                    binWriter.Write(Size);//Subchunk2Size
                    if (bitsPerSample == 16)
                    {
                        // Left is written before right in each frame, the order ReadWAV reads them
                        // in.
                        for (int i = 0; i < Length; i++) { binWriter.Write((short)leftData[i]); binWriter.Write((short)rightData[i]); }
                    }
                    else if (bitsPerSample == 32)
                    {
                        for (int i = 0; i < Length; i++) { binWriter.Write(leftData[i] / PCM.Max16BitData); binWriter.Write(rightData[i] / PCM.Max16BitData); }
                    }
                    else if (bitsPerSample == 8)
                    {
                        // Reverses the 8-bit read for both channels: -32768 becomes 0 and 0
                        // becomes 128.
                        for (int i = 0; i < Length; i++) { binWriter.Write((byte)(leftData[i] / 256 + 128)); binWriter.Write((byte)(rightData[i] / 256 + 128)); }
                    }
                }
            }
        }
    }
}
