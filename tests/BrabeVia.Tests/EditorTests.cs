using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static BrabeVia.Tests.EditorSession;

namespace BrabeVia.Tests
{
    /// <summary>
    /// The editor as the host starts it (Player editor), driven by the host's input lines.
    /// </summary>
    public class EditorTests
    {
        const string Panels = "Canvas/TrackList/TrackPanelContent/";
        const string Rows = "Canvas/TrackWindow/TrackInterface/";
        const string Axis = "Canvas/TrackAxis/TrackAxisInterface/";

        /// <summary>Runs the editor in root with these lines; returns what it printed.</summary>
        static string Run(string root, params string[] lines)
        {
            Application.RootPath = root;
            StringWriter output = new StringWriter();
            Player.Host.Run("editor", 2, new StringReader(string.Join("\n", lines) + "\n"), output);
            return output.ToString();
        }

        static string Session(string[] lines, Action check) => EditorSession.Run(null, () => { Do(lines); check(); });

        [Fact]
        public void StartUpSetsTheEditorUpFromTheSettingsAndWritesThemOnQuit()
        {
            string root = NewRoot();
            string output = Run(root);

            Assert.DoesNotContain("Exception", output);
            VSEditor editor = Editor;
            // The default project: 120 bpm, 4/4, one note track of the shipped singer, shown.
            Assert.Equal(120, VSEditor.EditProject.Tempos.Single().bpm);
            Assert.Equal(4, VSEditor.EditProject.Beats.Single().barDivide);
            Assert.Same(VSEditor.EditTrack, VSEditor.EditProject.Tracks.Single());
            Assert.Equal("Default", VSEditor.EditTrack.Singer.Name);
            Assert.Same(VSEditor.EditTrack, Get<TrackBox>(Rows + "P_TrackBox(Clone)#0").Track);
            Assert.True(editor.PianoWindowRender.BuiltMesh.currentVertCount > 0);
            Assert.Equal("1", Engine.Find("Canvas/PianoWindow/PianoTimeAxis/PianoTimeAxisInterface").transform.GetChild(1).Find("Text").GetComponent<Text>().text);
            Assert.Equal("120.00", Get<Text>(Axis + "Tempo/P_BPM(Clone)/Text").text);
            // First run: the settings name the shipped singer, the start colours become "Default".
            string settings = File.ReadAllText(editor.SettingPath);
            Assert.Contains("SingerPath=" + editor.DefaultSingerPath + "\r\n", settings);
            Assert.Contains("ColorSetting=Default\r\n", settings);
            Assert.Equal(new[] { "Default" }, editor.ColorChoose.options.Select(o => o.text));
            string command = "\"" + Environment.GetCommandLineArgs()[0] + "\" \"%1\"";
            Assert.Equal(command, Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("BrabeVia.vspx\\shell\\open\\command").GetValue(""));

            // A second start reads what the settings file says: another theme, another wheel action.
            string dark = Path.Combine(editor.ColorSettingPath, "Dark.ini");
            File.WriteAllText(dark, File.ReadAllText(Path.Combine(editor.ColorSettingPath, "Default.ini")).Replace("PianoBlackKey=RGBA(0.850, 0.850, 0.870, 1.000)", "PianoBlackKey=RGBA(0.100, 0.200, 0.300, 1.000)"));
            File.WriteAllText(editor.SettingPath, settings.Replace("ColorSetting=Default", "ColorSetting=Dark").Replace("Scroll.None=Scale", "Scroll.None=VerticalMove"));
            // The theme reads the same under a culture with a decimal comma.
            InCulture("de-DE", () => Run(root));

            editor = Editor;
            Assert.Equal(new Color(0.1f, 0.2f, 0.3f, 1), editor.PianoWindowRender.BlackKey);
            Assert.Equal("Dark", editor.ColorChoose.captionText.text);
            Assert.Equal(VSEditor.ScrollType.VerticalMove, editor.ScrollMatch["None"]);
            Assert.Single(editor.UserSingerPaths);
            Assert.Contains("Scroll.None=VerticalMove\r\n", File.ReadAllText(editor.SettingPath));
        }

