/*
 * Holds the app's tunable flags and ad, crash-report and SDK identifiers as static state that the
 * rest of the game reads directly. Defaults stand until ReadParamsFromServer fills each flag from
 * a server Message in a fixed order. It then lets one experiment number replace one flag with a
 * group chosen once per device and kept in PlayerPrefs, so the same user stays in the same group
 * across launches. It also derives dice and bankroll settings from the final values and sets
 * loaded last. The identifier getters pick values by comparing Application.identifier with the
 * iPhone and Android bundle identifiers.
 */
using UnityEngine;
using System.Collections.Generic;

public static class AppConfig {
	/// <summary>
	/// Picks which single flag ReadParamsFromServer overrides with a per-device group; values with
	/// no matching branch, such as 0, leave every server value as received.
	/// </summary>
	public static int experimentNum = 0;
	public static string experimentVariationID = "0_0";
	/// <summary>
	/// Holds the group drawn for the active experiment and is reported with experimentNum in
	/// experimentVariationID, formatted as number, underscore, group.
	/// </summary>
	public static int experimentVariation = 15;

	/// <summary>
	/// These defaults are what callers see until ReadParamsFromServer runs; after it runs, each one
	/// is the server value or the cached experiment group.
	/// </summary>
	public static bool provideDailyBonus = false;
	public static bool dontUseSurveys = false;
	public static bool useNewTables = true;
	public static int aiAndFilter = 6;
	public static int adViewTimer = 0;
	public static int userAggressionAdjustment = 1;
	public static bool allowAdForLeaguePoints = true;
	public static int adForChipsType = 2;
	public static int grandmaUsesCookies = 2;
	public static bool usesIAPVariation2 = false;
	public static bool usesIAPVariation1 = true;
	public static bool dontUseSurveys2 = false;
	public static bool largerInitialBankroll = false;
	public static bool useFiveMinuteAdDelay = false;

	/// <summary>
	/// Set only at the very end of ReadParamsFromServer, after every flag and the dice chip count
	/// are final, so readers can gate on it.
	/// </summary>
	public static bool loaded = false;

	/// <summary>
	/// Emits one character per flag in a fixed order: dontUseSurveys2, largerInitialBankroll,
	/// useFiveMinuteAdDelay. For example, true, false, false gives "100".
	/// </summary>
	public static string ReturnConfigString() {
		return "" + (dontUseSurveys2 ? "1" : "0") + (largerInitialBankroll ? "1" : "0") + (useFiveMinuteAdDelay ? "1" : "0");
	}

	/// <summary>
	/// Returns a sticky group number for the named experiment: the stored value if one exists,
	/// otherwise a fresh draw that is saved for later calls.
	/// </summary>
	public static int cachedValue(string name, int numChoices) {
		string versionStr = "v2";
		// The "v2" suffix gives each name its own PlayerPrefs key, and -1 is the marker for "no
		// group stored yet".
		int group = PlayerPrefs.GetInt(name + versionStr, -1);
		if (group==-1 ) {
			// Scales the random draw by the choice count and truncates it. For example, a draw of
			// 0.73 with 4 choices gives (int)(2.92) = 2.
			group = (int)(CryptoUtil.random() * numChoices);
			PlayerPrefs.SetInt(name + versionStr, group);
		}
		return group;
	}

