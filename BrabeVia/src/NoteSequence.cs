/*
 * Holds one track's notes in ascending start order, so the first and last entries give the group's
 * span. It also copies the group onto a track at a new start position. The constructor passes each
 * note through Insert, which keeps that order.
 */
using System.Collections.Generic;
namespace BrabeVia
{
    public class NoteSequence
    {
        /// <summary>
        /// Sorted by pos, so StartPos and EndPos read the first and last entries and throw when the
        /// list is empty.
        /// </summary>
        List<Note> Notes = new List<Note>();
        private NoteTrack Track;
        public int StartPos {
            get
            {
                return Notes[0].pos;
            }
        }
        public int EndPos
        {
            get
            {
                return Notes[Notes.Count - 1].pos + Notes[Notes.Count - 1].duration;
            }
        }
        public NoteSequence(NoteTrack track, List<Note> notes)
        {
            Track = track;
            foreach (Note note in notes)
            {
                Insert(note);
            }
        }
        public void Insert(Note note)
        {
            int pos = Notes.Count;
            // Scans back from the end and stops after the last note that starts strictly earlier,
            // so a note with a shared start goes before the existing ones: inserting 10 into
            // 0,10,20 gives 0,10(new),10,20.
            for (; pos > 0; pos--)
            {
                if (Notes[pos - 1].pos < note.pos)
                {
                    break;
                }
            }
            Notes.Insert(pos, note);
        }
        /// <summary>
        /// Inserts a copy of every note, shifted so the group starts at pos; returns the copies the
        /// track took (InsertNote refuses one where another note starts).
        /// </summary>
        public List<Note> CopyTo(NoteTrack track, int pos)
        {
            // Offset added to every copy's start: a StartPos of 120 and a pos of 480 give d 360.
            int d = pos - StartPos;
            List<Note> copies = new List<Note>();
            if (track == Track)
            {
                for(int i = 0; i < Notes.Count; i++)
                {
                    Note note = Notes[i];
                    Note copy = new Note(note.pos + d, note.duration, note.pitch, note.lyric, note.trill);
                    track.InsertNote(copy);
                    if (track.Notes.Contains(copy))
                    {
                        copies.Add(copy);
                    }
                }
            }
            else
            {
                for (int i = 0; i < Notes.Count; i++)
                {
                    Note note = Notes[i];
                    Note copy = new Note(note.pos + d, note.duration, note.pitch, note.lyric, note.trill);
                    track.InsertNote(copy);
                    if (track.Notes.Contains(copy))
                    {
                        copies.Add(copy);
                    }
                }
            }
            return copies;
        }
    }
}
