/*
 * Tests for reading and writing projects in each supported format: a project built in a started
 * editor, or a hand-written file, is written and read back. The results are compared as text
 * renderings. Each test gets its own temporary directory, used as the application root, and
 * Dispose stops the engine before deleting it. File-menu entries read their path from standard
 * input, so WithDialog feeds them one line. Describe and its helpers turn tempos, tracks, notes,
 * syllables, curves and clips into one string, so a single equality checks a whole round trip.
 * StartEditor has to run before MakeProject or Project.Open, because both work through
 * VSEditor.EditProject and the editor's track lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NAudio.Midi;
using UnityEngine;
using Xunit;

namespace BrabeVia.Tests
{
    // Project files: .vspx save and open, .svp export and import, .vsqx and .mid import.
    public class ProjectFileTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets a fresh directory; the "N"
        /// format gives 32 hex digits with no hyphens, which keeps the name usable as a path.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "projectfile-" + Guid.NewGuid().ToString("N"))).FullName;

        // Ends the editor as the host does (its render threads stop on quit).
        public void Dispose()
        {
            Engine.SendApplicationQuit();
            Engine.Reset();
            // The recursive delete also removes the singer folder, the wav files and the project
            // files the test wrote.
            Directory.Delete(dir, true);
        }

        // The editor scene as the host starts it.
        VSEditor StartEditor()
        {
            // The root is set before Start, so the session starts with the test directory as its
            // root.
            Application.RootPath = dir;
            return EditorSession.Start();
        }

        // A File-menu entry with the path the user types into its file dialog.
        static void WithDialog(string path, Func<Project> entry) => WithDialog(path, () => { entry(); });

        /// <summary>
        /// The path is followed by a newline so that reading one line returns exactly the path. The
        /// finally block puts the real input back even if the entry throws, so one failing test
        /// cannot feed stale input to the next. The Func&lt;Project&gt; overload above only drops
        /// the result so that entries returning a Project can be passed too.
        /// </summary>
        static void WithDialog(string path, Action entry)
        {
            TextReader input = Console.In;
            Console.SetIn(new StringReader(path + "\n"));
            try { entry(); }
            finally { Console.SetIn(input); }
        }

        // A project with two tempos and time signatures, a note track (a joined note, a "-" note,
        // lead-ins, a trill of its own, curves) and a mono and a stereo track with a clip each. Its
        // singer's voice bank has no symbols, so every syllable gets the blank index and its marks.
        Project MakeProject(VSEditor editor)
        {
            string singer = Path.Combine(dir, "Tester");
            Directory.CreateDirectory(singer);
            // The singer folder gets a symbol list file and an empty index file; it is then added
            // at the front of the editor's singer list.
            File.WriteAllText(Path.Combine(singer, "main.lsd"), "la\nl#a\n");
            File.WriteAllBytes(Path.Combine(singer, "s.vsdxindex"), new byte[0]);
            editor.Singers.Insert(0, new Singer(singer));
            Project project = VSEditor.EditProject;
            project.Tempos.Add(new Tempo(3840, 90));
            // Adding a tempo does not renumber the list, so the indexes are rebuilt here; TimeText
            // prints each Tempo.Index, so stale indexes would show up as a mismatch.
            // CorrectBeatIndex does the same job for the beat added at list position 1.
            project.ReBPMIndex();
            project.Beats.Add(new Beat(2, 3, 4));
            project.CorrectBeatIndex(1);
            editor.NewNoteTrack();
            // Index 0 is the track the session starts with, so the track just added is at index 1;
            // the first test expects exactly these two names in the chooser.
            NoteTrack track = editor.NoteTracks[1];
            (track.Gain, track.Pan, track.IsSolo) = (-2.5f, 0.25f, true);
            Trill trill = new Trill(0.1f, 1, 6, 0.5f);
            // The first note ends at 960 where the "-" note starts, which makes the joined pair;
            // the note at 4800 lies past the tempo change at 3840. Only the third note has its own
            // Trill instance; NoteText tells the others apart by reference to DefaultTrill.
            foreach (Note note in new[] { new Note(480, 480, Pitch.C4, "la", project.DefaultTrill), new Note(960, 480, Pitch.D4, "-", project.DefaultTrill),
                new Note(1920, 960, Pitch.E4, "k#a", trill), new Note(2880, 480, Pitch.G4, "s#a i", project.DefaultTrill), new Note(4800, 480, Pitch.A4, "ri", project.DefaultTrill) })
                track.InsertNote(note);
            (track.PIT[1005], track.PIT[1006], track.DYN[2000], track.GEN[3000], track.XSY[100]) = (-50, 30, 200, 10, 7);
            // Mono: 4410 samples at 44100 Hz is 0.1 s of a 0..99 ramp. Stereo: 2000 samples at
            // 22050 Hz, with a silent left channel and a constant 5 on the right.
            string mono = Path.Combine(dir, "mono.wav"), stereo = Path.Combine(dir, "stereo.wav");
            new MonoAudio(44100, 16, Enumerable.Range(0, 4410).Select(i => (float)(i % 100)).ToArray()).WriteWAV(mono);
            new StereoAudio(22050, 16, new float[2000], Enumerable.Repeat(5f, 2000).ToArray()).WriteWAV(stereo);
            // The audio tracks follow the two note tracks, so they land at Tracks[2] and
            // Tracks[3], which the casts below rely on.
            editor.NewMonoTrack();
            ((MonoTrack)project.Tracks[2]).AddAudio(mono, 960);
            editor.NewStereoTrack();
            ((StereoTrack)project.Tracks[3]).AddAudio(stereo, 4000);
            project.Tracks[3].IsMute = true;
            return project;
        }

        /// <summary>
        /// With fixed decimals, two points compare equal as long as they match to two and three
        /// places.
        /// </summary>
        static string Points(List<Vector2> points) => string.Join(" ", points.Select(v => v.x.ToString("F2") + "," + v.y.ToString("F3")));

        /// <summary>
        /// Only entries that differ from the default are listed, each with its index, after the
        /// curve's length. For example, PIT with -50 at 1005 and 30 at 1006 renders as
        /// "PIT&lt;count&gt;:1005=-50 1006=30".
        /// </summary>
        static string Curve<T>(string name, List<T> curve, T def) =>
            name + curve.Count + ":" + string.Join(" ", curve.Select((v, i) => (v, i)).Where(p => !p.v.Equals(def)).Select(p => p.i + "=" + p.v)) + "\n";

        /// <summary>
        /// Trills compare by reference, so a note that shares the project's default trill prints
        /// "default", while any other trill prints its four values.
        /// </summary>
        static string NoteText(Project p, Note n) =>
            $"{n.pos}+{n.duration} {n.pitch} {n.lyric} " + (n.trill == p.DefaultTrill ? "default" : $"{n.trill.pos}/{n.trill.amplitude}/{n.trill.frequency}/{n.trill.phase}");

        static string TrackText(Track t) => $"{t.GetType().Name} {t.Name} {t.Gain} {t.Pan} {t.IsMute} {t.IsSolo}";

        /// <summary>
        /// The output holds the sample rate, every tempo as position:bpm@index, and every beat as
        /// bar:numerator/denominator@position.
        /// </summary>
        static string TimeText(Project p) => p.samplesPerSec + " " + string.Join(" ", p.Tempos.Select(t => t.pos + ":" + t.bpm + "@" + t.Index)) + " " +
            string.Join(" ", p.Beats.Select(b => $"{b.barIndex}:{b.beatPerBar}/{b.barDivide}@{b.Pos}"));

        // Everything a project file keeps, as text.
        static string Describe(Project p)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(TimeText(p));
            foreach (Track t in p.Tracks)
            {
                sb.AppendLine(TrackText(t));
                if (t is NoteTrack nt)
                {
                    sb.AppendLine(nt.Singer.Name + " " + nt.lsd + " " + nt.por);
                    foreach (Note n in nt.Notes)
                    {
                        sb.AppendLine(NoteText(p, n));
                        foreach (Syllable s in n.Syllables.SelectMany(g => g))
                            sb.AppendLine($" {s.syllable} {s.Start}-{s.End} {Points(s.headPoints)} | {Points(s.points)} | {Points(s.tailPoints)}");
                    }
                    sb.Append(Curve("PIT", nt.PIT, (short)0) + Curve("DYN", nt.DYN, nt.DefaultDYN) + Curve("STR", nt.STR, nt.DefaultSTR) +
                        Curve("BRI", nt.BRI, nt.DefaultBRI) + Curve("VOC", nt.VOC, nt.DefaultVOC) + Curve("BRE", nt.BRE, nt.DefaultBRE) +
                        Curve("GEN", nt.GEN, nt.DefaultGEN) + Curve("GWL", nt.GWL, nt.DefaultGWL) + Curve("XSY", nt.XSY, nt.DefaultXSY));
                }
                // Only mono and stereo tracks carry clips, so other track types get an empty
                // sequence and the loop below adds nothing.
                IEnumerable<Sequence> clips = t is MonoTrack m ? m.Sequences : t is StereoTrack st ? st.Sequences : Enumerable.Empty<Sequence>();
                foreach (Sequence c in clips)
                    sb.AppendLine($" {c.StartPos} {c.name} {c.path} {c.Index}-{c.EI}");
            }
            return sb.ToString();
        }

        [Fact]
        public void SavedProjectOpensAgainAsItWas()
        {
            VSEditor editor = StartEditor();
            Project project = MakeProject(editor);
            string before = Describe(project);
            string path = Path.Combine(dir, "song.vspx");

            // SaveAs takes its path from the dialog and stores it as the project's Path.
            WithDialog(path, project.SaveAs);
            Assert.Equal(path, project.Path);
            // Open replaces VSEditor.EditProject, so the reference read next is a different object
            // from the one saved.
            WithDialog(path, Project.Open);

            Project opened = VSEditor.EditProject;
            Assert.NotSame(project, opened);
            Assert.Equal(path, opened.Path);
            Assert.Equal(before, Describe(opened));
            // The editor's note-track list is rebuilt from the opened project, in the same order.
            Assert.Equal(opened.Tracks.OfType<NoteTrack>(), editor.NoteTracks);
            Assert.Equal(new[] { "Track1", "Track2" }, editor.TrackChoose.options.Select(o => o.text));
            Assert.Same(editor.NoteTracks[0], VSEditor.EditTrack);
        }

        [Fact]
        public void ExportedSvpOpensAgain()
        {
            VSEditor editor = StartEditor();
            Project project = MakeProject(editor);
            NoteTrack track = editor.NoteTracks[1];
            string path = Path.Combine(dir, "song.svp");

            // The .svp is written from the same project that the editor is showing.
            WithDialog(path, project.ExportSVP);
            WithDialog(path, Project.Open);

            Project opened = VSEditor.EditProject;
            Assert.NotSame(project, opened);
            // Saving it asks for a .vspx path.
            Assert.Equal("", opened.Path);
            Assert.Equal(TimeText(project), TimeText(opened));
            // Audio tracks and note tracks without notes are not exported.
            NoteTrack imported = Assert.Single(editor.NoteTracks);
            Assert.Equal(TrackText(track) + track.Singer.Name, TrackText(imported) + imported.Singer.Name);
            Assert.Equal(track.Notes.Select(n => NoteText(project, n)), imported.Notes.Select(n => NoteText(opened, n)));
            // The pitch curve is exported every 15 ticks and read back linearly between them.
            Assert.Equal(track.PIT.Where((v, i) => i % 15 == 0), imported.PIT.Where((v, i) => i % 15 == 0));
            // Samples at 990, 1005 and 1020 are 0, -50 and 0. 1001 lies 11/15 of the way to -50,
            // which gives -36.7, stored as -36; 1010 lies 5/15 of the way back up, which gives
            // -33.3, stored as -33. The 30 at 1006 is not on a sample tick, so it is lost.
            Assert.Equal(new short[] { -36, -50, -33 }, new[] { imported.PIT[1001], imported.PIT[1005], imported.PIT[1010] });
        }

        static ProjectInfo Read(string path)
        {
            // If the file is refused, the message becomes the text of the failed assertion.
            ProjectInfo info = Project.ReadProjectInfo(path, out string message);
            Assert.True(info != null, message);
            return info;
        }

        /// <summary>
        /// Each note renders as position+duration:pitch name:lyric, separated by spaces.
        /// </summary>
        static string Notes(NoteTrackInfo track) =>
            string.Join(" ", track.NoteInfos.Select(n => $"{n.pos}+{n.duration}:{Theory.PitchString(n.pitch)}:{n.lyric}"));

        [Fact]
        public void VsqxImportReadsTempoBeatNotesLyricsAndCurves()
        {
            string path = Path.Combine(dir, "song.vsqx");
            File.WriteAllText(path,
                "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?>\n" +
                "<vsq3 xmlns=\"http://www.yamaha.co.jp/vocaloid/schema/vsq3/\"><masterTrack><resolution>480</resolution>" +
                "<timeSig><posMes>0</posMes><nume>3</nume><denomi>4</denomi></timeSig>" +
                "<tempo><posTick>0</posTick><bpm>14000</bpm></tempo><tempo><posTick>1920</posTick><bpm>9050</bpm></tempo></masterTrack>" +
                "<vsTrack><vsTrackNo>0</vsTrackNo><trackName><![CDATA[Vocal]]></trackName>" +
                "<musicalPart><posTick>1920</posTick><playTime>1920</playTime>" +
                "<mCtrl><posTick>0</posTick><attr id=\"PBS\">4</attr></mCtrl>" +
                "<mCtrl><posTick>240</posTick><attr id=\"PIT\">2048</attr></mCtrl>" +
                "<mCtrl><posTick>480</posTick><attr id=\"DYN\">100</attr></mCtrl>" +
                "<note><posTick>0</posTick><durTick>480</durTick><noteNum>60</noteNum><velocity>64</velocity><lyric><![CDATA[la]]></lyric></note>" +
                "<note><posTick>480</posTick><durTick>960</durTick><noteNum>62</noteNum><velocity>64</velocity><lyric><![CDATA[ri]]></lyric></note>" +
                "</musicalPart></vsTrack></vsq3>");

            ProjectInfo info = Read(path);

            // The file's bpm values are scaled by 100: 14000 gives 140 and 9050 gives 90.5.
            Assert.Equal(new[] { "0:140", "1920:90.5" }, info.Tempos.Select(t => t.pos + ":" + t.bpm));
            Assert.Equal("0:3/4", string.Join(" ", info.Beats.Select(b => $"{b.barIndex}:{b.beatPerBar}/{b.barDivide}")));
            NoteTrackInfo track = (NoteTrackInfo)Assert.Single(info.TrackInfos);
            Assert.Equal("Vocal", track.Name);
            // MIDI 60 is Pitch 48 (C4); positions are part position + note position.
            Assert.Equal("1920+480:C4:la 2400+960:D4:ri", Notes(track));
            Assert.Same(info.DefaultTrill, track.NoteInfos[0].trill);
            // Each curve has one entry per tick, from 0 through Duration, hence the +1.
            Assert.Equal(info.Duration + 1, track.PIT.Count);
            Assert.Equal(info.Duration + 1, track.DYN.Count);
            // PIT 2048 of 8192 with a bend range of 4 semitones is 100 cents; DYN 100 doubles to 200.
            Assert.Equal(new short[] { 0, 100, 100 }, new[] { track.PIT[2159], track.PIT[2160], track.PIT[info.Duration] });
            // The DYN point takes effect at 1920 + 480 = 2400; tick 2399 still has the curve's
            // default of 128.
            Assert.Equal(new byte[] { 128, 200 }, new[] { track.DYN[2399], track.DYN[2400] });
            // A pitch point past the project's end: the curve is read up to the end.
            File.WriteAllText(path, File.ReadAllText(path).Replace("<mCtrl><posTick>480", "<mCtrl><posTick>70000</posTick><attr id=\"PIT\">0</attr></mCtrl><mCtrl><posTick>480"));
            Assert.Equal(100, ((NoteTrackInfo)Read(path).TrackInfos[0]).PIT[info.Duration]);
        }

        [Fact]
        public void MidiImportReadsTempoBeatAndNotes()
        {
            string path = Path.Combine(dir, "song.mid");
            // 240 ticks per quarter here, 480 in the project.
            MidiEventCollection events = new MidiEventCollection(1, 240);
            // 600000 µs per quarter is 100 bpm, and the 400000 µs event below is 150 bpm. Tick
            // 1440 at 240 per quarter becomes 2880 in the project. A time signature's denominator
            // is a power of two, so 6,3 is 6/8 and 2,2 is 2/4.
            events.AddEvent(new TempoEvent(600000, 0), 0);
            events.AddEvent(new TimeSignatureEvent(0, 6, 3, 24, 8), 0);
            events.AddEvent(new TempoEvent(400000, 1440), 0);
            events.AddEvent(new TimeSignatureEvent(1440, 2, 2, 24, 8), 0);
            events.AddEvent(new TextEvent("Lead", MetaEventType.SequenceTrackName, 0), 1);
            // Doubled into project ticks, these notes are E4 at 480+480, F4 at 960+1440 and G4 at
            // 1440+480. The second one runs past the start of the third.
            foreach (var (time, note, length) in new[] { (240, 64, 240), (480, 65, 720), (720, 67, 240) })
            {
                NoteOnEvent on = new NoteOnEvent(time, 1, note, 100, length);
                events.AddEvent(on, 1);
                events.AddEvent(on.OffEvent, 1);
            }
            // PrepareForExport sorts each track's events and ends each track with an end-of-track
            // event before the file is written.
            events.PrepareForExport();
            MidiFile.Export(path, events);

            ProjectInfo info = Read(path);

            Assert.Equal(new[] { "0:100", "2880:150" }, info.Tempos.Select(t => t.pos + ":" + t.bpm));
            // 6/8 bars are 1440 ticks, so the change at tick 2880 starts bar 2.
            Assert.Equal("0:6/8 2:2/4", string.Join(" ", info.Beats.Select(b => $"{b.barIndex}:{b.beatPerBar}/{b.barDivide}")));
            NoteTrackInfo track = (NoteTrackInfo)Assert.Single(info.TrackInfos);
            Assert.Equal("Lead", track.Name);
            // The overlapped note is trimmed to end where the next one starts.
            Assert.Equal("480+480:E4:a 960+480:F4:a 1440+480:G4:a", Notes(track));

            // Opened in the editor, the imported notes get their syllables, so the project saves.
            StartEditor();
            WithDialog(path, Project.Open);
            string saved = Path.Combine(dir, "song.vspx");
            WithDialog(saved, VSEditor.EditProject.SaveAs);
            // The saved file is read back, and each note must carry at least one syllable.
            Assert.All(((NoteTrackInfo)Read(saved).TrackInfos[0]).NoteInfos, n => Assert.NotEmpty(n.SyllableInfos));
        }

        [Fact]
        public void SvpGroupsPlaceTheirLibraryAtEachOffset()
        {
            const string empty = SynthesizerVTests.Curve;
            // Every group gets the name "g" and the uuid "lib"; the main group is renamed to
            // "main" below, so only the library entry matches the references in "groups".
            string Group(string notes, string pitch) => "{\"name\":\"g\",\"uuid\":\"lib\",\"parameters\":" + SynthesizerVTests.Parameters(pitch) + ",\"notes\":[" + notes + "]}";
            // One tick is 1470000 blicks; a quarter note 705600000.
            string note = "{\"onset\":0,\"duration\":705600000,\"lyrics\":\"la\",\"phonemes\":\"\",\"pitch\":60,\"attributes\":{}}";
            string curve = "{\"mode\":\"linear\",\"points\":[0,0.0,705600000,100.0]}";
            string path = Path.Combine(dir, "groups.svp");
            // The offsets are 1411200000 / 1470000 = 960 ticks and 2822400000 / 1470000 = 1920
            // ticks. A pitchOffset of 2 raises C4 to D4 for the second copy.
            File.WriteAllText(path, "{\"time\":{\"meter\":[{\"index\":0,\"numerator\":4,\"denominator\":4}],\"tempo\":[{\"position\":0,\"bpm\":120.0}]}," +
                "\"library\":[" + Group(note, curve) + "],\"tracks\":[{\"name\":\"T\",\"mixer\":{\"gainDecibel\":-2.5,\"pan\":0.25,\"mute\":true,\"solo\":false}," +
                "\"mainGroup\":" + Group("", empty).Replace("\"lib\"", "\"main\"") + ",\"groups\":[" +
                "{\"groupID\":\"lib\",\"blickOffset\":1411200000,\"pitchOffset\":0},{\"groupID\":\"lib\",\"blickOffset\":2822400000,\"pitchOffset\":2}]}]}");

            ProjectInfo info = Read(path);

            NoteTrackInfo track = (NoteTrackInfo)Assert.Single(info.TrackInfos);
            // The mixer values come through unchanged, including mute.
            Assert.Equal(("T", -2.5f, 0.25f, true), (track.Name, track.Gain, track.Pan, track.IsMute));
            Assert.Equal("960+480:C4:la 1920+480:D4:la", Notes(track));
            // Both groups share the library's curve: each gets it from its own offset.
            Assert.Equal(new short[] { 0, 50, 0, 50 }, new[] { track.PIT[960], track.PIT[1200], track.PIT[1920], track.PIT[2160] });
        }

        [Fact]
        public void MalformedFilesAreRefusedWithAMessage()
        {
            VSEditor editor = StartEditor();
            Project project = VSEditor.EditProject;
            // The files are: a vspx cut off after its first element, a vspx whose sample rate is
            // not a number, truncated JSON, a vsqx with an empty vsq5 root, and bytes that begin
            // like a MIDI header but are not one.
            var files = new[]
            {
                ("cut.vspx", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?>\n<VSPX>\r\n\t<Project>\r\n\t\t<SamplesPerSec>44100</SamplesPerSec>\r\n"),
                ("bad.vspx", "<?xml version=\"1.0\"?>\n<VSPX>\r\n<Project>\r\n<SamplesPerSec>many</SamplesPerSec>\r\n</Project>\r\n</VSPX>\r\n"),
                ("bad.svp", "{\"time\":{\"meter\":[]},\"tracks\":["),
                ("bad.vsqx", "<?xml version=\"1.0\"?><vsq5></vsq5>"),
                ("bad.mid", "MThd, not really"),
            };
            foreach (var (name, text) in files)
            {
                File.WriteAllText(Path.Combine(dir, name), text);
                WithDialog(Path.Combine(dir, name), Project.Open);
                // Each refusal must name the file in the editor's message, and the project being
                // edited must stay the same object.
                Assert.Contains(name, editor.Message.text);
                Assert.Same(project, VSEditor.EditProject);
            }
        }
    }
}
