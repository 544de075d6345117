using System;
using System.Collections.Generic;
using System.IO;

namespace BrabeVia
{
    /// <summary>
    /// One command of an auto-marking batch file, run on the OTOConverter panel (LoadAuto).
    /// Batch file: UTF-8 text, one command per line, run from top to bottom:
    ///   DeletePrefix=text     strip text from the start of every symbol
    ///   DeleteSuffix=text     strip text from the end of every symbol
    ///   RemovePrefix=text     drop every entry whose symbol starts with text
    ///   RemoveSuffix=text     drop every entry whose symbol ends with text
    ///   RePlace=origin,current  replace the space-separated part origin by current (may be empty)
    ///   ConvertCV             pronunciation → "C V" through the dictionary
    ///   DeleteUseless         keep only "A B" entries whose parts are both in the dictionary
    ///   DeleteRepeat          keep the last of each repeated symbol
    /// Everything after '=' is the argument, taken as written (spaces count: "RemoveSuffix= "
    /// drops the end sounds "a "). A symbol never holds a ',' (the .vsdxmf is comma-separated),
    /// so ',' separates RePlace's two arguments. Blank lines do nothing; they stay in the list,
    /// so command index + 1 is its line number. An unknown command or a missing argument fails
    /// when the command runs (Do).
    /// </summary>
    public class AutoMarkerBatch
    {
        private string command;
        private string argument;

        private AutoMarkerBatch(string command, string argument)
        {
            this.command = command;
            this.argument = argument;
        }

        /// <summary>
        /// The commands of a batch file, one per line; null when the file cannot be read.
        /// </summary>
        public static List<AutoMarkerBatch> OpenAutoBatch(string path)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(path);
            }
            catch
            {
                return null;
            }
            List<AutoMarkerBatch> batch = new List<AutoMarkerBatch>();
            foreach (var line in lines)
            {
                if (line.Trim() == "")
                {
                    batch.Add(new AutoMarkerBatch("", null));
                    continue;
                }
                int equal = line.IndexOf('=');
                if (equal < 0)
                    batch.Add(new AutoMarkerBatch(line.Trim(), null));
                else
                    batch.Add(new AutoMarkerBatch(line.Substring(0, equal).Trim(), line.Substring(equal + 1)));
            }
            return batch;
        }

        public void Do(OTOConverter converter)
        {
            switch (command)
            {
                case "":
                    break;
                case "DeletePrefix":
                    converter.DeletePrefix(Argument);
                    break;
                case "DeleteSuffix":
                    converter.DeleteSuffix(Argument);
                    break;
                case "RemovePrefix":
                    converter.RemovePrefix(Argument);
                    break;
                case "RemoveSuffix":
                    converter.RemoveSuffix(Argument);
                    break;
                case "RePlace":
                    int comma = Argument.IndexOf(',');
                    if (comma < 0)
                        throw new FormatException("RePlace needs origin,current");
                    converter.RePlace(Argument.Substring(0, comma), Argument.Substring(comma + 1));
                    break;
                case "ConvertCV":
                    converter.ConvertCV();
                    break;
                case "DeleteUseless":
                    converter.DeleteUseless();
                    break;
                case "DeleteRepeat":
                    converter.DeleteRepeat();
                    break;
                default:
                    throw new FormatException("Unknown command: " + command);
            }
        }

        private string Argument
        {
            get
            {
                if (argument == null)
                    throw new FormatException(command + " needs an argument");
                return argument;
            }
        }
    }
}
