using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia
{
    /// <summary>
    /// The wave search of a tool (VSDXTool's search region): a search field, the list of wave names
    /// under it, and the action that applies the name in the field. WaveName rows use it.
    /// </summary>
    public interface IWaveSearchTool
    {
        InputField SearchInput { get; }
        GameObject WaveListGameObject { get; }
        void OnEndSearch();
    }
}
