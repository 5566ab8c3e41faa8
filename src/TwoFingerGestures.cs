/*
 * Pinch-zooms, and optionally rotates, a RectTransform with two touches. The first LateUpdate
 * records the starting scale and position; an AspectRatioFitter, if present, is disabled once and
 * replaced by centered anchors with the current size fixed. While exactly two touches are down,
 * the scale follows the ratio of the finger distances raised to zoomSpeed, clamped to minZoom and
 * maxZoom. The optional rotation follows the angle between the fingers, and the object moves so
 * the point first under the fingers' midpoint stays under it. Lifting a finger keeps the new scale
 * as the base for the next pinch, and Reset restores the recorded state.
 */
using UnityEngine;
using UnityEngine.UI;

public class TwoFingerGestures : MonoBehaviour {
  public float zoomSpeed = 2.0f;
  public float minZoom = 0.5f;
  public float maxZoom = 30.0f;
  public bool canRotate;

  [HideInInspector]
  public Vector3 initialScale = Vector3.zero;

  Vector2 initialPosition = Vector2.zero;

  RectTransform rt;
  Vector2 fingerOneStart = Vector2.zero;
  Vector2 fingerTwoStart = Vector2.zero;
  /// <summary>
  /// Scale at the start of the current pinch; every frame of the pinch scales from this value, not
  /// from the previous frame.
  /// </summary>
  Vector3 startScale;

  /// <summary>
  /// Gesture-start midpoint as a normalized position inside the rect, used to keep that point under
  /// the fingers.
  /// </summary>
  Vector2 originalCenterInCanvas;
  Quaternion originalAngle;

  void Start() {
    rt = GetComponent<RectTransform>();
    arf = GetComponent<AspectRatioFitter>();
  }

  [HideInInspector]
  AspectRatioFitter arf = null;

  void LateUpdate() {
    if (initialScale == Vector3.zero) {
      initialScale = startScale = rt.localScale;

      initialPosition = rt.localPosition;
    }

    // convert to scale
    if (arf != null) {
      arf.enabled = false;
      arf = null;

      Vector2 size = rt.rect.size;
      rt.anchorMin = new Vector2(0.5f, 0.5f);
      rt.anchorMax = new Vector2(0.5f, 0.5f);

      RectUtil.SetWidth(rt.gameObject, size.x);
      RectUtil.SetHeight(rt.gameObject, size.y);
    }

    if (Input.touchCount == 2) {
      // two fingers down
      Touch fingerOne = Input.GetTouch(0);
      Touch fingerTwo = Input.GetTouch(1);
      
      // A zero fingerOneStart means no gesture is in progress. The first two-touch frame records the
      // starting positions, midpoint and rotation.
      if (fingerOneStart == Vector2.zero) {
        fingerOneStart = fingerOne.position;
        fingerTwoStart = fingerTwo.position;

        Vector2 originalCenter = (fingerOneStart + fingerTwoStart) / 2;
        originalCenterInCanvas =
          RectUtil.NormalizedPositionInRect(
              rt, 
              originalCenter,
              false);

        originalAngle = rt.localRotation; 
      }

      if (canRotate) {
        // Rotates by the signed angle between the starting and current finger vectors, added to
        // the rotation at gesture start.
        Vector2 originalVector = fingerTwoStart - fingerOneStart;
        Vector2 currentVector = fingerTwo.position - fingerOne.position;
        Vector3 eulerAngles = new Vector3(
            0,
            0,
            Vector2.SignedAngle(originalVector, currentVector));

        gameObject.transform.localRotation = 
          originalAngle * Quaternion.Euler(eulerAngles);
      }
      
      float d = (fingerOneStart - fingerTwoStart).magnitude;
      float d2 = (fingerOne.position - fingerTwo.position).magnitude;

      var center = (Vector3)(fingerOne.position + fingerTwo.position) / 2;

      // Example: fingers moving from 100 to 150 apart with zoomSpeed 2 give 1.5² = 2.25 times
      // startScale.
      float f = d2 / d;
      f = Mathf.Pow(f, zoomSpeed);

      // Signs of the current x and y scale, reapplied after clamping so a mirrored object stays
      // mirrored.
      float xmul = (rt.localScale.x < 0) ? -1 : 1;
      float ymul = (rt.localScale.y < 0) ? -1 : 1;

      rt.localScale = new Vector3(startScale.x * f, Mathf.Abs(startScale.y) * f, startScale.z * f);
      if (rt.localScale.x < 0) {
        rt.localScale = new Vector3(
          -rt.localScale.x,
          rt.localScale.y,
          rt.localScale.z
          );
      }

      // Clamping tests only x, and when a limit is hit it sets all three axes to that limit.
      if (rt.localScale.x < minZoom) {
        rt.localScale = new Vector3(minZoom, minZoom, minZoom);
      }
      if (rt.localScale.x > maxZoom) {
        rt.localScale = new Vector3(maxZoom, maxZoom, maxZoom);
      }

      rt.localScale = new Vector3(
          rt.localScale.x * xmul,
          rt.localScale.y * ymul,
          rt.localScale.z);

      // now move the image such that the originalCenterInCanvas 
      // has moved to currentCenterInCanvas
      var newCenter =
        (Vector3)RectUtil.NormalizedPositionInRectToGlobalLocation(
            rt,
            originalCenterInCanvas);

      // Shifts the object by the gap between where the recorded point now lies and the current
      // midpoint.
      rt.position -= newCenter - center;
    }
    else if (fingerOneStart != Vector2.zero) {
      // fingers lifted
      fingerOneStart = Vector2.zero;
      // Ends the gesture so the next two-finger frame starts a new one from the current scale.
      startScale = rt.localScale;
    }
  }

  public void Reset() {
    rt.localScale = initialScale;
    rt.localPosition = initialPosition;
    // originalAngle is the rotation recorded at the start of the last gesture.
    rt.localRotation = originalAngle;
    initialScale = Vector3.zero;
    fingerOneStart = Vector2.zero;
    fingerTwoStart = Vector2.zero;
  }
}
