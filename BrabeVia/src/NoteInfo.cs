/*
 * Holds one note's timing, pitch, lyric, trill and list of syllable details.
 */
using System.Collections.Generic;
namespace BrabeVia {
    public class NoteInfo {
        public int pos;
        public int duration;
        public Pitch pitch;
        public string lyric;
        public List<SyllableInfo> SyllableInfos = new List<SyllableInfo>();
        public Trill trill;
    }
}
