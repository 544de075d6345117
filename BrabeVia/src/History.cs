/*
 * Keeps a bounded undo/redo history of editor actions as a list of Handle objects with a cursor.
 * Constructing any handle records its action as already done: entries past the cursor are dropped,
 * the new handle is appended, the oldest are trimmed past MaxHandles, and the cursor ends after
 * it, so the first call it can receive is Undo. HandleManager.Undo steps the cursor back and calls
 * that handle's Undo, and HandleManager.Redo calls Redo at the cursor and then steps forward. All
 * handles share the static VSEditor reference for selection, track lists and redraws, so it must
 * be set before any Undo or Redo runs.
 */
using System.Collections.Generic;
using UnityEngine;
using BrabeVia;

namespace BrabeVia {
    public static class HandleManager
    {
        /// <summary>
        /// Base class of every undoable action. Its constructor pushes the new object into the
        /// shared history before the subclass constructor assigns its fields, so code here must not
        /// touch those fields.
        /// </summary>
        public abstract class Handle
        {
            /// <summary>
            /// Static, so one assignment serves every handle's Undo and Redo.
            /// </summary>
            public static VSEditor VSEditor;

            /// <summary>
            /// Example: with 5 entries and the cursor at 3 after two undos, the 2 redo entries are
            /// removed, this handle becomes the 4th entry and the cursor becomes 4.
            /// </summary>
            public Handle()
            {
                int redoCount = Handles.Count - CurrentHandle;
                if (redoCount > 0)
                {
                    Handles.RemoveRange(CurrentHandle, redoCount);
                }
                Handles.Add(this);
                // With MaxHandles 20 and 20 entries, the add makes 21, index 0 is removed and the
                // cursor stays at 20. A loop rather than a single check also trims several entries
                // when MaxHandles has been lowered.
                while (Handles.Count > MaxHandles)
                {
                    Handles.RemoveAt(0);
                }
                // The cursor counts applied actions: Handles[CurrentHandle - 1] is the next to
                // undo and Handles[CurrentHandle] the next to redo.
                CurrentHandle = Handles.Count;
            }
            public abstract void Undo();
            public abstract void Redo();
        }

        /// <summary>
        /// Public and mutable; it is only checked when a new handle is added.
        /// </summary>
        public static int MaxHandles = 20;
        private static int CurrentHandle = 0;
        /// <summary>
        /// Oldest action first.
        /// </summary>
        private static List<Handle> Handles = new List<Handle>();

        /// <summary>
        /// Clears the undo history when another project is opened
        /// </summary>
        public static void Clear()
        {
            Handles.Clear();
            // The cursor is reset together with the list so it never points past an empty history.
            CurrentHandle = 0;
        }

        /// <summary>
        /// Does nothing at the start of the history. Otherwise the cursor moves back first, so it
        /// indexes the last applied handle, and then that handle is undone.
        /// </summary>
        public static void Undo()
        {
            if (CurrentHandle > 0)
            {
                CurrentHandle--;
                Handles[CurrentHandle].Undo();
            }
        }

        /// <summary>
        /// Does nothing when no undone entry remains. The handle is redone before the cursor
        /// advances, the mirror of Undo's order.
        /// </summary>
        public static void Redo()
        {
            if (CurrentHandle < Handles.Count)
            {
                Handles[CurrentHandle].Redo();
                CurrentHandle++;
            }
        }
    }

    /// <summary>
    /// Records that a note was added. Undo takes the note out of its track, and Redo puts the same
    /// note object back.
    /// </summary>
    public class NewNoteHandle : HandleManager.Handle
    {
        private Note note;

        public NewNoteHandle(Note note)
        {
            this.note = note;
        }

        /// <summary>
        /// A note that leaves its track leaves the selection too, so no later edit of the
        /// selection reaches it.
        /// </summary>
        public override void Undo()
        {
            note.track.RemoveNote(note);
            VSEditor.SelectedNotes.Remove(note);
            // Redraws happen after the track change, so both the piano view and the track box show
            // the note gone.
            VSEditor.PianoWindowRender.DrawNotes();
            note.track.TrackBox.Draw();
        }

        public override void Redo()
        {
            // Redo reinserts the note but does not add it to SelectedNotes, unlike
            // DeleteNoteHandle.Undo.
            note.track.InsertNote(note);
            VSEditor.PianoWindowRender.DrawNotes();
            note.track.TrackBox.Draw();
        }
    }

