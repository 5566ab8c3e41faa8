/*
 * Edits RectTransform size, offsets and world position on GameObjects, and compares RectTransforms
 * in world space. Most queries convert a rect's local min and max corners to world points with
 * TransformPoint and work only on those two points, so each rect is treated as axis-aligned.
 * NormalizedPositionInRect and its inverse run 0 to 1 from left to right and from top to bottom.
 */
using UnityEngine;

public class RectUtil : MonoBehaviour
{
    /// <summary>
    /// Only the width in sizeDelta changes. With stretched anchors, that width is the difference
    /// from the anchor span, not an absolute width.
    /// </summary>
    public static void SetWidth(GameObject o, float w) {
        RectTransform rt = o.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(w, rt.sizeDelta.y);
    }
	
    public static void SetHeight(GameObject o, float h) {
        RectTransform rt = o.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(rt.sizeDelta.x, h);
    }
	
    /// <summary>
    /// Setting offsetMin moves the lower-left corner and changes both sizeDelta and
    /// anchoredPosition. Writing the saved sizeDelta back restores the size, so the net effect is a
    /// shift. With pivot 0.5, raising offsetMin.x by 10 shrinks the width by 10 and moves
    /// anchoredPosition.x by 5; restoring the size leaves a 5-unit move.
    /// </summary>
    public static void SetOffsetMin(GameObject o, Vector2 offsetMin) {
        RectTransform rt = o.GetComponent<RectTransform>();
        var prevSize = rt.sizeDelta;
        rt.offsetMin = offsetMin;
        rt.sizeDelta = prevSize;
    }
    /// <summary>
    /// Same shift pattern as SetOffsetMin, pinned on the upper-right corner. With pivot 0.5,
    /// raising offsetMax.x by 10 moves anchoredPosition.x by 5.
    /// </summary>
    public static void SetOffsetMax(GameObject o, Vector2 offsetMax) {
        RectTransform rt = o.GetComponent<RectTransform>();
        var prevSize = rt.sizeDelta;
        rt.offsetMax = offsetMax;
        rt.sizeDelta = prevSize;
    }
	
    /// <summary>
    /// Single-axis forms of the two offset setters, leaving the other axis of the offset as it was.
    /// </summary>
    public static void SetOffsetMinX(GameObject o, float x) {
        RectTransform rt = o.GetComponent<RectTransform>();
        var prevSize = rt.sizeDelta;
        rt.offsetMin = new Vector2(x, rt.offsetMin.y);
        rt.sizeDelta = prevSize;
    }
    public static void SetOffsetMinY(GameObject o, float y) {
        RectTransform rt = o.GetComponent<RectTransform>();
        var prevSize = rt.sizeDelta;
        rt.offsetMin = new Vector2(rt.offsetMin.x, y);
        rt.sizeDelta = prevSize;
    }
    public static void SetOffsetMaxX(GameObject o, float x) {
        RectTransform rt = o.GetComponent<RectTransform>();
        var prevSize = rt.sizeDelta;
        rt.offsetMax = new Vector2(x, rt.offsetMax.y);
        rt.sizeDelta = prevSize;
    }
    public static void SetOffsetMaxY(GameObject o, float y) {
        RectTransform rt = o.GetComponent<RectTransform>();
        var prevSize = rt.sizeDelta;
        rt.offsetMax = new Vector2(rt.offsetMax.x, y);
        rt.sizeDelta = prevSize;
    }
	
    /// <summary>
    /// Sets one axis of the world position and keeps the other two.
    /// </summary>
    public static void SetX(GameObject o, float x) {
        RectTransform rt = o.GetComponent<RectTransform>();
        var prevSize = rt.sizeDelta;
        rt.position = new Vector3(x, rt.position.y, rt.position.z);
        rt.sizeDelta = prevSize;
    }
    public static void SetY(GameObject o, float y) {
        RectTransform rt = o.GetComponent<RectTransform>();
        var prevSize = rt.sizeDelta;
        rt.position = new Vector3(rt.position.x, y, rt.position.z);
        rt.sizeDelta = prevSize;
    }
    public static void SetZ(GameObject o, float z) {
        RectTransform rt = o.GetComponent<RectTransform>();
        var prevSize = rt.sizeDelta;
        rt.position = new Vector3(rt.position.x, rt.position.y, z);
        rt.sizeDelta = prevSize;
    }

    /// <summary>
    /// g must carry a RectTransform, or the as cast gives null. Rect.Contains on the mapped local
    /// point checks x and y only.
    /// </summary>
    public static bool ContainsWorldPoint(GameObject g, Vector3 worldPoint) {
        RectTransform rt = g.transform as RectTransform;
        Vector3 mappedPoint = rt.InverseTransformPoint(worldPoint);
        return rt.rect.Contains(mappedPoint);
    }

