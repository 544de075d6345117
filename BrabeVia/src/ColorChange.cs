using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Opens the colour picker with this image's colour and writes each previewed or confirmed colour
/// back into the image.
/// </summary>
public class ColorChange : MonoBehaviour, IPointerClickHandler
{
    public Image Image;
    public ColorPicker ColorPicker;

    public void OnPointerClick(PointerEventData eventData)
    {
        // The callback runs on every live preview, on confirm, and with the starting colour on
        // cancel.
        ColorPicker.Show(Image.color, color =>
        {
            Image.color = color;
        });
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
