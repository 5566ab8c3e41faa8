/*
 * Drags a RectTransform with one finger or the mouse so that the point first touched stays under
 * the pointer. On press it stores the touched spot as a normalized position inside the rect. Each
 * frame it converts that spot back to a screen position and shifts the rect by the difference.
 * Frames with two touches are skipped, and a frame where InputAbsorber flagged a press is
 * consumed, with the flag cleared. Reset restores the local position captured on the first
 * processed frame.
 */
using UnityEngine;

public class OneFingerGestures : MonoBehaviour
{
	private Vector2 initialPosition = Vector2.zero;
	private bool initialPositionSet = false;
	private Vector2 fingerOneStart = Vector2.zero;
    private RectTransform rt;
    private Vector2 originalCenterInCanvas;

    void Start(){
		rt = GetComponent<RectTransform>();
	}

	void LateUpdate ()
	{
        if (Input.touchCount == 2)
            return;

        // don't allow clicks to propagate
        if (InputAbsorber.inputAbsorbed) {
			InputAbsorber.inputAbsorbed = false;
			return;
		}

        // center the object on the finger
        // only maintain the original offset, don't alter the zoom
        if (!initialPositionSet) {
            initialPosition = rt.localPosition;
            initialPositionSet = true;
        }

        if (EventUtil.mouseDown())
        {
            // Vector2.zero marks that no press is in progress, so the anchor is taken only on the
            // first down frame.
            if (fingerOneStart == Vector2.zero) { // just tapped
                fingerOneStart = Input.mousePosition;
                originalCenterInCanvas = RectUtil.NormalizedPositionInRect(rt, fingerOneStart, false);
            }
            Vector2 currentTap = Input.mousePosition;
            Vector2 newCenter = RectUtil.NormalizedPositionInRectToGlobalLocation(rt, originalCenterInCanvas);
            // Subtracting newCenter − currentTap puts the anchored point under the pointer; for
            // example, anchor at (100,100) and pointer at (130,90) move the rect by (+30,−10).
            rt.position -= (Vector3)(newCenter - currentTap);
        } else {
            // reset
            if (fingerOneStart != Vector2.zero) { 
                fingerOneStart = Vector2.zero;
            }
        }
        InputAbsorber.inputAbsorbed = false;
    }

    public void Reset(){
		rt.localPosition = initialPosition;
		fingerOneStart = Vector2.zero;
	}
}
