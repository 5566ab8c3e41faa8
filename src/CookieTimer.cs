/*
 * Shows a countdown until cookies are refilled, measured from when the last cookie was used. Once
 * SECONDS_FOR_NEW_COOKIES have passed, Update hides the timer and calls Tables.BakeCookies.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/************************ COOKIE TIMER ************************/

public class CookieTimer : MonoBehaviour
{
    public static int SECONDS_FOR_NEW_COOKIES = 3600;

    public TMPro.TextMeshProUGUI timerText;

	public void Start() 
	{

	}

    public static int SecondsSinceLastCookieEaten()
    {
        // Defaults to 0 when never recorded, so the elapsed time is the whole clock value and the
        // timer expires at once.
        int cookiesGoneTime = PlayerPrefs.GetInt("cookies_gone_time", 0);
        return Util.NowInSeconds() - cookiesGoneTime;
    }

    public static void RecordLastCookieEaten()
    {
        int now = Util.NowInSeconds();
        PlayerPrefs.SetInt("cookies_gone_time", now);
        PlayerPrefs.Save();
    }

	void Update() 
	{ 
        int diff = SecondsSinceLastCookieEaten();
        int remaining = SECONDS_FOR_NEW_COOKIES - diff;

        if (remaining < 0)
        {
            gameObject.SetActive(false);
            Tables.BakeCookies();
        }
        else
        {
            // Splits the remaining seconds into zero-padded fields. Example: 2600 gives 0 h, 43
            // min and 20 s and shows 43:20, while 3600 shows 01:00:00.
            int remainingHr = remaining / 60 / 60;
            int remainingMin = (remaining - (remainingHr * 3600)) / 60;
            int remainingSec = remaining - remainingHr * 60 * 60 - remainingMin * 60;
            string hrPad = "";
            if (remainingHr < 10) hrPad = "0";
            string minPad = "";
            if (remainingMin < 10) minPad = "0";
            string secPad = "";
            if (remainingSec < 10) secPad = "0";

            if (remainingHr == 0)
            {
                timerText.text = minPad + remainingMin + ":" + secPad + remainingSec;
            }
            else
            {
                timerText.text = hrPad + remainingHr + ":" + minPad + remainingMin + ":" + secPad + remainingSec;
            }
        }
	}

}
