/*
 * Moves the caret by dragging a handle. BeginDrag records the start positions and sets
 * isBeingDragged, which Cursor.Update reads, so it must run before Drag. Drag moves the handle
 * with the pointer and sets the caret index to the character nearest the handle, shifted by half
 * of dropletOffset. EndDrag snaps the handle back under the caret.
 */
using UnityEngine;

public class Droplet : MonoBehaviour {
  public Keyboard keyboard;
  Vector3 initialLocation;
  Vector3 initialMousePosition;
  public bool isBeingDragged;

  public void BeginDrag() {
    Util.Log("BeginDrag: " + Input.mousePosition);
    initialLocation = transform.position;
    initialMousePosition = Input.mousePosition;
    isBeingDragged = true;
  }

  public void Drag() {
    if (Util.GetAlpha(gameObject) == 0) {
      return;
    }
    transform.position = initialLocation + (Input.mousePosition - initialMousePosition);

    var local = keyboard.textToEdit.rectTransform
      .InverseTransformPoint(transform.position) - 
        Cursor.dropletOffset / 2;
    keyboard.cursor.lastCharIndex = keyboard.cursor.FindCharIndex(local);
  }

  public void EndDrag() {
    Util.Log("EndDrag: " + Input.mousePosition);
    var cursor = keyboard.cursor;
    transform.position = (cursor.transform.position) + Cursor.dropletOffset;
    isBeingDragged = false;
  }
}
