/*
 * Default content source for CustomScroller, which calls these virtual methods for the cell count,
 * each cell's size along the scroll axis, whether one-unit dividers separate cells, and to fill
 * new or reused cells. The defaults give ten cells, each labelled with its index. The scroller's
 * Awake sets the scroller field. UpdateScrollerContent then asks it to recompute layout after the
 * data changes.
 */
using TMPro;
using UnityEngine;

public class CustomScrollerContent : MonoBehaviour
{
    [HideInInspector]
    public CustomScroller scroller;

    public void UpdateScrollerContent()
    {
        if (scroller != null)
            scroller.RefreshScrollerContent();
    }

    public virtual int ReturnNumberOfCells()
    {
        return 10;
    }

    public virtual float ReturnSizeForCell(int cellNum)
    {
        // Sizes are along the scroll axis: height for a vertical scroller, width for a horizontal
        // one.
        if (cellNum == 1)
            return 50;
        else
            return 100;
    }

    public virtual void CreateContent(RectTransform cell, int cellNum)
    {
        GameObject go = new GameObject();
        go.name = "text";
        go.transform.SetParent(cell.transform);
        TextMeshProUGUI textMeshProUGUI = go.AddComponent<TextMeshProUGUI>();
        textMeshProUGUI.text = " " + cellNum;
        textMeshProUGUI.fontSize = 10;
        textMeshProUGUI.alignment = TextAlignmentOptions.Center;
        RectTransform rectTransform = textMeshProUGUI.rectTransform;
        rectTransform.localScale = Vector3.one;
        rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
        rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
        rectTransform.offsetMin = new Vector2(0, rectTransform.offsetMin.y);
        rectTransform.offsetMax = new Vector2(0, rectTransform.offsetMax.y);
        rectTransform.sizeDelta = new Vector2(200, 0);
        // Pivot at the bottom centre with zero height, anchored to the cell's centre, so the label
        // is placed by its baseline box at the middle.
        rectTransform.pivot = new Vector2(0.5f, 0);
        rectTransform.anchoredPosition = Vector3.zero;
    }

    public virtual void UpdateContent(RectTransform cell, int cellNum)
    {
        // Assumes the text child added by CreateContent; a subclass that overrides one of these
        // two methods needs a matching override of the other.
        TextMeshProUGUI textMeshProUGUI = cell.GetComponentInChildren<TextMeshProUGUI>();
        textMeshProUGUI.text = " " + cellNum;
    }

    /// <summary>
    /// True makes the scroller add one unit of space before each cell.
    /// </summary>
    public virtual bool HasDivider()
    {
        return true;
    }
}
