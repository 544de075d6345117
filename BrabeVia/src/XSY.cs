using System.Collections.Generic;
using UnityEngine;

namespace BrabeVia
{
    public class XSY : DYN
    {
        /// <summary>
        /// Number of syllable boundaries in view that carry a sample; NoteTrackWaveRender.InitCUR
        /// counts it each time the cut markers are rebuilt.
        /// </summary>
        public static int needSampleCount;

        /// <summary>
        /// Prefab of the sample/symbol cell shown at each boundary while the lane is shown; the
        /// cells are pooled under the lane.
        /// </summary>
        public GameObject P_Sample;
        private List<Sample> Samples = new List<Sample>();

        protected override List<byte> Values => VSEditor.EditTrack.XSY;

        /// <summary>
        /// Switching the colour each call marks the graphic dirty so the mesh is rebuilt. The
        /// boundary cells are placed again too.
        /// </summary>
        public override void Draw()
        {
            DrawSamples();
            base.Draw();
        }

        /// <summary>
        /// One cell (sample left, symbol right, "-" for none) centred on each visible syllable
        /// boundary of the cut marks, at the top of the lane.
        /// </summary>
        private void DrawSamples()
        {
            int count = 0;
            if (isShow && VSEditor.EditTrack.Notes.Count > 0)
            {
                VSEditor.NoteTrackWaveRender.InitCUR();
                VSEditor.PianoWindow.SetSampleOptions();
                while (Samples.Count < needSampleCount)
                {
                    Samples.Add(Instantiate(P_Sample, transform).GetComponent<Sample>());
                }
                float pianoX = -VSEditor.PianoInterface.anchoredPosition.x;
                Rect rect = GetComponent<RectTransform>().rect;
                foreach (NoteTrackWaveRender.CURMove cur in NoteTrackWaveRender.CURLongs)
                {
                    if (cur.CURType != CURType.Self)
                    {
                        continue;
                    }
                    Sample sample = Samples[count++];
                    sample.Connect = cur;
                    sample.SampleText.text = cur.sample ?? "-";
                    sample.SymbolText.text = cur.symbol ?? "-";
                    RectTransform cell = sample.GetComponent<RectTransform>();
                    cell.anchoredPosition = new Vector2(cur.pos - pianoX, rect.yMax - cell.rect.height);
                    if (!sample.gameObject.activeSelf)
                    {
                        sample.gameObject.SetActive(true);
                    }
                }
            }
            for (int i = count; i < Samples.Count; i++)
            {
                Samples[i].gameObject.SetActive(false);
            }
        }
    }
}
