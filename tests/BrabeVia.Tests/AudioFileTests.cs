/*
 * Round-trips WAV files through the program's writers and readers and checks the samples and
 * header bytes they leave. Each test writes to a fresh temp path and reads the file back with the
 * mono, stereo and generic readers. A reader given a file with the other channel count returns
 * null rather than the wrong layout. WriteWav builds a header by hand so that 8-bit and 32-bit
 * integer or float files can be fed to the readers. The last test checks how an all-silent
 * spectrum frame is stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace BrabeVia.Tests
{
    // WAV files as the jobs write them (track exports and the mixdown, 16-bit) and read them
    // (audio clips, recordings of the voice-bank tools: any common depth, on the 16-bit scale).
    public class AudioFileTests
    {
        /// <summary>
        /// A GUID in the name gives each call its own file, so the files written within a test
        /// never overwrite one another.
        /// </summary>
        static string TempWav() => Path.Combine(Path.GetTempPath(), "audio-" + Guid.NewGuid().ToString("N") + ".wav");

        /// <summary>
        /// Reads the standard RIFF/WAVE header fields at their fixed offsets and assumes 2 bytes
        /// per sample. The field at offset 4 is the RIFF size, which excludes the 8 bytes of "RIFF"
        /// and the size field itself.
        /// </summary>
        static void AssertHeader(string path, short channels, int samplesPerSec)
        {
            byte[] b = File.ReadAllBytes(path);
            Assert.Equal(channels, BitConverter.ToInt16(b, 22));
            Assert.Equal(samplesPerSec * channels * 2, BitConverter.ToInt32(b, 28)); // ByteRate
            Assert.Equal(channels * 2, BitConverter.ToInt16(b, 32));                 // BlockAlign
            Assert.Equal(b.Length - 8, BitConverter.ToInt32(b, 4));
        }

        [Fact]
        public void SixteenBitFilesRoundTripThroughTheReaders()
        {
            // Both ends of the 16-bit range are included, so a round trip that was off by one step
            // or wrapped around would fail.
            float[] left = { 0, 1000, -32768, 32767, -1 };
            float[] right = { 5, -5, 20000, -20000, 0 };

            string mono = TempWav();
            new MonoAudio(22050, 16, left).WriteWAV(mono);
            AssertHeader(mono, 1, 22050);
            MonoAudio monoAudio = MonoAudio.ReadWAV(mono);
            Assert.Equal(left, monoAudio.data);
            Assert.Equal(22050, monoAudio.SamplesPerSec);
            Assert.Equal(left, MonoStream.ReadWAV(mono).Data);
            Assert.Equal(5, PCM.GetCount(mono, out int samplesPerSec));
            Assert.Equal(22050, samplesPerSec);
            // GetTime is the sample count divided by the rate: 5 / 22050 s.
            Assert.Equal(5 / 22050f, PCM.GetTime(mono), 1e-6);
            Assert.Null(StereoAudio.ReadWAV(mono));

            // A stereo track export, and the project mixdown (interleaved data).
            string stereo = TempWav(), mix = TempWav();
            new StereoAudio(44100, 16, left, right).WriteWAV(stereo);
            float[] interleaved = new float[10];
            // Interleaved order is left, right for each frame: {L0, R0, L1, R1, ...}.
            for (int i = 0; i < 5; i++) { interleaved[2 * i] = left[i]; interleaved[2 * i + 1] = right[i]; }
            PCM.WriteStereoWAV(interleaved, 44100, 16, mix);
            string stream = TempWav();
            new StereoStream(44100, 16, new List<float>(left), new List<float>(right)).WriteWAV(stream);
            foreach (string path in new[] { mix, stereo, stream })
            {
                StereoAudio audio = StereoAudio.ReadWAV(path);
                Assert.Equal(left, audio.leftData);
                Assert.Equal(right, audio.rightData);
                Assert.Equal(5, PCM.GetCount(path, out samplesPerSec));
                Assert.Null(MonoAudio.ReadWAV(path));
                Assert.Null(MonoStream.ReadWAV(path));
                AssertHeader(path, 2, 44100);
            }

            // A mixdown louder than the file clips instead of wrapping round.
            PCM.WriteStereoWAV(new float[] { 40000, -40000, 32767.5f, -5 }, 44100, 16, mix);
            StereoAudio loud = StereoAudio.ReadWAV(mix);
            Assert.Equal(new float[] { 32767, 32767 }, loud.leftData);
            Assert.Equal(new float[] { -32768, -5 }, loud.rightData);
        }

        /// <summary>
        /// Writes a 44-byte header: the RIFF size is 36 + data length, the fmt chunk is 16 bytes,
        /// and the format tag is 1 for integer PCM or 3 for IEEE float. The byte rate and block
        /// align are computed from the given depth.
        /// </summary>
        static string WriteWav(short tag, short channels, short bits, byte[] data)
        {
            string path = TempWav();
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write("RIFF".ToCharArray()); w.Write(36 + data.Length); w.Write("WAVEfmt ".ToCharArray());
                w.Write(16); w.Write(tag); w.Write(channels); w.Write(44100);
                w.Write(44100 * channels * bits / 8); w.Write((short)(channels * bits / 8)); w.Write(bits);
                w.Write("data".ToCharArray()); w.Write(data.Length); w.Write(data);
            }
            return path;
        }

        // Samples of other depths land on the same ±32768 scale as 16-bit ones.
        [Theory]
        [InlineData(1, 8, new byte[] { 0, 128, 255 }, new float[] { -32768, 0, 32512 })]
        [InlineData(1, 32, new byte[] { 0, 0, 0, 0x40, 0, 0, 0, 0x80 }, new float[] { 16384, -32768 })]
        [InlineData(3, 32, new byte[] { 0, 0, 0, 0x3F, 0, 0, 0x80, 0xBF }, new float[] { 16384, -32768 })]
        public void OtherDepthsAreReadOnTheSixteenBitScale(int tag, int bits, byte[] samples, float[] expected)
        {
            string mono = WriteWav((short)tag, 1, (short)bits, samples);
            Assert.Equal(expected, MonoAudio.ReadWAV(mono).data);
            Assert.Equal(expected, MonoStream.ReadWAV(mono).Data);

            // Copies each sample into both halves of its stereo frame, so frame i holds the same
            // bytes at offsets 2*i*size and (2*i+1)*size. Each channel should then read as the
            // mono file did.
            int size = bits / 8;
            byte[] frames = new byte[samples.Length * 2];
            for (int i = 0; i < samples.Length / size; i++)
            {
                Array.Copy(samples, i * size, frames, 2 * i * size, size);
                Array.Copy(samples, i * size, frames, (2 * i + 1) * size, size);
            }
            string path = WriteWav((short)tag, 2, (short)bits, frames);
            StereoAudio stereo = StereoAudio.ReadWAV(path);
            StereoStream stream = StereoStream.ReadWAV(path);
            Assert.Equal(expected, stereo.leftData);
            Assert.Equal(expected, stereo.rightData);
            Assert.Equal(expected, stream.leftData);
            Assert.Equal(expected, stream.rightData);

            // Written back at the same depth by each writer, the file reads back the same samples.
            PCM.WriteStereoWAV(expected.SelectMany(v => new[] { v, v }).ToArray(), 44100, (short)bits, path);
            Assert.Equal(expected, StereoAudio.ReadWAV(path).rightData);
            // PCM.ReadWAV picks the type by channel count, as the cast below shows. A mono file
            // therefore comes back as MonoAudio even when MonoStream wrote it.
            foreach (PCM pcm in new PCM[] { MonoAudio.ReadWAV(mono), MonoStream.ReadWAV(mono), stereo, stream })
            {
                pcm.WriteWAV(path);
                PCM back = PCM.ReadWAV(path);
                Assert.Equal(expected, back is StereoAudio s ? s.rightData : ((MonoAudio)back).data);
            }
        }

        [Fact]
        public void TheChannelCountPicksTheReaderAndAFileWithoutFmtIsRefused()
        {
            // An 18-byte fmt chunk (with its cbSize field) is read like a 16-byte one.
            string path = TempWav();
            new MonoAudio(22050, 16, new float[] { 1, -2, 3 }).WriteWAV(path);
            List<byte> b = File.ReadAllBytes(path).ToList();
            // Offset 36 is the end of the 16-byte fmt body, which starts at byte 20. The two
            // inserted bytes become the cbSize field. Only the low bytes of the fmt size (offset
            // 16) and the RIFF size (offset 4) change, which is enough for a file this small.
            b.InsertRange(36, new byte[2]);
            b[16] = 18; b[4] += 2;
            File.WriteAllBytes(path, b.ToArray());
            Assert.Equal(new float[] { 1, -2, 3 }, ((MonoAudio)PCM.ReadWAV(path)).data);

            File.WriteAllText(path, "not a wave\n");
            // Eleven bytes of text, shorter than any header, must end in EndOfStreamException
            // rather than a result.
            Assert.Throws<EndOfStreamException>(() => PCM.ReadWAV(path));
        }

        [Fact]
        public void SilentSpectrumBinsAreStoredAsTheQuietest()
        {
            string path = TempWav();
            // One frame of 513 zero-magnitude bins; every byte Spectrum.Write returns must be 255,
            // and the file must read back with 255 as well.
            Assert.All(Spectrum.Write(new List<Complex[]> { new Complex[513] }, path).Cast<byte>(), v => Assert.Equal(255, v));
            Assert.Equal(255, Spectrum.Read(path)[0, 511]);
        }
    }
}
