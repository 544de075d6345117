using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static BrabeVia.Tests.EditorSession;

namespace BrabeVia.Tests
{
    /// <summary>
    /// Jobs 2-4: editing in the piano roll of Player editor through the host's input lines. The
    /// roll starts at pos 0 at screen x 60 (10 pos a pixel) with key A4 (57) at y 300-320; the
    /// lanes lie at x 60, y 0-200.
    /// </summary>
    public class PianoRollTests
    {
        const string View = "Canvas/PianoWindow/PianoView";
        const string Notes = View + "/NotesContent/";
        const string Lyric = Notes + "LyricInput";
        const string Buttons = "Canvas/PianoWindow/ParameterButtons/";
        const string Lanes = "Canvas/PianoWindow/Parameter/";
        static readonly string[] Undo = { "hold LeftControl", "key Z", "release LeftControl" };
        static readonly string[] Redo = { "hold LeftControl", "key Y", "release LeftControl" };

        /// <summary>
        /// The wave view, redrawn after each edit, reads what the render thread writes, so the
        /// thread is held while the host draws (nothing here needs the rendered sound).
        /// </summary>
        static string Session(string singer, string[] lines, Action check) => EditorSession.Run(singer, () =>
        {
            NoteTrack track = Track;
            track.Pause();
            Do(lines);
            check();
            track.Runable--;
        });
        static NoteTrack Track => VSEditor.EditTrack;
        static string Note(int i) => Notes + "P_Note(Clone)#" + i;
        static string[] Select(params int[] notes) => new[] { "click " + Note(notes[0]), "hold LeftControl" }.Concat(notes.Skip(1).Select(i => "click " + Note(i))).Concat(new[] { "release LeftControl" }).ToArray();
        static string X(float x) => x.ToString(CultureInfo.InvariantCulture);
        static IEnumerable<string> Lyrics => Track.Notes.Select(n => n.lyric);

        const int Fs = 44100, G = 63;

        /// <summary>
        /// A singer folder with samples s1 and s2 packed by VSDXPackTool from generated recordings
        /// Bank/s1 and Bank/s2: a.wav, a tone whose pitch swings ±50 cents around 220 Hz (packed
        /// frame j: 220·2^(sin j / 24)), its a.vssf with that f0 and ZEnd 16000, and six symbols
        /// marked CP, PP, SP, EP, Overlap at samples 512·(G + mark), so that the packed marks
        /// (hops from 512·G) are the given ones. G = 63: there each mark of these tests has a
        /// time in ms that lands exactly.
        /// </summary>
        static string Bank(float[] s1, float[] s2)
        {
            string root = Path.Combine(Path.GetTempPath(), "BrabeViaBank" + Guid.NewGuid().ToString("N"));
            string dir = Path.Combine(root, "Bank");
            Application.RootPath = root;
            Func<double, double> f0 = frame => 220 * Math.Pow(2, Math.Sin(frame) / 24);
            foreach (var (name, marks) in new[] { ("s1", s1), ("s2", s2) })
            {
                string rec = Path.Combine(dir, name), vsdxmf = Path.Combine(rec, name + ".vsdxmf");
                Directory.CreateDirectory(rec);
                List<float> wav = new List<float>();
                double phase = 0;
                for (int i = 0; i < 90 * 512; i++)
                {
                    phase += 2 * Math.PI * f0(i / 512.0 - G) / Fs;
                    wav.Add((float)Math.Round(6000 * Enumerable.Range(1, 5).Sum(h => Math.Sin(h * phase) / h)));
                }
                new MonoStream(Fs, 16, wav).WriteWAV(Path.Combine(rec, "a.wav"));
                // Index j of the vssf is centred at (j + 1)·512, the packer's frame j + 1 - G.
                new VSSF(Enumerable.Range(0, 88).Select(j => (float)f0(j + 1 - G)).ToList(), Enumerable.Repeat(16000f, 88).ToList()).Write(Path.Combine(rec, "a.vssf"));
                float[] ms = marks.Select(m => Ms((int)(512 * (G + m)))).ToArray();
                VSDXMF.WriteVSDXMF(new[] { " a", "a ", "a a", " k", "k a", "a k" }.Select(s => new VSDXMF(s, "a.wav", ms[0], ms[1], ms[2], ms[3], ms[4])).ToList(), vsdxmf);
                Player.Host.Run("vsdxpacktool", 2, new Lines(() => InfoText == "打包成功！", "click Pack/Load", vsdxmf, "click Pack/Start", "wait"), TextWriter.Null);
                Assert.Equal("打包成功！", InfoText);
            }
            File.WriteAllText(Path.Combine(dir, "Bank.lsd"), "a\n#a\nka\nk#a\n");
            return dir;
        }

