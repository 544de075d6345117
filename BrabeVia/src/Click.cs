/*
 * Turns pointer presses on a UI element into per-button UnityEvents. Each press fires that
 * button's click event. It also fires the double-click event when the same button was pressed less
 * than 0.5 seconds of real time earlier. Left, right and middle each keep their own last-press
 * time, so the buttons never pair with one another. Start hooks empty private handlers onto all
 * six events.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BrabeVia;

public class Click : MonoBehaviour, IPointerDownHandler
{
    /// <summary>
    /// Starting at minus the window means the first press is never a double-click:
    /// realtimeSinceStartup is at least 0, so the difference is at least 0.5, which is not below
    /// 0.5.
    /// </summary>
    private float LastLeftClickTime = -DoubleClickTime;
    private float LastRightClickTime = -DoubleClickTime;
    private float LastMiddleClickTime = -DoubleClickTime;

    /// <summary>
    /// Static, so its initializer has run before the instance fields above copy its negation.
    /// </summary>
    private static float DoubleClickTime = 0.5f;
    public UnityEngine.Events.UnityEvent leftClick;
    public UnityEngine.Events.UnityEvent middleClick;
    public UnityEngine.Events.UnityEvent rightClick;
    public UnityEngine.Events.UnityEvent leftDoubleClick;
    public UnityEngine.Events.UnityEvent rightDoubleClick;
    public UnityEngine.Events.UnityEvent middleDoubleClick;
    // Use this for initialization
    void Start()
    {
        this.leftClick.AddListener(ButtonLeftClick);
        this.rightClick.AddListener(ButtonRightClick);
        this.middleClick.AddListener(ButtonMiddleClick);
        this.leftDoubleClick.AddListener(LeftDoubleClick);
        this.rightDoubleClick.AddListener(RightDoubleClick);
        this.middleDoubleClick.AddListener(MiddleDoubleClick);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            this.leftClick.Invoke();
            // Presses at 2.0 s and 2.3 s differ by 0.3, which is under 0.5, so the second press
            // fires both the click and the double-click events.
            if (Time.realtimeSinceStartup - LastLeftClickTime < DoubleClickTime)
            {
                this.leftDoubleClick.Invoke();
            }

            // Updated after the check on every press, so a third press at 2.6 s is again 0.3 after
            // the last one and fires another double-click.
            LastLeftClickTime = Time.realtimeSinceStartup;
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            this.rightClick.Invoke();
            if (Time.realtimeSinceStartup - LastRightClickTime < DoubleClickTime)
            {
                this.rightDoubleClick.Invoke();
            }

            LastRightClickTime = Time.realtimeSinceStartup;
        }
        else if (eventData.button == PointerEventData.InputButton.Middle)
        {
            this.middleClick.Invoke();
            if (Time.realtimeSinceStartup - LastMiddleClickTime < DoubleClickTime)
            {
                this.middleDoubleClick.Invoke();
            }

            LastMiddleClickTime = Time.realtimeSinceStartup;
        }
    }

    private void ButtonLeftClick()
    {

    }

    private void ButtonRightClick()
    {

    }

    private void ButtonMiddleClick()
    {

    }

    private void LeftDoubleClick()
    {

    }

    private void RightDoubleClick()
    {

    }

    private void MiddleDoubleClick()
    {

    }
}
