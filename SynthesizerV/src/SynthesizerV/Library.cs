/*
 * Builds a library from a dynamic JSON object. The name and uuid are read as strings, seven
 * SVParameter fields are filled from the "parameters" entry, and each item of "notes" becomes an
 * SVNote. Both entries are turned into text and parsed again before use.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SynthesizerV
{
    public class Library
    {
        public string name;
        public string uuid;
        public SVParameter PitchDelta;
        public SVParameter VibratoEnv;
        public SVParameter Loudness;
        public SVParameter Tension;
        public SVParameter Breathiness;
        public SVParameter Voicing;
        public SVParameter Gender;
        public List<SVNote> Notes = new List<SVNote>();

        public Library(dynamic library)
        {
            name = library["name"].ToString();
            uuid = library["uuid"].ToString();
            
            /* Parameters */
            var parameters = JsonConvert.DeserializeObject(library["parameters"].ToString());
            
            // ReadParameter assigns through ref, so each call fills the named field in place with
            // the curve stored under that key.
            ReadParameter(ref PitchDelta, "pitchDelta");
            ReadParameter(ref VibratoEnv, "vibratoEnv");
            ReadParameter(ref Loudness, "loudness");
            ReadParameter(ref Tension, "tension");
            ReadParameter(ref Breathiness, "breathiness");
            ReadParameter(ref Voicing, "voicing");
            ReadParameter(ref Gender, "gender");

            /* Notes */
            var notes = JsonConvert.DeserializeObject(library["notes"].ToString());

            // notes comes from a dynamic parse, so Count and the indexer are bound at run time,
            // and the list keeps the JSON order.
            for (var i = 0; notes.Count > i; i++)
            {
                Notes.Add(new SVNote(notes[i]));
            }

            
            /* Functions */
            void ReadParameter(ref SVParameter parameter, string parameterName)
            {
                // The entry is converted back to JSON text and deserialized again, so SVParameter
                // gets a newly parsed object.
                parameter = new SVParameter(JsonConvert.DeserializeObject(parameters[parameterName].ToString()));
            }
        }
    }
}
