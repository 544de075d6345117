using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace BrabeVia.Tests
{
    // The rules the editor's jobs rest on: tempo map, bars, note layout, pitch names, FFT scale.
    public class CoreTests
    {
        // The editor as the host starts it: VSEditor.Awake sets the statics (Project.VSEditor, ...),
        // Start makes a new project with one note track of the shipped singer (no voice data).
        static VSEditor StartEditor()
        {
            Application.RootPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "core-" + Guid.NewGuid().ToString("N"))).FullName;
            StringWriter output = new StringWriter();
            Assert.Equal(0, Player.Host.Run("editor", 1, new StringReader(""), output));
            Assert.NotNull(VSEditor.EditTrack);
            return Project.VSEditor;
        }

        // As a loaded .vspx builds it.
        static Project LoadProject(List<Tempo> tempos, List<Beat> beats)
        {
            return new Project(new ProjectInfo { SamplesPerSec = 44100, Tempos = tempos, Beats = beats });
        }

        [Fact]
        public void TempoMapConvertsBothWaysAcrossATempoChange()
        {
            StartEditor();
            // 120 bpm for one whole note (1920 ticks = 2 s), then 60 bpm.
            Project p = LoadProject(new List<Tempo> { new Tempo(0, 120), new Tempo(1920, 60) }, new List<Beat> { new Beat(0, 4, 4) });
            int change = p.Tempos[1].Index;
            Assert.InRange(change, 88200, 88201);
            Assert.InRange(p.Pos2Index(2400), change + 44099, change + 44100); // 480 ticks at 60 bpm = 1 s

            foreach (int i in new[] { 1000, change - 1, change, change + 1, change + 44100 })
            {
                Assert.True(p.Index2Pos(i) > p.Index2Pos(i - 1), "Index2Pos goes backwards at sample " + i);
                Assert.InRange(p.Pos2Index(p.Index2Pos(i)) - i, -1, 0);
            }
            foreach (double pos in new[] { 960.0, 1920.0, 2400.0, 5000.5 })
            {
                double step = p.Tempos[pos < 1920 ? 0 : 1].BPMConst;
                Assert.InRange(p.Index2Pos(p.Pos2Index(pos)), pos - step - 1e-6, pos + 1e-6);
            }
        }

        [Fact]
        public void BarsFollowTimeSignatureChanges()
        {
            StartEditor();
            // 4/4 for bars 0-1, 3/4 for bars 2-3, 6/8 from bar 4.
            Project p = LoadProject(new List<Tempo> { new Tempo(0, 120) },
                new List<Beat> { new Beat(0, 4, 4), new Beat(2, 3, 4), new Beat(4, 6, 8) });
            Assert.Equal(new[] { 0, 3840, 6720 }, p.Beats.Select(b => b.Pos));
            int[] starts = { 0, 1920, 3840, 5280, 6720, 8160, 9600 };
            for (int bar = 0; bar < starts.Length; bar++)
            {
                Assert.Equal(starts[bar], p.GetPos(bar));
                Assert.Equal(bar, p.GetBarIndex(starts[bar]));
                if (bar > 0) Assert.Equal(bar - 1, p.GetBarIndex(starts[bar] - 1));
            }
        }

        static string[] Names(List<Syllable> group) => group.Select(s => s.syllable).ToArray();
        static float FirstX(Syllable s) => s.points[0].x;
        static float LastX(Syllable s) => s.points[s.points.Count - 1].x;

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void InsertedNotesJoinTheirSyllablesAndRemovalUnjoinsThem(bool firstNoteFirst, bool removeAsList)
        {
            VSEditor editor = StartEditor();
            // A track of the shipped singer, made and shown as the editor's "new note track" does
            // (without the render thread, which would race the checks): every symbol gets
            // SymbolIndex.DefaultSymbolIndex. "ka" is "k#a": lead-in k before the note, then a; a
            // lyric holding '#' is taken as symbols as it stands.
            Project p = VSEditor.EditProject;
            NoteTrack track = new NoteTrack("T", p, editor.Singers[0], NoteTrack.DefaultPor);
            editor.InstantiateTrack(track);

            // A overlaps B, so A is trimmed to end where B starts, and the two notes join.
            Note a = new Note(1920, 2400, Pitch.C4, "ka", Trill.DefaultTrill);
            Note b = new Note(3840, 960, Pitch.D4, "s#a i", Trill.DefaultTrill);
            foreach (Note note in firstNoteFirst ? new[] { a, b } : new[] { b, a }) track.InsertNote(note);

            Assert.Equal(new[] { a, b }, track.Notes);
            Assert.Equal(1920, a.duration);
            Assert.Equal(new[] { "k" }, Names(a.Syllables[0]));
            Assert.Equal(new[] { "a" }, Names(a.Syllables[1]));
            Assert.Equal(new[] { "s" }, Names(b.Syllables[0]));
            Assert.Equal(new[] { "a", "i" }, Names(b.Syllables[1]));
            Syllable aVowel = a.Syllables[1][0], bLead = b.Syllables[0][0], bA = b.Syllables[1][0], bI = b.Syllables[1][1];
            Assert.Same(bLead, aVowel.nextSyllable);
            Assert.Same(aVowel, bLead.lastSyllable);
            // Joined: B's lead-in is sung at the end of A (one 512-sample frame for a symbol
            // without data), A's vowel fills the rest of A.
            Assert.Equal(1920f, FirstX(aVowel));
            Assert.Equal(FirstX(bLead), LastX(aVowel));
            Assert.Equal(3840f, LastX(bLead));
            Assert.InRange(p.Pos2Index(3840) - bLead.Start, 511, 513);
            Assert.Equal(FirstX(bLead), b.StartPos);
            // B's own group covers B; its last syllable gets one frame before the note end.
            Assert.Equal(3840f, FirstX(bA));
            Assert.Equal(FirstX(bI), LastX(bA));
            Assert.Equal(4800f, LastX(bI));
            Assert.InRange(p.Pos2Index(4800) - bI.Start, 511, 513);
            Assert.Equal(bA.End, bI.Start);

            if (removeAsList) track.RemoveNotes(new List<Note> { a });
            else track.RemoveNote(a);

            Assert.Equal(new[] { b }, track.Notes);
            Syllable lead = b.Syllables[0][0];
            Assert.Null(lead.lastSyllable);
            Assert.Equal(3840f, LastX(lead));
            Assert.True(b.StartPos > FirstX(bLead), "the lone note's lead-in still reaches into the removed note");
            Assert.Equal(4800f, LastX(b.Syllables[1][1]));

            // A "-" as the first note continues nothing.
            track.InsertNote(new Note(0, 480, Pitch.C4, "-", Trill.DefaultTrill));
            Assert.Null(track.GetSyllables(0));
            Assert.Null(track.GetSyllables(0, out _));
        }

        [Fact]
        public void PitchNamesAndFrequenciesRoundTrip()
        {
            for (Pitch pitch = Pitch.C0; pitch < Pitch.Count; pitch++)
            {
                Assert.Equal(pitch, Theory.GetPitch(Theory.PitchString(pitch)));
            }
            Assert.Equal("C#4", Theory.PitchString(Pitch.Cs4));
            Assert.Equal(Pitch.Cs4, Theory.GetPitch("Cs4"));
            Assert.Equal(Pitch.Count, Theory.GetPitch("H4"));
            Assert.Equal(440, Theory.GetFrequency(Pitch.A4), 0.001);
            Assert.Equal(261.626, Theory.GetFrequency(Pitch.C4), 0.001);
            Assert.Equal(Theory.GetFrequency(Pitch.C4), Theory.GetFrequency((short)4800));
            foreach (short cents in new short[] { 1234, 4800, 5700, 9999 })
            {
                Assert.Equal(cents, Theory.GetPitchPercent(Theory.GetFrequency(cents)));
            }
            Assert.Equal(0, Theory.GetPitchPercent(0));
        }

        [Fact]
        public void FftScalesMatchTheAnalysisAndSynthesisRules()
        {
            VSMath.Init(44100);
            // IFFT(FFT2048(x)) = x * 2048 * maxSin / 2.
            System.Random random = new System.Random(1);
            List<float> x = Enumerable.Range(0, 2048).Select(_ => (float)(random.NextDouble() * 20000 - 10000)).ToList();
            List<float> back = VSMath.IFFT(VSMath.FFT2048(x));
            for (int n = 0; n < 2048; n++)
            {
                Assert.Equal(x[n], back[n] / (1024 * VSMath.maxSin), 0.05);
            }
            // Analysis: a Blackman-windowed sine of amplitude A peaks at A * 2 / maxSin.
            List<float> window = VSMath.BlackmanWin(2048);
            List<float> sine = Enumerable.Range(0, 2048).Select(n => 1000f * (float)Math.Sin(2 * Math.PI * 64 * n / 2048)).ToList();
            Assert.Equal(1000f, VSMath.FFT2048(VSMath.Multiply(window, sine))[64].Norm * VSMath.maxSin / 2, 0.05);
            // Synthesis: bin value P and its mirror give a sine of amplitude P * maxSin.
            Complex[] spectrum = new Complex[1024];
            spectrum[10] = new Complex(300, 0);
            spectrum[1014] = new Complex(300, 0);
            List<float> wave = VSMath.IFFT(spectrum);
            Assert.Equal(300 * VSMath.maxSin, wave.Max(), 0.001);
            Assert.Equal(300 * VSMath.maxSin, wave[0], 0.001);
        }
    }
}