        /// <summary>
        /// A time in ms that WriteVSDXMF's 7 digits carry to this sample exactly, as the packer
        /// reads it (ms / 1000 · 44100 in float).
        /// </summary>
        static float Ms(int sample)
        {
            double step = Math.Pow(10, Math.Floor(Math.Log10(sample / 44.1)) - 6);
            return Enumerable.Range(-3, 7).Select(k => Convert.ToSingle(Convert.ToString((float)((Math.Round(sample / 44.1 / step) + k) * step))))
                .First(ms => ms / 1000F * Fs == sample);
        }

        [Fact]
        public void NotesAreAddedDeletedRelyricedCopiedAndTransposedWithUndo()
        {
            // A drag from pos 1920 to 2400 in row A4 makes a note to the end of that grid step
            // (1/16 = 120 pos); a click one row up at pos 2920 makes one step.
            string[] lines = { "drag " + View + " 252 310 300 310", "click " + View + " 352 330" };
            Assert.DoesNotContain("Exception", Session(null, lines, () =>
            {
                Assert.Equal(new[] { (1920, 600, Pitch.A4), (2880, 120, Pitch.As4) }, Track.Notes.Select(n => (n.pos, n.duration, n.pitch)));
                Assert.Equal(new[] { "a", "a" }, Lyrics);
                Do(Undo);
                Assert.Single(Track.Notes);
                Do(Redo);

                // Both selected and deleted; undo brings them back selected, redo deletes them again
                // and a second Delete finds nothing left to delete.
                Do(Select(0, 1));
                Assert.Equal(2, Editor.SelectedNotes.Count(n => n.isSelected));
                Do("key Delete");
                Assert.Empty(Track.Notes);
                Do(Undo);
                Assert.Equal(2, Track.Notes.Count);
                Assert.Equal(Track.Notes, Editor.SelectedNotes);
                Do(Redo);
                Do("key Delete");
                Assert.Empty(Track.Notes);
                Do(Undo);
                Do("click " + Note(0), "key Delete");
                Assert.Equal(2880, Track.Notes.Single().pos);
                Do(Undo);
                // Redo takes the note out of the selection again, so the next undo selects it once.
                Do(Redo.Concat(Undo).ToArray());
                Assert.Single(Editor.SelectedNotes);

                // A double click opens the lyric input; one word is one note's lyric, several go to
                // the notes from there on.
                Do("dblclick " + Note(0), "type " + Lyric + " ka");
                Assert.Equal(new[] { "ka", "a" }, Lyrics);
                Assert.Equal("k#a", Track.Notes[0].symbols);
                Assert.Equal("ka [ k#a ] ", Get<Text>(Note(0) + "/Text").text);
                Do(Undo);
                Assert.Equal(new[] { "a", "a" }, Lyrics);
                Do(Redo);
                Do("dblclick " + Note(0), "type " + Lyric + " sa ta na");
                Assert.Equal(new[] { "sa", "ta" }, Lyrics);
                Do(Undo);
                Assert.Equal(new[] { "ka", "a" }, Lyrics);
                Do(Redo);

                // Ctrl+C, then Ctrl+V with the mouse at pos 3850: the copies start at 3840, each
                // undone on its own; Ctrl+Up raises the track a semitone.
                Do(Select(0, 1));
                Do("hold LeftControl", "key C", "move " + View + " 445 300", "key V", "release LeftControl");
                Assert.Equal(new[] { (1920, "sa"), (2880, "ta"), (3840, "sa"), (4800, "ta") }, Track.Notes.Select(n => (n.pos, n.lyric)));
                Do(Undo);
                Do(Undo);
                Assert.Equal(2, Track.Notes.Count);
                Do(Redo);
                Assert.Equal(3840, Track.Notes[2].pos);
                Do("hold LeftControl", "key UpArrow", "release LeftControl");
                Assert.Equal(new List<Pitch> { Pitch.As4, Pitch.B4, Pitch.As4 }, Track.Notes.Select(n => n.pitch).ToList());
                Assert.Equal(5800, Track.pitch[Track.project.Pos2Index(2000)]);
            }));
        }

