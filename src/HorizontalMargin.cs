/*
 * Each frame sets this rect's width to the parent's width less normalizedMargin on each side; a
 * margin of 0.1 on a width of 500 gives 400.
 */
using UnityEngine;

public class HorizontalMargin : MonoBehaviour {
  RectTransform rt;
  public float normalizedMargin;

  void Start() {
    rt = GetComponent<RectTransform>();
  }

  void Update() {
    float width = transform.parent.GetComponent<RectTransform>().rect.width
      * (1 - normalizedMargin * 2);
    rt.sizeDelta = new Vector2(
        width,
        rt.sizeDelta.y);
  }
}
