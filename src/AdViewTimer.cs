/*
 * Shows a mm:ss countdown until the next ad may be watched, measured from the timestamp
 * RecordAdViewed stores in PlayerPrefs, and hides its GameObject once the wait is over.
 */
using UnityEngine;
using TMPro;

public class AdViewTimer : MonoBehaviour {

    public TextMeshProUGUI timerText;
    public static int SECONDS_BETWEEN_VIEWS = 3600;

    public void Start() {
        // Overwrites the 3600 default for every reader of this static field. The value becomes 300
        // s, or 0, which hides the timer once one second has passed.
        if (AppConfig.useFiveMinuteAdDelay) {
            SECONDS_BETWEEN_VIEWS = 300;
        }
        else {
            SECONDS_BETWEEN_VIEWS = 0;
        }
    }

    public static int SecondsSinceAdViewed() {
        int lastTimestamp = PlayerPrefs.GetInt("ad_viewed_time", 0);
        return Util.NowInSeconds() - lastTimestamp;
    }

    public static void RecordAdViewed() {
        int timestamp = Util.NowInSeconds();
        PlayerPrefs.SetInt("ad_viewed_time", timestamp);
        PlayerPrefs.Save();
    }

    void Update() {
        int numSeconds = SecondsSinceAdViewed();
        int numSecondsRemaining = SECONDS_BETWEEN_VIEWS - numSeconds;

        if (numSecondsRemaining < 0) {
            gameObject.SetActive(false);
            return;
        }

        // Example: 125 s elapsed of 300 leaves 175 s, shown as 02:55. A missing stored time reads
        // as 0, so the timer hides at once.
        int numMinutes = numSecondsRemaining / 60;
        numSecondsRemaining -= numMinutes * 60;
        string minPad = "";
        if (numMinutes < 10) minPad = "0";
        string secPad = "";
        if (numSecondsRemaining < 10) secPad = "0";

        timerText.text = minPad + numMinutes + ":" + secPad + numSecondsRemaining;
    }

}
