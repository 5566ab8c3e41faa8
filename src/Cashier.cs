/*
 * Runs the cashier scene, where the player earns chips from ads, surveys, dice and reviews. Start
 * hides blocked options according to AppConfig and records the first-open time. After a day has
 * passed, Start may ask whether the player loves the app; the Yes and No answers lead to a review
 * request or a feedback email. Update dims the ad button while no ad is available or dice are
 * showing, and the public methods serve as button handlers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;

/************************ CASHIER SCENE ************************/

public class Cashier : MonoBehaviour 
{
	public static Cashier singleton;
	public GameObject blockSurveys;
	public GameObject blockAds;
	public GameObject dimAds;
	public GameObject diceIntro;
	/// <summary>
	/// Static so that other code can dim the ad button while dice are in play; reset on each Start.
	/// </summary>
	public static bool diceOnTheScreen = false;

	public void Start()
	{
		Util.Log("Cashier.Start");
		singleton = this;
		diceOnTheScreen = false;

		StartCoroutine (CaptureScreenshot ());

		if (AppConfig.dontUseSurveys2)
		{
			blockSurveys.SetActive(true);
		}

		if (AppConfig.adViewTimer == 4)
		{
			blockAds.SetActive(true);
		}


		// Stored only when Util.VariableSeenFirstTime reports this key as new, which gives a fixed
		// start time for the one-day check below.
		if (Util.VariableSeenFirstTime ("FIRST TIME OPENING APP")) 
		{
			PlayerPrefs.SetInt ("INITIAL_TIMESTAMP", Util.NowInSeconds ());
			PlayerPrefs.Save ();
		}

		// Requires more than 86400 seconds since first open, the Tables flag still set, and no
		// review recorded. A player who already said yes goes straight to YesAction; others see
		// the question at most twice, counted in REVIEW_PROMPT.
		if (Util.NowInSeconds () - PlayerPrefs.GetInt ("INITIAL_TIMESTAMP") > 60*60*24 
			&& Tables.feedbackAlertPossible && PlayerPrefs.GetInt ("REVIEWED") == 0) 
		{
			if (PlayerPrefs.GetInt ("LOVES_IT") == 1) 
			{
				YesAction ();
			} 
			else 
			{
				int numTimes = PlayerPrefs.GetInt ("REVIEW_PROMPT");
				if (numTimes < 2) 
				{
					PlayerPrefs.SetInt ("REVIEW_PROMPT", numTimes + 1);
					PlayerPrefs.Save ();
					Iris.SetMessageWithoutTitle ("Do You Love This App?");
					Iris.AddButton ("Not Sure Yet", NotSureAction);
					Iris.AddButton ("Not Really", NoAction);
					Iris.AddButton ("Yes!", YesAction);
					Iris.Show ();
					// Cleared so the question is not asked again until Tables.Start sets the flag
					// back to true.
					Tables.feedbackAlertPossible = false;
				}
			}
		}

	}

	public void Update()
	{
		bool adsExist = AdManager.AdsExists();

		// Set every frame: dimmed when no ad exists and, through the next check, while dice are on
		// screen.
		dimAds.SetActive(!adsExist);

		if (diceOnTheScreen)
		{
			dimAds.SetActive(true);
		}
	}

	/// <summary>
	/// Credits 2000 chips after ten seconds and clears the Tables flag. As a coroutine, it runs
	/// only while this object stays active. Tables.Start also pays 2000 chips when it finds the
	/// flag still set.
	/// </summary>
	public IEnumerator AddReviewChips()
	{
		yield return new WaitForSeconds(10f);	
		Tables.addReviewChips = false;
		Bankroll.AddChips (2000, false);
	}

	public void EmailAction()
	{
		Util.Log ("EMAIL ACTION");
		Application.OpenURL("mailto:poker@studio.example?subject=Feedback&body=");
	}

	public void JustLeaveReview()
	{
		PlayerPrefs.SetInt ("REVIEWED", 1);
		PlayerPrefs.Save ();
		Application.OpenURL("market://details?id=" + Application.identifier);
	}

	public void RateAction()
	{
		StartCoroutine (AddReviewChips ());
		PlayerPrefs.SetInt ("REVIEWED", 1);
		PlayerPrefs.Save ();
		Tables.addReviewChips = true;
		Application.OpenURL("market://details?id=" + Application.identifier);
	}

	public void YesAction()
	{
		Util.Log ("YES ACTION");
		PlayerPrefs.SetInt ("LOVES_IT", 1);
		int numTimes = PlayerPrefs.GetInt ("REVIEW_PROMPT2");
		// REVIEW_PROMPT2 limits the review request to a single showing.
		if (numTimes < 1) 
		{
			PlayerPrefs.SetInt ("REVIEW_PROMPT2", numTimes+1);
			PlayerPrefs.Save ();
			Iris.SetMessageWithoutTitle ("Glad you love the app!\n\nWould you please rate the app, or leave a review? It would really help out.\n\nAnd we read every review so any suggestions you have will definitely be seen.");
			Iris.AddButton ("Nah", null);
			Iris.AddButton ("Leave a Review", JustLeaveReview);
			Iris.Show ();
			AppConfig.LogEvent ("loves_yes");
		}
	}

	public void NoAction()
	{
		Util.Log ("NO ACTION");
		// Storing 9999 keeps numTimes < 2 false in Start, so the question is never shown again.
		PlayerPrefs.SetInt ("REVIEW_PROMPT", 9999);
		PlayerPrefs.Save ();
		Iris.SetMessageWithoutTitle ("Sorry to Hear It!\n\nWould you like to send us an email letting us know why you don't love this app?");
		Iris.AddButton ("No Thanks", null);
		Iris.AddButton ("Send Email", EmailAction);
		Iris.Show ();
		AppConfig.LogEvent ("loves_no");
	}

	public void NotSureAction()
	{
		Util.Log ("NOT SURE ACTION");
		AppConfig.LogEvent ("loves_maybe");
	}

	public IEnumerator CaptureScreenshot()
	{
		yield return new WaitForSeconds (1f);
		ScreenCapture.CaptureScreenshot("/Users/developer/temp/screenshot.png");
	}

	public IEnumerator DelayedReloadScene() 
	{
		yield return new WaitForSeconds (1f);
		SceneStack.ReloadScene();
	}

	public void ViewAd()
	{
		// Checks the same AppConfig value that shows blockAds in Start.
		if (AppConfig.adViewTimer == 4) return;
		if (Util.VariableSeenFirstTime("CLIMATE CROSS PROMO"))
		{
			Application.OpenURL("http://climate.studio.example");
			Bankroll.AddChips(200, false);
		}

		// An adForChipsType of 2 requests the dice ad type; any other value requests the chips ad.
		if (AppConfig.adForChipsType == 2)
		{
			AdManager.ViewAd(AdManager.AD_FOR_DICE);
		}
		else
		{
			AdManager.ViewAd(AdManager.AD_FOR_CHIPS);
		}
		SceneStack.ReloadScene();
	}

	public void SurveyAction()
	{
		if (AppConfig.dontUseSurveys2) return;
		gameObject.GetComponent<SurveyNetworking>().RequestSurveyURL();
		AppConfig.LogEvent("survey_started");
	}

	public void RollTheDice()
	{
		diceIntro.SetActive(false);
		AdManager.singleton.RollTheDice();
	}

}