        [Fact]
        public void StartUpWithNoReadableSingerUsesTheShippedOne()
        {
            string log = EditorSession.Run("/nonexistent/Nobody", () => Assert.Equal("Default", VSEditor.EditTrack.Singer.Name));
            Assert.Contains("无法读取歌手：/nonexistent/Nobody", log);
            Assert.DoesNotContain("Exception", log);
        }

        [Fact]
        public void TracksComeFromTheMenusUndoAndTakeTheirPanelFields()
        {
            string[] lines = Menu("Track", "NewNoteTrack").Concat(Menu("Track", "NewMonoTrack")).Concat(Menu("Track", "NewStereoTrack"))
                .Concat(new[] { "click " + Rows + "P_TrackBox(Clone)#2 left 400 740" }).Concat(Menu("Track", "DeleteTrack")).Concat(new[]
                {
                    "dblclick " + Panels + "P_TrackPanel(Clone)#0/TrackName", "type " + Panels + "P_TrackPanel(Clone)#0/NameInput Lead",
                    "type " + Panels + "P_TrackPanel(Clone)#0/GainSlider -60",
                    "dblclick " + Panels + "P_TrackPanel(Clone)#0/PanText", "type " + Panels + "P_TrackPanel(Clone)#0/PanInput 0.5",
                    "type " + Panels + "P_TrackPanel(Clone)#1/Mute on", "type " + Panels + "P_TrackPanel(Clone)#1/Solo on",
                    "hold C", "click " + Panels + "P_TrackPanel(Clone)#0", "release C", "click Canvas/SingerColor/Color",
                    "type Canvas/ColorPicker/RText 255", "type Canvas/ColorPicker/GText 0", "type Canvas/ColorPicker/BText 0",
                    "dblclick " + Rows + "P_TrackBox(Clone)#1 left 400 820",
                }).ToArray();
            Assert.DoesNotContain("Exception", Session(lines, () =>
            {
                var tracks = VSEditor.EditProject.Tracks;
                Assert.Equal(new[] { typeof(NoteTrack), typeof(NoteTrack), typeof(StereoTrack) }, tracks.Select(t => t.GetType()));
                Assert.False(Engine.Find(Panels + "P_TrackPanel(Clone)#2").activeSelf);
                Assert.Equal("Lead", tracks[0].Name);
                Assert.Equal("Lead", Editor.TrackChoose.options[0].text);
                Assert.Equal(-6f, tracks[0].Gain);
                Assert.Equal("-6", Get<Text>(Panels + "P_TrackPanel(Clone)#0/GainText").text);
                Assert.Equal(0.5f, tracks[0].Pan);
                Assert.True(tracks[1].IsMute && tracks[1].IsSolo);
                Assert.Equal(new Color(1, 0, 0, 1), tracks[0].Color);
                Assert.Equal(new Color(1, 0, 0, 1), tracks[0].TrackPanel.Back.color);
                Assert.Same(tracks[1], VSEditor.EditTrack);
                Assert.Equal(1, Editor.TrackChoose.value);

                // Undo brings the mono track back as the last row, then takes the stereo one away; redo
                // puts it back.
                Do("hold LeftControl", "key Z");
                Assert.IsType<MonoTrack>(tracks[3]);
                Assert.Equal(new Vector2(0, -320), tracks[3].TrackBox.rectTransform.anchoredPosition);
                Do("key Z");
                Assert.Equal(3, tracks.Count);
                Assert.False(Engine.Find(Panels + "P_TrackPanel(Clone)#3").activeSelf);
                Do("key Y", "release LeftControl");
                Assert.IsType<StereoTrack>(tracks[3]);
                Assert.Equal(new Vector2(0, -320), tracks[3].TrackPanel.GetComponent<RectTransform>().anchoredPosition);

                // A 1 s clip at pos 1920 on the stereo row: a right click on it, after a left press
                // on the empty row, selects the clip and opens the clip menu.
                string wav = Path.Combine(Application.RootPath, "s.wav");
                new StereoAudio(44100, 16, new float[44100], new float[44100]).WriteWAV(wav);
                Do("wait", "dblclick " + Rows + "P_TrackBox(Clone)#3 left 349 660", wav, "wait",
                    "click " + Rows + "P_TrackBox(Clone)#3 left 600 660", "click " + Rows + "P_TrackBox(Clone)#3 right 360 660");
                Assert.True(Editor.SequenceMenu.activeSelf);
                Assert.Same(((StereoTrack)tracks[3]).Sequences.Single(), Editor.SelectedSequences.Single());

                // Deleting the note track above the edited one keeps the dropdown on the edited
                // track, and through its undo.
                string edited = tracks[1].Name;
                Do("click " + Rows + "P_TrackBox(Clone)#0 right 400 900", "click Canvas/NoteTrackMenu/DeleteTrack");
                Assert.Equal((0, edited), (Editor.TrackChoose.value, Editor.TrackChoose.captionText.text));
                Do("hold LeftControl", "key Z", "release LeftControl");
                Assert.Equal((0, edited), (Editor.TrackChoose.value, Editor.TrackChoose.captionText.text));
                Do("type Canvas/Toolbar/TrackChoose Lead");
                Assert.Equal("Lead", VSEditor.EditTrack.Name);
            }));
        }

