/*
 * Builds a Synthesizer V project as JSON text and writes it to a temp file. The project has a 3/4
 * meter, two tempos and a one-note library group. Its first track has a main group with a cubic
 * pitch curve and a reference to the library group; its second track has no notes. The test then
 * checks what OpenSVP reads back from that file.
 */
using System.IO;
using SynthesizerV;
using Xunit;

namespace BrabeVia.Tests
{
    public class SynthesizerVTests
    {
        /// <summary>
        /// A linear curve with no points, used for every parameter the test does not check.
        /// </summary>
        internal const string Curve = "{\"mode\":\"linear\",\"points\":[]}";
        internal static string Parameters(string pitch) =>
            "{\"pitchDelta\":" + pitch + ",\"vibratoEnv\":" + Curve + ",\"loudness\":" + Curve + ",\"tension\":" + Curve +
            ",\"breathiness\":" + Curve + ",\"voicing\":" + Curve + ",\"gender\":" + Curve + "}";
        /// <summary>
        /// Every note has the same duration, so the second note (onset 705600000) starts where the
        /// first ends.
        /// </summary>
        static string Note(long onset, string lyric, int pitch) =>
            "{\"onset\":" + onset + ",\"duration\":705600000,\"lyrics\":\"" + lyric + "\",\"phonemes\":\"\",\"pitch\":" + pitch +
            ",\"attributes\":{\"dF0Vbr\":0.5}}";

        [Fact]
        public void OpenSVPReadsTracksNotesGroupsAndCurves()
        {
            // The group's groupID "u1" equals the library group's uuid, which is how
            // groups[0].library resolves to "lib".
            string svp = "{\"time\":{\"meter\":[{\"index\":0,\"numerator\":3,\"denominator\":4}]," +
                "\"tempo\":[{\"position\":0,\"bpm\":120.0},{\"position\":2822400000,\"bpm\":90.5}]}," +
                "\"library\":[{\"name\":\"lib\",\"uuid\":\"u1\",\"parameters\":" + Parameters(Curve) + ",\"notes\":[" + Note(0, "la", 60) + "]}]," +
                "\"tracks\":[{\"name\":\"T1\",\"mixer\":{\"gainDecibel\":-3.0,\"pan\":0.5,\"mute\":false,\"solo\":true}," +
                "\"mainGroup\":{\"name\":\"main\",\"uuid\":\"m\",\"parameters\":" + Parameters("{\"mode\":\"cubic\",\"points\":[0,0.0,1470000,50.5]}") +
                ",\"notes\":[" + Note(0, "a", 60) + "," + Note(705600000, "i", 62) + "]}," +
                "\"groups\":[{\"groupID\":\"u1\",\"blickOffset\":1411200000,\"pitchOffset\":2}]}," +
                "{\"name\":\"Empty\",\"mixer\":{\"gainDecibel\":0,\"pan\":0,\"mute\":false,\"solo\":false}," +
                "\"mainGroup\":{\"name\":\"main\",\"uuid\":\"e\",\"parameters\":" + Parameters(Curve) + ",\"notes\":[]},\"groups\":[]}]}";
            string path = Path.GetTempFileName();
            File.WriteAllText(path, svp);

            SVP result = SVP.OpenSVP(path);

            Assert.NotNull(result);
            Assert.Equal(3, result.Beats[0].beatPerBar);
            Assert.Equal(90.5, result.Tempos[1].bpm);
            // Only one track is expected: the "Empty" track, with no notes and no groups, is not
            // read in.
            Assert.Single(result.Tracks);
            SVTrack track = result.Tracks[0];
            Assert.Equal("T1", track.name);
            Assert.True(track.mixer.solo);
            Assert.Equal(new[] { "a", "i" }, track.mainGroup.Notes.ConvertAll(n => n.lyrics));
            Assert.Equal(0.5, track.mainGroup.Notes[0].attributes.dF0Vbr);
            // The JSON gives only dF0Vbr, so this 5.5 comes from the reader's default.
            Assert.Equal(5.5, track.mainGroup.Notes[0].attributes.fF0Vbr);
            Assert.Equal(SVParameterMode.cubic, track.mainGroup.PitchDelta.mode);
            Assert.Equal(1470000, track.mainGroup.PitchDelta.points[1].x);
            Assert.Equal(50.5, track.mainGroup.PitchDelta.points[1].y);
            Assert.Single(track.groups);
            Assert.Equal("lib", track.groups[0].library.name);
            Assert.Equal(2, track.groups[0].pitchOffset);
        }
    }
}
