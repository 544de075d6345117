using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using BrabeVia;

namespace UTAU
{
    /// <summary>
    /// One line of an UTAU oto.ini: <c>wav=alias,offset,consonant,cutoff,preutterance,overlap</c>,
    /// all in milliseconds. Offset is the blank at the start; consonant, preutterance and overlap
    /// are measured from offset (overlap may be negative); a negative cutoff is the length from
    /// offset, a positive one the blank at the end of the wav.
    /// The static methods read and write oto.ini and convert to and from VSDXMF:
    /// CP = offset, Overlap = offset+overlap, PP = offset+preutterance, SP = offset+consonant,
    /// EP = offset-cutoff when cutoff &lt; 0, else wav length - cutoff.
    /// </summary>
    public class OTO
    {
        public string FileName;
        public string Alias;
        public float Offset;
        public float Consonant;
        public float Cutoff;
        public float Preutterance;
        public float Overlap;

        public OTO(string fileName, string alias, float offset, float consonant, float cutoff, float preutterance, float overlap)
        {
            FileName = fileName;
            Alias = alias;
            Offset = offset;
            Consonant = consonant;
            Cutoff = cutoff;
            Preutterance = preutterance;
            Overlap = overlap;
        }

        /// <summary>
        /// Reads the entries of an oto.ini and adds each wav name it uses to samples (once, in
        /// order of first use). The text is read as UTF-8, or as Shift-JIS (code page 932) when
        /// it is not valid UTF-8. Blank and malformed lines are skipped; missing numbers are 0.
        /// Returns null when the file cannot be read.
        /// </summary>
        public static List<OTO> ReadOTO(string iniPath, List<string> samples)
        {
            string text;
            try
            {
                text = Decode(File.ReadAllBytes(iniPath));
            }
            catch
            {
                return null;
            }
            List<OTO> otos = new List<OTO>();
            foreach (var line in text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None))
            {
                int equal = line.IndexOf('=');
                if (equal <= 0)
                    continue;
                string fileName = line.Substring(0, equal);
                string[] parts = line.Substring(equal + 1).Split(',');
                float[] values = new float[5];
                bool ok = true;
                for (int i = 0; i < 5 && i + 1 < parts.Length; i++)
                {
                    if (parts[i + 1].Trim() == "")
                        continue;
                    if (!float.TryParse(parts[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                        ok = false;
                }
                if (!ok)
                    continue;
                // An empty alias means the wav name without its extension, as in UTAU.
                string alias = parts[0] == "" ? Path.GetFileNameWithoutExtension(fileName) : parts[0];
                otos.Add(new OTO(fileName, alias, values[0], values[1], values[2], values[3], values[4]));
                if (!samples.Contains(fileName))
                    samples.Add(fileName);
            }
            return otos;
        }

        static string Decode(byte[] bytes)
        {
            try
            {
                string text = new UTF8Encoding(false, true).GetString(bytes);
                return text.Length > 0 && text[0] == '\uFEFF' ? text.Substring(1) : text;
            }
            catch (DecoderFallbackException)
            {
                return Encoding.GetEncoding(932).GetString(bytes);
            }
        }

        /// <summary>
        /// Converts oto entries to markers. The wav lengths (needed for a positive cutoff) are
        /// read once for each name in samples from the folder dir; an entry whose wav cannot be
        /// read gets EP = SP, which the marker checks then report.
        /// </summary>
        public static List<VSDXMF> OTO2VSDXMF(string dir, List<OTO> otos, List<string> samples)
        {
            Dictionary<string, float> lengths = new Dictionary<string, float>();
            foreach (var sample in samples)
            {
                try
                {
                    lengths[sample] = PCM.GetTime(Path.Combine(dir, sample)) * 1000;
                }
                catch
                {
                }
            }
            List<VSDXMF> vsdxmfs = new List<VSDXMF>();
            foreach (var oto in otos)
            {
                float cp = oto.Offset;
                float sp = oto.Offset + oto.Consonant;
                float ep;
                if (oto.Cutoff < 0)
                    ep = oto.Offset - oto.Cutoff;
                else if (lengths.ContainsKey(oto.FileName))
                    ep = lengths[oto.FileName] - oto.Cutoff;
                else
                    ep = sp;
                vsdxmfs.Add(new VSDXMF(oto.Alias, oto.FileName, cp, oto.Offset + oto.Preutterance, sp, ep, oto.Offset + oto.Overlap));
            }
            return vsdxmfs;
        }

        /// <summary>
        /// Converts markers to oto entries, with the cutoff written as a negative length so that
        /// no wav needs reading. A marker whose file name is "#SYM" (an alias of entry SYM) takes
        /// the wav and marks of the entry it leads to; one that leads nowhere is left out.
        /// </summary>
        public static List<OTO> VSDXMF2OTO(List<VSDXMF> vsdxmfs)
        {
            List<OTO> otos = new List<OTO>();
            foreach (var vsdxmf in vsdxmfs)
            {
                VSDXMF data = vsdxmf;
                // Follows the alias chain; more steps than entries means a loop.
                for (int step = 0; data != null && data.FileName.Length > 0 && data.FileName[0] == '#'; step++)
                {
                    string symbol = data.FileName.Substring(1);
                    data = step < vsdxmfs.Count ? vsdxmfs.Find(v => v.Symbol == symbol) : null;
                }
                if (data == null)
                    continue;
                otos.Add(new OTO(data.FileName, vsdxmf.Symbol, data.CP, data.SP - data.CP, -(data.EP - data.CP), data.PP - data.CP, data.Overlap - data.CP));
            }
            return otos;
        }

        /// <summary>
        /// Writes the entries as oto.ini lines (CRLF, numbers with '.' as decimal point). The file
        /// is Shift-JIS, as UTAU reads it, when every line can be written in it; otherwise UTF-8.
        /// </summary>
        public static void WriteOTO(List<OTO> otos, string path)
        {
            StringBuilder text = new StringBuilder();
            foreach (var oto in otos)
            {
                text.Append(oto.FileName).Append('=').Append(oto.Alias).Append(',')
                    .Append(Number(oto.Offset)).Append(',')
                    .Append(Number(oto.Consonant)).Append(',')
                    .Append(Number(oto.Cutoff)).Append(',')
                    .Append(Number(oto.Preutterance)).Append(',')
                    .Append(Number(oto.Overlap)).Append("\r\n");
            }
            byte[] bytes = null;
            try
            {
                Encoding shiftJIS = Encoding.GetEncoding(932, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);
                bytes = shiftJIS.GetBytes(text.ToString());
                // Mono writes '?' for a character that Shift-JIS lacks instead of failing.
                if (shiftJIS.GetString(bytes) != text.ToString())
                    bytes = null;
            }
            catch
            {
            }
            if (bytes == null)
                bytes = new UTF8Encoding(false).GetBytes(text.ToString());
            File.WriteAllBytes(path, bytes);
        }

        static string Number(float value)
        {
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }
    }
}
