using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// The emoji panel that the keyboard's emoji key opens, laid over the keyboard. Its keys are the
/// emoji font's glyphs, which sit in the private use area that Keyboard accepts; a tap adds the
/// nearest key's glyph through the keyboard, and the "ABC" key goes back to the letters.
/// </summary>
public class EmojiKeyboard : MonoBehaviour, IPointerDownHandler {
	public TextMeshProUGUI keyPrefab;

	private const int COLUMNS = 8;
	private const int ROWS = 4;
	private const string LETTERS = "ABC";

	private List<TextMeshProUGUI> keys = new List<TextMeshProUGUI>();

	void Start() {
		RectTransform rt = (RectTransform)transform;
		float keyWidth = rt.rect.width / COLUMNS;
		float keyHeight = rt.rect.height / ROWS;

		for (int i = 0; i < COLUMNS * ROWS; i++) {
			int column = i % COLUMNS;
			int row = i / COLUMNS;

			TextMeshProUGUI key = Instantiate(keyPrefab);
			key.transform.SetParent(transform);
			key.transform.localScale = Vector3.one;
			key.transform.localPosition = new Vector3(rt.rect.x + keyWidth * (column + 0.5f), rt.rect.y + rt.rect.height - keyHeight * (row + 0.5f), 0);
			key.rectTransform.sizeDelta = new Vector2(keyWidth, keyHeight);
			key.fontSize = keyHeight * 0.57f;

			if (i == COLUMNS * ROWS - 1) {
				key.text = LETTERS;
				key.name = LETTERS;
			} else {
				key.text = "" + (char)(0xE000 + i);
				key.name = "emoji" + (i + 1);
			}
			keys.Add(key);
		}
	}

	public void OnPointerDown(PointerEventData eventData) {
		TextMeshProUGUI nearest = null;
		float closest = float.MaxValue;
		foreach (TextMeshProUGUI key in keys) {
			float dist = Vector2.Distance(Input.mousePosition, key.transform.position);
			if (dist < closest) {
				closest = dist;
				nearest = key;
			}
		}
		if (nearest == null) {
			return;
		}

		Keyboard.CreateKeyHighlight(gameObject, nearest.transform.position);
		if (nearest.text.Equals(LETTERS)) {
			BackToLetters();
		} else {
			Keyboard.singleton.AddStringFromMobileKeyboard(nearest.text);
		}
	}

	public void BackToLetters() {
		gameObject.SetActive(false);
		Util.SetAlpha(Keyboard.singleton.gameObject, 1);
	}
}
