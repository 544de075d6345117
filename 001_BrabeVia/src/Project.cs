using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System.IO;
using Newtonsoft.Json.Linq;

namespace BrabeVia
{
    public class Project
    {
        public static VSEditor VSEditor;
		List<double> IndexPos = new List<double>();
		public List<Tempo> Tempos;
		public List<Beat> Beats;
		public string Path = "";
        public List<Track> Tracks = new List<Track>();
        public int samplesPerSec;
        public Trill DefaultTrill;
		public bool HasSolo;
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

        public Project(Tempo tempo, Beat beat, int samplesPerSec)
        {
            VSEditor.lastSaveprojectTime = Time.realtimeSinceStartup;
            this.samplesPerSec = samplesPerSec;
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

        public Project(ProjectInfo projectInfo)
        {
            VSEditor.lastSaveprojectTime = Time.realtimeSinceStartup;
            Path = projectInfo.Path;
            samplesPerSec = projectInfo.SamplesPerSec;
            VSMath.Init(samplesPerSec);
            Tempos = projectInfo.Tempos;
            Beats = projectInfo.Beats;
            DefaultTrill = projectInfo.DefaultTrill;
            ReBPMIndex();
			if(Beats.Count>1)
			{
				CorrectBeatIndex(1);
			}
        }

		public int GetBarIndex(double pos)
		{
			int i = Beats.Count - 1;
			for (; i > 0; i--)
			{
				if (pos > Beats[i].Pos)
				{
					break;
				}
			}
			return (int)((pos - Beats[i].Pos) / 1920d * Beats[i].barDivide / Beats[i].beatPerBar) + Beats[i].barIndex;
		}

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

		public void CorrectBeatIndex(int index)
		{
			index = Math.Max(index, 1);
			for (; index < Beats.Count; index++)
			{
				Beats[index].Pos = (int)(Beats[index - 1].Pos+ (double)(Beats[index].barIndex - Beats[index - 1].barIndex) / Beats[index - 1].barDivide * Beats[index - 1].beatPerBar * 1920d);
			}
		}

        public void ReBPMIndex()
        {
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
                    foreach (var seq in ((MonoTrack)Tracks[i]).Sequences)
                    {
                        seq.StartPos = seq.StartPos;
                    }
                }
            }
            foreach (NoteTrack noteTrack in VSEditor.NoteTracks)
            {
                noteTrack.Runable--;
            }
            VSEditor.TrackWindowRender.OnAllTrackBoxDraw();
            VSEditor.PianoWindow.PIT.Draw();
        }

        public double Index2Pos(int index)
        {
            // With a single tempo the table stays empty, and the position is a straight
            // multiplication.
            if (IndexPos.Count == 0) return index * Tempos[0].BPMConst;
            if (index < IndexPos.Count) return IndexPos[index];
            else return IndexPos[IndexPos.Count - 1] + (index - IndexPos.Count - 1) * Tempos[Tempos.Count - 1].BPMConst;
        }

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

