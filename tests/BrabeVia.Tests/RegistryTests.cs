/*
 * Checks that Registed maps ".ext" under the classes root to a "BrabeVia.ext" class whose open
 * command quotes the executable and "%1". The three calls share the keys and run in order: a
 * second call with the same path keeps the keys, and a call with another path rebuilds them.
 */
using Microsoft.Win32;
using Xunit;

namespace BrabeVia.Tests
{
    public class RegistryTests
    {
        [Fact]
        public void RegistedWritesKeepsAndRewritesTheAssociation()
        {
            string ext = "vspxtest";
            RegistryKey root = Microsoft.Win32.Registry.ClassesRoot;
            // False makes a missing key no error, so each run starts without keys left by earlier
            // runs.
            root.DeleteSubKeyTree("." + ext, false);
            root.DeleteSubKeyTree("BrabeVia." + ext, false);

            BrabeVia.Registry.Registry.Registed(ext, "/opt/a/BrabeVia.exe", "工程");
            Assert.Equal("BrabeVia." + ext, root.OpenSubKey("." + ext).GetValue(""));
            Assert.Equal("\"/opt/a/BrabeVia.exe\" \"%1\"", root.OpenSubKey("BrabeVia." + ext + "\\shell\\open\\command").GetValue(""));

            // A matching association is left alone: a value added by hand survives the second call.
            root.OpenSubKey("BrabeVia." + ext, true).SetValue("mark", "kept");
            BrabeVia.Registry.Registry.Registed(ext, "/opt/a/BrabeVia.exe", "工程");
            Assert.Equal("kept", root.OpenSubKey("BrabeVia." + ext).GetValue("mark"));

            // A moved executable rebuilds the keys.
            BrabeVia.Registry.Registry.Registed(ext, "/opt/b/BrabeVia.exe", "工程");
            // The hand-added value is gone, so the old class key's values did not survive the
            // rebuild.
            Assert.Null(root.OpenSubKey("BrabeVia." + ext).GetValue("mark"));
            Assert.Equal("\"/opt/b/BrabeVia.exe\" \"%1\"", root.OpenSubKey("BrabeVia." + ext + "\\shell\\open\\command").GetValue(""));
        }
    }
}
