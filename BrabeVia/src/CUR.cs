/*
 * Draws the control-point polylines of every syllable of the edited track's notes, covering head,
 * body and tail point lists. Unlike the other lanes, the geometry is built in PreDraw into the
 * cached list vs, and OnPopulateMesh only copies those quads, so the mesh shows what the last Draw
 * computed. Draw runs PreDraw, flips the colour so Unity rebuilds the mesh, and then redraws
 * NoteTrackWaveRender. PreDraw also asks NoteTrackWaveRender to set up its CUR data whenever that
 * render, XSY or this lane needs it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia
{
    public class CUR : MaskableGraphic
    {
        public VSEditor VSEditor;
        public Toggle Show;
        public Toggle Edit;

        /// <summary>
        /// Side of the square drawn at each control point, in line widths; halved into halfSide when the
        /// square is built.
        /// </summary>
        public static float size = 4;

        public Color Color;

        /// <summary>
        /// Quads built by PreDraw and kept until the next call clears them; OnPopulateMesh only
        /// reads them.
        /// </summary>
        private List<UIVertex[]> vs = new List<UIVertex[]>();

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

            // Nothing is recomputed here, so scrolling or resizing changes nothing on screen until
            // Draw runs again.
            for (int i = 0; i < vs.Count; i++)
            {
                vh.AddUIVertexQuad(vs[i]);
            }
        }

        private bool state;
        public void Draw()
        {
            // PreDraw fills vs first, so the rebuild that the colour flip triggers picks up the
            // new quads.
            PreDraw();
            color = state ? Color.white : Color.black;
            state = !state;
            // The wave render is redrawn along with the curve so the two stay in step.
            VSEditor.NoteTrackWaveRender.Draw();
        }

        public static float scrollSensitivity = 0.01f;

        private void PreDraw()
        {
            // Cleared before the visibility check, so a hidden lane ends up with an empty mesh.
            vs.Clear();

            // The CUR data is rebuilt whenever any of these views needs it, even when this curve
            // is hidden.
            if (VSEditor.NoteTrackWaveRender.isEdit || VSEditor.PianoWindow.XSY.isShow || VSEditor.PianoWindow.CUR.isShow)
            {
                VSEditor.NoteTrackWaveRender.InitCUR();
            }

            if (isShow)
            {
                float width = GetComponent<RectTransform>().rect.width;
                float height = GetComponent<RectTransform>().rect.height;
                
                float size;
                if (isEdit)
                {
                    // The backdrop is the first quad, so every later quad is drawn over it.
                    size = 2;
                    vs.Add(VSMath.GetQuad(0, width, 0, height, new Color(0, 0, 0, 0.25f)));
                }
                else
                {
                    size = 1;
                }

                // With no notes only the edit backdrop is drawn.
                if (VSEditor.EditTrack.Notes.Count == 0)
                {
                    return;
                }

                // Negating the content's anchored x gives the content-space x at the left edge,
                // which every vertex subtracts to become local.
                float pianoX = - VSEditor.PianoInterface.anchoredPosition.x;
                // Turned into a position here so the syllable x values can be compared with it
                // directly.
                float pianoMaxX = VSEditor.PianoX2Pos(pianoX + width);
                // The local size shadows the static field, which is reached as CUR.size: in edit
                // mode 2 × 4 / 2 gives halfSide 4, an 8-unit square, and otherwise 2, a 4-unit
                // square.
                float halfSide = size * CUR.size / 2;
                // Starts from the note at the left edge, so earlier notes are skipped.
                int i = VSEditor.EditTrack.GetLeftNote(VSEditor.PianoX2Pos(pianoX));
                for (; i < VSEditor.EditTrack.Notes.Count; i++)
                {
                    Note note = VSEditor.EditTrack.Notes[i];
                    // Syllables is a list of groups, and every syllable in every group is drawn.
                    for (int j = 0; j < note.Syllables.Count; j++)
                    {
                        for (int k = 0; k < note.Syllables[j].Count; k++)
                        {
                            Syllable syllable = note.Syllables[j][k];
                            // A list needs two points to form a segment, so shorter ones draw
                            // nothing. Head points are drawn before the right-edge test below,
                            // which looks only at the body points.
                            if (syllable.headPoints.Count > 1)
                            {
                                // x values come back as positions and go through Pos2PianoX, while
                                // y values are used directly as heights within the rect.
                                List<Vector2> normalized = VSMath.ToNormalized(syllable.headPoints, height);
                                float x = VSEditor.Pos2PianoX(normalized[0].x) - pianoX;
                                Vector2 last = new Vector2(x, normalized[0].y);
                                int l;
                                // Points between the first and last get a square handle; the end
                                // points get only line segments.
                                for (l = 1; l < syllable.headPoints.Count - 1; l++)
                                {
                                    x = VSEditor.Pos2PianoX(normalized[l].x) - pianoX;
                                    vs.Add(VSMath.GetQuad(x - halfSide, x + halfSide, normalized[l].y - halfSide, normalized[l].y + halfSide, Color));
                                    Vector2 curr = new Vector2(x, normalized[l].y);
                                    vs.Add(VSMath.GetQuad(last, curr, Color, size));
                                    last = curr;
                                }
                                // After the loop l is the last index: three points give a square
                                // at point 1 and segments 0 to 1 and 1 to 2, while two points skip
                                // the loop and give only segment 0 to 1.
                                x = VSEditor.Pos2PianoX(normalized[l].x) - pianoX;
                                vs.Add(VSMath.GetQuad(last, new Vector2(x, normalized[l].y), Color, size));
                            }
                            if (syllable.points.Count > 1)
                            {
                                // Notes are walked left to right, so once a syllable begins past
                                // the right edge nothing later can be visible and the whole pass
                                // stops.
                                if (syllable.points[0].x > pianoMaxX)
                                {
                                    // The return leaves PreDraw with the quads gathered so far;
                                    // Draw still flips the colour and redraws the wave render.
                                    return;
                                }

                                List<Vector2> normalized = VSMath.ToNormalized(syllable.points, height);
                                float x = VSEditor.Pos2PianoX(normalized[0].x) - pianoX;
                                Vector2 last = new Vector2(x, normalized[0].y);
                                int l;
                                for (l = 1; l < syllable.points.Count - 1; l++)
                                {
                                    x = VSEditor.Pos2PianoX(normalized[l].x) - pianoX;
                                    vs.Add(VSMath.GetQuad(x - halfSide, x + halfSide, normalized[l].y - halfSide, normalized[l].y + halfSide, Color));
                                    Vector2 curr = new Vector2(x, normalized[l].y);
                                    vs.Add(VSMath.GetQuad(last, curr, Color, size));
                                    last = curr;
                                }
                                x = VSEditor.Pos2PianoX(normalized[l].x) - pianoX;
                                vs.Add(VSMath.GetQuad(last, new Vector2(x, normalized[l].y), Color, size));
                            }
                            // Tail points are drawn the same way as head points, with no
                            // right-edge test.
                            if (syllable.tailPoints.Count > 1)
                            {
                                List<Vector2> normalized = VSMath.ToNormalized(syllable.tailPoints, height);
                                float x = VSEditor.Pos2PianoX(normalized[0].x) - pianoX;
                                Vector2 last = new Vector2(x, normalized[0].y);
                                int l;
                                for (l = 1; l < syllable.tailPoints.Count - 1; l++)
                                {
                                    x = VSEditor.Pos2PianoX(normalized[l].x) - pianoX;
                                    vs.Add(VSMath.GetQuad(x - halfSide, x + halfSide, normalized[l].y - halfSide, normalized[l].y + halfSide, Color));
                                    Vector2 curr = new Vector2(x, normalized[l].y);
                                    vs.Add(VSMath.GetQuad(last, curr, Color, size));
                                    last = curr;
                                }
                                x = VSEditor.Pos2PianoX(normalized[l].x) - pianoX;
                                vs.Add(VSMath.GetQuad(last, new Vector2(x, normalized[l].y), Color, size));
                            }
                        }
                    }
                }
            }
        }
    }
}