        public void ReCUR(List<Syllable> syllables, float Pos, float Duration)
        {
			float total = (syllables[0].symbolIndex.SP - syllables[0].symbolIndex.PP + syllables[0].nextSymbolIndex.PP - syllables[0].nextSymbolIndex.CP) * 512f;
            for (int i = 1; i < syllables.Count; i++)
            {
                if (syllables[i].symbolIndex == SymbolIndex.DefaultSymbolIndex || syllables[i].nextSymbolIndex == SymbolIndex.DefaultSymbolIndex) total += 512f;
                else total += (syllables[i].symbolIndex.EP - syllables[i].symbolIndex.PP + syllables[i].nextSymbolIndex.PP - syllables[i].nextSymbolIndex.Overlap) * 512f;
            }
            // If the note spans more samples than the syllables need, the trailing syllables keep
            // their natural length and syllable 0 takes all the extra time.
            if((Pos2Index(Duration + Pos) - Pos2Index(Pos)) > total)
            {
                float pos1 = Pos + Duration;
                for (int i = syllables.Count - 1; i > 0; i--)
                {
                    float pos2;
                    if(syllables[i].symbolIndex == SymbolIndex.DefaultSymbolIndex || syllables[i].nextSymbolIndex == SymbolIndex.DefaultSymbolIndex)
                    {
                        pos2 = (float)Index2Pos(Pos2Index(pos1) - 512);
                    }
                    else
                    {
                        pos2 = (float)Index2Pos((int)(Pos2Index(pos1) - ((syllables[i].nextSymbolIndex.PP - syllables[i].nextSymbolIndex.Overlap + syllables[i].symbolIndex.EP - syllables[i].symbolIndex.PP) * 512f)));
                    }
                    syllables[i].ReCUR(pos2, pos1);
                    pos1 = pos2;
                }
                syllables[0].ReCUR(Pos, pos1);
            }
            else
            {
                float pos1 = Pos + Duration;
                // Otherwise each unit is scaled to fit: timeline length per 512 units =
                // Duration*512/total. Example: total 2048 and Duration 480 give 120 per syllable
                // unit.
                float BPMConst = 512f / total * Duration;
                for (int i = syllables.Count - 1; i > 0; i--)
                {
                    float pos2;
                    if(syllables[i].symbolIndex == SymbolIndex.DefaultSymbolIndex || syllables[i].nextSymbolIndex == SymbolIndex.DefaultSymbolIndex)
                    {
                        pos2 = pos1 - BPMConst;
                    }
                    else
                    {
                        pos2 = pos1 - BPMConst * (syllables[i].nextSymbolIndex.PP - syllables[i].nextSymbolIndex.Overlap + syllables[i].symbolIndex.EP - syllables[i].symbolIndex.PP);
                    }
                    syllables[i].ReCUR(pos2, pos1);
                    pos1 = pos2;
                }
                syllables[0].ReCUR(Pos, pos1);
            }
        }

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
                    bw.Write(UTF8XML.GetLine("Version", "Beta0.0.0", indentation));
                    bw.Write(UTF8XML.RootStart("Project", ref indentation));
                    bw.Write(UTF8XML.GetLine("SamplesPerSec", samplesPerSec, indentation));
                    bw.Write(UTF8XML.GetLine("Resolution", 1920, indentation));
                    bw.Write(UTF8XML.GetLine("Duration", VSEditor.Duration, indentation));
                    bw.Write(UTF8XML.RootStart("DefaultTrill", ref indentation));
                    bw.Write(UTF8XML.GetLine("pos", DefaultTrill.pos, indentation));
                    bw.Write(UTF8XML.GetLine("amplitude", DefaultTrill.amplitude, indentation));
                    bw.Write(UTF8XML.GetLine("frequency", DefaultTrill.frequency, indentation));
                    bw.Write(UTF8XML.GetLine("phase", DefaultTrill.phase, indentation));
                    bw.Write(UTF8XML.RootEnd("DefaultTrill", ref indentation));

                    for (int i = 0; i < Tempos.Count; i++)
                    {
                        bw.Write(UTF8XML.RootStart("Tempo", ref indentation));
                        bw.Write(UTF8XML.GetLine("pos", Tempos[i].pos, indentation));
                        bw.Write(UTF8XML.GetLine("bpm", Tempos[i].bpm, indentation));
                        bw.Write(UTF8XML.RootEnd("Tempo", ref indentation));
                    }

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
                        if (Tracks[t] is NoteTrack nt)
                        {
                            bw.Write(UTF8XML.RootStart(nameof(NoteTrack), ref indentation));
                            bw.Write(UTF8XML.CDATA("Name", nt.Name, indentation));
                            bw.Write(UTF8XML.CDATA("Singer", nt.Singer.Name, indentation));
                            bw.Write(UTF8XML.CDATA("LSD", nt.lsd, indentation));
                            bw.Write(UTF8XML.GetLine("Pan", nt.Pan, indentation));
                            bw.Write(UTF8XML.GetLine("Gain", nt.Gain, indentation));
                            bw.Write(UTF8XML.GetLine("IsMute", nt.IsMute, indentation));
                            bw.Write(UTF8XML.GetLine("IsSolo", nt.IsSolo, indentation));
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
                                            List<Vector2> vectors = VSMath.ToNormalized(syllable.headPoints);
                                            bw.Write(UTF8XML.RootStart("head", ref indentation));
                                            for (int v = 0; v < vectors.Count; v++)
                                                bw.Write(UTF8XML.GetLine("p", $"<x>{vectors[v].x}</x><y>{vectors[v].y}</y>", indentation));
                                            bw.Write(UTF8XML.RootEnd("head", ref indentation));
                                        }

                                        bw.Write(UTF8XML.RootStart("cur", ref indentation));
                                        List<Vector2> curs = VSMath.ToNormalized(syllable.points);
                                        for (int v = 0; v < curs.Count; v++)
                                            bw.Write(UTF8XML.GetLine("p", $"<x>{curs[v].x}</x><y>{curs[v].y}</y>", indentation));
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
                                                bw.Write(UTF8XML.GetLine("p", $"<x>{vectors[v].x}</x><y>{vectors[v].y}</y>", indentation));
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

