using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static BrabeVia.Tests.EditorSession;

namespace BrabeVia.Tests
{
    /// <summary>
    /// Jobs 14 and 15: a generated recording marked in VSDXTool, packed by VSDXPackTool, read by
    /// Singer and sung by a note track; and the packer's validation.
    /// </summary>
    public class VoiceBankTests
    {
        const int Fs = 44100;

        /// <summary>A temp folder as the application root, with bank/rec/a.wav (0.6 s, 220 Hz and four harmonics from 40 to 560 ms).</summary>
        static string MakeRecording(string vsdxmf)
        {
            string root = Path.Combine(Path.GetTempPath(), "vb" + Guid.NewGuid().ToString("N"));
            string rec = Path.Combine(root, "bank", "rec");
            Directory.CreateDirectory(rec);
            Application.RootPath = root;
            List<float> data = new List<float>();
            for (int i = 0; i < Fs * 6 / 10; i++)
            {
                double t = (double)i / Fs;
                double env = Math.Min(1, Math.Max(0, (t - 0.04) / 0.03)) * Math.Min(1, Math.Max(0, (0.56 - t) / 0.03));
                double v = 0;
                for (int h = 1; h <= 5; h++)
                    v += Math.Sin(2 * Math.PI * 220 * h * t) / h;
                data.Add((float)Math.Round(6000 * env * v));
            }
            new MonoStream(Fs, 16, data).WriteWAV(Path.Combine(rec, "a.wav"));
            File.WriteAllText(Path.Combine(rec, "rec.vsdxmf"), vsdxmf);
            return rec;
        }

        static string Run(string program, Func<bool> done, params string[] lines)
        {
            StringWriter output = new StringWriter();
            Player.Host.Run(program, 2, new Lines(done, lines), output);
            return output.ToString();
        }

