/*
 * Lets a panel be dragged down to hide it and back up to show it, by changing its bottom offset
 * and the bottom offset of aboveRT. While not disabled, Update tracks one press at a time. Once
 * the pointer has moved beyond dragThreshold from a press position for which RectUtil.FullyAbove
 * holds, moving down near the panel's top lowers offsetMin.y, and moving up raises it again. On
 * release after such a drag, the panel snaps hidden if less than half its height remains and
 * otherwise back to full size, invoking the matching event; a click without a drag also restores
 * full size.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SlidableDown : MonoBehaviour {
  public float dragThreshold = 5f;
  /// <summary>
  /// Update does nothing until this is cleared.
  /// </summary>
  public bool disabled = true;
  public RectTransform aboveRT;
  public bool dragged;
  bool returnedToFullSize;
  public UnityEvent eventWhenHidden;
  public UnityEvent eventWhenShown;

  // Start is called before the first frame update
  void Start() {
    initialWorldPos = transform.position;
  }

  bool mouseWasDown = false;
  public static bool mouseWasDragged = false;
  Vector3 mouseDownPos;

  bool isHidden = false;


  /// <summary>
  /// Pointer y from the previous tracked frame, used to tell downward from upward movement.
  /// </summary>
  float lastMouseY;
  Vector3 initialWorldPos;

  void Update() {
    if (disabled) {
      return;
    }

    var mouseIsDown = EventUtil.mouseDown();

    if (!mouseWasDown) {
      if (mouseIsDown) {
        mouseWasDown = true;
        mouseDownPos = Input.mousePosition;
        mouseWasDragged = false;
        dragged = false;
        returnedToFullSize = false;
      }
    }

    if (mouseWasDown) {
      var rt = (RectTransform)transform;
      var shouldReplaceWithFullSize = false;
      if (!mouseIsDown) {
        isHidden = false;

        if (!mouseWasDragged) {
          shouldReplaceWithFullSize = true;
        }
        if (dragged) {
          // see if it dragged over halfway, in which case close it
          if (rt.rect.height + rt.offsetMin.y < rt.rect.height / 2) {
            Util.Log("CLOSE");
            RectUtil.SetOffsetMinY(gameObject, -rt.rect.height);

            if (aboveRT != null) {
              aboveRT.offsetMin = new Vector2(aboveRT.offsetMin.x, 0);
            }

            isHidden = true;
            eventWhenHidden.Invoke();
          }
          else {
            Util.Log("OPEN");
            shouldReplaceWithFullSize = true;
            returnedToFullSize = true;
            eventWhenShown.Invoke();
          }
        }
      }

      if (shouldReplaceWithFullSize) {
        RectUtil.SetOffsetMinY(gameObject, 0);

        // aboveRT's bottom offset follows the panel's remaining height and never goes below 0.
        float aboveHeight = rt.rect.height + rt.offsetMin.y;
        if (aboveHeight < 0) {
          aboveHeight = 0;
        }

        if (aboveRT != null) {
          aboveRT.offsetMin = new Vector2(aboveRT.offsetMin.x, aboveHeight);
        }
      }

      if (!mouseIsDown) {
        mouseWasDown = false;
      }

      var delta = Input.mousePosition - mouseDownPos;
      if (delta.magnitude > dragThreshold) {
        mouseWasDragged = true;
      }

      if (mouseIsDown && mouseWasDragged && !isHidden) {
        // see if the mouse is above from where it was in its original position
        // if so, move this downward with it so it is seamless
        Vector3 worldPoint = transform.TransformPoint(0, rt.rect.y + rt.rect.height, 0);
        // Pointer height above the panel's top edge.
        float mouseDeltaY = Input.mousePosition.y - worldPoint.y;

        if (Input.mousePosition.y < lastMouseY &&
            RectUtil.FullyAbove(mouseDownPos, (RectTransform)gameObject.transform) &&
            mouseDeltaY < 10) {
          dragged = true;
          // Lowers the panel enough to keep the pointer 10 units above its top: a pointer 4 units
          // above lowers it by 6.
          float aboveDelta = 10 - mouseDeltaY;
          RectUtil.SetOffsetMinY(
            gameObject, 
            ((RectTransform)transform).offsetMin.y - aboveDelta);

          float aboveHeight = rt.rect.height + rt.offsetMin.y;
          if (aboveHeight < 0) {
            aboveHeight = 0;
          }

          if (aboveRT != null) {
            aboveRT.offsetMin = new Vector2(aboveRT.offsetMin.x, aboveHeight);
          }
        }

        // Moving up only applies after a downward drag; the raise is mouseDeltaY - 10, capped so
        // offsetMin.y never exceeds 0.
        if (Input.mousePosition.y > lastMouseY &&
            RectUtil.FullyAbove(mouseDownPos, (RectTransform)gameObject.transform) &&
            mouseDeltaY > 10 &&
            dragged) {
          dragged = true;
          float aboveDelta = 10 - mouseDeltaY;
          float newY = ((RectTransform)transform).offsetMin.y - aboveDelta;
          if (newY > 0) {
            newY = 0;
          }

          RectUtil.SetOffsetMinY(
            gameObject, 
            newY);

          if (rt.offsetMin.y > 0) {
            rt.offsetMin = new Vector2(rt.offsetMin.x, 0);
          }

          float aboveHeight = rt.rect.height + rt.offsetMin.y;
          if (aboveHeight < 0) {
            aboveHeight = 0;
          }

          if (aboveRT != null) {
            aboveRT.offsetMin = new Vector2(aboveRT.offsetMin.x, aboveHeight);
          }
        }
      }


      lastMouseY = Input.mousePosition.y;
    }

  }
}
