/*
 * Keeps the player's chip balance in PlayerPrefs and shows it in a TextMeshPro label. Static
 * methods read and write the balance. ReturnBankroll reconciles two stored keys on every read, and
 * SetBankroll raises a shared flag that makes Update redraw the label on its next frame.
 * SlowAnimateBankroll and DelayedSlowAnimateBankroll call each other to count the balance up in
 * small steps toward chipsToAnimate. When the target is reached, they restore gravity and disable
 * the dice walls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/************************ BANKROLL SCENE ************************/

public class Bankroll : MonoBehaviour
{
	/// <summary>
	/// Shared by all instances. It is set by SetBankroll and Start and cleared by Update after one
	/// redraw, so the label text is rebuilt only after a change.
	/// </summary>
	static bool bankrollUpdated = true;
	/// <summary>
	/// Target balance for the stepwise count-up; 0 means no count-up is running.
	/// </summary>
	public static long chipsToAnimate = 0;
	public static Bankroll singleton;

	void Start() 
	{
		singleton = this;
		bankrollUpdated = true;
	}

	void Update() 
	{ 
		if (bankrollUpdated)
		{
			gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = "Bankroll: " + ReturnBankroll() + " chips";
			bankrollUpdated = false;
		}
	}

	public static void SetBankroll(long chips)
	{
		PlayerPrefs.SetString("BANKROLL_STRING", ""+chips);
		PlayerPrefs.Save();
		bankrollUpdated = true;
	}
	
	public static long ReturnBankroll()
	{	
		// Reads an int key and a string key, with -1 marking each as absent. Every branch that
		// rewrites stores 0 in the int key, so after the first call the string key decides.
		// Example: int 5000 and string 1200 take the third branch, which returns 5000. With the
		// int key at 0, any negative stored balance also takes the third branch and comes back as
		// 0.
		int oldBaknroll = PlayerPrefs.GetInt("bankroll", -1);
		// Convert.ToInt64 throws FormatException if the stored string is not a whole number.
		long bankroll = Convert.ToInt64(PlayerPrefs.GetString("BANKROLL_STRING", "-1"));
		if (oldBaknroll == -1 && bankroll == -1)
		{
			bankroll = 1000;
			PlayerPrefs.SetInt("bankroll", 0);
			PlayerPrefs.SetString("BANKROLL_STRING", bankroll + "");
			PlayerPrefs.Save();
		}
		if (oldBaknroll < -1000)
		{
			bankroll = 2147483647;
			PlayerPrefs.SetInt("bankroll", 0);
			PlayerPrefs.SetString("BANKROLL_STRING", bankroll + "");
			PlayerPrefs.Save();
		}
		if (oldBaknroll > bankroll)
		{
			bankroll = oldBaknroll;
			PlayerPrefs.SetInt("bankroll", 0);
			PlayerPrefs.SetString("BANKROLL_STRING", bankroll + "");
			PlayerPrefs.Save();
		}
		return bankroll;
	}

	/// <summary>
	/// Credits n chips with an alert. It then reports revenue only when n equals one of the listed
	/// pack sizes for the active variation; other amounts credit chips but report nothing. Example:
	/// variation 1 with n = 500000 reports 10.
	/// </summary>
	public void AddIAPChips(int n)
	{
		AddChips(n, true);

		if (AppConfig.usesIAPVariation1)
		{
			if (n == 15000000) Networking.Revenue_IAP (100);
			if (n == 5000000) Networking.Revenue_IAP (50);
			if (n == 1500000) Networking.Revenue_IAP (20);
			if (n == 500000) Networking.Revenue_IAP (10);
			if (n == 150000) Networking.Revenue_IAP (5);
			if (n == 15000) Networking.Revenue_IAP (1);
		}
		else if (AppConfig.usesIAPVariation2)
		{
			if (n == 7500000) Networking.Revenue_IAP (100);
			if (n == 2500000) Networking.Revenue_IAP (50);
			if (n == 750000) Networking.Revenue_IAP (20);
			if (n == 250000) Networking.Revenue_IAP (10);
			if (n == 75000) Networking.Revenue_IAP (5);
			if (n == 15000) Networking.Revenue_IAP (3);
		}
		else
		{
			if (n == 1000000) Networking.Revenue_IAP (15);
			if (n == 500000) Networking.Revenue_IAP (10);
			if (n == 100000) Networking.Revenue_IAP (6);
			if (n == 50000) Networking.Revenue_IAP (4);
			if (n == 10000) Networking.Revenue_IAP (1);
		}

	}

	// THIS FUNCTION IS CALLED BY THE DAILY BONUS
	public static void AddChips(int n, bool showAlert)
	{
		if (showAlert)
		{
			// Set before the message is shown, so closing it reloads the scene and the label shows
			// the new balance.
			Iris.reloadSceneOnNextAlertClose = true;
			Iris.ShowMessageWithoutTitle(n + " chips have been added to your bankroll.");
		}
		SetBankroll(ReturnBankroll() + n);
	}

	public static void SubtractChips(int n)
	{
		// No lower bound is checked. A result below zero is stored, and ReturnBankroll later reads
		// it back as 0.
		SetBankroll(ReturnBankroll() - n);
	}

	public static void AnimateBankroll()
	{
		if (singleton == null) return;
		TMPro.TextMeshProUGUI textBankroll = singleton.GetComponent<TMPro.TextMeshProUGUI>();
		// Pops the label from double size to normal over 0.25 seconds while fading from full
		// opacity to its current alpha. The animation is queued on LeagueRanking's animator, so
		// that singleton must exist.
		CustomAnimation animation = new CustomAnimation(textBankroll, 0.25f);
		animation.alpha1 = 1f;
		animation.alpha2 = textBankroll.alpha;
		animation.scale1 = new Vector3(2f, 2f, 1);
		animation.scale2 = new Vector3(1f, 1f, 1);
		animation.async = true;
		LeagueRanking.singleton.animator.AddAnimation(animation);
	}

	public static void SlowAnimateBankroll()
	{
		if (singleton == null) return;
		// Each pass adds 10 chips in cookie mode, else 5, and schedules the next pass, so the
		// balance ends at or just above the target. Example: a target 60 above the balance takes 6
		// passes of 10 at 0.02 s apart, or 12 passes of 5 at 0.05 s apart.
		if (ReturnBankroll() < chipsToAnimate) 
		{
			if (AppConfig.grandmaUsesCookies > 0)
			{
				AddChips(10, false);
			}
			else
			{
				AddChips(5, false);
			}		
			singleton.StartCoroutine(singleton.DelayedSlowAnimateBankroll());
		}
		else
		{
			// Reached once the target is met. Clearing chipsToAnimate makes later calls do nothing
			// here.
			if (chipsToAnimate != 0)
			{
				chipsToAnimate = 0;
				Physics.gravity = new Vector3(0, -20, 0);
				Dice.DisableWalls();
			}
		}
	}

	public IEnumerator DelayedSlowAnimateBankroll() 
	{
		if (AppConfig.grandmaUsesCookies > 0)
		{
			yield return new WaitForSeconds(0.02f);
		}
		else
		{
			yield return new WaitForSeconds(0.05f);
		}		
		SlowAnimateBankroll();
	}

	public void ReloadScene()
	{
		SceneStack.ReloadScene();
	}

	public void Purchase(string itemID)
	{
		IAP.singleton.Purchase(itemID);
	}

}
