/*
 * Draws a T/L-like figure from two bars: a top bar and a vertical bar. SetFeatures sets their gray
 * level and thickness, slides the vertical bar sideways, and rotates the whole figure about the
 * screen axis.
 */
using UnityEngine;
using UnityEngine.UI;

public class TLStimulus : MonoBehaviour
{
    [SerializeField] private Image topBar;
    [SerializeField] private Image verticalBar;

    public float Color { get; private set; } = 1f;
    public float BarWidth { get; private set; } = 1f;

    public float Offset { get; private set; }
    public float Rotation { get; private set; }

    private RectTransform rt;
    public RectTransform RectTransform 
    { 
      get
      {
        if (rt == null)
        {
          rt = GetComponent<RectTransform>();
        }
        return rt;
      }
    }

    private void Awake ()
    {
      rt = GetComponent<RectTransform>();
    }

    public void SetFeatures (float color, float offset, float rotation, float barWidth)
    {
      Color = color;
      Offset = offset;
      Rotation = rotation;
      BarWidth = barWidth;

      // One value sets red, green and blue, so color gives a gray level: 0 is black and 1 is
      // white.
      topBar.color = new Color(color, color, color);
      topBar.rectTransform.sizeDelta = new Vector2(0f, barWidth);

      verticalBar.color = topBar.color;
      verticalBar.rectTransform.sizeDelta = new Vector2(barWidth, 0f);
      // This uses the rt field set in Awake. Offset -1 to 1 spans the width minus the bar.
      // Example: width 100, bar 10, offset 1 gives x = 45.
      verticalBar.rectTransform.localPosition = new Vector3(offset * (rt.rect.width - barWidth) / 2f, 0f, 0f);

      rt.localEulerAngles = rotation * Vector3.forward;
    }

}