	/// <summary>
	/// Every field is read as a 2-byte value in exactly this sequence, so the order must match what
	/// the server writes; booleans are true only when the value equals 1.
	/// </summary>
	public static void ReadParamsFromServer(Message response) {
		experimentNum = response.read2Bytes();
		int groupsPerExperiment = response.read2Bytes();
		provideDailyBonus = (response.read2Bytes()==1);
		dontUseSurveys = (response.read2Bytes()==1);
		useNewTables = (response.read2Bytes()==1);
		aiAndFilter = response.read2Bytes();
		adViewTimer = response.read2Bytes();
		userAggressionAdjustment = response.read2Bytes();
		allowAdForLeaguePoints = (response.read2Bytes()==1);
		adForChipsType = response.read2Bytes();
		grandmaUsesCookies = response.read2Bytes();
		usesIAPVariation2 = (response.read2Bytes()==1);
		usesIAPVariation1 = (response.read2Bytes()==1);
		dontUseSurveys2 = (response.read2Bytes()==1);
		largerInitialBankroll = (response.read2Bytes()==1);
		useFiveMinuteAdDelay = (response.read2Bytes()==1);

		// Experiment 1 records a group under its own key but, unlike the branches below, changes
		// no flag here.
		if (experimentNum==1) {
			experimentVariation = cachedValue("opponentActionType", 4);
			experimentVariationID = "" + experimentNum + "_" + experimentVariation;
		}
		// Each branch draws a group from the count of choices it offers and overwrites the server
		// flag with it. For example, experiment 2 with group 1 sets provideDailyBonus to true and
		// the ID to "2_1".
		if (experimentNum==2) {
			experimentVariation = cachedValue("provideDailyBonus", 2);
			experimentVariationID = "" + experimentNum + "_" + experimentVariation;
			provideDailyBonus = (1==experimentVariation);
		}
		if (experimentNum==3) {
			experimentVariation = cachedValue("dontUseSurveys", 2);
			experimentVariationID = "" + experimentNum + "_" + experimentVariation;
			dontUseSurveys = (1==experimentVariation);
		}
		if (experimentNum==4) {
			experimentVariation = cachedValue("useNewTables", 2);
			experimentVariationID = "" + experimentNum + "_" + experimentVariation;
			useNewTables = (1==experimentVariation);
			// Also persists the menu layout choice, 2 for the new tables and 1 otherwise, so the
			// menu matches the group assigned to this device.
			if (useNewTables) {
				PlayerPrefs.SetInt("mainMenuType", 2);
			} else {
				PlayerPrefs.SetInt("mainMenuType", 1);
			}
		}
		if (experimentNum==5) {
			// Here the group number itself, 0 through 8, becomes the aiAndFilter value rather than
			// a boolean.
			experimentVariation = cachedValue("aiAndFilter", 9);
			experimentVariationID = "" + experimentNum + "_" + experimentVariation;
			aiAndFilter = experimentVariation;
		}
		if (experimentNum==6) {
			experimentVariation = cachedValue("adViewTimer", 5);
			experimentVariationID = "" + experimentNum + "_" + experimentVariation;
			adViewTimer = experimentVariation;
		}
		if (experimentNum==7) {
			experimentVariation = cachedValue("userAggressionAdjustment", 2);
			experimentVariationID = "" + experimentNum + "_" + experimentVariation;
			userAggressionAdjustment = experimentVariation;
		}
		if (experimentNum==8) {
			experimentVariation = cachedValue("allowAdForLeaguePoints", 2);
			experimentVariationID = "" + experimentNum + "_" + experimentVariation;
			allowAdForLeaguePoints = (1==experimentVariation);
		}
		if (experimentNum==10) {
			// The draw gives 0, 1 or 2, and that number becomes adForChipsType directly.
			experimentVariation = cachedValue("adForChipsType", 3);
			experimentVariationID = "" + experimentNum + "_" + experimentVariation;
			adForChipsType = experimentVariation;
		}
		if (experimentNum==11) {
			experimentVariation = cachedValue("grandmaUsesCookies", 3);
			experimentVariationID = "" + experimentNum + "_" + experimentVariation;
			grandmaUsesCookies = experimentVariation;
		}
		if (experimentNum==12) {
			experimentVariation = cachedValue("usesIAPVariation2", 2);
			experimentVariationID = "" + experimentNum + "_" + experimentVariation;
			usesIAPVariation2 = (1==experimentVariation);
		}
		if (experimentNum==13) {
			experimentVariation = cachedValue("usesIAPVariation1", 2);
			experimentVariationID = "" + experimentNum + "_" + experimentVariation;
			usesIAPVariation1 = (1==experimentVariation);
		}
		if (experimentNum==14) {
			experimentVariation = cachedValue("dontUseSurveys2", 2);
			experimentVariationID = "" + experimentNum + "_" + experimentVariation;
			dontUseSurveys2 = (1==experimentVariation);
		}
		if (experimentNum==15) {
			experimentVariation = cachedValue("largerInitialBankroll", 2);
			experimentVariationID = "" + experimentNum + "_" + experimentVariation;
			largerInitialBankroll = (1==experimentVariation);
		}
		if (experimentNum==16) {
			experimentVariation = cachedValue("useFiveMinuteAdDelay", 2);
			experimentVariationID = "" + experimentNum + "_" + experimentVariation;
			useFiveMinuteAdDelay = (1==experimentVariation);
		}

		// Raises the bankroll to 2500 only when the flag is on, the Util check for this key
		// passes, and the bankroll is exactly 1000; when the flag is false, short-circuiting skips
		// the other two calls.
		if (largerInitialBankroll && Util.VariableSeenFirstTime("larger initial bankroll") && Bankroll.ReturnBankroll()==1000) {
			Bankroll.SetBankroll(2500);
		}

		// Logs the final values after overrides, not the raw server values.
		Util.Log("PARAM EXPERIMENT NUM: " + experimentNum + " : " + experimentVariation);
		Util.Log("PROVIDE DAILY BONUS: " + provideDailyBonus );
		Util.Log("DON'T USE SURVEYS: " + dontUseSurveys );
		Util.Log("USE NEW TABLES: " + useNewTables );
		Util.Log("AI / FILTER: " + aiAndFilter );
		Util.Log("AD VIEW TIMER: " + adViewTimer );
		Util.Log("USER AGGRESSION ADJUSTMENT: " + userAggressionAdjustment );
		Util.Log("ALLOW AD FOR LEAGUE POINTS: " + allowAdForLeaguePoints );
		Util.Log("AD FOR CHIPS TYPE: " + adForChipsType );
		Util.Log("GRANDMA USES COOKIES: " + grandmaUsesCookies );
		Util.Log("USES IAP #2: " + usesIAPVariation2 );
		Util.Log("USES IAP #1: " + usesIAPVariation1 );
		Util.Log("DON'T USE SURVEYS 2: " + dontUseSurveys2 );
		Util.Log("LARGER INITIAL BANKROLL: " + largerInitialBankroll );
		Util.Log("USE FIVE MINUTE AD DELAY: " + useFiveMinuteAdDelay );

		// Runs after the experiment overrides, so experiment 11 can change the dice chip count:
		// any value above 0 gives 100, and 0 or below gives 30.
		if (grandmaUsesCookies > 0) {
			DiceManager.NUM_CHIPS_FOR_DICE = 100;
		} else {
			DiceManager.NUM_CHIPS_FOR_DICE = 30;
		}
		// Setting loaded last means a reader never sees it true while fields are half-filled by
		// this method.
		loaded = true;
	}

