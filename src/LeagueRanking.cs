/*
 * Drives the league panel: it polls the server for standings, turns the reply into the player's
 * rank, points gained and nearest rivals, and opens the full rankings table and the end-of-league
 * screen. Awake claims the singleton and keeps the canvases across scene loads, and Start chooses
 * between onboarding, a sign-up prompt or normal running. Update re-parses the cached leagueStats
 * message whenever local points or the reply change, and asks for new stats through UpdateStats
 * about every ten seconds. Rank, league name and end time are kept in PlayerPrefs, where
 * LeagueEnded and LeagueSummary.SettleLeagueIfEnded read them to pay out and start a new league.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class LeagueRanking : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake. The static Show and Hide methods and
    /// LeagueSummary.SettleLeagueIfEnded go through it, so they need Awake to have run.
    /// </summary>
    public static LeagueRanking singleton;

    public GameObject leagueOnboarding;

    public GameObject changeLeagueNameCanvas;
    public LeagueSignup changeLeagueNameSignup;
    public TextMeshProUGUI leagueNameField;
    public TextEntryBox changeLeagueNameTextbox;

    public GameObject callToAction;

    public GameObject leagueInfoBar;

    public Canvas leagueRankingCanvas, leagueOnboardingCanvas;
    public RectTransform mainRT;

    public TextMeshProUGUI leagueTitle, remainingTime;

    public GameObject offlineMessage;

    public TextMeshProUGUI leagueSummaryTitle;

    public GameObject leagueInfo;

    public WaitIndicator waitIndicator;

    public GameObject tapToSeeRankings1, tapToSeeRankings2;

    public TextMeshProUGUI heroPoints, rankText;
    public TextMeshProUGUI nameAbove, nameBelow;
    public TextMeshProUGUI pointsAbove, pointsBelow;
    public GameObject opponentBelow, opponentAbove;
    public GameObject circleBelow, circleAbove;
    public TextMeshProUGUI initialAbove, initialBelow;

    public GameObject leagueSummaryCanvas;

    public LeagueSummary[] leagueSummaries;

    public GameObject promotion, demotion;

    public GameObject leagueEndedCanvas;

    public TextMeshProUGUI leagueEndedInfo1, leagueEndedInfo2, leagueEndedInfo3,leagueEndedOKButton;

	public GameObject fallingChips;

    /// <summary>
    /// Body of the last successful stats reply, in this order: league title, a 4-byte seconds
    /// value, the player's points at sync time, an entry count, then that many entries of (8 unused
    /// bytes, username, points), then a frozen-data flag byte. It is null until the first reply and
    /// is cleared while a new league is being created.
    /// </summary>
    Message leagueStats;
    
    /// <summary>
    /// Set by SyncStatsResponse so that the next Update re-parses the reply even if local points
    /// did not change.
    /// </summary>
    bool leagueStatsUpdated = false;
    
    [HideInInspector]
    public CustomAnimator animator;

    /// <summary>
    /// Read from the final byte of leagueStats. While it is true, Update stops polling for new
    /// stats.
    /// </summary>
    bool usingFrozenData = false;

    private void Awake()
    {
        // A second instance disables itself and its canvases and leaves the singleton alone, so
        // only the first copy stays live.
        if(singleton != null)
        {
            gameObject.SetActive(false);
            leagueRankingCanvas.gameObject.SetActive(false);
            leagueOnboardingCanvas.gameObject.SetActive(false);
            leagueSummaryCanvas.gameObject.SetActive(false);
            leagueEndedCanvas.gameObject.SetActive(false);
            return;
        }
        singleton = this;

        leagueInfo.SetActive(false);
        waitIndicator.gameObject.SetActive(true);
        // Shows the spinner until the first stats response; SyncStatsResponse removes this waiter.
        waitIndicator.AddWaiter();

        DontDestroyOnLoad(leagueRankingCanvas);
        DontDestroyOnLoad(leagueOnboardingCanvas);
        DontDestroyOnLoad(changeLeagueNameCanvas);
        DontDestroyOnLoad(leagueSummaryCanvas);
        DontDestroyOnLoad(leagueEndedCanvas);
    }
    private void Start()
    {
        PushManager.ClearBadgeCount();

        Networking.SendAppStarted();

        animator = GetComponent<CustomAnimator>();
        // Records the starting alphas so that each flash animation fades back to the designed
        // value.
        initialPointsAlpha = heroPoints.alpha;
        initialRankAlpha = rankText.alpha;
        initialOpponentPointsAlphaBelow = pointsBelow.alpha;
        initialOpponentPointsAlphaAbove = pointsAbove.alpha;

        // On first run onboarding is shown instead of the bar, except under one particular
        // application identifier. The early return skips the username and league-creation steps
        // for this launch.
        if (Util.VariableSeenFirstTime("LEAGUE_INTRO") && !Application.identifier.Equals("tormedex.ios.Poker"))
        {
            leagueOnboarding.SetActive(true);
            return;
        }

        Util.Log("CURRENT LEAGUE: #" + PlayerPrefs.GetString("LEAGUE"));

        Networking.username = PlayerPrefs.GetString("USERNAME", "");
        Util.Log("USERNAME: " + Networking.username);

        // With no saved username the player has not signed up, so a prompt replaces the info bar.
        if (Networking.username.Equals(""))
        {
            callToAction.SetActive(true);
            leagueInfoBar.SetActive(false);
            return;
        }

        // restart creating new league request if the network timed out
        if (PlayerPrefs.GetInt("NEED_TO_CREATE_LEAGUE", 0) == 1)
        {
            CreateNewLeague();
        }
    }

    bool updated = false;

    private void LateUpdate()
    {
        // The flag makes the layout run only once, so later changes in screen size are not picked
        // up.
        if (updated)
        {
            return;
        }

        // World position of mainRT's top-right corner. bottomOffset is the gap between that corner
        // and the top of the screen, and this object is centred in the gap. Example: Screen.height
        // 2000 and corner y 1900 give an offset of 100 and a y of 1950.
        Vector3 cornerPosition = mainRT.TransformPoint(new Vector3(mainRT.rect.x + mainRT.rect.width, mainRT.rect.y + mainRT.rect.height, 0));
        float bottomOffset = Screen.height - cornerPosition.y;

        RectTransform rt = gameObject.GetComponent<RectTransform>();

        rt.position = new Vector3(rt.position.x, Screen.height - (bottomOffset / 2), rt.position.z);

		if (Util.UsingWideDeviceLikeTablet())
        {
			// Tablets get a smaller panel nudged 8 units up; other devices get a panel enlarged to
			// 1.2.
			rt.localScale = new Vector3(0.9f, 0.9f, 1);
			rt.position = new Vector3(rt.position.x, Screen.height - (bottomOffset / 2) + 8, rt.position.z);
		}
		else
		{
            rt.localScale = new Vector3(1.2f, 1.2f, 1f);
		}

        updated = true;
    }

    /// <summary>
    /// Takes the larger of the int total and the string-stored long total, and clamps the result at
    /// 0. Example: UserPoints 500 and UserPointsLong "3000000000" return 3000000000.
    /// </summary>
    public static long ReturnUserPoints()
    {
        int simplePoints = PlayerPrefs.GetInt("UserPoints", 0);

        long hugePoints = System.Convert.ToInt64(PlayerPrefs.GetString("UserPointsLong", "0"));

        if (simplePoints > hugePoints)
        {
            hugePoints = simplePoints;
        }

        if(hugePoints < 0)
        {
            hugePoints = 0;
        }

        return hugePoints;
    }

    /// <summary>
    /// Values from the previous parse. The starting -1 means none yet and suppresses the flash
    /// animations on the first parse.
    /// </summary>
    long lastProcessedPoints = -1;
    int lastProcessedRank = -1;
    float lastProcessedLowerPoints = -1;
    float lastProcessedHigherPoints = -1;

    float initialPointsAlpha;
    float initialRankAlpha;
    float initialOpponentPointsAlphaBelow;
    float initialOpponentPointsAlphaAbove;

    void Update()
    {
        try
        {
            // After the league ends the panel stops updating until settlement clears the flag.
            if (LeagueSummary.leagueHasEnded)
            {
                return;
            }

            long currentPoints = ReturnUserPoints();

            // The reply is re-parsed only when local points moved or a new reply arrived.
            bool needToCheck = (lastProcessedPoints != currentPoints || leagueStatsUpdated);
            long previousPoints = lastProcessedPoints;
            lastProcessedPoints = currentPoints;

            if (leagueStatsUpdated)
            {
                leagueInfoBar.SetActive(true);
                leagueInfo.SetActive(true);
                offlineMessage.SetActive(false);
            }

            if (leagueStats != null)
            {
                if (needToCheck)
                {
                    leagueStatsUpdated = false;

                    // Rewinds so that each parse reads the whole reply from the start.
                    leagueStats.index = 0;

                    leagueTitle.text = leagueStats.readString();
                    PlayerPrefs.SetString("LEAGUE", leagueTitle.text);
                    PlayerPrefs.Save();

                    // Skips the seconds value, which SyncStatsResponse already used.
                    leagueStats.read4Bytes();

                    long lastKnownPoints = leagueStats.read8Bytes();
                    // Points earned since the server snapshot. Example: 1500 now against 1200
                    // known gives 300. If local points fell below the snapshot, the gain counts
                    // all current points instead: 800 now against 1200 gives 800.
                    long userGainSinceLastUpdate = currentPoints - lastKnownPoints;

                    if (userGainSinceLastUpdate < 0)
                    {
                        lastKnownPoints = 0;
                        userGainSinceLastUpdate = currentPoints - lastKnownPoints;
                    }

                    int rank = 1;

                    string higherUsername = null;
                    // Sentinels far above and below any real score, so the first qualifying rival
                    // replaces them. They are still stored in the lastProcessed fields when no
                    // rival qualified.
                    float closestHigher = 100000000000000;

                    string lowerUsername = null;
                    float closestLower = -100000000000000;

                    int count = leagueStats.read4Bytes();
                    for (int i = 0; i < count; i++)
                    {
                        // The leading 8 bytes of each entry are not used here.
                        leagueStats.read8Bytes();

                        string username = leagueStats.readString();
                        float points = leagueStats.read8Bytes();
                        // The player's own entry, where the server lists it, is not a rival.
                        if (username.Equals(Networking.username))
                        {
                            continue;
                        }

                        // Adds hashFloat(username)/100 to each rival's points. ShowLeagueSummary
                        // applies the same offset.
                        points += CryptoUtil.hashFloat(username) / 100;

                        // Rank starts at 1 and adds one for each rival at or above the player's
                        // gain.
                        if (points >= userGainSinceLastUpdate)
                        {
                            rank++;
                        }

                        // Nearest-above and nearest-below use the truncated value, so a rival
                        // whose whole points equal the gain raises the rank but fills neither
                        // slot. Example: gain 300 with rivals at 500.3, 300.4 and 100.3 gives rank
                        // 3, 500.3 above and 100.3 below.
                        if ((long)points > userGainSinceLastUpdate)
                        {
                            if (points < closestHigher)
                            {
                                closestHigher = points;
                                higherUsername = username;
                            }
                        }

                        if ((long)points < userGainSinceLastUpdate)
                        {
                            if (points > closestLower)
                            {
                                closestLower = points;
                                lowerUsername = username;
                            }
                        }
                    }

                    // The flag byte follows the last entry, so the loop has to read every entry in
                    // order first.
                    usingFrozenData = leagueStats.readByte() == 1;

                    rankText.text = StringUtils.RankString(rank);
                    // Saved so that LeagueEnded and SettleLeagueIfEnded can decide reward,
                    // promotion or relegation from it later.
                    PlayerPrefs.SetInt("LAST_RANK", rank);
                    PlayerPrefs.Save();

                    // Below 10000 the text reads like "950 points"; from 10000 up the suffix is
                    // dropped.
                    heroPoints.text = StringUtils.NumericAbbreviation(userGainSinceLastUpdate) + " points";

                    // we don't want to confuse the user with different abbreviations at these sizes - 2.7M vs 2,700,000
                    if (userGainSinceLastUpdate >= 10000)
                    {
                        heroPoints.text = StringUtils.NumericAbbreviation(userGainSinceLastUpdate);
                    }

                    // Flashes the points when they changed since the last frame.
                    if (previousPoints != -1 && previousPoints != currentPoints)
                    {
                        CustomAnimation anim = new CustomAnimation(heroPoints, 0.25f);
                        anim.alpha1 = 1f; anim.alpha2 = initialPointsAlpha;
                        anim.scale1 = new Vector3(1.5f, 1.5f, 1f); anim.scale2 = Vector3.one;
                        anim.async = true;
                        animator.AddAnimation(anim);
                    }

                    if (lastProcessedRank != -1 && lastProcessedRank != rank)
                    {
                        CustomAnimation anim = new CustomAnimation(rankText, 0.25f);
                        anim.alpha1 = 1f; anim.alpha2 = initialRankAlpha;
                        anim.scale1 = new Vector3(2.5f, 2.5f, 1f); anim.scale2 = Vector3.one;
                        anim.async = true;
                        animator.AddAnimation(anim);
                    }

                    // With no rival below, the lower slot is hidden. The first hint shows only if
                    // the summary was never opened and some rival is above.
                    if (lowerUsername == null)
                    {
                        nameBelow.text = pointsBelow.text = "";
                        opponentBelow.SetActive(false);

                        if(PlayerPrefs.GetInt("LEAGUE_SUMMARY_SEEN", 0) == 0 && higherUsername != null)
                        {
                            tapToSeeRankings1.SetActive(true);
                        }
                    }
                    else
                    {
                        tapToSeeRankings1.SetActive(false);

                        opponentBelow.SetActive(true);

                        nameBelow.text = lowerUsername;
                        // Gap down to that rival, with 0.9 added before truncating. Example: gain
                        // 300 and rival 100.3 give 199.7 + 0.9 = 200.6, shown as -200.
                        pointsBelow.text = "-" + StringUtils.NumericAbbreviation((int)(userGainSinceLastUpdate - closestLower + 0.9f));

                        if (lastProcessedLowerPoints != -1 && lastProcessedLowerPoints != closestLower)
                        {
                            CustomAnimation anim = new CustomAnimation(pointsBelow, 0.25f);
                            anim.alpha1 = 1f; anim.alpha2 = initialOpponentPointsAlphaBelow;
                            anim.scale1 = new Vector3(2.5f, 2.5f, 1f); anim.scale2 = Vector3.one;
                            anim.async = true;
                            animator.AddAnimation(anim);
                        }

                        if (lowerUsername != null)
                        {
                            // The circle's hue comes from hashFloat of the username, at fixed
                            // saturation 0.6 and value 0.54.
                            float hue = CryptoUtil.hashFloat(lowerUsername);
                            Util.SetColor(circleBelow, UnityEngine.Color.HSVToRGB(hue, 0.6f, 0.54f));

                            initialBelow.text = lowerUsername[0] + "";
                            initialBelow.transform.localScale = new Vector3(0.85f, 0.85f, 1);
                            // Initials from a to z show at full size; anything else, capitals
                            // included, is shrunk to 0.85.
                            if (lowerUsername[0] >= 'a' && lowerUsername[0] <= 'z')
                            {
                                initialBelow.transform.localScale = new Vector3(1, 1, 1);
                            }
                        }
                    }

                    if (higherUsername == null)
                    {
                        nameAbove.text = pointsAbove.text = "";
                        opponentAbove.SetActive(false);

                        // With nobody above, the second hint shows whenever the summary was never
                        // opened.
                        if (PlayerPrefs.GetInt("LEAGUE_SUMMARY_SEEN", 0) == 0)
                        {
                            tapToSeeRankings2.SetActive(true);
                        }
                    }
                    else
                    {
                        tapToSeeRankings2.SetActive(false);

                        opponentAbove.SetActive(true);

                        nameAbove.text = higherUsername;
                        // Gap up to that rival, truncated. Example: 500.3 above a gain of 300
                        // shows +200.
                        pointsAbove.text = "+" + StringUtils.NumericAbbreviation((int) (closestHigher - userGainSinceLastUpdate));

                        if (lastProcessedHigherPoints != -1 && lastProcessedHigherPoints != closestHigher)
                        {
                            CustomAnimation anim = new CustomAnimation(pointsAbove, 0.25f);
                            anim.alpha1 = 1f; anim.alpha2 = initialOpponentPointsAlphaAbove;
                            anim.scale1 = new Vector3(2.5f, 2.5f, 1f); anim.scale2 = Vector3.one;
                            anim.async = true;
                            animator.AddAnimation(anim);
                        }

                        if (higherUsername != null)
                        {
                            float hue = CryptoUtil.hashFloat(higherUsername);
                            Util.SetColor(circleAbove, UnityEngine.Color.HSVToRGB(hue, 0.6f, 0.54f));

                            initialAbove.text = higherUsername[0] + "";
                            initialAbove.transform.localScale = new Vector3(0.85f, 0.85f, 1);
                            if (higherUsername[0] >= 'a' && higherUsername[0] <= 'z')
                            {
                                initialAbove.transform.localScale = new Vector3(1, 1, 1);
                            }
                        }
                    }

                    // Kept for the change checks that trigger the flash animations on the next
                    // parse.
                    lastProcessedRank = rank;
                    lastProcessedLowerPoints = closestLower;
                    lastProcessedHigherPoints = closestHigher;
                }
            }

            // this could double as an error check: if the time goes negative it might mean the entire app is messed up anyway
            int secondsRemaining = PlayerPrefs.GetInt("LEAGUE_END_TIME") - Util.NowInSeconds();
            // A stored end time of 0 means none is known yet, so nothing ends. Once an end time is
            // set, reaching or passing it ends the league.
            if (PlayerPrefs.GetInt("LEAGUE_END_TIME", 0) != 0 && secondsRemaining <= 0)
            {
                usingFrozenData = false;
                LeagueEnded();
                return;
            }

            remainingTime.text = Util.TimestampFromSeconds(secondsRemaining);

            // While a new league is pending, the old reply is dropped each frame. Otherwise
            // polling pauses on frozen data, and in all other cases a request is sent once more
            // than ten seconds have passed since the last one.
            if (creatingNewLeague)
            {
                Util.Log("WAITING FOR NEW LEAGUE CREATION");
                usingFrozenData = false;
                leagueStats = null; // THIS CAUSES LEAGUE TO APPEAR NONACTIVE BRIEFLY
            }
            else if (usingFrozenData)
            {
                Util.Log("DATA IS FROZEN");
            }
            else if (Util.NowInSeconds() - lastStatsUpdateTime > 10)
            {
                UpdateStats();
            }
        }
        catch (System.Exception ex)
        {
            Util.Log("ERROR PROCESSING LEAGUE STATS: #" + Networking.username + "#\n" + ex);
            throw ex;
        }
    }

    /// <summary>
    /// Turns a relative countdown into an absolute end time. Example: now 1000 and 3600 seconds
    /// store 4600. SettleLeagueIfEnded resets the value to 0, which lets the next reply set a fresh
    /// one.
    /// </summary>
    void UpdateSecondsRemaining(int secondsRemaining)
    {
        if (PlayerPrefs.GetInt("LEAGUE_END_TIME", 0) != 0)
        {
            return; // once we get a value, don't allow it to be reset (in case of lag)
        }

        int endTime = Util.NowInSeconds() + secondsRemaining;
        PlayerPrefs.SetInt("LEAGUE_END_TIME", endTime);
        PlayerPrefs.Save();
    }

    bool statsUpdatePending = false;

    /// <summary>
    /// The waiter is removed whatever the outcome. A non-success status switches to the offline
    /// message. A success stores the body for Update to parse and refreshes the table if it is
    /// open.
    /// </summary>
    void SyncStatsResponse(Message response)
    {
        Util.Log("UpdateStats0");

        statsUpdatePending = false;

        waitIndicator.RemoveWaiter();
        if (response.readByte() != Networking.SUCCESS)
        {
            LeagueStatsNetworkError();
            return;
        }

        // Only the title and the seconds value are read here; the rest is left for Update, which
        // rewinds to the start.
        leagueStats = new Message(response.readBytes());
        leagueStats.readString();
        int secondsUntilActivation = leagueStats.read4Bytes();

        UpdateSecondsRemaining(secondsUntilActivation);

        leagueStatsUpdated = true;

        if (leagueSummaryCanvas.activeSelf)
        {
            ShowLeagueSummary();
        }
    }

    /// <summary>
    /// Also the failure callback for UpdateStats. Clearing statsUpdatePending lets a focus change
    /// force a new poll.
    /// </summary>
    void LeagueStatsNetworkError()
    {
        Util.Log("LeagueStatsNetworkError");

        statsUpdatePending = false;

        leagueInfoBar.SetActive(false);
        offlineMessage.SetActive(true);
    }

    /// <summary>
    /// Starts at 0, so the first Update that reaches the poll check sends a request.
    /// </summary>
    int lastStatsUpdateTime;

    /// <summary>
    /// Sends nothing without a username of at least 3 characters, after the league has ended, or
    /// when no username is saved. Otherwise it stamps the time that Update's ten-second throttle
    /// checks.
    /// </summary>
    public void UpdateStats()
    {
        if (Networking.username == null)
        {
            return;
        }

        if(Networking.username.Length < 3)
        {
            return;
        }

        // don't show the league summary multiple times
        if(LeagueSummary.leagueHasEnded)
        {
            return;
        }

        if (PlayerPrefs.GetString("USERNAME", "").Length < 1)
        {
            return;
        }

        Util.Log("====== UPDATING LEAGUE STATS ======: #" + PlayerPrefs.GetString("USERNAME", "") + "#");

        statsUpdatePending = true;
        lastStatsUpdateTime = Util.NowInSeconds();

        Message request = new Message();
        // The request carries the opcode, the username and the experiment variation id.
        request.write2Bytes(Networking.SYNC_STATS3);
        request.writeString(Networking.username);
        request.writeString(AppConfig.experimentVariationID);

		NetworkRequest.SendMessage (SyncStatsResponse, LeagueStatsNetworkError, request, Networking.TORMEDEX_POKER_CLASH_PORT);
    }

    /// <summary>
    /// Builds the 25-row rankings table from the cached reply, using the player's current gain.
    /// </summary>
    public void ShowLeagueSummary()
    {
        if (offlineMessage.activeSelf)
        {
            return;
        }

        if (leagueOnboarding.activeSelf)
        {
            return;
        }

        PlayerPrefs.SetInt("LEAGUE_SUMMARY_SEEN", 1);
        PlayerPrefs.Save();

        tapToSeeRankings1.SetActive(false);
        tapToSeeRankings2.SetActive(false);

        // Example: the two-line name Amateur / League Mid becomes "Amateur Mid Rankings". The
        // lowest league hides the demotion marker and the highest hides the promotion marker.
        string league = PlayerPrefs.GetString("LEAGUE", "Amateur\nLeague Mid");
        leagueSummaryTitle.text = league.Replace('\n', ' ') + " Rankings";
        leagueSummaryTitle.text = leagueSummaryTitle.text.Replace("League ", "");

        promotion.SetActive(true);
        demotion.SetActive(true);
        if (leagueSummaryTitle.text.Equals("Amateur Low Rankings"))
        {
            demotion.SetActive(false);
        }
        if (leagueSummaryTitle.text.Equals("Elite High Rankings"))
        {
            promotion.SetActive(false);
        }

        // With no cached reply the table is not built. Instead the league is marked ended and
        // settled at once, which pays out, moves the league and requests a new one.
        if (leagueStats == null)
        {
            LeagueSummary.leagueHasEnded = true;
            LeagueSummary.SettleLeagueIfEnded();
            return;
        }

        // Parses a new Message over the same bytes instead of reading leagueStats itself, then
        // skips the title and the seconds value.
        Message statsCopy = new Message(leagueStats.returnBytes());
        statsCopy.readString();
        statsCopy.read4Bytes();

        long currentPoints = ReturnUserPoints();
        long lastKnownPoints = statsCopy.read8Bytes();
        // Same gain rule as Update, including the fallback when the gain is negative.
        long userGainSinceLastUpdate = currentPoints - lastKnownPoints;

        if (userGainSinceLastUpdate < 0)
        {
            lastKnownPoints = 0;
            userGainSinceLastUpdate = currentPoints - lastKnownPoints;
        }

        List<Pair<string,float>> summaryData = new List<Pair<string, float>>();

		// The player is added with local points; their own server entry, where listed, is skipped.
		Pair<string, float> userPair = new Pair<string, float>(Networking.username, userGainSinceLastUpdate);
        summaryData.Add(userPair);
     
        int count = statsCopy.read4Bytes();

        for (int i = 0; i < count; i++)
        {
            statsCopy.read8Bytes();

            string username = statsCopy.readString();
            long points = statsCopy.read8Bytes();
            float floatPoints = points;
            if (username.Equals(Networking.username))
            {
                continue;
            }

            if (!username.Equals(Networking.username))
            {
                // Rivals get an extra 0.5 that the player row lacks, so a rival on equal whole
                // points sorts above the player. This matches Update, where such a rival raises
                // the player's rank.
                floatPoints = points + 0.5f;
            }

            floatPoints += CryptoUtil.hashFloat(username) / 100;

            Pair<string, float> ranking = new Pair<string, float>(username, floatPoints);
            summaryData.Add(ranking);
        }

        // The parameters are swapped in the comparison, so the list sorts highest points first.
        summaryData.Sort(
            delegate (Pair<string, float> y, Pair<string, float> x)
            {
                return x.y.CompareTo(y.y);
            }
        );

        // The table has exactly 25 rows and leagueSummaries needs at least that many. Rows beyond
        // summaryData, the player row and the others, are blank.
        for(int i = 0; i < 25; i++)
        {
            LeagueSummary leagueSummary = leagueSummaries[i];

            if (i >= summaryData.Count)
            {
                leagueSummary.place.text = "";
                leagueSummary.user.text = "";
                leagueSummary.points.text = "";
                leagueSummary.reward.text = "";
            }
            else
            {
                leagueSummary.place.text = StringUtils.RankString(i + 1);
                leagueSummary.user.text = summaryData[i].x;
                // The reward follows the place in this sorted table, not the rank saved by Update.
                leagueSummary.points.text = StringUtils.NumericAbbreviation((long) (summaryData[i].y));
                leagueSummary.reward.text = StringUtils.NumericAbbreviation(LeagueSummary.Reward(league, i+1));

                if (summaryData[i].x.Equals(Networking.username))
                {
                    // A pending new name saved by LeagueSignup.ChangeName is shown instead of the
                    // current username.
                    string newname = PlayerPrefs.GetString("NEW_USERNAME", Networking.username);

                    leagueSummary.user.text = newname + " (you)";

                    // The player's row is brighter than the others: background 0.37 and fully
                    // opaque text, against 0.24 and 0.64.
                    Util.SetAlpha(leagueSummary.background, 0.37f);
                    Util.SetAlpha(leagueSummary.user, 1f);
                    Util.SetAlpha(leagueSummary.place, 1f);
                    Util.SetAlpha(leagueSummary.points, 1f);
                    Util.SetAlpha(leagueSummary.reward, 1f);
                }
                else
                {
                    Util.SetAlpha(leagueSummary.background, 0.24f);
                    Util.SetAlpha(leagueSummary.user, 0.64f);
                    Util.SetAlpha(leagueSummary.place, 0.64f);
                    Util.SetAlpha(leagueSummary.points, 0.64f);
                    Util.SetAlpha(leagueSummary.reward, 0.64f);
                }
            }

            // Only the top five rows show rewards, matching the five places that Reward pays.
            if(i >= 5)
            {
                leagueSummary.reward.text = "";
            }
        }

        leagueSummaryCanvas.SetActive(true);
    }

    public void CreateNewLeagueResponse(Message response)
    {
        Util.Log("CreateNewLeague0");

        waitIndicator.RemoveWaiter();

        // The status byte is read but not checked. Any reply ends the pending state, so Update
        // resumes polling.
        response.readByte();
            
        creatingNewLeague = false;
    }

    void CreateNewLeagueNetworkError()
    {
        Util.Log("CreateNewLeagueNetworkError");

        waitIndicator.RemoveWaiter();
        creatingNewLeague = false;

        // Flags a retry, which Start performs on the next launch when a username exists.
        PlayerPrefs.SetInt("NEED_TO_CREATE_LEAGUE", 1);
        PlayerPrefs.Save();

        Iris.ShowMessageWithoutTitle("Unfortunately a network error occured.  Please try restarting the app to join a new League. ");
    }

    bool creatingNewLeague = false;

    public void CreateNewLeague()
    {
        // Set before sending. While it is true, Update drops leagueStats and skips polling.
        creatingNewLeague = true;

        Util.Log("CREATING NEW LEAGUE");

        // The retry flag is cleared before sending, so only a network error sets it again.
        PlayerPrefs.SetInt("NEED_TO_CREATE_LEAGUE", 0);
        PlayerPrefs.Save();

        waitIndicator.AddWaiter();

        Message request = new Message();
        request.write2Bytes(Networking.CREATE_NEW_LEAGUE);
        request.writeString(Networking.username);
        // Sends the current league; SettleLeagueIfEnded moves it before calling here.
        request.writeString(PlayerPrefs.GetString("LEAGUE", "Amateur\nLeague Mid"));

		NetworkRequest.SendMessage (CreateNewLeagueResponse, CreateNewLeagueNetworkError, request, Networking.TORMEDEX_POKER_CLASH_PORT);
    }

    public static void ShowLeagueRanking()
    {
        // Both static helpers need the singleton set by Awake.
        singleton.gameObject.SetActive(true);
    }

    public static void HideLeagueRanking()
    {
        singleton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Builds the end screen from saved state only: the league name and LAST_RANK come from
    /// PlayerPrefs. Setting leagueHasEnded stops Update and UpdateStats until settlement.
    /// </summary>
    public void LeagueEnded()
    {
        Util.Log("=== LEAGUE HAS ENDED ===");

        string league = PlayerPrefs.GetString("LEAGUE", "Amateur\nLeague Mid");
        LeagueSummary.leagueHasEnded = true;

        leagueEndedCanvas.SetActive(true);
        leagueInfoBar.SetActive(false);

        int lastRank = PlayerPrefs.GetInt("LAST_RANK");

        string leaguename = league.Replace('\n', ' ');
        leaguename = leaguename.Replace("League ", "");

        leagueEndedInfo1.text = "The " + leaguename +" League has ended.";
        leagueEndedInfo2.text = "You wound up ranking " + StringUtils.RankString(lastRank) + " in the League!";

		// Top 5 promote and earn chips, ranks 21 and below relegate, matching the checks in
		// LeagueSummary.SettleLeagueIfEnded.
		if (lastRank <= 5)
		{
            int award = LeagueSummary.Reward (league, lastRank);
            // Saved for SettleLeagueIfEnded, which adds it to the bankroll and zeroes it.
            PlayerPrefs.SetInt("LEAGUE_CHIPS_WON", award);
            PlayerPrefs.Save();

            // Only the message depends on CanMoveUp; the actual move happens during settlement.
            if (LeagueNames.CanMoveUp())
            {
                leagueEndedInfo3.text = "You've won " + StringUtils.NumericAbbreviation(award) + " chips and moved up to the next League!";
			}
			else
			{
                leagueEndedInfo3.text = "You've won " + StringUtils.NumericAbbreviation(award) + " chips!";
            }
            
			leagueEndedOKButton.text = "Cool!";

			fallingChips.gameObject.SetActive(true);
		}
        else if (lastRank >= 21)
        {
            if (LeagueNames.CanMoveDown())
            {
                leagueEndedInfo3.text = "As one of the lowest five ranks, you've dropped down to the next League.";
            }
            else
            {
                leagueEndedInfo3.text = "Next time, rank top 5 and win free chips and a promotion to the next League!";
            }
            
            leagueEndedOKButton.text = "Got It!";

            fallingChips.gameObject.SetActive(false);
        }
        else
        {
            // Ranks 6 to 20 stay in the same league.
            leagueEndedInfo3.text = "Next time, rank top 5 and win free chips and a promotion to the next League!";
            leagueEndedOKButton.text = "Got It!";

            fallingChips.gameObject.SetActive(false);
        }
        
    }

    void OnApplicationFocus(bool inFocus)
    {
        if (inFocus)
        {
            Util.Log("APPLICATION FOCUS: true");

            PushManager.ClearBadgeCount();
            
            if (!statsUpdatePending)
            {
                // Forces a poll on the next Update after the app regains focus, unless a request
                // is already out.
                lastStatsUpdateTime = 0;
            }
        }
    }
}
