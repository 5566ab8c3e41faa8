/*
 * Runs the league, remote config and survey flows end to end against a server in the same process,
 * stepping the game's frames while real replies arrive, and then checks the league rules by
 * feeding crafted messages straight to the parsers. Server runs GameServer.Program on a background
 * thread with a state file of its own and stops it on Dispose. Until polls a condition while
 * stepping frames, and SignUp drives the sign-up screen until a username is stored. Stats and
 * Params write messages field by field with Message. ShowStats puts the stats into LeagueRanking's
 * private fields by reflection so the next frame renders them.
 */
using System;
using System.IO;
using System.Threading;
using EngineStandIn;
using UnityEngine;
using Xunit;

/// <summary>The game's server stand-in, started in this process on its usual ports with a fresh state.</summary>
sealed class Server : IDisposable
{
    /// <summary>
    /// Both events are handed to Run: the constructor waits on ready, and Dispose sets stop.
    /// </summary>
    readonly ManualResetEventSlim stop = new ManualResetEventSlim(), ready = new ManualResetEventSlim();
    readonly Thread thread;
    /// <summary>
    /// A new file name for every instance keeps league state from passing between tests.
    /// </summary>
    public readonly string StatePath = Path.Combine(Path.GetTempPath(), "gameserver-" + Guid.NewGuid().ToString("N") + ".json");

    public Server(string config = null)
    {
        // An optional config object is wrapped under "config" and written before the server
        // starts.
        if (config != null) File.WriteAllText(StatePath, "{\"config\":" + config + "}");
        // 604800 seconds is seven days, which matches the 07:00:00:00 the ranking bar may show.
        // Survey chips of 3000 and survey port 20006 match the survey test's amounts and URL.
        string[] args = { "--state", StatePath, "--league-seconds", "604800", "--game-port", "20005", "--survey-tcp-port", "20004", "--survey-port", "20006", "--survey-chips", "3000" };
        Exception failure = null;
        // The exception is caught on the server thread so the start assertion can report its
        // message.
        thread = new Thread(() => { try { GameServer.Program.Run(args, stop, ready); } catch (Exception e) { failure = e; } }) { IsBackground = true };
        thread.Start();
        // The wait lasts at most 5 seconds. With no exception caught, failure?.Message is null and
        // the message ends after the colon.
        Assert.True(ready.Wait(5000), "the server did not start: " + failure?.Message);
    }

    public string State => File.ReadAllText(StatePath);

    public void Dispose()
    {
        stop.Set();
        // The join is bounded, and the thread is a background thread, so a server that hangs
        // cannot keep the test process alive.
        thread.Join(5000);
    }
}