    /// <summary>
    /// Inverse of NewNoteHandle: it keeps the deleted note object so that Undo can put that same
    /// instance back into note.track.
    /// </summary>
    public class DeleteNoteHandle : HandleManager.Handle
    {
        private Note note;

        public DeleteNoteHandle(Note note)
        {
            this.note = note;
        }

        /// <summary>
        /// Undoing a delete reselects the restored note; Redo takes it out of SelectedNotes again.
        /// </summary>
        public override void Undo()
        {
            note.track.InsertNote(note);
            VSEditor.PianoWindowRender.DrawNotes();
            note.track.TrackBox.Draw();
            VSEditor.SelectedNotes.Add(note);
        }

        public override void Redo()
        {
            note.track.RemoveNote(note);
            VSEditor.SelectedNotes.Remove(note);
            VSEditor.PianoWindowRender.DrawNotes();
            note.track.TrackBox.Draw();
        }
    }

    /// <summary>
    /// Undoes a multi-note delete as one step. Insert and remove go through the first note's track
    /// for the whole list, so the list must be non-empty (notes[0] throws otherwise), and its notes
    /// are handled as notes of that one track.
    /// </summary>
    public class DeleteNotesHandle : HandleManager.Handle
    {
        private List<Note> notes;

        public DeleteNotesHandle(List<Note> notes)
        {
            this.notes = notes;
        }

        public override void Undo()
        {
            notes[0].track.InsertNotes(notes);
            VSEditor.PianoWindowRender.DrawNotes();
            notes[0].track.TrackBox.Draw();
            VSEditor.SelectedNotes.AddRange(notes);
        }

        public override void Redo()
        {
            notes[0].track.RemoveNotes(notes);
            // Removes every selected entry found in the list, duplicates included; Contains is a
            // linear scan for each selected note.
            VSEditor.SelectedNotes.RemoveAll(notes.Contains);
            VSEditor.PianoWindowRender.DrawNotes();
            notes[0].track.TrackBox.Draw();
        }
    }

    /// <summary>
    /// origin is the lyric before the edit and current the lyric after it, for one note.
    /// </summary>
    public class ChangeLyricHandle:HandleManager.Handle
    {
        private string origin;
        private string current;
        private Note note;

        public ChangeLyricHandle(Note note, string origin, string current)
        {
            this.note = note;
            this.origin = origin;
            this.current = current;
        }

        public override void Undo()
        {
            // The note leaves its track before its lyric changes and is inserted again afterwards,
            // so the track only ever holds the note with the lyric it was inserted with. Keep this
            // order.
            note.track.RemoveNote(note);
            note.lyric = origin;
            note.track.InsertNote(note);
            VSEditor.PianoWindowRender.DrawNotes();
        }

        public override void Redo()
        {
            // Same remove, set, insert order as Undo, using the new lyric.
            note.track.RemoveNote(note);
            note.lyric = current;
            note.track.InsertNote(note);
            VSEditor.PianoWindowRender.DrawNotes();
        }
    }

    /// <summary>
    /// origins and currents run parallel to notes: entry i holds the old and new lyric of notes[i],
    /// so both lists need at least notes.Count items.
    /// </summary>
    public class ChangeLyricsHandle:HandleManager.Handle
    {
        private List<string> origins;
        private List<string> currents;
        private List<Note> notes;

        public ChangeLyricsHandle(List<Note> notes, List<string> origins, List<string> currents)
        {
            this.notes = notes;
            this.origins = origins;
            this.currents = currents;
        }

        public override void Undo()
        {
            // Three passes: every note leaves its track before any lyric changes, and none is
            // reinserted until all lyrics are set.
            foreach (var item in notes)
            {
                item.track.RemoveNote(item);
            }
            for (int i = 0; i < notes.Count; i++)
            {
                notes[i].lyric = origins[i];
            }
            foreach (var item in notes)
            {
                item.track.InsertNote(item);
            }
            VSEditor.PianoWindowRender.DrawNotes();
        }

        public override void Redo()
        {
            // Same three passes as Undo, taking the lyrics from currents.
            foreach (var item in notes)
            {
                item.track.RemoveNote(item);
            }
            for (int i = 0; i < notes.Count; i++)
            {
                notes[i].lyric = currents[i];
            }
            foreach (var item in notes)
            {
                item.track.InsertNote(item);
            }
            VSEditor.PianoWindowRender.DrawNotes();
        }
    }

