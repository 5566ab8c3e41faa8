/*
 * Sends rewarded-ad requests to whichever of three network managers has the best ready ad, then
 * pays out the reward once a network reports one. ViewAd records why the ad was requested and
 * calls the chosen manager's ShowAd. That manager later writes status, and Update polls status
 * every frame to either retry with another network or grant the reward that adReason names.
 */
using UnityEngine;
using System.Collections;

public class AdManager : MonoBehaviour {

    static public AdManager singleton = null;

    public static int IDLE = 0 ;
    public static int NO_ADS_AVAILABLE = 1 ;
    public static int REWARD_USER = 2 ;

    /// <summary>
    /// Written by the managers' ShowAd and close handlers and by DummyAdShow. Update sets it back
    /// to IDLE before acting, so each event is handled on one frame only.
    /// </summary>
    public static int status = IDLE ;

    public static int AD_FOR_CHIPS = 0;
    public static int DOUBLE_LEAGUE_POINTS = 1;
    public static int AD_FOR_DICE = 2;
    public static int AD_FOR_COOKIES = 3;

    /// <summary>
    /// Holds the AD_FOR_* and DOUBLE_LEAGUE_POINTS values, which are a separate set from the status
    /// values even though both start at 0. ViewAd sets it, and Update reads it when the reward
    /// arrives.
    /// </summary>
    public static int adReason = 0;

    public static int viewedCPM = 0;

    private const int CHIPS_AWARDED_FOR_AD = 200;

    void Start() {
        if (singleton != null) {
            gameObject.SetActive(false);
            return;
        }
        singleton = this;
        DontDestroyOnLoad(gameObject);
    }

    void Update() {

        if (status == NO_ADS_AVAILABLE) {
            status = IDLE;
            Util.Log("AD WAS NO LONGER VALID, TRYING ANOTHER NETWORK");
            // Retries with the same adReason. If no network is ready, the pending league points
            // are dropped so that no later reward can double them.
            if (!ViewAd(adReason)) {
                Iris.ShowMessageWithoutTitle("No ads are currently available. Please try again later.");
                if (adReason == DOUBLE_LEAGUE_POINTS) {
                    Tables.leaguePointsToAward = 0;
                }
            }
        }

        if (status == REWARD_USER) {
            status = IDLE;
            // Runs for every reward, whatever the reason. In this method, only the chips and dice
            // rewards restart the AdViewTimer countdown.
            Networking.Revenue_Ad();
            if (adReason == AD_FOR_CHIPS) {
                Bankroll.AddChips(CHIPS_AWARDED_FOR_AD, true);
                AdViewTimer.RecordAdViewed();
            }
            if (adReason == AD_FOR_DICE) {
                if (Util.VariableSeenFirstTime("Roll dice")) {
                    Cashier.singleton.diceIntro.SetActive(true);
                }
                else {
                    RollTheDice();
                }
                AdViewTimer.RecordAdViewed();
            }
            if (adReason == DOUBLE_LEAGUE_POINTS) {
                // Adding the stored amount a second time is the doubling. For example, 150 pending
                // points add another 150, and then the pending value is cleared.
                PlayerStats.AddToLeaguePoints(Tables.leaguePointsToAward);
                Tables.singleton.leagueDoubledAlert.SetActive(true);
                Tables.singleton.leagueDoubledText.text = "Your recent " + StringUtils.NumericAbbreviation(Tables.leaguePointsToAward) + " league points have been successfully doubled.";
                Tables.leaguePointsToAward = 0;
            }
            if (adReason == AD_FOR_COOKIES) {
                Tables.BakeCookies();
            }
        }

    }
	
	public void RollTheDice(){
		Util.Log("ROLLING THE DICE");
		DiceManager.singleton.ThrowDice();
	}

    /// <summary>
    /// Sets REWARD_USER after half a second without showing any ad, so the next Update grants
    /// whatever adReason currently holds.
    /// </summary>
    public IEnumerator DummyAdShow() {
        yield return new WaitForSeconds(0.5f);
        status = REWARD_USER;
    }

    /// <summary>
    /// Picks the network with the lowest loaded ad index among those with an ad ready, where an
    /// index of -1 means nothing is loaded. Ties go to AdMob first, then Audience Network. Returns
    /// false when no network has an ad ready.
    /// </summary>
    static public bool ViewAd(int newAdReason) {
        adReason = newAdReason;

        AppConfig.LogEvent("view_ad");

        int admobIndex = AdmobManager.singleton.loadedAdIndex;
        // 99999999 sorts a network without a ready ad last; its loaded index stays set after its ad
        // has been shown.
        if (admobIndex < 0 || !AdmobManager.AdReady()) admobIndex = 99999999;
        int applovinIndex = ApplovinManager.singleton.loadedAdIndex;
        if (applovinIndex < 0 || !ApplovinManager.AdReady()) applovinIndex = 99999999;
        int fanIndex = FANManager.singleton.loadedAdIndex;
        if (fanIndex < 0 || !FANManager.AdReady()) fanIndex = 99999999;
        Util.Log("VIEW AD: " + admobIndex + "\t" + applovinIndex + "\t" + fanIndex);
        if (!AdsExists()) return false;

        // Example: AdMob is ready at index 3, AppLovin is ready at index 1, and FAN has nothing
        // loaded (99999999). The first two tests fail, so AppLovin is shown.
        if (admobIndex <= applovinIndex && admobIndex <= fanIndex) {
            Util.Log("VIEW AD: ADMOB");
            AdmobManager.ShowAd();
            return true;
        }

        if (fanIndex <= applovinIndex && fanIndex <= admobIndex) {
            Util.Log("VIEW AD: FAN");
            FANManager.ShowAd();
            return true;
        }

        if (applovinIndex <= fanIndex && applovinIndex <= admobIndex) {
            Util.Log("VIEW AD: APPLOVIN");
            ApplovinManager.ShowAd();
            return true;
        }

        return false;
    }

    static public bool AdsExists() {
        return AdmobManager.AdReady() || ApplovinManager.AdReady() || FANManager.AdReady();
    }
	
}