	/// <summary>
	/// Prefixes the event name with experimentVariationID with no separator; for example, "2_1" and
	/// "open" give "2_1open".
	/// </summary>
	public static void LogEvent(string name){
		Util.Log("LOG EVENT: " + experimentVariationID + name);
	}

	//ADMOB
	public static string AdMobAppID(){
		// Any identifier other than the two known bundle identifiers gets an empty string.
		if( Application.identifier.Equals("sysarex.iphone.TexasHoldem") ) {
			return "YOUR_ADMOB_IOS_APP_ID"; //iOS
		} else if ( Application.identifier.Equals("sysarex.android.TexasHoldem") ) {
			return "YOUR_ADMOB_ANDROID_APP_ID"; //Android
		}
		return "";
	}

	/// <summary>
	/// Builds thirteen ad unit IDs for either platform and returns an empty list for an unknown
	/// identifier, so callers must handle zero entries.
	/// </summary>
	public static List<string> AdMobAdIDs(){
		List<string> ret = new List<string>();
		if( Application.identifier.Equals("sysarex.iphone.TexasHoldem") ) {
			ret.Add("YOUR_ADMOB_IOS_AD_UNIT_ID_1"); //iOS 1
			ret.Add("YOUR_ADMOB_IOS_AD_UNIT_ID_2"); //iOS 2
			ret.Add("YOUR_ADMOB_IOS_AD_UNIT_ID_3"); //iOS 3
			ret.Add("YOUR_ADMOB_IOS_AD_UNIT_ID_4"); //iOS 4
			ret.Add("YOUR_ADMOB_IOS_AD_UNIT_ID_5"); //iOS 5
			ret.Add("YOUR_ADMOB_IOS_AD_UNIT_ID_6"); //iOS 6
			ret.Add("YOUR_ADMOB_IOS_AD_UNIT_ID_7"); //iOS 7
			ret.Add("YOUR_ADMOB_IOS_AD_UNIT_ID_8"); //iOS 8
			ret.Add("YOUR_ADMOB_IOS_AD_UNIT_ID_9"); //iOS 9
			ret.Add("YOUR_ADMOB_IOS_AD_UNIT_ID_10"); //iOS 10
			ret.Add("YOUR_ADMOB_IOS_AD_UNIT_ID_11"); //iOS 11
			ret.Add("YOUR_ADMOB_IOS_AD_UNIT_ID_12"); //iOS 12
			ret.Add("YOUR_ADMOB_IOS_AD_UNIT_ID_13"); //iOS 13
		} else if ( Application.identifier.Equals("sysarex.android.TexasHoldem") ) {
			ret.Add("YOUR_ADMOB_ANDROID_AD_UNIT_ID_1"); //Android 1
			ret.Add("YOUR_ADMOB_ANDROID_AD_UNIT_ID_2"); //Android 2
			ret.Add("YOUR_ADMOB_ANDROID_AD_UNIT_ID_3"); //Android 3
			ret.Add("YOUR_ADMOB_ANDROID_AD_UNIT_ID_4"); //Android 4
			ret.Add("YOUR_ADMOB_ANDROID_AD_UNIT_ID_5"); //Android 5
			ret.Add("YOUR_ADMOB_ANDROID_AD_UNIT_ID_6"); //Android 6
			ret.Add("YOUR_ADMOB_ANDROID_AD_UNIT_ID_7"); //Android 7
			ret.Add("YOUR_ADMOB_ANDROID_AD_UNIT_ID_8"); //Android 8
			ret.Add("YOUR_ADMOB_ANDROID_AD_UNIT_ID_9"); //Android 9
			ret.Add("YOUR_ADMOB_ANDROID_AD_UNIT_ID_10"); //Android 10
			ret.Add("YOUR_ADMOB_ANDROID_AD_UNIT_ID_11"); //Android 11
			ret.Add("YOUR_ADMOB_ANDROID_AD_UNIT_ID_12"); //Android 12
			ret.Add("YOUR_ADMOB_ANDROID_AD_UNIT_ID_13"); //Android 13
		}
		return ret;
	}

