/*
 * Shows a progress panel while a background thread runs. Show stores the callbacks, starts the
 * thread and activates the panel; each frame Update polls the callbacks for label, count and bar
 * fill. When the thread ends, Update hides the panel and calls End; OnStop calls Stop and aborts
 * the thread.
 */
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace BrabeVia {
    public class ProgressWindow : MonoBehaviour {
        public Text Info;
        public Text Value;
        public RectTransform Fill;
        public RectTransform Area;
        public delegate float GetIndex();
        public delegate string GetText();
        GetIndex Index;
        GetIndex Total;
        GetIndex Progress;

        System.Action Stop;
        System.Action End;
        GetText Text;
        Thread Worker;

        void Start() {
        }

        void Update() {
            float v = Index();
            float t = Total();
            Info.text = Text();
            Value.text = "" + v + " / " + t;
            // The fill's right anchor sits at the Progress fraction of its parent, and a zero
            // sizeDelta makes the rect match its anchors exactly.
            Fill.anchorMax = new Vector2(Progress(), 1);
            Fill.sizeDelta = Vector2.zero;
            if (!Worker.IsAlive) {
                gameObject.SetActive(false);
                End();
            }
        }

        public void OnStop() {
            Stop();
            Worker.Abort();
        }
        public void Show(Thread worker, GetText text,GetIndex index, GetIndex total, GetIndex progress, System.Action stop, System.Action end) {
            Worker = worker;
            Text = text;
            Index = index;
            Total = total;
            Progress = progress;
            Stop = stop;
            End = end;
            Worker.Start();
            // Activation comes last so Update, which calls every callback unguarded, only runs
            // once they are all assigned.
            gameObject.SetActive(true);
        }
    }
}
