/*
 * Replaces each backslash-u escape with four hex digits by the character of that code, leaving
 * other text unchanged.
 */
using System.Globalization;

namespace Unicode
{
    public static class UnicodeConverter
    {
        public static string ToUTF8(this string data)
        {
            string build = "";
            int lastChar = 0;
            for (int i = 0; i < data.Length; i++)
            {
                if(data[i] == '\\')
                {
                    // Skipping past the character after a backslash stops an escaped backslash
                    // from starting an escape.
                    i++;
                    if(i != data.Length)
                    {
                        if(data[i] == 'u')
                        {
                            if(i + 4 < data.Length)
                            {
                                build += data.Substring(lastChar, i - 1 - lastChar);
                                // Non-hex digits make int.Parse throw.
                                build += ((char)int.Parse(data.Substring(i + 1, 4), NumberStyles.HexNumber)).ToString();
                                lastChar = i + 5;
                            }
                        }
                    }
                }
            }
            // Appends the text after the last escape, or the whole input if none matched.
            build += data.Substring(lastChar, data.Length - lastChar);
            return build;
        }
    }
}
