using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using static BrabeVia.Tests.EditorSession;

namespace BrabeVia.Tests
{
    /// <summary>
    /// Sound in the editor as the host starts it (Player editor): the note tracks' render threads,
    /// playback from the cursor through the audio output, the wav exports and the audio clips.
    /// </summary>
    public class SoundTests
    {
        const string Rows = "Canvas/TrackWindow/TrackInterface/P_TrackBox(Clone)";
        const string Panels = "Canvas/TrackList/TrackPanelContent/P_TrackPanel(Clone)";
        const int Fs = 44100;

        static string dir => Application.RootPath;
        static string Session(Action check) => EditorSession.Run(null, check);

        /// <summary>A double click on a row at pos (snapped to the beat) opening its file dialog.</summary>
        static string[] AddClip(int row, int pos, string path)
        {
            // Clicks on one row less than half a second apart would count as another double click.
            return new[] { "wait", "dblclick " + Rows + "#" + row + " left " + (300 + pos * 0.025f + 1) + " " + (900 - 80 * row), path };
        }

        static string Wav(string name, int count, float hz, float level)
        {
            string path = Path.Combine(dir, name);
            new MonoAudio(Fs, 16, Enumerable.Range(0, count).Select(i => level * Mathf.Sin(2 * Mathf.PI * hz * i / Fs)).ToArray()).WriteWAV(path);
            return path;
        }

        static void WaitFor(Func<bool> done)
        {
            for (DateTime end = DateTime.Now.AddSeconds(60); !done() && DateTime.Now < end; Thread.Sleep(10))
                Engine.RunFrame();
            Assert.True(done());
        }

        static double Rms(float[] data, int channels, double from, double to) =>
            Math.Sqrt(Enumerable.Range((int)(from * Fs), (int)((to - from) * Fs)).Average(i => (double)data[i * channels] * data[i * channels]));

        /// <summary>The project of the playback and export tests: note a (A4) at 0.5-1 s, a 0.5 s clip at 2 s.</summary>
        static void MakeProject()
        {
            Do(Menu("Track", "NewMonoTrack").Concat(AddClip(1, 1920, Wav("clip.wav", Fs / 2, 1000, 8000))).ToArray());
            // The wave view draws the new note while the render thread is held, not as it renders.
            VSEditor.EditTrack.Pause();
            VSEditor.EditTrack.InsertNote(new Note(480, 480, Pitch.A4, "a", Trill.DefaultTrill));
            Do("frames 1");
            VSEditor.EditTrack.Runable--;
        }

        [Fact]
        public void NoteTracksRenderInTheBackgroundFromTheirStartUntilQuit()
        {
            NoteTrack first = null, second = null;
            Assert.DoesNotContain("Exception", Session(() =>
            {
                first = VSEditor.EditTrack;
                Do(Menu("Track", "NewNoteTrack"));
                second = Editor.NoteTracks[1];
                Assert.True(first.RENDER.IsAlive && second.RENDER.IsAlive);
                first.InsertNote(new Note(480, 480, Pitch.A4, "a", Trill.DefaultTrill));
                EditorSession.WaitRendered(first);
                // An edit pauses the thread; what it changes is rendered after it.
                first.InsertNote(new Note(960, 960, Pitch.C4, "ka", Trill.DefaultTrill));
                Assert.Equal(0, first.Runable);
                EditorSession.WaitRendered(first);
                // The singer has no voice bank: each vowel is the default sine at its note's pitch.
                foreach ((Syllable s, double hz) in new[] { (first.Notes[0].Syllables[1][0], 440.0), (first.Notes[1].Syllables[1].Last(), 261.6) })
                {
                    Assert.Equal(s.End - s.Start, s.Voiced.Count);
                    Assert.Empty(s.Voiceless);
                    float[] v = s.Voiced.Skip(Fs / 10).Take(Fs / 4).ToArray();
                    Assert.InRange(Enumerable.Range(1, v.Length - 1).Count(i => v[i - 1] < 0 && v[i] >= 0) * 4.0, hz - 8, hz + 8);
                    Assert.InRange(v.Max(), 1000, 32768);
                }
            }));
            Assert.True(first.RENDER.Join(2000) && second.RENDER.Join(2000));
        }

