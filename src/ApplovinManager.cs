/*
 * Keeps one AppLovin rewarded interstitial loaded by stepping through zone IDs from AppConfig,
 * driven by the event strings that onAppLovinEventReceived handles. It shares readiness through
 * the static adLoaded flag and reports rewards to AdManager through AdManager.status, as
 * AdmobManager does. loadedAdIndex gives the list position of the loaded ID.
 */
using UnityEngine;
using System.Collections.Generic;

public class ApplovinManager : MonoBehaviour {

    public static ApplovinManager singleton = null;

    /// <summary>
    /// Static so that the static AdReady can answer without the instance. Only the LOADEDREWARDED
    /// event sets it true.
    /// </summary>
    public static bool adLoaded = false;

    public int loadedAdIndex = -1;

    private long retryTimestamp = -1;
    private long checkTimestamp = -1;

    private List<string> adIDs;
    private int currentAdIndex = 0;
    private static bool rewardUser = false;
    /// <summary>
    /// True from LoadAd until a loaded or failed event arrives. The 30 s check in Update skips
    /// reloading while it is set.
    /// </summary>
    private bool loading = false;

    void Start () {
        if (singleton != null) {
            gameObject.SetActive (false);
            return;
        }
        singleton = this;
        DontDestroyOnLoad(gameObject);

        adIDs = AppConfig.ApplovinAdIDs();

        AppLovin.SetSdkKey(AppConfig.ApplovinSDKKey());
        AppLovin.InitializeSdk();
        AppLovin.SetUnityAdListener("ApplovinManager");

        // No load starts here. The first one runs in Update about 5 s later, through the retry
        // path.
        retryTimestamp = Util.NowInSeconds() + 5;
    }

    void Update() {
        if (retryTimestamp > 0 && Util.NowInSeconds() > retryTimestamp) {
            LoadAd(true);
            retryTimestamp = -1;
        }
        // The 30 s check waits for a pending load and for a scheduled retry.
        if (Util.NowInSeconds() > checkTimestamp) {
            checkTimestamp = Util.NowInSeconds() + 30;
            if (!AdReady() && !loading && retryTimestamp < 0) {
                LoadAd(true);
            }
        }
    }

    public void LoadAd(bool startWithTop) {
        if (startWithTop) {
            currentAdIndex = 0;
        }
        Util.Log("APPLOVIN[" + currentAdIndex + "]: LOADING AD");
        loading = true;
        AppLovin.LoadRewardedInterstitial(adIDs[currentAdIndex]);
    }

    /// <summary>
    /// Events other than the four matched below are only logged.
    /// </summary>
    private void onAppLovinEventReceived(string ev) {
        Util.Log("APPLOVIN[" + currentAdIndex + "]: " + ev);

        // Matched by prefix because the event carries extra text. adLoaded is cleared here and on
        // HIDDENREWARDED because the shown ad has been used up, rewarded or not.
        if (ev.StartsWith("REWARDAPPROVEDINFO")) {
            rewardUser = true;
            adLoaded = false;
            return;
        }

        if (ev.Equals("LOADEDREWARDED")) {
            loading = false;
            loadedAdIndex = currentAdIndex;
            adLoaded = true;
            return;
        }

        // Same fall-through as AdmobManager: the next ID is tried at once, and after the last one
        // the list restarts at 0 with a 300 s wait.
        if (ev.Equals("LOADFAILED")) {
            loading = false;
            adLoaded = false;
            loadedAdIndex = -1;
            currentAdIndex += 1;
            if (currentAdIndex >= adIDs.Count) {
                currentAdIndex = 0;
                retryTimestamp = Util.NowInSeconds() + 300;
            }
            else {
                LoadAd(false);
            }
            return;
        }

        // rewardUser is true only if REWARDAPPROVEDINFO arrived after ShowAd cleared it. The
        // reload runs either way.
        if (ev.Equals("HIDDENREWARDED")) {
            adLoaded = false;
            if (rewardUser) {
                AdManager.status = AdManager.REWARD_USER;
            }
            LoadAd(true);
            return;
        }
    }

    public static void ShowAd() {
        Util.Log("SHOWING APPLOVIN AD[" + singleton.loadedAdIndex + "]");
        rewardUser = false;
        if (!AdReady()) {
            AdManager.status = AdManager.NO_ADS_AVAILABLE;
            singleton.LoadAd(true);
            return;
        }
        // Shows the zone that actually loaded, given by loadedAdIndex, not currentAdIndex, which
        // may have moved on.
        AppLovin.ShowRewardedInterstitialForZoneId(singleton.adIDs[singleton.loadedAdIndex]);
        AdManager.viewedCPM = RealCPM(singleton.loadedAdIndex);
    }

    public static bool AdReady() {
        return adLoaded;
    }

    /// <summary>
    /// Same scheme as AdmobManager.RealCPM with its own values. Any index outside 0 to 12 gives 0.
    /// </summary>
    public static int RealCPM(int floor) {
        if (floor == 0) return 70;
        if (floor == 1) return 60;
        if (floor == 2) return 50;
        if (floor == 3) return 45;
        if (floor == 4) return 40;
        if (floor == 5) return 35;
        if (floor == 6) return 30;
        if (floor == 7) return 25;
        if (floor == 8) return 20;
        if (floor == 9) return 15;
        if (floor == 10) return 10;
        if (floor == 11) return 5;
        if (floor == 12) return 1;
        return 0;
    }

}
