/*
 * Keeps one AdMob rewarded video loaded by trying the IDs from AppConfig in list order until one
 * loads, and reports to AdManager through static fields. loadedAdIndex tells AdManager.ViewAd
 * which list position loaded, with lower positions preferred, and RealCPM turns that position into
 * viewedCPM when the ad is shown. AdManager is told to reward the user only if the rewarded event
 * arrives between ShowAd and the close event.
 */
using System.Collections.Generic;
using UnityEngine;
using GoogleMobileAds.Api;


public class AdmobManager : MonoBehaviour {

    public static AdmobManager singleton = null;

    public int loadedAdIndex = -1;

    /// <summary>
    /// Positive only while a retry is pending after every ID has failed. Update clears it after
    /// reloading.
    /// </summary>
    private long retryTimestamp = -1;
    /// <summary>
    /// Starts at -1, so the first Update runs the readiness check. After that the check runs at
    /// most once every 30 s.
    /// </summary>
    private long checkTimestamp = -1;

    private static RewardBasedVideoAd rewardBasedVideo;

    private List<string> adIDs;
    private int currentAdIndex = 0;
    /// <summary>
    /// Static because ShowAd is static. ShowAd clears it, HandleRewardBasedVideoRewarded sets it,
    /// and HandleVideoClosed reads it.
    /// </summary>
    private static bool rewardUser = false;

    void Start () {
        if (singleton != null) {
            gameObject.SetActive(false);
            return;
        }
        singleton = this;
        DontDestroyOnLoad(gameObject);

        adIDs = AppConfig.AdMobAdIDs();

        Util.Log("INITIALIZING ADMOB");
        MobileAds.Initialize(AppConfig.AdMobAppID());
        rewardBasedVideo = RewardBasedVideoAd.Instance;
        rewardBasedVideo.OnAdLoaded += HandleVideoLoaded;
        rewardBasedVideo.OnAdFailedToLoad += HandleVideoFailedToLoad;
        rewardBasedVideo.OnAdOpening += HandleVideoOpened;
        rewardBasedVideo.OnAdStarted += HandleVideoStarted;
        rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
        rewardBasedVideo.OnAdClosed += HandleVideoClosed;
        rewardBasedVideo.OnAdLeavingApplication += HandleVideoLeftApplication;

        LoadAd(true);
    }

    void Update() {
        if (retryTimestamp > 0 && Util.NowInSeconds() > retryTimestamp) {
            LoadAd(true);
            retryTimestamp = -1;
        }
        if (Util.NowInSeconds() > checkTimestamp) {
            checkTimestamp = Util.NowInSeconds() + 30;
            if (!AdReady()) {
                LoadAd(true);
            }
        }
    }

    public void HandleVideoLoaded(object sender, System.EventArgs args) {
        Util.Log("ADMOB [" + currentAdIndex + "]: Video Loaded");
        loadedAdIndex = currentAdIndex;
    }

    public void HandleVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args) {
        Util.Log("ADMOB [" + currentAdIndex + "]: Video Failed to Load: " + args.Message);
        loadedAdIndex = -1;
        // Falls through the list. With three IDs, failures at 0 and 1 load 1 and then 2. A failure
        // at 2 resets the index to 0 and leaves Update to retry 300 s later.
        currentAdIndex += 1;
        if (currentAdIndex >= adIDs.Count) {
            currentAdIndex = 0;
            retryTimestamp = Util.NowInSeconds() + 300;
        }
        else {
            LoadAd(false);
        }
    }

    public void HandleVideoClosed(object sender, System.EventArgs args) {
        Util.Log("ADMOB: Video Closed");
        if (rewardUser) {
            // AdManager.Update picks this up on its next frame. The reload from the top of the
            // list follows whether or not the user earned the reward.
            AdManager.status = AdManager.REWARD_USER;
        }
        LoadAd(true);
    }

    public void HandleRewardBasedVideoRewarded(object sender, System.EventArgs args) {
        Util.Log("ADMOB: Video Rewarded");
        rewardUser = true;
    }

    public void HandleVideoLeftApplication(object sender, System.EventArgs args) {
        Util.Log("ADMOB: User Left Application");
    }

    public void HandleVideoStarted(object sender, System.EventArgs args) {
        Util.Log("ADMOB: Video Started");
    }

    public void HandleVideoOpened(object sender, System.EventArgs args) {
        Util.Log("ADMOB: Video Opened");
    }

    public void LoadAd(bool startWithTop) {
        if (startWithTop) {
            currentAdIndex = 0;
        }
        Util.Log("ADMOB[" + currentAdIndex + "]: LOADING AD");
        // Leaves an already loaded ad in place. With startWithTop the index is still reset to 0,
        // while loadedAdIndex keeps naming the ID that loaded.
        if (rewardBasedVideo.IsLoaded()) {
            Util.Log("\tAlready loaded");
            return;
        }
        AdRequest request = new AdRequest.Builder().Build();
        rewardBasedVideo.LoadAd(request, adIDs[currentAdIndex]);
    }

    public static void ShowAd() {
        Util.Log("SHOWING ADMOB AD[" + singleton.loadedAdIndex + "]");
        rewardUser = false;
        // If the ad has gone away since ViewAd checked, AdManager's next Update tries another
        // network.
        if (!AdReady()) {
            AdManager.status = AdManager.NO_ADS_AVAILABLE;
            singleton.LoadAd(true);
            return;
        }
        rewardBasedVideo.Show();
        AdManager.viewedCPM = RealCPM(singleton.loadedAdIndex);
    }

    public static bool AdReady() {
        if (rewardBasedVideo == null) {
            return false;
        }
        return rewardBasedVideo.IsLoaded();
    }

    public static int RealCPM(int floor) {
        // Maps a list index to a fixed value. Indices outside 0 to 12, including -1, give 0.
        if (floor == 0) return 110;
        if (floor == 1) return 79;
        if (floor == 2) return 60;
        if (floor == 3) return 50;
        if (floor == 4) return 43;
        if (floor == 5) return 37;
        if (floor == 6) return 34;
        if (floor == 7) return 27;
        if (floor == 8) return 22;
        if (floor == 9) return 16;
        if (floor == 10) return 12;
        if (floor == 11) return 6;
        if (floor == 12) return 2;
        return 0;
    }

}
