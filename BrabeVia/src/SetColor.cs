using UnityEngine;

namespace BrabeVia
{
    /// <summary>
    /// Color picker callback: called with the current color on preview, confirm and cancel
    /// </summary>
    public delegate void SetColor(Color color);
}
