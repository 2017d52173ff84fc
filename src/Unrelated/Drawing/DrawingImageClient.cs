using System;
using System.Collections.Generic;
using RALNOFEN.Drawing;
using RALNOFEN.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A drawing surface: a texture shown by a RawImage that the user draws on (or erases) by dragging a pointer over it.
/// Positions are pixels of the drawing texture, (0, 0) at the bottom left. Each drag reports its raw pointer events,
/// then asks <see cref="OnDragBegin"/> whether it may draw; a drag that may draws a stroke and reports every pixel it
/// passes to <see cref="OnDrag"/>, and its end to <see cref="OnDragEnd"/>.
/// </summary>
[RequireComponent(typeof(RawImage))]
public class DrawingImageClient : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    public enum DrawModeEnum
    {
        Draw,
        Erase
    }

    public enum RawDragEventType
    {
        Down,
        Drag,
        Up
    }

    private const float DefaultDrawRadiusPixels = 2f;
    private const float DefaultEraseRadiusPixels = 10f;

    /// <summary>
    /// The one surface that takes pointer input; while it is null every surface with AllowDrawing
    /// set takes it.
    /// </summary>
    private static DrawingImageClient activeImage;

    private Texture2D texture;
    private Color[] canvas;
    /// <summary>
    /// Strokes edit the canvas array; Update copies it to the texture at most once a frame.
    /// </summary>
    private bool canvasChanged;

    private float drawRadius = DefaultDrawRadiusPixels;
    private float eraseRadius = DefaultEraseRadiusPixels;

    private bool pointerDown;
    private bool dragging;
    private int lastX;
    private int lastY;

    /// <summary>Whether pointer input draws; while false the surface ignores new touches.</summary>
    public bool AllowDrawing { private get; set; } = true;

    public DrawModeEnum DrawMode { private get; set; } = DrawModeEnum.Draw;

    /// <summary>The pen colour in place of the default black.</summary>
    public Color? OverrideColor { private get; set; }

    /// <summary>A texture size to draw at in place of the image's own size (zero for the image's size).</summary>
    public Vector2Int OverrideDrawingTextureSize { private get; set; }

    /// <summary>Called at the start of a drag with its position; a drag draws only if this returns true.</summary>
    public Func<int, int, bool> OnDragBegin { private get; set; }

    /// <summary>
    /// Called for each pixel the stroke draws, the first one included.
    /// </summary>
    public Action<int, int> OnDrag { private get; set; }

    /// <summary>
    /// Called once per drawing drag: with the lift position, or with the last pixel when
    /// EndCurrentDrag ends the drag.
    /// </summary>
    public Action<int, int> OnDragEnd { private get; set; }

    /// <summary>Every pointer down, move and up on the surface, drawing or not (the event data is null for fake input).</summary>
    public Action<RawDragEventType, PointerEventData, int, int> OnRawDragEvent { private get; set; }

    public int ImageWidth
    {
        get { return TextureSize().x; }
    }

    public int ImageHeight
    {
        get { return TextureSize().y; }
    }

    /// <summary>Makes this the surface that takes pointer input and sizes its texture to the image as it is now.</summary>
    public void SetAsActiveImage()
    {
        activeImage = this;
        EnsureCanvas();
    }

    public void SetDrawRadius(SizeUnit unit, float radius)
    {
        // Converted with the screen's dpi as it is at this call.
        drawRadius = DrawingMath.ConvertToPixels(unit, radius, Screen.dpi);
    }

    public void SetEraseRadius(SizeUnit unit, float radius)
    {
        eraseRadius = DrawingMath.ConvertToPixels(unit, radius, Screen.dpi);
    }

    public void ClearImage()
    {
        if (EnsureCanvas())
        {
            // Cleared colours have alpha 0, the same as erased pixels, so GetCroppedTexture then
            // finds nothing drawn.
            Array.Clear(canvas, 0, canvas.Length);
            canvasChanged = true;
        }
    }

    /// <summary>Puts the pen (or the eraser) down at one pixel.</summary>
    public void DrawOnImage(int x, int y)
    {
        if (DrawMode == DrawModeEnum.Erase)
        {
            Stamp(x, y, eraseRadius, Color.clear);
        }
        else
        {
            Stamp(x, y, drawRadius, PenColor);
        }
    }

    /// <summary>Redraws a stroke (its pixels in order) in the given colour with the pen.</summary>
    public void DrawPathOnImage(List<Vector2Int> path, Color color)
    {
        if (path == null || path.Count == 0)
        {
            return;
        }
        // The first point is stamped on its own, because each line below starts on a point that is
        // already stamped.
        Stamp(path[0].x, path[0].y, drawRadius, color);
        for (int i = 1; i < path.Count; i++)
        {
            BezierCurves.PlotLine(path[i - 1].x, path[i - 1].y, path[i].x, path[i].y, (x, y) => Stamp(x, y, drawRadius, color));
        }
    }

    /// <summary>A line of dots of radius dotSize, one every penSize pixels from one point to the other.</summary>
    public void DrawDottedLine(Vector2Int from, Vector2Int to, Color color, float penSize, float dotSize)
    {
        float length = Vector2Int.Distance(from, to);
        // A zero length, or a pen size of zero or less, gives one dot at the start and keeps both
        // values out of the divisions.
        if (length <= 0f || penSize <= 0f)
        {
            Stamp(from.x, from.y, dotSize, color);
            return;
        }
        // For example, length 10 and pen size 3 give dots at 0, 3, 6 and 9; the far end gets a dot
        // only when the length is a multiple of the pen size.
        int dots = (int)Math.Floor(length / penSize);
        for (int i = 0; i <= dots; i++)
        {
            float t = i * penSize / length;
            Stamp(Mathf.RoundToInt(from.x + (to.x - from.x) * t), Mathf.RoundToInt(from.y + (to.y - from.y) * t), dotSize, color);
        }
    }

    /// <summary>Ends the stroke being drawn; the pointer draws again only after it is lifted and put down.</summary>
    public void EndCurrentDrag()
    {
        if (dragging)
        {
            // Cleared before the callback, so a call back into this method from OnDragEnd does
            // nothing.
            dragging = false;
            OnDragEnd?.Invoke(lastX, lastY);
        }
    }

    /// <summary>A copy of the drawn part of the image (the box around every pixel drawn), or null if nothing is drawn.</summary>
    public Texture2D GetCroppedTexture()
    {
        if (!EnsureCanvas())
        {
            return null;
        }

        Vector2Int size = TextureSize();
        int minX = size.x;
        int minY = size.y;
        // The maxima start at -1 and the minima at the size, so the first drawn pixel sets all
        // four; a maximum still at -1 means no pixel has any alpha.
        int maxX = -1;
        int maxY = -1;
        for (int y = 0; y < size.y; y++)
        {
            for (int x = 0; x < size.x; x++)
            {
                if (canvas[y * size.x + x].a > 0f)
                {
                    minX = Math.Min(minX, x);
                    maxX = Math.Max(maxX, x);
                    minY = Math.Min(minY, y);
                    maxY = Math.Max(maxY, y);
                }
            }
        }
        if (maxX < 0)
        {
            return null;
        }

        int width = maxX - minX + 1;
        int height = maxY - minY + 1;
        Color[] cropped = new Color[width * height];
        for (int y = 0; y < height; y++)
        {
            // The canvas is row-major, so each row of the box is one run: in a 100-wide canvas,
            // row minY + y starts at (minY + y) * 100 + minX.
            Array.Copy(canvas, (minY + y) * size.x + minX, cropped, y * width, width);
        }
        Texture2D result = new Texture2D(width, height, TextureFormat.RGBA32, false);
        result.name = "Drawing";
        result.SetPixels(cropped);
        result.Apply();
        return result;
    }

    /// <summary>Replays a pointer down at a pixel of the texture.</summary>
    public void FakePointerDown(Vector2 position)
    {
        // Fake positions are already texture pixels, so they skip ToPixel and are only clamped.
        if (TakesInput && EnsureCanvas())
        {
            PointerDown(null, ClampX(position.x), ClampY(position.y));
        }
    }

    /// <summary>Replays a pointer move from one pixel of the texture to another.</summary>
    public void FakePointerDrag(Vector2 from, Vector2 to)
    {
        if (TakesInput && pointerDown && EnsureCanvas())
        {
            // The stroke's line starts at from, not where the last move ended.
            lastX = ClampX(from.x);
            lastY = ClampY(from.y);
            PointerDrag(null, ClampX(to.x), ClampY(to.y));
        }
    }

    /// <summary>Replays a pointer up at a pixel of the texture.</summary>
    public void FakePointerUp(Vector2 position)
    {
        // Lifting does not check TakesInput, so a press already under way still ends after drawing
        // is turned off or another surface is made active.
        if (pointerDown && EnsureCanvas())
        {
            PointerUp(null, ClampX(position.x), ClampY(position.y));
        }
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        // A position outside the rectangle is dropped; the next move's line then joins from the
        // last pixel taken.
        if (TakesInput && EnsureCanvas() && ToPixel(eventData.position, out int x, out int y))
        {
            PointerDown(eventData, x, y);
        }
    }

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        if (TakesInput && pointerDown && EnsureCanvas() && ToPixel(eventData.position, out int x, out int y))
        {
            PointerDrag(eventData, x, y);
        }
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        if (pointerDown && EnsureCanvas() && ToPixel(eventData.position, out int x, out int y))
        {
            PointerUp(eventData, x, y);
        }
    }

    private bool TakesInput
    {
        get { return AllowDrawing && (activeImage == null || activeImage == this); }
    }

    private Color PenColor
    {
        get { return OverrideColor ?? Color.black; }
    }

    private void Update()
    {
        if (canvasChanged && texture != null)
        {
            texture.SetPixels(canvas);
            texture.Apply();
            canvasChanged = false;
        }
    }

    private void PointerDown(PointerEventData eventData, int x, int y)
    {
        pointerDown = true;
        lastX = x;
        lastY = y;
        // The raw Down goes out before OnDragBegin, with pointerDown already set.
        OnRawDragEvent?.Invoke(RawDragEventType.Down, eventData, x, y);

        // With no OnDragBegin, every drag draws.
        dragging = OnDragBegin?.Invoke(x, y) ?? true;
        if (dragging)
        {
            DrawOnImage(x, y);
            OnDrag?.Invoke(x, y);
        }
    }

    private void PointerDrag(PointerEventData eventData, int x, int y)
    {
        OnRawDragEvent?.Invoke(RawDragEventType.Drag, eventData, x, y);

        if (dragging)
        {
            bool first = true;
            BezierCurves.PlotLine(lastX, lastY, x, y, (px, py) =>
            {
                // The line's first pixel was drawn and reported with the previous move; a callback may end the drag.
                if (first || !dragging)
                {
                    first = false;
                    return;
                }
                DrawOnImage(px, py);
                lastX = px;
                lastY = py;
                OnDrag?.Invoke(px, py);
            });
        }
        // Taken from the pointer even when a callback ended the drag part way along the line.
        lastX = x;
        lastY = y;
    }

    private void PointerUp(PointerEventData eventData, int x, int y)
    {
        pointerDown = false;
        OnRawDragEvent?.Invoke(RawDragEventType.Up, eventData, x, y);

        if (dragging)
        {
            dragging = false;
            OnDragEnd?.Invoke(x, y);
        }
    }

    // Paints a disc of the given radius (at least the one pixel) into the canvas.
    private void Stamp(int cx, int cy, float radius, Color color)
    {
        if (!EnsureCanvas())
        {
            return;
        }

        Vector2Int size = TextureSize();
        // Radius 2 gives a reach of 2 and paints the 13 pixels within 2 of the centre; the 0.25
        // floor makes a radius of 0 or less paint the centre pixel alone.
        int reach = (int)Math.Ceiling(Math.Max(0f, radius));
        float radiusSquared = Math.Max(radius * radius, 0.25f);
        // The box is clipped to the texture, so a stamp near an edge paints only the part inside.
        for (int y = Math.Max(0, cy - reach); y <= Math.Min(size.y - 1, cy + reach); y++)
        {
            for (int x = Math.Max(0, cx - reach); x <= Math.Min(size.x - 1, cx + reach); x++)
            {
                int dx = x - cx;
                int dy = y - cy;
                if (dx * dx + dy * dy <= radiusSquared)
                {
                    canvas[y * size.x + x] = color;
                }
            }
        }
        canvasChanged = true;
    }

    private Vector2Int TextureSize()
    {
        // The override counts only when both of its sides are positive.
        if (OverrideDrawingTextureSize.x > 0 && OverrideDrawingTextureSize.y > 0)
        {
            return OverrideDrawingTextureSize;
        }
        Rect rect = ((RectTransform)transform).rect;
        return new Vector2Int(Math.Max(0, Mathf.RoundToInt(rect.width)), Math.Max(0, Mathf.RoundToInt(rect.height)));
    }

    // Makes the texture match the size to draw at (a new size starts blank); false while that size is empty.
    private bool EnsureCanvas()
    {
        Vector2Int size = TextureSize();
        // The size is zero while the rectangle has no area, and every drawing call then does
        // nothing.
        if (size.x < 1 || size.y < 1)
        {
            return false;
        }
        if (texture == null || texture.width != size.x || texture.height != size.y)
        {
            if (texture != null)
            {
                // A Texture2D holds native memory that only Destroy frees.
                Destroy(texture);
            }
            texture = new Texture2D(size.x, size.y, TextureFormat.RGBA32, false);
            texture.name = "Drawing";
            canvas = new Color[size.x * size.y];
            canvasChanged = true;
            GetComponent<RawImage>().texture = texture;
        }
        return true;
    }

    private bool ToPixel(Vector2 screenPosition, out int x, out int y)
    {
        RectTransform rectTransform = (RectTransform)transform;
        x = 0;
        y = 0;
        // Passing no camera maps points correctly for a canvas in Screen Space - Overlay mode.
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPosition, null, out Vector2 local))
        {
            return false;
        }
        Rect rect = rectTransform.rect;
        if (rect.width <= 0f || rect.height <= 0f)
        {
            return false;
        }
        // Scales the rectangle to the texture: a 200-wide rectangle over a 100-pixel texture puts
        // a point 150 from its left edge at pixel 75.
        x = ClampX((float)((double)(local.x - rect.x) / rect.width * ImageWidth));
        y = ClampY((float)((double)(local.y - rect.y) / rect.height * ImageHeight));
        return true;
    }

    // The pixel a position falls in; the small allowance keeps a position on a pixel's edge from rounding into the one before.
    private int ClampX(float x)
    {
        // Clamped so that a point on the right edge, such as 100 in a 100-wide texture, falls in
        // pixel 99.
        return Mathf.Clamp(Mathf.FloorToInt(x + 0.001f), 0, ImageWidth - 1);
    }

    private int ClampY(float y)
    {
        return Mathf.Clamp(Mathf.FloorToInt(y + 0.001f), 0, ImageHeight - 1);
    }
}
