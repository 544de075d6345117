/*
 * Relays the event system's begin-drag, drag, end-drag and pointer-down callbacks to four
 * UnityEvents assigned in the inspector. A UI element can then call other components' methods on
 * these gestures without its own script.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Drag : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerDownHandler
{
    public UnityEngine.Events.UnityEvent OnPointDown;
    public UnityEngine.Events.UnityEvent OnDrag;
    public UnityEngine.Events.UnityEvent BeginDrag;
    public UnityEngine.Events.UnityEvent EndDrag;

    public void OnBeginDrag(PointerEventData eventData)
    {
        BeginDrag.Invoke();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        EndDrag.Invoke();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        OnPointDown.Invoke();
    }

    /// <summary>
    /// Implemented explicitly because the name OnDrag is already taken by the UnityEvent field
    /// above.
    /// </summary>
    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        OnDrag.Invoke();
    }
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
