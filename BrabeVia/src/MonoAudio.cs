/*
 * Keeps one channel of samples in a float array and moves it to and from WAV files. Samples from
 * 8, 16 and 32-bit WAV data and from decoded MP3 data are all brought to a 16-bit integer scale.
 * Read picks a reader from the file extension, and ReadWAV parses the header and samples straight
 * from the file. ReadMP3 steps the LoadMusic coroutine to its end, and LoadMusic leaves the
 * decoded clip in the static Result field. Because Result is static, every call shares it, and
 * what is read belongs to whichever load ran last. WriteWAV emits a 44-byte header followed by the
 * samples at the instance's bit depth.
 */
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace BrabeVia
{
    /// <summary>
    /// Mono samples in a fixed array, loaded from WAV or, through the engine's audio loader, from MP3.
    /// </summary>
    public class MonoAudio : PCM
    {
        /// <summary>
        /// The samples, one per position; Length, Size and WriteWAV read it directly, and ReSample
        /// replaces the whole array.
        /// </summary>
        public float[] data;
        /// <summary>
        /// Hand-off slot between LoadMusic and ReadMP3: LoadMusic writes the decoded clip here and
        /// ReadMP3 reads it once the coroutine has finished. It can hold a StereoAudio as well as a
        /// MonoAudio.
        /// </summary>
        static PCM Result;
        public override int Length => data.Length;
        /// <summary>
        /// Byte count of the data chunk, samples times bytes per sample; e.g. 1000 samples at 16
        /// bits give 2000 bytes.
        /// </summary>
        int Size => data.Length * BitsPerSample / 8;

        /// <summary>
        /// Defaults to 44100 samples per second and 16 bits; the array is stored as given, not
        /// copied.
        /// </summary>
        public MonoAudio(float[] data) : base(44100, 16)
        {
            this.data = data;
        }
        public MonoAudio(int samplesPerSec, short bitsPerSample, float[] data) : base(samplesPerSec, bitsPerSample)
        {
            this.data = data;
        }
        /// <summary>
        /// Replaces data with what VSMath.ReSample returns for the current rate samplesPerSec and
        /// the target rate fs.
        /// </summary>
        public void ReSample(int fs)
        {
            data = VSMath.ReSample(data, samplesPerSec, fs, 4);
        }
        /// <summary>
        /// Returns null when the file is missing or its extension is neither .wav nor .mp3. The
        /// comparison is case-sensitive, so a name ending in .WAV also gives null.
        /// </summary>
        public static MonoAudio Read(string path, MonoBehaviour monoBehaviour)
        {
            if (File.Exists(path))
            {
                FileInfo file = new FileInfo(path);
                if (file.Extension == ".wav") return ReadWAV(path);
                else if (file.Extension == ".mp3") return ReadMP3(path, monoBehaviour);
                else return null;
            }
            else return null;
        }
        /// <summary>
        /// An exception thrown inside the coroutine, such as while decoding the clip, comes out of
        /// MoveNext and is turned into null by the catch.
        /// </summary>
        public static MonoAudio ReadMP3(string filePath, MonoBehaviour monoBehaviour)
        {
            try
            {
                // The loader is stepped to its end here, waiting for the file request it yields,
                // so Result holds this file and not the one read before it.
                IEnumerator load = LoadMusic(filePath);
                while (load.MoveNext())
                {
                    while (load.Current is AsyncOperation operation && !operation.isDone) ;
                }
                // A two-channel MP3 leaves a StereoAudio in Result, which the as cast turns into
                // null, so only one-channel files come back from here.
                return Result as MonoAudio;
            }
            catch { return null; }
        }
        /// <summary>
        /// Returns null when the fmt or data tag is missing, the channel count is not one, the
        /// sample width is under one byte, or the declared data size is larger than what is left of
        /// the file; each of these either returns null or throws into the catch.
        /// </summary>
        public static MonoAudio ReadWAV(string filePath)
        {
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader binReader = new BinaryReader(fs, Encoding.UTF8))
                    {
                        // Skips the RIFF tag, its size and the WAVE tag, then scans for the fmt
                        // tag. If no such tag appears, reading past the end throws and the catch
                        // gives null.
                        binReader.ReadBytes(12);
                        while (!((binReader.ReadByte() == 'f') && (Encoding.UTF8.GetString(binReader.ReadBytes(3)) == "mt "))) ;
                        // Skips the fmt chunk size; the format tag, channel count and rate follow
                        // in that order.
                        binReader.ReadBytes(4);
                        short AudioFormat = binReader.ReadInt16();
                        if (binReader.ReadInt16() != 1) { return null; }//不是单通道
                        int SampleRate = binReader.ReadInt32();
                        // Six bytes: the four-byte byte rate and the two-byte block align, which
                        // WriteWAV computes again from the rate and depth.
                        binReader.ReadBytes(6);
                        short bitsPerSample = binReader.ReadInt16();
                        while (!((binReader.ReadByte() == 'd') && (Encoding.UTF8.GetString(binReader.ReadBytes(3)) == "ata"))) ;

                        // Bytes per sample; depths under 8 bits give zero and are refused by the
                        // next line.
                        int sampleBytes = bitsPerSample / 8;
                        if (sampleBytes <= 0) { return null; }
                        int count = binReader.ReadInt32() / sampleBytes;
                        // Bounds the declared data size by the bytes actually left, so a corrupt
                        // size cannot allocate more than the file can fill; e.g. a size of 4000 at
                        // 16 bits gives 2000 samples and needs 4000 remaining bytes.
                        if (count < 0 || count > (fs.Length - fs.Position) / sampleBytes) { return null; }
                        float[] data = new float[count];
                        if (bitsPerSample == 16)
                        {
                            // 16-bit values are kept as read, so this depth sets the scale the
                            // other depths are mapped onto.
                            for (int j = 0; j < count; j++) { data[j] = binReader.ReadInt16(); }
                        }
                        else if (bitsPerSample == 32)
                        {
                            // Format tag 1 means integer PCM: dividing by 65536 moves the 32-bit
                            // range onto the 16-bit one, e.g. 65536 becomes 1. Any other tag is
                            // read as a float and scaled by PCM.Max16BitData.
                            if (AudioFormat == 1) { for (int j = 0; j < count; j++) { data[j] = binReader.ReadInt32() / 65536f; } }
                            else { for (int j = 0; j < count; j++) { data[j] = binReader.ReadSingle() * PCM.Max16BitData; } }
                        }
                        else if (bitsPerSample == 8)
                        {
                            // 8-bit WAV samples are unsigned: byte 0 becomes -32768, 128 becomes 0
                            // and 255 becomes 32512.
                            for (int j = 0; j < count; j++) { data[j] = (binReader.ReadByte() - 128) * 256; }
                        }
                        return new MonoAudio(SampleRate, bitsPerSample, data);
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
                    // The RIFF size counts everything after this field: 36 bytes for the WAVE tag,
                    // the fmt chunk and the data chunk header, plus the sample bytes, e.g. 2036
                    // for 1000 16-bit samples.
                    binWriter.Write(Size + 36);//ChunkSize
                    binWriter.Write(Encoding.UTF8.GetBytes("WAVE"));//Format
                    binWriter.Write(Encoding.UTF8.GetBytes("fmt "));//Subchunk1ID
                    binWriter.Write(16);//Subchunk1Size
                    // 32-bit samples are written as IEEE floats (tag 3) on -1..1, the rest as integer PCM.
                    binWriter.Write((short)(bitsPerSample == 32 ? 3 : 1));//AudioFormat
                    binWriter.Write((short)1);//NumChannels
                    binWriter.Write(samplesPerSec);//SampleRate
                    // Bytes per second for one channel, e.g. 44100 × 16 / 8 = 88200.
                    binWriter.Write(samplesPerSec * bitsPerSample / 8);//ByteRate
                    binWriter.Write((short)(bitsPerSample / 8));//BlockAlign
                    binWriter.Write(bitsPerSample);//BitsPerSample
                    binWriter.Write(Encoding.UTF8.GetBytes("data"));//Subchunk2ID
                    binWriter.Write(Size);//Subchunk2Size
                    if (bitsPerSample == 16)
                    {
                        // Casting to short drops any fractional part, e.g. 1.7 becomes 1.
                        for (int i = 0; i < Length; i++) { binWriter.Write((short)data[i]); }
                    }
                    else if (bitsPerSample == 32)
                    {
                        // Dividing by PCM.Max16BitData undoes the scaling applied on read, giving
                        // the float values that the tag-3 header declares.
                        for (int i = 0; i < Length; i++) { binWriter.Write(data[i] / PCM.Max16BitData); }
                    }
                    else if (bitsPerSample == 8)
                    {
                        // Inverse of the 8-bit read: -32768 becomes 0 and 0 becomes 128.
                        for (int i = 0; i < Length; i++) { binWriter.Write((byte)(data[i] / 256 + 128)); }
                    }
                }
            }
        }
        /// <summary>
        /// Coroutine that decodes the file through the engine's audio request and stores the
        /// outcome in Result. ReadMP3 drives it, so it must run to its end before Result is read.
        /// </summary>
        static IEnumerator LoadMusic(string filepath)
        {
            using (UnityWebRequest uwr = UnityWebRequestMultimedia.GetAudioClip(filepath, AudioType.MPEG))
            {
                yield return uwr.SendWebRequest();
                // A failed request sets Result to null, which ReadMP3 then returns.
                if (uwr.isNetworkError) { Result = null; }
                else
                {
                    AudioClip myClip = DownloadHandlerAudioClip.GetContent(uwr);
                    switch (myClip.channels)
                    {
                        case 1:
                            {
                                float[] clipData = new float[myClip.samples];
                                myClip.GetData(clipData, 0);
                                // Clip data arrives as floats; scaling by PCM.Max16BitData puts it
                                // on the same scale ReadWAV produces.
                                for (int i = 0; i < clipData.Length; i++) { clipData[i] *= PCM.Max16BitData; }
                                Result = new MonoAudio(myClip.frequency, 16, clipData);
                                break;
                            }
                        case 2:
                            {
                                float[] clipData = new float[myClip.samples * 2];
                                myClip.GetData(clipData, 0);
                                // The buffer is interleaved: one left and one right value per
                                // sample frame.
                                int len = myClip.samples;
                                float[] leftdata = new float[len];
                                float[] rightdata = new float[len];
                                for (int i = 0; i < len; i++)
                                {
                                    leftdata[i] = clipData[2 * i] * PCM.Max16BitData;
                                    rightdata[i] = clipData[2 * i + 1] * PCM.Max16BitData;
                                }
                                Result = new StereoAudio(myClip.frequency, 16, leftdata, rightdata);
                                break;
                            }
                    }
                }
            }
        }
    }
}
