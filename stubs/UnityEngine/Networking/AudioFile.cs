// Stand-in for the game engine (UnityEngine.Networking): decoding of local WAV (PCM 8/16/24/32, float) and MP3 (NLayer) files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NLayer;

namespace UnityEngine.Networking
{
    internal static class AudioFile
    {
        /// <summary>A clip named after the file.</summary>
        internal static AudioClip Read(string path, AudioType type)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            // Any type other than MPEG is read as WAV here, so an OGGVORBIS request hits the RIFF
            // check and throws in this stub, whereas Unity decodes Ogg Vorbis clips.
            return type == AudioType.MPEG ? ReadMP3(path, name) : ReadWAV(path, name);
        }

        private static AudioClip ReadMP3(string path, string name)
        {
            using (MpegFile mpeg = new MpegFile(path))
            {
                List<float> all = new List<float>();
                float[] buffer = new float[4096 * Math.Max(1, mpeg.Channels)];
                int read;
                while ((read = mpeg.ReadSamples(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < read; i++)
                    {
                        all.Add(buffer[i]);
                    }
                }
                int channels = Math.Max(1, mpeg.Channels);
                AudioClip clip = AudioClip.Create(name, all.Count / channels, channels, mpeg.SampleRate, false);
                clip.SetData(all.ToArray(), 0);
                return clip;
            }
        }

        private static AudioClip ReadWAV(string path, string name)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
                {
                    throw new InvalidDataException("Not a RIFF file: " + path);
                }
                reader.ReadInt32();
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE")
                {
                    throw new InvalidDataException("Not a WAVE file: " + path);
                }
                int format = 0, channels = 0, rate = 0, bits = 0;
                byte[] data = null;
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    int size = reader.ReadInt32();
                    long next = reader.BaseStream.Position + size + (size & 1);
                    if (id == "fmt ")
                    {
                        format = reader.ReadUInt16();
                        channels = reader.ReadUInt16();
                        rate = reader.ReadInt32();
                        reader.ReadInt32();
                        reader.ReadUInt16();
                        bits = reader.ReadUInt16();
                        if (format == 0xFFFE && size >= 40)
                        {
                            reader.ReadBytes(8);
                            format = reader.ReadUInt16();
                        }
                    }
                    else if (id == "data")
                    {
                        long available = reader.BaseStream.Length - reader.BaseStream.Position;
                        data = reader.ReadBytes((int)Math.Min(size < 0 ? available : size, available));
                    }
                    if (next > reader.BaseStream.Length)
                    {
                        break;
                    }
                    reader.BaseStream.Position = next;
                }
                if (data == null || channels <= 0 || rate <= 0 || (format != 1 && format != 3))
                {
                    throw new InvalidDataException("Unsupported or broken WAV file: " + path);
                }
                int bytes = bits / 8;
                int count = data.Length / bytes;
                float[] samples = new float[count - count % channels];
                for (int i = 0; i < samples.Length; i++)
                {
                    int o = i * bytes;
                    if (format == 3 && bits == 32)
                    {
                        samples[i] = BitConverter.ToSingle(data, o);
                    }
                    else if (format == 3 && bits == 64)
                    {
                        samples[i] = (float)BitConverter.ToDouble(data, o);
                    }
                    else if (bits == 8)
                    {
                        samples[i] = (data[o] - 128) / 128f;
                    }
                    else if (bits == 16)
                    {
                        samples[i] = BitConverter.ToInt16(data, o) / 32768f;
                    }
                    else if (bits == 24)
                    {
                        samples[i] = ((data[o] << 8 | data[o + 1] << 16 | data[o + 2] << 24) >> 8) / 8388608f;
                    }
                    else if (bits == 32)
                    {
                        samples[i] = BitConverter.ToInt32(data, o) / 2147483648f;
                    }
                    else
                    {
                        throw new InvalidDataException("Unsupported WAV sample size " + bits + ": " + path);
                    }
                }
                AudioClip clip = AudioClip.Create(name, samples.Length / channels, channels, rate, false);
                clip.SetData(samples, 0);
                return clip;
            }
        }
    }
}