        [Fact]
        public void SpacePlaysTheSoundingTracksFromTheCursorAndMovesIt()
        {
            Assert.DoesNotContain("Exception", Session(() =>
            {
                MakeProject();
                EditorSession.WaitRendered(VSEditor.EditTrack);
                VSEditor editor = Editor;
                // A click on the ruler's bar numbers puts the cursor on the grid (a quarter: pos 480).
                Do("click Canvas/TrackAxis/TrackAxisInterface/BarIndex left 313 990");
                Assert.Equal(480, editor.CursorPos);
                // Plays 3 s from 0.25 s (pos 240): the note 0.25-0.75 s in, the clip 1.75-2.25 s.
                float[] Play()
                {
                    editor.CursorPos = 240;
                    AudioOutput.Clear();
                    Do("key Space", "frames 176", "key Space");
                    Assert.False(editor.IsPlay);
                    return AudioOutput.Samples.ToArray();
                }
                float[] all = Play();
                // Pulled until the stop (the last blocks of the frames after it are silent).
                Assert.InRange(editor.CursorPos, 240 + (AudioOutput.FramesPulled - 3 * 1024) * 960f / Fs, 240 + AudioOutput.FramesPulled * 960f / Fs);
                Assert.Equal(editor.Pos2TrackX(editor.CursorPos), editor.TrackCursor.anchoredPosition.x, 2);
                Assert.Equal(editor.Pos2PianoX(editor.CursorPos), editor.PianoCursor.anchoredPosition.x, 2);
                Assert.InRange(Rms(all, 2, 0.3, 0.7), 0.03, 0.2);
                Assert.InRange(Rms(all, 2, 0.8, 1.7), 0, 1e-6);
                Assert.InRange(Rms(all, 2, 1.8, 2.2), 0.168, 0.177);
                Assert.InRange(Rms(all, 2, 2.3, 2.9), 0, 1e-6);
                // Both channels, pan 0.
                Assert.Equal(all.Where((v, i) => i % 2 == 0), all.Where((v, i) => i % 2 == 1));

                // Solo the clip's track, then mute it.
                Do("type " + Panels + "#1/Solo on");
                float[] solo = Play();
                Assert.InRange(Rms(solo, 2, 0.3, 0.7), 0, 1e-6);
                Assert.InRange(Rms(solo, 2, 1.8, 2.2), 0.168, 0.177);
                Do("type " + Panels + "#1/Solo off", "type " + Panels + "#1/Mute on");
                float[] muted = Play();
                Assert.Equal(Rms(all, 2, 0.3, 0.7), Rms(muted, 2, 0.3, 0.7), 6);
                Assert.InRange(Rms(muted, 2, 1.8, 2.2), 0, 1e-6);
            }));
        }

        [Fact]
        public void ExportsWriteTheMixdownTheTrackAndItsPartsWithProgress()
        {
            string mix = null, track = null, harmonic = null, noise = null;
            string log = Session(() =>
            {
                MakeProject();
                (mix, track, harmonic, noise) = (Path.Combine(dir, "mix.wav"), Path.Combine(dir, "track.wav"), Path.Combine(dir, "harmonic.wav"), Path.Combine(dir, "noise.wav"));
                // Straight after the edit, before the render thread has got to the note.
                foreach ((string entry, string path) in new[] { ("Mix", mix), ("Track", track), ("Harmonic", harmonic), ("Noise", noise) })
                {
                    Do(Menu("ExportWAV", entry).Concat(new[] { path }).ToArray());
                    WaitFor(() => !Engine.Find("Canvas/ProgressWindow").activeSelf);
                    // The window's last frame shows the thread's last progress.
                    Assert.Equal("正在写入文件……", Get<UnityEngine.UI.Text>("Canvas/ProgressWindow/Info").text);
                    Assert.Equal(entry == "Mix" ? "2 / 2" : "90 / 100", Get<UnityEngine.UI.Text>("Canvas/ProgressWindow/Value").text);
                    Assert.Equal("已导出：" + path, Editor.Message.text);
                }
            });
            Assert.DoesNotContain("Exception", log);
            StereoAudio m = StereoAudio.ReadWAV(mix);
            // The longest track: the clip ends at 2.5 s (the note track's length is its last note's
            // end plus 1 s).
            Assert.Equal(Fs * 5 / 2, m.Length);
            Assert.InRange(Rms(m.leftData, 1, 0.55, 0.95), 1000, 6000);
            Assert.InRange(Rms(m.leftData, 1, 2.05, 2.45), 5500, 5800);
            Assert.InRange(Rms(m.leftData, 1, 1.05, 1.95), 0, 0.5);
            Assert.Equal(m.leftData, m.rightData);
            MonoAudio t = MonoAudio.ReadWAV(track), h = MonoAudio.ReadWAV(harmonic), n = MonoAudio.ReadWAV(noise);
            Assert.Equal(new[] { Fs * 2, Fs * 2, Fs * 2 }, new[] { t.Length, h.Length, n.Length });
            // The track alone is the mixdown without the clip; the default sine has no noise part.
            Assert.True(t.data.Select((v, i) => Math.Abs(v - m.leftData[i])).Max() <= 1);
            Assert.Equal(t.data, h.data);
            Assert.All(n.data, v => Assert.Equal(0, v));
        }

