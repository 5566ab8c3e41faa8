/*
 * Keeps one persistent dice manager across scenes. ThrowDice spawns the dice prefab. When
 * diceCompleted reaches 2, Update turns diceTotal into a chip target for
 * Bankroll.SlowAnimateBankroll.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/************************ DICE MANAGER ************************/

public class DiceManager : MonoBehaviour
{
	public static DiceManager singleton;
	public GameObject dicePrefab;

	[HideInInspector]
	public int diceTotal;

	[HideInInspector]
	public int diceCompleted;

	public static int NUM_CHIPS_FOR_DICE = 30;

	void Start() 
	{ 
		if (singleton != null)
		{
			gameObject.SetActive(false);
			return;
		}
		singleton = this;
		DontDestroyOnLoad(gameObject);
	}

	void Update()
	{
		if (diceCompleted == 2)
		{
			// Example: a diceTotal of 7 gives 210 chips. Resetting diceCompleted stops this block
			// from repeating every frame.
			int chipsToAdd = NUM_CHIPS_FOR_DICE * diceTotal;
			Bankroll.chipsToAnimate = Bankroll.ReturnBankroll () + chipsToAdd;
			Bankroll.SlowAnimateBankroll ();
			diceCompleted = 0;
		}
	}

	public void ThrowDice()
	{
		diceTotal = 0;
		diceCompleted = 0;
		Instantiate(dicePrefab);

	}
}