    /// <summary>
    /// Returns the gaps between rt and rt0 as fractions of rt0's world width and height, in the
    /// order left, right, top, bottom. For example, rt0 over x 0 to 200 and rt over 50 to 150 give
    /// left 0.25 and right 0.25. A side of rt outside rt0 gives a negative value, raised to 0 when
    /// clamp is set. A zero-sized rt0 divides by zero.
    /// </summary>
    public static Vector4 NormalizedOffsetsInsideOfRect(RectTransform rt, RectTransform rt0, bool clamp) {
        Rect rect = rt.rect;
        Rect rect0 = rt0.rect;
		
        Vector3 min = rt.TransformPoint(new Vector3(rect.x, rect.y, 0));
        Vector3 max = rt.TransformPoint(new Vector3(rect.x + rect.width, rect.y + rect.height, 0));
        Vector3 min0 = rt0.TransformPoint(new Vector3(rect0.x, rect0.y, 0));
        Vector3 max0 = rt0.TransformPoint(new Vector3(rect0.x + rect0.width, rect0.y + rect0.height, 0));

		var totalWidth = max0.x - min0.x;
		var totalHeight = max0.y - min0.y;
        var left = (min.x - min0.x) / totalWidth;
        var right = (max0.x - max.x) / totalWidth;
        var top = (max0.y - max.y) / totalHeight;
        var bottom = (min.y - min0.y) / totalHeight;
		
        var result = new Vector4(left, right, top, bottom);
        if (clamp) {
            result[0] = Mathf.Clamp01(result[0]);
            result[1] = Mathf.Clamp01(result[1]);
            result[2] = Mathf.Clamp01(result[2]);
            result[3] = Mathf.Clamp01(result[3]);
        }
		
		return result;
	}
	
    /// <summary>
    /// y is flipped so 0 is the top edge: over world y 0 to 100, a point at y 25 gives 0.75.
    /// </summary>
    public static Vector2 NormalizedPositionInRect(RectTransform rt, Vector2 worldPoint, bool clamp) {
        Rect rect = rt.rect;
		
        Vector3 min = rt.TransformPoint(new Vector3(rect.x, rect.y, 0));
        Vector3 max = rt.TransformPoint(new Vector3(rect.x + rect.width, rect.y + rect.height, 0));

		var totalWidth = max.x - min.x;
		var totalHeight = max.y - min.y;
		
		Vector2 normalizedPoint = new Vector2((worldPoint.x - min.x) / totalWidth, 1f - ((worldPoint.y - min.y) / totalHeight));
        if (clamp) {
            normalizedPoint.x = Mathf.Clamp01(normalizedPoint.x);
            normalizedPoint.y = Mathf.Clamp01(normalizedPoint.y);
        }

        return normalizedPoint;
    }
	
    /// <summary>
    /// Inverse of NormalizedPositionInRect: y counts down from the top, so (0.5, 0.75) over x 0 to
    /// 200 and y 0 to 100 gives (100, 25).
    /// </summary>
    public static Vector2 NormalizedPositionInRectToGlobalLocation(RectTransform rt, Vector2 normPoint) {
        Rect rect = rt.rect;
        Vector3 min = rt.TransformPoint(new Vector3(rect.x, rect.y, 0));
        Vector3 max = rt.TransformPoint(new Vector3(rect.x + rect.width, rect.y + rect.height, 0));

		var totalWidth = max.x - min.x;
		var totalHeight = max.y - min.y;
		
        return new Vector2(min.x + totalWidth * normPoint.x, max.y - totalHeight * normPoint.y);
    }
	
    /// <summary>
    /// Rect.Overlaps uses strict comparisons, so rects that only share an edge do not count as
    /// intersecting.
    /// </summary>
    public static bool RectsIntersect(RectTransform rt1, RectTransform rt2) {

        Rect rect = rt1.rect;
        Rect rect0 = rt2.rect;

        Vector3 min = rt1.TransformPoint(new Vector3(rect.x, rect.y, 0));
        Vector3 max = rt1.TransformPoint(new Vector3(rect.x + rect.width, rect.y + rect.height, 0));
        Vector3 min0 = rt2.TransformPoint(new Vector3(rect0.x, rect0.y, 0));
        Vector3 max0 = rt2.TransformPoint(new Vector3(rect0.x + rect0.width, rect0.y + rect0.height, 0));
        Rect previousRect = new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
        Rect thisRect = new Rect(min0.x, min0.y, max0.x - min0.x, max0.y - min0.y);

        return previousRect.Overlaps(thisRect);
    }
    