        [Fact]
        public void ClipsAreAddedFromWavsAndMp3sSelectedMovedAndDrawn()
        {
            Assert.DoesNotContain("Exception", Session(() =>
            {
                string mp3 = Path.Combine(dir, "a.mp3");
                // 0.1 s of 440 Hz at 16000, encoded as mono mp3 (32 kbit/s).
                File.WriteAllBytes(mp3, Convert.FromBase64String("//NAxAAUSGacH1gYAHZJbsGds7Z2ztnbX5+IOQoGX/AITGUxjLRphtfh+WUlJGJZSUgIA+D4Ph/BDlwf5R050+7p93T7nVAMP5MEOAz/d05cHwQBAEAQAYPg/SCDtKpsRaCDDDDCAUD/80LECRbRFsGXmmgCADSljaVlyZCXKFHMYM0IfIGSgeGQlD557DdinZDZBbQnv47hhhhvx2jCiWkl/j2HsYl0kf/Mi8XkS6XT35YKgqIgr/wVEQVBURBU7/+VEQVDRaqWqOmADAAYMAD/80DECRQIWigB3xAAERAIhgW4GcYGiIhGDMhoBhsIKsYUWMfGR+j0h5QKWCZKwOPhAxoYECA0GByghBgQ4BGYCwAkmAUgFgBAEQUAUzv5zv/L//bVCgJtJqBd7zFwAYAAA4AoMA/Ab//zQsQTF4BaMHdfAAAwE4MFMBxCIzC7wkkw44UuMXUCqDlNh6Axf0NNMBkBnDBJAMIwNICcIAEMMAEkjSgAaBwAJAliOf7v1X/9n9uv/79tX06/8b//9G+Wphoj4fj8fj8fgcAAD5jNsv/zQMQRGKmy/l+YgAImaPCsjpLZbPB9R4ltLG+8t/jJok+ArBjEYXK6JuDeIPlGS8+ybiUhcpFhc36b3ICTRAiiUv777k0UThkdMDL/7/mZgcMzBQOM//LggDhkMGjKG6wF5FskATvo//NCxAkWgLpkFdhIAJqKLMDCo3yBRXkYcu5r1G0lE0vC8zAVBWW2I1ffVhomKilmkUyEEWrjkpWqhkhTwVPQ6VBbiUGga4NHssDVR4RPiJR6o8IsRKfUe4NKfLHuIkxBTUUzLjEwMKqq"));
                string[] lines = Menu("Track", "NewMonoTrack").Concat(Menu("Track", "NewStereoTrack")).Concat(AddClip(1, 1920, Wav("a.wav", Fs / 2, 1000, 8000)))
                    .Concat(AddClip(2, 3840, Path.Combine(dir, "s.wav"))).Concat(AddClip(1, 5760, mp3)).ToArray();
                new StereoAudio(22050, 16, new float[Fs / 2], Enumerable.Repeat(4000f, Fs / 2).ToArray()).WriteWAV(Path.Combine(dir, "s.wav"));
                Do(lines);
                MonoTrack mono = (MonoTrack)VSEditor.EditProject.Tracks[1];
                StereoTrack stereo = (StereoTrack)VSEditor.EditProject.Tracks[2];
                Assert.Equal(new[] { Fs * 2, Fs * 6 }, mono.Sequences.Select(s => s.Index));
                Assert.Equal(Fs / 2, mono.Sequences[0].pcm.data.Length);
                // The mp3, decoded, holds its 0.1 s (and the encoder's padding).
                Assert.InRange(mono.Sequences[1].pcm.data.Length, Fs / 10, Fs / 10 + 3000);
                Assert.InRange(mono.Sequences[1].pcm.data.Max(), 14000, 18000);
                // The 22050 Hz stereo clip is resampled to the project's rate.
                Assert.Equal(Fs * 4, stereo.Sequences.Single().Index);
                Assert.InRange(stereo.Sequences[0].EI - stereo.Sequences[0].Index, Fs - 8, Fs + 8);
                // Drawn in their rows: the clip's columns, 24 pixels per second.
                Assert.Equal(4 + 4 * (12 + 3), mono.TrackBox.BuiltMesh.currentVertCount);
                // The clip's first column spans its first samples: ±8000 is ±9.8 units.
                Assert.InRange(mono.TrackBox.BuiltMesh.Vertices[6].position.y - mono.TrackBox.BuiltMesh.Vertices[4].position.y, 19, 20);

                // Pressing the clip selects it; dragging it 1000 ticks right moves it 960 (snapped
                // to the beat): from 2 s to 3 s.
                Do("wait", "drag " + Rows + "#1 left 355 820 380 820");
                Assert.Same(mono.Sequences[0], Editor.SelectedSequences.Single());
                Assert.True(mono.Sequences[0].isSelected);
                Assert.Equal(2880, mono.Sequences[0].StartPos);
                Assert.Equal(Fs * 3, mono.Sequences[0].Index);
                // Heard and drawn where it went, with the selection's background (pixels 72 to 84).
                Assert.Equal(0, mono.GetFloatData(Fs * 2, Fs).Max());
                Assert.InRange(mono.GetFloatData(Fs * 3, Fs / 2).Max(), 7900, 8000);
                Assert.Contains(mono.TrackBox.BuiltMesh.Vertices, v => v.position == new Vector3(72, 80) || v.position == new Vector3(84, 80));

                // Zoomed in, the view starts inside the mono clip: its left column leaves out a peak
                // at the clip's start; the stereo clip's first column holds its first sample.
                mono.Sequences[0].pcm.data[0] = 30000;
                stereo.Sequences[0].pcm.leftData[0] = 8000;
                Do("scroll " + Rows + "#1 15 378 820");
                Assert.DoesNotContain(mono.TrackBox.BuiltMesh.Vertices, v => v.position.y > 50 && v.position.y < 79);
                Assert.Contains(stereo.TrackBox.BuiltMesh.Vertices, v => v.position.y > 64 && v.position.y < 66);
            }));
        }

