/*
 * Draws one track row and turns pointer presses on it into track and clip selection, double-click
 * actions, context menus and clip dragging. A left or right press looks for the clip under the
 * pointer and records what it found in static fields: the pressed clip, the pointer position, and
 * the start of every selected clip. OnDrag later reads those fields to move the whole selection.
 * The static fields and the editor reference are shared by every row, so a later press on any row
 * replaces them. After a drag, the moved clips are reinserted into their tracks and all audio rows
 * are redrawn through the track window renderer.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrabeVia
{
    /// <summary>
    /// Row graphic for one track: draws its background plus the track's clip quads and turns clicks
    /// into track and clip selection.
    /// </summary>
    public class TrackBox : MaskableGraphic, IPointerDownHandler, IDragHandler
    {
        /// <summary>
        /// Shared by every row and never assigned in this class, so it must be set before any row
        /// draws or receives input.
        /// </summary>
        public static VSEditor VSEditor;
        /// <summary>
        /// Start positions of every selected clip, captured at press time so a drag can move them
        /// relative to where they began.
        /// </summary>
        public static List<float> SequencePos = new List<float>();
        /// <summary>
        /// The type of this track picks the input branch: NoteTrack, StereoTrack, or anything else,
        /// which is cast to MonoTrack and must therefore be one.
        /// </summary>
        public Track Track;
        public GameObject Side;
        /// <summary>
        /// Background colour for the row when the track is not selected.
        /// </summary>
        public Color Back;
        /// <summary>
        /// Toggled by Draw so that each call gives the graphic a different colour.
        /// </summary>
        private bool state;
        /// <summary>
        /// Set on every left press; OnDrag does nothing unless it is true.
        /// </summary>
        public static bool LeftIsDown;
        /// <summary>
        /// Clip found under the latest left or right press, or null when a left press lands on
        /// empty space or on a note track.
        /// </summary>
        public static Sequence DownSequence;
        /// <summary>
        /// Project position of the pointer at press time; OnDrag subtracts it from the current
        /// pointer position to get how far the pointer has moved.
        /// </summary>
        public static float DownPos;
        /// <summary>
        /// Starting half a second in the past keeps the first click from counting as a
        /// double-click.
        /// </summary>
        private float LastClickTime = -0.5f;

        private void Update()
        {
        }

        protected override void OnPopulateMesh(VertexHelper v)
        {
            // The mesh is rebuilt from nothing on each call, so every quad must be added again
            // here.
            v.Clear();
            // Only the visible horizontal span of the row is drawn, taken from the scroll offset
            // of the track interface.
            float left = -VSEditor.TrackInterface.anchoredPosition.x;
            float right = left + VSEditor.TrackWindow.rect.width;
            // Leaves one unit above and below within the 80 unit row, so adjacent rows show a gap.
            float bottom = 1;
            float top = 79;
            // Corners run bottom-left, bottom-right, top-right, top-left, which is the order
            // AddUIVertexQuad expects.
            UIVertex[] verts = new UIVertex[4];
            verts[0].position = new Vector3(left, bottom);
            verts[1].position = new Vector3(right, bottom);
            verts[2].position = new Vector3(right, top);
            verts[3].position = new Vector3(left, top);
            if (Track.IsSelected)
            {
                Color color = Track.Color;
                // A selected row is tinted with the track colour at 10% alpha instead of using the
                // plain background.
                color.a = 0.1f;
                for (int i = 0; i < 4; i++)
                {
                    verts[i].color = color;
                }
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    verts[i].color = Back;
                }
            }
            v.AddUIVertexQuad(verts);
            // The track supplies its own clip quads for the visible span, and each array is added
            // as one quad, so each entry must hold four vertices in the same corner order.
            List<UIVertex[]> verticesList = Track.GetVertices(left, right);
            for (int i = 0; i < verticesList.Count; i++)
            {
                v.AddUIVertexQuad(verticesList[i]);
            }
        }

        /// <summary>
        /// Changing color marks the graphic dirty, so Unity calls OnPopulateMesh again; the value
        /// itself is not used, because every vertex sets its own colour from Back, Track.Color or
        /// the clip quads.
        /// </summary>
        public void Draw()
        {
            color = state ? Color.white : Color.black;
            state = !state;
        }

        /// <summary>
        /// Dragging from a clip moves every selected clip by the same distance: the pressed clip's
        /// new start is snapped to the grid (Alt: not snapped), and no clip goes before pos 0. Each
        /// track is kept sorted (and the editor long enough) through InsertSequence.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            // Only a left-button drag that began on a clip which is still selected moves anything;
            // a Ctrl click that just deselected the pressed clip therefore starts no drag.
            if (!LeftIsDown || DownSequence == null || !DownSequence.isSelected || eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            List<Sequence> sequences = VSEditor.SelectedSequences;
            // SequencePos was filled from SelectedSequences in the same order at press time, so
            // the pressed clip's index in the selection also finds its start position there.
            float downStart = SequencePos[sequences.IndexOf(DownSequence)];
            // Example: a clip that started at 960, pressed at position 1000 and now under position
            // 1300, gives pos = 960 + 1300 - 1000 = 1260.
            float pos = downStart + VSEditor.TrackMouseX2Pos(Input.mousePosition.x) - DownPos;
            // Only the pressed clip is snapped, and the others move by the same offset, so they
            // keep their spacing even if that leaves them off the grid; if the grid turns 1260
            // into 1200, the offset is 1200 - 960 = 240.
            float offset = (BrabeVia.VSEditor.Alt ? pos : VSEditor.Pos2TrackQuantificationPos(pos)) - downStart;
            // Clamps the offset so that the earliest selected clip stops at position 0; with
            // starts {300, 960} and an offset of -500, the offset becomes -300 and the clips land
            // at 0 and 660.
            offset = Mathf.Max(offset, -SequencePos.Min());
            for (int i = 0; i < sequences.Count; i++)
            {
                // Each start is set from its press-time value plus the offset rather than moved by
                // a step, so repeated drag events do not add up rounding error.
                sequences[i].StartPos = SequencePos[i] + offset;
            }
            foreach (Track track in VSEditor.EditProject.Tracks)
            {
                if (track is MonoTrack mono)
                {
                    // ToList takes a snapshot before the loop, because removing from Sequences
                    // while the Where query is still reading it would throw during enumeration.
                    foreach (MonoSequence sequence in mono.Sequences.Where(s => s.isSelected).ToList())
                    {
                        // The clip is removed first and then placed again by InsertSequence, which
                        // gives it a new slot that matches its changed start.
                        mono.Sequences.Remove(sequence);
                        mono.InsertSequence(sequence);
                    }
                }
                else if (track is StereoTrack stereo)
                {
                    foreach (StereoSequence sequence in stereo.Sequences.Where(s => s.isSelected).ToList())
                    {
                        stereo.Sequences.Remove(sequence);
                        stereo.InsertSequence(sequence);
                    }
                }
            }
            // Clips can belong to several tracks, so every audio row is redrawn instead of only
            // this one.
            VSEditor.TrackWindowRender.OnAudioTrackBoxDraw();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Holding C while clicking opens the track colour picker and skips all selection
            // handling.
            if (Input.GetKey(KeyCode.C))
            {
                VSEditor.TrackColor.SetActive(true);
                return;
            }
            // Any open context menu is closed by a new press before the press is handled, so a
            // menu never stays open over a new selection.
            VSEditor.NoteTrackMenu.SetActive(false);
            VSEditor.AudioTrackMenu.SetActive(false);
            VSEditor.SequenceMenu.SetActive(false);
            switch (eventData.button)
            {
                case PointerEventData.InputButton.Left:
                    {
                        // Set before the double-click test, so the later click of a double-click
                        // also arms OnDrag.
                        LeftIsDown = true;
                        // Set again below when the press lands on a clip; a drag then moves it.
                        DownSequence = null;
                        // Stored before the double-click test because both branches use it, and
                        // OnDrag measures movement from it.
                        DownPos = VSEditor.TrackMouseX2Pos(Input.mousePosition.x);
                        // Two presses under half a second apart count as a double-click; a single
                        // click time is stored below for both cases.
                        if (Time.realtimeSinceStartup - LastClickTime < 0.5f)
                        {
                            // Double-clicking a note track makes it the track being edited and
                            // leaves the selection unchanged.
                            if (Track is NoteTrack)
                            {
                                VSEditor.ChangeEditTrack((NoteTrack)Track);
                            }
                            else if (Track is StereoTrack)
                            {
                                // Alt places audio at the exact pointer position; otherwise it is
                                // snapped to the quantization grid.
                                float pos = BrabeVia.VSEditor.Alt ? DownPos : VSEditor.Pos2TrackQuantificationPos(DownPos);
                                int i;
                                // Searches from the last clip so the topmost one wins where clips
                                // overlap; the bounds are exclusive, so clicking exactly on a clip
                                // edge counts as empty space.
                                for (i = ((StereoTrack)Track).Sequences.Count - 1; i >= 0; i--)
                                {
                                    if (pos > ((StereoTrack)Track).Sequences[i].StartPos && pos < ((StereoTrack)Track).Sequences[i].EndPos)
                                    {
                                        break;
                                    }
                                }
                                // Audio is only added where no clip already covers the position.
                                if (i == -1)
                                {
                                    ((StereoTrack)Track).AddAudio(pos);
                                }
                            }
                            else
                            {
                                // Same as the stereo case: add audio at the possibly snapped
                                // position when no clip covers it.
                                float pos = BrabeVia.VSEditor.Alt ? DownPos : VSEditor.Pos2TrackQuantificationPos(DownPos);
                                int j;
                                // Searches from the last clip backward, with exclusive bounds, as
                                // in the stereo case.
                                for (j = ((MonoTrack)Track).Sequences.Count - 1; j >= 0; j--)
                                {
                                    if (pos > ((MonoTrack)Track).Sequences[j].StartPos && pos < ((MonoTrack)Track).Sequences[j].EndPos)
                                    {
                                        break;
                                    }
                                }
                                if (j == -1)
                                {
                                    ((MonoTrack)Track).AddAudio(pos);
                                }
                            }
                        }
                        else
                        {
                            // A single click on a note track selects it and clears the clip
                            // selection; without Ctrl the other selected tracks are deselected,
                            // with Ctrl the track is added to them.
                            if (Track is NoteTrack)
                            {
                                VSEditor.DeselectAllSequence();
                                if (!BrabeVia.VSEditor.Ctrl)
                                {
                                    VSEditor.DeselectAllTrack();
                                }
                                Track.IsSelected = true;
                                VSEditor.SelectedTracks.Add(Track);
                            }
                            else if (Track is StereoTrack)
                            {
                                // Unlike the double-click case, the hit test here uses the raw
                                // pointer position, with no snapping.
                                int k;
                                for (k = ((StereoTrack)Track).Sequences.Count - 1; k >= 0; k--)
                                {
                                    if (DownPos > ((StereoTrack)Track).Sequences[k].StartPos && DownPos < ((StereoTrack)Track).Sequences[k].EndPos)
                                    {
                                        break;
                                    }
                                }
                                // A click on empty space selects the track in the same way as a
                                // note track click.
                                if (k == -1)
                                {
                                    VSEditor.DeselectAllSequence();
                                    if (!BrabeVia.VSEditor.Ctrl)
                                    {
                                        VSEditor.DeselectAllTrack();
                                    }
                                    Track.IsSelected = true;
                                    VSEditor.SelectedTracks.Add(Track);
                                }
                                else
                                {
                                    // Stored so that OnDrag knows which clip the pointer grabbed.
                                    DownSequence = ((StereoTrack)Track).Sequences[k];
                                    // Without Ctrl, clicking an already selected clip keeps the
                                    // whole selection so a group can be dragged; with Ctrl the
                                    // click toggles that clip.
                                    if (!BrabeVia.VSEditor.Ctrl)
                                    {
                                        if (!DownSequence.isSelected)
                                        {
                                            VSEditor.DeselectAllSequence();
                                            DownSequence.isSelected = true;
                                            VSEditor.SelectedSequences.Add(DownSequence);
                                        }
                                    }
                                    else
                                    {
                                        if (!DownSequence.isSelected)
                                        {
                                            DownSequence.isSelected = true;
                                            VSEditor.SelectedSequences.Add(DownSequence);
                                        }
                                        else
                                        {
                                            DownSequence.isSelected = false;
                                            VSEditor.SelectedSequences.Remove(DownSequence);
                                        }
                                    }
                                    // Rebuilt after the selection has changed and in the same
                                    // order as SelectedSequences, so OnDrag can read the matching
                                    // entry by index.
                                    SequencePos.Clear();
                                    foreach (Sequence sequence in VSEditor.SelectedSequences)
                                    {
                                        SequencePos.Add(sequence.StartPos);
                                    }
                                }
                            }
                            else
                            {
                                // Same clip hit test and selection rules as for the stereo track.
                                int l;
                                for (l = ((MonoTrack)Track).Sequences.Count - 1; l >= 0; l--)
                                {
                                    // The bounds are exclusive, so a press exactly on a clip edge
                                    // counts as empty space.
                                    if (DownPos > ((MonoTrack)Track).Sequences[l].StartPos && DownPos < ((MonoTrack)Track).Sequences[l].EndPos)
                                    {
                                        break;
                                    }
                                }
                                if (l == -1)
                                {
                                    VSEditor.DeselectAllSequence();
                                    if (!BrabeVia.VSEditor.Ctrl)
                                    {
                                        VSEditor.DeselectAllTrack();
                                    }
                                    Track.IsSelected = true;
                                    VSEditor.SelectedTracks.Add(Track);
                                }
                                else
                                {
                                    // Same selection handling as the stereo branch.
                                    DownSequence = ((MonoTrack)Track).Sequences[l];
                                    if (!BrabeVia.VSEditor.Ctrl)
                                    {
                                        if (!DownSequence.isSelected)
                                        {
                                            VSEditor.DeselectAllSequence();
                                            DownSequence.isSelected = true;
                                            VSEditor.SelectedSequences.Add(DownSequence);
                                        }
                                    }
                                    else
                                    {
                                        if (!DownSequence.isSelected)
                                        {
                                            DownSequence.isSelected = true;
                                            VSEditor.SelectedSequences.Add(DownSequence);
                                        }
                                        else
                                        {
                                            DownSequence.isSelected = false;
                                            VSEditor.SelectedSequences.Remove(DownSequence);
                                        }
                                    }
                                    // Captured in selection order for OnDrag, as in the stereo
                                    // branch.
                                    SequencePos.Clear();
                                    foreach (Sequence sequence in VSEditor.SelectedSequences)
                                    {
                                        SequencePos.Add(sequence.StartPos);
                                    }
                                }
                            }
                            // Redraws this row so that its selected tint appears; double-clicks
                            // skip this call.
                            Draw();
                        }
                        // Stored on every left press, including the second click of a
                        // double-click, so presses at 0.0, 0.3 and 0.6 seconds count the second
                        // and third as double-clicks.
                        LastClickTime = Time.realtimeSinceStartup;
                        return;
                    }
                // Right presses leave LeftIsDown as it was and apply the same selection rules as a
                // single left click before a menu opens.
                case PointerEventData.InputButton.Right:
                    {
                        // A right-click always selects the clicked track or clip before opening
                        // the matching menu, so menu actions apply to what was clicked.
                        DownPos = VSEditor.TrackMouseX2Pos(Input.mousePosition.x);
                        // On a note track a right-click selects the track and opens the note track
                        // menu.
                        if (Track is NoteTrack)
                        {
                            VSEditor.DeselectAllSequence();
                            if (!BrabeVia.VSEditor.Ctrl)
                            {
                                VSEditor.DeselectAllTrack();
                            }
                            Track.IsSelected = true;
                            VSEditor.SelectedTracks.Add(Track);
                            VSEditor.ShowNoteTrackMenu(Track);
                            return;
                        }
                        if (Track is StereoTrack)
                        {
                            int i;
                            // Topmost clip first, with exclusive bounds, as in the left-click hit
                            // test.
                            for (i = ((StereoTrack)Track).Sequences.Count - 1; i >= 0; i--)
                            {
                                if (DownPos > ((StereoTrack)Track).Sequences[i].StartPos && DownPos < ((StereoTrack)Track).Sequences[i].EndPos)
                                {
                                    break;
                                }
                            }
                            // Empty space on an audio row selects the track and opens the audio
                            // track menu instead of the clip menu.
                            if (i == -1)
                            {
                                VSEditor.DeselectAllSequence();
                                if (!BrabeVia.VSEditor.Ctrl)
                                {
                                    VSEditor.DeselectAllTrack();
                                }
                                Track.IsSelected = true;
                                VSEditor.SelectedTracks.Add(Track);
                                VSEditor.ShowAudioTrackMenu(Track);
                                return;
                            }
                            // A right-click on a clip sets DownSequence too, so a later left drag
                            // checks its selection again from a fresh press.
                            DownSequence = ((StereoTrack)Track).Sequences[i];
                            if (!BrabeVia.VSEditor.Ctrl)
                            {
                                if (!DownSequence.isSelected)
                                {
                                    VSEditor.DeselectAllSequence();
                                    DownSequence.isSelected = true;
                                    VSEditor.SelectedSequences.Add(DownSequence);
                                }
                            }
                            else
                            {
                                if (!DownSequence.isSelected)
                                {
                                    DownSequence.isSelected = true;
                                    VSEditor.SelectedSequences.Add(DownSequence);
                                }
                                else
                                {
                                    DownSequence.isSelected = false;
                                    VSEditor.SelectedSequences.Remove(DownSequence);
                                }
                            }
                            // Refilled so that the drag positions match the selection the menu
                            // will act on.
                            SequencePos.Clear();
                            foreach (Sequence sequence in VSEditor.SelectedSequences)
                            {
                                SequencePos.Add(sequence.StartPos);
                            }
                            // The clip menu opens after the selection is updated, so its actions
                            // apply to the clicked clip and the rest of the selection.
                            VSEditor.ShowSequenceMenu();
                            return;
                        }
                        else
                        {
                            int j;
                            // Mono tracks use the same hit test and menu rules as stereo tracks.
                            for (j = ((MonoTrack)Track).Sequences.Count - 1; j >= 0; j--)
                            {
                                if (DownPos > ((MonoTrack)Track).Sequences[j].StartPos && DownPos < ((MonoTrack)Track).Sequences[j].EndPos)
                                {
                                    break;
                                }
                            }
                            // Empty space on a mono row opens the audio track menu, as for a
                            // stereo row.
                            if (j == -1)
                            {
                                VSEditor.DeselectAllSequence();
                                if (!BrabeVia.VSEditor.Ctrl)
                                {
                                    VSEditor.DeselectAllTrack();
                                }
                                Track.IsSelected = true;
                                VSEditor.SelectedTracks.Add(Track);
                                VSEditor.ShowAudioTrackMenu(Track);
                                return;
                            }
                            DownSequence = ((MonoTrack)Track).Sequences[j];
                            if (!BrabeVia.VSEditor.Ctrl)
                            {
                                if (!DownSequence.isSelected)
                                {
                                    VSEditor.DeselectAllSequence();
                                    DownSequence.isSelected = true;
                                    VSEditor.SelectedSequences.Add(DownSequence);
                                }
                            }
                            else
                            {
                                if (!DownSequence.isSelected)
                                {
                                    DownSequence.isSelected = true;
                                    VSEditor.SelectedSequences.Add(DownSequence);
                                }
                                else
                                {
                                    DownSequence.isSelected = false;
                                    VSEditor.SelectedSequences.Remove(DownSequence);
                                }
                            }
                            // Positions are captured after the selection has changed, in the same
                            // order, as in every other branch.
                            SequencePos.Clear();
                            foreach (Sequence sequence in VSEditor.SelectedSequences)
                            {
                                SequencePos.Add(sequence.StartPos);
                            }
                            VSEditor.ShowSequenceMenu();
                            return;
                        }
                    }
                // Any other button, such as the middle button, is ignored after the menus have
                // been closed.
                default:
                    return;
            }
        }
    }
}