        [Fact]
        public void CurvesAreDrawnAndClearedInEditModeWithUndo()
        {
            // A second note track exists first, so switching to it before an undo is possible; a
            // note "a" at 1920 and a lone "-" at 2880.
            string[] lines = Menu("Track", "NewNoteTrack").Concat(new[]
            {
                "type Canvas/Toolbar/TrackChoose Track1",
                "click " + View + " 252 310", "click " + View + " 348 310", "dblclick " + Note(1), "type " + Lyric + " -",
                "type " + Buttons + "DYNEdit on", "type " + Buttons + "STREdit on",
                // From pos 2000 at height 150 of 200 (191) down to pos 2400 at 50 (64).
                "drag " + Lanes + "DYN 260 150 300 50 4",
                // A right drag clears pos 2100-2200 to the defaults.
                "drag " + Lanes + "DYN right 270 150 280 50 2",
            }).ToArray();
            Assert.DoesNotContain("Exception", Session(null, lines, () =>
            {
                NoteTrack track = Track;
                int[] at = { 2000, 2150, 2400, 2401 };
                byte[] drawn = { 191, 143, 64, 128 };
                byte[] cleared = { 191, 128, 64, 128 };
                Assert.Equal(cleared, at.Select(p => track.DYN[p]));
                Assert.Equal(cleared, at.Select(p => track.STR[p]));
                Do(Undo);
                Do(Undo);
                Assert.Equal(drawn, at.Select(p => track.DYN[p]));
                Assert.Equal(drawn, at.Select(p => track.STR[p]));
                Do(Undo);
                Do(Undo);
                Assert.Equal(new byte[] { 128, 128, 128, 128 }, at.Select(p => track.DYN[p]));
                Assert.Equal(new byte[] { 128, 128, 128, 128 }, at.Select(p => track.STR[p]));
                Do(Redo.Concat(Redo).Concat(Redo).Concat(Redo).ToArray());
                Assert.Equal(cleared, at.Select(p => track.STR[p]));

                // PIT is drawn over the roll: row A#4 over the A4 note is +100 cents, 466 Hz. An
                // undo made while the other track is edited restores this track's frequency.
                Do("type " + Buttons + "PITEdit on", "drag " + View + " 252 330 300 330 3");
                int index = track.project.Pos2Index(1980);
                Assert.Equal(100, track.PIT[1980]);
                Assert.Equal(466.16f, track.frequency[index], 1);
                Do("type Canvas/Toolbar/TrackChoose Track2");
                Do(Undo);
                Assert.Equal(0, track.PIT[1980]);
                Assert.Equal(440f, track.frequency[index], 1);
                Do(Redo);
                Assert.Equal(466.16f, track.frequency[index], 1);

                // At 2000 bpm, zoomed in, a pixel holds less than a sample: the wave view still
                // draws a column for every pixel.
                Do("dblclick Canvas/TrackAxis/TrackAxisInterface/Tempo left 400 970", "type Canvas/TempoInput 2000", "scroll " + View + " 20 560 400");
                Assert.Equal(4 * 1860, Get<NoteTrackWaveRender>(Lanes + "NoteTrackWaveRender").BuiltMesh.currentVertCount);
            }));
        }

        [Fact]
        public void SyllableTimingSamplesSymbolsAndShakeWithUndo()
        {
            // s1: CP 0.5 > Overlap 0, so a syllable before one of its symbols has a gap in Shake.
            string bank = Bank(new[] { 0.5f, 3, 5, 20, 0 }, new[] { 0f, 4, 8, 16, 2 });
            string[] lines = { "drag " + View + " 252 310 340 310", "type " + Buttons + "WaveEdit on" };
            Assert.DoesNotContain("Exception", Session(bank, lines, () =>
            {
                Singer singer = Track.Singer;
                Syllable a = Track.Notes.Single().Syllables[1].Single();
                Assert.Equal(3, a.headPoints[1].y);
                // The cut marks of the wave view are dragged from where they are drawn (screen x 60
                // + pos / 10): the lead-in's start, the note start, an inner point, the tail's end.
                string Drag(float pos, float x) => "drag " + Lanes + "NoteTrackWaveRender " + X(60 + pos / 10) + " 100 " + X(x) + " 100 2";
                Do(Drag(a.headPoints[0].x, 240));
                Do(Drag(a.points[0].x, 255));
                Do(Drag(a.points[1].x, 260));
                Do(Drag(a.tailPoints.Last().x, 400));
                Assert.Equal(new[] { 1800f, 1950 }, a.headPoints.Select(p => (float)Math.Round(p.x)));
                Assert.Equal(new[] { 1950f, 2000 }, a.points.Take(2).Select(p => (float)Math.Round(p.x)));
                Assert.Equal(3400, Math.Round(a.tailPoints.Last().x));
                Assert.Equal(Track.project.Pos2Index(a.headPoints[0].x), a.Start);

                // With XSY shown each boundary has a cell: its left half picks the sample, its right
                // half edits the symbol.
                string cell = Lanes + "XSY/P_Sample(Clone)#";
                Do("type " + Buttons + "XSYShow on", "click " + cell + "0/SampleText", "type " + cell + "0/SampleList/SampleChoose s2");
                Assert.Equal("s2", a.symbolIndex.sample);
                Assert.Equal(new[] { 0f, 4 }, a.headPoints.Select(p => p.y));
                Do("click " + cell + "1/SymbolText", "type " + Notes + "SymbolInput k a");
                Assert.Equal("k a", a.nextSymbol);
                Assert.Same(singer.GetSymbolIndex("s1", "k a"), a.nextSymbolIndex);
                Assert.Equal(new[] { "s2", "-", "s1", "k a" }, new[] { "0/SampleText", "0/SymbolText", "1/SampleText", "1/SymbolText" }.Select(t => Get<Text>(cell + t).text));

                // Shake adds the recorded pitch under the selected note; undo takes it off exactly.
                List<short> before = Track.PIT.ToList();
                Do("click " + Note(0));
                Do(Menu("Edit", "Shake"));
                List<short> shaken = Track.PIT.ToList();
                Assert.True(shaken.Count(v => v != 0) > 500);
                Do(Undo);
                Assert.Equal(before, Track.PIT);
                Do(Redo);
                Assert.Equal(shaken, Track.PIT);
            }));
        }

