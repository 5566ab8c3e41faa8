/*
 * Loads and shows rewarded video ads from Audience Network, trying the configured ad IDs in order.
 * LoadAd builds an ad for currentAdIndex and wires its callbacks. A failure moves to the next ID,
 * and after the last ID the code waits five minutes before starting over from the top. Update
 * performs that delayed retry and, every 30 seconds, reloads if no valid ad is held. ShowAd plays
 * a ready ad and records a CPM figure for its index, and the close callback reports the reward
 * through AdManager.status.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using AudienceNetwork;

/************************ FAN MANAGER ************************/

public class FANManager : MonoBehaviour
{
	public static FANManager singleton;
    private static RewardedVideoAd rewardedVideoAd;

	private List<string> adIDs;
	/// <summary>
	/// Set only after every ID has failed; -1 means no retry is pending.
	/// </summary>
	private long retryTimestamp = -1;
	/// <summary>
	/// Starts at -1, so the first Update runs the readiness check at once.
	/// </summary>
	private long checkTimestamp = -1;
	public int loadedAdIndex = -1;
	private int currentAdIndex;

	/// <summary>
	/// Cleared by ShowAd and set when the ad completes or logs an impression; read when the ad
	/// closes.
	/// </summary>
	private static bool rewardUser;

	void Start() 
	{ 
		if (singleton != null)
		{
			gameObject.SetActive(false);
			return;
		}
		singleton = this;
		DontDestroyOnLoad(gameObject);

		adIDs = AppConfig.FacebookAdIDs();
        LoadAd (true);
    }

	void Update() 
	{ 
		if (retryTimestamp > 0 && Util.NowInSeconds () > retryTimestamp) 
		{
			LoadAd (true);
			retryTimestamp = -1;
		}

		if (Util.NowInSeconds () > checkTimestamp) 
		{
			checkTimestamp = Util.NowInSeconds () + 30;
			if (!AdReady ()) 
			{
				LoadAd (true);
			}
		}
	}

    public void LoadAd(bool startWithTop)
    {
 		// true restarts the list at the first ID; false keeps the index that the failure handler
 		// just advanced.
 		if (startWithTop)
 		{
 			currentAdIndex = 0;
 		}
		Util.Log("FAN[" + currentAdIndex + "]: LOADING AD");

		// The ad object it replaces, loading or used up, is released with its handlers.
		if (rewardedVideoAd != null)
		{
			rewardedVideoAd.Dispose();
		}
		RewardedVideoAd ad = rewardedVideoAd = new RewardedVideoAd(adIDs[currentAdIndex]);

        // Register the ad and attach event handlers.
        rewardedVideoAd.Register(this.gameObject);

        // Set delegates to get notified on changes or when the user interacts with the ad.
        rewardedVideoAd.RewardedVideoAdDidLoad = delegate()
        {
		    Util.Log("FAN[" + currentAdIndex + "]: RewardedVideoAdDidLoad");
		    loadedAdIndex = currentAdIndex;
        };
		rewardedVideoAd.RewardedVideoAdDidFailWithError = delegate(string error)
		{
		    // A replaced ad's late failure leaves the current ad and the index alone.
		    if (ad != rewardedVideoAd) return;
		    Util.Log("FAN[" + currentAdIndex + "]: RewardedVideoAdDidFailWithError: " + error);
		    loadedAdIndex = -1;

		    if (rewardedVideoAd != null)
		    {
			    rewardedVideoAd.Dispose();
			    rewardedVideoAd = null;
			}

 			// Example: with three IDs, a failure at index 2 moves to 3. That wraps to 0 and
 			// schedules a retry 300 seconds later instead of loading again.
 			currentAdIndex++;
 			if (currentAdIndex >= adIDs.Count) 
 			{
 				currentAdIndex = 0;
 				retryTimestamp = Util.NowInSeconds() + 60 * 5;
 			}
 			else
 			{
	 			LoadAd (false);
	 		}
		};
		rewardedVideoAd.rewardedVideoAdDidSucceed = delegate()
		{
		    Util.Log("FAN: rewardedVideoAdDidSucceed");
		};
		rewardedVideoAd.rewardedVideoAdComplete = delegate()
		{
		    Util.Log("FAN: rewardedVideoAdComplete");
		    rewardUser = true;
		};
		rewardedVideoAd.RewardedVideoAdWillLogImpression = delegate()
		{
		    Util.Log("FAN: RewardedVideoAdWillLogImpression");
		    rewardUser = true;
		};
		rewardedVideoAd.RewardedVideoAdDidClick = delegate()
		{
		    Util.Log("FAN: RewardedVideoAdDidClick");
		};
		rewardedVideoAd.RewardedVideoAdDidClose = delegate()
		{
		    Util.Log("FAN: RewardedVideoAdDidClose");
		    // The closed ad is released and a fresh load from the top begins, so the next ShowAd
		    // uses a new ad.
		    if (rewardedVideoAd != null)
		    {
			    rewardedVideoAd.Dispose();
			    rewardedVideoAd = null;
			}
			
			if (rewardUser)
			{
				AdManager.status = AdManager.REWARD_USER;
			}
		    LoadAd(true);

		};

        // Initiate the request to load the ad.
        rewardedVideoAd.LoadAd();
    }

    public static void ShowAd()
    {
		// Reads singleton, so a FANManager must have started first.
		Util.Log("SHOWING FAN AD[" + singleton.loadedAdIndex + "]");
		rewardUser = false;
		if (!AdReady ())
		{
			AdManager.status = AdManager.NO_ADS_AVAILABLE;
	        singleton.LoadAd(true);
		}
		else
		{
	        rewardedVideoAd.Show();
	        // Records the figure for the index whose load succeeded, not for currentAdIndex.
	        AdManager.viewedCPM = RealCPM(singleton.loadedAdIndex);
	    }
    }

    public static bool AdReady()
    {
    	if (rewardedVideoAd == null) return false;
    	return rewardedVideoAd.IsValid();
    }

    public static int RealCPM(int floor)
    {
    	// Maps indexes 0 to 12 to fixed values; any other index, including -1, gives 0. Example:
    	// an ad loaded from index 3 records 44.
    	if (floor == 0) return 58;
		if (floor == 1) return 59;
		if (floor == 2) return 48;
		if (floor == 3) return 44;
		if (floor == 4) return 39;
		if (floor == 5) return 33;
		if (floor == 6) return 29;
		if (floor == 7) return 24;
		if (floor == 8) return 20;
		if (floor == 9) return 15;
		if (floor == 10) return 10;
		if (floor == 11) return 5;
		if (floor == 12) return 2;

    	return 0;
    }
}
