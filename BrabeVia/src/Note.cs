/*
 * Builds the chain of sung syllables for a note in a track, times each syllable group against the
 * project, and drives rendering and vibrato collection. A note's symbols string is split on '#'
 * into groups and on spaces into symbols. Each symbol becomes a Syllable, looked up by pitch and
 * by a transition key built from the previous symbol, and it is linked forward from the syllable
 * before it, which may belong to an earlier note. Groups from index 2 on go to the following "+"
 * notes, and any "+" and "-" notes reached while an owner is built have their own symbols and
 * syllables cleared. ReSyllables rebuilds after a lyric edit and then calls ReCUR to re-time the
 * affected groups. Render and Shake send a "+" note back to its owner with the group index that
 * note covers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrabeVia {
    /// <summary>
    /// A lyric of "-" continues the previous syllable and "+" takes the next '#'-separated group
    /// from an earlier note; neither kind owns syllables.
    /// </summary>
    public class Note {

        /// <summary>
        /// Start of the note. A following note whose pos equals this pos plus duration counts as
        /// joined in the syllable linking and timing below; any other value is treated as a gap.
        /// </summary>
        public int pos;
        public int duration;
        public Pitch pitch;
        public string lyric;
        /// <summary>
        /// '#'-separated groups of space-separated symbols from the singer. It is set to "" when an
        /// earlier note's groups take over this "+" or "-" note.
        /// </summary>
        public string symbols;
        public Trill trill;
        /// <summary>
        /// Owning track, which supplies the singer, the project and the neighbouring notes. The
        /// first constructor leaves it null.
        /// </summary>
        public NoteTrack track;
        /// <summary>
        /// One list per '#'-separated group of symbols; index 0 is the lead-in that sits before
        /// pos, and an empty group keeps its slot as an empty list.
        /// </summary>
        public List<List<Syllable>> Syllables = new List<List<Syllable>>();
        public bool isSelected;
        /// <summary>
        /// When false, Render asks the track for this note's frequencies before rendering. Nothing
        /// in this class sets it.
        /// </summary>
        public bool getFrq;

        /// <summary>
        /// Leaves track and symbols null, so both must be set before GetSyllables, ReSyllables,
        /// Render or Shake run on this note.
        /// </summary>
        public Note(int pos, int duration, Pitch pitch, string lyric, Trill trill) {
            this.pos = pos;
            this.duration = duration;
            this.pitch = pitch;
            this.lyric = lyric;
            this.trill = trill;
        }

        /// <summary>
        /// Symbols are derived from the lyric through the track's singer and lsd, so the track must
        /// already have its singer when notes are built.
        /// </summary>
        public Note(NoteTrack track, NoteInfo info) {
            this.track = track;
            pos = info.pos;
            duration = info.duration;
            pitch = info.pitch;
            lyric = info.lyric;
            trill = info.trill;
            symbols = track.Singer.GetSymbols(lyric, track.lsd);
        }

        /// <summary>
        /// Sung start time: the first point of the lead-in syllable when it exists, otherwise pos.
        /// </summary>
        public float StartPos {
            get {
                // A "-" or "+" note keeps no syllables of its own, so its start is simply pos.
                if (lyric == "-") {
                    return pos;
                } else if (lyric == "+") {
                    return pos;
                } else {
                    // Reads Syllables[0] directly, so a note with its own lyric must have had its
                    // groups built first.
                    if (Syllables[0].Count == 0)
                        return pos;
                    else {
                        // A lead-in syllable with no points yet falls back to pos.
                        if (Syllables[0][0].points.Count != 0) {
                            return Syllables[0][0].points[0].x;
                        } else
                            return pos;
                    }
                }
            }
        }
        /// <summary>
        /// VoicelessStart of the first non-empty group, or -1 when the note has no syllables.
        /// </summary>
        public int Index {
            get {
                for (int i = 0; i < Syllables.Count; i++) {
                    if (Syllables[i].Count != 0) {
                        return Syllables[i][0].VoicelessStart;
                    }
                }
                return -1;
            }
        }
        /// <summary>
        /// Mirror of Index. It returns VoicelessEnd of the last syllable in the last non-empty
        /// group, or -1 when no group holds a syllable.
        /// </summary>
        public int EI {
            get {
                for (int i = Syllables.Count - 1; i >= 0; i--) {
                    if (Syllables[i].Count != 0) {
                        return Syllables[i][Syllables[i].Count - 1].VoicelessEnd;
                    }
                }
                return -1;
            }
        }
        /// <summary>
        /// Falls back to group 1 when the lead-in is empty; any missing group makes this return
        /// null instead of throwing.
        /// </summary>
        public Syllable FirstSyllable {
            get {
                try {
                    if (Syllables[0].Count == 0)
                        return Syllables[1][0];
                    else
                        return Syllables[0][0];
                } catch {
                    return null;
                }
            }
        }

        /// <summary>
        /// Builds syllables for the note at index i and chains them to the previous note's last
        /// syllable. Later '#' groups are taken by the following "+" notes, whose own data is
        /// cleared.
        /// </summary>
        public void GetSyllables(int i) {
            // Clearing first lets the method be called again on the same note. A "+" or "-" note
            // returns with no groups, because its syllables are built by the note that owns it.
            Syllables.Clear();
            if (lyric == "+" || lyric == "-") return;
            string label = "";
            // The latest syllable before note i, if any, becomes the first link of this chain and
            // supplies the starting label. With none, the chain starts from an empty label, so the
            // first key is " " followed by the symbol.
            int par = track.GetLastSyllableNote(i);
            Syllable lastSyllable = null;
            if (par != -1) {
                List<Syllable> syllables = track.GetSyllables(par);
                if (syllables != null && syllables.Count != 0) {
                    lastSyllable = syllables[syllables.Count - 1];
                    label = lastSyllable.syllable;
                }
            }
            // Example: "a#b c#d" gives the groups ["a"], ["b","c"] and ["d"]. With a preceding
            // syllable "x", the keys are "x a", "a b", "b c" and "c d". "d" is built only if a "+"
            // note follows after any "-" notes. An empty string gives one empty group.
            string[] symbols = this.symbols.Split('#');
            int j;
            // Group 0 is looked up with the pitch of the previous note when a preceding syllable
            // exists, since the lead-in is sung before this note.
            if (lastSyllable == null)
                j = i;
            else
                j = i - 1;
            for (int k = 0; k < symbols.Length; k++) {
                if (symbols[k] == "") {
                    Syllables.Add(new List<Syllable>());
                } else {
                    string[] syllable = symbols[k].Split(' ');
                    List<Syllable> syllables = new List<Syllable>();
                    for (int l = 0; l < syllable.Length; l++) {
                        // The key is the previous label, a space, then this symbol, so each sample
                        // is chosen by its transition.
                        SymbolIndex symbolIndex = track.Singer.GetSymbolIndex(track.Notes[j].pitch, label + " " + syllable[l]);
                        Syllable syllableClass = new Syllable(track, syllable[l], symbolIndex, lastSyllable);
                        syllables.Add(syllableClass);
                        if (lastSyllable != null) {
                            lastSyllable.nextSymbolIndex = symbolIndex;
                            lastSyllable.nextSyllable = syllableClass;
                        }
                        lastSyllable = syllableClass;
                        label = syllable[l];
                    }
                    Syllables.Add(syllables);
                }
                // After the lead-in, j moves to this note itself, so group 1 uses this note's
                // pitch. After each later group, j moves on to the note that will take the next
                // group.
                if (k == 0) {
                    j = i;
                } else {
                    // Skips "-" notes, which extend the current group. The loop stops at the first
                    // note that is not "+" or at the end of the track.
                    while (++j != track.Notes.Count && track.Notes[j].lyric == "-") {
                        track.Notes[j].symbols = "";
                        track.Notes[j].Syllables.Clear();
                    }
                    if (j == track.Notes.Count) {
                        // Setting k to symbols.Length ends the outer loop after this pass. Groups
                        // still left are then never built, and j stays at Notes.Count or at the
                        // next note with its own lyric.
                        k = symbols.Length;
                    } else if (track.Notes[j].lyric == "+") {
                        track.Notes[j].symbols = "";
                        track.Notes[j].Syllables.Clear();
                    } else {
                        k = symbols.Length;
                    }
                }
            }
            // After the loop j is Notes.Count, a "+" note left without a group, or the next note.
            if (j == track.Notes.Count) {
                j--;
                SymbolIndex symbolIndex = track.Singer.GetSymbolIndex(track.Notes[j].pitch, label + " ");
                lastSyllable.nextSymbolIndex = symbolIndex;
                lastSyllable.nextSyllable = null;
            } else if (track[j].lyric == "+") {
                // A "+" note that received no group is cleared, along with any further "-" and "+"
                // notes, up to the first note with its own lyric. When the track ends first, j is
                // pulled back to the last index before the pitch lookup.
                do {
                    Note note = track.Notes[j];
                    if (note.lyric != "-" && note.lyric != "+") break;
                    note.symbols = "";
                    note.Syllables.Clear();
                    j++;
                } while (j != track.Notes.Count);
                if (j == track.Notes.Count) j--;
                // The pitch comes from Notes[j - 1]: the note just before the stopping point, or
                // the note before the last one when the track ended.
                SymbolIndex symbolIndex = track.Singer.GetSymbolIndex(track.Notes[j - 1].pitch, label + " ");
                lastSyllable.nextSymbolIndex = symbolIndex;
                lastSyllable.nextSyllable = null;
            } else {
                // Only a gap before the next note gets an ending transition here; a joined note
                // keeps the link it already has.
                if (track[j].pos != track[j - 1].pos + track[j - 1].duration) {
                    SymbolIndex symbolIndex = track.Singer.GetSymbolIndex(track.Notes[j - 1].pitch, label + " ");
                    lastSyllable.nextSymbolIndex = symbolIndex;
                    lastSyllable.nextSyllable = null;
                }
            }
        }

        /// <summary>
        /// Same as GetSyllables(int) except that each stored SyllableInfo, in order, first supplies
        /// an explicit symbol and sample, then the note pitch is tried, then the default key.
        /// </summary>
        public void GetSyllables(int i, List<SyllableInfo> syllableInfos) {
            Syllables.Clear();
            if (lyric == "+" || lyric == "-") return;
            string label = "";
            int par = track.GetLastSyllableNote(i);
            Syllable lastSyllable = null;
            if (par != -1) {
                List<Syllable> syllables = track.GetSyllables(par);
                if (syllables != null && syllables.Count != 0) {
                    lastSyllable = syllables[syllables.Count - 1];
                    label = lastSyllable.syllable;
                }
            }
            string[] symbols = this.symbols.Split('#');
            int j;
            if (lastSyllable == null)
                j = i;
            else
                j = i - 1;
            // l counts the syllables built across all groups, so the nth SyllableInfo belongs to
            // the nth syllable in order. Syllables beyond the list use the plain key, and extra
            // infos are ignored.
            int l = 0;
            for (int k = 0; k < symbols.Length; k++) {
                if (symbols[k] == "") {
                    Syllables.Add(new List<Syllable>());
                } else {
                    string[] syllable = symbols[k].Split(' ');
                    List<Syllable> syllables = new List<Syllable>();
                    for (int m = 0; m < syllable.Length; m++) {
                        SymbolIndex symbolIndex;
                        string symbol = null;
                        // Example: label "a", symbol "b" and an info whose symbol is null give sym
                        // "a b". That key is looked up with the info's sample, then with note j's
                        // pitch, then again with the pitch and "a b". An explicit info symbol
                        // replaces the key in the first two lookups only.
                        if (l < syllableInfos.Count) {
                            symbol = syllableInfos[l].symbol;
                            string sym = symbol ?? label + " " + syllable[m];
                            symbolIndex = track.Singer.GetSymbolIndex(syllableInfos[l].sample, sym)
                                ?? track.Singer.GetSymbolIndex(track.Notes[j].pitch, sym)
                                ?? track.Singer.GetSymbolIndex(track.Notes[j].pitch, label + " " + syllable[m]);
                        } else {
                            symbolIndex = track.Singer.GetSymbolIndex(track.Notes[j].pitch, label + " " + syllable[m]);
                        }
                        Syllable syllableClass = new Syllable(track, syllable[m], symbolIndex, lastSyllable);
                        // The explicit symbol is stored on the syllable. It is null when no info
                        // covers this syllable or the info had none.
                        syllableClass.symbol = symbol;
                        syllables.Add(syllableClass);
                        if (lastSyllable != null) {
                            lastSyllable.nextSymbolIndex = symbolIndex;
                            lastSyllable.nextSyllable = syllableClass;
                        }
                        lastSyllable = syllableClass;
                        label = syllable[m];
                        l++;
                    }
                    Syllables.Add(syllables);
                }
                if (k == 0) {
                    j = i;
                } else {
                    while (++j != track.Notes.Count && track.Notes[j].lyric == "-") {
                        track.Notes[j].symbols = "";
                        track.Notes[j].Syllables.Clear();
                    }
                    if (j == track.Notes.Count) {
                        k = symbols.Length;
                    } else if (track.Notes[j].lyric == "+") {
                        track.Notes[j].symbols = "";
                        track.Notes[j].Syllables.Clear();
                    } else {
                        k = symbols.Length;
                    }
                }
            }
            // l now indexes the last syllable built, and its info holds the settings for the
            // transition that follows.
            l--;
            // End of the track, as in the first overload, except that the closing lookup first
            // tries the last info's nextSample and nextSymbol, then falls back to the last note's
            // pitch.
            if (j == track.Notes.Count) {
                j--;
                string nextSymbol = null;
                SymbolIndex symbolIndex;
                // nextSymbol stays null when no info covers the last syllable, and that null is
                // still written to the syllable below.
                if (l < syllableInfos.Count) {
                    nextSymbol = syllableInfos[l].nextSymbol;
                    string sym = nextSymbol ?? label + " ";
                    symbolIndex = track.Singer.GetSymbolIndex(syllableInfos[l].nextSample, sym)
                        ?? track.Singer.GetSymbolIndex(track.Notes[j].pitch, sym)
                        ?? track.Singer.GetSymbolIndex(track.Notes[j].pitch, label + " ");
                } else {
                    symbolIndex = track.Singer.GetSymbolIndex(track.Notes[j].pitch, label + " ");
                }
                lastSyllable.nextSymbolIndex = symbolIndex;
                lastSyllable.nextSyllable = null;
                lastSyllable.nextSymbol = nextSymbol;
            } else if (track[j].lyric == "+") {
                do {
                    Note note = track.Notes[j];
                    if (note.lyric != "-" && note.lyric != "+") break;
                    note.symbols = "";
                    note.Syllables.Clear();
                    j++;
                } while (j != track.Notes.Count);
                if (j == track.Notes.Count) j--;
                string nextSymbol = null;
                SymbolIndex symbolIndex;
                if (l < syllableInfos.Count) {
                    nextSymbol = syllableInfos[l].nextSymbol;
                    string sym = nextSymbol ?? label + " ";
                    symbolIndex = track.Singer.GetSymbolIndex(syllableInfos[l].nextSample, sym)
                        ?? track.Singer.GetSymbolIndex(track.Notes[j - 1].pitch, sym)
                        ?? track.Singer.GetSymbolIndex(track.Notes[j - 1].pitch, label + " ");
                } else {
                    symbolIndex = track.Singer.GetSymbolIndex(track.Notes[j - 1].pitch, label + " ");
                }
                lastSyllable.nextSymbolIndex = symbolIndex;
                lastSyllable.nextSyllable = null;
                lastSyllable.nextSymbol = nextSymbol;
            } else {
                // When the next note directly joins this one, the next note sets the link, so
                // nothing is written here.
                if (track[j].pos == track[j - 1].pos + track[j - 1].duration) {
                    return;
                }
                // A gap follows this note, so the closing transition is written. Its nextSymbol is
                // the info's nextSymbol, or null without an info.
                string nextSymbol = null;
                if (l < syllableInfos.Count) {
                    nextSymbol = syllableInfos[l].nextSymbol;
                    string sym = nextSymbol ?? label + " ";
                    SymbolIndex symbolIndex = track.Singer.GetSymbolIndex(syllableInfos[l].nextSample, sym)
                        ?? track.Singer.GetSymbolIndex(track.Notes[j - 1].pitch, sym)
                        ?? track.Singer.GetSymbolIndex(track.Notes[j - 1].pitch, label + " ");
                    lastSyllable.nextSymbolIndex = symbolIndex;
                    lastSyllable.nextSyllable = null;
                    lastSyllable.nextSymbol = nextSymbol;
                } else {
                    SymbolIndex symbolIndex = track.Singer.GetSymbolIndex(track.Notes[j - 1].pitch, label + " ");
                    lastSyllable.nextSymbolIndex = symbolIndex;
                    lastSyllable.nextSyllable = null;
                    lastSyllable.nextSymbol = nextSymbol;
                }
            }
        }

        /// <summary>
        /// Rebuilds syllables after this note's lyric changes. A "-" or "+" note rebuilds the note
        /// it belongs to; both paths then relink the following note and re-time the affected
        /// groups.
        /// </summary>
        public void ReSyllables() {
            // The note must be in track.Notes. Its index plays the role that i has in
            // GetSyllables.
            int index = track.Notes.IndexOf(this);
            if (lyric == "+" || lyric == "-") {
                Syllables.Clear();
                // GetParentNote gives the note to rebuild. When it returns -1, only this note's
                // own syllables are cleared.
                int parent = track.GetParentNote(index);
                if (parent != -1) {
                    Note note = track.Notes[parent];
                    // The parent's symbols are recomputed from its lyric with the track's lsd. Its
                    // groups are then rebuilt as GetSyllables(parent) would build them, with
                    // parent in place of i.
                    note.symbols = track.Singer.GetSymbols(note.lyric, track.lsd);
                    note.Syllables.Clear();

                    string label = "";
                    int par = track.GetLastSyllableNote(parent);
                    Syllable lastSyllable = null;
                    if (par != -1) {
                        List<Syllable> fsyllables = track.GetSyllables(par);
                        if (fsyllables != null && fsyllables.Count != 0) {
                            lastSyllable = fsyllables[fsyllables.Count - 1];
                            label = lastSyllable.syllable;
                        }
                    }
                    string[] symbols = note.symbols.Split('#');
                    // Split never returns null, so this check always passes.
                    if (symbols != null) {
                        int j;
                        if (lastSyllable == null)
                            j = parent;
                        else
                            j = parent - 1;
                        for (int k = 0; k < symbols.Length; k++) {
                            if (symbols[k] == "") {
                                note.Syllables.Add(new List<Syllable>());
                            } else {
                                string[] syllable = symbols[k].Split(' ');
                                List<Syllable> syllables = new List<Syllable>();
                                for (int l = 0; l < syllable.Length; l++) {
                                    SymbolIndex symbolIndex = track.Singer.GetSymbolIndex(track.Notes[j].pitch, label + " " + syllable[l]);
                                    Syllable syllableClass = new Syllable(track, syllable[l], symbolIndex, lastSyllable);
                                    syllables.Add(syllableClass);
                                    if (lastSyllable != null) {
                                        lastSyllable.nextSymbolIndex = symbolIndex;
                                        lastSyllable.nextSyllable = syllableClass;
                                    }
                                    lastSyllable = syllableClass;
                                    label = syllable[l];
                                }
                                note.Syllables.Add(syllables);
                            }
                            if (k == 0) {
                                j = parent;
                            } else {
                                while (++j != track.Notes.Count && track.Notes[j].lyric == "-") {
                                    track.Notes[j].symbols = "";
                                    track.Notes[j].Syllables.Clear();
                                }
                                if (j == track.Notes.Count) {
                                    k = symbols.Length;
                                } else if (track.Notes[j].lyric == "+") {
                                    track.Notes[j].symbols = "";
                                    track.Notes[j].Syllables.Clear();
                                } else {
                                    k = symbols.Length;
                                }
                            }
                        }
                        // Unlike GetSyllables, this path also links a directly joined next note:
                        // that note's first syllable becomes the successor, and the key joins both
                        // labels.
                        string lastLabel = "";
                        Syllable nextSyllable = null;
                        SymbolIndex nextSymbolIndex;
                        if (j == track.Notes.Count) {
                            j -= 1;
                            nextSymbolIndex = track.Singer.GetSymbolIndex(track.Notes[j].pitch, label + " ");
                            lastSyllable.nextSymbolIndex = nextSymbolIndex;
                            lastSyllable.nextSyllable = nextSyllable;
                        } else if (track[j].lyric == "+") {
                            do {
                                Note n2 = track.Notes[j];
                                if (n2.lyric != "-" && n2.lyric != "+") break;
                                n2.symbols = "";
                                n2.Syllables.Clear();
                                j++;
                            } while (j != track.Notes.Count);
                            if (j == track.Notes.Count) j--;
                            nextSymbolIndex = track.Singer.GetSymbolIndex(track.Notes[j - 1].pitch, label + " ");
                            lastSyllable.nextSymbolIndex = nextSymbolIndex;
                            lastSyllable.nextSyllable = nextSyllable;
                        } else {
                            // Only a note that starts exactly where the previous one ends shares
                            // its first syllable; that syllable's sample is replaced with the
                            // joined transition.
                            if (track[j].pos == track[j - 1].pos + track[j - 1].duration) {
                                nextSyllable = track[j].FirstSyllable;
                            }
                            if (nextSyllable != null) {
                                lastLabel = nextSyllable.syllable;
                            }
                            // Example: last label "a" and a joined next syllable "k" give the key
                            // "a k" with the pitch of note j - 1. With a gap, lastLabel stays ""
                            // and the key is "a ".
                            nextSymbolIndex = track.Singer.GetSymbolIndex(track.Notes[j - 1].pitch, label + " " + lastLabel);
                            lastSyllable.nextSymbolIndex = nextSymbolIndex;
                            lastSyllable.nextSyllable = nextSyllable;
                            if (nextSyllable != null) {
                                // The next note's first syllable takes the same joined sample and
                                // points back here, so both sides of the join hold one transition.
                                nextSyllable.symbolIndex = nextSymbolIndex;
                                nextSyllable.lastSyllable = lastSyllable;
                                // As in the other path, the next note's group 1 is re-timed (its
                                // group 0 is timed with this chain's last group).
                                track.Notes[j].ReCUR(1);
                            }
                        }
                        // With a preceding syllable, the owner of that syllable's group is
                        // re-timed so its ending fits the new start.
                        if (par == -1) {
                            // Without a preceding syllable, the rebuilt note's own group 0 is
                            // re-timed. Otherwise only the preceding owner's group is re-timed
                            // here.
                            note.ReCUR(0);
                        } else {
                            if (track.GetSyllables(par, out int k) != null) {
                                track.Notes[track.GetParentNote(par)].ReCUR(k);
                            }
                        }
                        // Groups from index 1 up are re-timed one by one. ReCUR finds the "+" note
                        // that carries each group of index 2 or more, and skips a group whose
                        // notes it cannot place.
                        for (int k = 1; k < note.Syllables.Count; k++)
                            note.ReCUR(k);
                    }
                }
            } else {
                // Own-lyric path: the same rebuild, linking and re-timing as above, with this note
                // as the owner and index in place of parent.
                this.symbols = track.Singer.GetSymbols(lyric, track.lsd);
                Syllables.Clear();
                string label = "";
                int par = track.GetLastSyllableNote(index);
                Syllable lastSyllable = null;
                if (par != -1) {
                    List<Syllable> syllables = track.GetSyllables(par);
                    if (syllables != null && syllables.Count != 0) {
                        lastSyllable = syllables[syllables.Count - 1];
                        label = lastSyllable.syllable;
                    }
                }
                string[] symbols = this.symbols.Split('#');
                int j;
                if (lastSyllable == null)
                    j = index;
                else
                    j = index - 1;
                for (int k = 0; k < symbols.Length; k++) {
                    if (symbols[k] == "") {
                        Syllables.Add(new List<Syllable>());
                    } else {
                        string[] syllable = symbols[k].Split(' ');
                        List<Syllable> syllables = new List<Syllable>();
                        for (int l = 0; l < syllable.Length; l++) {
                            SymbolIndex symbolIndex = track.Singer.GetSymbolIndex(track.Notes[j].pitch, label + " " + syllable[l]);
                            Syllable syllableClass = new Syllable(track, syllable[l], symbolIndex, lastSyllable);
                            syllables.Add(syllableClass);
                            if (lastSyllable != null) {
                                lastSyllable.nextSymbolIndex = symbolIndex;
                                lastSyllable.nextSyllable = syllableClass;
                            }
                            lastSyllable = syllableClass;
                            label = syllable[l];
                        }
                        Syllables.Add(syllables);
                    }
                    if (k == 0) {
                        j = index;
                    } else {
                        while (++j != track.Notes.Count && track.Notes[j].lyric == "-") {
                            track.Notes[j].symbols = "";
                            track.Notes[j].Syllables.Clear();
                        }
                        if (j == track.Notes.Count) {
                            k = symbols.Length;
                        } else if (track.Notes[j].lyric == "+") {
                            track.Notes[j].symbols = "";
                            track.Notes[j].Syllables.Clear();
                        } else {
                            k = symbols.Length;
                        }
                    }
                }
                string lastLabel = "";
                Syllable nextSyllable = null;
                SymbolIndex nextSymbolIndex;
                if (j == track.Notes.Count) {
                    j -= 1;
                    nextSymbolIndex = track.Singer.GetSymbolIndex(track.Notes[j].pitch, label + " ");
                    lastSyllable.nextSymbolIndex = nextSymbolIndex;
                    lastSyllable.nextSyllable = nextSyllable;
                } else if (track[j].lyric == "+") {
                    do {
                        Note n2 = track.Notes[j];
                        if (n2.lyric != "-" && n2.lyric != "+") break;
                        n2.symbols = "";
                        n2.Syllables.Clear();
                        j++;
                    } while (j != track.Notes.Count);
                    if (j == track.Notes.Count) j--;
                    nextSymbolIndex = track.Singer.GetSymbolIndex(track.Notes[j - 1].pitch, label + " ");
                    lastSyllable.nextSymbolIndex = nextSymbolIndex;
                    lastSyllable.nextSyllable = nextSyllable;
                } else {
                    if (track[j].pos == track[j - 1].pos + track[j - 1].duration) {
                        nextSyllable = track[j].FirstSyllable;
                    }
                    if (nextSyllable != null) {
                        lastLabel = nextSyllable.syllable;
                    }
                    nextSymbolIndex = track.Singer.GetSymbolIndex(track.Notes[j - 1].pitch, label + " " + lastLabel);
                    lastSyllable.nextSymbolIndex = nextSymbolIndex;
                    lastSyllable.nextSyllable = nextSyllable;
                    if (nextSyllable != null) {
                        nextSyllable.symbolIndex = nextSymbolIndex;
                        nextSyllable.lastSyllable = lastSyllable;
                        track.Notes[j].ReCUR(1);
                    }
                }
                if (par == -1) {
                    ReCUR(0);
                } else {
                    if (track.GetSyllables(par, out int k) != null) {
                        track.Notes[track.GetParentNote(par)].ReCUR(k);
                    }
                }
                for (int k = 1; k < Syllables.Count; k++)
                    ReCUR(k);
            }
        }

        /// <summary>
        /// Re-times one syllable group. Group 0 ends at pos, the last group may take in the next
        /// joined note's lead-in, and the others span their "+" note plus any directly joined "-"
        /// notes.
        /// </summary>
        private void ReCUR(int syllablesIndex) {
            // An index past the last group is ignored. ReSyllables calls ReCUR(1) on the next note
            // without checking how many groups that note has.
            if (syllablesIndex >= Syllables.Count) return;
            if (syllablesIndex == 0) {
                if (Syllables[0].Count != 0) {
                    // A note at pos 0 leaves its lead-in timing unchanged.
                    if (pos == 0) return;
                    else {
                        float timeCount = Syllable.GetTimeCount(Syllables[0]);
                        int index = track.project.Pos2Index(pos);
                        // The lead-in is pulled back by its time count in project index units,
                        // clamped at zero. Example: index 10 with a count of 3 starts at
                        // Index2Pos(7).
                        float start = (float)track.project.Index2Pos(Math.Max(0, index - (int)timeCount));
                        track.project.ReCUR(Syllables[0], start, pos - start);
                    }
                }
            } else if (syllablesIndex == Syllables.Count - 1) {
                // This branch is checked before the group-1 branch. For a note with exactly two
                // groups, group 1 therefore takes this path and may absorb the next note's
                // lead-in.
                int index = track.Notes.IndexOf(this);
                // Example: for group 3 followed by the notes "-", "+" and "+", j drops to 2 and
                // then to 1, and index ends on the second "+", which owns group 3.
                int j = syllablesIndex;
                // Walks forward to the "+" note that owns group j; any other lyric in between
                // means that group is not placed and nothing is timed.
                while (j > 1) {
                    if (index < track.Notes.Count - 1) {
                        if (track.Notes[index + 1].lyric == "+") {
                            j--;
                        } else {
                            if (track.Notes[index + 1].lyric != "-") {
                                return;
                            }
                        }
                    } else {
                        return;
                    }
                    index++;
                }
                int k = index;
                // The span grows over "-" notes that start exactly where the previous note ends. A
                // gap or any other lyric stops it.
                while (index < track.Notes.Count - 1 && track.Notes[index + 1].lyric == "-" && (track.Notes[index + 1].pos == track.Notes[index].pos + track.Notes[index].duration)) {
                    ++index;
                }
                List<Syllable> syllables = Syllables[syllablesIndex];
                // The next note's group 0 is joined to this group when that note exists, is not
                // "+", starts exactly at the span's end and has groups. The joined list is then
                // timed as one span.
                if (index != track.Notes.Count - 1 && track.Notes[index + 1].lyric != "+" && (track.Notes[index + 1].pos == track.Notes[index].pos + track.Notes[index].duration) && track.Notes[index + 1].Syllables.Count != 0) {
                    syllables = VSMath.ConnectList(syllables, track.Notes[index + 1].Syllables[0]);
                }
                // Example: a "+" note at 480 with duration 240, followed by a joined "-" note at
                // 720 with duration 120, gives a start of 480 and a length of 720 + 120 - 480 =
                // 360.
                track.project.ReCUR(syllables, track.Notes[k].pos, track.Notes[index].pos + track.Notes[index].duration - track.Notes[k].pos);
            } else if (syllablesIndex == 1) {
                // Group 1 sits on this note itself, so no "+" search is needed. Only joined "-"
                // notes extend its span, and the next note's lead-in is not taken in.
                int index = track.Notes.IndexOf(this);
                int j = index;
                while (index < track.Notes.Count - 1 && track.Notes[index + 1].lyric == "-" && (track.Notes[index + 1].pos == track.Notes[index].pos + track.Notes[index].duration)) {
                    ++index;
                }
                track.project.ReCUR(Syllables[syllablesIndex], track.Notes[j].pos, track.Notes[index].pos + track.Notes[index].duration - track.Notes[j].pos);
            } else {
                // Middle groups of index 2 or more use the same "+" search as the last group, but
                // never take in the next note's lead-in.
                int index = track.Notes.IndexOf(this);
                int j = syllablesIndex;
                while (j > 1) {
                    if (index < track.Notes.Count - 1) {
                        if (track.Notes[index + 1].lyric == "+") {
                            j--;
                        } else {
                            if (track.Notes[index + 1].lyric != "-") {
                                return;
                            }
                        }
                    } else {
                        return;
                    }
                    index++;
                }
                int k = index;
                while (index < track.Notes.Count - 1 && track.Notes[index + 1].lyric == "-" && (track.Notes[index + 1].pos == track.Notes[index].pos + track.Notes[index].duration)) {
                    ++index;
                }
                track.project.ReCUR(Syllables[syllablesIndex], track.Notes[k].pos, track.Notes[index].pos + track.Notes[index].duration - track.Notes[k].pos);
            }
        }

        /// <summary>
        /// A "+" note renders the group it took from its owning note: index 2 plus one for each "+"
        /// note found between them.
        /// </summary>
        public bool Render() {
            // A "-" note renders nothing and reports success. Its sound comes from the group whose
            // span covers it.
            if (lyric == "-")
                return true;
            else if (lyric == "+") {
                // Example: for owner, "+", "-", "+" (this note), walking back passes the "-",
                // counts one "+" to reach 3, then stops at the owner, which renders group 3.
                int index = 2;
                int par = track.Notes.IndexOf(this);
                // One step back per note: the "-" notes are passed over, each "+" takes a group.
                while (--par >= 0) {
                    if (track.Notes[par].lyric == "-") {
                        continue;
                    } else if (track.Notes[par].lyric == "+") {
                        ++index;
                        continue;
                    } else {
                        break;
                    }
                }
                // When no note with its own lyric comes before this one, there is nothing to
                // render and the call reports success.
                if (par < 0)
                    return true;
                return track.Notes[par].Render(index);
            } else {
                // && short-circuits, so group 1 is not rendered when group 0 fails.
                return Render(0) && Render(1);

            }
        }
        private bool Render(int index) {
            int j = track.Notes.IndexOf(this);
            // Frequencies are fetched for this note and its "-" and "+" followers before
            // rendering, because their syllables can span them.
            if (!getFrq) {
                track.GetFrequency(j);
            }
            // The scan stops at the first note with its own lyric or at the track's end.
            while (++j != track.Notes.Count) {
                Note note = track.Notes[j];
                if (note.lyric != "-" && note.lyric != "+") {
                    break;
                }
                if (!note.getFrq) {
                    track.GetFrequency(j);
                }
            }
            if (index < Syllables.Count) {
                bool value = true;
                for (int i = 0; i < Syllables[index].Count; i++) {
                    // &= does not short-circuit, so every syllable in the group is rendered even
                    // after one fails. The result is false if any of them failed.
                    value &= Syllables[index][i].Render();
                }
                return value;
            }
            return true;
        }
        /// <summary>
        /// Gathers vibrato parameters. A "+" note shakes the group it took from its owning note:
        /// index 2 plus one for each "+" note between them.
        /// </summary>
        public void Shake(ref List<ShakeHandle.ShakeParam> shakes) {
            // A "-" note adds no vibrato parameters.
            if (lyric == "-")
                return;
            else if (lyric == "+") {
                int index = 2;
                int par = track.Notes.IndexOf(this);
                // One step back per note: the "-" notes are passed over, each "+" takes a group.
                while (--par >= 0) {
                    if (track.Notes[par].lyric == "-") {
                        continue;
                    } else if (track.Notes[par].lyric == "+") {
                        ++index;
                        continue;
                    } else {
                        // If the walk runs off the start of the track without meeting an owner,
                        // nothing is added.
                        track.Notes[par].Shake(index, ref shakes);
                        break;
                    }
                }
            } else {
                Shake(0, ref shakes);
                Shake(1, ref shakes);
            }
        }
        /// <summary>
        /// Groups past the end are skipped, and syllables whose Shake returns null add nothing to
        /// the list.
        /// </summary>
        private void Shake(int index, ref List<ShakeHandle.ShakeParam> shakes) {
            if (index < Syllables.Count) {
                for (int i = 0; i < Syllables[index].Count; i++) {
                    ShakeHandle.ShakeParam shake = Syllables[index][i].Shake();
                    if (shake != null) {
                        shakes.Add(shake);
                    }
                }
            }
        }
    }
}