        [Fact]
        public void PlusNotesAreTimedAndShakenInTheGroupsTheyTake()
        {
            // "#a#a#a + + a" on four joined notes: the "+" notes take groups 2 and 3 of the first.
            string bank = Bank(new[] { 0f, 2, 4, 20, 1 }, new[] { 0f, 2, 4, 20, 1 });
            File.WriteAllText(Path.Combine(bank, "Bank.srdx"), "A4=s1\nC5=s2\n");
            string[] lines =
            {
                "drag " + View + " 252 310 290 310", "drag " + View + " 300 310 338 310", "drag " + View + " 348 310 386 310", "drag " + View + " 396 310 434 310",
                "dblclick " + Note(0), "type " + Lyric + " #a#a#a + + a", "dblclick " + Note(3), "type " + Lyric + " ka",
            };
            Assert.DoesNotContain("Exception", Session(bank, lines, () =>
            {
                Note first = Track.Notes[0];
                Syllable k = Track.Notes[3].Syllables[0].Single();
                // The last group goes on into the lead-in of "ka" that follows the second "+".
                Assert.Same(k, first.Syllables[3].Single().nextSyllable);
                Assert.Empty(first.Syllables[3].Single().tailPoints);
                Assert.True(k.points.Count > 1 && k.points.Last().x == 3360);
                // Rendering the second "+" note renders the group it takes (here, with the track
                // muted its thread stays idle when released).
                Do("type Canvas/TrackList/TrackPanelContent/P_TrackPanel(Clone)#0/Mute on");
                Track.Runable--;
                Track.Notes[2].Render();
                Track.Runable++;
                Assert.True(first.Syllables[3].Single().IsRendered);
                Assert.False(first.Syllables[2].Single().IsRendered);
                Do(Select(1, 2));
                Do(Menu("Edit", "Shake"));
                Assert.Contains(Enumerable.Range(2400, 480), p => Track.PIT[p] != 0);
                Assert.Contains(Enumerable.Range(2880, 400), p => Track.PIT[p] != 0);
                Assert.All(Enumerable.Range(1800, 500), p => Assert.Equal(0, Track.PIT[p]));

                // Deleting "ka" rebuilds the chain through the "+" before it: the last group ends it.
                Do("click " + Note(3), "key Delete");
                Assert.Null(first.Syllables[3].Single().nextSyllable);
                Do(Undo);
                // "a" (no lead-in) after the "+": deleting the "+" and undoing it rejoins the vowel
                // to the chain, which leaves it no lead-in of its own.
                Do("dblclick " + Note(3), "type " + Lyric + " a", "click " + Note(2), "key Delete");
                Assert.NotEmpty(Track.Notes[2].Syllables[1].Single().headPoints);
                Do(Undo);
                Assert.Equal("+", Track.Notes[2].lyric);
                Assert.Empty(Track.Notes[3].Syllables[1].Single().headPoints);
                // Built as a loaded project builds them: "a" ends the track, so its last syllable
                // gets the ending transition; "#a#a" leaves the second "+" without a group, and the
                // ending is sung at that "+" (A4, s1), not at the C5 (s2) note after it.
                Track.Notes[3].GetSyllables(3);
                Assert.Same(Track.Singer.GetSymbolIndex("s1", "a "), Track.Notes[3].Syllables[1].Single().nextSymbolIndex);
                Track.Notes[3].pitch = Pitch.C5;
                first.symbols = "#a#a";
                first.GetSyllables(0);
                Assert.Same(Track.Singer.GetSymbolIndex("s1", "a "), first.Syllables[2].Single().nextSymbolIndex);
            }));
        }
    }
}
