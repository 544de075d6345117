using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;
using static BrabeVia.Tests.EditorSession;

namespace BrabeVia.Tests
{
    /// <summary>
    /// The marker-file tool (VSDXMFTool with OTOConverter), the template tool (IndividualTool) and
    /// the singer-config tool (SRDXTool), each run through the host on files made in a temp folder.
    /// </summary>
    public class MarkerToolsTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "MarkerTools" + Guid.NewGuid().ToString("N"));

        public MarkerToolsTests()
        {
            Directory.CreateDirectory(dir);
            Application.RootPath = dir;
            // The dictionary: ka = k a, a = a, ki = k i, i = i.
            File.WriteAllText(P("test.lsd"), "ka\nk#a\na\n#a\nki\nk#i\ni\n#i\n");
        }

        public void Dispose()
        {
            Engine.Reset();
            Directory.Delete(dir, true);
        }

        string P(string name) => Path.Combine(dir, name);

        /// <summary>Runs a program on the lines (dialog paths and device events); returns what it printed.</summary>
        static string Run(string program, params string[] lines)
        {
            StringWriter output = new StringWriter();
            Player.Host.Run(program, 1, new StringReader(string.Join("\n", lines) + "\n"), output);
            return output.ToString();
        }

        static string Text(List<VSDXMF> list)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var v in list)
                sb.Append(v.Symbol).Append(',').Append(v.FileName).Append(',').Append(v.CP).Append(',').Append(v.PP).Append(',')
                    .Append(v.SP).Append(',').Append(v.EP).Append(',').Append(v.Overlap).Append('\n');
            return sb.ToString();
        }

        [Fact]
        public void MarkerFileSavedAsOtoIniAndOpenedAgainKeepsItsMarks()
        {
            List<VSDXMF> marks = new List<VSDXMF>
            {
                new VSDXMF("k a", "ka.wav", 10.5f, 60.25f, 80, 400.125f, 30),
                // Not in Shift-JIS: the oto.ini is UTF-8.
                new VSDXMF("啊", "a.wav", 5, 20, 40, 300, 2.5f),
            };
            VSDXMF.WriteVSDXMF(marks, P("in.vsdxmf"));
            string output = Run("vsdxmftool", P("test.lsd"), P("in.vsdxmf"),
                "click VSDXMFTool/ShowConverter", "click OTOConverter/SaveToOTO", P("oto.ini"),
                "click VSDXMFTool/OpenMarkFile", P("oto.ini"),
                "click VSDXMFTool/ShowConverter", "click OTOConverter/SaveToVSDXMF", P("back.vsdxmf"));
            Assert.DoesNotContain("Exception", output);
            Assert.Equal("ka.wav=k a,10.5,69.5,-389.625,49.75,19.5\r\na.wav=啊,5,35,-295,15,-2.5\r\n", File.ReadAllText(P("oto.ini")));
            Assert.Equal(Text(marks), Text(VSDXMF.ReadVSDXMF(P("back.vsdxmf"))));

            // Where the culture writes "0,5" the file still holds "10.5" and reads back the same marks.
            InCulture("de-DE", () =>
            {
                VSDXMF.WriteVSDXMF(marks, P("de.vsdxmf"));
                Assert.StartsWith("k a,ka.wav,10.5,60.25,80,400.125,30\r\n", File.ReadAllText(P("de.vsdxmf")));
                Assert.Equal(Text(marks), Text(VSDXMF.ReadVSDXMF(P("de.vsdxmf"))));
            });
        }

        [Fact]
        public void AutoBatchCleansTheListAndImportsItIntoTheMarkerFile()
        {
            File.WriteAllText(P("in.vsdxmf"), "ka,ka.wav,1,2,3,4,5\r\n_ka,ka.wav,1,2,3,4,5\r\nk a,ka.wav,6,7,8,9,10\r\nki,ki.wav,1,2,3,4,5\r\na,a.wav,1,2,3,4,5\r\n");
            // Line 4 is an unknown command: the rest of the batch is not run.
            File.WriteAllText(P("auto.ini"), "RemovePrefix=_\nConvertCV\nDeleteRepeat\nBogus\nDeleteUseless\n");
            File.WriteAllText(P("useless.ini"), "DeleteUseless\nRePlace=i,a\n");
            string output = Run("vsdxmftool", P("test.lsd"), P("in.vsdxmf"), "click VSDXMFTool/ShowConverter",
                "click OTOConverter/LoadAuto", P("auto.ini"), "click OTOConverter/SaveToVSDXMF", P("step.vsdxmf"),
                "click OTOConverter/LoadAuto", P("useless.ini"), "click OTOConverter/ImportToVSDXMF");
            Assert.DoesNotContain("Exception", output);
            Assert.Contains("第4行命令出错!", Engine.Find("OTOConverter/Message").GetComponent<UnityEngine.UI.Text>().text);
            // ka → k a, then the earlier of the two "k a" goes; "a" has no consonant and stays until DeleteUseless.
            Assert.Equal("k a,ka.wav,6,7,8,9,10\nk i,ki.wav,1,2,3,4,5\na,a.wav,1,2,3,4,5\n", Text(VSDXMF.ReadVSDXMF(P("step.vsdxmf"))));
            // The import overwrites the opened file.
            Assert.Equal("k a,ka.wav,6,7,8,9,10\nk a,ki.wav,1,2,3,4,5\n", Text(VSDXMF.ReadVSDXMF(P("in.vsdxmf"))));
        }

        [Fact]
        public void TemplateFromDictionaryTakesTheImportedOtoEntries()
        {
            File.WriteAllText(P("oto.ini"), "ka.wav=ka,10,70,-390,50,20\r\nka.wav=a ka,12,70,-390,50,20\r\nka.wav=zz,1,2,-3,4,5\r\n");
            string output = Run("individualtool", P("test.lsd"),
                "click IndividualTool/Import", P("oto.ini"), "click IndividualTool/Save", P("out.vsdxmf"));
            Assert.DoesNotContain("Exception", output);
            List<VSDXMF> template = VSDXMF.ReadVSDXMF(P("out.vsdxmf"));
            // 4 pronunciations: 4 leading, 16 connections (aliases of the leading ones), 4 trailing.
            Assert.Equal(24, template.Count);
            Assert.Equal(" ka,ka.wav,10,60,80,400,30\n a,a.wav,0,0,0,0,0\n", Text(template.GetRange(0, 2)));
            Assert.Equal("ka ka,# ka,0,0,0,0,0\na ka,ka.wav,12,62,82,402,32\nki ka,# ka,0,0,0,0,0\n", Text(template.GetRange(4, 3)));
            Assert.Equal("ka ,ka.wav,0,0,0,0,0\n", Text(template.GetRange(20, 1)));
            Assert.DoesNotContain(template, v => v.Symbol == "zz");
        }

        [Fact]
        public void SingerConfigSavedBySRDXToolIsReadBySinger()
        {
            string singer = Path.Combine(dir, "Singer");
            Directory.CreateDirectory(singer);
            File.Copy(P("test.lsd"), Path.Combine(singer, "test.lsd"));
            foreach (string sample in new[] { "s1", "s2" })
                using (BinaryWriter bw = new BinaryWriter(File.Create(Path.Combine(singer, sample + ".vsdxindex")), Encoding.UTF8))
                {
                    bw.Write("k a");
                    foreach (int i in new[] { 0, 0, 0, 44100 })
                        bw.Write(i);
                    for (int i = 0; i < 5; i++)
                        bw.Write(0.01f * i);
                }
            string srdx = Path.Combine(singer, "singer.srdx");
            Run("srdxtool", srdx, "click SRDXTool/Pitchs/P_PitchSample(Clone)");
            SRDXTool tool = Engine.Find("SRDXTool").GetComponent<SRDXTool>();
            Assert.Equal(new List<string> { "s1", "s2" }, tool.Samples);
            // C0 (clicked) and C4 (ctrl) get s2; then G8 alone gets s1.
            Do("hold LeftControl", "click SRDXTool/Pitchs/P_PitchSample(Clone)#48", "release LeftControl",
                "click SRDXTool/Pitchs/P_PitchSample(Clone) right", "type SRDXTool/DropList/SampleName s2",
                "click SRDXTool/Pitchs/P_PitchSample(Clone)#103", "click SRDXTool/Pitchs/P_PitchSample(Clone) right", "type SRDXTool/DropList/SampleName s1");
            Assert.Equal(new List<PitchSample> { tool.Pitchs[103] }, tool.SelectPitchSample);
            Do("click SRDXTool/Save", srdx);
            Assert.Equal("C0=s2\r\nC4=s2\r\nG8=s1\r\n", File.ReadAllText(srdx));
            Singer read = new Singer(singer);
            // Pitches without a sample take the nearest configured one.
            Assert.Equal("s2", read.GetSymbolIndex((Pitch)75, "k a").sample);
            Assert.Equal("s1", read.GetSymbolIndex((Pitch)76, "k a").sample);
        }
    }
}