    /// <summary>
    /// True when every edge of rt2 lies inside, or exactly on, the matching edge of rt1.
    /// </summary>
    public static bool FullyContains(RectTransform rt1, RectTransform rt2) {
        Rect rect = rt1.rect;
        Rect rect0 = rt2.rect;
        Vector3 min = rt1.TransformPoint(new Vector3(rect.x, rect.y, 0));
        Vector3 max = rt1.TransformPoint(new Vector3(rect.x + rect.width, rect.y + rect.height, 0));
        Vector3 min0 = rt2.TransformPoint(new Vector3(rect0.x, rect0.y, 0));
        Vector3 max0 = rt2.TransformPoint(new Vector3(rect0.x + rect0.width, rect0.y + rect0.height, 0));
        if(max0.y <= max.y && min0.y >= min.y && min0.x >= min.x && max0.x <= max.x) return true;
        else return false;
     }
	
    /// <summary>
    /// These edge tests compare single world coordinates with strict inequalities, so equal edges
    /// give false. FullyBelow needs rt2's top to be under rt1's bottom.
    /// </summary>
    public static bool FullyBelow(RectTransform rt1, RectTransform rt2) {
        Rect rect = rt1.rect;
        Rect rect0 = rt2.rect;
        Vector3 min = rt1.TransformPoint(new Vector3(rect.x, rect.y, 0));
        Vector3 max0 = rt2.TransformPoint(new Vector3(rect0.x + rect0.width, rect0.y + rect0.height, 0));
        if(max0.y < min.y) return true;
        else return false;
    }
    /// <summary>
    /// rt2's bottom must be above rt1's top.
    /// </summary>
    public static bool FullyAbove(RectTransform rt1, RectTransform rt2) {
        Rect rect = rt1.rect;
        Rect rect0 = rt2.rect;
        Vector3 max = rt1.TransformPoint(new Vector3(rect.x + rect.width, rect.y + rect.height, 0));
        Vector3 min0 = rt2.TransformPoint(new Vector3(rect0.x, rect0.y, 0));
        if(min0.y > max.y) return true;
        else return false;
    }
    /// <summary>
    /// Point form: true when lowerPoint's y is above rt's top.
    /// </summary>
    public static bool FullyAbove(Vector3 lowerPoint, RectTransform rt) {
        Rect rect = rt.rect;
        Vector3 max = rt.TransformPoint(new Vector3(rect.x + rect.width, rect.y + rect.height, 0));
        if(lowerPoint.y > max.y) return true;
        else return false;
    }
    /// <summary>
    /// True when rt2's top is below rt1's top, wherever its bottom is.
    /// </summary>
    public static bool BelowTop(RectTransform rt1, RectTransform rt2) {
        Rect rect = rt1.rect;
        Rect rect0 = rt2.rect;
        Vector3 max = rt1.TransformPoint(new Vector3(rect.x + rect.width, rect.y + rect.height, 0));
        Vector3 max0 = rt2.TransformPoint(new Vector3(rect0.x + rect0.width, rect0.y + rect0.height, 0));
        if(max0.y < max.y) return true;
        else return false;
    }
    /// <summary>
    /// Compares bottoms: rt2's bottom must be above rt1's bottom.
    /// </summary>
    public static bool AboveBottom(RectTransform rt1, RectTransform rt2) {
        Rect rect = rt1.rect;
        Rect rect0 = rt2.rect;
        Vector3 min = rt1.TransformPoint(new Vector3(rect.x, rect.y, 0));
        Vector3 min0 = rt2.TransformPoint(new Vector3(rect0.x, rect0.y, 0));
        if(min0.y > min.y) return true;
        else return false;
    }
    /// <summary>
    /// Compares left edges: rt2 starts to the right of rt1's left edge.
    /// </summary>
    public static bool RightOfLeftEdge(RectTransform rt1, RectTransform rt2) {
        Rect rect = rt1.rect;
        Rect rect0 = rt2.rect;
        Vector3 min = rt1.TransformPoint(new Vector3(rect.x, rect.y, 0));
        Vector3 min0 = rt2.TransformPoint(new Vector3(rect0.x, rect0.y, 0));
        if(min0.x > min.x) return true;
        else return false;
    }
    /// <summary>
    /// Compares right edges: rt2 ends to the left of rt1's right edge.
    /// </summary>
    public static bool LeftOfRightEdge(RectTransform rt1, RectTransform rt2) {
        Rect rect = rt1.rect;
        Rect rect0 = rt2.rect;
        Vector3 max = rt1.TransformPoint(new Vector3(rect.x + rect.width, rect.y + rect.height, 0));
        Vector3 max0 = rt2.TransformPoint(new Vector3(rect0.x + rect0.width, rect0.y + rect0.height, 0));
        if(max0.x < max.x) return true;
        else return false;
    }
	
}
