/*
 * Turns a sequence of card-button presses into hidden codes. Pressing As arms state; after that,
 * 9c and Qs each credit chips, each gated by Util.VariableSeenFirstTime on its own key. Pressing
 * 1Js and then one of four codes sets configState to 2 and picks experimentNum.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement; 
using UnityEngine.UI;

/************************ BONUS SCENE ************************/

public class Bonus : MonoBehaviour
{
	private int state = 0;
	private int configState = 0;
	private int experimentNum = 0;

	public void buttonPressed(string s)
	{
		Util.Log("BONUS PRESSED: " + s);
		// state never returns to 0, so once As has been pressed, either chip code works on any
		// later press.
		if (s.Equals("As") && state == 0)
		{
			state = 1;
		}
		if (s.Equals("9c") && state == 1 && Util.VariableSeenFirstTime("bonus chips2"))
		{
			Bankroll.AddChips(100000, false);
			Iris.ShowMessageWithoutTitle("100000 chips have been added to your bankroll");
		}
		if (s.Equals("Qs") && state == 1 && Util.VariableSeenFirstTime("bonus chips3"))
		{
			Bankroll.AddChips(500000, false);
			Iris.ShowMessageWithoutTitle("500000 chips have been added to your bankroll");
		}

		if (s.Equals("1Js") && configState == 0)
		{
			configState = 1;
		}
		// Both 24h and 33c select 2, and both 44c and 53c select 3. Once configState is 2, no code
		// changes experimentNum.
		if (s.Equals("1Ts") && configState == 1)
		{
			configState = 2;
			experimentNum = 1;
		}
		if (s.Equals("24h") && configState == 1)
		{
			configState = 2;
			experimentNum = 2;
		}
		if (s.Equals("33c") && configState == 1)
		{
			configState = 2;
			experimentNum = 2;
		}
		if (s.Equals("44c") && configState == 1)
		{
			configState = 2;
			experimentNum = 3;
		}
		if (s.Equals("53c") && configState == 1)
		{
			configState = 2;
			experimentNum = 3;
		}

	}

}