// The league, remote config and surveys, through Networking, NetworkRequest and the league classes
// against the server stand-in.
public class LeagueTests
{
    /// <summary>Steps frames in real time until done, as replies come in on other threads.</summary>
    static void Until(Func<bool> done, float seconds = 5)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!done())
        {
            // The limit is measured in real seconds because replies come in on other threads and
            // take no account of frames.
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
            // The short sleep gives those threads time between frames. Each pass steps exactly one
            // frame.
            Thread.Sleep(2);
            Harness.Steps(1);
        }
    }

    static LeagueRanking League => LeagueRanking.singleton;

    /// <summary>A new device that signs up with the name typed into the sign-up box.</summary>
    static void SignUp(string name)
    {
        // Each call starts a new device, so two sign-ups give two separate players on the same
        // server.
        Harness.StartLobby("127.0.0.1");
        Harness.Tap("Sign Up Box");
        Harness.Steps(2);
        Harness.Do(Host.Commands.Type(name));
        Harness.Tap("Accept Name");
        // The stored username is set only once the server accepts the name, so this waits for the
        // reply.
        Until(() => PlayerPrefs.GetString("USERNAME") == name);
    }

    static void Poll()
    {
        // The tests call this before waiting on fresh league data.
        Runtime.SetFocus(true);
        Harness.Steps(1);
    }

    [Fact]
    public void SigningUpTakesASuggestedNameAndRefusesTakenAndShortOnes()
    {
        using var server = new Server();
        Harness.StartLobby("127.0.0.1");
        Harness.Tap("Sign Up Box");
        Harness.Tap("Sign Up Refresh");
        // Refresh asks the server for suggestions. The container appears once they arrive.
        Until(() => LeagueSignup.singleton.namesContainer.activeSelf);
        string name = LeagueSignup.singleton.names[0].text;
        // A suggestion meets the same 3-character minimum that the short-name alert states.
        Assert.True(name.Length >= 3);
        Harness.Tap("Suggestion 1");
        Harness.Tap("Accept Name");
        Until(() => PlayerPrefs.GetString("USERNAME") == name);
        Assert.False(League.callToAction.activeSelf);
        Assert.True(League.leagueInfoBar.activeSelf);
        Assert.False(League.leagueOnboardingCanvas.gameObject.activeSelf);

        // A second new device on the same server, where the first name is now taken.
        Harness.StartLobby("127.0.0.1");
        Harness.Tap("Sign Up Box");
        Harness.Steps(2);
        Harness.Do(Host.Commands.Type("ab"));
        Harness.Tap("Accept Name");
        // The short name is refused at once, with no wait for a reply.
        Assert.Equal("Usernames must be at least 3 characters", Iris.singleton.message.text);
        Harness.Tap("Close Alert");
        Harness.Tap("Sign Up Box");
        Harness.Steps(2);
        // The lower-case form of the taken name is refused as well, and the username stays empty.
        Harness.Do(Host.Commands.Type(name.ToLower()));
        Harness.Tap("Accept Name");
        Until(() => Iris.alertVisible);
        Assert.Equal("This username has already been taken.  Please try another.", Iris.singleton.message.text);
        Assert.Equal("", PlayerPrefs.GetString("USERNAME"));
    }

    [Fact]
    public void TheRankingBarShowsRankPointsAndTheRivalsAroundThePlayer()
    {
        using var server = new Server();
        SignUp("bob");
        PlayerStats.AddToLeaguePoints(500);
        // Waiting for the server's state to show bob's 500 points ensures alice's ranking includes
        // them.
        Until(() => server.State.Contains("\"lifetimePoints\": 500"));

        SignUp("alice");
        Poll();
        // Alice has 0 points, bob has 500, so alice ranks 2nd with bob above and nobody below.
        Until(() => League.rankText.text == "2nd");
        Assert.Equal("0 points", League.heroPoints.text);
        Assert.Equal("bob", League.nameAbove.text);
        Assert.Equal("+500", League.pointsAbove.text);
        Assert.False(League.opponentBelow.activeSelf);
        Assert.True(League.tapToSeeRankings1.activeSelf);
        // New players start in Amateur League Mid, and the title keeps the line break.
        Assert.Equal("Amateur\nLeague Mid", League.leagueTitle.text);
        // The format is days:hours:minutes:seconds. The pattern allows either the full seven days
        // or up to a minute already elapsed.
        Assert.Matches("^(06:23:59:[0-9][0-9]|07:00:00:00)$", League.remainingTime.text);

        // 800 points puts alice 300 above bob, so bob becomes the rival below.
        PlayerStats.AddToLeaguePoints(800);
        Until(() => League.rankText.text == "1st");
        Assert.Equal("800 points", League.heroPoints.text);
        Assert.Equal("bob", League.nameBelow.text);
        Assert.Equal("-300", League.pointsBelow.text);
        Assert.False(League.opponentAbove.activeSelf);

        // The table of the whole league.
        Harness.Tap("League Bar");
        // The summary title leaves out the line break and the word League.
        Assert.Equal("Amateur Mid Rankings", League.leagueSummaryTitle.text);
        Assert.Equal("alice (you)", League.leagueSummaries[0].user.text);
        // Rank 1 in Amateur Mid is worth 1000, as in RewardsGoToTheTopFiveAndGrowWithTheLeague.
        Assert.Equal("1000", League.leagueSummaries[0].reward.text);
        Assert.Equal("bob", League.leagueSummaries[1].user.text);
        Assert.Equal("500", League.leagueSummaries[1].points.text);
        // With two members, the third row is blank.
        Assert.Equal("", League.leagueSummaries[2].user.text);
    }

    [Fact]
    public void AtTheLeaguesEndTheRewardIsPaidAndTheTopMovesUpIntoANewLeague()
    {
        using var server = new Server();
        SignUp("carol");
        Poll();
        Until(() => League.rankText.text == "1st");
        // An end time one second in the past makes the league end within the next frames.
        PlayerPrefs.SetInt("LEAGUE_END_TIME", Util.NowInSeconds() - 1);
        Harness.Steps(2);
        Assert.True(League.leagueEndedCanvas.activeSelf);
        Assert.Equal("The Amateur Mid League has ended.", League.leagueEndedInfo1.text);
        Assert.Equal("You wound up ranking 1st in the League!", League.leagueEndedInfo2.text);
        Assert.Equal("You've won 1000 chips and moved up to the next League!", League.leagueEndedInfo3.text);
        Harness.Tap("League Ended OK");
        // 1000 starting chips plus the 1000 reward for 1st place gives 2000.
        Assert.Equal(2000, Bankroll.ReturnBankroll());
        Assert.Equal("Amateur\nLeague High", PlayerPrefs.GetString("LEAGUE"));
        Until(() => server.State.Contains("League High"));
        Poll();
        Until(() => League.leagueTitle.text == "Amateur\nLeague High");
        // Moving up starts a new league with an end time in the future.
        Assert.True(PlayerPrefs.GetInt("LEAGUE_END_TIME") > Util.NowInSeconds());
    }

    [Fact]
    public void AWonHandUploadsTheLeaguePoints()
    {
        using var server = new Server();
        SignUp("dave");
        Harness.Tap("Table 1");
        Harness.Run(0.5f);
        // The flag is reset in finally, so an assertion that fails inside the loop still clears
        // it.
        Game.autoPlayForTesting = true;  // the player holds aces
        try
        {
            Harness.Tap("New Hand");
            Harness.Run(0.5f);
            Until(() =>
            {
                // The player acts whenever the action button is shown and raise help is not, until
                // the new-hand button returns, for up to 30 seconds.
                if (Game.singleton.actionButton.activeSelf && !Game.singleton.player.raiseHelp.activeSelf) Game.singleton.TakeAction();
                return Game.singleton.newHandButton.activeSelf;
            }, 30);
        }
        finally { Game.autoPlayForTesting = false; }
        long points = LeagueRanking.ReturnUserPoints();
        Assert.True(points > 0);
        // The points earned in the hand are awaited in the server's lifetimePoints.
        Until(() => server.State.Contains("\"lifetimePoints\": " + points));
    }

    [Fact]
    public void TheLeagueNameChangesFromTheMenu()
    {
        using var server = new Server();
        SignUp("erin");
        Harness.Tap("Menu");
        Harness.Steps(2);
        Harness.Tap("Change League Name");
        Harness.Steps(2);
        Assert.True(League.changeLeagueNameCanvas.activeSelf);
        // The field is filled in with the current name.
        Assert.Equal("erin", Iris.RemoveEndHack(League.leagueNameField.text));
        Until(() => League.changeLeagueNameSignup.namesContainer.activeSelf);
        string name = League.changeLeagueNameSignup.names[1].text;
        Harness.Tap("Suggestion 2");
        Harness.Tap("Change Name");
        // The chosen name is stored under NEW_USERNAME and sent as the displayName, while
        // Networking.username stays "erin".
        Assert.Equal(name, PlayerPrefs.GetString("NEW_USERNAME"));
        Until(() => server.State.Contains("\"displayName\": \"" + name + "\""));
        Assert.Equal("erin", Networking.username);
    }

    [Fact]
    public void TheServersSettingsAndExperimentsTakeEffect()
    {
        using var server = new Server("{\"experimentNum\":2,\"provideDailyBonus\":0,\"dontUseSurveys2\":1,\"largerInitialBankroll\":1,\"useFiveMinuteAdDelay\":1,\"grandmaUsesCookies\":1}");
        Harness.StartLobby("127.0.0.1");
        Until(() => AppConfig.loaded);
        // The group is read from the flag's name with "v2" appended, or -1 if that key is absent.
        int group = PlayerPrefs.GetInt("provideDailyBonusv2", -1);  // this device's group in experiment 2
        // The server sends provideDailyBonus 0, yet the flag follows the group: it is on only for
        // group 1.
        Assert.Equal(group == 1, AppConfig.provideDailyBonus);
        Assert.Equal("2_" + group, AppConfig.experimentVariationID);
        Assert.True(AppConfig.dontUseSurveys2);
        // 2500 starting chips with largerInitialBankroll set, against 1000 elsewhere.
        Assert.Equal(2500, Bankroll.ReturnBankroll());
        Assert.Equal(100, DiceManager.NUM_CHIPS_FOR_DICE);
        Harness.Tap("Menu");
        Harness.Steps(2);
        Assert.Contains("\"111\"", Harness.Look());
    }

    [Fact]
    public void ASurveyOpensAfterTheReloadAndItsChipsArePaidOnALaterStart()
    {
        using var server = new Server();
        Harness.StartLobby("127.0.0.1");
        Harness.Tap("Cashier");
        Harness.Steps(2);
        Harness.Tap("Survey");
        Until(() => Iris.alertVisible);
        Assert.StartsWith("A survey for you to fill out", Iris.singleton.message.text);
        Harness.Tap("Close Alert");
        Harness.Steps(3);
        // Waits for the "Survey Wait" object to be gone.
        Until(() => GameObject.Find("Survey Wait") == null);  // the check for chips owed, none yet
        // The last URL opened is the survey page on the survey port given to the server.
        string url = Device.OpenedUrls[Device.OpenedUrls.Count - 1];
        Assert.StartsWith("http://127.0.0.1:20006/survey", url);
        using (var http = new System.Net.Http.HttpClient())
            Assert.Contains("Thank you", http.GetStringAsync(url).Result);

        SceneStack.ReloadScene();  // a later start of the cashier asks for the chips owed
        Until(() => Iris.alertVisible);
        Assert.StartsWith("You have received\n3000 free chips", Iris.singleton.message.text);
        // 1000 starting chips plus 3000 survey chips.
        Assert.Equal(4000, Bankroll.ReturnBankroll());
        Until(() => server.State.Contains("\"kind\": \"survey\""));
    }

    [Fact]
    public void WithTheServerDownTheLeagueGoesOfflineAndRequestsSayNetworkError()
    {
        // No Server is started here, so nothing answers on the league's address.
        Harness.StartLobby("127.0.0.1");
        Harness.Tap("Sign Up Refresh");
        Until(() => Iris.alertVisible);
        Assert.Equal("Unfortunately, a network error occurred.  Please try again later.", Iris.singleton.message.text);
        // The refresh button stays visible so the player can try again.
        Assert.True(LeagueSignup.singleton.refreshButton.activeSelf);

        // The username is set directly, without signing up.
        PlayerPrefs.SetString("USERNAME", "frank");
        Networking.username = "frank";
        Poll();
        Until(() => League.offlineMessage.activeSelf);
        Assert.False(League.leagueInfoBar.activeSelf);
    }

    // ------------------------------------------------------------------ the rules

    static Message Stats(long baseline, params (string name, long points)[] members)
    {
        var m = new Message();
        // Field order: league name, a 4-byte number, the baseline, the member count, then for each
        // member an id, a name and points, then one final byte.
        m.writeString("Pro\nLeague Low");
        m.write4Bytes(3600);
        m.write8Bytes(baseline);
        m.write4Bytes(members.Length);
        for (int i = 0; i < members.Length; i++)
        {
            m.write8Bytes(i + 1);
            m.writeString(members[i].name);
            m.write8Bytes(members[i].points);
        }
        m.writeByte(0);
        // The bytes are wrapped in a new Message so reading starts at the first field.
        return new Message(m.returnBytes());
    }

    static void ShowStats(Message stats)
    {
        // Setting the updated flag makes the next frame render the planted stats.
        typeof(LeagueRanking).GetField("leagueStats", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(League, stats);
        typeof(LeagueRanking).GetField("leagueStatsUpdated", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(League, true);
        Harness.Steps(1);
    }

    [Fact]
    public void RankCountsEveryoneAtOrAboveThePlayersGainAndTheRivalsAreTheNearest()
    {
        Harness.StartLobby();
        Networking.username = "me";
        PlayerPrefs.SetString("UserPointsLong", "1050");
        // The player gained 50 since the baseline of 1000; a tie ranks above the player.
        ShowStats(Stats(1000, ("top", 400), ("near", 90), ("tie", 50), ("low", 20), ("lower", 5)));
        Assert.Equal("4th", League.rankText.text);
        Assert.Equal("near", League.nameAbove.text);
        Assert.Equal("+40", League.pointsAbove.text);
        Assert.Equal("low", League.nameBelow.text);
        Assert.Equal("-30", League.pointsBelow.text);

        // Points below the baseline count in full.
        PlayerPrefs.SetString("UserPointsLong", "500");
        // 500 is below the baseline, so the player is shown with all 500 points. Near (600) is
        // above and top (400) is below, so the rank is 2nd.
        ShowStats(Stats(1000, ("top", 400), ("near", 600)));
        Assert.Equal("2nd", League.rankText.text);
        Assert.Equal("500 points", League.heroPoints.text);

        // A list that holds the player too: that entry is neither a rival nor a second row.
        PlayerPrefs.SetString("UserPointsLong", "1050");
        // The "me" entry matches Networking.username and is skipped as a rival. Only top is above,
        // so the rank is 2nd.
        ShowStats(Stats(1000, ("top", 400), ("me", 50), ("low", 20)));
        Assert.Equal("2nd", League.rankText.text);
        Harness.Tap("Not Now");
        League.ShowLeagueSummary();
        // The player's row is marked "(you)" and appears only once, and the fourth row is blank.
        Assert.Equal(new[] { "top", "me (you)", "low", "" }, System.Array.ConvertAll(League.leagueSummaries[..4], row => row.user.text));
    }

    [Fact]
    public void LeaguesMoveUpAndDownByOneStepWithinTheirEnds()
    {
        // Sets the stored league, moves it one step, and reads back the result.
        string Move(string from, bool up)
        {
            PlayerPrefs.SetString("LEAGUE", from);
            if (up) LeagueNames.MoveUp(); else LeagueNames.MoveDown();
            return PlayerPrefs.GetString("LEAGUE");
        }
        Harness.StartLobby();
        Assert.Equal("Amateur\nLeague High", Move("Amateur\nLeague Mid", true));
        Assert.Equal("Intermediate\nLeague Low", Move("Amateur\nLeague High", true));
        // Moving up from Elite High and down from Amateur Low leave the league as it was.
        Assert.Equal("Elite\nLeague High", Move("Elite\nLeague High", true));
        Assert.Equal("Expert\nLeague High", Move("Pro\nLeague Low", false));
        Assert.Equal("Amateur\nLeague Low", Move("Amateur\nLeague Low", false));
        Assert.False(LeagueNames.CanMoveDown());
        Move("Elite\nLeague High", true);
        Assert.False(LeagueNames.CanMoveUp());

        // The bottom five drop a league when it ends.
        PlayerPrefs.SetString("LEAGUE", "Pro\nLeague Mid");
        // Rank 22 in Pro Mid counts among the lowest five.
        PlayerPrefs.SetInt("LAST_RANK", 22);
        League.LeagueEnded();
        Assert.Equal("As one of the lowest five ranks, you've dropped down to the next League.", League.leagueEndedInfo3.text);
        LeagueSummary.SettleLeagueIfEnded();
        Assert.Equal("Pro\nLeague Low", PlayerPrefs.GetString("LEAGUE"));
        // Dropping pays no reward, so the bankroll stays at the starting 1000.
        Assert.Equal(1000, Bankroll.ReturnBankroll());
    }

    [Fact]
    public void RewardsGoToTheTopFiveAndGrowWithTheLeague()
    {
        // In Amateur Mid, rank 1 gets 1000, rank 5 gets 200 and rank 6 gets nothing. Lower leagues
        // pay less, Elite High pays most, and an unknown league pays nothing.
        Assert.Equal(1000, LeagueSummary.Reward("Amateur\nLeague Mid", 1));
        Assert.Equal(200, LeagueSummary.Reward("Amateur\nLeague Mid", 5));
        Assert.Equal(0, LeagueSummary.Reward("Amateur\nLeague Mid", 6));
        Assert.Equal(500, LeagueSummary.Reward("Amateur\nLeague Low", 1));
        Assert.Equal(10000000, LeagueSummary.Reward("Elite\nLeague High", 1));
        Assert.Equal(500000, LeagueSummary.Reward("Elite\nLeague High", 3));
        Assert.Equal(0, LeagueSummary.Reward("Unknown", 1));
    }

    static Message Params(int experiment, params int[] values)
    {
        var m = new Message();
        m.write2Bytes(experiment);
        // The experiment number is followed by 15 two-byte values, with any values not given
        // written as 0.
        for (int i = 0; i < 15; i++) m.write2Bytes(i < values.Length ? values[i] : 0);
        return new Message(m.returnBytes());
    }

    [Fact]
    public void AnExperimentReplacesItsFlagWithTheDevicesGroup()
    {
        Harness.StartLobby();
        // Server values, in order after the experiment: groups, dailyBonus, surveys, newTables, aiAndFilter, adViewTimer...
        PlayerPrefs.SetInt("aiAndFilterv2", 7);
        // Experiment 5 replaces aiAndFilter (3 from the server) with the stored group 7 and sets
        // the variation ID to "5_7". adViewTimer keeps the server's 4.
        AppConfig.ReadParamsFromServer(Params(5, 2, 1, 0, 1, 3, 4));
        Assert.Equal(7, AppConfig.aiAndFilter);
        Assert.Equal(4, AppConfig.adViewTimer);
        Assert.True(AppConfig.provideDailyBonus);
        Assert.Equal("5_7", AppConfig.experimentVariationID);

        PlayerPrefs.SetInt("grandmaUsesCookiesv2", 0);
        // Experiment 11 replaces grandmaUsesCookies with the stored group 0.
        AppConfig.ReadParamsFromServer(Params(11, 2, 0, 0, 1, 6, 0, 1, 1, 2, 2));
        Assert.Equal(0, AppConfig.grandmaUsesCookies);
        Assert.Equal(30, DiceManager.NUM_CHIPS_FOR_DICE);

        // An experiment with no flag of its own leaves the server's values and the last group.
        AppConfig.ReadParamsFromServer(Params(9, 2, 0, 0, 1, 5));
        // Experiment 9 has no flag of its own, so aiAndFilter takes the server's 5 and the ID
        // stays "11_0".
        Assert.Equal(5, AppConfig.aiAndFilter);
        Assert.Equal("11_0", AppConfig.experimentVariationID);

        // A device draws its group once and keeps it.
        int group = AppConfig.cachedValue("useNewTables", 2);
        for (int i = 0; i < 5; i++) Assert.Equal(group, AppConfig.cachedValue("useNewTables", 2));
        Assert.InRange(group, 0, 1);
    }
}