    /// <summary>
    /// Undo removes the created track through VSEditor.DeleteTrack. Redo restores the same track
    /// object step by step.
    /// </summary>
    public class NewTrackHandle:HandleManager.Handle
    {
        private Track track;

        public NewTrackHandle(Track track)
        {
            this.track = track;
        }

        public override void Undo()
        {
            VSEditor.DeleteTrack(track);
        }

        public override void Redo()
        {
            // Reactivates the panel and the box GameObjects, then re-adds the track to
            // project.Tracks and to SelectedTracks.
            track.TrackPanel.gameObject.SetActive(true);
            track.TrackBox.gameObject.SetActive(true);
            track.project.Tracks.Add(track);
            VSEditor.SelectedTracks.Add(track);
            if (track is NoteTrack)
            {
                VSEditor.NoteTracks.Add((NoteTrack)track);
                // The dropdown gets a new option with the track's name at the end, and
                // RefreshShownValue updates the caption that is shown.
                VSEditor.TrackChoose.options.Add(new UnityEngine.UI.Dropdown.OptionData(track.Name));
                VSEditor.TrackChoose.RefreshShownValue();
                ((NoteTrack)track).Runable--;
            }
            // The track comes back as the last row; the rows are placed again.
            VSEditor.LayoutTracks();
            VSEditor.TrackWindowRender.Draw();
        }
    }

    /// <summary>
    /// Mirror of NewTrackHandle: Redo deletes the track, and Undo restores it with the same steps
    /// as NewTrackHandle.Redo, except that the track is not added back to SelectedTracks.
    /// </summary>
    public class DeleteTrackHandle : HandleManager.Handle
    {
        private Track track;

        public DeleteTrackHandle(Track track)
        {
            this.track = track;
        }

        public override void Undo()
        {
            track.TrackPanel.gameObject.SetActive(true);
            track.TrackBox.gameObject.SetActive(true);
            track.project.Tracks.Add(track);
            if (track is NoteTrack)
            {
                VSEditor.NoteTracks.Add((NoteTrack)track);
                VSEditor.TrackChoose.options.Add(new UnityEngine.UI.Dropdown.OptionData(track.Name));
                VSEditor.TrackChoose.RefreshShownValue();
                ((NoteTrack)track).Runable--;
            }
            // The rows are placed again after the track is appended to the list, and before the
            // track window is redrawn.
            VSEditor.LayoutTracks();
            VSEditor.TrackWindowRender.Draw();
        }

        public override void Redo()
        {
            VSEditor.DeleteTrack(track);
        }
    }

    /// <summary>
    /// Undoes one stroke on the DYN curve. origin holds the values from position index before the
    /// stroke. current holds the values after it, or is null when the range was reset to
    /// DefaultDYN. Both directions write origin.Count positions, so current needs at least that
    /// many entries. Example: index 100 with 3 origin values rewrites DYN[100], DYN[101] and
    /// DYN[102].
    /// </summary>
    public class DrawDYNHandle :HandleManager.Handle
    {
        private List<byte> origin;
        private List<byte> current;
        private int index;
        private NoteTrack track;

        public DrawDYNHandle(List<byte> origin, List<byte> current, int index, NoteTrack track)
        {
            this.origin = origin;
            this.current = current;
            this.index = index;
            this.track = track;
        }

        public override void Undo()
        {
            for (int i = 0; i < origin.Count; i++)
            {
                track.DYN[i + index] = origin[i];
            }
            // DYN edits redraw the curve and the track waveform. The STR, BRI, GEN and XSY handles
            // call CorrectRender over the range instead.
            VSEditor.PianoWindow.DYN.Draw();
            VSEditor.NoteTrackWaveRender.Draw();
        }

        public override void Redo()
        {
            // A null current marks a reset, so Redo writes the track default instead of stored
            // values.
            if (current == null)
            {
                for (int i = 0; i < origin.Count; i++)
                {
                    track.DYN[i + index] = track.DefaultDYN;
                }
            }
            else
            {
                for (int i = 0; i < origin.Count; i++)
                {
                    track.DYN[i + index] = current[i];
                }
            }
            VSEditor.PianoWindow.DYN.Draw();
            VSEditor.NoteTrackWaveRender.Draw();
        }
    }

