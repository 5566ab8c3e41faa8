/*
 * Draws a blinking text caret over the keyboard's TextMeshPro text and places a draggable droplet
 * handle under it. Update blinks the caret every blinkSeconds and treats a press and release in
 * the text's scroll area without a drag as a click. It maps that click to the nearest character
 * with FindCharIndex and stores the result in lastCharIndex. MoveToLastCharIndex turns
 * lastCharIndex into a caret position and, when asked, shifts the scrolled text so the caret stays
 * in view. The line moves and Droplet.Drag also change lastCharIndex, and every index limit stops
 * before the END_HACK suffix that Update appends to the text.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;

public class Cursor : MonoBehaviour {
  public float blinkSeconds = 0.5f;
  public static Cursor singleton;
  /// <summary>
  /// When true, Update keeps running while Iris.alertVisible is set instead of pausing.
  /// </summary>
  public static bool alertShowingCursor = false;

  /// <summary>
  /// The first instance to start becomes singleton and begins fully transparent; any later instance
  /// deactivates itself and does nothing else.
  /// </summary>
  void Start() {
    if (singleton != null) {
      gameObject.SetActive(false);
      return;
    }

    singleton = this;
    Util.SetAlpha(gameObject, 0);
    // Scales the pixel threshold by screen density: the default 5 at 326 dpi gives 3.26 × 5 =
    // 16.3, rounded to 16.
    dragThreshold = Mathf.RoundToInt(Screen.dpi / 100 * dragThreshold);
  }

  public Keyboard keyboard;
  public Droplet droplet;
  /// <summary>
  /// Util.now() value at the last blink toggle; Update divides the difference by 1000 before
  /// comparing it with blinkSeconds.
  /// </summary>
  long lastTime = 0;
  bool cursorShown = false;

  public float dragThreshold = 5f;
  /// <summary>
  /// Press state of the previous frame, used to find the frames where a press starts or ends.
  /// </summary>
  bool mouseWasDown = false;
  /// <summary>
  /// Set once the pointer travels more than dragThreshold from mouseDownPos during a press that did
  /// not start on the keyboard; a dragged press places no caret and blocks auto-scrolling.
  /// </summary>
  public static bool mouseWasDragged = false;
  Vector3 mouseDownPos;
  /// <summary>
  /// Set after Update appends END_HACK, so the append happens once; while the text already ends
  /// with it, the flag stays false and the test repeats each frame.
  /// </summary>
  public bool endChecked;

  /// <summary>
  /// Set by HideCursor and cleared by ShowCursor; while set, each blink forces the caret off and
  /// deactivates the droplet.
  /// </summary>
  bool isHidden = false;

  /// <summary>
  /// Position of the droplet relative to the caret; Update recomputes it each frame from the
  /// caret's rect, and Droplet reads it too.
  /// </summary>
  public static Vector3 dropletOffset = Vector3.zero;

  public void MoveToLastCharIndex(bool adjustToFitCursor) {
    MoveToLastCharIndex(adjustToFitCursor, false);
  }

  /// <summary>
  /// Restores elastic scrolling 0.1 s after MoveToLastCharIndex switched the scroll rect to
  /// Clamped.
  /// </summary>
  IEnumerator MakeElasticAgain() {
    yield return new WaitForSeconds(0.1f);
    if (keyboard.textEntryBox != null) {
      keyboard.textEntryBox.GetComponentInChildren<ScrollRect>().movementType = 
        ScrollRect.MovementType.Elastic;
    }
  }

  // See http://answers.unity.com/answers/1696243/view.html for original code
  public void MoveToLastCharIndex(bool adjustToFitCursor, bool canMoveVertically) {
    // Puts the caret at the left edge of character lastCharIndex, raised above that line's
    // baseline by a third of the first line's height. It then optionally shifts the text so the
    // caret stays inside the scroll viewport.
    var ttm = keyboard.textToEdit;
    if (ttm == null) {
      return;
    }

    // Rebuilds textInfo so characterInfo matches the current text before it is indexed.
    ttm.ForceMeshUpdate();

    // An index past the character table leaves the caret where it is.
    if (lastCharIndex >= ttm.textInfo.characterInfo.Length) {
      // moving all the way to the right
      return;
    }

    var topLeft = ttm.textInfo.characterInfo[lastCharIndex].topLeft.x;
    var lineNumber = ttm.textInfo.characterInfo[lastCharIndex].lineNumber;
    var baseline = ttm.textInfo.lineInfo[lineNumber].baseline +
        ttm.textInfo.lineInfo[0].lineHeight * .33f;

    // Clearing the flag lets this call set both x and y, and it stays cleared for later calls.
    if (canMoveVertically) {
      lastMovementWasHorizontal = false;
    }

    // After a horizontal step only x changes, and the caret keeps its current y.
    if (lastMovementWasHorizontal) {
      Vector3 global = ttm.rectTransform.TransformPoint(
          new Vector3(topLeft, baseline));

      transform.position = new Vector3(
          global.x,
          transform.position.y,
          transform.position.z);
    } else {
      transform.position = ttm.rectTransform.TransformPoint(
          new Vector3(topLeft, baseline));
    }

    if (keyboard.textEntryBox == null) {
      HideCursor();
      return;
    }

    var scroll = keyboard.textEntryBox.GetComponentInChildren<ScrollRect>();
    if (scroll != null) {
      var scrollT = (RectTransform)scroll.transform;
      // Caret in scroll-rect space and pointer in droplet space; the droplet region counts only
      // while the droplet is visible.
      var inScrollbox = scrollT.transform.InverseTransformPoint(transform.position);
      var dropletT = (RectTransform)droplet.transform;
      var inDroplet = dropletT.transform.InverseTransformPoint(Input.mousePosition);
      bool inDropletRegion = 
        dropletT.rect.Contains(inDroplet) &&
        Util.GetAlpha(droplet.gameObject) > 0;

      var adjusted = false;
      // Auto-scrolling happens only when no press is held and the last press either was not a drag
      // or is over the visible droplet.
      if ((!mouseWasDragged | inDropletRegion) && !mouseWasDown) {
        // make sure the cursor stays within the visible part of the text box
        if (adjustToFitCursor) {
          // Skips when the caret is already inside the viewport, or when this same index already
          // caused a shift, so repeated calls for one index do not keep moving the text.
          if (!scrollT.rect.Contains(inScrollbox) &&
              lastCharIndex != lastAutoMoveCharIndex) {
            var move = 0f;
            var moveY = 0f;
            // With rect x -200, width 400 and caret x 230, move = -200 + 400 - 230 = -30, so the
            // text slides 30 units left; the vertical checks below use a 10-unit inset.
            if (inScrollbox.x < scrollT.rect.x) {
              move = scrollT.rect.x - inScrollbox.x;
            }

            if (inScrollbox.x > scrollT.rect.x + scrollT.rect.width) {
              move = scrollT.rect.x + scrollT.rect.width - inScrollbox.x;
            }

            if (inScrollbox.y < scrollT.rect.y + 10) {
              moveY = (scrollT.rect.y + 10) - inScrollbox.y;
            }

            if (inScrollbox.y > (scrollT.rect.y - 10) + scrollT.rect.height) {
              moveY = (scrollT.rect.y - 10) + scrollT.rect.height - inScrollbox.y;
            }

            var textRT = keyboard.textEntryBox.GetComponentInChildren<ResizeToText>().gameObject.GetComponent<RectTransform>();
            textRT.localPosition += new Vector3(
                move,
                moveY,
                0);

            // Without canceling the interia, we typically see an animation
            // sliding back to the target position.
            scroll.movementType = ScrollRect.MovementType.Clamped;
            StartCoroutine(MakeElasticAgain());

            // Shows the caret and repositions it from the shifted text, passing false so this call
            // cannot scroll again.
            Util.SetAlpha(gameObject, 1);
            MoveToLastCharIndex(false);
            lastAutoMoveCharIndex = lastCharIndex;
            adjusted = true;
          }
        }
      }

      // Forgets the last auto-shift index whenever no shift happened, so that index can trigger a
      // shift later.
      if (!adjusted) {
        lastAutoMoveCharIndex = -1;
      }
    }
  }

  /// <summary>
  /// Shows the singleton caret at the end of the current frame; Update starts this when it replays
  /// a stored press.
  /// </summary>
  public IEnumerator SetAlphaOnNextFrame() {
    yield return new WaitForEndOfFrame();
    Util.SetAlpha(singleton.gameObject, 1);
  }

  /// <summary>
  /// Insertion point as a character index into textToEdit; horizontal moves clamp it to the range 0
  /// through text length minus END_HACK length, and Droplet.Drag writes it during a drag.
  /// </summary>
  [HideInInspector]
  public int lastCharIndex = 0;

  bool lastMovementWasHorizontal = false;
  /// <summary>
  /// True when the current press began over the keyboard object; such a press never counts as a
  /// drag.
  /// </summary>
  bool initialMouseDownInKeyboard;
  /// <summary>
  /// Index that last caused an automatic scroll shift, or -1 after a call that made none.
  /// </summary>
  int lastAutoMoveCharIndex;
  /// <summary>
  /// When set from outside, the next Update replays lastMouseDownPosition as a new press and clears
  /// the flag.
  /// </summary>
  static public bool reprocessLastMouseDownPosition;
  static public Vector3 lastMouseDownPosition = new Vector3();

  // Update is called once per frame
  void Update() {
    if (TextEntryBox.activeBox == null) {
      // don't process cursor movement when no textbox is active, since
      // the check to see if the click was dragged will mess up twanging,
      // because the mouse hasn't been released by the time focus shifts
      // to the textbox
      return;
    }

    if (Keyboard.singleton != null) {
      if (!Keyboard.singleton.gameObject.active) {
        return;
      }
    }

    if (!alertShowingCursor) {
      if (Iris.alertVisible) {
        return;
      }
    }

    // see http://answers.unity.com/answers/1696243/view.html

    var ttm = keyboard.textToEdit;
    if (ttm == null) {
      return;
    }

    // Appends END_HACK to the edited text; every index limit in this class subtracts its length.
    if (!endChecked) {
      if (!ttm.text.EndsWith(END_HACK)) {
        endChecked = true;
        ttm.text = ttm.text + END_HACK;
      }
    }

    // A character table shorter than characterCount has not caught up with the text yet, so the
    // frame is skipped rather than indexing stale entries.
    if (ttm.textInfo.characterInfo.Length < ttm.textInfo.characterCount) {
      return;
    }

    // A caret 8 wide and 40 tall gives (-2, -40, -5): a quarter width left and one caret height
    // down.
    dropletOffset = new Vector3(
        -((RectTransform)transform).rect.width / 4,
        -((RectTransform)transform).rect.height,
        -5);

    // Each blink toggles visibility and calls MoveToLastCharIndex(true), which is where Update
    // lets the text auto-scroll.
    if ((Util.now() - lastTime) / 1000.0 > blinkSeconds) {
      // blink!
      lastTime = Util.now();
      cursorShown = !cursorShown;

      if (isHidden) {
        cursorShown = false;
        droplet.gameObject.SetActive(false);
      }
      MoveToLastCharIndex(true);
      if (cursorShown) {
        Util.SetAlpha(gameObject, 1);
      }
      else {
        Util.SetAlpha(gameObject, 0);
      }
    }

    // While the droplet is dragged, the caret stays solid and follows lastCharIndex, which
    // Droplet.Drag updates, in both x and y.
    if (droplet.isBeingDragged) {
      Util.SetAlpha(gameObject, 1);
      droplet.gameObject.SetActive(true);
      MoveToLastCharIndex(false, true);
    }

    var mouseIsDown = EventUtil.mouseDown();
    if (mouseIsDown) {
      lastMouseDownPosition = Input.mousePosition;
    }

    var dropletT = (RectTransform)droplet.transform;
    var inDroplet = dropletT.transform.InverseTransformPoint(Input.mousePosition);
    bool inDropletRegion = 
      dropletT.rect.Contains(inDroplet) &&
      Util.GetAlpha(droplet.gameObject) > 0;

    if (keyboard.textEntryBox == null) {
      // can be a goal that is not a keyboard text box
      HideCursor();
      return;
    }

    var scroll = keyboard.textEntryBox.GetComponentInChildren<ScrollRect>();
    // A press outside the scroll area counts as no press, unless the pointer is over the visible
    // droplet.
    if (scroll != null && !inDropletRegion) {
      if (!RectUtil.ContainsWorldPoint(scroll.gameObject, Input.mousePosition)) {
        mouseIsDown = false;
      }
    }

    var mousePos = Input.mousePosition;
    // Replays the stored position as a fresh press on this frame and shows the caret at the
    // frame's end.
    if (reprocessLastMouseDownPosition) {
      mousePos = lastMouseDownPosition;
      reprocessLastMouseDownPosition = false;
      mouseIsDown = true;
      StartCoroutine(SetAlphaOnNextFrame());
    }

    // Start of a press: records where it began, clears the drag flag and notes whether it began on
    // the keyboard.
    if (mouseIsDown && !mouseWasDown) {
      mouseDownPos = mousePos;
      mouseWasDragged = false;
      initialMouseDownInKeyboard = RectUtil.ContainsWorldPoint(keyboard.gameObject,
          mousePos);
    }

    if (mouseWasDown) {
      // A release without a drag is a click, which moves the caret to the nearest character.
      if (!mouseWasDragged && mouseIsDown == false) {
        // show the text-entry cursor
        ShowCursor();

        // find the closest line and the closest character
        var local = keyboard.textToEdit.rectTransform
          .InverseTransformPoint(mousePos);

        // Clicks on the visible delete-word or undo-delete buttons, or clicks while undelete is
        // pressed, leave the caret alone.
        if (!keyboard.deleteWordButton.active ||
            !RectUtil.ContainsWorldPoint(keyboard.deleteWordButton, mousePos)) {
          if (!keyboard.undoDeleteButton.active ||
              !RectUtil.ContainsWorldPoint(keyboard.undoDeleteButton, mousePos)) {
            if (!keyboard.undeletePressed) {
              lastCharIndex = FindCharIndex(local);
              lastMovementWasHorizontal = false;
              MoveToLastCharIndex(false);
              // The droplet is activated only if the pointer is now over the scroll area, but it
              // is repositioned either way.
              if (scroll != null && RectUtil.ContainsWorldPoint(scroll.gameObject, Input.mousePosition)) {
                droplet.gameObject.SetActive(true);
              }
              droplet.transform.position = transform.position + dropletOffset;
              keyboard.clearUndoDelete();
            }
          }
        }
      }

      if (!mouseIsDown) {
        mouseWasDown = false;
      }

      // The drag test runs after the click test, so movement first seen on the release frame does
      // not turn that click into a drag.
      var delta = mousePos - mouseDownPos;
      if (delta.magnitude > dragThreshold) {
        if (!initialMouseDownInKeyboard) {
          mouseWasDragged = true;
        }
      }
    }

    // Recorded last so the next frame can tell a new press from a held one.
    if (mouseIsDown) {
      mouseWasDown = true;
    }
  }

  /// <summary>
  /// Returns the index of the character nearest to a point in textToEdit's local space, or -1 if
  /// the loop never runs. Vertical distance is weighted 100 times, so the line is chosen first:
  /// being 0.5 units off vertically costs 50² = 2500, which is more than being 40 units off
  /// horizontally (1600). The loop bound includes the first END_HACK character, so the position
  /// just after the last real character can be reached.
  /// </summary>
  public int FindCharIndex(Vector3 position) {
    var ttm = keyboard.textToEdit;

    var closestDist = float.MaxValue;
    var closestCharIndex = -1;

    for (int i = 0; i < ttm.text.Length - END_HACK.Length + 1; i++) {
      var topLeft = ttm.textInfo.characterInfo[i].topLeft.x;
      var lineNumber = ttm.textInfo.characterInfo[i].lineNumber;
      var baseline = ttm.textInfo.lineInfo[lineNumber].baseline +
          ttm.textInfo.lineInfo[lineNumber].lineHeight * .33f;

      var dx = topLeft - position.x;
      var dy = baseline - position.y;
      dy *= 100;

      var d2 = dx * dx + dy * dy;

      if (d2 < closestDist) {
        closestDist = d2;
        closestCharIndex = i;
      }
    }

    return closestCharIndex;
  }

  /// <summary>
  /// Makes the caret invisible and zeroes lastTime, so the next Update's blink test passes at once
  /// and toggles the caret visible, starting a fresh blink cycle. Does nothing while the droplet is
  /// dragged.
  /// </summary>
  public void ForceShowCursor() {
    if (droplet.isBeingDragged) {
      return;
    }

    cursorShown = false;
    lastTime = 0;
    Util.SetAlpha(gameObject, 0);
  }

  public void HideCursor() {
    Util.SetAlpha(gameObject, 0);
    droplet.gameObject.SetActive(false);
    isHidden = true;
  }

  /// <summary>
  /// Only clears the hidden flag; the caret reappears at the next blink.
  /// </summary>
  public void ShowCursor() {
    isHidden = false;
  }

  /// <summary>
  /// Moves one line: direction 1 adds a line height to y in the text's local space and -1 subtracts
  /// one, then the nearest character to the new point is picked.
  /// </summary>
  public void MoveCursorVertically(int direction) {
    var ttm = keyboard.textToEdit;

    if (direction == -1 &&
        lastCharIndex == (ttm.text.Length - END_HACK.Length)) {
      return;
    }

    if (ttm.textInfo.lineCount == 0) {
      return;
    }

    var local = keyboard.textToEdit.rectTransform
      .InverseTransformPoint(transform.position);
    // Steps by the first line's height for every line.
    local = local + new Vector3(
        0,
        ttm.textInfo.lineInfo[0].lineHeight * direction,
        0);

    // now find the closest character in the new line
    lastCharIndex = FindCharIndex(local);

    Util.Log("CHAR INDEX 2: " + lastCharIndex);

    lastMovementWasHorizontal = false;
    MoveToLastCharIndex(false);
    // Restarts the blink so the caret shows at once, then moves the droplet under it.
    ForceShowCursor();
    droplet.transform.position = transform.position + dropletOffset;
  }

  public void MoveCursorHorizontally(int deltaX) {
    MoveCursorHorizontally(deltaX, false);
  }

  /// <summary>
  /// Clamps the new index to the range 0 through text length minus END_HACK length: with 5 real
  /// characters the highest index is 5, and moving -3 from index 1 gives 0.
  /// </summary>
  public void MoveCursorHorizontally(int deltaX, bool canMoveVertically) {
    lastCharIndex += deltaX;

    if (lastCharIndex < 0) {
      lastCharIndex = 0;
    }

    if (lastCharIndex > keyboard.textToEdit.text.Length - END_HACK.Length) {
      lastCharIndex = keyboard.textToEdit.text.Length - END_HACK.Length;
    }

    lastMovementWasHorizontal = true;
    // Passes true so a move that goes out of view may scroll the text.
    MoveToLastCharIndex(true, canMoveVertically);
    ForceShowCursor();
    droplet.transform.position = transform.position + dropletOffset;
  }

  /// <summary>
  /// Suffix appended to the edited text; every caret index limit excludes it.
  /// </summary>
  public static string END_HACK = " \n                                                                                                                                                                                                                                                                                                            .";
}
