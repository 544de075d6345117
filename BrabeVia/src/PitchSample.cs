/*
 * Makes one row of the pitch-sample list selectable with the mouse and shows whether a sample name
 * is assigned to it. Each row keeps its own selected flag and mirrors it into
 * SRDXTool.SelectPitchSample, the shared list of selected rows. Static IsDown and DownIndex hold a
 * drag that began with a left press, so entering other rows extends a range. Rows are found by
 * their index in SRDXTool.Pitchs, so ranges follow that list's order. A right press moves
 * SRDXTool.DropList to the mouse and shows SampleName.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BrabeVia //名称空间：BrabeVia
{
    public class PitchSample : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerUpHandler
    {

        /// <summary>
        /// Static tool shared by every row; it must be assigned before any pointer event reaches a
        /// row.
        /// </summary>
        public static SRDXTool SRDXTool;
        /// <summary>
        /// Drag state shared by all rows: set on a left press, read by every row the pointer
        /// enters, cleared on release.
        /// </summary>
        static bool IsDown = false;
        static int DownIndex;
        /// <summary>
        /// Grey fill for selected rows; Color is the fill a row returns to when it is deselected.
        /// </summary>
        static Color SelectColor = new Color(0.5f, 0.5f, 0.5f, 1);
        Color Color = Color.white;
        bool isFinished;
        bool isSelected;
        /// <summary>
        /// The setter acts only on a real change, so a row is never added to SelectPitchSample
        /// twice or removed when it is absent.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    if (value)
                    {
                        GetComponent<Image>().color = SelectColor;
                        SRDXTool.SelectPitchSample.Add(this);
                    }
                    else
                    {
                        GetComponent<Image>().color = Color;
                        SRDXTool.SelectPitchSample.Remove(this);
                    }
                    isSelected = value;
                }
            }
        }
        /// <summary>
        /// Ctrl plus a left press toggles this row alone; a plain left press clears the selection
        /// and selects only this row. Either way the row becomes the drag anchor.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                if (SRDXTool.Ctrl)
                {
                    IsSelected = !IsSelected;
                }
                else
                {
                    // The loop runs backwards because each deselection removes that row from the
                    // list being walked.
                    for (int i = SRDXTool.SelectPitchSample.Count - 1; i >= 0; i--)
                    {
                        SRDXTool.SelectPitchSample[i].IsSelected = false;
                    }
                    IsSelected = true;
                }
                DownIndex = SRDXTool.Pitchs.IndexOf(this);
                IsDown = true;
            }
            else if (eventData.button == PointerEventData.InputButton.Right)
            {
                SRDXTool.DropList.position = Input.mousePosition;
                SRDXTool.SampleName.Show();
            }

        }
        /// <summary>
        /// While dragging, the rows between the anchor and this row are selected. Example: press on
        /// row 2, enter row 5, and rows 2 to 5 are selected. Ctrl adds them to the existing
        /// selection; without it all other rows are deselected.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {

            if (IsDown)
            {
                int index = SRDXTool.Pitchs.IndexOf(this);
                int max = Math.Max(index, DownIndex);
                int min = Math.Min(index, DownIndex);
                if (SRDXTool.Ctrl)
                {
                    for (int i = min; i <= max; i++)
                    {
                        SRDXTool.Pitchs[i].IsSelected = true;
                    }
                }
                else
                {
                    for (int i = 0; i < SRDXTool.Pitchs.Count; i++)
                    {
                        if (i >= min && i <= max)
                        {
                            SRDXTool.Pitchs[i].IsSelected = true;
                        }
                        else SRDXTool.Pitchs[i].IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Unity sends the release to the row that got the press, so the drag ends even when the
        /// button is let go over another row.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            IsDown = false;
        }

        void Start()
        {

        }
        void Update()
        {

        }
        /// <summary>
        /// An empty name marks the row as unassigned and draws it white. Any other name marks it
        /// assigned and draws it black; a selected row keeps its selection colour. The stored Color
        /// is the colour the row returns to when deselected.
        /// </summary>
        public void SetSample(string samplename)
        {
            if (samplename == "")
            {
                isFinished = false;
                Color = Color.white;
                GetComponent<Image>().color = isSelected ? SelectColor : Color;
                transform.Find("Pitch").GetComponent<Text>().color = Color.black;
                transform.Find("Sample").GetComponent<Text>().color = Color.black;
            }
            else
            {
                isFinished = true;
                Color = Color.black;
                GetComponent<Image>().color = isSelected ? SelectColor : Color;
                transform.Find("Pitch").GetComponent<Text>().color = Color.white;
                transform.Find("Sample").GetComponent<Text>().color = Color.white;
            }
            transform.Find("Sample").GetComponent<Text>().text = samplename;
        }
    }
}