    /// <summary>
    /// Same origin, current and index scheme as DrawDYNHandle, applied to the STR curve.
    /// </summary>
    public class DrawSTRHandle : HandleManager.Handle
    {
        private List<byte> origin;
        private List<byte> current;
        private int index;
        private NoteTrack track;

        public DrawSTRHandle(List<byte> origin, List<byte> current, int index, NoteTrack track)
        {
            this.origin = origin;
            this.current = current;
            this.index = index;
            this.track = track;
        }

        public override void Undo()
        {
            for (int i = 0; i < origin.Count; i++)
            {
                track.STR[i + index] = origin[i];
            }
            VSEditor.PianoWindow.STR.Draw();
            // The end argument is one past the last written position: index 100 with 3 values
            // gives CorrectRender(100, 103).
            track.CorrectRender(index, index + origin.Count);
        }

        public override void Redo()
        {
            if (current == null)
            {
                for (int i = 0; i < origin.Count; i++)
                {
                    track.STR[i + index] = track.DefaultSTR;
                }
            }
            else
            {
                for (int i = 0; i < origin.Count; i++)
                {
                    track.STR[i + index] = current[i];
                }
            }
            VSEditor.PianoWindow.STR.Draw();
            track.CorrectRender(index, index + origin.Count);
        }
    }

    /// <summary>
    /// Same scheme, applied to BRI. Redo falls back to DefaultBRI when current is null.
    /// </summary>
    public class DrawBRIHandle : HandleManager.Handle
    {
        private List<byte> origin;
        private List<byte> current;
        private int index;
        private NoteTrack track;

        public DrawBRIHandle(List<byte> origin,List<byte> current,int index,NoteTrack track)
        {
            this.origin = origin;
            this.current = current;
            this.index = index;
            this.track = track;
        }

        public override void Undo()
        {
            for (int i = 0; i < origin.Count; i++)
            {
                track.BRI[i + index] = origin[i];
            }
            VSEditor.PianoWindow.BRI.Draw();
            track.CorrectRender(index, index + origin.Count);
        }

        public override void Redo()
        {
            if (current == null)
            {
                for (int i = 0; i < origin.Count; i++)
                {
                    track.BRI[i + index] = track.DefaultBRI;
                }
            }
            else
            {
                for (int i = 0; i < origin.Count; i++)
                {
                    track.BRI[i + index] = current[i];
                }
            }
            VSEditor.PianoWindow.BRI.Draw();
            track.CorrectRender(index, index + origin.Count);
        }
    }

    /// <summary>
    /// Same scheme, applied to VOC. Like DYN and BRE, it redraws the track waveform instead of
    /// calling CorrectRender.
    /// </summary>
    public class DrawVOCHandle : HandleManager.Handle
    {
        private List<byte> origin;
        private List<byte> current;
        private int index;
        private NoteTrack track;

        public DrawVOCHandle(List<byte> origin, List<byte> current, int index, NoteTrack track)
        {
            this.origin = origin;
            this.current = current;
            this.index = index;
            this.track = track;
        }

        public override void Undo()
        {
            for (int i = 0; i < origin.Count; i++)
            {
                track.VOC[i + index] = origin[i];
            }
            VSEditor.PianoWindow.VOC.Draw();
            VSEditor.NoteTrackWaveRender.Draw();
        }

        public override void Redo()
        {
            if (current == null)
            {
                for (int i = 0; i < origin.Count; i++)
                {
                    track.VOC[i + index] = track.DefaultVOC;
                }
            }
            else
            {
                for (int i = 0; i < origin.Count; i++)
                {
                    track.VOC[i + index] = current[i];
                }
            }
            VSEditor.PianoWindow.VOC.Draw();
            VSEditor.NoteTrackWaveRender.Draw();
        }
    }

    /// <summary>
    /// Same scheme, applied to BRE. It redraws the curve and the waveform.
    /// </summary>
    public class DrawBREHandle : HandleManager.Handle
    {
        private List<byte> origin;
        private List<byte> current;
        private int index;
        private NoteTrack track;

        public DrawBREHandle(List<byte> origin, List<byte> current, int index, NoteTrack track)
        {
            this.origin = origin;
            this.current = current;
            this.index = index;
            this.track = track;
        }

