using System;
using System.Collections.Generic;

namespace SynthesizerV
{
    /// <summary>
    /// One parameter curve of a note group: the interpolation mode and its points, read from
    /// {"mode": "...", "points": [x0, y0, x1, y1, ...]}.
    /// </summary>
    public class SVParameter
    {
        public SVParameterMode mode;
        public List<SVPoint> points = new List<SVPoint>();

        public SVParameter(dynamic parameter)
        {
            mode = (SVParameterMode)Enum.Parse(typeof(SVParameterMode), parameter["mode"].ToString());
            var values = parameter["points"];
            for (int i = 0; i + 1 < values.Count; i += 2)
            {
                points.Add(new SVPoint((long)values[i], (double)values[i + 1]));
            }
        }
    }
}
