/*
 * Plain container for one syllable's symbol, next symbol, their sample names and three point
 * lists; the lists and sample strings start empty, not null.
 */
using System.Collections.Generic;

namespace BrabeVia
{
    public class SyllableInfo
    {
        public string symbol;
        public string nextSymbol;
        public List<UnityEngine.Vector2> points = new List<UnityEngine.Vector2>();
        public List<UnityEngine.Vector2> headPoints = new List<UnityEngine.Vector2>();
        public List<UnityEngine.Vector2> tailPoints = new List<UnityEngine.Vector2>();
        public string sample = "";
        public string nextSample = "";
    }
}
