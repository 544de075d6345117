/*
 * Makes a UI element into a numeric control: a horizontal drag sends a scaled offset through
 * onOffsetSet, and a second press within half a second opens an InputField for typing. When typing
 * ends, the typed number is sent as an offset from the number in Text if that text parses,
 * otherwise as an absolute value through onValueSet. Both paths then raise onValueSubmit. Static
 * flags shared by all instances track typing, dragging and hover for the cursor handlers.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DragInputValue : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler, IEndDragHandler
{
    public float Sensitivity;
    public Texture2D DragCursor;
    [Serializable]
    public class OnValueSet : UnityEvent<float> { }
    public OnValueSet onOffsetSet;
    public OnValueSet onValueSet;
    public UnityEvent onValueSubmit;
    float downOffset;
    const float DoubleClickTime = 0.5f;
    /// <summary>
    /// Starting half a second in the past means the first press never counts as a double click;
    /// being static, presses on different instances are timed together.
    /// </summary>
    static float LastClickTime = -DoubleClickTime;

    public static bool isInput = false;
    public static bool isDragging = false;
    public static bool isHover = false;

    [SerializeField]
    InputField InputField;
    [SerializeField]
    Text Text;
    [SerializeField]
    bool WholeNumber;

    public void OnInputEnd()
    {
		try {
			var shown = Convert.ToSingle(Text.text);
			try {
				// Example: Text shows 5 and 8 is typed, so 3 is sent; input that fails to convert
				// sends nothing.
				onOffsetSet.Invoke((WholeNumber ? Convert.ToInt32(InputField.text) : Convert.ToSingle(InputField.text)) - shown);
			} catch {
			}
		} catch {
			try {
				var value = (WholeNumber ? Convert.ToInt32(InputField.text) : Convert.ToSingle(InputField.text));
				onValueSet.Invoke(value);
				Text.text = value.ToString();
			} catch {
			}
		}
	onValueSubmit?.Invoke();
        isInput = false;
        InputField.gameObject.SetActive(false);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (Time.realtimeSinceStartup - LastClickTime < DoubleClickTime)
        {
            InputField.text = Text.text;
            InputField.gameObject.SetActive(true);
            InputField.ActivateInputField();
            isInput = true;
            Cursor.SetCursor(null, Vector2.zero, CursorMode.ForceSoftware);
        }
        else
        {
            isDragging = true;
            // Storing the press position relative to the element makes OnDrag start at zero; with
            // Sensitivity 0.1, a 50-pixel move right sends 5.
            downOffset = Input.mousePosition.x - transform.position.x;
        }
        LastClickTime = Time.realtimeSinceStartup;
    }

    public void OnDrag(PointerEventData eventData)
    {
        onOffsetSet.Invoke(Sensitivity * ((Input.mousePosition.x - transform.position.x) - downOffset));
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!isHover)
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.ForceSoftware);
        }
	onValueSubmit?.Invoke();
    }

    void Awake()
    {
        // Limits typing to integers or decimals to match the conversions in OnInputEnd.
        InputField.contentType = WholeNumber ? InputField.ContentType.IntegerNumber : InputField.ContentType.DecimalNumber;
    }

    void Start()
    {
    }

    void Update()
    {
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isHover = true;
        if (!isInput) Cursor.SetCursor(DragCursor, new Vector2(DragCursor.width / 2, DragCursor.height / 2), CursorMode.ForceSoftware);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isHover = false;
        // Keeps the drag cursor while a drag leaves the element; OnEndDrag resets it then.
        if (!isDragging)
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.ForceSoftware);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isDragging = false;
    }
}