        [Fact]
        public void TempoAndTimeSignatureChangesAreAddedEditedAndDeleted()
        {
            // x 400 is pos 4000 at the start zoom, snapped to 3840 (four seconds at 120 bpm); x 600
            // lies in bar 6.
            string[] lines = { "dblclick " + Axis + "Tempo left 400 970", "type Canvas/TempoInput 150", "dblclick " + Axis + "Beat left 600 950", "type Canvas/BeatInput 3/4" };
            Assert.DoesNotContain("Exception", Session(lines, () =>
            {
                Project project = VSEditor.EditProject;
                Assert.Equal(new[] { 0, 3840 }, project.Tempos.Select(t => t.pos));
                Assert.Equal(150, project.Tempos[1].bpm);
                // The tempo starts at the first sample at or after its pos.
                Assert.InRange(project.Tempos[1].Index, 4 * 44100, 4 * 44100 + 1);
                Assert.Equal("150.00", Get<Text>(Axis + "Tempo/P_BPM(Clone)#1/Text").text);
                Assert.Equal(new[] { 0, 6 }, project.Beats.Select(b => b.barIndex));
                Assert.Equal(6 * 1920, project.Beats[1].Pos);
                Assert.Equal("3 / 4", Get<Text>(Axis + "Beat/P_BEAT(Clone)#1/Text").text);

                // Editing the first ones re-indexes what follows; deleting the first ones is refused.
                Do("dblclick " + Axis + "Tempo/P_BPM(Clone)", "type Canvas/TempoInput 90", "dblclick " + Axis + "Beat/P_BEAT(Clone)", "type Canvas/BeatInput 6/8", "dblclick " + Axis + "Tempo/P_BPM(Clone) right");
                Assert.InRange(project.Tempos[1].Index, 4 * 44100 * 4 / 3, 4 * 44100 * 4 / 3 + 1);
                Assert.Equal(6 * 1440, project.Beats[1].Pos);
                Assert.Equal(6 * 1440 * 0.025f, Get<RectTransform>(Axis + "Beat/P_BEAT(Clone)#1").anchoredPosition.x, 3);
                Assert.Equal(2, project.Tempos.Count);
                Assert.Equal("不能删除第一个速度标记！", Editor.Message.text);

                Do("dblclick " + Axis + "Tempo/P_BPM(Clone)#1 right", "dblclick " + Axis + "Beat/P_BEAT(Clone)#1 right");
                Assert.Single(project.Tempos);
                Assert.Single(project.Beats);
                Assert.Null(Engine.Find(Axis + "Beat/P_BEAT(Clone)#1"));
            }));
        }

