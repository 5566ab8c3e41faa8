/*
 * Runs the table-selection scene. Start initializes crash reporting and statistics, returns chips
 * left at a table to the bankroll, and pays pending review and daily bonus chips. It then loads
 * stats and rankings and may show the cookie, grandma and league-points prompts. Update redraws
 * the cookie icons each frame and configures the grandma button once AppConfig has loaded. Static
 * cookie methods keep the count in PlayerPrefs: UseCookie starts CookieTimer when the count
 * reaches zero, and BakeCookies refills it to three.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using BugsnagUnity;

/************************ TABLE SCENE ************************/

public class Tables : MonoBehaviour
{
	public static Tables singleton;

	public GameObject crossPromotion;
	public GameObject dailyBonus;

    public string firebaseToken;

    public Sprite grandmasCookiesSprite;
    public Image grandmasButton;
    public GameObject cookie1;
    public GameObject cookie2;
    public GameObject cookie3;
    public GameObject cookieTimer;

    public GameObject adForCookiesAlert;

    public GameObject grandmasOutro;

    private bool grandmasUpdated = false;

    public GameObject adForLeagueObject;
	public TMPro.TextMeshProUGUI adForLeagueText;

	public GameObject leagueDoubledAlert;
	public TMPro.TextMeshProUGUI leagueDoubledText;

	/// <summary>
	/// Reset to true on each Start. Cashier clears it after asking for feedback, so Cashier asks at
	/// most once between visits to this scene.
	/// </summary>
	public static bool feedbackAlertPossible = true;

	public static bool addReviewChips = false;

	/// <summary>
	/// When true, the next PossiblyPromptToDoubleLeaguePoints call consumes it, clearing it whether
	/// or not the offer shows.
	/// </summary>
	public static bool promptToDoubleLeaguePoints = false;
	/// <summary>
	/// Points earned since STARTING_LEAGUE_POINTS, stored just before the double-points ad is
	/// requested.
	/// </summary>
	public static long leaguePointsToAward = 0;

	void Start() 
	{ 
		Bugsnag.Init(AppConfig.BugSnagKey());
		singleton = this;

        Application.targetFrameRate = 60;  

        Statistics.Init();

		// Chips still recorded as on a table are added back, and the key is zeroed so they are
		// returned only once.
		int numChips = PlayerPrefs.GetInt ("chips_on_table", 0);
		if (numChips != 0)
		{
			Bankroll.AddChips (numChips, false);
			PlayerPrefs.SetInt ("chips_on_table", 0);
			PlayerPrefs.Save ();
		}


		feedbackAlertPossible = true;
		// Pays the review reward if the Cashier coroutine has not already cleared this flag.
		if (addReviewChips)
		{
			addReviewChips = false;
			Bankroll.AddChips (2000, false);
			Iris.reloadSceneOnNextAlertClose = true;
			Iris.ShowMessageWithoutTitle (2000 + " chips have been added to your bankroll.");
		}

		if (AppConfig.provideDailyBonus && Networking.username != null)
		{
			string dateString = Util.dateString();
			// The bonus is paid when the stored date differs from today's date string, then the
			// new date is stored.
			if (!PlayerPrefs.GetString ("last_bonus_date").Equals (dateString)) 
			{
				Bankroll.AddChips (300, false);
				Iris.reloadSceneOnNextAlertClose = true;
				dailyBonus.SetActive(true);
				PlayerPrefs.SetString ("last_bonus_date", dateString);
			}
		}

		PlayerStats.Load();
		LeagueRanking.ShowLeagueRanking();

		// JUST_OUT_OF_COOKIES makes the ad-for-cookies alert show once each time the cookies run
		// out; BakeCookies resets it.
		if (NumCookies() == 0 && PlayerPrefs.GetInt("JUST_OUT_OF_COOKIES", 0) == 0)
		{
			PlayerPrefs.SetInt("JUST_OUT_OF_COOKIES", 1);
			PlayerPrefs.Save();
			adForCookiesAlert.SetActive(true);
		}

		if (AppConfig.grandmaUsesCookies > 0 && Game.tableNum == 0 && Util.VariableSeenFirstTime("grandmas outro"))
		{
			Util.Log("SHOWING GRANDMAS OUTRO");
			grandmasOutro.SetActive(true);
		}

		PossiblyPromptToDoubleLeaguePoints();
	}

