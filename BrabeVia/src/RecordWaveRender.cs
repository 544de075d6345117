using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia
{
    /// <summary>
    /// Layer for recorded audio over the piano roll. Nothing records yet, so its mesh stays empty.
    /// </summary>
    public class RecordWaveRender : MaskableGraphic
    {
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }

        private bool state;
        /// <summary>
        /// Flips the colour so the graphic is marked dirty and the mesh is rebuilt.
        /// </summary>
        public void Draw()
        {
            color = state ? Color.white : Color.black;
            state = !state;
        }
    }
}