        [Fact]
        public void ViewsScrollZoomAndChangeGridScaleAndColours()
        {
            string[] lines =
            {
                // The wheel over the piano view at view x 500 (pos 5000): zoom in keeps pos 5000 there.
                "scroll Canvas/PianoWindow/PianoView 1 560 400",
                "hold LeftShift", "scroll Canvas/PianoWindow/PianoView 1 560 400", "release LeftShift",
                "hold LeftAlt", "scroll Canvas/PianoWindow/PianoView 1 560 400", "release LeftAlt",
                // Over the track window at view x 200 (pos 8000), then Ctrl + wheel down: 200 units on.
                "scroll Canvas/TrackWindow 1 500 800", "hold LeftControl", "scroll Canvas/TrackWindow -2 500 800", "release LeftControl",
                "type Canvas/PianoWindow/ParameterButtons/GENShow on",
                "hold LeftControl LeftShift LeftAlt", "key Alpha2", "release LeftControl LeftShift LeftAlt",
                "click Canvas/Menu/Color", "click Canvas/Menu/Color/Panel/PianoBlackKey",
                "type Canvas/ColorPicker/RText 10", "type Canvas/ColorPicker/GText 20", "type Canvas/ColorPicker/BText 30",
            };
            Assert.DoesNotContain("Exception", Session(lines, () =>
            {
                VSEditor editor = Editor;
                Assert.Equal(0.125f, editor.PianoScaleX, 5);
                Assert.Equal(500 - 5000 * 0.125f, editor.PianoInterface.anchoredPosition.x, 2);
                // Shift + wheel up: 100 units up (the roll starts with key 57 at y 100).
                Assert.Equal(-57 * 20 + 100 - 100, editor.PianoInterface.anchoredPosition.y, 2);
                Assert.Equal(editor.PianoInterface.anchoredPosition.x, editor.PianoTimeAxisInterface.anchoredPosition.x);
                Assert.Equal(32, editor.PianoQuantificationLevel);
                Assert.Equal(0.03125f, editor.TrackScaleX, 5);
                Assert.Equal(200 - 8000 * 0.03125f - 200, editor.TrackInterface.anchoredPosition.x, 2);
                Assert.Equal(editor.TrackInterface.anchoredPosition.x, editor.TrackAxisRender.Self.anchoredPosition.x);
                Assert.Equal(61440 * 0.03125f, VSEditor.EditTrack.TrackBox.rectTransform.sizeDelta.x, 2);
                Assert.True(editor.PianoWindow.GEN.BuiltMesh.currentVertCount > 0);
                Assert.Equal(2f, editor.CanvasScaler.scaleFactor, 3);
                Assert.True(VSEditor.ScaleByUser);

                // The picked colour shows at once; Yes keeps it and the theme saves it.
                Assert.Equal((Color)new Color32(10, 20, 30, 255), editor.PianoWindowRender.BlackKey);
                Do("click Canvas/ColorPicker/Yes");
                Do(Menu("Color", "SaveColor"));
                Assert.Contains("PianoBlackKey=RGBA(0.039, 0.078, 0.118, 1.000)", File.ReadAllText(Path.Combine(editor.ColorSettingPath, "Default.ini")));

                // A press on the square at the shown S 0, V 78 keeps hue 240; a lone '-' waits for
                // its digits; the square is redrawn into the same sprite.
                ColorPicker picker = editor.ColorPicker;
                Do(Menu("Color", "PianoBlackKey").Concat(new[] { "type Canvas/ColorPicker/RText 200", "type Canvas/ColorPicker/GText 200", "type Canvas/ColorPicker/BText 201" }).ToArray());
                Sprite square = picker.SVImage.sprite;
                Vector3 sv = picker.SVImage.rectTransform.position;
                Do("click Canvas/ColorPicker " + (int)sv.x + " " + (int)(sv.y + 78 * 2));
                Assert.Equal("240", picker.HText.text);
                Do("type Canvas/ColorPicker/HText -", "type Canvas/ColorPicker/HText -30");
                Assert.Equal("330", picker.HText.text);
                // A '-' left in the hue field reads as 0 when the saturation changes, and the picker
                // goes on answering: hue 120 is green.
                Do("type Canvas/ColorPicker/HText -", "type Canvas/ColorPicker/SText 50", "type Canvas/ColorPicker/HText 120");
                Assert.True(picker.GSlider.value > picker.RSlider.value);
                Assert.Same(square, picker.SVImage.sprite);
            }));
        }
    }
}