	public void PossiblyPromptToDoubleLeaguePoints()
	{
    	if (promptToDoubleLeaguePoints)
    	{
    		promptToDoubleLeaguePoints = false;

			// Example: 130 current points against a stored start of 125 gives 5 earned points,
			// which meets the minimum of 2 and shows the offer.
			if (AdManager.AdsExists() && AppConfig.allowAdForLeaguePoints && Networking.username != null && !Networking.username.Equals (""))
			{
		    	long leaguePoints = LeagueRanking.ReturnUserPoints ();
				long startingLeaguePoints = Convert.ToInt64(PlayerPrefs.GetString("STARTING_LEAGUE_POINTS", "0"));

				long earnedLeaguePoints = leaguePoints - startingLeaguePoints;

				if (earnedLeaguePoints >= 2)
				{
					adForLeagueObject.SetActive(true);
					adForLeagueText.text = "You earned " + earnedLeaguePoints + " league points while at this table."; 				
				}
    		}
    	}
	}

	void Update() 
	{ 
        // All three icons are dimmed, then one is lit per cookie held, so the display follows the
        // stored count every frame.
        Util.SetAlpha(cookie1, 0);
        Util.SetAlpha(cookie2, 0);
        Util.SetAlpha(cookie3, 0);
        int numCookies = NumCookies();
        if (numCookies >= 1)
        {
            Util.SetAlpha(cookie1, 1);
        }
        if (numCookies >= 2)
        {
            Util.SetAlpha(cookie2, 1);
        }
        if (numCookies == 3)
        {
            Util.SetAlpha(cookie3, 1);
        }

        // The countdown shows only while no cookies remain, and only when grandma uses cookies.
        if (NumCookies() == 0)
        {
            cookieTimer.SetActive(true);
        }
        else
        {
            cookieTimer.SetActive(false);
        }

        if (AppConfig.grandmaUsesCookies == 0)
        {
            cookieTimer.SetActive(false);
        }

        // grandmasUpdated latches after the one-time setup below. Until AppConfig has loaded, the
        // button and timer stay hidden and the setup is retried on the next frame.
        if (grandmasUpdated) return;

        if (!AppConfig.loaded)
        {
            grandmasButton.gameObject.SetActive(false);
            cookieTimer.SetActive(false);
            return;
        }

        grandmasButton.gameObject.SetActive(true);

        if (AppConfig.grandmaUsesCookies > 0)
        {
            Util.Log("SHOWING COOKIES");
            grandmasButton.sprite = grandmasCookiesSprite;
            cookie1.SetActive(true);
            cookie2.SetActive(true);
            cookie3.SetActive(true);
        }

        grandmasUpdated = true;
	}

	public void crossPromo()
	{
		crossPromotion.SetActive(false);
	}

	public IEnumerator CaptureScreenshot()
	{
		yield return new WaitForSeconds (1f);
		ScreenCapture.CaptureScreenshot("/Users/developer/temp/screenshot.png");
	}

    public static int NumCookies()
    {
        // Defaults to 3, so a new install starts with a full set.
        return PlayerPrefs.GetInt("NUM_COOKIES", 3);
    }

    public static void BakeCookies()
    {
        PlayerPrefs.SetInt("NUM_COOKIES", 3);
        PlayerPrefs.SetInt("JUST_OUT_OF_COOKIES", 0);
        PlayerPrefs.Save();
    }

    public static void UseCookie()
    {
        int numCookies = NumCookies();
        numCookies--;
        PlayerPrefs.SetInt("NUM_COOKIES", numCookies);
        PlayerPrefs.Save();
        // Reaching exactly 0 records the time that CookieTimer counts down from.
        if (numCookies == 0)
        {
            CookieTimer.RecordLastCookieEaten();
        }
    }

    public void ShowAdForCookies()
    {
    	if (!AdManager.AdsExists())
    	{
			Iris.ShowMessageWithTitle("No Ads", "There are no ads available at the moment.  Please try again later. ");
    	}
    	else
    	{
    		// The alert is hidden only when an ad was requested; with no ads, it stays up for
    		// another try.
    		AdManager.ViewAd(AdManager.AD_FOR_COOKIES);
    		adForCookiesAlert.SetActive(false);
        }
    }

	public void ViewAdForDoublePoints()
	{
    	if (!AdManager.AdsExists())
    	{
			Iris.ShowMessageWithTitle("No Ads", "There are no ads available at the moment.  Please try again later. ");
    	}
    	else
    	{
	    	long leaguePoints = LeagueRanking.ReturnUserPoints ();
			long startingLeaguePoints = Convert.ToInt64(PlayerPrefs.GetString("STARTING_LEAGUE_POINTS", "0"));

			// Kept in the static field before the ad is requested, because the ad flow continues
			// outside this method.
			leaguePointsToAward = leaguePoints - startingLeaguePoints;

    		AdManager.ViewAd(AdManager.DOUBLE_LEAGUE_POINTS);
    	}
	}

}