	//FACEBOOK
	public static List<string> FacebookAdIDs(){
		// Same platform selection as AdMobAdIDs, with thirteen placement IDs per platform and an
		// empty list otherwise.
		List<string> ret = new List<string>();
		if( Application.identifier.Equals("sysarex.iphone.TexasHoldem") ) {
			ret.Add("YOUR_FACEBOOK_IOS_PLACEMENT_ID_1"); //iOS 1
			ret.Add("YOUR_FACEBOOK_IOS_PLACEMENT_ID_2"); //iOS 2
			ret.Add("YOUR_FACEBOOK_IOS_PLACEMENT_ID_3"); //iOS 3
			ret.Add("YOUR_FACEBOOK_IOS_PLACEMENT_ID_4"); //iOS 4
			ret.Add("YOUR_FACEBOOK_IOS_PLACEMENT_ID_5"); //iOS 5
			ret.Add("YOUR_FACEBOOK_IOS_PLACEMENT_ID_6"); //iOS 6
			ret.Add("YOUR_FACEBOOK_IOS_PLACEMENT_ID_7"); //iOS 7
			ret.Add("YOUR_FACEBOOK_IOS_PLACEMENT_ID_8"); //iOS 8
			ret.Add("YOUR_FACEBOOK_IOS_PLACEMENT_ID_9"); //iOS 9
			ret.Add("YOUR_FACEBOOK_IOS_PLACEMENT_ID_10"); //iOS 10
			ret.Add("YOUR_FACEBOOK_IOS_PLACEMENT_ID_11"); //iOS 11
			ret.Add("YOUR_FACEBOOK_IOS_PLACEMENT_ID_12"); //iOS 12
			ret.Add("YOUR_FACEBOOK_IOS_PLACEMENT_ID_13"); //iOS 13
		} else if ( Application.identifier.Equals("sysarex.android.TexasHoldem") ) {
			ret.Add("YOUR_FACEBOOK_ANDROID_PLACEMENT_ID_1"); //Android 1
			ret.Add("YOUR_FACEBOOK_ANDROID_PLACEMENT_ID_2"); //Android 2
			ret.Add("YOUR_FACEBOOK_ANDROID_PLACEMENT_ID_3"); //Android 3
			ret.Add("YOUR_FACEBOOK_ANDROID_PLACEMENT_ID_4"); //Android 4
			ret.Add("YOUR_FACEBOOK_ANDROID_PLACEMENT_ID_5"); //Android 5
			ret.Add("YOUR_FACEBOOK_ANDROID_PLACEMENT_ID_6"); //Android 6
			ret.Add("YOUR_FACEBOOK_ANDROID_PLACEMENT_ID_7"); //Android 7
			ret.Add("YOUR_FACEBOOK_ANDROID_PLACEMENT_ID_8"); //Android 8
			ret.Add("YOUR_FACEBOOK_ANDROID_PLACEMENT_ID_9"); //Android 9
			ret.Add("YOUR_FACEBOOK_ANDROID_PLACEMENT_ID_10"); //Android 10
			ret.Add("YOUR_FACEBOOK_ANDROID_PLACEMENT_ID_11"); //Android 11
			ret.Add("YOUR_FACEBOOK_ANDROID_PLACEMENT_ID_12"); //Android 12
			ret.Add("YOUR_FACEBOOK_ANDROID_PLACEMENT_ID_13"); //Android 13
		}
		return ret;
	}

