/*
 * Sizes this rect to its parent's width less a margin on each side, with the height set from a
 * height-to-width ratio and both shrunk to fit the parent's height. A ratio of -1 means the ratio
 * is taken from the rect's current size on the first Update.
 */
using UnityEngine;

public class BodySizer : MonoBehaviour
  {
  public float widthMarginNormalized = 0.02f;
  public float heightRatio = -1f;
  public float explicitHeight;
  private RectTransform rt;
  private float lastWidth;
  private float lastHeight;
  
  private void Start ()
    {
    rt = GetComponent <RectTransform> ();
    }

  private void Update ()
    {
    if (heightRatio != -1f)
      {
      // Sizing is recomputed only when this rect's own size differs from the size recorded at the
      // end of the last frame.
      if (rt.rect.width != lastWidth || rt.rect.height != lastHeight)
        {
        float newHeightRatio = heightRatio;
      
        RectTransform parentRT = transform.parent.GetComponent <RectTransform> ();
        float parentWidth = parentRT.rect.width;
        float parentHeight = parentRT.rect.height;
      
        float mainWidth = parentWidth * (1f - widthMarginNormalized * 2);
        float mainHeight = mainWidth * newHeightRatio;
      
        // E.g. parent 600 by 800, margin 0.02 and ratio 1.5 give width 576 and height 864, which
        // is shrunk by 800/864 to about 533 by 800.
        if (mainHeight > parentHeight)
          {
          float shrinkFactor = parentHeight / mainHeight;
          mainWidth *= shrinkFactor;
          mainHeight *= shrinkFactor;
          }
      
        // A nonzero explicitHeight replaces the height, but the width keeps the ratio-based value.
        if (explicitHeight != 0)
          rt.sizeDelta = new Vector2 (mainWidth, explicitHeight);
        else
          rt.sizeDelta = new Vector2 (mainWidth, mainHeight);
        }
      }
    else
      { //this has to run on the first Update (not the Start() or the Awake())
      heightRatio = rt.sizeDelta.y / rt.sizeDelta.x;
      Util.Log ("SETTING RATIO: " + rt.sizeDelta.x + "\t" + rt.sizeDelta.y + "\t" + heightRatio);
      }
    
    lastWidth = rt.rect.width;
    lastHeight = rt.rect.height;
    }
  }
