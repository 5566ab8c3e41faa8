/*
 * On screens narrower than 640:960, moves the stack down by a quarter of the extra height. For
 * example, 640x1136 gives offset 176 and y = -524.
 */
using UnityEngine;
using TMPro;

public class PlayerStack : MonoBehaviour
{

void Start()
{
	Util.Log(Screen.width + " " + Screen.height + " " + Screen.width * 960f / 640f);

	float iPadRatio = 640f/960f;
	float ratio = (float) Screen.width / (float) Screen.height;

	Util.Log(ratio + " " + iPadRatio);

	if (ratio + 0.001f < iPadRatio)
	{
		float offset = Screen.height - Screen.width * 960f / 640f;
		float offsetScale = 640f/(float) Screen.width;

		transform.localPosition = new Vector3(189, -480 - offset/4f * offsetScale, transform.localPosition.z);
	}
}
}
