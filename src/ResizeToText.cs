using UnityEngine;
using TMPro;

/// <summary>
/// Sits on a text box's scroll content and keeps the content's height equal to the height of the
/// laid-out text inside it, so the scroll view can scroll over all of it.
/// </summary>
public class ResizeToText : MonoBehaviour {
	void LateUpdate() {
		TextMeshProUGUI text = GetComponentInChildren<TextMeshProUGUI>();
		if (text == null) {
			return;
		}

		TMP_TextInfo info = text.textInfo;
		float height = 0;
		if (info.lineCount > 0) {
			height = info.lineCount * info.lineInfo[0].lineHeight;
		}

		RectTransform rt = GetComponent<RectTransform>();
		if (rt.rect.height != height) {
			rt.sizeDelta = new Vector2(rt.sizeDelta.x, rt.sizeDelta.y + height - rt.rect.height);
		}
	}
}
