/*
 * Base type for loaded PCM audio that holds the sample rate and bit depth, with static helpers
 * that read WAV headers and write stereo WAV files. Each reader skips the 12-byte RIFF header and
 * scans byte by byte for the fmt chunk, and where needed the data chunk. It then reads fields at
 * fixed offsets from the fmt tag. ReadWAV reads only the channel count and hands the path to
 * MonoAudio or StereoAudio, which open the file again.
 */
using System;
using System.IO;
using System.Text;

namespace BrabeVia {
    public abstract class PCM {
        /// <summary>
        /// Full scale of 16-bit samples; sample data here is kept on that scale, and dividing by
        /// this maps it to -1..1.
        /// </summary>
        public const int Max16BitData = 32768;

        protected int samplesPerSec;
        protected short bitsPerSample;

        public abstract int Length { get; }

        public abstract void WriteWAV(string filePath);

        public int SamplesPerSec => samplesPerSec;

        public short BitsPerSample => bitsPerSample;

        /// <summary>
        /// Divides in floating point, so a clip shorter than a second does not truncate to zero.
        /// </summary>
        public float Time => (float)Length / samplesPerSec;

        public PCM(int samplesPerSec, short bitsPerSample) {
            this.samplesPerSec = samplesPerSec;
            this.bitsPerSample = bitsPerSample;
        }

        /// <summary>
        /// 读取音频，按声道数返回单声道或双声道音频
        /// </summary>
        public static PCM ReadWAV(string filePath) {
            byte[] b12 = new byte[12];
            byte[] b1 = new byte[1];
            byte[] b3 = new byte[3];
            byte[] b4 = new byte[4];

            using (FileStream aFile = new FileStream(filePath, FileMode.Open, FileAccess.Read)) {
                using (BinaryReader aReader = new BinaryReader(aFile, Encoding.UTF8)) {
                    aReader.Read(b12, 0, 12);

                    //循环查找标志为fmt的块
                    while (true) {
                        // If fmt is never found, the scan ends when ReadByte throws
                        // EndOfStreamException at the end of the file.
                        b1[0] = aReader.ReadByte();
                        //找到了f字头
                        if (Encoding.UTF8.GetString(b1) == "f") {
                            aReader.Read(b3, 0, 3);
                            //找到fmt
                            if (Encoding.UTF8.GetString(b3) == "mt ") {
                                break;
                            }
                        }
                    }

                    //获取fmt块剩下数据长度
                    aReader.Read(b4, 0, 4);
                    // The chunk size field; the buffer it sizes is only used to take the two
                    // format-tag bytes.
                    byte[] fmtLengthByteArray = new byte[BitConverter.ToInt32(b4, 0)];
                    // Skips the format tag to reach the channel field, whatever the fmt chunk's size.
                    aReader.Read(fmtLengthByteArray, 0, 2);

                    //通道数
                    int channels = aReader.ReadInt16();
                    // Only mono and stereo are handled; any other channel count returns null.
                    switch (channels) {
                        case 1:
                            return MonoAudio.ReadWAV(filePath);  //单声道
                        case 2:
                            return StereoAudio.ReadWAV(filePath);  //双声道
                        default:
                            return null;
                    }
                }
            }
        }

        /// <summary>
        /// Duration in seconds from the data chunk size. After fmt, 6 bytes skip the chunk size and
        /// format tag, and after the rate 6 more skip byte rate and block align. Example: 176400
        /// data bytes at 16 bits, 2 channels and 44100 Hz gives 176400 / 2 / 2 / 44100 = 1 second,
        /// with integer division until the rate.
        /// </summary>
        public static float GetTime(string filePath) {
            using (FileStream aFile = new FileStream(filePath, FileMode.Open, FileAccess.Read)) {
                using (BinaryReader aReader = new BinaryReader(aFile, Encoding.UTF8)) {
                    aReader.ReadBytes(12);
                    do {
                    } while (aReader.ReadByte() != 'f' ||
                             Encoding.UTF8.GetString(aReader.ReadBytes(3)) != "mt ");
                    aReader.ReadBytes(6);
                    short ChannelNum = aReader.ReadInt16();
                    int samplesPerSec = aReader.ReadInt32(); //采样率
                    aReader.ReadBytes(6);
                    short bitsPerSample = aReader.ReadInt16(); //采样bit
                    do {
                    } while (aReader.ReadByte() != 'd' ||
                             Encoding.UTF8.GetString(aReader.ReadBytes(3)) != "ata");
                    int Count = aReader.ReadInt32();
                    return Count / (bitsPerSample / 8) / ChannelNum / (float)samplesPerSec;
                }
            }
        }

