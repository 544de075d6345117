/*
 * Loads a pronunciation dictionary from a text file into a map from pronunciation to a symbol
 * line, and derives symbol lists and adjacent-symbol pairs from it. OpenLSD parses the file and
 * fills the map through Add, which also collects each distinct symbol. The query methods split
 * symbol lines on spaces and '#' into ordered parts.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BrabeVia
{
    public class LSD
    {
        private LSD() { }
        public List<string> Symbols = new List<string>();
        private Dictionary<string, string> Pronunciation2Symbol = new Dictionary<string, string>();
        /// <summary>
        /// A repeated pronunciation replaces the earlier mapping, but the symbols of the replaced
        /// line stay in Symbols. That list only grows, in first-seen order.
        /// </summary>
        private void Add(string pronunciation, string syllable)
        {
            if (Pronunciation2Symbol.ContainsKey(pronunciation))
            {
                Pronunciation2Symbol.Remove(pronunciation);
            }
            Pronunciation2Symbol.Add(pronunciation, syllable);
            foreach (var item in GetSymbolInTurn(syllable))
            {
                if (!Symbols.Contains(item))
                {
                    Symbols.Add(item);
                }
            }
        }
        /// <summary>
        /// A null path, or any exception while reading, yields an empty dictionary without the
        /// trailing empty symbol.
        /// </summary>
        public static LSD OpenLSD(string filePath)
        {
            if(filePath == null)
            {
                return new LSD();
            }
            try
            {
                LSD lsd = new LSD();
                string[] lines = File.ReadAllLines(filePath);
                int l = lines.Length;
                int p = 0;
                bool inComment = false;
                string pin = null;
                // Non-blank lines outside ### blocks alternate: one is a pronunciation and the
                // next is its symbol line. A symbol line without '#' stops parsing but keeps the
                // pairs read so far. A pronunciation whose symbol line never comes is ignored.
                while (true)
                {
                    if (p >= l)
                    {
                        break;
                    }
                    else if (lines[p] == "")
                    {
                        p++;
                    }
                    else if (lines[p] == "###")
                    {
                        inComment = !inComment;
                        p++;
                    }
                    else if (inComment)
                    {
                        p++;
                    }
                    else if (pin == null)
                    {
                        pin = lines[p];
                        p++;
                    }
                    else
                    {
                        if (!lines[p].Contains("#"))
                        {
                            break;
                        }
                        lsd.Add(pin, lines[p]);
                        pin = null;
                        p++;
                    }
                }
                // One empty symbol is appended after a successful parse.
                lsd.Symbols.Add("");
                return lsd;
            }
            catch
            {
                return new LSD();
            }
        }
        private readonly static char[] SplitChars = { ' ', '#' };
        /// <summary>
        /// Example: '#a b' gives [a, b]. Empty pieces from leading or repeated separators are
        /// dropped.
        /// </summary>
        private static List<string> GetSymbolInTurn(string syllable)
        {
            List<string> strings = new List<string>();
            foreach (var item in syllable.Split(SplitChars))
            {
                if (item != "")
                {
                    strings.Add(item);
                }
            }
            return strings;
        }
        /// <summary>
        /// Each piece of the pronunciation is mapped to its symbol line and split into parts. The
        /// pairs then run from an empty start, through each neighbouring pair, to an empty end:
        /// parts [x, y] give ['', x], [x, y] and [y, '']. If there are no parts at all, strings[0]
        /// throws.
        /// </summary>
        public List<string[]> GetSymbolConnects(string pronunciation,char[] separator)
        {
            List<string> strings = new List<string>();
            foreach (var item in pronunciation.Split(separator))
            {
                if (item != "")
                {
                    strings.AddRange(GetSymbolInTurn(GetSymbol(item)));
                }
            }
            var connects = new List<string[]>();
            connects.Add(new string[] { "", strings[0] });
            for (int i = 0; i < strings.Count - 1; i++)
            {
                connects.Add(new string[] { strings[i], strings[i + 1] });
            }
            connects.Add(new string[] { strings[strings.Count - 1], "" });
            return connects;
        }
        /// <summary>
        /// String form of the same pairs, joined with a space: [x, y] gives ' x', 'x y' and 'y '.
        /// </summary>
        private List<string> GetSymbolConnects(List<string> symbols)
        {
            List<string> strings = new List<string>();
            strings.Add(" " + symbols[0]);
            for (int j = 0; j < symbols.Count - 1; j++)
            {
                strings.Add(symbols[j] + " " + symbols[j + 1]);
            }
            strings.Add(symbols[symbols.Count - 1] + " ");
            return strings;
        }
        /// <summary>
        /// An unknown pronunciation becomes its own symbol. Without '#' one is prefixed, so
        /// splitting yields the pronunciation itself as the only part.
        /// </summary>
        public string GetSymbol(string pronunciation)
        {
            if (Pronunciation2Symbol.ContainsKey(pronunciation))
            {
                return Pronunciation2Symbol[pronunciation];
            }
            else if (pronunciation.Contains("#"))
            {
                return pronunciation;
            }
            else
            {
                return "#" + pronunciation;
            }
        }
        /// <summary>
        /// Collects, without duplicates, every in-word pair of every entry. It then adds every
        /// pairing of any entry's last symbol with any entry's first symbol, ordered by end symbol.
        /// The duplicate checks are linear scans of result.
        /// </summary>
        public List<string> NecessarySymbolConnects()
        {
            List<string> result = new List<string>();
            List<List<string>> symbols = new List<List<string>>();
            foreach (var item in Pronunciation2Symbol)
            {
                List<string> parts = GetSymbolInTurn(item.Value);
                symbols.Add(parts);
                foreach (var connect in GetSymbolConnects(parts))
                {
                    if (!result.Contains(connect))
                    {
                        result.Add(connect);
                    }
                }
            }

            List<string> starts = new List<string>();
            List<string> ends = new List<string>();
            foreach (var item in symbols)
            {
                if (!starts.Contains(item[0]))
                {
                    starts.Add(item[0]);
                }
                if (!ends.Contains(item[item.Count - 1]))
                {
                    ends.Add(item[item.Count - 1]);
                }
            }

            foreach (var item in ends)
            {
                foreach (var item2 in starts)
                {
                    var connect = item + " " + item2;
                    if (!result.Contains(connect))
                    {
                        result.Add(connect);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Returns a new list of the keys on each call, in the dictionary's enumeration order.
        /// </summary>
        public List<string> Pronunciations
        {
            get
            {
                List<string> list = new List<string>();
                foreach (var item in Pronunciation2Symbol)
                {
                    list.Add(item.Key);
                }
                return list;
            }
        }
        /// <summary>
        /// Returns CHN only when the key "xie" is present, and JPN otherwise.
        /// </summary>
        public Language GetLanguage()
        {
            if (Pronunciation2Symbol.ContainsKey("xie"))
            {
                return Language.CHN;
            }
            else
            {
                return Language.JPN;
            }
        }
    }
}
