/*
 * Keeps only the cells that overlap this object's own rect alive, for content described by a
 * CustomScrollerContent on the same GameObject. RefreshScrollerContent pools the visible cells and
 * sizes scrollContent to the sum of the cell sizes. The next Update then lays out cells from index
 * 0 until the viewport is full. ScrollerMoved, called from outside as the content moves, adds
 * neighbours at either end of the visible run and hides cells that have left the view. Hidden
 * cells go back to the pool, except explicit ones. Each cell's GameObject name holds its index,
 * and later passes use it to decide which neighbour to add.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using UnityEngine;

public class CustomScroller : MonoBehaviour
{
    public RectTransform scrollContent;
    public bool scrollsHorizontally = false;
    public bool debug = false;

    /// <summary>
    /// Inactive pooled cells. CreateCell takes from the front and passes them to UpdateContent
    /// rather than CreateContent.
    /// </summary>
    private List<RectTransform> freeCells = new List<RectTransform>();
    /// <summary>
    /// Active cells in ascending index order, so the first and last entries are the edges
    /// ScrollerMoved extends.
    /// </summary>
    private List<RectTransform> currentCells = new List<RectTransform>();
    /// <summary>
    /// Caller-supplied cells keyed by index. They are shown and hidden but never pooled, and the
    /// content generator never fills them.
    /// </summary>
    private Dictionary<int, RectTransform> explicitCells = new Dictionary<int, RectTransform>();
    private CustomScrollerContent contentGenerator;
    /// <summary>
    /// Content length along the scroll axis: the sum of cell sizes, plus one unit per cell when
    /// dividers are on.
    /// </summary>
    private float totalSize = 0;
    private int numCells = 0;
    /// <summary>
    /// False until Update has laid out the initial cells; RefreshScrollerContent clears it to force
    /// a rebuild.
    /// </summary>
    private bool cellsCreated = false;
    private float initialContentOffset = 0;
    private bool mouseWasDown = false;
    public static bool mouseWasDragged = false;
    private Vector3 mouseDownPos;
    private bool snapBackToTop = false;
    private bool snapBackToBottom = false;
    private bool snapBackToLeft = false;
    private bool snapBackToRight = false;
    private RectTransform scrollerRect;
    private float averageDrag = 0;
    private float lastMouse = 0;
    private bool mouseDownInScroller;
    private float dragThreshold = 5;
    /// <summary>
    /// Counts Update calls; it appears only in debug logs.
    /// </summary>
    private int frameCount = 0;

    void Awake()
    {
        // Visibility tests measure against this component's own rect, not against scrollContent.
        scrollerRect = (RectTransform)transform;
        contentGenerator = GetComponent<CustomScrollerContent>();
        // Links back so the content's UpdateScrollerContent can call RefreshScrollerContent;
        // without a CustomScrollerContent on this object this line throws.
        contentGenerator.scroller = this;
    }

    /// <summary>
    /// Pools the visible cells, but for explicit ones, and resizes the content. The cells
    /// themselves are rebuilt on the next Update, not here.
    /// </summary>
    public void RefreshScrollerContent()
    {
        if (debug)
            Util.Log("SCROLLER REFRESHING SCROLLER CONTENT");
        // move the current cells to the free cells
        lock (freeCells)
        {
            for (int c = 0; c < currentCells.Count; c++)
            {
                RectTransform rt = currentCells[c];
                rt.gameObject.SetActive(false);
                // Explicit cells stay out of the pool, so CreateCell reuses the same object for
                // that index.
                if (!explicitCells.ContainsValue(rt))
                    freeCells.Add(rt);
            }
        }
        lock (currentCells)
        {
            currentCells.Clear();
        }

        numCells = contentGenerator.ReturnNumberOfCells();

        totalSize = 0;

        // With the default content, ten cells sum to 50 + 9 × 100 = 950, and dividers add 10,
        // giving 960.
        for (int c = 0; c < numCells; c++)
        {
            totalSize += contentGenerator.ReturnSizeForCell(c);
        }

        // calculate the total size of the content 
        if (contentGenerator.HasDivider())
            totalSize += numCells;

        if (debug)
        {
            Util.Log("NUMBER OF CELLS: " + numCells);
            Util.Log("INTIAL SCROLLER CONTENT SIZE: " + totalSize);
        }
         
        initialContentOffset = 0;

        snapBackToTop = snapBackToBottom = snapBackToLeft = snapBackToRight = false;

        // make it the correct size
        if(scrollsHorizontally){
            // Horizontally the content is pinned to the left edge and stretched to full height, so
            // sizeDelta.x alone sets its width.
            this.scrollContent.offsetMin = new Vector2(0, 0);
            this.scrollContent.sizeDelta = new Vector2(totalSize, 0);
            this.scrollContent.anchorMin = new Vector2(0, 0);
            this.scrollContent.anchorMax = new Vector2(0, 1);
        }else{
            // Vertically the top edge is pinned to the parent's top and only the height changes;
            // the width stays as configured.
            this.scrollContent.offsetMax = new Vector2(this.scrollContent.offsetMax.x, 0);
            this.scrollContent.sizeDelta = new Vector2(this.scrollContent.sizeDelta.x, totalSize);
        }

        // Cells are rebuilt by Update, so several refreshes in one frame cost a single layout.
        cellsCreated = false;
    }

    public void AddExplicitCell(int cellNum, RectTransform rt)
    {
        // Dictionary.Add throws if the index is already registered. The cell is used the next time
        // CreateCell builds that index.
        explicitCells.Add(cellNum, rt);
    }

    /// <summary>
    /// Destroys every pooled, visible and explicit cell, removing Button listeners first. Unlike
    /// RefreshScrollerContent, it neither resizes the content nor clears cellsCreated.
    /// </summary>
    public void ResetCells()
    {
        while (freeCells.Count > 0)
        {
            Button button = freeCells[0].GetComponent<Button>();
            if (button != null)
                button.onClick.RemoveAllListeners();
            Destroy(freeCells[0].gameObject);
            freeCells.RemoveAt(0);
        }

        while (currentCells.Count > 0)
        {
            Button button = currentCells[0].GetComponent<Button>();
            if (button != null)
                button.onClick.RemoveAllListeners();
            Destroy(currentCells[0].gameObject);
            currentCells.RemoveAt(0);
        }

        freeCells.Clear();
        currentCells.Clear();

        // destroy and remove any cells we created explicitly
        foreach (KeyValuePair<int, RectTransform> entry in explicitCells)
        {
            RectTransform rt = entry.Value;
            Button button = rt.GetComponent<Button>();
            if (button != null)
                button.onClick.RemoveAllListeners();
            Destroy(rt.gameObject);
        }
        explicitCells.Clear();
    }

    private void CreateInitialCells()
    {
        RectTransform transform = (RectTransform)base.transform;
        // Only enough cells to cover the viewport length are made, measured on this object's rect.
        float contentSize = transform.rect.height;
        if (scrollsHorizontally)
            contentSize = transform.rect.width;
        if (debug)
            Util.Log("CREATE INITIAL CELLS SIZE: " + contentSize + "\t" + numCells);
        
        float divSize = 0;
        if (contentGenerator.HasDivider())       // automatically add dividers?
            divSize = 1;

        float position = 0;
        for (int c = 0; c < numCells; c++)
        {
            if (debug)
                Util.Log("CREATING CELL: " + c);
            float size = contentGenerator.ReturnSizeForCell(c);

            // Each cell sits after its divider, so with dividers the first cell starts at 1, not
            // 0.
            float offsetFromEdge = divSize + position;
            CreateCell(c, offsetFromEdge, size, false);
            position += size + divSize;

            // Example with dividers and a 200-high viewport: cell 0 at 1 (size 100), cell 1 at 102
            // (size 50), cell 2 at 153. Position then reaches 253, which is at least 200, so three
            // cells are made.
            if (position >= contentSize)
                break; 
        }
    }

    private void CreateCell(int cellNum, float offsetFromEdge, float size, bool onTopOrLeft = false)
    {
        RectTransform cell;
        bool usedFreeCell = false;
        bool isExplicitCell = false;

        if (explicitCells.TryGetValue(cellNum, out cell))
        {
            isExplicitCell = true;
        }
        else
        {
            lock (freeCells)
            {
                if (freeCells.Count == 0)
                {
                    // A fresh cell is a bare RectTransform with no children until CreateContent
                    // runs below.
                    cell = new GameObject().AddComponent<RectTransform>();
                }
                else
                {
                    cell = freeCells[0];
                    cell.gameObject.SetActive(true);
                    freeCells.RemoveAt(0);
                    usedFreeCell = true;
                }
            }
        }
        cell.transform.SetParent(scrollContent.transform);
        // The name stores the index; ScrollerMoved parses it back to choose neighbours, so
        // renaming a cell breaks that lookup.
        cell.name = "" + cellNum;
        cell.transform.localScale = Vector3.one;

        if (scrollsHorizontally)
        {
            // Horizontally the cell spans the full height, with its bottom-left pivot placed
            // offsetFromEdge to the right of the left edge.
            cell.anchorMin = new Vector2(0, 0);
            cell.anchorMax = new Vector2(0, 1);
            cell.offsetMin = new Vector2(cell.offsetMin.x, 0);
            cell.offsetMax = new Vector2(cell.offsetMax.x, 0);
            cell.pivot = new Vector2(0, 0);
            cell.sizeDelta = new Vector2(size, cell.sizeDelta.y);
            cell.anchoredPosition = new Vector3(offsetFromEdge, 0, 0);
        }
        else
        {
            // Vertically the cell stretches across the content's width, with its top-left pivot
            // placed offsetFromEdge below the top.
            cell.anchorMin = new Vector2(0, 1);
            cell.anchorMax = new Vector2(1, 1);
            cell.offsetMin = new Vector2(0, cell.offsetMin.y);
            cell.offsetMax = new Vector2(0, cell.offsetMax.y);
            cell.pivot = new Vector2(0, 1);
            cell.sizeDelta = new Vector2(cell.sizeDelta.x, size);
            cell.anchoredPosition = new Vector3(0, -offsetFromEdge, 0);
        }
        lock (currentCells)
        {
            // Cells added before the first go to the front, so currentCells stays sorted by index.
            if (onTopOrLeft)
            {
                currentCells.Insert(0, cell);
            }
            else
            {
                currentCells.Add(cell);
            }
        }
        if (isExplicitCell)     // if cell was explicit, nothing more to do 
        {
            cell.gameObject.SetActive(true);
            return;
        }
        // Pooled cells already carry the children made for them, so only their data changes; new
        // cells are built from scratch.
        if (usedFreeCell)
            contentGenerator.UpdateContent(cell, cellNum);
        else
            contentGenerator.CreateContent(cell, cellNum);
    }

    public void ScrollerMoved()
    {
        // Until Update has created the initial cells there is nothing to extend from.
        if (currentCells.Count == 0)
            return;

        // keep checking for new and lost cells until there are no more changes
        bool changedContents = true;
        // Divider gap placed between neighbours when new cells are positioned.
        float offsetFromTopEdge = 0;
        if (contentGenerator.HasDivider())
            offsetFromTopEdge = 1;
        // Repeats because one added cell can still leave a gap, such as after a fast scroll past
        // several short cells.
        while (changedContents)
        {
            changedContents = false;
            // C# lock is reentrant on the same thread, so CreateCell's own locks on currentCells
            // inside this block don't block.
            lock (currentCells)
            {
                /* let's check if we can create new cells */
                if (scrollsHorizontally)
                {
                    RectTransform firstCell = currentCells[0];
                    if (RectUtil.RightOfLeftEdge(scrollerRect, firstCell))    // new cell is created
                    {
                        int firstCellNum = Convert.ToInt32(firstCell.name);
                        if (firstCellNum != 0)
                        {
                            float size = contentGenerator.ReturnSizeForCell(firstCellNum - 1); // size of the new cell
                            // The new left cell ends one divider before the current first cell's
                            // x.
                            CreateCell(firstCellNum - 1, firstCell.localPosition.x - size - offsetFromTopEdge, size, true);
                            changedContents = true;
                        }
                    }
                    RectTransform lastCell = currentCells[currentCells.Count - 1];
                    if (RectUtil.LeftOfRightEdge(scrollerRect, lastCell))
                    {
                        int lastCellNum = Convert.ToInt32(lastCell.name);
                        if (lastCellNum < contentGenerator.ReturnNumberOfCells() - 1)
                        {
                            float size = contentGenerator.ReturnSizeForCell(lastCellNum + 1); // size of the new cell
                            CreateCell(lastCellNum + 1, lastCell.localPosition.x + lastCell.rect.width + offsetFromTopEdge, size, false);
                            changedContents = true;
                        }
                    }
                }
                else
                {
                    RectTransform firstCell = currentCells[0];
                    if (RectUtil.BelowTop(scrollerRect, firstCell))    // new cell is created
                    {
                        int firstCellNum = Convert.ToInt32(firstCell.name);
                        if (firstCellNum != 0)
                        {
                            float size = contentGenerator.ReturnSizeForCell(firstCellNum - 1); // size of the new cell
                            if (debug)
                                Util.Log(frameCount + " ADD CELL ABOVE: " + firstCellNum + "\t" + firstCell.localPosition.y + "\t" + size);
                            // Example: cell 2 at localPosition.y −153, cell 1 of size 50, divider
                            // 1 gives −1 + 153 − 50 = 102, cell 1's original offset.
                            CreateCell(firstCellNum - 1, -offsetFromTopEdge - firstCell.localPosition.y - size, size, true);
                            changedContents = true;
                        }
                    }
                    RectTransform lastCell = currentCells[currentCells.Count - 1];
                    if (RectUtil.AboveBottom(scrollerRect, lastCell))
                    {
                        int lastCellNum = Convert.ToInt32(lastCell.name);
                        if (lastCellNum < contentGenerator.ReturnNumberOfCells() - 1)
                        {
                            if (debug)
                                Util.Log(frameCount + " ADD CELL BELOW: " + lastCellNum + " (" + lastCell.name + ") \t" + lastCell.rect.y);
                            float size = contentGenerator.ReturnSizeForCell(lastCellNum + 1); // size of the new cell
                            // Example: last cell 2 at y −153 with height 100 gives 1 + 153 + 100 =
                            // 254 for cell 3.
                            CreateCell(lastCellNum + 1, offsetFromTopEdge - lastCell.localPosition.y + lastCell.rect.height, size);
                            changedContents = true;
                        }
                    }
                }
            }
        }

        /* now let's loop through the current cells and check if any of them are gone */

        lock (currentCells)
        {
            // Pooled cells are taken out of currentCells after this loop, so adding them to
            // freeCells does not shift the indices being walked; an explicit cell is taken out at
            // once, and the walk steps back one.
            for (int c = 0; c < currentCells.Count; c++)
            {
                RectTransform rt = currentCells[c];
                if (!RectUtil.RectsIntersect(scrollerRect, rt))
                {    // cell has been scrolled out
                    rt.gameObject.SetActive(false);
                    // Explicit status is looked up by the index parsed from the name, which is −1
                    // when parsing fails.
                    if (explicitCells.ContainsKey(StringUtils.toInt(rt.name, -1)))
                    { // if it was explicitly created, just remove from current cells
                        currentCells.Remove(rt);
                        c--;
                    }
                    else
                    {
                        lock (freeCells)
                        {
                            freeCells.Add(rt);
                        }
                    }
                }
            }
            lock (freeCells)
            {
                for (int c = 0; c < freeCells.Count; c++)
                {
                    // This also tries cells pooled in earlier passes, which are no longer in
                    // currentCells; Remove just returns false for those.
                    currentCells.Remove(freeCells[c]); // remove the free cells from the list of current cells
                }
            }
        }
    }

    void Update()
    {
        frameCount++;
        if (cellsCreated)
            return;  // catches the rare case when cells were created before content made of the right size
        CreateInitialCells();
        // Records the content's top offset at the moment the initial layout is made.
        initialContentOffset = scrollContent.offsetMax.y;
        cellsCreated = true;
    }
}
