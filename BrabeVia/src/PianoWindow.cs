using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrabeVia
{
    /// <summary>
    /// The piano roll's parameter lanes, overlays and the sample/symbol editors of the
    /// syllable boundaries, and the editing done with the mouse and keys over them:
    /// a left press on an empty place of the roll adds a note (dragging stretches it over the
    /// grid); a lane whose Edit toggle is on is drawn with a left drag and cleared to its default
    /// with a right drag (PIT over the roll itself); with the wave view's edit toggle on, its cut
    /// marks are dragged; Delete, Ctrl+C, Ctrl+V and Ctrl+Up/Down delete, copy, paste (at the
    /// mouse) and transpose.
    /// </summary>
    public class PianoWindow : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
    {
        public VSEditor VSEditor;
        public DYN DYN;
        public STR STR;
        public BRI BRI;
        public VOC VOC;
        public BRE BRE;
        public GEN GEN;
        public GWL GWL;
        public XSY XSY;
        public PIT PIT;
        public CUR CUR;
        public Anchor Anchor;

        /// <summary>
        /// Notes shown as half-transparent previews, kept sorted by pos (PianoWindowRender.DrawPreviewNotes).
        /// </summary>
        public List<NoteView> PreviewNotes = new List<NoteView>();

        /// <summary>
        /// The boundary cell the sample list or the symbol input writes back to.
        /// </summary>
        public Sample EditSample;
        public Dropdown SampleChoose;
        public RectTransform SampleList;
        public InputField SymbolInput;
        /// <summary>
        /// False while code sets SampleChoose.value, so the change is not taken as a pick.
        /// </summary>
        public bool isSampleUser = true;

        /// <summary>
        /// Lyric of a note added with the mouse.
        /// </summary>
        private const string DefaultLyric = "a";
        /// <summary>
        /// A press this close to a cut mark of the wave view (canvas units) takes the mark.
        /// </summary>
        private const float CURDistance = 4;

        private enum EditMode { None, NewNote, Curve, PIT, CUR }
        private EditMode mode = EditMode.None;
        private bool clear;

        // New note
        private int newPos;
        private int newEnd;
        private int newPitch;

        // Parameter curves
        private NoteTrack editTrack;
        private List<CurveLane> editLanes = new List<CurveLane>();
        private List<List<byte>> origins = new List<List<byte>>();
        private List<short> originPIT;
        private int lastPos;
        private float lastValue;
        private int minPos;
        private int maxPos;

        // Cut marks
        private NoteTrackWaveRender.CURMove CURLong;
        private NoteTrackWaveRender.CURPointMove CURShort;

        private NoteSequence copy;
        private Singer sampleSinger;

        private void Update()
        {
            // Keys typed into a text field are not commands.
            if (VSEditor.LyricInput.isFocused || SymbolInput.isFocused)
            {
                return;
            }
            if (Input.GetKeyDown(KeyCode.Delete))
            {
                DeleteSelectedNotes();
            }
            else if (VSEditor.Ctrl && Input.GetKeyDown(KeyCode.C))
            {
                Copy();
            }
            else if (VSEditor.Ctrl && Input.GetKeyDown(KeyCode.V))
            {
                Paste(Input.mousePosition);
            }
            else if (VSEditor.Ctrl && Input.GetKeyDown(KeyCode.UpArrow))
            {
                VSEditor.EditTrack.Sharp(1);
            }
            else if (VSEditor.Ctrl && Input.GetKeyDown(KeyCode.DownArrow))
            {
                VSEditor.EditTrack.Sharp(-1);
            }
        }

        #region 坐标
        /// <summary>
        /// A screen point in the piano content's space: x = Pos2PianoX(pos), y = key row times
        /// PianoKeyHeight (the content's pivot is pos 0 at key 0).
        /// </summary>
        private Vector2 ScreenToPiano(Vector2 screen)
        {
            return (screen - (Vector2)VSEditor.PianoInterface.position) / VSEditor.CanvasScaler.scaleFactor;
        }

        private int ScreenToPos(Vector2 screen)
        {
            return Mathf.Clamp(Mathf.RoundToInt(VSEditor.PianoX2Pos(ScreenToPiano(screen).x)), 0, VSEditor.Duration);
        }

        /// <summary>
        /// Snaps down to the piano grid (1920 / PianoQuantificationLevel pos).
        /// </summary>
        private int Quantize(float pos)
        {
            return (int)VSEditor.Pos2QuantificationPos(pos, VSEditor.PianoQuantificationLevel);
        }

        private int QuantificationStep => 1920 / VSEditor.PianoQuantificationLevel;

        /// <summary>
        /// Height of a lane point: 0 at the lane's bottom, 255 at its top.
        /// </summary>
        private static float LaneValue(Vector2 screen, RectTransform lane, float scale)
        {
            float y = (screen.y - lane.position.y) / scale - lane.rect.yMin;
            return Mathf.Clamp(y / lane.rect.height * 255, 0, 255);
        }
        #endregion

        #region 鼠标
        public void OnPointerDown(PointerEventData eventData)
        {
            mode = EditMode.None;
            if (eventData.button == PointerEventData.InputButton.Middle)
            {
                return;
            }
            clear = eventData.button == PointerEventData.InputButton.Right;
            Vector2 position = eventData.position;
            editTrack = VSEditor.EditTrack;
            RectTransform wave = VSEditor.NoteTrackWaveRender.rectTransform;
            if (VSEditor.NoteTrackWaveRender.isEdit && !clear && VSEditor.IsIn(position, wave) && FindCUR(ScreenToPiano(position).x))
            {
                mode = EditMode.CUR;
                return;
            }
            editLanes.Clear();
            origins.Clear();
            foreach (CurveLane lane in Lanes)
            {
                if (lane.IsEdit() && VSEditor.IsIn(position, lane.View.rectTransform))
                {
                    editLanes.Add(lane);
                    origins.Add(new List<byte>(lane.Curve(editTrack)));
                }
            }
            int pos = ScreenToPos(position);
            if (editLanes.Count > 0)
            {
                mode = EditMode.Curve;
                lastPos = minPos = maxPos = pos;
                WriteCurves(pos, position);
                return;
            }
            if (!VSEditor.IsIn(position, VSEditor.PianoWindowRender.View))
            {
                return;
            }
            if (PIT.isEdit)
            {
                mode = EditMode.PIT;
                originPIT = new List<short>(editTrack.PIT);
                lastPos = minPos = maxPos = pos;
                lastValue = ScreenToPiano(position).y / VSEditor.PianoKeyHeight - 0.5f;
                WritePIT(pos, lastValue);
                PIT.Draw();
                return;
            }
            if (clear)
            {
                return;
            }
            // A press on an empty place of the roll drops the selection (Ctrl keeps it) and
            // starts a note one grid step long in the key row under the mouse.
            if (!VSEditor.Ctrl)
            {
                DeselectAllNotes();
            }
            mode = EditMode.NewNote;
            newPos = Quantize(pos);
            newEnd = newPos + QuantificationStep;
            newPitch = Mathf.Clamp(Mathf.FloorToInt(ScreenToPiano(position).y / VSEditor.PianoKeyHeight), 0, (int)Pitch.G10);
            DrawNewNotePreview();
            VSEditor.NewNotePreview.SetActive(true);
            VSEditor.PianoWindowRender.DrawNotes();
        }

        public void OnDrag(PointerEventData eventData)
        {
            Vector2 position = eventData.position;
            int pos = ScreenToPos(position);
            switch (mode)
            {
                case EditMode.NewNote:
                    // The note covers the grid steps from its start to the one under the mouse.
                    newEnd = Math.Max(newPos + QuantificationStep, Quantize(pos) + QuantificationStep);
                    DrawNewNotePreview();
                    break;
                case EditMode.Curve:
                    WriteCurves(pos, position);
                    break;
                case EditMode.PIT:
                    {
                        float value = ScreenToPiano(position).y / VSEditor.PianoKeyHeight - 0.5f;
                        // Every pos between the last point and this one gets a value on the line
                        // joining them, so a fast drag leaves no gap.
                        int step = pos > lastPos ? 1 : -1;
                        for (int p = lastPos; p != pos; p += step)
                        {
                            WritePIT(p, Mathf.Lerp(lastValue, value, (float)(p - lastPos) / (pos - lastPos)));
                        }
                        WritePIT(pos, value);
                        lastPos = pos;
                        lastValue = value;
                        PIT.Draw();
                        break;
                    }
                case EditMode.CUR:
                    MoveCUR(VSEditor.PianoX2Pos(ScreenToPiano(position).x));
                    break;
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            EditMode done = mode;
            mode = EditMode.None;
            switch (done)
            {
                case EditMode.NewNote:
                    VSEditor.NewNotePreview.SetActive(false);
                    AddNote(newPos, newEnd - newPos, (Pitch)newPitch);
                    break;
                case EditMode.Curve:
                    EndCurves();
                    break;
                case EditMode.PIT:
                    EndPIT();
                    break;
            }
        }

        private void DrawNewNotePreview()
        {
            RectTransform preview = VSEditor.NewNotePreview.GetComponent<RectTransform>();
            preview.anchoredPosition = new Vector2(VSEditor.Pos2PianoX(newPos), VSEditor.PianoKeyHeight * newPitch) + VSEditor.PianoInterface.anchoredPosition;
            preview.sizeDelta = new Vector2(VSEditor.Pos2PianoX(newEnd - newPos), VSEditor.PianoKeyHeight);
            preview.Find("Back").GetComponent<RectTransform>().sizeDelta = preview.sizeDelta;
        }
        #endregion

        #region 音符
        /// <summary>
        /// Adds a note to the edited track, undoable. A note the track refuses (another starts at
        /// the same pos) is not recorded.
        /// </summary>
        private void AddNote(int pos, int duration, Pitch pitch)
        {
            Note note = new Note(pos, duration, pitch, DefaultLyric, VSEditor.EditProject.DefaultTrill);
            VSEditor.EditTrack.InsertNote(note);
            if (VSEditor.EditTrack.Notes.Contains(note))
            {
                new NewNoteHandle(note);
            }
            VSEditor.PianoWindowRender.DrawNotes();
            VSEditor.EditTrack.TrackBox.Draw();
        }

        /// <summary>
        /// A click on a note: it alone is selected; with Ctrl it is added to or taken out of the
        /// selection.
        /// </summary>
        public void SelectNote(Note note)
        {
            if (VSEditor.Ctrl)
            {
                note.isSelected = !note.isSelected;
                if (note.isSelected)
                {
                    VSEditor.SelectedNotes.Add(note);
                }
                else
                {
                    VSEditor.SelectedNotes.Remove(note);
                }
            }
            else
            {
                DeselectAllNotes();
                note.isSelected = true;
                VSEditor.SelectedNotes.Add(note);
            }
            VSEditor.PianoWindowRender.DrawNotes();
        }

        public void DeselectAllNotes()
        {
            foreach (Note note in VSEditor.SelectedNotes)
            {
                note.isSelected = false;
            }
            VSEditor.SelectedNotes.Clear();
        }

        /// <summary>
        /// Delete: the selected notes leave the track, undoable (the undo selects them again).
        /// </summary>
        private void DeleteSelectedNotes()
        {
            List<Note> notes = VSEditor.SelectedNotes.Distinct().ToList();
            if (notes.Count == 0)
            {
                return;
            }
            // The selection can hold a note twice (undoing a delete reselects the note even with
            // isSelected off, and a Ctrl+click then adds it again); the handle's Redo takes each
            // note out once, so the selection is emptied whole here.
            VSEditor.SelectedNotes.Clear();
            if (notes.Count == 1)
            {
                new DeleteNoteHandle(notes[0]).Redo();
            }
            else
            {
                new DeleteNotesHandle(notes).Redo();
            }
        }

        /// <summary>
        /// Ctrl+C: the selected notes are kept for pasting.
        /// </summary>
        public void Copy()
        {
            if (VSEditor.SelectedNotes.Count > 0)
            {
                copy = new NoteSequence(VSEditor.EditTrack, VSEditor.SelectedNotes);
            }
        }

        /// <summary>
        /// Ctrl+V: the copied notes, with the first at the grid step under the mouse (which must be
        /// over the roll); each pasted note is undone on its own.
        /// </summary>
        private void Paste(Vector2 mouse)
        {
            if (copy == null || !VSEditor.IsIn(mouse, VSEditor.PianoWindowRender.View))
            {
                return;
            }
            foreach (Note note in copy.CopyTo(VSEditor.EditTrack, Quantize(ScreenToPos(mouse))))
            {
                new NewNoteHandle(note);
            }
            VSEditor.PianoWindowRender.DrawNotes();
            VSEditor.EditTrack.TrackBox.Draw();
        }

        /// <summary>
        /// Double click on a note: the lyric input opens over it (DrawNotes keeps it there).
        /// </summary>
        public void EditLyric(Note note)
        {
            VSEditor.InputLyricNote = note;
            VSEditor.LyricInput.text = note.lyric;
            VSEditor.LyricInput.transform.SetAsLastSibling();
            VSEditor.LyricInput.gameObject.SetActive(true);
            VSEditor.PianoWindowRender.DrawNotes();
            VSEditor.LyricInput.ActivateInputField();
        }

        /// <summary>
        /// End of the lyric input. One word is the note's new lyric; several words (split by
        /// spaces) go to the note and the notes after it, one each. Empty text changes nothing.
        /// </summary>
        public void OnLyricInputEnd()
        {
            VSEditor.LyricInput.gameObject.SetActive(false);
            Note note = VSEditor.InputLyricNote;
            NoteTrack track = note.track;
            string[] words = VSEditor.LyricInput.text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int index = track.Notes.IndexOf(note);
            if (words.Length == 0 || index == -1)
            {
                return;
            }
            if (words.Length == 1)
            {
                if (words[0] == note.lyric)
                {
                    return;
                }
                new ChangeLyricHandle(note, note.lyric, words[0]).Redo();
            }
            else
            {
                List<Note> notes = track.Notes.Skip(index).Take(words.Length).ToList();
                new ChangeLyricsHandle(notes, notes.Select(n => n.lyric).ToList(), words.Take(notes.Count).ToList()).Redo();
            }
        }

        /// <summary>
        /// Edit menu: the voice bank's recorded pitch is added to PIT under the selected notes
        /// (Note.Shake), undoable.
        /// </summary>
        public void Shake()
        {
            NoteTrack track = VSEditor.EditTrack;
            List<ShakeHandle.ShakeParam> shakes = new List<ShakeHandle.ShakeParam>();
            track.Pause();
            foreach (Note note in VSEditor.SelectedNotes.Distinct().OrderBy(n => n.pos))
            {
                note.Shake(ref shakes);
            }
            track.Runable--;
            if (shakes.Count > 0)
            {
                new ShakeHandle(track, shakes);
            }
            PIT.Draw();
            VSEditor.NoteTrackWaveRender.Draw();
        }
        #endregion

        #region 参数曲线
        /// <summary>
        /// One parameter lane below the roll: its view, its curve and default value in a track,
        /// and the handle that records (and applies, on Redo) a drawn slice of the curve.
        /// </summary>
        private class CurveLane
        {
            public readonly Graphic View;
            public readonly Func<bool> IsEdit;
            public readonly Action Draw;
            public readonly Func<NoteTrack, List<byte>> Curve;
            public readonly Func<NoteTrack, byte> Default;
            public readonly Func<List<byte>, List<byte>, int, NoteTrack, HandleManager.Handle> NewHandle;

            public CurveLane(Graphic view, Func<bool> isEdit, Action draw, Func<NoteTrack, List<byte>> curve, Func<NoteTrack, byte> @default, Func<List<byte>, List<byte>, int, NoteTrack, HandleManager.Handle> newHandle)
            {
                View = view;
                IsEdit = isEdit;
                Draw = draw;
                Curve = curve;
                Default = @default;
                NewHandle = newHandle;
            }
        }

        private CurveLane[] lanes;

        /// <summary>
        /// The lanes, built at their first use.
        /// </summary>
        private CurveLane[] Lanes => lanes ??= new[]
        {
            new CurveLane(DYN, () => DYN.isEdit, DYN.Draw, t => t.DYN, t => t.DefaultDYN, (o, c, i, t) => new DrawDYNHandle(o, c, i, t)),
            new CurveLane(STR, () => STR.isEdit, STR.Draw, t => t.STR, t => t.DefaultSTR, (o, c, i, t) => new DrawSTRHandle(o, c, i, t)),
            new CurveLane(BRI, () => BRI.isEdit, BRI.Draw, t => t.BRI, t => t.DefaultBRI, (o, c, i, t) => new DrawBRIHandle(o, c, i, t)),
            new CurveLane(VOC, () => VOC.isEdit, VOC.Draw, t => t.VOC, t => t.DefaultVOC, (o, c, i, t) => new DrawVOCHandle(o, c, i, t)),
            new CurveLane(BRE, () => BRE.isEdit, BRE.Draw, t => t.BRE, t => t.DefaultBRE, (o, c, i, t) => new DrawBREHandle(o, c, i, t)),
            new CurveLane(GEN, () => GEN.isEdit, GEN.Draw, t => t.GEN, t => t.DefaultGEN, (o, c, i, t) => new DrawGENHandle(o, c, i, t)),
            new CurveLane(GWL, () => GWL.isEdit, GWL.Draw, t => t.GWL, t => t.DefaultGWL, (o, c, i, t) => new DrawGWLHandle(o, c, i, t)),
            new CurveLane(XSY, () => XSY.isEdit, XSY.Draw, t => t.XSY, t => t.DefaultXSY, (o, c, i, t) => new DrawXSYHandle(o, c, i, t)),
        };

        /// <summary>
        /// Writes every edited lane from the last drag point to this one: the mouse height on the
        /// line joining the two points, or the default when clearing.
        /// </summary>
        private void WriteCurves(int pos, Vector2 position)
        {
            foreach (CurveLane lane in editLanes)
            {
                List<byte> curve = lane.Curve(editTrack);
                float value = LaneValue(position, lane.View.rectTransform, VSEditor.CanvasScaler.scaleFactor);
                float last = curve[lastPos];
                int step = pos >= lastPos ? 1 : -1;
                for (int p = lastPos; ; p += step)
                {
                    float t = pos == lastPos ? 1 : (float)(p - lastPos) / (pos - lastPos);
                    curve[p] = clear ? lane.Default(editTrack) : (byte)Mathf.RoundToInt(Mathf.Lerp(last, value, t));
                    if (p == pos)
                    {
                        break;
                    }
                }
                lane.Draw();
            }
            lastPos = pos;
            minPos = Math.Min(minPos, pos);
            maxPos = Math.Max(maxPos, pos);
        }

        /// <summary>
        /// PIT at pos so that the pitch curve passes through the given pitch (semitones).
        /// </summary>
        private void WritePIT(int pos, float pitch)
        {
            if (clear)
            {
                editTrack.PIT[pos] = 0;
            }
            else
            {
                int cents = Mathf.RoundToInt(pitch * 100) - editTrack.pitch[VSEditor.EditProject.Pos2Index(pos)];
                editTrack.PIT[pos] = (short)Mathf.Clamp(cents, short.MinValue, short.MaxValue);
            }
            minPos = Math.Min(minPos, pos);
            maxPos = Math.Max(maxPos, pos);
        }

        /// <summary>
        /// Release of a lane drag: the drawn slice [minPos, maxPos] of each lane is recorded in its
        /// Draw*Handle, whose Redo (writing the slice again) makes the track follow the change.
        /// </summary>
        private void EndCurves()
        {
            int count = maxPos - minPos + 1;
            for (int e = 0; e < editLanes.Count; e++)
            {
                List<byte> current = clear ? null : editLanes[e].Curve(editTrack).GetRange(minPos, count);
                editLanes[e].NewHandle(origins[e].GetRange(minPos, count), current, minPos, editTrack).Redo();
            }
            VSEditor.NoteTrackWaveRender.Draw();
        }

        private void EndPIT()
        {
            int count = maxPos - minPos + 1;
            new DrawPITHandle(originPIT.GetRange(minPos, count), clear ? null : editTrack.PIT.GetRange(minPos, count), minPos, editTrack).Redo();
        }
        #endregion

        #region 切割线
        /// <summary>
        /// The cut mark of the wave view nearest to a piano x (a long one where they are as near);
        /// false when none is within CURDistance.
        /// </summary>
        private bool FindCUR(float x)
        {
            CURLong = null;
            CURShort = null;
            float best = CURDistance;
            foreach (var cur in NoteTrackWaveRender.CURLongs)
            {
                if (Mathf.Abs(cur.pos - x) <= best)
                {
                    best = Mathf.Abs(cur.pos - x);
                    CURLong = cur;
                }
            }
            foreach (var cur in NoteTrackWaveRender.CURShorts)
            {
                if (Mathf.Abs(cur.pos - x) < best)
                {
                    best = Mathf.Abs(cur.pos - x);
                    CURLong = null;
                    CURShort = cur;
                }
            }
            return CURLong != null || CURShort != null;
        }

        /// <summary>
        /// Moves the taken cut mark to pos, kept between the points beside it: a head mark moves
        /// the lead-in's start, a tail mark the tail's end, a boundary the end of the syllable on
        /// its left and the start of the one on its right (a chain's first start and last end
        /// keep their lead-in and tail lengths); an inner mark moves that point only.
        /// </summary>
        private void MoveCUR(float pos)
        {
            editTrack.Pause();
            if (CURLong != null)
            {
                Syllable left = CURLong.LeftSyllable;
                Syllable right = CURLong.RightSyllable;
                switch (CURLong.CURType)
                {
                    case CURType.Head:
                        right.ReCURHead(Mathf.Clamp(pos, 0, right.points[0].x - 1));
                        break;
                    case CURType.Tail:
                        left.ReCURTail(Mathf.Max(pos, left.points[left.points.Count - 1].x + 1));
                        break;
                    default:
                        {
                            float low = left != null ? left.points[0].x : right.headPoints.Count > 0 ? right.headPoints[0].x : 0;
                            float high = right != null ? right.points[right.points.Count - 1].x : left.tailPoints.Count > 0 ? left.tailPoints[left.tailPoints.Count - 1].x : VSEditor.Duration;
                            pos = Mathf.Clamp(pos, low + 1, high - 1);
                            if (left != null)
                            {
                                float tail = left.tailPoints.Count > 0 ? left.tailPoints[left.tailPoints.Count - 1].x : 0;
                                left.ReCUREnd(pos);
                                if (left.nextSyllable == null)
                                {
                                    left.ReCURTail(tail);
                                }
                                left.IsRendered = false;
                            }
                            if (right != null)
                            {
                                float head = right.headPoints.Count > 0 ? right.headPoints[0].x : 0;
                                right.ReCURStart(pos);
                                if (right.lastSyllable == null)
                                {
                                    right.ReCURHead(head);
                                }
                            }
                            break;
                        }
                }
            }
            else
            {
                List<Vector2> points = CURShort.CURType == CURType.Head ? CURShort.Syllable.headPoints : CURShort.CURType == CURType.Tail ? CURShort.Syllable.tailPoints : CURShort.Syllable.points;
                int i = CURShort.index;
                points[i] = new Vector2(Mathf.Clamp(pos, points[i - 1].x + 1, points[i + 1].x - 1), points[i].y);
                CURShort.Syllable.IsRendered = false;
            }
            editTrack.Runable--;
            CUR.Draw();
            XSY.Draw();
        }
        #endregion

        #region 样本与符号
        /// <summary>
        /// The sample list offers the edited track's singer's samples.
        /// </summary>
        public void SetSampleOptions()
        {
            Singer singer = VSEditor.EditTrack.Singer;
            if (sampleSinger != singer)
            {
                sampleSinger = singer;
                SampleChoose.options = singer.samples.Select(s => new Dropdown.OptionData(s)).ToList();
            }
        }

        /// <summary>
        /// SampleChoose's change: the boundary of EditSample takes the chosen sample, keeping its
        /// symbol.
        /// </summary>
        public void OnSampleChoose(int index)
        {
            if (!isSampleUser)
            {
                return;
            }
            SampleChoose.Hide();
            SampleList.gameObject.SetActive(false);
            NoteTrackWaveRender.CURMove cur = EditSample.Connect;
            string symbol = cur.symbol;
            SetBoundary(cur, VSEditor.EditTrack.Singer.GetSymbolIndex(VSEditor.EditTrack.Singer.samples[index], symbol ?? DefaultKey(cur)), symbol);
        }

        /// <summary>
        /// End of the symbol input: the boundary of EditSample is looked up under this symbol in
        /// its sample (or the sample of the pitch there); empty text goes back to the symbol the
        /// lyric gives.
        /// </summary>
        public void OnSymbolInputEnd()
        {
            SymbolInput.gameObject.SetActive(false);
            NoteTrackWaveRender.CURMove cur = EditSample.Connect;
            string symbol = SymbolInput.text == "" ? null : SymbolInput.text;
            string key = symbol ?? DefaultKey(cur);
            Singer singer = VSEditor.EditTrack.Singer;
            SetBoundary(cur, cur.sample != null ? singer.GetSymbolIndex(cur.sample, key) : singer.GetSymbolIndex(PitchAt(cur), key), symbol);
        }

        /// <summary>
        /// The symbol a boundary gets from the lyric: "last next", as Note.ReSyllables looks it up.
        /// </summary>
        private static string DefaultKey(NoteTrackWaveRender.CURMove cur)
        {
            if (cur.RightSyllable != null)
            {
                return (cur.RightSyllable.lastSyllable == null ? "" : cur.RightSyllable.lastSyllable.syllable) + " " + cur.RightSyllable.syllable;
            }
            return cur.LeftSyllable.syllable + " ";
        }

        /// <summary>
        /// Pitch of the note sung at a boundary (the one ending there for a chain's end), whose
        /// sample the singer uses.
        /// </summary>
        private Pitch PitchAt(NoteTrackWaveRender.CURMove cur)
        {
            float pos = cur.RightSyllable != null ? cur.RightSyllable.points[0].x : cur.LeftSyllable.points[cur.LeftSyllable.points.Count - 1].x - 1;
            NoteTrack track = VSEditor.EditTrack;
            return track.Notes[Math.Min(track.GetLeftNote(pos), track.Notes.Count - 1)].pitch;
        }

        /// <summary>
        /// Gives a boundary its symbol index and symbol, then times the syllables beside it again
        /// for the new marks.
        /// </summary>
        private void SetBoundary(NoteTrackWaveRender.CURMove cur, SymbolIndex index, string symbol)
        {
            NoteTrack track = VSEditor.EditTrack;
            track.Pause();
            if (cur.RightSyllable != null)
            {
                cur.RightSyllable.symbolIndex = index;
                cur.RightSyllable.symbol = symbol;
                if (cur.LeftSyllable != null)
                {
                    cur.LeftSyllable.nextSymbolIndex = index;
                }
            }
            else
            {
                cur.LeftSyllable.nextSymbolIndex = index;
                cur.LeftSyllable.nextSymbol = symbol;
            }
            if (cur.LeftSyllable != null)
            {
                cur.LeftSyllable.ReCUR();
            }
            if (cur.RightSyllable != null)
            {
                cur.RightSyllable.ReCUR();
            }
            track.Runable--;
            VSEditor.PianoWindowRender.DrawNotes();
        }
        #endregion
    }
}