	//APPLOVIN
	public static List<string> ApplovinAdIDs(){
		// Same platform selection as the other ad lists, with thirteen AppLovin ad unit IDs per
		// platform and an empty list otherwise.
		List<string> ret = new List<string>();
		if( Application.identifier.Equals("sysarex.iphone.TexasHoldem") ) {
			ret.Add("YOUR_APPLOVIN_IOS_AD_UNIT_ID_1"); //iOS 1
			ret.Add("YOUR_APPLOVIN_IOS_AD_UNIT_ID_2"); //iOS 2
			ret.Add("YOUR_APPLOVIN_IOS_AD_UNIT_ID_3"); //iOS 3
			ret.Add("YOUR_APPLOVIN_IOS_AD_UNIT_ID_4"); //iOS 4
			ret.Add("YOUR_APPLOVIN_IOS_AD_UNIT_ID_5"); //iOS 5
			ret.Add("YOUR_APPLOVIN_IOS_AD_UNIT_ID_6"); //iOS 6
			ret.Add("YOUR_APPLOVIN_IOS_AD_UNIT_ID_7"); //iOS 7
			ret.Add("YOUR_APPLOVIN_IOS_AD_UNIT_ID_8"); //iOS 8
			ret.Add("YOUR_APPLOVIN_IOS_AD_UNIT_ID_9"); //iOS 9
			ret.Add("YOUR_APPLOVIN_IOS_AD_UNIT_ID_10"); //iOS 10
			ret.Add("YOUR_APPLOVIN_IOS_AD_UNIT_ID_11"); //iOS 11
			ret.Add("YOUR_APPLOVIN_IOS_AD_UNIT_ID_12"); //iOS 12
			ret.Add("YOUR_APPLOVIN_IOS_AD_UNIT_ID_13"); //iOS 13
		} else if ( Application.identifier.Equals("sysarex.android.TexasHoldem") ) {
			ret.Add("YOUR_APPLOVIN_ANDROID_AD_UNIT_ID_1"); //Android 1
			ret.Add("YOUR_APPLOVIN_ANDROID_AD_UNIT_ID_2"); //Android 2
			ret.Add("YOUR_APPLOVIN_ANDROID_AD_UNIT_ID_3"); //Android 3
			ret.Add("YOUR_APPLOVIN_ANDROID_AD_UNIT_ID_4"); //Android 4
			ret.Add("YOUR_APPLOVIN_ANDROID_AD_UNIT_ID_5"); //Android 5
			ret.Add("YOUR_APPLOVIN_ANDROID_AD_UNIT_ID_6"); //Android 6
			ret.Add("YOUR_APPLOVIN_ANDROID_AD_UNIT_ID_7"); //Android 7
			ret.Add("YOUR_APPLOVIN_ANDROID_AD_UNIT_ID_8"); //Android 8
			ret.Add("YOUR_APPLOVIN_ANDROID_AD_UNIT_ID_9"); //Android 9
			ret.Add("YOUR_APPLOVIN_ANDROID_AD_UNIT_ID_10"); //Android 10
			ret.Add("YOUR_APPLOVIN_ANDROID_AD_UNIT_ID_11"); //Android 11
			ret.Add("YOUR_APPLOVIN_ANDROID_AD_UNIT_ID_12"); //Android 12
			ret.Add("YOUR_APPLOVIN_ANDROID_AD_UNIT_ID_13"); //Android 13
		}
		return ret;
	}

	/// <summary>
	/// One key is returned regardless of platform.
	/// </summary>
	public static string ApplovinSDKKey(){
		return "YOUR_APPLOVIN_SDK_KEY";
	}

	//BUGSNAG
	public static string BugSnagKey() {
		// Checks the Android identifier first and falls back to an empty string for any unknown
		// identifier.
		if( Application.identifier.Equals("sysarex.android.TexasHoldem") ) {
			return "YOUR_BUGSNAG_ANDROID_API_KEY";
		} else if ( Application.identifier.Equals("sysarex.iphone.TexasHoldem") ) {
			return "YOUR_BUGSNAG_IOS_API_KEY";
		}
		return "";
	}
}
