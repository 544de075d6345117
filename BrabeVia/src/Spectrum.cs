/*
 * Stores an STFT magnitude spectrogram as a binary file of bytes and reads it back. The file holds
 * the bin count and the frame count as 32-bit integers, followed by one byte per bin for each
 * frame in frame order. Read takes the bin count from the file header rather than from the
 * constant.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace BrabeVia
{
    public static class Spectrum
    {
        const int halfWinLen = 512;
        public static byte[,] Write(List<Complex[]> stft, string filePath)
        {
            using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter sw = new BinaryWriter(fs, Encoding.UTF8))
                {
                    //写入我们stft的窗长度，因为后面读取的时候需要靠这个分割我们的数组
                    sw.Write(halfWinLen);
                    //写入帧数
                    sw.Write(stft.Count);
                    // Each frame must have at least 513 elements, because bin 0 is skipped and
                    // bins 1 to 512 fill columns 0 to 511.
                    byte[,] write = new byte[stft.Count, halfWinLen];
                    float lim = VSMath.maxSin / PCM.Max16BitData;
                    //小于窗长度的一半（因为有一半是和另一半对称的，只需要记录一半即可）
                    for (int i = 0; i < stft.Count; i++)
                        for (int j = 1; j <= halfWinLen; j++)
                        {
                            // The level is -32 times log10 of the scaled magnitude, clamped to
                            // 0..255 and truncated: a scaled magnitude of 0.1 gives 32, and one of
                            // 1 or more gives 0.
                            var level = (byte)VSMath.LimitRange(-Mathf.Log10(stft[i][j].Norm * lim) * 32, 0f, 255f);
                            //倒谱图(分贝)
                            sw.Write(level);
                            write[i, j - 1] = level;
                        }
                    return write;
                }
            }
        }
        public static byte[,] Read(string filePath)
        {
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader sr = new BinaryReader(fs, Encoding.UTF8))
                {
                    // This local shadows the constant, so files written with any bin count are
                    // read at their own width.
                    int halfWinLen = sr.ReadInt32();
                    int count = sr.ReadInt32();
                    byte[,] read = new byte[count, halfWinLen];
                    for (int i = 0; i < count; i++)
                    {
                        for (int j = 0; j < halfWinLen; j++)
                        {
                            read[i, j] = sr.ReadByte();
                        }
                    }
                    return read;
                }
            }
        }
    }
}
