// Stand-in for the OS file dialog: prints the dialog's title and filter and reads one path from
// standard input; an empty line or the end of input is Cancel (null).
using System;

namespace BrabeVia
{
    public static class FileHandle
    {
        public static string OpenFile(string title, Filter filter)
        {
            return Ask(title, filter.filter.Replace('\0', '|'));
        }

        public static string SaveFile(string title, string ext)
        {
            return SaveFile(title, null, ext);
        }

        public static string SaveFile(string title, string fileName, string ext)
        {
            return Ask(title, (fileName ?? "") + "|*." + ext);
        }

        static string Ask(string title, string filter)
        {
            Console.WriteLine("[FileHandle] " + title + " (" + filter + ")");
            string path = Console.In.ReadLine();
            return string.IsNullOrEmpty(path) ? null : path.Trim();
        }
    }
}
