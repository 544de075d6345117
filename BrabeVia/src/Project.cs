/*
 * Keeps one project's tempo map, time signatures and tracks, and converts between ticks (480 a
 * quarter note, 1920 a whole note) and audio sample indices. ReBPMIndex turns the tempo list into
 * a per-sample tick table that Pos2Index and Index2Pos read, so it must run before any conversion
 * and again after every tempo change; CorrectBPMIndex does that and then re-places syllables and
 * sequences. Load swaps the project into the editor reached through the static VSEditor field,
 * after ReadProjectInfo has parsed a vspx file or imported an svp, vsqx or MIDI file into a
 * ProjectInfo. SaveVSPX writes the layout ReadVSPX parses line by line, and SaveSVP and WriteWAV
 * export the project.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System.IO;
using System.Linq;
using System.Xml;
using System.Globalization;
using Newtonsoft.Json.Linq;
using NAudio.Midi;

namespace BrabeVia
{
    public class Project
    {
        /// <summary>
        /// Editor reached by every project: the constructors stamp its save time, Load rebuilds its
        /// panels and selections, and the tick-table rebuild pauses and redraws through it.
        /// </summary>
        public static VSEditor VSEditor;
		/// <summary>
		/// Tick position of each sample index, from sample 0 up to the start of the last tempo.
		/// Only ReBPMIndex fills it, and it stays empty when there is a single tempo.
		/// </summary>
		List<double> IndexPos = new List<double>();
		/// <summary>
		/// Ordered by pos with the first tempo at 0, as ReadProjectInfo checks. Index and BPMConst
		/// are derived by ReBPMIndex, and only pos and bpm are saved.
		/// </summary>
		public List<Tempo> Tempos;
		/// <summary>
		/// A beat's barIndex and signature are saved; Pos is derived from them by CorrectBeatIndex.
		/// </summary>
		public List<Beat> Beats;
		/// <summary>
		/// An empty string marks a project that has never been saved, which sends Save to SaveAs
		/// and tells Load that the info came from an import.
		/// </summary>
		public string Path = "";
        public List<Track> Tracks = new List<Track>();
        public int samplesPerSec;
        /// <summary>
        /// Shared trill object: notes that point at this same object are written without their own
        /// trill element.
        /// </summary>
        public Trill DefaultTrill;
		/// <summary>
		/// Cached flag, only current right after CorrectHasSolo; WriteWAV refreshes it before
		/// mixing.
		/// </summary>
		public bool HasSolo;
		/// <summary>
		/// Returns on the first soloed track, so with no tracks or no soloed track the flag ends
		/// false.
		/// </summary>
		public void CorrectHasSolo()
		{
			foreach (var track in Tracks)
			{
				if (track.IsSolo)
				{
					HasSolo = true;
					return;
				}
			}
			HasSolo = false;
		}

        /// <summary>
        /// New empty project with one tempo and one time signature, so the tick table stays empty
        /// and Index2Pos multiplies directly.
        /// </summary>
        public Project(Tempo tempo, Beat beat, int samplesPerSec)
        {
            // A fresh project counts as saved at the moment it is created.
            VSEditor.lastSaveprojectTime = Time.realtimeSinceStartup;
            this.samplesPerSec = samplesPerSec;
            // Sets up VSMath for this sample rate before anything else here uses the rate.
            VSMath.Init(samplesPerSec);
            Tempos = new List<Tempo>();
            // Samples per tick at this tempo; 1920 ticks per beat. Example: 120 bpm at 44100 Hz
            // gives 1920/2/44100 ≈ 0.0218 ticks per sample.
            tempo.BPMConst = tempo.bpm * 1920d / 120d / 2 / samplesPerSec;
            Tempos.Add(tempo);
            Beats = new List<Beat>();
            Beats.Add(beat);
            DefaultTrill = Trill.DefaultTrill;
        }

        /// <summary>
        /// Project built from read or imported data. The tempo table is rebuilt first so the tracks
        /// built afterwards by Load can convert positions.
        /// </summary>
        public Project(ProjectInfo projectInfo)
        {
            VSEditor.lastSaveprojectTime = Time.realtimeSinceStartup;
            Path = projectInfo.Path;
            samplesPerSec = projectInfo.SamplesPerSec;
            VSMath.Init(samplesPerSec);
            Tempos = projectInfo.Tempos;
            Beats = projectInfo.Beats;
            DefaultTrill = projectInfo.DefaultTrill;
            // The read tempos carry only pos and bpm, so BPMConst and Index are computed here.
            ReBPMIndex();
			// Saved beats have no Pos, so every beat after the first gets its Pos from the bar
			// counts; a single beat keeps its own Pos.
			if(Beats.Count>1)
			{
				CorrectBeatIndex(1);
			}
        }

		/// <summary>
		/// Bar number (from 0) holding a tick position. A bar is 1920*beatPerBar/barDivide ticks.
		/// Example: a 4/4 beat at bar 0 and a 3/4 beat at bar 2 (Pos 3840); pos 5280 takes the 3/4
		/// beat and gives 2 + (1440/1920*4/3) = 3.
		/// </summary>
		public int GetBarIndex(double pos)
		{
			int i = Beats.Count - 1;
			// Searches backward for the last beat that starts strictly before pos, stopping at
			// beat 0, so a position exactly on a beat's start is measured from the earlier beat,
			// which gives the same bar.
			for (; i > 0; i--)
			{
				if (pos > Beats[i].Pos)
				{
					break;
				}
			}
			// The cast truncates toward zero, so a position inside a bar yields that bar's number.
			return (int)((pos - Beats[i].Pos) / 1920d * Beats[i].barDivide / Beats[i].beatPerBar) + Beats[i].barIndex;
		}

		/// <summary>
		/// Inverse of GetBarIndex: the start tick of a bar. With the beats above, bar 3 gives 3840
		/// + (3-2)/4*3*1920 = 5280; the result is truncated to int.
		/// </summary>
		public int GetPos(int barIndex)
		{
			int i = Beats.Count - 1;
			for (; i > 0; i--)
			{
				if (barIndex > Beats[i].barIndex)
				{
					break;
				}
			}
			return (int)(Beats[i].Pos + (double)(barIndex - Beats[i].barIndex) / Beats[i].barDivide * Beats[i].beatPerBar * 1920d);
		}

		/// <summary>
		/// Recomputes Pos for beats from index onward, each from the previous beat's Pos plus its
		/// bar count times that beat's bar length, so a change ripples to all later beats. Index is
		/// clamped to 1 because beat 0 is the anchor.
		/// </summary>
		public void CorrectBeatIndex(int index)
		{
			index = Math.Max(index, 1);
			for (; index < Beats.Count; index++)
			{
				// Example: a 4/4 beat at Pos 0 and bar 0 followed by a beat at bar 2 puts that
				// beat at 0 + 2/4*4*1920 = 3840.
				Beats[index].Pos = (int)(Beats[index - 1].Pos+ (double)(Beats[index].barIndex - Beats[index - 1].barIndex) / Beats[index - 1].barDivide * Beats[index - 1].beatPerBar * 1920d);
			}
		}

        /// <summary>
        /// Example at 44100 Hz with tempos 120 bpm at 0 and 60 bpm at 960: 960 ticks at 120 bpm is
        /// one second, so the loop adds about 44100 entries and the second tempo's Index becomes
        /// about 44100. The table grows by one double per sample up to the last tempo change.
        /// </summary>
        public void ReBPMIndex()
        {
            // Cleared so a rebuild after tempo edits never keeps entries from an older map.
            IndexPos.Clear();
            double pos = 0;
            // Builds a table with one tick position per sample, up to the start of the last tempo.
            // Each tempo's Index records the sample index where it begins. Positions past the last
            // change are extrapolated with the last tempo's rate, not stored.
            for (int i = 0; i < Tempos.Count - 1; i++)
            {
                Tempos[i].BPMConst = Tempos[i].bpm * 1920d / 120d / 2 / samplesPerSec;
                double BPMConst = Tempos[i].BPMConst;
                // Samples are added while below the next tempo's start, so each tempo's Index
                // points at the first sample at or after that start.
                while (pos < Tempos[i + 1].pos)
                {
                    IndexPos.Add(pos);
                    pos += BPMConst;
                }
                Tempos[i + 1].Index = IndexPos.Count;
            }
            // The last tempo is outside the loop, so its rate is set here. Index2Pos and Pos2Index
            // extrapolate with it.
            Tempos[Tempos.Count - 1].BPMConst = Tempos[Tempos.Count - 1].bpm * 1920d / 120d / 2 / samplesPerSec;
        }

        /// <summary>
        /// Applies a tempo change to everything that stores sample positions: it rebuilds the
        /// table, re-indexes note-track syllables, re-places audio sequences, then redraws the
        /// track boxes and the pitch curve.
        /// </summary>
        public void CorrectBPMIndex()
        {
            // Note-track playback is paused before the sample index table is rebuilt, so no
            // playback reads a half-built table. Runable is decremented at the end.
            foreach (NoteTrack noteTrack in VSEditor.NoteTracks)
            {
                noteTrack.Pause();
            }
            ReBPMIndex();
            for (int i = 0; i < Tracks.Count; i++)
            {
                if (Tracks[i] is NoteTrack)
                {
                    foreach (Note note in ((NoteTrack)Tracks[i]).Notes)
                    {
                        foreach (List<Syllable> syllables in note.Syllables)
                        {
                            // Syllable sample indices depend on the tempo map, so they are
                            // recomputed after ReBPMIndex.
                            foreach (Syllable syllable in syllables) syllable.ReIndex();
                        }
                    }
                    ((NoteTrack)Tracks[i]).SetAllNotesNotFrq();
                }
                else if (Tracks[i] is StereoTrack)
                {
                    foreach (var seq in ((StereoTrack)Tracks[i]).Sequences)
                    {
                        // Assigning StartPos to itself runs its setter again, which recomputes
                        // sample placement under the new tempo map.
                        seq.StartPos = seq.StartPos;
                    }
                }
                else
                {
                    // Any track that is neither a note track nor a stereo track is treated as a
                    // mono track here.
                    foreach (var seq in ((MonoTrack)Tracks[i]).Sequences)
                    {
                        seq.StartPos = seq.StartPos;
                    }
                }
            }
            // Each note track's Runable is decremented once after the rebuild.
            foreach (NoteTrack noteTrack in VSEditor.NoteTracks)
            {
                noteTrack.Runable--;
            }
            VSEditor.TrackWindowRender.OnAllTrackBoxDraw();
            VSEditor.PianoWindow.PIT.Draw();
        }

        /// <summary>
        /// Tick position of a sample index. Example with a single 120 bpm tempo at 44100 Hz: index
        /// 44100 gives 44100*120*8/44100 = 960 ticks.
        /// </summary>
        public double Index2Pos(int index)
        {
            // With a single tempo the table stays empty, and the position is a straight
            // multiplication.
            if (IndexPos.Count == 0) return index * Tempos[0].BPMConst;
            // Inside the table the stored position is returned as is, with no interpolation.
            if (index < IndexPos.Count) return IndexPos[index];
            // Past the table the last tempo runs on from its own start, the inverse of Pos2Index.
            Tempo last = Tempos[Tempos.Count - 1];
            // Example with the two-tempo table above: index 88200 gives 960 + 44100*(60*8/44100) =
            // 1440.
            return last.pos + (index - last.Index) * last.BPMConst;
        }

        /// <summary>
        /// Sample index of a tick position. Example with the two tempos above: pos 1440 takes the
        /// 60 bpm tempo and gives 44100 + 480/(480/44100) = 88200, or one less if floating rounding
        /// falls just short.
        /// </summary>
        public int Pos2Index(double pos)
        {
            // Positions at or before zero map to sample 0. The loop below then finds the last
            // tempo starting at or before pos, so Tempos[0].pos is taken to be 0 or less.
            if (pos <= 0) return 0;
            int i = Tempos.Count - 1;
            while (i >= 0)
            {
                if (Tempos[i].pos <= pos) break;
                i--;
            }
            // The whole number of samples since that tempo's start is added to the tempo's first
            // sample index.
            return Tempos[i].Index + (int)((pos - Tempos[i].pos) / Tempos[i].BPMConst);
        }

        /// <summary>
        /// Lays a note's syllables out between Pos and Pos+Duration by calling each syllable's
        /// ReCUR with its start and end. total is the length the syllables need, counted as
        /// symbol-index units times 512 samples and compared against the note's sample span.
        /// </summary>
        public void ReCUR(List<Syllable> syllables, float Pos, float Duration)
        {
			// Syllable 0's need comes from its SP and PP and the next symbol's PP and CP, unlike
			// the later syllables, which use EP, PP and Overlap.
			float total = (syllables[0].symbolIndex.SP - syllables[0].symbolIndex.PP + syllables[0].nextSymbolIndex.PP - syllables[0].nextSymbolIndex.CP) * 512f;
            for (int i = 1; i < syllables.Count; i++)
            {
                // A syllable whose symbol index, or the next one, is
                // SymbolIndex.DefaultSymbolIndex counts as one unit of 512 samples.
                if (syllables[i].symbolIndex == SymbolIndex.DefaultSymbolIndex || syllables[i].nextSymbolIndex == SymbolIndex.DefaultSymbolIndex) total += 512f;
                else total += (syllables[i].symbolIndex.EP - syllables[i].symbolIndex.PP + syllables[i].nextSymbolIndex.PP - syllables[i].nextSymbolIndex.Overlap) * 512f;
            }
            // If the note spans more samples than the syllables need, the trailing syllables keep
            // their natural length and syllable 0 takes all the extra time.
            if((Pos2Index(Duration + Pos) - Pos2Index(Pos)) > total)
            {
                float pos1 = Pos + Duration;
                // Walks from the last syllable back to the second. Each one steps back its own
                // sample count through Pos2Index and Index2Pos, so its length stays fixed in
                // samples whatever the tempo at that spot.
                for (int i = syllables.Count - 1; i > 0; i--)
                {
                    float pos2;
                    if(syllables[i].symbolIndex == SymbolIndex.DefaultSymbolIndex || syllables[i].nextSymbolIndex == SymbolIndex.DefaultSymbolIndex)
                    {
                        // Example: if the note ends at sample 100000, a default-index syllable
                        // starts at the tick position of sample 99488.
                        pos2 = (float)Index2Pos(Pos2Index(pos1) - 512);
                    }
                    else
                    {
                        pos2 = (float)Index2Pos((int)(Pos2Index(pos1) - ((syllables[i].nextSymbolIndex.PP - syllables[i].nextSymbolIndex.Overlap + syllables[i].symbolIndex.EP - syllables[i].symbolIndex.PP) * 512f)));
                    }
                    syllables[i].ReCUR(pos2, pos1);
                    // The start of this syllable becomes the end of the one before it, so the
                    // syllables abut with no gap.
                    pos1 = pos2;
                }
                // Syllable 0 spans from the note's start to wherever the later syllables stopped,
                // which is where the extra time lands.
                syllables[0].ReCUR(Pos, pos1);
            }
            else
            {
                float pos1 = Pos + Duration;
                // Otherwise each unit is scaled to fit: timeline length per 512 units =
                // Duration*512/total. Example: total 2048 and Duration 480 give 120 per syllable
                // unit.
                float posPer512 = 512f / total * Duration;
                for (int i = syllables.Count - 1; i > 0; i--)
                {
                    float pos2;
                    if(syllables[i].symbolIndex == SymbolIndex.DefaultSymbolIndex || syllables[i].nextSymbolIndex == SymbolIndex.DefaultSymbolIndex)
                    {
                        // A default-index syllable takes exactly one posPer512, matching its 512
                        // in total.
                        pos2 = pos1 - posPer512;
                    }
                    else
                    {
                        pos2 = pos1 - posPer512 * (syllables[i].nextSymbolIndex.PP - syllables[i].nextSymbolIndex.Overlap + syllables[i].symbolIndex.EP - syllables[i].symbolIndex.PP);
                    }
                    syllables[i].ReCUR(pos2, pos1);
                    pos1 = pos2;
                }
                // Here syllable 0 gets the rest of the duration, which after the scaling equals
                // its own share of total.
                syllables[0].ReCUR(Pos, pos1);
            }
        }

        /// <summary>
        /// Writes the project as vspx. FileMode.Create replaces an existing file. indentation is
        /// passed by ref to RootStart and RootEnd so each opened container deepens the lines
        /// GetLine writes until it is closed. ReadVSPX expects every value on its own line.
        /// </summary>
        public void SaveVSPX(string path)
        {
            using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter bw = new BinaryWriter(fileStream, Encoding.UTF8))
                {
                    int indentation = 0;
                    // The XML is built from raw UTF-8 bytes. The element order written here is the
                    // file layout, so loading code that reads it must match.
                    bw.Write(Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?>\n"));
                    bw.Write(UTF8XML.RootStart("VSPX", ref indentation));
                    // ReadVSPX has no case for Version or Resolution, so both are ignored when
                    // reading.
                    bw.Write(UTF8XML.GetLine("Version", "Beta0.0.0", indentation));
                    bw.Write(UTF8XML.RootStart("Project", ref indentation));
                    bw.Write(UTF8XML.GetLine("SamplesPerSec", samplesPerSec, indentation));
                    bw.Write(UTF8XML.GetLine("Resolution", 1920, indentation));
                    // Curves are read back sized to this length plus one, so it has to be written
                    // before any track.
                    bw.Write(UTF8XML.GetLine("Duration", VSEditor.Duration, indentation));
                    // Written before the notes, so ReadVSPX knows the default trill when it closes
                    // a Note that has no trill.
                    bw.Write(UTF8XML.RootStart("DefaultTrill", ref indentation));
                    bw.Write(UTF8XML.GetLine("pos", DefaultTrill.pos, indentation));
                    bw.Write(UTF8XML.GetLine("amplitude", DefaultTrill.amplitude, indentation));
                    bw.Write(UTF8XML.GetLine("frequency", DefaultTrill.frequency, indentation));
                    bw.Write(UTF8XML.GetLine("phase", DefaultTrill.phase, indentation));
                    bw.Write(UTF8XML.RootEnd("DefaultTrill", ref indentation));

                    // Only pos and bpm are written; the constructor rebuilds BPMConst and Index on
                    // load.
                    for (int i = 0; i < Tempos.Count; i++)
                    {
                        bw.Write(UTF8XML.RootStart("Tempo", ref indentation));
                        bw.Write(UTF8XML.GetLine("pos", Tempos[i].pos, indentation));
                        bw.Write(UTF8XML.GetLine("bpm", Tempos[i].bpm, indentation));
                        bw.Write(UTF8XML.RootEnd("Tempo", ref indentation));
                    }

                    // Beat positions are not written; CorrectBeatIndex rebuilds them from barIndex
                    // on load.
                    for (int i = 0; i < Beats.Count; i++)
                    {
                        bw.Write(UTF8XML.RootStart("Beat", ref indentation));
                        bw.Write(UTF8XML.GetLine("barIndex", Beats[i].barIndex, indentation));
                        bw.Write(UTF8XML.GetLine("beatPerBar", Beats[i].beatPerBar, indentation));
                        bw.Write(UTF8XML.GetLine("barDivide", Beats[i].barDivide, indentation));
                        bw.Write(UTF8XML.RootEnd("Beat", ref indentation));
                    }

                    for (int t = 0; t < Tracks.Count; t++)
                    {
                        // Tracks are tested as NoteTrack, then StereoTrack, and anything else is
                        // cast to MonoTrack; another type makes the cast throw, which Save catches
                        // and reports.
                        if (Tracks[t] is NoteTrack nt)
                        {
                            bw.Write(UTF8XML.RootStart(nameof(NoteTrack), ref indentation));
                            bw.Write(UTF8XML.CDATA("Name", nt.Name, indentation));
                            // Only the singer's name is stored; Load looks it up again and falls
                            // back to the first singer if none has that name.
                            bw.Write(UTF8XML.CDATA("Singer", nt.Singer.Name, indentation));
                            bw.Write(UTF8XML.CDATA("LSD", nt.lsd, indentation));
                            bw.Write(UTF8XML.GetLine("Pan", nt.Pan, indentation));
                            bw.Write(UTF8XML.GetLine("Gain", nt.Gain, indentation));
                            bw.Write(UTF8XML.GetLine("IsMute", nt.IsMute, indentation));
                            bw.Write(UTF8XML.GetLine("IsSolo", nt.IsSolo, indentation));
                            // The defaults are written before any curve, so ReadVSPX can fill the
                            // curves with them when Parameter opens.
                            bw.Write(UTF8XML.RootStart("DefaultParameter", ref indentation));
                            bw.Write(UTF8XML.GetLine("dyn", nt.DefaultDYN, indentation));
                            bw.Write(UTF8XML.GetLine("str", nt.DefaultSTR, indentation));
                            bw.Write(UTF8XML.GetLine("bri", nt.DefaultBRI, indentation));
                            bw.Write(UTF8XML.GetLine("voc", nt.DefaultVOC, indentation));
                            bw.Write(UTF8XML.GetLine("bre", nt.DefaultBRE, indentation));
                            bw.Write(UTF8XML.GetLine("gen", nt.DefaultGEN, indentation));
                            bw.Write(UTF8XML.GetLine("gwl", nt.DefaultGWL, indentation));
                            bw.Write(UTF8XML.GetLine("xsy", nt.DefaultXSY, indentation));
                            bw.Write(UTF8XML.RootEnd("DefaultParameter", ref indentation));
                            bw.Write(UTF8XML.GetLine("por", nt.por, indentation));

                            for (int n = 0; n < nt.Notes.Count; n++)
                            {
                                Note note = nt.Notes[n];
                                bw.Write(UTF8XML.RootStart("Note", ref indentation));
                                bw.Write(UTF8XML.GetLine("pos", note.pos, indentation));
                                bw.Write(UTF8XML.GetLine("duration", note.duration, indentation));
                                // The pitch is stored as text from Theory.PitchString; ReadVSPX
                                // turns it back with Theory.GetPitch and rejects text that yields
                                // Pitch.Count.
                                bw.Write(UTF8XML.GetLine("pitch", Theory.PitchString(note.pitch), indentation));
                                bw.Write(UTF8XML.CDATA("lyric", note.lyric, indentation));

                                // A note's trill is written only when it is not the project's
                                // DefaultTrill.
                                if (note.trill != DefaultTrill)
                                {
                                    bw.Write(UTF8XML.RootStart("trill", ref indentation));
                                    bw.Write(UTF8XML.GetLine("pos", note.trill.pos, indentation));
                                    bw.Write(UTF8XML.GetLine("amplitude", note.trill.amplitude, indentation));
                                    bw.Write(UTF8XML.GetLine("frequency", note.trill.frequency, indentation));
                                    bw.Write(UTF8XML.GetLine("phase", note.trill.phase, indentation));
                                    bw.Write(UTF8XML.RootEnd("trill", ref indentation));
                                }

                                // Syllables are a list of lists but are written one after another
                                // with no grouping, and ReadVSPX reads them into one flat list for
                                // the note.
                                for (int s = 0; s < note.Syllables.Count; s++)
                                    for (int s2 = 0; s2 < note.Syllables[s].Count; s2++)
                                    {
                                        Syllable syllable = note.Syllables[s][s2];
                                        bw.Write(UTF8XML.RootStart("Syllable", ref indentation));

                                        // Head and tail curves are optional and only written when
                                        // they have points. The cur element is always written,
                                        // even when empty.
                                        if (syllable.headPoints.Count != 0)
                                        {
                                            // Points are written in VSMath.ToNormalized form,
                                            // using the R format so the floats keep their digits.
                                            List<Vector2> vectors = VSMath.ToNormalized(syllable.headPoints);
                                            bw.Write(UTF8XML.RootStart("head", ref indentation));
                                            for (int v = 0; v < vectors.Count; v++)
                                                bw.Write(UTF8XML.GetLine("p", $"<x>{vectors[v].x:R}</x><y>{vectors[v].y:R}</y>", indentation));
                                            bw.Write(UTF8XML.RootEnd("head", ref indentation));
                                        }

                                        bw.Write(UTF8XML.RootStart("cur", ref indentation));
                                        List<Vector2> curs = VSMath.ToNormalized(syllable.points);
                                        for (int v = 0; v < curs.Count; v++)
                                            bw.Write(UTF8XML.GetLine("p", $"<x>{curs[v].x:R}</x><y>{curs[v].y:R}</y>", indentation));
                                        // The syllable's sample and symbol sit inside cur after
                                        // its points; ReadVSPX reads them as cur/sample and
                                        // cur/symbol.
                                        bw.Write(UTF8XML.CDATA("sample", syllable.symbolIndex.sample, indentation));
                                        if (syllable.symbol != null)
                                        {
                                            bw.Write(UTF8XML.CDATA("symbol", syllable.symbol, indentation));
                                        }
                                        bw.Write(UTF8XML.RootEnd("cur", ref indentation));

                                        if (syllable.tailPoints.Count != 0)
                                        {
                                            List<Vector2> vectors = VSMath.ToNormalized(syllable.tailPoints);
                                            bw.Write(UTF8XML.RootStart("tail", ref indentation));
                                            for (int v = 0; v < vectors.Count; v++)
                                                bw.Write(UTF8XML.GetLine("p", $"<x>{vectors[v].x:R}</x><y>{vectors[v].y:R}</y>", indentation));
                                            // The next symbol's sample is stored only within tail,
                                            // so a syllable with no tail points saves no next
                                            // sample.
                                            bw.Write(UTF8XML.CDATA("sample", syllable.nextSymbolIndex.sample, indentation));
                                            if (syllable.nextSymbol != null)
                                            {
                                                bw.Write(UTF8XML.CDATA("symbol", syllable.nextSymbol, indentation));
                                            }
                                            bw.Write(UTF8XML.RootEnd("tail", ref indentation));
                                        }

                                        bw.Write(UTF8XML.RootEnd("Syllable", ref indentation));
                                    }
                                bw.Write(UTF8XML.RootEnd("Note", ref indentation));
                            }
                            bw.Write(UTF8XML.RootStart("Parameter", ref indentation));
                            // Parameter curves are stored sparsely: only samples that differ from
                            // the track default (0 for PIT) are written, as t/v pairs indexed by
                            // sample.
                            for (int p = 0; p < VSEditor.Duration; p++)
                            {
                                if (nt.PIT[p] != 0)
                                    bw.Write(UTF8XML.GetLine("P", $"<t>{p}</t><v>{nt.PIT[p]}</v>", indentation));
                                if (nt.DYN[p] != nt.DefaultDYN)
                                    bw.Write(UTF8XML.GetLine("D", $"<t>{p}</t><v>{nt.DYN[p]}</v>", indentation));
                                if (nt.STR[p] != nt.DefaultSTR)
                                    bw.Write(UTF8XML.GetLine("S", $"<t>{p}</t><v>{nt.STR[p]}</v>", indentation));
                                if (nt.BRI[p] != nt.DefaultBRI)
                                    bw.Write(UTF8XML.GetLine("R", $"<t>{p}</t><v>{nt.BRI[p]}</v>", indentation));
                                if (nt.VOC[p] != nt.DefaultVOC)
                                    bw.Write(UTF8XML.GetLine("V", $"<t>{p}</t><v>{nt.VOC[p]}</v>", indentation));
                                if (nt.BRE[p] != nt.DefaultBRE)
                                    bw.Write(UTF8XML.GetLine("B", $"<t>{p}</t><v>{nt.BRE[p]}</v>", indentation));
                                if (nt.GEN[p] != nt.DefaultGEN)
                                    bw.Write(UTF8XML.GetLine("G", $"<t>{p}</t><v>{nt.GEN[p]}</v>", indentation));
                                if (nt.GWL[p] != nt.DefaultGWL)
                                    bw.Write(UTF8XML.GetLine("W", $"<t>{p}</t><v>{nt.GWL[p]}</v>", indentation));
                                if (nt.XSY[p] != nt.DefaultXSY)
                                    bw.Write(UTF8XML.GetLine("X", $"<t>{p}</t><v>{nt.XSY[p]}</v>", indentation));
                            }
                            bw.Write(UTF8XML.RootEnd("Parameter", ref indentation));
                            bw.Write(UTF8XML.RootEnd(nameof(NoteTrack), ref indentation));
                        }
                        else if (Tracks[t] is StereoTrack st)
                        {
                            bw.Write(UTF8XML.RootStart(nameof(StereoTrack), ref indentation));
                            bw.Write(UTF8XML.CDATA("Name", st.Name, indentation));
                            bw.Write(UTF8XML.GetLine("Pan", st.Pan, indentation));
                            bw.Write(UTF8XML.GetLine("Gain", st.Gain, indentation));
                            bw.Write(UTF8XML.GetLine("IsMute", st.IsMute, indentation));
                            bw.Write(UTF8XML.GetLine("IsSolo", st.IsSolo, indentation));
                            // An audio sequence keeps only its start, name and file path; the
                            // audio itself is not stored.
                            for (int seq = 0; seq < st.Sequences.Count; seq++)
                            {
                                bw.Write(UTF8XML.RootStart("Sequence", ref indentation));
                                bw.Write(UTF8XML.GetLine("pos", st.Sequences[seq].StartPos, indentation));
                                bw.Write(UTF8XML.CDATA("name", st.Sequences[seq].name, indentation));
                                bw.Write(UTF8XML.CDATA("path", st.Sequences[seq].path, indentation));
                                bw.Write(UTF8XML.RootEnd("Sequence", ref indentation));
                            }
                            bw.Write(UTF8XML.RootEnd(nameof(StereoTrack), ref indentation));
                        }
                        else
                        {
                            MonoTrack mt = (MonoTrack)Tracks[t];
                            bw.Write(UTF8XML.RootStart(nameof(MonoTrack), ref indentation));
                            bw.Write(UTF8XML.CDATA("Name", mt.Name, indentation));
                            bw.Write(UTF8XML.GetLine("Pan", mt.Pan, indentation));
                            bw.Write(UTF8XML.GetLine("Gain", mt.Gain, indentation));
                            bw.Write(UTF8XML.GetLine("IsMute", mt.IsMute, indentation));
                            bw.Write(UTF8XML.GetLine("IsSolo", mt.IsSolo, indentation));
                            for (int seq = 0; seq < mt.Sequences.Count; seq++)
                            {
                                bw.Write(UTF8XML.RootStart("Sequence", ref indentation));
                                bw.Write(UTF8XML.GetLine("pos", mt.Sequences[seq].StartPos, indentation));
                                bw.Write(UTF8XML.CDATA("name", mt.Sequences[seq].name, indentation));
                                bw.Write(UTF8XML.CDATA("path", mt.Sequences[seq].path, indentation));
                                bw.Write(UTF8XML.RootEnd("Sequence", ref indentation));
                            }
                            bw.Write(UTF8XML.RootEnd(nameof(MonoTrack), ref indentation));
                        }
                    }

                    // The two roots are closed last, bringing indentation back to zero.
                    bw.Write(UTF8XML.RootEnd("Project", ref indentation));
                    bw.Write(UTF8XML.RootEnd("VSPX", ref indentation));
                }
            }
        }

        /// <summary>
        /// Sample rate of imported projects (svp, vsqx, mid)
        /// </summary>
        const int ImportSamplesPerSec = 44100;

        /// <summary>
        /// File menu "Open": picks a project file (vspx, vsqx, svp, mid), reads it, replaces the open project (Load), returns the new one.
        /// Cancel does nothing; an unreadable file shows why and keeps the open project; both return null.
        /// </summary>
        public static Project Open()
        {
            string path = FileHandle.OpenFile("打开工程", Filter.PROJECTFILTER);
            if (path == null)
                return null;
            // ReadProjectInfo catches its own failures and returns null together with the reason.
            ProjectInfo info = ReadProjectInfo(path, out string message);
            if (info == null)
            {
                VSEditor.ShowMessage(message);
                return null;
            }
            // Load can still return null when a note track needs a singer and none is loaded.
            return Load(info);
        }

        /// <summary>
        /// File menu "Save": saves to Path; a new or imported project has no Path, so it does "Save As".
        /// </summary>
        public void Save()
        {
            if (Path == "")
                SaveAs();
            else
                Save(Path);
        }

        /// <summary>
        /// File menu "Save As": saves as vspx to a chosen path, which "Save" then writes to.
        /// </summary>
        public void SaveAs()
        {
            string path = FileHandle.SaveFile("保存工程", "vspx");
            if (path != null)
                Save(path);
        }

        /// <summary>
        /// Path and the save time change only after SaveVSPX returns, so a failed write leaves the
        /// project's target and saved state as before.
        /// </summary>
        void Save(string path)
        {
            try
            {
                SaveVSPX(path);
                Path = path;
                VSEditor.lastSaveprojectTime = Time.realtimeSinceStartup;
            }
            catch (Exception e)
            {
                VSEditor.ShowMessage("无法保存工程：" + e.Message);
            }
        }

        /// <summary>
        /// File menu "Export svp".
        /// </summary>
        public void ExportSVP()
        {
            // Exporting changes neither Path nor the save time, so it does not count as saving.
            string path = FileHandle.SaveFile("导出svp", "svp");
            if (path == null)
                return;
            try
            {
                SaveSVP(path);
            }
            catch (Exception e)
            {
                VSEditor.ShowMessage("无法导出svp：" + e.Message);
            }
        }

        /// <summary>
        /// Replaces the editor's open project with the read info: ends the old note tracks, deletes the old panels and track boxes, sets the length,
        /// makes the project and tracks (their info constructors call VSEditor.InstantiateTrack), starts note-track rendering, edits the first note track.
        /// A project singer that isn't loaded becomes the first singer; with no singers and a note track, nothing is replaced and null returned.
        /// </summary>
        public static Project Load(ProjectInfo info)
        {
            // Singers are checked before anything is torn down, so returning null here leaves the
            // open project and its panels in place.
            foreach (TrackInfo trackInfo in info.TrackInfos)
            {
                if (trackInfo is NoteTrackInfo noteTrackInfo)
                {
                    Singer singer = VSEditor.GetSinger(noteTrackInfo.Singer);
                    if (singer == null)
                    {
                        if (VSEditor.Singers.Count == 0)
                        {
                            VSEditor.ShowMessage("没有可用的歌手，无法打开工程！");
                            return null;
                        }
                        singer = VSEditor.Singers[0];
                        // Imported projects have no singer name: no message
                        if (noteTrackInfo.Singer != "")
                            VSEditor.ShowMessage("没有歌手" + noteTrackInfo.Singer + "，改用" + singer.Name);
                        noteTrackInfo.Singer = singer.Name;
                    }
                    // Without that dictionary, the singer's first one
                    if (!singer.LSDs.ContainsKey(noteTrackInfo.LSD))
                        noteTrackInfo.LSD = "";
                }
            }
            // Old note tracks are ended before their panels are destroyed.
            foreach (NoteTrack noteTrack in VSEditor.NoteTracks)
            {
                noteTrack.End();
            }
            foreach (Track track in VSEditor.EditProject.Tracks)
            {
                // Destroy acts at the end of the frame, while the lists below are cleared right
                // away.
                UnityEngine.Object.Destroy(track.TrackPanel.gameObject);
                UnityEngine.Object.Destroy(track.TrackBox.gameObject);
            }
            VSEditor.NoteTracks.Clear();
            HandleManager.Clear();
            VSEditor.TrackChoose.options.Clear();
            VSEditor.SelectedNotes.Clear();
            VSEditor.SelectedTracks.Clear();
            VSEditor.SelectedSequences.Clear();
            VSEditor.EditTrack = null;
            // Note tracks' curves and sample lists are built for the project length
            VSEditor.Duration = info.Duration;
            // The constructor also stamps the save time, so a freshly loaded project counts as
            // unchanged.
            Project project = new Project(info);
            VSEditor.EditProject = project;
            // The new tracks are not kept here; their constructors attach them. Any info that is
            // neither note nor mono falls to the StereoTrackInfo cast, which throws for another
            // type.
            foreach (TrackInfo trackInfo in info.TrackInfos)
            {
                if (trackInfo is NoteTrackInfo noteTrackInfo)
                    new NoteTrack(project, noteTrackInfo);
                else if (trackInfo is MonoTrackInfo monoTrackInfo)
                    new MonoTrack(project, monoTrackInfo);
                else
                    new StereoTrack(project, (StereoTrackInfo)trackInfo);
            }
            foreach (NoteTrack noteTrack in VSEditor.NoteTracks)
            {
                // Imported projects (svp, vsqx, mid) have no syllable info; syllables are laid out from the notes
                if (info.Path == "")
                    noteTrack.ReNotes();
                // Rendering starts only after ReNotes has laid out syllables for imported notes.
                noteTrack.Start();
            }
            // With no note track, EditTrack stays null as set above.
            if (VSEditor.NoteTracks.Count > 0)
                VSEditor.ChangeEditTrack(VSEditor.NoteTracks[0]);
            VSEditor.TrackWindowRender.Draw();
            VSEditor.TrackAxisRender.Draw();
            return project;
        }

        /// <summary>
        /// Reads a project file by extension: vspx (SaveVSPX's format), svp, vsqx or mid.
        /// Null if the file can't be read or is malformed, with the reason in message.
        /// </summary>
        public static ProjectInfo ReadProjectInfo(string path, out string message)
        {
            // Stays null on success, so callers read it only when null is returned.
            message = null;
            try
            {
                ProjectInfo info;
                // ToLowerInvariant makes the match ignore case, so ".VSPX" reads like ".vspx".
                switch (System.IO.Path.GetExtension(path).ToLowerInvariant())
                {
                    case ".vspx":
                        info = ReadVSPX(path);
                        break;
                    case ".svp":
                        info = ReadSVP(path);
                        break;
                    case ".vsqx":
                        info = ReadVSQX(path);
                        break;
                    case ".mid":
                        info = ReadMID(path);
                        break;
                    default:
                        message = "不支持的文件类型：" + path;
                        return null;
                }
                // ReBPMIndex never ends on a tempo of 0 or less; tempos start at 0 (Pos2Index)
                if (info.Tempos[0].pos != 0 || info.Tempos.Exists(t => t.bpm <= 0) || info.Beats.Exists(b => b.beatPerBar <= 0 || b.barDivide <= 0))
                    throw new FormatException("无效的速度或拍号");
                return info;
            }
            catch (Exception e)
            {
                message = "无法读取工程文件：" + path + "（" + e.Message + "）";
                return null;
            }
        }

        /// <summary>
        /// Reads a vspx written by SaveVSPX: one element a line, a container's start and end on lines of their own, values read by UTF8XML's line readers.
        /// Notes without trill use the project's default vibrato (the same object); curves are filled with defaults to the project length, then the saved values written.
        /// </summary>
        static ProjectInfo ReadVSPX(string path)
        {
            // Parses each line as one of three kinds: a closing tag, the opening of a container (a
            // start tag with no end on the same line), or a single element with its value.
            ProjectInfo info = new ProjectInfo { Path = path };
            // Containers we are in
            Stack<string> roots = new Stack<string>();
            TrackInfo track = null;
            NoteInfo note = null;
            SyllableInfo syllable = null;
            Trill trill = null;
            // Reused for every Sequence; a sequence missing a field takes the value left by the
            // previous one.
            float sequencePos = 0;
            string sequenceName = null, sequencePath = null;
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                string sign = UTF8XML.GetStartSign(line);
                // Skips blank lines and the XML declaration, whose sign starts with "?".
                if (line.Trim() == "" || sign.StartsWith("?"))
                    continue;
                if (sign.StartsWith("/"))
                {
                    string root = sign.Substring(1);
                    // The closing name is not checked against the stack; a closing line with
                    // nothing open throws, which ReadProjectInfo reports.
                    roots.Pop();
                    // A default vibrato equal to Trill.DefaultTrill uses that object, so notes the editor adds use the project's default
                    if (root == "DefaultTrill")
                        info.DefaultTrill = SameTrill(trill, Trill.DefaultTrill);
                    else if (root == "Note" && note.trill == null)
                        note.trill = info.DefaultTrill;
                    else if (root == "Sequence" && track is MonoTrackInfo mono)
                        mono.SequenceInfos.Add(new MonoSequenceInfo { pos = sequencePos, name = sequenceName, path = sequencePath });
                    else if (root == "Sequence")
                        ((StereoTrackInfo)track).SequenceInfos.Add(new StereoSequenceInfo { pos = sequencePos, name = sequenceName, path = sequencePath });
                }
                else if (!UTF8XML.IsEnd(line, sign))
                {
                    roots.Push(sign);
                    switch (sign)
                    {
                        case "DefaultTrill":
                            // The trill starts at zeros and its fields are filled by the trill/...
                            // lines that follow.
                            info.DefaultTrill = trill = new Trill(0, 0, 0, 0);
                            break;
                        case "trill":
                            note.trill = trill = new Trill(0, 0, 0, 0);
                            break;
                        case "Tempo":
                            // The following pos and bpm lines fill the last added tempo, so each
                            // Tempo must be closed before the next opens.
                            info.Tempos.Add(new Tempo(0, 0));
                            break;
                        case "Beat":
                            info.Beats.Add(new Beat(0, 0, 0));
                            break;
                        case nameof(NoteTrack):
                            info.TrackInfos.Add(track = new NoteTrackInfo());
                            break;
                        case nameof(MonoTrack):
                            info.TrackInfos.Add(track = new MonoTrackInfo());
                            break;
                        case nameof(StereoTrack):
                            info.TrackInfos.Add(track = new StereoTrackInfo());
                            break;
                        case "Note":
                            ((NoteTrackInfo)track).NoteInfos.Add(note = new NoteInfo());
                            break;
                        case "Syllable":
                            note.SyllableInfos.Add(syllable = new SyllableInfo());
                            break;
                        case "Parameter":
                            // Filled when Parameter opens, which in SaveVSPX's order comes after
                            // Duration and the track's DefaultParameter, so the curves start at
                            // this track's defaults.
                            FillCurves((NoteTrackInfo)track, info.Duration + 1);
                            break;
                    }
                }
                else
                {
                    string parent = roots.Count == 0 ? "" : roots.Peek();
                    // All three track kinds share the Track/... cases, and DefaultTrill shares the
                    // trill/... cases with a note's trill.
                    if (parent.EndsWith("Track"))
                        parent = "Track";
                    else if (parent == "DefaultTrill")
                        parent = "trill";
                    // Pairs with no case, such as Version and Resolution, fall through and are
                    // ignored.
                    switch (parent + "/" + sign)
                    {
                        case "Project/SamplesPerSec": info.SamplesPerSec = UTF8XML.GetInt32(line, sign); break;
                        case "Project/Duration": info.Duration = UTF8XML.GetInt32(line, sign); break;
                        case "trill/pos": trill.pos = UTF8XML.GetSingle(line, sign); break;
                        case "trill/amplitude": trill.amplitude = UTF8XML.GetSingle(line, sign); break;
                        case "trill/frequency": trill.frequency = UTF8XML.GetSingle(line, sign); break;
                        case "trill/phase": trill.phase = UTF8XML.GetSingle(line, sign); break;
                        // Example: a Tempo/pos line of 960 sets pos 960 on the tempo opened just
                        // before it.
                        case "Tempo/pos": info.Tempos[info.Tempos.Count - 1].pos = UTF8XML.GetInt32(line, sign); break;
                        case "Tempo/bpm": info.Tempos[info.Tempos.Count - 1].bpm = UTF8XML.GetDouble(line, sign); break;
                        case "Beat/barIndex": info.Beats[info.Beats.Count - 1].barIndex = UTF8XML.GetInt32(line, sign); break;
                        case "Beat/beatPerBar": info.Beats[info.Beats.Count - 1].beatPerBar = UTF8XML.GetInt32(line, sign); break;
                        case "Beat/barDivide": info.Beats[info.Beats.Count - 1].barDivide = UTF8XML.GetInt32(line, sign); break;
                        case "Track/Name": track.Name = UTF8XML.GetCDATA(line); break;
                        case "Track/Singer": ((NoteTrackInfo)track).Singer = UTF8XML.GetCDATA(line); break;
                        case "Track/LSD": ((NoteTrackInfo)track).LSD = UTF8XML.GetCDATA(line); break;
                        case "Track/Pan": track.Pan = UTF8XML.GetSingle(line, sign); break;
                        case "Track/Gain": track.Gain = UTF8XML.GetSingle(line, sign); break;
                        case "Track/IsMute": track.IsMute = UTF8XML.GetBool(line, sign); break;
                        case "Track/IsSolo": track.IsSolo = UTF8XML.GetBool(line, sign); break;
                        case "Track/por": ((NoteTrackInfo)track).por = UTF8XML.GetSingle(line, sign); break;
                        case "DefaultParameter/dyn": ((NoteTrackInfo)track).DefaultDYN = UTF8XML.GetByte(line, sign); break;
                        case "DefaultParameter/str": ((NoteTrackInfo)track).DefaultSTR = UTF8XML.GetByte(line, sign); break;
                        case "DefaultParameter/bri": ((NoteTrackInfo)track).DefaultBRI = UTF8XML.GetByte(line, sign); break;
                        case "DefaultParameter/voc": ((NoteTrackInfo)track).DefaultVOC = UTF8XML.GetByte(line, sign); break;
                        case "DefaultParameter/bre": ((NoteTrackInfo)track).DefaultBRE = UTF8XML.GetByte(line, sign); break;
                        case "DefaultParameter/gen": ((NoteTrackInfo)track).DefaultGEN = UTF8XML.GetByte(line, sign); break;
                        case "DefaultParameter/gwl": ((NoteTrackInfo)track).DefaultGWL = UTF8XML.GetByte(line, sign); break;
                        case "DefaultParameter/xsy": ((NoteTrackInfo)track).DefaultXSY = UTF8XML.GetByte(line, sign); break;
                        case "Note/pos": note.pos = UTF8XML.GetInt32(line, sign); break;
                        case "Note/duration": note.duration = UTF8XML.GetInt32(line, sign); break;
                        case "Note/pitch":
                            note.pitch = Theory.GetPitch(UTF8XML.GetString(line, sign));
                            // Theory.GetPitch reports an unknown text as Pitch.Count, which is
                            // turned into an error here.
                            if (note.pitch == Pitch.Count)
                                throw new FormatException("无法识别的音高" + UTF8XML.GetString(line, sign));
                            break;
                        case "Note/lyric": note.lyric = UTF8XML.GetCDATA(line); break;
                        case "head/p": syllable.headPoints.Add(GetPoint(line)); break;
                        case "cur/p": syllable.points.Add(GetPoint(line)); break;
                        case "cur/sample": syllable.sample = UTF8XML.GetCDATA(line); break;
                        case "cur/symbol": syllable.symbol = UTF8XML.GetCDATA(line); break;
                        case "tail/p": syllable.tailPoints.Add(GetPoint(line)); break;
                        case "tail/sample": syllable.nextSample = UTF8XML.GetCDATA(line); break;
                        case "tail/symbol": syllable.nextSymbol = UTF8XML.GetCDATA(line); break;
                        case "Sequence/pos": sequencePos = UTF8XML.GetSingle(line, sign); break;
                        case "Sequence/name": sequenceName = UTF8XML.GetCDATA(line); break;
                        case "Sequence/path": sequencePath = UTF8XML.GetCDATA(line); break;
                        // Sparsely saved parameters: t is the position, v the value
                        case "Parameter/P": ((NoteTrackInfo)track).PIT[UTF8XML.GetInt32(line, "t")] = UTF8XML.GetShort(line, "v"); break;
                        case "Parameter/D": ((NoteTrackInfo)track).DYN[UTF8XML.GetInt32(line, "t")] = UTF8XML.GetByte(line, "v"); break;
                        case "Parameter/S": ((NoteTrackInfo)track).STR[UTF8XML.GetInt32(line, "t")] = UTF8XML.GetByte(line, "v"); break;
                        case "Parameter/R": ((NoteTrackInfo)track).BRI[UTF8XML.GetInt32(line, "t")] = UTF8XML.GetByte(line, "v"); break;
                        case "Parameter/V": ((NoteTrackInfo)track).VOC[UTF8XML.GetInt32(line, "t")] = UTF8XML.GetByte(line, "v"); break;
                        case "Parameter/B": ((NoteTrackInfo)track).BRE[UTF8XML.GetInt32(line, "t")] = UTF8XML.GetByte(line, "v"); break;
                        case "Parameter/G": ((NoteTrackInfo)track).GEN[UTF8XML.GetInt32(line, "t")] = UTF8XML.GetByte(line, "v"); break;
                        case "Parameter/W": ((NoteTrackInfo)track).GWL[UTF8XML.GetInt32(line, "t")] = UTF8XML.GetByte(line, "v"); break;
                        case "Parameter/X": ((NoteTrackInfo)track).XSY[UTF8XML.GetInt32(line, "t")] = UTF8XML.GetByte(line, "v"); break;
                    }
                }
            }
            // A truncated file has unclosed elements
            if (roots.Count != 0)
                throw new FormatException("文件不完整");
            return info;
        }

        /// <summary>
        /// Reads the x and y children that SaveVSPX puts inside each p line.
        /// </summary>
        static Vector2 GetPoint(string line)
        {
            return new Vector2(UTF8XML.GetSingle(line, "x"), UTF8XML.GetSingle(line, "y"));
        }

        /// <summary>
        /// Fills a note track's parameter curves with count defaults (PIT 0)
        /// </summary>
        static void FillCurves(NoteTrackInfo track, int count)
        {
            track.PIT = Enumerable.Repeat((short)0, count).ToList();
            track.DYN = Enumerable.Repeat(track.DefaultDYN, count).ToList();
            track.STR = Enumerable.Repeat(track.DefaultSTR, count).ToList();
            track.BRI = Enumerable.Repeat(track.DefaultBRI, count).ToList();
            track.VOC = Enumerable.Repeat(track.DefaultVOC, count).ToList();
            track.BRE = Enumerable.Repeat(track.DefaultBRE, count).ToList();
            track.GEN = Enumerable.Repeat(track.DefaultGEN, count).ToList();
            track.GWL = Enumerable.Repeat(track.DefaultGWL, count).ToList();
            track.XSY = Enumerable.Repeat(track.DefaultXSY, count).ToList();
        }

        /// <summary>
        /// Imports svp: time in blicks (1470000 a tick), pitch 12 above Pitch; a group's notes and curves go into the track at the group's offset.
        /// </summary>
        static ProjectInfo ReadSVP(string path)
        {
            // OpenSVP returns null for a file it does not accept, which is turned into a format
            // error here.
            SynthesizerV.SVP svp = SynthesizerV.SVP.OpenSVP(path);
            if (svp == null)
                throw new FormatException("不是svp文件");
            ProjectInfo info = new ProjectInfo();
            foreach (SynthesizerV.SVTempo tempo in svp.Tempos)
                info.Tempos.Add(new Tempo(Blick2Tick(tempo.pos), tempo.bpm));
            foreach (SynthesizerV.SVBeat beat in svp.Beats)
                info.Beats.Add(new Beat(beat.barIndex, beat.beatPerBar, beat.barDivide));
            foreach (SynthesizerV.SVTrack svTrack in svp.Tracks)
            {
                NoteTrackInfo track = new NoteTrackInfo { Name = svTrack.name, Gain = svTrack.mixer.gainDecibel, Pan = svTrack.mixer.pan, IsMute = svTrack.mixer.mute, IsSolo = svTrack.mixer.solo };
                // The main group has no offsets. Each group with a library adds its notes shifted
                // by its blick offset and pitch offset.
                AddSVNotes(info, track, svTrack.mainGroup, 0, 0);
                foreach (SynthesizerV.Group group in svTrack.groups)
                {
                    if (group.library != null)
                        AddSVNotes(info, track, group.library, group.blickOffset, group.pitchOffset);
                }
                info.TrackInfos.Add(track);
            }
            // FinishImport comes before the curves because it sets the length, and with it the
            // curve size, from the notes.
            int count = FinishImport(info);
            for (int i = 0; i < svp.Tracks.Count; i++)
            {
                NoteTrackInfo track = (NoteTrackInfo)info.TrackInfos[i];
                // Curves are laid over the defaults group by group, so a later group's non-default
                // value replaces an earlier one at the same index.
                AddSVCurves(track, new SVPParameter.Parameter(0, svp.Tracks[i].mainGroup), count);
                foreach (SynthesizerV.Group group in svp.Tracks[i].groups)
                {
                    if (group.library != null)
                        AddSVCurves(track, new SVPParameter.Parameter(group.blickOffset, group.library), count);
                }
            }
            return info;
        }

        /// <summary>
        /// Rounds to the nearest tick. Example: 705600000 blicks is 480 ticks, one quarter note.
        /// </summary>
        static int Blick2Tick(long blick)
        {
            return (int)Math.Round(blick / 1470000d);
        }

        static void AddSVNotes(ProjectInfo info, NoteTrackInfo track, SynthesizerV.Library library, long blickOffset, int pitchOffset)
        {
            foreach (SynthesizerV.SVNote svNote in library.Notes)
            {
                // The end is converted on its own and the start subtracted, so rounding never
                // drifts the end by more than half a tick.
                int pos = Blick2Tick(svNote.onset + blickOffset);
                SynthesizerV.SVNote.Attributes a = svNote.attributes;
                // dF0Vbr is twice the amplitude, pF0Vbr is in radians
                Trill trill = new Trill((float)a.tF0VbrStart, (float)(a.dF0Vbr / 2), (float)a.fF0Vbr, (float)(a.pF0Vbr / Math.PI));
                track.NoteInfos.Add(new NoteInfo
                {
                    pos = pos,
                    duration = Blick2Tick(svNote.onset + blickOffset + svNote.duration) - pos,
                    pitch = Midi2Pitch(svNote.pitch + pitchOffset),
                    lyric = svNote.lyrics,
                    trill = SameTrill(trill, info.DefaultTrill)
                });
            }
        }

        /// <summary>
        /// A vibrato equal to the default becomes the default object, so saving doesn't write it out
        /// </summary>
        static Trill SameTrill(Trill trill, Trill defaultTrill)
        {
            // Exact float equality, so a value that differs in its last bit stays a separate
            // trill.
            if (trill.pos == defaultTrill.pos && trill.amplitude == defaultTrill.amplitude && trill.frequency == defaultTrill.frequency && trill.phase == defaultTrill.phase)
                return defaultTrill;
            return trill;
        }

        static void AddSVCurves(NoteTrackInfo track, SVPParameter.Parameter parameter, int count)
        {
            // Only PIT, DYN, STR, VOC, BRE and GEN are taken from svp; BRI, GWL and XSY stay at
            // the track defaults.
            Overlay(track.PIT, parameter.GetPIT(count), (short)0);
            Overlay(track.DYN, parameter.GetDYN(count), track.DefaultDYN);
            Overlay(track.STR, parameter.GetSTR(count), track.DefaultSTR);
            Overlay(track.VOC, parameter.GetVOC(count), track.DefaultVOC);
            Overlay(track.BRE, parameter.GetBRE(count), track.DefaultBRE);
            Overlay(track.GEN, parameter.GetGEN(count), track.DefaultGEN);
        }

        /// <summary>
        /// Writes an imported curve's non-default points into the track's curve; null curve means none
        /// </summary>
        static void Overlay<T>(List<T> list, List<T> curve, T defaultValue) where T : IEquatable<T>
        {
            // Only the overlapping prefix is copied; a curve longer than the list has its tail
            // dropped.
            if (curve == null)
                return;
            for (int i = 0; i < list.Count && i < curve.Count; i++)
            {
                if (!curve[i].Equals(defaultValue))
                    list[i] = curve[i];
            }
        }

        /// <summary>
        /// MIDI note number to pitch (Pitch is 12 below it)
        /// </summary>
        static Pitch Midi2Pitch(int noteNumber)
        {
            // Example: MIDI note 60 gives Pitch 48; notes below 12 or at or above 12 + Pitch.Count
            // are rejected.
            int pitch = noteNumber - 12;
            if (pitch < 0 || pitch >= (int)Pitch.Count)
                throw new FormatException("超出范围的音高" + noteNumber);
            return (Pitch)pitch;
        }

        /// <summary>
        /// Imported projects: adds a starting tempo (120) and time signature (4/4), sorts notes and removes overlaps (as NoteTrack.InsertNote),
        /// grows the length from the editor's initial 61440 by 30720 until at least 30720 follow the last note, adds an empty note track if none,
        /// fills curves with defaults. Returns the curve length (project length + 1).
        /// </summary>
        static int FinishImport(ProjectInfo info)
        {
            // Every import runs at 44100 samples a second.
            info.SamplesPerSec = ImportSamplesPerSec;
            // A map that starts later than 0 gets a 120 bpm tempo at 0, meeting the first-tempo
            // check in ReadProjectInfo.
            if (info.Tempos.Count == 0 || info.Tempos[0].pos > 0)
                info.Tempos.Insert(0, new Tempo(0, 120));
            if (info.Beats.Count == 0 || info.Beats[0].barIndex > 0)
                info.Beats.Insert(0, new Beat(0, 4, 4));
            if (info.TrackInfos.Count == 0)
                info.TrackInfos.Add(new NoteTrackInfo { Name = "Track1" });
            // Example: a note ending at 40000 is past 61440 - 30720, so the length grows once to
            // 92160 and then stops, since 40000 is not past 61440.
            info.Duration = 61440;
            foreach (NoteTrackInfo track in info.TrackInfos)
            {
                // OrderBy is a stable sort, so notes at equal positions keep their file order and
                // the first of them is kept.
                List<NoteInfo> notes = track.NoteInfos.OrderBy(n => n.pos).ToList();
                track.NoteInfos.Clear();
                foreach (NoteInfo note in notes)
                {
                    if (track.NoteInfos.Count != 0)
                    {
                        NoteInfo last = track.NoteInfos[track.NoteInfos.Count - 1];
                        // Keep only the first note at a position; a previous note running over is cut to this note's start
                        if (last.pos == note.pos)
                            continue;
                        // Example: a note at 0 lasting 600 followed by one at 480 is cut to 480.
                        if (last.pos + last.duration > note.pos)
                            last.duration = note.pos - last.pos;
                    }
                    track.NoteInfos.Add(note);
                    while (note.pos + note.duration > info.Duration - 30720)
                        info.Duration += 30720;
                }
            }
            foreach (NoteTrackInfo track in info.TrackInfos)
            {
                FillCurves(track, info.Duration + 1);
            }
            // One more than the length, the same size FillCurves gave the curves.
            return info.Duration + 1;
        }

        /// <summary>
        /// Imports vsqx (VOCALOID3's vsq3 and VOCALOID4's vsq4, both element namings):
        /// masterTrack's tempos (bpm * 100) and time signatures, the notes of each vsTrack's parts (position, length, MIDI note, lyric)
        /// and control curves PIT, PBS, DYN (via VSQXParameter). vsqx, like ticks, has 480 a quarter note: positions are not converted.
        /// </summary>
        static ProjectInfo ReadVSQX(string path)
        {
            // XmlDocument.Load throws on malformed XML, and ReadProjectInfo reports that.
            XmlDocument document = new XmlDocument();
            document.Load(path);
            XmlElement root = document.DocumentElement;
            if (root.LocalName != "vsq3" && root.LocalName != "vsq4")
                throw new FormatException("不是vsqx文件");
            ProjectInfo info = new ProjectInfo();
            foreach (XmlElement master in XmlChildren(root, "masterTrack"))
            {
                foreach (XmlElement tempo in XmlChildren(master, "tempo"))
                    info.Tempos.Add(new Tempo(XmlInt(tempo, "posTick", "t"), XmlInt(tempo, "bpm", "v") / 100d));
                foreach (XmlElement timeSig in XmlChildren(master, "timeSig"))
                    info.Beats.Add(new Beat(XmlInt(timeSig, "posMes", "m"), XmlInt(timeSig, "nume", "nu"), XmlInt(timeSig, "denomi", "de")));
            }
            List<VSQXParameter.Parameter> parameters = new List<VSQXParameter.Parameter>();
            foreach (XmlElement vsTrack in XmlChildren(root, "vsTrack"))
            {
                NoteTrackInfo track = new NoteTrackInfo { Name = XmlValue(vsTrack, "trackName", "name") };
                VSQXParameter.Parameter parameter = new VSQXParameter.Parameter();
                // Parts are named musicalPart in vsq3 and vsPart in vsq4; a file has one kind or
                // the other.
                foreach (XmlElement part in XmlChildren(vsTrack, "musicalPart").Concat(XmlChildren(vsTrack, "vsPart")))
                {
                    int partPos = XmlInt(part, "posTick", "t");
                    foreach (XmlElement note in XmlChildren(part, "note"))
                    {
                        track.NoteInfos.Add(new NoteInfo
                        {
                            pos = partPos + XmlInt(note, "posTick", "t"),
                            duration = XmlInt(note, "durTick", "dur"),
                            pitch = Midi2Pitch(XmlInt(note, "noteNum", "n")),
                            lyric = XmlValue(note, "lyric", "y"),
                            trill = info.DefaultTrill
                        });
                    }
                    // vsq3: <mCtrl><posTick/><attr id="PIT">value</attr></mCtrl>; vsq4: <cc><t/><v id="P">value</v></cc>
                    foreach (XmlElement control in XmlChildren(part, "mCtrl").Concat(XmlChildren(part, "cc")))
                    {
                        // First throws when a control has neither attr nor v; the error is
                        // reported as an unreadable file.
                        XmlElement value = XmlChildren(control, "attr").Concat(XmlChildren(control, "v")).First();
                        Vector2Int point = new Vector2Int(partPos + XmlInt(control, "posTick", "t"), int.Parse(value.InnerText, CultureInfo.InvariantCulture));
                        // Controls with other ids are skipped.
                        switch (value.GetAttribute("id"))
                        {
                            case "PIT": case "P": parameter.PIT.Add(point); break;
                            case "PBS": case "S": parameter.PBS.Add(point); break;
                            case "DYN": case "D": parameter.DYN.Add(point); break;
                        }
                    }
                }
                info.TrackInfos.Add(track);
                parameters.Add(parameter);
            }
            // parameters has one entry for each vsTrack, in the same order as TrackInfos, and a
            // track FinishImport adds for an empty file has no entry, so the indices line up.
            int count = FinishImport(info);
            for (int i = 0; i < parameters.Count; i++)
            {
                NoteTrackInfo track = (NoteTrackInfo)info.TrackInfos[i];
                Overlay(track.PIT, parameters[i].GetPIT(count), (short)0);
                Overlay(track.DYN, parameters[i].GetDYN(count), track.DefaultDYN);
            }
            return info;
        }

        /// <summary>
        /// Looks only at direct children and compares LocalName, so namespace prefixes do not
        /// matter.
        /// </summary>
        static IEnumerable<XmlElement> XmlChildren(XmlNode node, string name)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child is XmlElement element && element.LocalName == name)
                    yield return element;
            }
        }

        /// <summary>
        /// Text of a child element, given its vsq3 and vsq4 names
        /// </summary>
        static string XmlValue(XmlNode node, string vsq3, string vsq4)
        {
            // The vsq3 name is tried before the vsq4 one, and the first match is used.
            XmlElement element = XmlChildren(node, vsq3).Concat(XmlChildren(node, vsq4)).FirstOrDefault();
            if (element == null)
                throw new FormatException("缺少" + vsq3);
            return element.InnerText;
        }

        static int XmlInt(XmlNode node, string vsq3, string vsq4)
        {
            return int.Parse(XmlValue(node, vsq3, vsq4), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Imports MIDI: tempos, time signatures and the notes (lyric a) of each MIDI track with notes, time converted to 480 ticks a quarter note.
        /// </summary>
        static ProjectInfo ReadMID(string path)
        {
            // Opened without strict checking.
            MidiFile midi = new MidiFile(path, false);
            // Example: a file with 960 ticks per quarter note gets a scale of 0.5.
            double scale = 480d / midi.DeltaTicksPerQuarterNote;
            ProjectInfo info = new ProjectInfo();
            // Position (tick) of the last time signature; bars count as 4/4 before any
            int beatPos = 0;
            for (int t = 0; t < midi.Tracks; t++)
            {
                NoteTrackInfo track = new NoteTrackInfo { Name = "Track" + (info.TrackInfos.Count + 1) };
                foreach (MidiEvent e in midi.Events[t])
                {
                    int pos = (int)Math.Round(e.AbsoluteTime * scale);
                    if (e is TempoEvent tempo)
                    {
                        // NAudio's TempoEvent.Tempo gives beats per minute.
                        info.Tempos.Add(new Tempo(pos, tempo.Tempo));
                    }
                    else if (e is TimeSignatureEvent timeSignature)
                    {
                        Beat last = info.Beats.Count == 0 ? new Beat(0, 4, 4) : info.Beats[info.Beats.Count - 1];
                        // Counts whole bars since the previous signature. Example: with 4/4 before
                        // and a new signature at tick 7680, 7680/1920 = 4 bars are added to the
                        // last bar index.
                        int barIndex = last.barIndex + (int)Math.Round((pos - beatPos) / (1920d * last.beatPerBar / last.barDivide));
                        // Denominator is a power-of-2 exponent
                        info.Beats.Add(new Beat(barIndex, timeSignature.Numerator, 1 << timeSignature.Denominator));
                        beatPos = pos;
                    }
                    else if (e is TextEvent text && text.MetaEventType == MetaEventType.SequenceTrackName)
                    {
                        track.Name = text.Text;
                    }
                    else if (MidiEvent.IsNoteOn(e) && ((NoteOnEvent)e).OffEvent != null)
                    {
                        NoteOnEvent noteOn = (NoteOnEvent)e;
                        track.NoteInfos.Add(new NoteInfo
                        {
                            pos = pos,
                            duration = (int)Math.Round((noteOn.AbsoluteTime + noteOn.NoteLength) * scale) - pos,
                            pitch = Midi2Pitch(noteOn.NoteNumber),
                            lyric = "a",
                            trill = info.DefaultTrill
                        });
                    }
                }
                // Tracks with no notes, such as one holding only tempo and meter events, are
                // dropped; their tempos and signatures are already in info.
                if (track.NoteInfos.Count != 0)
                    info.TrackInfos.Add(track);
            }
            FinishImport(info);
            return info;
        }

        /// <summary>
        /// Builds an svp JSON document from the project and writes it, replacing any existing file.
        /// Times are in blicks, 1470000 a tick, the inverse of Blick2Tick.
        /// </summary>
        public void SaveSVP(string path)
        {
            UuidSet uuidSet;
            uuidSet.uuids = new List<string>();
            JObject data = new JObject();
            // A fixed format version number written into every export.
            data.Add(new JProperty("version", 113));
            JObject time = new JObject();
            //meter
            JArray meter = new JArray();
            for (int i = 0; i < Beats.Count; i++)
            {
                JObject meterObj = new JObject();
                meterObj.Add(new JProperty("index", Beats[i].barIndex));
                meterObj.Add(new JProperty("numerator", Beats[i].beatPerBar));
                meterObj.Add(new JProperty("denominator", Beats[i].barDivide));
                meter.Add(meterObj);
            }
            time.Add(new JProperty("meter", meter));
            //tempo
            JArray tempo = new JArray();
            for (int i = 0; i < Tempos.Count; i++)
            {
                JObject tempoObj = new JObject();
                tempoObj.Add(new JProperty("bpm", Tempos[i].bpm));
                // Positions are in blicks, like the note onsets.
                tempoObj.Add(new JProperty("position", Tempos[i].pos * 1470000L));
                tempo.Add(tempoObj);
            }
            time.Add(new JProperty("tempo", tempo));
            data.Add(new JProperty("time", time));
            // No shared groups are written, but a reader expects the list.
            data.Add(new JProperty("library", new JArray()));
            JArray tracks = new JArray();
            for (int i = 0; i < Tracks.Count; i++)
            {
                // Only note tracks are exported; audio tracks have no counterpart in this output.
                if (Tracks[i] is NoteTrack)
                {
                    var nt = (NoteTrack)Tracks[i];
                    JObject track = new JObject();
                    track.Add(new JProperty("name", nt.Name));
                    // Colors the exported track with its singer's color.
                    string tempColor = UnityEngine.ColorUtility.ToHtmlStringRGBA(nt.Singer.Color).ToLower();
                    // Unity gives RRGGBBAA; this reorders it to AARRGGBB for dispColor.
                    string saveColor = tempColor.Substring(6, 2) + tempColor.Substring(0, 6);
                    track.Add(new JProperty("dispColor", saveColor));
                    // dispOrder is the index in Tracks, so skipped audio tracks leave gaps in the
                    // numbering.
                    track.Add(new JProperty("dispOrder", i));
                    track.Add(new JProperty("renderEnabled", false));
                    JObject mixer = new JObject();
                    mixer.Add(new JProperty("gainDecibel", nt.Gain));
                    mixer.Add(new JProperty("pan", nt.Pan));
                    mixer.Add(new JProperty("mute", nt.IsMute));
                    mixer.Add(new JProperty("solo", nt.IsSolo));
                    mixer.Add(new JProperty("display", true));
                    track.Add(new JProperty("mixer", mixer));
                    // The same UUID goes into mainGroup and mainRef, which is how the reference
                    // finds its group.
                    string gid = GetRandomUUID(ref uuidSet);
                    JObject gp = new JObject();
                    gp.Add(new JProperty("name", "main"));
                    gp.Add(new JProperty("uuid", gid));
                    JArray notes = new JArray();
                    for (int j = 0; j < nt.Notes.Count; j++)
                    {
                        JObject noteObj = new JObject();
                        // Ticks are converted to the export's time unit at 1470000 units per tick.
                        noteObj.Add(new JProperty("onset", nt.Notes[j].pos * 1470000L));
                        noteObj.Add(new JProperty("duration", nt.Notes[j].duration * 1470000L));
                        noteObj.Add(new JProperty("lyrics", nt.Notes[j].lyric));
                        noteObj.Add(new JProperty("phonemes", ""));
                        // The pitch value is moved up 12 semitones for the export.
                        noteObj.Add(new JProperty("pitch", (Pitch)((int)nt.Notes[j].pitch + 12)));
                        JObject attrObj = new JObject();
                        Trill trill = nt.Notes[j].trill;
                        attrObj.Add(new JProperty("tF0VbrStart", trill.pos));
                        // The track's por value is written as both the left and right vibrato time
                        // of every note.
                        attrObj.Add(new JProperty("tF0VbrLeft", nt.por));
                        attrObj.Add(new JProperty("tF0VbrRight", nt.por));
                        // The inverse of ReadSVP: the amplitude is doubled on export and halved on
                        // import.
                        attrObj.Add(new JProperty("dF0Vbr", trill.amplitude * 2));
                        // Phase is stored here in units of π and exported in radians.
                        attrObj.Add(new JProperty("pF0Vbr", trill.phase * Math.PI));
                        attrObj.Add(new JProperty("fF0Vbr", trill.frequency));
                        noteObj.Add(new JProperty("attributes", attrObj));
                        notes.Add(noteObj);
                    }
                    gp.Add(new JProperty("notes", notes));
                    JObject parameters = new JObject();
                    // The pitch curve is passed through unchanged, thinned to every 15th sample.
                    parameters.Add(new JProperty("pitchDelta", ThinParamCurve<short>(nt.PIT, pit => pit)));
                    // Only the pitch curve is exported; the other curves a reader expects are left
                    // empty.
                    foreach (string curve in new[] { "vibratoEnv", "loudness", "tension", "breathiness", "voicing", "gender" })
                        parameters.Add(new JProperty(curve, new JObject(new JProperty("mode", "linear"), new JProperty("points", new JArray()))));
                    gp.Add(new JProperty("parameters", parameters));
                    track.Add(new JProperty("mainGroup", gp));
                    JObject mainRef = new JObject();
                    mainRef.Add(new JProperty("groupID", gid));
                    mainRef.Add(new JProperty("isInstrumental", false));
                    track.Add(new JProperty("mainRef", mainRef));
                    track.Add(new JProperty("groups", new JArray()));
                    tracks.Add(track);
                }
            }
            data.Add(new JProperty("tracks", tracks));
            // Fixed render settings written into every export, whatever the project's own sample
            // rate.
            JObject config = new JObject();
            config.Add(new JProperty("aspirationFormat", "noAspiration"));
            config.Add(new JProperty("bitDepth", 16));
            config.Add(new JProperty("destination", "./"));
            config.Add(new JProperty("exportMixDown", true));
            config.Add(new JProperty("filename", "untitled"));
            config.Add(new JProperty("numChannels", 1));
            config.Add(new JProperty("sampleRate", 44100));
            data.Add(new JProperty("renderConfig", config));
            File.WriteAllText(path, data.ToString());
        }

        /// <summary>
        /// Loops until the UUID is not already in the set, so group IDs in one export never repeat.
        /// </summary>
        private static string GetRandomUUID(ref UuidSet uuidSet)
        {
            // Draws new GUIDs until one is not already in the set, then records it.
            string new_uuid;
            do
            {
                new_uuid = Guid.NewGuid().ToString();
            } while (uuidSet.uuids.Contains(new_uuid));
            uuidSet.uuids.Add(new_uuid);
            return new_uuid;
        }

        /// <summary>
        /// Example: 100 elements give samples 0, 15, ..., 90, which is 7 pairs or 14 numbers; the
        /// last sample is dropped unless its index is a multiple of 15.
        /// </summary>
        internal static JObject ThinParamCurve<T>(IList<T> param, Func<T, double> convert)
        {
            JObject curve = new JObject();
            curve.Add(new JProperty("mode", "linear"));
            JArray points = new JArray();
            // The curve is sampled at every 15th element and written as flat time/value pairs,
            // with time i*1470000. Values between samples are dropped.
            for (int i = 0; i < param.Count; i += 15)
            {
                points.Add(i * 1470000L);
                points.Add(convert(param[i]));
            }
            curve.Add(new JProperty("points", points));
            return curve;
        }

        /// <summary>
        /// Mixes every voiced track into one interleaved stereo float buffer and writes it as WAV
        /// at the project's sample rate, reporting progress through the out parameters as it goes.
        /// </summary>
        internal void WriteWAV(string path, out string info, out int index, out int total, out float progress)
        {
            CorrectHasSolo();
            // The output length is the largest EI among all tracks. Tracks must not be empty here,
            // or Tracks[0] throws.
            int maxData = Tracks[0].EI;
            for(int i=1;i<Tracks.Count;i++)
            {
                int ei = Tracks[i].EI;
                if(ei>maxData)
                {
                    maxData = ei;
                }
            }
            // Two floats per sample for interleaved stereo. Every track's data is requested for
            // maxData samples, and indexing up to floatCount assumes each returned array has that
            // length.
            int floatCount = maxData * 2;
            // Starts at zero, so the sums below begin from silence.
            float[] outData = new float[floatCount];
            List<float[]> inData = new List<float[]>();
			// total counts every track, voiced or not, so progress advances by track index and can
			// skip values.
			total = Tracks.Count;
            for (int i = 0; i < Tracks.Count; i++)
            {
                // Tracks without HasVoice are skipped. The mix is a plain sum without any clipping
                // guard, so loud overlaps can go past ±1.
                if (Tracks[i].HasVoice)
                {
					// The out parameters are assigned in sequence as tracks render; a caller that
					// passed fields (VSEditor's export) reads them while this runs.
					info = "正在合成第" + i + "轨道：" + Tracks[i].Name + "……";
					index = i;
					progress = i * 1.0f / total;
					// A note track's sound is there once its render thread has rendered every
					// syllable it mixes (not those of "+" and "-" notes), as its own export waits for.
					if (Tracks[i] is NoteTrack noteTrack)
						foreach (Note note in noteTrack.Notes)
							if (note.lyric != "+" && note.lyric != "-")
								foreach (List<Syllable> syllables in note.Syllables)
									foreach (Syllable syllable in syllables)
										while (!syllable.IsRendered)
											System.Threading.Thread.Sleep(10);
					// Each voiced track's data is requested from sample 0 to the longest track's
					// end.
					inData.Add(Tracks[i].GetFloatData(0, maxData));
                }
            }
			// These are the final progress values once all tracks have been read.
			index = total;
			progress = 1;
			info = "正在写入文件……";

			for (int i = 0; i < floatCount; i++)
            {
                // 每个轨道的数据相加
                for (int j = 0; j < inData.Count; j++)
                {
                    outData[i] += inData[j][i];
                }
            }
            // The bit depth comes from the editor's BitPerSample setting.
            PCM.WriteStereoWAV(outData, samplesPerSec, VSEditor.BitPerSample, path);
        }

        /// <summary>
        /// A struct passed by ref; it holds only a reference to the UUID list, so every call adds
        /// to the same list.
        /// </summary>
        private struct UuidSet
        {
            public List<string> uuids;
        }
    }
}