        /// <summary>
        /// Same walk as GetTime, returning samples per channel and passing the rate out; the
        /// GetTime example gives 44100 here.
        /// </summary>
        public static int GetCount(string filePath, out int samplesPerSec) {
            using (FileStream aFile = new FileStream(filePath, FileMode.Open, FileAccess.Read)) {
                using (BinaryReader aReader = new BinaryReader(aFile, Encoding.UTF8)) {
                    aReader.ReadBytes(12);
                    do {
                    } while (aReader.ReadByte() != 'f' ||
                             Encoding.UTF8.GetString(aReader.ReadBytes(3)) != "mt ");
                    aReader.ReadBytes(6);
                    short ChannelNum = aReader.ReadInt16();
                    samplesPerSec = aReader.ReadInt32(); //采样率
                    aReader.ReadBytes(6);
                    short bitsPerSample = aReader.ReadInt16(); //采样bit
                    do {
                    } while (aReader.ReadByte() != 'd' ||
                             Encoding.UTF8.GetString(aReader.ReadBytes(3)) != "ata");
                    return aReader.ReadInt32() / (bitsPerSample / 8) / ChannelNum;
                }
            }
        }

        /// <summary>
        /// Reads only the channel field, the same one ReadWAV switches on.
        /// </summary>
        public static short GetChannels(string filePath) {
            using (FileStream aFile = new FileStream(filePath, FileMode.Open, FileAccess.Read)) {
                using (BinaryReader aReader = new BinaryReader(aFile, Encoding.UTF8)) {
                    aReader.ReadBytes(12);
                    do {
                    } while (aReader.ReadByte() != 'f' ||
                             Encoding.UTF8.GetString(aReader.ReadBytes(3)) != "mt ");
                    aReader.ReadBytes(6);
                    return aReader.ReadInt16();
                }
            }
        }

        /// <summary>
        /// Writes a 44-byte header, then the samples of data in order under a two-channel header,
        /// so data must already hold the channels interleaved. The RIFF size is DataSize + 36,
        /// which covers the WAVE tag, the 24-byte fmt chunk and the 8-byte data header. An empty
        /// path writes nothing.
        /// </summary>
        public static void WriteStereoWAV(float[] data, int samplesPerSec, short bitsPerSample, string filePath) {
            if (filePath == "") {
                return;
            }

            int DataSize = bitsPerSample / 8 * data.Length;
            using (FileStream aFile = new FileStream(filePath, FileMode.Create, FileAccess.Write)) {
                using (BinaryWriter aWriter = new BinaryWriter(aFile, Encoding.UTF8)) {
                    aWriter.Write(Encoding.UTF8.GetBytes("RIFF")); //表示放置资源交换文件标志
                    aWriter.Write(DataSize + 36); //表示文件大小
                    aWriter.Write(Encoding.UTF8.GetBytes("WAVE")); //表示wav文件格式
                    aWriter.Write(Encoding.UTF8.GetBytes("fmt ")); //文件格式块
                    aWriter.Write(16); //此块中的字节数
                    // 32-bit samples are written as IEEE floats (tag 3) on -1..1, the rest as integer PCM.
                    aWriter.Write((short) (bitsPerSample == 32 ? 3 : 1)); //编码方式
                    aWriter.Write((short) 2); //声道数
                    aWriter.Write(samplesPerSec); //采样频率
                    // For 44100 Hz at 16 bits this gives 176400 bytes per second and a 4-byte
                    // block.
                    aWriter.Write(samplesPerSec * 2 * bitsPerSample / 8); //波形数据传输速率
                    aWriter.Write((short) (2 * bitsPerSample / 8)); //数据调整数
                    aWriter.Write(bitsPerSample); //样本数据位数
                    aWriter.Write(Encoding.UTF8.GetBytes("data")); //数据块标记字符
                    aWriter.Write(DataSize); //采样数据总数
                    // Input samples are on the 16-bit scale whatever the output depth.
                    if (bitsPerSample == 16) {
                        for (int i = 0; i < data.Length; i++) {
                            // A mixdown's sum can pass the short range: it clips there rather
                            // than wrapping round.
                            aWriter.Write((short) Math.Max(short.MinValue, Math.Min(short.MaxValue, data[i])));
                        }
                    } else if (bitsPerSample == 32) {
                        for (int i = 0; i < data.Length; i++) {
                            // Example: 16384 becomes 0.5.
                            aWriter.Write(data[i] / Max16BitData);
                        }
                    } else if (bitsPerSample == 8) {
                        // Example: 16384 gives 16384 / 256 + 128 = 192.
                        for (int i = 0; i < data.Length; i++) {
                            // Unsigned, centred on 128 (one step per 256 of the 16-bit scale), clipped like 16-bit.
                            aWriter.Write((byte) Math.Max(0, Math.Min(255, data[i] / 256 + 128)));
                        }
                    }
                }
            }
        }
    }
}
