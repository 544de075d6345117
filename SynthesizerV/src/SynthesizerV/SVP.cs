/*
 * Loads a project stored as JSON into lists of meters, tempo marks, library groups and tracks.
 * OpenSVP reads the root's "time", "library" and "tracks" sections in that order. Track groups are
 * matched against the already-loaded library list by uuid. Any exception during loading makes it
 * return null instead of throwing.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace SynthesizerV
{
    public class SVP
    {
        public List<SVTempo> Tempos = new List<SVTempo>();
        public List<SVBeat> Beats = new List<SVBeat>();
        public List<Library> Librarys = new List<Library>();
        public List<SVTrack> Tracks = new List<SVTrack>();

        /// <summary>
        /// Being private, instances can only be created through OpenSVP.
        /// </summary>
        private SVP()
        {

        }

        public static SVP OpenSVP(string filePath)
        {
            try
            {
                var result = new SVP();
                dynamic oj = JsonConvert.DeserializeObject(File.ReadAllText(filePath));
                // Each section is turned back into text and parsed again, giving a dynamic JSON
                // token indexed by key or position.
                var svptime = JsonConvert.DeserializeObject(oj["time"].ToString());
                var svpmeter = JsonConvert.DeserializeObject(svptime["meter"].ToString());

                for (int i = 0; i < svpmeter.Count; i++)
                {
                    result.Beats.Add(new SVBeat((int)svpmeter[i]["index"], (int)svpmeter[i]["numerator"], (int)svpmeter[i]["denominator"]));
                }

                var svptempo = JsonConvert.DeserializeObject(svptime["tempo"].ToString());
                for (int i = 0; i < svptempo.Count; i++)
                {
                    result.Tempos.Add(new SVTempo((long)svptempo[i]["position"], (double)svptempo[i]["bpm"]));
                }

                var svplibrary = JsonConvert.DeserializeObject(oj["library"].ToString());
                for (int i = 0; i < svplibrary.Count; i++)
                {
                    // Libraries must be filled before tracks are read, because FindByUUID searches
                    // this list.
                    result.Librarys.Add(new Library(svplibrary[i]));
                }

                var svpTracks = JsonConvert.DeserializeObject(oj["tracks"].ToString());
                for (int i = 0; i < svpTracks.Count; i++)
                {
                    var svptr = new SVTrack(svpTracks[i]);

                    var svpgs = svpTracks[i]["groups"];
                    for (int k = 0; k < svpgs.Count; k++)
                    {
                        var g = svpgs[k];
                        // If groupID matches no library uuid, the group gets a null library.
                        svptr.groups.Add(new Group(result.FindByUUID(g["groupID"].ToString()), (long)g["blickOffset"], (int)g["pitchOffset"]));
                    }

                    // A track with zero main-group notes and zero groups is skipped, so Tracks can
                    // hold fewer entries than the file.
                    if (svptr.mainGroup.Notes.Count + svptr.groups.Count > 0)
                        result.Tracks.Add(svptr);
                }

                return result;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Linear scan returning the first library whose uuid equals the string exactly, or null if
        /// none match.
        /// </summary>
        private Library FindByUUID(string uuid)
        {
            foreach (Library library in Librarys)
            {
                if (library.uuid == uuid)
                {
                    return library;
                }
            }
            return null;
        }

        /// <summary>
        /// 11.0 / 2 is double division, so vibratoToRelease is 5.5 rather than 5.
        /// </summary>
        public static (double attackRatio, double frequency, double startPhase, double vibratoToRelease) DefaultTrill = (attackRatio: 0.25, frequency: 2, startPhase: 0, vibratoToRelease: 11.0 / 2);
    }
}