        public override void Undo()
        {
            for (int i = 0; i < origin.Count; i++)
            {
                track.BRE[i + index] = origin[i];
            }
            VSEditor.PianoWindow.BRE.Draw();
            VSEditor.NoteTrackWaveRender.Draw();
        }

        public override void Redo()
        {
            if (current == null)
            {
                for (int i = 0; i < origin.Count; i++)
                {
                    track.BRE[i + index] = track.DefaultBRE;
                }
            }
            else
            {
                for (int i = 0; i < origin.Count; i++)
                {
                    track.BRE[i + index] = current[i];
                }
            }
            VSEditor.PianoWindow.BRE.Draw();
            VSEditor.NoteTrackWaveRender.Draw();
        }
    }

    /// <summary>
    /// Same scheme, applied to GEN, followed by CorrectRender over the written range.
    /// </summary>
    public class DrawGENHandle : HandleManager.Handle
    {
        private List<byte> origin;
        private List<byte> current;
        private int index;
        private NoteTrack track;

        public DrawGENHandle(List<byte> origin, List<byte> current, int index, NoteTrack track)
        {
            this.origin = origin;
            this.current = current;
            this.index = index;
            this.track = track;
        }

        public override void Undo()
        {
            for (int i = 0; i < origin.Count; i++)
            {
                track.GEN[i + index] = origin[i];
            }
            VSEditor.PianoWindow.GEN.Draw();
            track.CorrectRender(index, index + origin.Count);
        }

        public override void Redo()
        {
            if (current == null)
            {
                for (int i = 0; i < origin.Count; i++)
                {
                    track.GEN[i + index] = track.DefaultGEN;
                }
            }
            else
            {
                for (int i = 0; i < origin.Count; i++)
                {
                    track.GEN[i + index] = current[i];
                }
            }
            VSEditor.PianoWindow.GEN.Draw();
            track.CorrectRender(index, index + origin.Count);
        }
    }

    /// <summary>
    /// Same scheme, applied to XSY, followed by CorrectRender over the written range.
    /// </summary>
    public class DrawXSYHandle: HandleManager.Handle
    {
        private List<byte> origin;
        private List<byte> current;
        private int index;
        private NoteTrack track;

        public DrawXSYHandle(List<byte> origin, List<byte> current, int index, NoteTrack track)
        {
            this.origin = origin;
            this.current = current;
            this.index = index;
            this.track = track;
        }

        public override void Undo()
        {
            for (int i = 0; i < origin.Count; i++)
            {
                track.XSY[i + index] = origin[i];
            }
            VSEditor.PianoWindow.XSY.Draw();
            track.CorrectRender(index, index + origin.Count);
        }

        public override void Redo()
        {
            if (current == null)
            {
                for (int i = 0; i < origin.Count; i++)
                {
                    track.XSY[i + index] = track.DefaultXSY;
                }
            }
            else
            {
                for (int i = 0; i < origin.Count; i++)
                {
                    track.XSY[i + index] = current[i];
                }
            }
            VSEditor.PianoWindow.XSY.Draw();
            track.CorrectRender(index, index + origin.Count);
        }
    }

    /// <summary>
    /// Same scheme, applied to GWL. After writing, it also recomputes frequency over the range
    /// before CorrectRender.
    /// </summary>
    public class DrawGWLHandle:HandleManager.Handle
    {
        private List<byte> origin;
        private List<byte> current;
        private int index;
        private NoteTrack track;

        public DrawGWLHandle(List<byte> origin, List<byte> current, int index, NoteTrack track)
        {
            this.origin = origin;
            this.current = current;
            this.index = index;
            this.track = track;
        }

        public override void Undo()
        {
            for (int i = 0; i < origin.Count; i++)
            {
                track.GWL[i + index] = origin[i];
            }
            VSEditor.PianoWindow.GWL.Draw();
            // Both ends of the written position range go through project.Pos2Index before they are
            // passed to ReFrequency. CorrectRender still takes the raw positions.
            var oi = track.project.Pos2Index(index);
            var li = track.project.Pos2Index(index + origin.Count);
            track.ReFrequency(oi, li);
            track.CorrectRender(index, index + origin.Count);
        }

