/*
 * Keeps a note's position, duration, pitch, lyric, symbols and trill, each taken field by field
 * from the Note passed to the constructor.
 */
namespace BrabeVia {
    public class NoteView {
        public int pos;
        public int duration;
        public Pitch pitch;
        public string lyric;
        public string symbols;
        public Trill trill;

        public NoteView(Note note) {
            pos = note.pos;
            duration = note.duration;
            pitch = note.pitch;
            lyric = note.lyric;
            symbols = note.symbols;
            trill = note.trill;
        }
    }
}
