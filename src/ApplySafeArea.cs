using UnityEngine;

public class ApplySafeArea : MonoBehaviour
  {
  // Use this for initialization
  private void Start ()
    {
    Rect safeArea = Screen.safeArea;

    RectTransform panel = GetComponent<RectTransform>();

    float sxr = 640f / Screen.width;
    float syr = 960f / Screen.height;
    
    panel.offsetMin = new Vector2 (safeArea.x * sxr, safeArea.y * syr);
    panel.offsetMax = new Vector2 (-(Screen.width - safeArea.xMax) * sxr, -(Screen.height - safeArea.yMax) * syr);
    }
  }
