using System.Collections;
using UnityEngine;
using TMPro;

/// <summary>
/// A text box that the on-screen keyboard types into: its TextMeshProUGUI sits in a ResizeToText
/// content inside a ScrollRect. Gaining focus makes it the active box, points the keyboard and the
/// caret at its text and shows the keyboard; while edited, the text ends with Cursor.END_HACK.
/// </summary>
public class TextEntryBox : MonoBehaviour {
	public static TextEntryBox activeBox;

	public bool isSingleLine;
	public bool isPassword;
	/// <summary>
	/// The most characters the box takes; 0 means no limit.
	/// </summary>
	public int maxLength;

	public void GainFocus() {
		activeBox = this;

		Keyboard keyboard = Keyboard.singleton;
		keyboard.textEntryBox = this;
		keyboard.textToEdit = GetComponentInChildren<TextMeshProUGUI>();
		keyboard.gameObject.SetActive(true);

		if (!keyboard.textToEdit.text.EndsWith(Cursor.END_HACK)) {
			keyboard.textToEdit.text = keyboard.textToEdit.text + Cursor.END_HACK;
		}

		Cursor.singleton.lastCharIndex = keyboard.textToEdit.text.Length - Cursor.END_HACK.Length;
		Cursor.singleton.ShowCursor();
		Cursor.singleton.MoveToLastCharIndex(false);
	}

	/// <summary>
	/// Gains focus on the next frame, once the box's panel is laid out. showCursorOverAlert lets the
	/// caret and the keyboard work while an alert is visible, as an alert's own input fields need.
	/// </summary>
	public void DelayedGainFocus(bool showCursorOverAlert) {
		Cursor.alertShowingCursor = showCursorOverAlert;
		StartCoroutine(GainFocusNextFrame());
	}

	private IEnumerator GainFocusNextFrame() {
		yield return null;
		GainFocus();
	}
}
