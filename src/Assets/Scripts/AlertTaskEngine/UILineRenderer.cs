/*
 * Draws a polyline inside a RectTransform as UI mesh quads, and converts between pixel and
 * normalized coordinates for its points. OnPopulateMesh scales each normalized point (0 to 1
 * across the rect) into local space, then builds one rotated quad per segment. It adds a joining
 * quad at each bend and can add an optional midpoint square on the first segment. SetPoint and
 * SetPointNormalized write into the shared points array and call SetVerticesDirty, which makes the
 * mesh rebuild through OnPopulateMesh. The query helpers read the same array and scale results by
 * the full rect size.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILineRenderer : MaskableGraphic
{
    [SerializeField] protected float lineThickness = 2;
    [SerializeField] protected bool useMargins;
    [SerializeField] protected Vector2 margin;
    /// <summary>
    /// Points are normalized: (0,0) is the rect's bottom-left corner and (1,1) its top-right.
    /// </summary>
    [SerializeField] public Vector2[] points;
    [SerializeField] protected bool showMidpoint;
    [SerializeField] protected Color midPointColor = Color.black;

    /// <summary>
    /// One four-vertex buffer is reused for every quad; FillVertices overwrites it before each
    /// AddUIVertexQuad call.
    /// </summary>
    private UIVertex[] vertList = new UIVertex[4];

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // Fewer than two points cannot form a segment, so the field itself is replaced with a
        // bottom-left to top-right diagonal, which later calls keep.
        if (points == null || points.Length < 2)
        {
            points = new[] { new Vector2(0f, 0f), new Vector2(1f, 1f) };
        }

        var w = rectTransform.rect.width;
        var h = rectTransform.rect.height;
        // The pivot offset moves normalized (0,0) to the rect's bottom-left corner. Example: a
        // 200x100 rect with pivot (0.5,0.5) gives offsets (-100,-50), so point (0.5,1) lands at
        // (0,50).
        var offsetX = -rectTransform.pivot.x * rectTransform.rect.width;
        var offsetY = -rectTransform.pivot.y * rectTransform.rect.height;


        if (useMargins)
        {
            // Margins shrink the drawing area and shift it by half the margin, so the inset is
            // equal on both sides. Example: margin (20,10) on a 200-wide rect gives w=180 and
            // offsetX=-90.
            w -= margin.x;
            h -= margin.y;
            offsetX += margin.x / 2f;
            offsetY += margin.y / 2f;
        }

        vh.Clear();
        Vector2 prevV1 = Vector2.zero;
        Vector2 prevV2 = Vector2.zero;

        for (var i = 1; i < points.Length; i++)
        {
            var p1 = points[i - 1];
            var p2 = points[i];
            p1 = new Vector2(p1.x * w + offsetX, p1.y * h + offsetY);
            p2 = new Vector2(p2.x * w + offsetX, p2.y * h + offsetY);
            // Quaternion.Euler expects degrees, so the Atan2 result is converted from radians.
            var angle = Mathf.Atan2(p2.y - p1.y, p2.x - p1.x) * 180f / Mathf.PI;
            var angles = new Vector3(0, 0, angle);

            // Each end is first widened straight up and down by half the thickness. Rotating those
            // offsets about the end point by the segment angle then makes them perpendicular to
            // the segment.
            var v1 = p1 + new Vector2(0, -lineThickness / 2);
            var v2 = p1 + new Vector2(0, +lineThickness / 2);
            var v3 = p2 + new Vector2(0, +lineThickness / 2);
            var v4 = p2 + new Vector2(0, -lineThickness / 2);

            v1 = RotatePointAroundPivot(v1, p1, angles);
            v2 = RotatePointAroundPivot(v2, p1, angles);
            v3 = RotatePointAroundPivot(v3, p2, angles);
            v4 = RotatePointAroundPivot(v4, p2, angles);

            FillVertices(vertList, new[] { v1, v2, v3, v4 }, false);
            vh.AddUIVertexQuad(vertList);

            // Show midPoint
            if (i == 1)
            {
                if (showMidpoint)
                {
                    // On a zero-length first segment v1 equals v4, and the normalized direction
                    // would be zero, so the square is skipped.
                    if (v1 != v4)
                    {
                        var midCeil = (v2 + v3) / 2;
                        var midFloor = (v1 + v4) / 2;
                        // The square has side lineThickness and sits on the first segment's
                        // midpoint. Its offset runs along the segment direction, from the
                        // midpoints of the top and bottom edges.
                        var offset = lineThickness / 2 * (v4 - v1).normalized;
                        var v1m = midCeil - offset;
                        var v2m = midCeil + offset;
                        var v3m = midFloor + offset;
                        var v4m = midFloor - offset;

                        FillVertices(vertList, new[] { v1m, v2m, v3m, v4m }, true);
                        vh.AddUIVertexQuad(vertList);
                    }
                }
            }
            else
            {
                // From the second segment on, this quad bridges the previous segment's end edge to
                // this segment's start edge, so bends have no gap.
                FillVertices(vertList, new[] { prevV1, prevV2, v1, v2 }, false);
                vh.AddUIVertexQuad(vertList);
            }

            prevV1 = v3;
            prevV2 = v4;
        }
    }

    /// <summary>
    /// Uses midPointColor when midPoint is set, otherwise the Graphic's color. verts must hold at
    /// least vertices.Length entries.
    /// </summary>
    protected void FillVertices(UIVertex[] verts, Vector2[] vertices, bool midPoint = false)
    {
        for (int i = 0; i < vertices.Length; i++)
        {
            UIVertex vertex = UIVertex.simpleVert;
            vertex.color = midPoint ? midPointColor : color;
            vertex.position = vertices[i];
            verts[i] = vertex;
        }
    }

    /// <summary>
    /// Takes Vector3 so Quaternion.Euler can be applied. Vector2 arguments arrive with z=0, and the
    /// result is narrowed back by the caller.
    /// </summary>
    protected Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles)
    {
        Vector3 dir = point - pivot; // get point direction relative to pivot
        dir = Quaternion.Euler(angles) * dir; // rotate it
        point = dir + pivot; // calculate rotated point
        return point; // return it
    }

    /** Set a point value.
	 * @param index The point index to change, a value between 0 and length-1.
	 * @param position The target position in pixels.
	 */

    public void SetPoint(int index, Vector2 position)
    {
        // Divides by the full rect size, not the margin-reduced size. Example: x=50 on a 200-wide
        // rect becomes 0.25.
        position.x /= GetComponent<RectTransform>().rect.width;
        position.y /= GetComponent<RectTransform>().rect.height;

        SetPointNormalized(index, position);
    }

    /** Change a point value.
	 * @param index The point index to change, a value between 0 and length-1.
	 * @param position The target position, normalized as a value between 0 and 1.
	 */
    public void SetPointNormalized(int index, Vector2 position)
    {
        // Growing the array copies the old points, and new gaps between the old end and index stay
        // at (0,0).
        if (index >= points.Length)
        {
            var tmp = points;
            points = new Vector2[index + 1];

            for (var i = 0; i < tmp.Length; i++)
            {
                points[i] = tmp[i];
            }
        }

        points[index] = position;
        // Marks the mesh for rebuild so OnPopulateMesh redraws with the new point.
        SetVerticesDirty();
    }

    /// <summary>
    /// Averages two points in normalized space. An out-of-range index logs an error and returns
    /// (0,0).
    /// </summary>
    public Vector2 GetMidPointNormalized(int indexStart = 0, int indexEnd = 1)
    {
        if (indexStart < 0 || indexStart >= points.Length)
        {
            Debug.LogError("Requested midpoint out of range.");
            return new Vector2();
        }

        if (indexEnd < 0 || indexEnd >= points.Length)
        {
            Debug.LogError("Requested midpoint out of range.");
            return new Vector2();
        }

        var xMid = points[indexStart].x + points[indexEnd].x;
        var yMid = points[indexStart].y + points[indexEnd].y;

        return new Vector2(xMid, yMid) / 2;
    }

    public Vector2 GetMidPoint(int indexStart = 0, int indexEnd = 1)
    {
        var gravityCenter = GetMidPointNormalized(indexStart, indexEnd);

        // Scales by the full rect size with no pivot offset or margin, the same convention
        // SetPoint uses.
        gravityCenter.x *= GetComponent<RectTransform>().rect.width;
        gravityCenter.y *= GetComponent<RectTransform>().rect.height;

        return gravityCenter;
    }

    public bool GetCrossesY(float yCoord,  int indexStart = 0, int indexEnd = 1)
    {
        // If the line segment is horizontal, then it cannot be said to cross the line.
        if (points[indexEnd].y == points[indexStart].y)
        {
            return false;
        }

        // yCoord arrives in pixels and is normalized by rect height. Both segment ends count as
        // crossing. Example: y values 0.2 and 0.8 with height 100 and yCoord 50 give 0.5, which
        // returns true.
        yCoord /= GetComponent<RectTransform>().rect.height;

        if (points[indexEnd].y > points[indexStart].y)
        {
            return (yCoord <= points[indexEnd].y) && (yCoord >= points[indexStart].y);
        }
        else
        {
            return (yCoord >= points[indexEnd].y) && (yCoord <= points[indexStart].y);
        }
    }

    public float GetYCrossingPoint(float yCoord, int indexStart = 0, int indexEnd = 1)
    {
        // If the line segment is horizontal, then it cannot be said to cross the line.
        if (points[indexEnd].y == points[indexStart].y)
        {
            return float.NaN;
        }

        // Calculate the inverse of the slope of the line segment, in order to make a naive linear extrapolation of the actual Y-coordinate value.
        var slopeInv = (points[indexEnd].x - points[indexStart].x) / (points[indexEnd].y - points[indexStart].y);

        yCoord /= GetComponent<RectTransform>().rect.height;

        // The intercept is not limited to the segment, so GetCrossesY tells whether it lies on it.
        // Example: points (0,0),(1,1) on a 200x100 rect with yCoord 50 give 0.5, which scales to
        // 100 pixels.
        var interceptX = points[indexStart].x + slopeInv * (yCoord - points[indexStart].y);

        interceptX *= GetComponent<RectTransform>().rect.width;

        return interceptX;
    }

    public float GetDistance(int indexStart = 0, int indexEnd = 1)
    {
        if (indexStart < 0 || indexStart >= points.Length)
        {
            Debug.LogError("Requested midpoint out of range.");
            return 0;
        }

        if (indexEnd < 0 || indexEnd >= points.Length)
        {
            Debug.LogError("Requested midpoint out of range.");
            return 0;
        }

        var distVec = points[indexEnd] - points[indexStart];
        // Each axis is scaled separately before the magnitude because width and height differ.
        // Example: (0,0) to (1,1) on 200x100 gives about 223.6 pixels.
        distVec.x *= GetComponent<RectTransform>().rect.width;
        distVec.y *= GetComponent<RectTransform>().rect.height;
        return distVec.magnitude;
    }
}