        public override void Redo()
        {
            if (current == null)
            {
                for (int i = 0; i < origin.Count; i++)
                {
                    track.GWL[i + index] = track.DefaultGWL;
                }
            }
            else
            {
                for (int i = 0; i < origin.Count; i++)
                {
                    track.GWL[i + index] = current[i];
                }
            }
            VSEditor.PianoWindow.GWL.Draw();
            var oi = track.project.Pos2Index(index);
            var li = track.project.Pos2Index(index + origin.Count);
            track.ReFrequency(oi, li);
            track.CorrectRender(index, index + origin.Count);
        }
    }

    /// <summary>
    /// Pitch variant with short values. There is no default field, so a null current resets the
    /// range to 0.
    /// </summary>
    public class DrawPITHandle : HandleManager.Handle
    {
        private List<short> origin;
        private List<short> current;
        private int index;
        private NoteTrack track;

        public DrawPITHandle(List<short> origin, List<short> current, int index, NoteTrack track)
        {
            this.origin = origin;
            this.current = current;
            this.index = index;
            this.track = track;
        }

        public override void Undo()
        {
            for (int i = 0; i < origin.Count; i++)
            {
                track.PIT[i + index] = origin[i];
            }
            VSEditor.PianoWindow.PIT.Draw();
            // Frequency is recomputed before CorrectRender, in the same order as in DrawGWLHandle.
            var oi = track.project.Pos2Index(index);
            var li = track.project.Pos2Index(index + origin.Count);
            track.ReFrequency(oi, li);
            track.CorrectRender(index, index + origin.Count);
        }

        public override void Redo()
        {
            if (current == null)
            {
                for (int i = 0; i < origin.Count; i++)
                {
                    track.PIT[i + index] = 0;
                }
            }
            else
            {
                for (int i = 0; i < origin.Count; i++)
                {
                    track.PIT[i + index] = current[i];
                }
            }
            VSEditor.PianoWindow.PIT.Draw();
            var oi = track.project.Pos2Index(index);
            var li = track.project.Pos2Index(index + origin.Count);
            track.ReFrequency(oi, li);
            track.CorrectRender(index, index + origin.Count);
        }
    }

    /// <summary>
    /// Applies per-syllable pitch offsets as one step. Redo adds each ShakeParam's deltas to PIT
    /// and Undo subtracts the same deltas, so the pair cancels without storing the old curve.
    /// </summary>
    public class ShakeHandle : HandleManager.Handle
    {
        /// <summary>
        /// index is the PIT position of delta[0]; delta[j] applies to PIT[index + j].
        /// </summary>
        public class ShakeParam
        {
            public int index;
            public Syllable syllable;
            public List<short> delta;

            public ShakeParam(Syllable syllable, int index, List<short> delta)
            {
                this.index = index;
                this.syllable = syllable;
                this.delta = delta;
            }
        }
        private NoteTrack track;
        private List<ShakeParam> syllables;

        public ShakeHandle(NoteTrack track, List<ShakeParam> syllables)
        {
            this.track = track;
            this.syllables = syllables;
        }

        public override void Redo()
        {
            // The track is paused before PIT changes.
            track.Pause();
            for (int i = 0; i < syllables.Count; i++)
            {
                var index = syllables[i].index;
                for (int j = 0; j < syllables[i].delta.Count; j++)
                {
                    track.PIT[j + index] += syllables[i].delta[j];
                }

                // Frequency is recomputed for each syllable over its own range only, and that
                // syllable is then flagged as not rendered.
                track.ReFrequency(track.project.Pos2Index(index), track.project.Pos2Index(index + syllables[i].delta.Count));
                syllables[i].syllable.IsRendered = false;
            }
            track.Runable--;
            VSEditor.PianoWindow.PIT.Draw();
        }

        public override void Undo()
        {
            // Inverse of Redo: the same ranges and IsRendered flags, with the deltas subtracted.
            track.Pause();
            for (int i = 0; i < syllables.Count; i++)
            {
                var index = syllables[i].index;
                for (int j = 0; j < syllables[i].delta.Count; j++)
                {
                    track.PIT[j + index] -= syllables[i].delta[j];
                }

                track.ReFrequency(track.project.Pos2Index(index), track.project.Pos2Index(index + syllables[i].delta.Count));
                syllables[i].syllable.IsRendered = false;
            }
            track.Runable--;
            VSEditor.PianoWindow.PIT.Draw();
        }
    }
} 
