using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia
{
    public class XSY : MaskableGraphic
    {
        public VSEditor VSEditor;
        public Toggle Show;
        public Toggle Edit;
        public Color Color;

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

        /// <summary>
        /// Public because CUR also rebuilds the cut markers while this curve is shown.
        /// </summary>
        public bool isShow
        {
            get
            {
                return Show.isOn;
            }
        }
        public bool isEdit
        {
            get
            {
                return Edit.isOn;
            }
        }

        private void Update()
        {

        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();

            if (isShow)
            {
                Rect rect = GetComponent<RectTransform>().rect;
                float width = rect.width;
                float height = rect.height;
                float pianoX = - VSEditor.PianoInterface.anchoredPosition.x;
                float pianoMaxX = pianoX + width;
                // Curve values are bytes, so 255 fills the full height.
                float r = height / 255;

                float size;
                if (isEdit)
                {
                    size = 2;
                    vh.AddUIVertexQuad(VSMath.GetQuad(0, width, 0, height, new Color(0, 0, 0, 0.25f)));
                }
                else
                {
                    size = 1;
                }

                // Sample points are drawn at a scale of 1 or more; below that each column is a bar
                // from the lowest to the highest value, so short peaks still show.
                if (VSEditor.PianoScaleX >= 1)
                {
                    int i0 = (int)VSEditor.PianoX2Pos(pianoX);
                    int i1 = (int)VSEditor.PianoX2Pos(pianoMaxX);
                    List<Vector2> points = new List<Vector2>();
                    for (int i = i0; i < i1; i++)
                    {
                        points.Add(new Vector2(VSEditor.Pos2PianoX(i) - pianoX, VSEditor.EditTrack.XSY[i] * r));
                    }
                    for (int i = 0; i < points.Count - 1; i++)
                    {
                        vh.AddUIVertexQuad(VSMath.GetQuad(points[i], points[i + 1], Color, size));
                    }
                }
                else
                {
                    float size2 = size / 2;
                    int i0 = (int)VSEditor.PianoX2Pos(pianoX);
                    int i1 = i0 + 1;
                    float x0 = pianoX;
                    byte min = VSEditor.EditTrack.XSY[i1];
                    byte max = min;
                    while (x0 < pianoMaxX - size)
                    {
                        // Steps back one sample so the bars overlap by one sample and leave no
                        // gaps.
                        i1--;
                        i0 = (int)VSEditor.PianoX2Pos(x0 + size);
                        min = VSEditor.EditTrack.XSY[i1];
                        max = min;
                        i1++;
                        while (i1 <= i0)
                        {
                            if (VSEditor.EditTrack.XSY[i1] < min)
                            {
                                min = VSEditor.EditTrack.XSY[i1];
                            }
                            if (VSEditor.EditTrack.XSY[i1] > max)
                            {
                                max = VSEditor.EditTrack.XSY[i1];
                            }
                            i1++;
                        }
                        vh.AddUIVertexQuad(VSMath.GetQuad(x0 - pianoX, x0 + size - pianoX, max * r + size2, min * r - size2, Color));
                        x0 += size;
                    }
                    // The last partial column takes the rest of the samples up to the right edge.
                    int i2 = (int)VSEditor.PianoX2Pos((int)pianoMaxX);
                    while (i1 <= i2)
                    {
                        if (VSEditor.EditTrack.XSY[i1] < min)
                        {
                            min = VSEditor.EditTrack.XSY[i1];
                        }
                        if (VSEditor.EditTrack.XSY[i1] > max)
                        {
                            max = VSEditor.EditTrack.XSY[i1];
                        }
                        i1++;
                    }
                    vh.AddUIVertexQuad(VSMath.GetQuad(x0 - pianoX, pianoMaxX - pianoX, max * r + size2, min * r - size2, Color));
                }
            }
        }
        private bool state;
        /// <summary>
        /// Switching the colour each call marks the graphic dirty so the mesh is rebuilt. The
        /// boundary cells are placed again too.
        /// </summary>
        public void Draw()
        {
            DrawSamples();
            color = state ? Color.white : Color.black;
            state = !state;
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
