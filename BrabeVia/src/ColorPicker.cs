/*
 * A draggable colour picker panel that keeps RGBA sliders, RGBA text fields, HSV text fields, a
 * hue ring and a saturation/value square in agreement. Show loads a starting colour and a SetColor
 * callback. Each edit then recomputes the other colour model, redraws the gradient strips, moves
 * the markers and passes the current colour to the callback as a live preview. Yes or No finally
 * passes either the edited colour or the starting colour, then hides the panel. IsUser is cleared
 * around every programmatic control update, so change handlers those assignments set off return
 * without acting. Mouse offsets are divided by the root canvas scale factor from ReScale to turn
 * screen pixels into panel units.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BrabeVia;

public class ColorPicker : MonoBehaviour, IPointerDownHandler, IDragHandler
{
    /// <summary>
    /// Slider values are cast to byte. The input handlers route typed values through
    /// VSMath.LimitRange with bounds 0 and 255 before they reach a slider.
    /// </summary>
    private byte R
    {
        get { return (byte)RSlider.value; }
    }

    private byte G
    {
        get { return (byte)GSlider.value; }
    }

    private byte B
    {
        get { return (byte)BSlider.value; }
    }

    private byte A
    {
        get { return (byte)ASlider.value; }
    }

    /// <summary>
    /// HSV values are parsed from the text fields; an empty field or a lone '-' (a negative
    /// number being typed) counts as 0, as in the field handlers, and other non-numeric text
    /// makes these getters throw.
    /// </summary>
    public int H
    {
        // Hue is in whole degrees and S and V are in whole percent, which is why every HSVToRGB
        // call divides them by 360f and 100f.
        get { return HText.text == "" || HText.text == "-" ? 0 : Convert.ToInt32(HText.text); }
    }

    public int S
    {
        get { return SText.text == "" || SText.text == "-" ? 0 : Convert.ToInt32(SText.text); }
    }

    public int V
    {
        get { return VText.text == "" || VText.text == "-" ? 0 : Convert.ToInt32(VText.text); }
    }

    public Image ColorSample;
    public Slider RSlider;
    public Slider GSlider;
    public Slider BSlider;
    public Slider ASlider;
    public InputField RText;
    public InputField GText;
    public InputField BText;
    public InputField AText;
    public Image RImage;
    public Image GImage;
    public Image BImage;
    public Image AImage;
    /// <summary>
    /// Its anchoredPosition is set to (S, V), one unit per percent, matching the 100-unit square
    /// that the hit test and DrawSV use.
    /// </summary>
    public RectTransform SVPoint;
    /// <summary>
    /// Its position is the ring centre for hit tests and angles, and its rotation carries the hue.
    /// </summary>
    public RectTransform HPoint;
    /// <summary>
    /// The Image whose colour is edited when the panel itself is clicked with C held.
    /// </summary>
    public Image Image;
    /// <summary>
    /// The panel's rect, used in OnDrag to keep the whole panel on screen.
    /// </summary>
    public RectTransform Self;
    public InputField HText;
    public InputField SText;
    public InputField VText;
    public Image HImage;

    /// <summary>
    /// Squared ring radii, so the hit test can compare against sqrMagnitude without a square root.
    /// </summary>
    private int SqrMaxR;
    private int SqrMinR;
    /// <summary>
    /// Set on pointer down by the hit tests; they decide whether a drag moves a marker or the whole
    /// panel.
    /// </summary>
    private bool HMoveAble = false;
    private bool SVMoveAble = false;
    /// <summary>
    /// True only while no programmatic update is in progress.
    /// </summary>
    private bool IsUser = true;

    public Image SVImage;
    /// <summary>
    /// The gradient textures, each made once with its sprite and redrawn in place.
    /// </summary>
    private Texture2D SVTexture;
    private Texture2D RTexture;
    private Texture2D GTexture;
    private Texture2D BTexture;
    private Texture2D ATexture;

    private void Awake()
    {
        // Later mouse-to-panel conversions divide by scale, so it is taken before anything else.
        ReScale();
        int size = 250;
        int MaxR = 120;
        int MinR = 90;
        // The fields keep the squared radii for comparing squared distances in OnBeginMoveHPoint.
        SqrMaxR = MaxR * MaxR;
        SqrMinR = MinR * MinR;
        // For size 250 the integer division gives 125, so the centre is 124.5: the midpoint of
        // pixels 124 and 125, which keeps the ring symmetric.
        Vector2 center = new Vector2(size / 2 - 0.5f, size / 2 - 0.5f);
        Texture2D texture = new Texture2D(size, size);
        for (int i = 0; i < size; i++)
        {
            for (int j = 0; j < size; j++)
            {
                Vector2 fromCenter = new Vector2(i, j) - center;
                // The plain distance, compared against unsquared radii here.
                float distance = fromCenter.magnitude;
                // Pixels strictly between the radii get the full hue. Only the outer and inner
                // fringes reach the fading branches below.
                if (distance < MaxR && distance > MinR)
                {
                    // The signed angle from the right goes through VSMath.Mod with 360, then is
                    // divided by 360 to give the hue fraction. A pixel straight above the centre
                    // gives 90 degrees, hue 0.25.
                    texture.SetPixel(i, j, Color.HSVToRGB(VSMath.Mod(Vector2.SignedAngle(Vector2.right, fromCenter), 360f) / 360, 1, 1));
                }
                else if (Mathf.Abs(distance - MaxR) < 1)
                {
                    Color color = Color.HSVToRGB(VSMath.Mod(Vector2.SignedAngle(Vector2.right, fromCenter), 360f) / 360, 1, 1);
                    color.a = 1 - Mathf.Abs(distance - MaxR);
                    texture.SetPixel(i, j, color);
                }
                else if (Mathf.Abs(MinR - distance) < 1)
                {
                    Color color = Color.HSVToRGB(VSMath.Mod(Vector2.SignedAngle(Vector2.right, fromCenter), 360f) / 360, 1, 1);
                    color.a = 1 - Mathf.Abs(MinR - distance);
                    texture.SetPixel(i, j, color);
                }
                else
                {
                    texture.SetPixel(i, j, Color.clear);
                }
            }
        }
        texture.Apply();
        HImage.sprite = Sprite.Create(texture, new Rect(0, 0, size, size), Vector2.zero);
        // A 10-pixel ring with radii 3 to 4 and centre 4.5, drawn in black, for the
        // saturation/value marker.
        size = 10;
        MaxR = 4;
        MinR = MaxR - 1;
        center = new Vector2(size / 2 - 0.5f, size / 2 - 0.5f);
        texture = new Texture2D(size, size);
        for (int i = 0; i < size; i++)
        {
            for (int j = 0; j < size; j++)
            {
                Vector2 fromCenter = new Vector2(i, j) - center;
                float distance = fromCenter.magnitude;
                if (distance < MaxR && distance > MinR)
                {
                    texture.SetPixel(i, j, Color.black);
                }
                else if (Mathf.Abs(distance - MaxR) < 1)
                {
                    texture.SetPixel(i, j, new Color(0, 0, 0, 1 - Mathf.Abs(distance - MaxR)));
                }
                else if (Mathf.Abs(MinR - distance) < 1)
                {
                    texture.SetPixel(i, j, new Color(0, 0, 0, 1 - Mathf.Abs(MinR - distance)));
                }
                else
                {
                    texture.SetPixel(i, j, Color.clear);
                }
            }
        }
        texture.Apply();
        SVPoint.GetComponent<Image>().sprite = Sprite.Create(texture, new Rect(0, 0, size, size), Vector2.zero);
        // A 20-pixel ring with radii 7 to 8, for the hue marker.
        size = 20;
        MaxR = 8;
        MinR = MaxR - 1;
        center = new Vector2(size / 2 - 0.5f, size / 2 - 0.5f);
        texture = new Texture2D(size, size);
        for (int i = 0; i < size; i++)
        {
            for (int j = 0; j < size; j++)
            {
                Vector2 fromCenter = new Vector2(i, j) - center;
                float distance = fromCenter.magnitude;
                if (distance < MaxR && distance > MinR)
                {
                    texture.SetPixel(i, j, Color.black);
                }
                else if (Mathf.Abs(distance - MaxR) < 1)
                {
                    texture.SetPixel(i, j, new Color(0, 0, 0, 1 - Mathf.Abs(distance - MaxR)));
                }
                else if (Mathf.Abs(MinR - distance) < 1)
                {
                    texture.SetPixel(i, j, new Color(0, 0, 0, 1 - Mathf.Abs(MinR - distance)));
                }
                else
                {
                    texture.SetPixel(i, j, Color.clear);
                }
            }
        }
        texture.Apply();
        // The sprite goes on the child named HPoint, while the parent is the transform rotated to
        // the hue angle.
        HPoint.Find("HPoint").GetComponent<Image>().sprite = Sprite.Create(texture, new Rect(0, 0, size, size), Vector2.zero);
        // The strips are first drawn from whatever the sliders hold. Show redraws them for the
        // colour being edited.
        DrawR();
        DrawG();
        DrawB();
        DrawA();
        DrawSV();
    }
    // Update is called once per frame
    void Update()
    {
    }

    public void OnBeginMoveHPoint()
    {
        // Example: with scale 2, a mouse 200 screen pixels right of the centre is 100 units away.
        // That squares to 10000, between 8100 and 14400, so the hue drag starts.
        Vector2 mousePos = (Input.mousePosition - HPoint.position) / scale;
        float sqrMagnitude = mousePos.sqrMagnitude;
        if (sqrMagnitude < SqrMaxR && sqrMagnitude > SqrMinR)
        {
            HMoveAble = true;
            OnHPointMove();
        }
        else
        {
            HMoveAble = false;
        }
    }

    public void OnHPointMove()
    {
        if (HMoveAble)
        {
            IsUser = false;
            // The angle is taken from the raw screen offset, since scaling does not change a
            // direction. Truncating to int gives whole degrees.
            int H = (int)VSMath.Mod(Vector2.SignedAngle(Vector2.right, Input.mousePosition - HPoint.position), 360f);
            HPoint.localRotation = Quaternion.Euler(new Vector3(0, 0, H));
            // S and V below are read back from their text fields, so they keep the current
            // saturation and value.
            HText.text = H.ToString();
            // IsUser is held false so the field and slider handlers do not recompute HSV from RGB,
            // which at zero saturation or value would reset the hue to 0.
            Color32 ResultColor =
                Color.HSVToRGB(H / 360f, S / 100f, V / 100f);
            RSlider.value = ResultColor.r;
            GSlider.value = ResultColor.g;
            BSlider.value = ResultColor.b;
            RText.text = RSlider.value.ToString();
            GText.text = GSlider.value.ToString();
            BText.text = BSlider.value.ToString();
            DrawR();
            DrawG();
            DrawB();
            DrawA();
            // The square is redrawn because its hue changed.
            DrawSV();
            // Alpha comes from the A slider unchanged.
            ColorSample.color = new Color32(ResultColor.r, ResultColor.g, ResultColor.b, A);
            // Show must have set TempSetColor before any edit reaches this call.
            TempSetColor(ColorSample.color);
            IsUser = true;
        }
    }

    public void MoveH()
    {
        // Rotates the marker about z by the hue read from HText, so HText must already hold the
        // new hue.
        HPoint.localRotation = Quaternion.Euler(new Vector3(0, 0, H));
    }

    public void OnBeginMoveSVPoint()
    {
        // Offsets are measured from SVImage's position, so the square is taken as 100 by 100 units
        // starting there.
        Vector2 mousePos = (Input.mousePosition - SVImage.GetComponent<RectTransform>().position) / scale;
        if (mousePos.x >= 0 && mousePos.x <= 100 && mousePos.y >= 0 && mousePos.y <= 100)
        {
            SVMoveAble = true;
            OnSVPointMove();
        }
        else
        {
            SVMoveAble = false;
        }
    }

    public void OnSVPointMove()
    {
        if (SVMoveAble)
        {
            IsUser = false;
            Vector2 mousePos = (Input.mousePosition - SVImage.GetComponent<RectTransform>().position) / scale;
            // The int cast truncates: a mouse 37.8 units to the right gives S 37. These locals
            // hide the S and V properties, while H still reads HText.
            int S = (int)VSMath.LimitRange(mousePos.x, 0, 100);
            int V = (int)VSMath.LimitRange(mousePos.y, 0, 100);
            SText.text = S.ToString();
            VText.text = V.ToString();
            Color32 ResultColor =
                Color.HSVToRGB(H / 360f, S / 100f, V / 100f);
            RSlider.value = ResultColor.r;
            GSlider.value = ResultColor.g;
            BSlider.value = ResultColor.b;
            RText.text = RSlider.value.ToString();
            GText.text = GSlider.value.ToString();
            BText.text = BSlider.value.ToString();
            DrawR();
            DrawG();
            DrawB();
            DrawA();
            // MoveSV reads S and V back from the fields just written. DrawSV is not needed because
            // the hue did not change.
            MoveSV();
            ColorSample.color = new Color32(ResultColor.r, ResultColor.g, ResultColor.b, A);
            TempSetColor(ColorSample.color);
            IsUser = true;
        }
    }

    public void MoveSV()
    {
        // One anchored unit per percent, matching the 100-pixel square.
        SVPoint.anchoredPosition = new Vector2(S, V);
    }

    /// <summary>
    /// Redrawn for each hue change into one texture and sprite made on the first call; the x axis
    /// carries saturation and the y axis value, each 0 to 99 percent across its 100 pixels.
    /// </summary>
    public void DrawSV()
    {
        if (SVTexture == null)
            SVImage.sprite = Sprite.Create(SVTexture = new Texture2D(100, 100), new Rect(0, 0, 100, 100), Vector2.zero);
        Texture2D texture = SVTexture;
        float h = H / 360f;
        for (int i = 0; i < 100; i++)
        {
            for (int j = 0; j < 100; j++)
            {
                texture.SetPixel(i, j, Color.HSVToRGB(h, i / 100f, j / 100f));
            }
        }
        texture.Apply();
    }

    /// <summary>
    /// Each pixel i of the 256-by-1 strip shows red i with the current G and B, previewing every
    /// colour the R slider could reach.
    /// </summary>
    public void DrawR()
    {
        if (RTexture == null)
            RImage.sprite = Sprite.Create(RTexture = new Texture2D(256, 1), new Rect(0, 0, 256, 1), Vector2.zero);
        Texture2D texture = RTexture;
        byte g = (byte)GSlider.value;
        byte b = (byte)BSlider.value;
        for (int i = 0; i < 256; i++)
        {
            texture.SetPixel(i, 0, new Color32((byte)i, g, b, 255));
        }
        texture.Apply();
    }

    public void DrawG()
    {
        if (GTexture == null)
            GImage.sprite = Sprite.Create(GTexture = new Texture2D(256, 1), new Rect(0, 0, 256, 1), Vector2.zero);
        Texture2D texture = GTexture;
        byte r = (byte)RSlider.value;
        byte b = (byte)BSlider.value;
        for (int i = 0; i < 256; i++)
        {
            texture.SetPixel(i, 0, new Color32(r, (byte)i, b, 255));
        }
        texture.Apply();
    }

    public void DrawB()
    {
        if (BTexture == null)
            BImage.sprite = Sprite.Create(BTexture = new Texture2D(256, 1), new Rect(0, 0, 256, 1), Vector2.zero);
        Texture2D texture = BTexture;
        byte r = (byte)RSlider.value;
        byte g = (byte)GSlider.value;
        for (int i = 0; i < 256; i++)
        {
            texture.SetPixel(i, 0, new Color32(r, g, (byte)i, 255));
        }
        texture.Apply();
    }

    /// <summary>
    /// The alpha strip runs 0 to 255 over the current RGB.
    /// </summary>
    public void DrawA()
    {
        if (ATexture == null)
            AImage.sprite = Sprite.Create(ATexture = new Texture2D(256, 1), new Rect(0, 0, 256, 1), Vector2.zero);
        Texture2D texture = ATexture;
        byte r = (byte)RSlider.value;
        byte g = (byte)GSlider.value;
        byte b = (byte)BSlider.value;
        for (int i = 0; i < 256; i++)
        {
            texture.SetPixel(i, 0, new Color32(r, g, b, (byte)i));
        }
        texture.Apply();
    }

    /// <summary>
    /// Reads all four sliders, converts to HSV and writes truncated whole numbers. Example: R 255,
    /// G 128, B 0 gives H of about 0.0837, which becomes 30 degrees, with S 100 and V 100.
    /// </summary>
    public void OnRSliderChange()
    {
        if (IsUser)
        {
            IsUser = false;
            RText.text = RSlider.value.ToString();
            float H, S, V;
            Color32 ResultColor = new Color32(R, G, B, A);
            Color.RGBToHSV(ResultColor, out H, out S, out V);
            HText.text = ((int)(H * 360)).ToString();
            SText.text = ((int)(S * 100)).ToString();
            VText.text = ((int)(V * 100)).ToString();
            // The R strip is not redrawn because it does not depend on R.
            DrawG();
            DrawB();
            DrawA();
            DrawSV();
            // MoveH and MoveSV read the text fields just written, so they must come after those
            // writes.
            MoveH();
            MoveSV();
            ColorSample.color = ResultColor;
            TempSetColor(ResultColor);
            IsUser = true;
        }
    }

    public void OnGSliderChange()
    {
        if (IsUser)
        {
            IsUser = false;
            GText.text = GSlider.value.ToString();
            float H, S, V;
            Color32 ResultColor = new Color32(R, G, B, A);
            Color.RGBToHSV(ResultColor, out H, out S, out V);
            HText.text = ((int)(H * 360)).ToString();
            SText.text = ((int)(S * 100)).ToString();
            VText.text = ((int)(V * 100)).ToString();
            DrawR();
            DrawB();
            DrawA();
            DrawSV();
            MoveH();
            MoveSV();
            ColorSample.color = ResultColor;
            TempSetColor(ResultColor);
            IsUser = true;
        }
    }

    public void OnBSliderChange()
    {
        if (IsUser)
        {
            IsUser = false;
            BText.text = BSlider.value.ToString();
            float H, S, V;
            Color32 ResultColor = new Color32(R, G, B, A);
            Color.RGBToHSV(ResultColor, out H, out S, out V);
            HText.text = ((int)(H * 360)).ToString();
            SText.text = ((int)(S * 100)).ToString();
            VText.text = ((int)(V * 100)).ToString();
            DrawR();
            DrawG();
            DrawA();
            DrawSV();
            MoveH();
            MoveSV();
            ColorSample.color = ResultColor;
            TempSetColor(ResultColor);
            IsUser = true;
        }
    }

    /// <summary>
    /// Alpha changes neither HSV nor the colour strips, so only the sample and the callback are
    /// updated.
    /// </summary>
    public void OnASliderChange()
    {
        if (IsUser)
        {
            IsUser = false;
            AText.text = ASlider.value.ToString();
            ColorSample.color = new Color32(R, G, B, A);
            TempSetColor(ColorSample.color);
            IsUser = true;
        }
    }

    public void OnRInputChange()
    {
        // A lone '-' waits for the next keystroke. Other non-numeric text makes Convert.ToInt32
        // throw.
        if (IsUser && RText.text != "-")
        {
            IsUser = false;
            RSlider.value = VSMath.LimitRange(RText.text == "" ? 0 : Convert.ToInt32(RText.text), 0, 255);
            // The slider's value is written back, so "007" becomes "7" and the field shows what
            // the slider holds.
            RText.text = RSlider.value.ToString();
            float H, S, V;
            Color32 ResultColor = new Color32(R, G, B, A);
            Color.RGBToHSV(ResultColor, out H, out S, out V);
            HText.text = ((int)(H * 360)).ToString();
            SText.text = ((int)(S * 100)).ToString();
            VText.text = ((int)(V * 100)).ToString();
            DrawG();
            DrawB();
            DrawA();
            DrawSV();
            MoveH();
            MoveSV();
            ColorSample.color = ResultColor;
            TempSetColor(ResultColor);
            IsUser = true;
        }
    }

    public void OnGInputChange()
    {
        if (IsUser && GText.text != "-")
        {
            IsUser = false;
            GSlider.value = VSMath.LimitRange(GText.text == "" ? 0 : Convert.ToInt32(GText.text), 0, 255);
            GText.text = GSlider.value.ToString();
            float H, S, V;
            Color32 ResultColor = new Color32(R, G, B, A);
            Color.RGBToHSV(ResultColor, out H, out S, out V);
            HText.text = ((int)(H * 360)).ToString();
            SText.text = ((int)(S * 100)).ToString();
            VText.text = ((int)(V * 100)).ToString();
            DrawR();
            DrawB();
            DrawA();
            DrawSV();
            MoveH();
            MoveSV();
            ColorSample.color = ResultColor;
            TempSetColor(ResultColor);
            IsUser = true;
        }
    }

    public void OnBInputChange()
    {
        if (IsUser && BText.text != "-")
        {
            IsUser = false;
            BSlider.value = VSMath.LimitRange(BText.text == "" ? 0 : Convert.ToInt32(BText.text), 0, 255);
            BText.text = BSlider.value.ToString();
            float H, S, V;
            Color32 ResultColor = new Color32(R, G, B, A);
            Color.RGBToHSV(ResultColor, out H, out S, out V);
            HText.text = ((int)(H * 360)).ToString();
            SText.text = ((int)(S * 100)).ToString();
            VText.text = ((int)(V * 100)).ToString();
            DrawR();
            DrawG();
            DrawA();
            DrawSV();
            MoveH();
            MoveSV();
            ColorSample.color = ResultColor;
            TempSetColor(ResultColor);
            IsUser = true;
        }
    }

    public void OnAInputChange()
    {
        if (IsUser && AText.text != "-")
        {
            IsUser = false;
            ASlider.value = VSMath.LimitRange(AText.text == "" ? 0 : Convert.ToInt32(AText.text), 0, 255);
            AText.text = ASlider.value.ToString();
            ColorSample.color = new Color32(R, G, B, A);
            TempSetColor(ColorSample.color);
            IsUser = true;
        }
    }

    public void OnHInputChange()
    {
        // A lone '-' is a negative number being typed; it is left for the next keystroke.
        if (IsUser && HText.text != "-")
        {
            IsUser = false;
            // The typed hue goes through VSMath.Mod with 360 and is written back as that result.
            int H = VSMath.Mod(HText.text == "" ? 0 : Convert.ToInt32(HText.text), 360);
            HText.text = H.ToString();
            Color32 ResultColor =
                Color.HSVToRGB(H / 360f, S / 100f, V / 100f);
            RSlider.value = ResultColor.r;
            GSlider.value = ResultColor.g;
            BSlider.value = ResultColor.b;
            RText.text = RSlider.value.ToString();
            GText.text = GSlider.value.ToString();
            BText.text = BSlider.value.ToString();
            DrawR();
            DrawG();
            DrawB();
            DrawA();
            DrawSV();
            // Only the hue marker moves, since S and V are unchanged.
            MoveH();
            ColorSample.color = new Color32(ResultColor.r, ResultColor.g, ResultColor.b, A);
            TempSetColor(ColorSample.color);
            IsUser = true;
        }
    }

    public void OnSInputChange()
    {
        if (IsUser && SText.text != "-")
        {
            IsUser = false;
            // This local hides the S property, while H and V are still read from their fields.
            int S = VSMath.LimitRange(SText.text == "" ? 0 : Convert.ToInt32(SText.text), 0, 100);
            SText.text = S.ToString();
            Color32 ResultColor =
                Color.HSVToRGB(H / 360f, S / 100f, V / 100f);
            RSlider.value = ResultColor.r;
            GSlider.value = ResultColor.g;
            BSlider.value = ResultColor.b;
            RText.text = RSlider.value.ToString();
            GText.text = GSlider.value.ToString();
            BText.text = BSlider.value.ToString();
            DrawR();
            DrawG();
            DrawB();
            DrawA();
            // DrawSV is skipped because the hue is unchanged.
            MoveSV();
            ColorSample.color = new Color32(ResultColor.r, ResultColor.g, ResultColor.b, A);
            TempSetColor(ColorSample.color);
            IsUser = true;
        }
    }

    public void OnVInputChange()
    {
        if (IsUser && VText.text != "-")
        {
            IsUser = false;
            int V = VSMath.LimitRange(VText.text == "" ? 0 : Convert.ToInt32(VText.text), 0, 100);
            VText.text = V.ToString();
            Color32 ResultColor =
                Color.HSVToRGB(H / 360f, S / 100f, V / 100f);
            RSlider.value = ResultColor.r;
            GSlider.value = ResultColor.g;
            BSlider.value = ResultColor.b;
            RText.text = RSlider.value.ToString();
            GText.text = GSlider.value.ToString();
            BText.text = BSlider.value.ToString();
            DrawR();
            DrawG();
            DrawB();
            DrawA();
            MoveSV();
            ColorSample.color = new Color32(ResultColor.r, ResultColor.g, ResultColor.b, A);
            TempSetColor(ColorSample.color);
            IsUser = true;
        }
    }

    /// <summary>
    /// Holds the H, S or V value at drag start. It is shared by all three offset properties, which
    /// relies on one drag at a time.
    /// </summary>
    private int origin;

    public void OnHBeginDrag()
    {
        this.origin = H;
    }

    public float hOffset
    {
        // Adds the drag offset to the start hue and wraps with % 360. For origin 350 and value
        // 15.7 that gives (350 + 15) % 360 = 5. The result goes through HText, so anything
        // reacting to that field applies it.
        set { HText.text = ((origin + (int)value) % 360).ToString(); }
        get { return 0; }
    }

    public void OnSBeginDrag()
    {
        this.origin = S;
    }

    public float sOffset
    {
        // For origin 90 and value 25, 115 is passed to VSMath.LimitRange with bounds 0 and 100.
        set { SText.text = VSMath.LimitRange(origin + (int)value, 0, 100).ToString(); }
        get { return 0; }
    }

    public void OnVBeginDrag()
    {
        this.origin = V;
    }

    public float vOffset
    {
        set { VText.text = VSMath.LimitRange(origin + (int)value, 0, 100).ToString(); }
        get { return 0; }
    }

    /// <summary>
    /// Panel position minus mouse position at the press, so the grab point stays under the cursor
    /// while dragging.
    /// </summary>
    private Vector3 Offset;

    private Color TempColor;

    /// <summary>
    /// The callback from Show. It receives each live colour and the final one.
    /// </summary>
    private SetColor TempSetColor;

    public void OnPointerDown(PointerEventData eventData)
    {
        // Both hit tests run on every press. At most one can set its flag, because the ring and
        // the square occupy separate areas.
        Offset = transform.position - Input.mousePosition;
        OnBeginMoveHPoint();
        OnBeginMoveSVPoint();
        if (Input.GetKey(KeyCode.C) && !HMoveAble && !SVMoveAble)
        {
            // The panel is already active here, so Show first runs No, which reverts the previous
            // target, before editing Image.
            Show(Image.color, color =>
            {
                Image.color = color;
            });
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        OnHPointMove();
        OnSVPointMove();
        if (!HMoveAble && !SVMoveAble)
        {
            // rect.x times scale is the left edge's offset from the pivot in screen pixels. The
            // left edge is limited to 0 through the screen width minus the scaled width, then
            // converted back to a pivot position. With rect.x -100, width 200, scale 1 and an
            // 800-pixel screen, the edge bounds 0 and 600 put the pivot between 100 and 700.
            transform.position = new Vector2(
            VSMath.LimitRange(Input.mousePosition.x + Offset.x + Self.rect.x * scale, 0, Screen.width - Self.rect.width * scale) - Self.rect.x * scale,
            VSMath.LimitRange(Input.mousePosition.y + Offset.y + Self.rect.y * scale, 0, Screen.height - Self.rect.height * scale) - Self.rect.y * scale);
        }
    }

    public void Yes()
    {
        // The sample already includes the alpha slider, so the committed colour carries it.
        TempSetColor(ColorSample.color);//应用修改
        gameObject.SetActive(false);//隐藏ColorPicker
    }

    public void No()
    {
        // Sending the colour Show received undoes the live previews sent during editing.
        TempSetColor(TempColor);//应用临时存储的修改
        gameObject.SetActive(false);//隐藏ColorPicker
    }

    public void Show(Color color, SetColor setcolor)
    {
        // An open session is reverted before the new one takes over the callback.
        if (gameObject.activeSelf)
        {
            No();
        }
        IsUser = false;//设置为非用户操作
        TempColor = color;
        TempSetColor = setcolor;
        ColorSample.color = TempColor;//颜色样品(一个Image组件)的color属性为color
        // Converting to Color32 turns 0 to 1 floats into bytes, so 1 becomes 255.
        Color32 tempcolor32 = TempColor;
        RSlider.value = tempcolor32.r;
        GSlider.value = tempcolor32.g;
        BSlider.value = tempcolor32.b;
        ASlider.value = tempcolor32.a;
        RText.text = RSlider.value.ToString();
        GText.text = GSlider.value.ToString();
        BText.text = BSlider.value.ToString();
        AText.text = ASlider.value.ToString();
        float H, S, V;
        // HSV is taken from the float colour, not from the rounded bytes.
        Color.RGBToHSV(TempColor, out H, out S, out V);
        HText.text = ((int)(H * 360)).ToString();
        SText.text = ((int)(S * 100)).ToString();
        VText.text = ((int)(V * 100)).ToString();
        DrawR();
        DrawG();
        DrawB();
        DrawA();
        DrawSV();
        MoveH();
        MoveSV();
        // The panel appears only after every control holds the new colour.
        gameObject.SetActive(true);//显示ColorPicker
        IsUser = true;//设置为用户操作
    }

    private static Transform Root(Transform transform)
    {
        // Parents are checked first through recursion, so the outermost ancestor with a
        // CanvasScaler wins. The result is null if there is none.
        if (transform.parent == null)
        {
            if (transform.GetComponent<CanvasScaler>() != null)
                return transform;
            else
                return null;
        }
        else
        {
            Transform root = Root(transform.parent);
            if (root != null)
                return root;
            else if (transform.GetComponent<CanvasScaler>() != null)
                return transform;
            else
                return null;
        }
    }

    private float scale;

    public void ReScale()
    {
        // The panel or one of its ancestors must carry a CanvasScaler, since the result is
        // dereferenced. Being public, it can be rerun when the scale factor changes.
        scale = Root(transform).GetComponent<CanvasScaler>().scaleFactor;
    }
}