                    bw.Write(UTF8XML.RootEnd("Project", ref indentation));
                    bw.Write(UTF8XML.RootEnd("VSPX", ref indentation));
                }
            }
        }

        public void SaveSVP(string path)
        {
            UuidSet uuidSet;
            uuidSet.uuids = new List<string>();
            JObject data = new JObject();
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
                tempoObj.Add(new JProperty("position", Tempos[i].pos));
                tempo.Add(tempoObj);
            }
            time.Add(new JProperty("tempo", tempo));
            data.Add(new JProperty("time", time));
            JArray tracks = new JArray();
            for (int i = 0; i < Tracks.Count; i++)
            {
                // Only note tracks are exported; audio tracks have no counterpart in this output.
                if (Tracks[i] is NoteTrack)
                {
                    var nt = (NoteTrack)Tracks[i];
                    JObject track = new JObject();
                    track.Add(new JProperty("name", nt.Name));
                    string tempColor = UnityEngine.ColorUtility.ToHtmlStringRGBA(nt.Singer.Color).ToLower();
                    // Unity gives RRGGBBAA; this reorders it to AARRGGBB for dispColor.
                    string saveColor = tempColor.Substring(6, 2) + tempColor.Substring(0, 6);
                    track.Add(new JProperty("dispColor", saveColor));
                    track.Add(new JProperty("dispOrder", i));
                    track.Add(new JProperty("renderEnabled", false));
                    JObject mixer = new JObject();
                    mixer.Add(new JProperty("gainDecibel", nt.Gain));
                    mixer.Add(new JProperty("pan", nt.Pan));
                    mixer.Add(new JProperty("mute", nt.IsMute));
                    mixer.Add(new JProperty("solo", nt.IsSolo));
                    mixer.Add(new JProperty("display", true));
                    track.Add(new JProperty("mixer", mixer));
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
                        // The pitch value is moved up 12 semitones for the export.
                        noteObj.Add(new JProperty("pitch", (Pitch)((int)nt.Notes[j].pitch + 12)));
                        JObject attrObj = new JObject();
                        Trill trill = nt.Notes[j].trill;
                        attrObj.Add(new JProperty("tF0VbrStart", trill.pos));
                        attrObj.Add(new JProperty("tF0VbrLeft", nt.por));
                        attrObj.Add(new JProperty("tF0VbrRight", nt.por));
                        attrObj.Add(new JProperty("dF0Vbr", trill.amplitude * 2));
                        // Phase is stored here in units of π and exported in radians.
                        attrObj.Add(new JProperty("pF0Vbr", trill.phase * Math.PI));
                        attrObj.Add(new JProperty("fF0Vbr", trill.frequency));
                        noteObj.Add(new JProperty("attributes", attrObj));
                        notes.Add(noteObj);
                    }
                    gp.Add(new JProperty("notes", notes));
                    JObject m_params = new JObject();
                    m_params.Add(new JProperty("pitchDelta", ThinParamCurve<short>(nt.PIT, pit => pit)));
                    gp.Add(new JProperty("parameters", m_params));
                    track.Add(new JProperty("mainGroup", gp));
                    JObject mainRef = new JObject();
                    mainRef.Add(new JProperty("groupID", gid));
                    mainRef.Add(new JProperty("isInstrumental", false));
                    track.Add(new JProperty("mainRef", mainRef));
                    tracks.Add(track);
                }
            }
            data.Add(new JProperty("tracks", tracks));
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
            string new_uuid;
            do
            {
                new_uuid = Guid.NewGuid().ToString();
            } while (uuidSet.uuids.Contains(new_uuid));
            uuidSet.uuids.Add(new_uuid);
            return new_uuid;
        }

        internal static JObject ThinParamCurve<T>(IList<T> param, Func<T, double> convert)
        {
            JObject dpo = new JObject();
            dpo.Add(new JProperty("mode", "linear"));
            JArray dpoa = new JArray();
            // The curve is sampled at every 15th element and written as flat time/value pairs,
            // with time i*1470000. Values between samples are dropped.
            for (int i = 0; i < param.Count; i += 15)
            {
                dpoa.Add(i * 1470000L);
                dpoa.Add(convert(param[i]));
            }
            dpo.Add(new JProperty("points", dpoa));
            return dpo;
        }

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
            // maxData samples, and indexing up to total2 assumes each returned array has that
            // length.
            int total2 = maxData * 2;
            float[] outData = new float[total2];
            List<float[]> inData = new List<float[]>();
			total = Tracks.Count;
            for (int i = 0; i < Tracks.Count; i++)
            {
                // Tracks without HasVoice are skipped. The mix is a plain sum without any clipping
                // guard, so loud overlaps can go past ±1.
                if (Tracks[i].HasVoice)
                {
					// The out parameters are assigned in sequence as tracks render. A caller sees
					// only their final values when the method returns.
					info = "正在合成第" + i + "轨道：" + Tracks[i].Name + "……";
					index = i;
					progress = i * 1.0f / total;
					inData.Add(Tracks[i].GetFloatData(0, maxData));
                }
            }
			index = total;
			progress = 1;
			info = "正在写入文件……";

			for (int i = 0; i < total2; i++)
            {
                // 每个轨道的数据相加
                for (int j = 0; j < inData.Count; j++)
                {
                    outData[i] += inData[j][i];
                }
            }
            PCM.WriteSteteoWAV(outData, samplesPerSec, VSEditor.BitPerSample, path);
        }

        private struct UuidSet
        {
            public List<string> uuids;
        }
    }
}
