using System.Collections;
using UnityEngine;

/// <summary>
/// The script on each die of the dice prefab. The engine's physics is not rebuilt: a die tumbles
/// for ROLL_SECONDS, then comes to rest on a face from 1 to 6 drawn at random, adds it to
/// DiceManager.singleton.diceTotal and counts itself in diceCompleted. The prefab's walls keep the
/// dice on the screen until DisableWalls takes them away, and the dice go with them.
/// </summary>
public class Dice : MonoBehaviour {
	public const float ROLL_SECONDS = 1.5f;

	/// <summary>
	/// The walls of this roll; the dice prefab's root holds both dice and the walls.
	/// </summary>
	public GameObject walls;

	[HideInInspector]
	public int face;

	private static GameObject rollOnScreen;

	void Start() {
		Cashier.diceOnTheScreen = true;
		rollOnScreen = transform.root.gameObject;
		if (walls != null) {
			walls.SetActive(true);
		}
		StartCoroutine(Roll());
	}

	private IEnumerator Roll() {
		yield return new WaitForSeconds(ROLL_SECONDS);
		face = 1 + (int)(CryptoUtil.random() * 6);
		Util.Log("DIE CAME TO REST ON " + face);
		DiceManager.singleton.diceTotal += face;
		DiceManager.singleton.diceCompleted++;
	}

	public static void DisableWalls() {
		if (rollOnScreen != null) {
			Destroy(rollOnScreen);
			rollOnScreen = null;
		}
		Cashier.diceOnTheScreen = false;
	}
}