        [Fact]
        public void ClipsAtAFastTempoAreDrawnZoomedInAtTheirEnd()
        {
            // At 1000 bpm from about pos 4000, 0.5 s clips at pos 4800 end near pos 8800; zoomed in
            // there (then scrolled a pixel at a time) a pixel holds fewer samples than the
            // waveform's read step.
            Assert.DoesNotContain("Exception", Session(() =>
            {
                string s = Path.Combine(dir, "s.wav");
                new StereoAudio(Fs, 16, new float[Fs / 2], Enumerable.Repeat(4000f, Fs / 2).ToArray()).WriteWAV(s);
                Do(Menu("Track", "NewMonoTrack").Concat(Menu("Track", "NewStereoTrack"))
                    .Concat(new[] { "dblclick Canvas/TrackAxis/TrackAxisInterface/Tempo left 400 970", "type Canvas/TempoInput 1000" })
                    .Concat(AddClip(1, 4800, Wav("a.wav", Fs / 2, 1000, 8000))).Concat(AddClip(2, 4800, s)).Concat(new[] { "scroll " + Rows + "#1 30 520 820", "hold LeftControl" }).Concat(Enumerable.Repeat("scroll " + Rows + "#1 0.01 520 820", 6)).ToArray());
                Assert.Single(((MonoTrack)VSEditor.EditProject.Tracks[1]).Sequences);
                Assert.Single(((StereoTrack)VSEditor.EditProject.Tracks[2]).Sequences);
            }));
        }

        [Fact]
        public void AStereoWavIsRefusedOnAMonoTrack()
        {
            string log = Session(() =>
            {
                string path = Path.Combine(dir, "s.wav");
                new StereoAudio(Fs, 16, new float[100], new float[100]).WriteWAV(path);
                Do(Menu("Track", "NewMonoTrack").Concat(AddClip(1, 0, path)).ToArray());
                Assert.Empty(((MonoTrack)VSEditor.EditProject.Tracks[1]).Sequences);
                Assert.Equal("非法的单声道音频！", Editor.Message.text);
            });
            Assert.DoesNotContain("Exception", log);
        }

        [Fact]
        public void AGarbledWavIsRefusedWithoutHanging()
        {
            string log = Session(() =>
            {
                string mono = Path.Combine(dir, "g.wav"), stereo = Path.Combine(dir, "text.wav");
                File.WriteAllBytes(mono, Enumerable.Range(0, 3000).Select(i => (byte)(i * 7919 % 251)).ToArray());
                File.WriteAllText(stereo, "not a wave\n");
                Do(Menu("Track", "NewMonoTrack").Concat(Menu("Track", "NewStereoTrack")).Concat(AddClip(1, 0, mono)).ToArray());
                Assert.Equal("非法的单声道音频！", Editor.Message.text);
                Do(AddClip(2, 0, stereo));
                Assert.Equal("非法的立体声音频！", Editor.Message.text);
                Assert.Empty(((MonoTrack)VSEditor.EditProject.Tracks[1]).Sequences);
            });
            Assert.DoesNotContain("Exception", log);
        }
    }
}
