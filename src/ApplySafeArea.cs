/*
 * Insets this panel once at start so it covers only the device safe area.
 */
using UnityEngine;

public class ApplySafeArea : MonoBehaviour
  {
  // Use this for initialization
  private void Start ()
    {
    Rect safeArea = Screen.safeArea;

    RectTransform panel = GetComponent<RectTransform>();

    // Pixel insets are scaled to 640 by 960 units; e.g. a screen width of 1280 gives a factor of
    // 0.5.
    float scaleX = 640f / Screen.width;
    float scaleY = 960f / Screen.height;
    
    panel.offsetMin = new Vector2 (safeArea.x * scaleX, safeArea.y * scaleY);
    panel.offsetMax = new Vector2 (-(Screen.width - safeArea.xMax) * scaleX, -(Screen.height - safeArea.yMax) * scaleY);
    }
  }
