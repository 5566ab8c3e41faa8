/*
 * Sizes a GridLayoutGroup's cells to fill this rect in numX columns and numY rows, less the margin
 * on each side, recalculating only when the rect size changes. For example, width 640, margin 20,
 * numX 3 and spacing 10 give 600 / 3 - 5 = 195.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridLayoutAdjuster : MonoBehaviour {
  public int numX, numY;
  public int margin;

  RectTransform rt;

  float lastWidth;
  float lastHeight;

  public void Start() {
    rt = GetComponent<RectTransform>();
  }

  public void Update() {
    if (lastWidth == rt.rect.width &&
        lastHeight == rt.rect.height) {
      return;
    }
    
    var grid = GetComponent<GridLayoutGroup>();
    grid.cellSize = new Vector2(
      ((rt.rect.width - margin * 2) / numX) - (grid.spacing.x / 2),
      ((rt.rect.height - margin * 2) / numY));

    lastWidth = rt.rect.width;
    lastHeight = rt.rect.height;
  }
}