        /// <summary>Mouse x of a time in ms on VSDXTool's view: the whole padded wave (26624 samples) fits 1620 px.</summary>
        static string X(float ms)
        {
            return (ms * Fs / 1000f * 1620f / 26623f).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        static string At(float ms) => "move Edit/ViewArea " + X(ms) + " 600";

        [Fact]
        public void MarkedAndPackedRecordingSingsANote()
        {
            string rec = MakeRecording(" a,b.wav,0,0,0,0,0\r\na ,a.wav,0,0,0,0,0\r\n");
            new MonoStream(22050, 16, MonoStream.ReadWAV(Path.Combine(rec, "a.wav")).Data).WriteWAV(Path.Combine(rec, "b.wav"));
            string bank = Path.GetDirectoryName(rec);
            string vsdxmf = Path.Combine(rec, "rec.vsdxmf");

            // VSDXTool: " a" gets a.wav through the wave search, then its five marks by the number
            // keys (EP dragged into place); Tab saves and goes to "a ", whose marks Return saves
            // after a cancelled Ctrl+N; Space plays the wav. b.wav's other rate keeps 128 pitch labels.
            Run("vsdxtool", () => true, vsdxmf, "click Bar/SymbolFileName", "type Bar/Search a.wav",
                At(30), "key Alpha1", At(35), "key Alpha2", At(60), "key Alpha3", At(150), "key Alpha4", At(290), "key Alpha5",
                "drag Edit/ViewArea/Interface/EP " + X(290) + " 300 " + X(280) + " 300",
                "key Tab",
                At(300), "key Alpha1", At(310), "key Alpha2", At(320), "key Alpha3", At(400), "key Alpha4", At(520), "key Alpha5",
                "hold LeftControl", "key N", "", "release LeftControl", "key Return", "key Space", "frames 10");
            Assert.InRange(AudioOutput.Samples.Max(), 0.2f, 0.4f);
            Assert.Equal(128, Engine.Find("Edit/ViewArea").transform.Cast<Transform>().Count(t => t.name == "P_Pitch(Clone)"));
            List<VSDXMF> marks = VSDXMF.ReadVSDXMF(vsdxmf);
            Assert.Equal("a.wav", marks[0].FileName);
            Assert.Equal(new[] { 30f, 60, 150, 280, 35, 300, 320, 400, 520, 310 },
                marks.SelectMany(m => new[] { m.CP, m.PP, m.SP, m.EP, m.Overlap }).Select(v => (float)Math.Round(v)));
            VSSF vssf = VSSF.Read(Path.Combine(rec, "a.vssf"));
            Assert.Equal(51, vssf.Frequency.Count);
            Assert.InRange(vssf.Frequency[25], 215, 225);

            // VSDXPackTool: voicing cut-offs from the marks, then the pack beside the folder.
            string log = Run("vsdxpacktool", () => InfoText == "打包成功！", "click Pack/Load", vsdxmf, "click Pack/ZEnd", "click Pack/Start", "wait", "frames 1");
            Assert.Equal("打包成功！", InfoText);
            Assert.DoesNotContain("Exception", log);
            Assert.Equal(5000, VSSF.Read(Path.Combine(rec, "a.vssf")).ZEnd[20]);
            Assert.True(File.Exists(rec + ".vsdx") && File.Exists(rec + ".vsdx+") && File.Exists(rec + ".vsdxindex"));

            // The bank folder is a singer: the pack, a dictionary and the singer config.
            File.WriteAllText(Path.Combine(bank, "a.lsd"), "a\n#a\n");
            File.WriteAllText(Path.Combine(bank, "bank.srdx"), "A3=rec\r\n");
            Singer singer = new Singer(bank);
            Assert.Equal(new List<string> { "rec" }, singer.samples);

            // One note, A3 (220 Hz), 480 ticks (0.5 s) at tick 1920 (2 s), rendered as the
            // editor's render thread does (VSEditor's Awake sets the statics).
            Engine.Reset();
            new GameObject("Editor").AddComponent<VSEditor>();
            VSEditor.EditProject = new Project(new Tempo(0, 120), new Beat(0, 4, 4), Fs);
            NoteTrack track = new NoteTrack("Track1", VSEditor.EditProject, singer, NoteTrack.DefaultPor);
            VSEditor.EditTrack = track;
            Note note = new Note(1920, 480, Pitch.A3, "a", Trill.DefaultTrill);
            track.InsertNote(note);
            // Start() without the thread (its loop reads the track panel's mute and solo). A
            // render pass answers false when it made new sound (true: nothing left, or it failed).
            track.Runable--;
            Assert.False(note.Render());
            Assert.True(note.Render());
            Syllable a = note.Syllables[1][0];
            Assert.Equal(new[] { 24, 21 }, new[] { a.symbolIndex.VSDX.Peaks.Count, a.nextSymbolIndex.VSDX.Peaks.Count });
            float[] sound = new float[Fs * 4];
            foreach (Syllable s in note.Syllables.SelectMany(g => g))
            {
                for (int i = 0; i < s.Voiced.Count; i++)
                    sound[s.Start + i] += s.Voiced[i];
                for (int i = 0; i < s.Voiceless.Count; i++)
                    sound[s.VoicelessStart + i] += s.Voiceless[i];
            }
            double Rms(double from, double to) => Math.Sqrt(sound.Skip((int)(from * Fs)).Take((int)((to - from) * Fs)).Average(v => (double)v * v));
            // The recording's level (RMS 5134 for its 6000·Σsin(h·220 Hz)/h) from the note's
            // 2 s to 2.5 s, silence before the lead-in and after the tail.
            Assert.InRange(Rms(2.05, 2.45), 4500, 6000);
            Assert.InRange(Rms(0, 1.9), 0, 1);
            Assert.InRange(Rms(2.8, 4), 0, 1);
        }

        [Fact]
        public void PackerRefusesBadEntries()
        {
            string rec = MakeRecording("ab,a.wav,30,60,150,280,35\r\n a,a.wav,60,30,150,280,35\r\n b,#x,0,0,0,0,0\r\n c,a.wav,30,60,150,280,35\r\n c,a.wav,30,60,150,280,35\r\n d,# d,0,0,0,0,0\r\n e,# f,0,0,0,0,0\r\n f,# e,0,0,0,0,0\r\n");
            Run("vsdxpacktool", () => true, "click Pack/Load", Path.Combine(rec, "rec.vsdxmf"), "click Pack/Start", "frames 2");
            foreach (string message in new[] { "第1条标记ab名称不合法", "第2条标记 a位置不合法", "请检查第3条标记 b的复制源", "第4条标记 c缺失vssf文件：a.vssf", "第5条标记 c与第4条标记重复", "请检查第6条标记 d的复制源", "请检查第8条标记 f的复制源" })
                Assert.Contains(message, InfoText);
            Assert.True(Engine.Find("Pack/Start").activeSelf);
            Assert.False(File.Exists(rec + ".vsdxindex"));
            // The higher register takes the smaller switching frequency.
            Do("type Pack/HF 440", "type Pack/LF 220", "click Pack/Start");
            Assert.Contains("高档位应输入更小的频率", InfoText);

            // A 22050 Hz file, then a 44100 Hz one: the analysis follows each file's rate.
            new MonoStream(Fs / 2, 16, MonoStream.ReadWAV(Path.Combine(rec, "a.wav")).Data).WriteWAV(Path.Combine(rec, "b.wav"));
            foreach (string name in new[] { "a", "b" })
                new VSSF(Enumerable.Repeat(220f, 60).ToList(), Enumerable.Repeat(5000f, 60).ToList()).Write(Path.Combine(rec, name + ".vssf"));
            File.WriteAllText(Path.Combine(rec, "rec.vsdxmf"), " b,b.wav,30,60,150,280,35\r\n a,a.wav,30,60,150,280,35\r\n");
            Run("vsdxpacktool", () => InfoText == "打包成功！", "click Pack/Load", Path.Combine(rec, "rec.vsdxmf"), "click Pack/Start", "wait");
            Assert.Equal("打包成功！", InfoText);
            Assert.Equal(Fs, VSMath.SamplesPerSec);
        }
    }
}
