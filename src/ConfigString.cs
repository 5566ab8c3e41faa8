/*
 * Shows AppConfig's flag string in this object's text when it starts.
 */
using UnityEngine;
using TMPro;

public class ConfigString : MonoBehaviour {
	// Use this for initialization
	void Start () {
		TextMeshProUGUI textComponent = GetComponent<TextMeshProUGUI>();
		textComponent.text = AppConfig.ReturnConfigString();
	}
}
