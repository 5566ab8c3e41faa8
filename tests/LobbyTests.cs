/*
 * Tests of the lobby economy, each starting from Harness.StartLobby and reading the result from
 * the bankroll, PlayerPrefs, the active scene name and the text Harness.Look returns. Static
 * switches (Store.Pays, Ads.NoFill, AppConfig fields) are set before the tap or reload that should
 * react to them. Effects land only after frames run, so each tap is followed by Harness.Steps or
 * Harness.Run before the check. All the chip totals below are worked from the 1000 chips a fresh
 * lobby shows.
 */
using System.Reflection;
using EngineStandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The lobby and the money: bankroll, bonuses, cookies, the cashier, ads, dice and purchases.
public class LobbyTests
{
    /// <summary>
    /// Read afresh on each use. The first test shows this call also takes in a larger legacy
    /// "bankroll" int and clears that key.
    /// </summary>
    static long Bankroll => global::Bankroll.ReturnBankroll();
    static string Scene => SceneManager.GetActiveScene().name;

    /// <summary>
    /// Asserts with StartsWith, so any scene whose name begins with "Cashier" passes. The three
    /// steps give the scene load time to finish.
    /// </summary>
    static void OpenCashier()
    {
        Harness.StartLobby();
        Harness.Tap("Cashier");
        Harness.Steps(3);
        Assert.StartsWith("Cashier", Scene);
    }

    [Fact]
    public void TheBankrollStartsAtAThousandAndTakesInTheLegacyCountOnce()
    {
        Harness.StartLobby();
        Assert.Contains("\"Bankroll: 1000 chips\"", Harness.Look());

        // A legacy count above the current bankroll replaces it once: the key is zeroed, so the
        // second read still gives 5000, not 10000.
        PlayerPrefs.SetInt("bankroll", 5000);
        Assert.Equal(5000, Bankroll);
        Assert.Equal(0, PlayerPrefs.GetInt("bankroll"));
        Assert.Equal(5000, Bankroll);

        PlayerPrefs.SetInt("bankroll", 300);  // a smaller legacy count changes nothing
        Assert.Equal(5000, Bankroll);

        PlayerPrefs.SetInt("bankroll", -5000);  // an overflowed legacy count becomes the most an int holds
        Assert.Equal(int.MaxValue, Bankroll);

        // The label is redrawn on a later frame, which is why one step runs before Look.
        global::Bankroll.SetBankroll(1234);
        Harness.Steps(1);
        Assert.Contains("\"Bankroll: 1234 chips\"", Harness.Look());
    }

    [Fact]
    public void TheDailyBonusIsPaidOncePerDayToAPlayerWithAName()
    {
        Harness.StartLobby();
        // The bonus needs both the config switch and a non-empty username. The reload makes the
        // lobby run its start logic again: 1000 + 300 = 1300.
        AppConfig.provideDailyBonus = true;
        Networking.username = "alice";
        SceneStack.ReloadScene();
        Harness.Steps(3);
        Assert.Equal(1300, Bankroll);
        Assert.Contains("Daily bonus", Harness.Look());
        // A second reload on the same day leaves 1300, so the bonus is not paid twice.
        SceneStack.ReloadScene();
        Harness.Steps(3);
        Assert.Equal(1300, Bankroll);
    }

    [Fact]
    public void GrandmasTableTakesCookiesWhichAnHourOrAnAdBakesAgain()
    {
        Harness.StartLobby();
        AppConfig.loaded = true;  // the server's settings have come: cookies are on
        Harness.Steps(2);
        // A fully opaque third cookie means the jar starts full.
        Assert.Equal(1f, Util.GetAlpha(Tables.singleton.cookie3));
        // i counts the cookies before each opening: 3, 2, 1. Each visit to the table eats one,
        // leaving i - 1.
        for (int i = 3; i > 0; i--)
        {
            System.Threading.Thread.Sleep(1100);  // taps within a second of the last opening are ignored
            Harness.Tap("Table 0");
            Harness.Steps(3);
            Assert.Equal("GameBoard", Scene);
            Assert.Equal(i - 1, Tables.NumCookies());
            Assert.Equal(1000, Bankroll);  // no buy-in at grandma's
            // Popping the table scene returns to the lobby, ready for the next tap.
            SceneStack.PopTopScene();
            Harness.Steps(3);
        }
        // With no cookies left, the first cookie is hidden and the countdown shows.
        Assert.Equal(0f, Util.GetAlpha(Tables.singleton.cookie1));
        Assert.True(Tables.singleton.cookieTimer.activeSelf);
        // Either the full hour or 59:xx is accepted, because a second may pass between the last
        // cookie and this look.
        Assert.Matches("\"(01:00:00|59:[0-9][0-9])\"", Harness.Look());
        Assert.True(Tables.singleton.adForCookiesAlert.activeSelf);

        // The ad bakes a new batch.
        Harness.Tap("Watch Ad For Cookies");
        Harness.Steps(4);
        Assert.Equal(3, Tables.NumCookies());

        // So does an hour after the last one was eaten.
        PlayerPrefs.SetInt("NUM_COOKIES", 0);
        // Backdating the gone time by 3601 s puts it just past the hour. Reactivating the timer
        // makes it check again on the next frames.
        PlayerPrefs.SetInt("cookies_gone_time", Util.NowInSeconds() - 3601);
        Tables.singleton.cookieTimer.SetActive(true);
        Harness.Steps(2);
        Assert.Equal(3, Tables.NumCookies());
    }

    [Fact]
    public void APurchaseIsDeclinedUnpaidAndGrantsThePackWhenPaid()
    {
        // Store.Pays is not set yet, so the first purchase is declined.
        OpenCashier();
        Harness.Tap("Buy 15k chips");
        Harness.Steps(3);
        // A declined purchase adds nothing and leaves no "Purchase Wait" object behind.
        Assert.Equal(1000, Bankroll);
        Assert.Null(GameObject.Find("Purchase Wait"));

        Store.Pays = true;
        Harness.Tap("Buy 150k chips");
        Harness.Steps(3);
        // 1000 + 150000 = 151000.
        Assert.Equal(151000, Bankroll);
        Assert.Contains("150000 chips have been added", Iris.singleton.message.text);
        // The last two product ids show that both taps reached the store, the declined one
        // included.
        Assert.Equal(new[] { "15k_chips", "150k_chips" }, Store.Requested.GetRange(Store.Requested.Count - 2, 2));
    }

    [Fact]
    public void TheIAPPacksAndTheirRevenue()
    {
        Harness.StartLobby();
        var bankroll = Harness.Find<Bankroll>();
        long before = Bankroll;
        // AddIAPChips credits the amount directly, with no store round trip.
        bankroll.AddIAPChips(1500000);
        Assert.Equal(before + 1500000, Bankroll);
        var iap = Harness.Find<IAP>();
        Store.Pays = true;
        // Each pair is a product id and the chips it should add. before is re-read each time, so
        // packs are checked one at a time rather than as a running sum.
        foreach (var (id, chips) in new[] { ("10000_chips", 10000), ("1000000_chips", 1000000), ("15m_chips", 15000000), ("500k_chips", 500000) })
        {
            before = Bankroll;
            iap.Purchase(id);
            Harness.Steps(2);
            Assert.Equal(before + chips, Bankroll);
        }
    }

    [Fact]
    public void AnAdForChipsPaysTwoHundredAndStartsTheCooldown()
    {
        OpenCashier();
        // Type 0 selects the chips reward. The dice test leaves the type unset and is offered dice
        // instead.
        AppConfig.adForChipsType = 0;
        AppConfig.useFiveMinuteAdDelay = true;
        Harness.Tap("Watch Ad");  // the first ad also opens the cross promotion, worth 200
        Harness.Steps(5);
        // 1000 + 200 for the ad + 200 for the cross promotion = 1400.
        Assert.Equal(1400, Bankroll);
        Assert.Contains("http://climate.studio.example", Device.OpenedUrls);
        Assert.Contains("200 chips have been added", Iris.singleton.message.text);
        Harness.Tap("Close Alert");  // closing the alert reloads the cashier, with the cooldown shown
        Harness.Steps(3);
        // A cooldown of 04:xx or 05:xx means the five-minute delay has started counting down.
        Assert.Matches("\"0[45]:[0-9][0-9]\"", Harness.Look());
    }

    [Fact]
    public void AnAdForDiceRollsThemAndThePipsCountUpOnTheBankroll()
    {
        OpenCashier();
        Harness.Tap("Watch Ad");
        Harness.Steps(5);
        Assert.Contains("Roll the dice", Harness.Look());
        Harness.Tap("Roll The Dice");
        // The flag is set at once by the tap, before any frame runs.
        Assert.True(Cashier.diceOnTheScreen);
        // Half a second past the roll time the total is settled. Two dice give 2 to 12.
        Harness.Run(Dice.ROLL_SECONDS + 0.5f);
        int pips = DiceManager.singleton.diceTotal;
        Assert.InRange(pips, 2, 12);
        // Twelve seconds lets the count-up on the bankroll finish.
        Harness.Run(12);
        // The 1200 base is the starting 1000 plus the 200 already credited. For example, 7 pips
        // gives 1200 + 7 × NUM_CHIPS_FOR_DICE.
        Assert.Equal(1200 + DiceManager.NUM_CHIPS_FOR_DICE * pips, Bankroll);
        Assert.False(Cashier.diceOnTheScreen);
        Harness.NoErrors();
    }

    [Fact]
    public void EachAdRewardGoesWhereItsReasonSays()
    {
        Harness.StartLobby();
        Networking.username = "alice";
        // Points are 700 against a starting 400, so the recent gain is 300. Doubling adds another
        // 300: 700 + 300 = 1000.
        PlayerPrefs.SetString("UserPointsLong", "700");
        PlayerPrefs.SetString("STARTING_LEAGUE_POINTS", "400");
        // Dismisses the lobby prompt so the ad calls below are not blocked.
        Harness.Tap("Not Now");
        Tables.singleton.ViewAdForDoublePoints();
        Harness.Steps(3);
        Assert.Equal(1000, LeagueRanking.ReturnUserPoints());
        Assert.Contains("recent 300 league points", Tables.singleton.leagueDoubledText.text);

        PlayerPrefs.SetInt("NUM_COOKIES", 0);
        Tables.singleton.ShowAdForCookies();
        Harness.Steps(3);
        Assert.Equal(3, Tables.NumCookies());

        // Once no network has an ad ready, there is none to view and no reward.
        Ads.NoFill = true;
        // At most five views use up any ads already loaded. The bound keeps the loop finite if
        // AdsExists stays true.
        for (int i = 0; i < 5 && AdManager.AdsExists(); i++)
        {
            AdManager.ViewAd(AdManager.AD_FOR_COOKIES);
            Harness.Steps(3);
        }
        Assert.False(AdManager.AdsExists());
        // With nothing to show, ViewAd returns false, the manager goes back to IDLE and the
        // bankroll stays at 1000.
        Assert.False(AdManager.ViewAd(AdManager.AD_FOR_CHIPS));
        Harness.Steps(3);
        Assert.Equal(AdManager.IDLE, AdManager.status);
        Assert.Equal(1000, Bankroll);
        Tables.singleton.ShowAdForCookies();
        Assert.Contains("no ads available", Iris.singleton.message.text);
    }

    [Fact]
    public void AdNetworksLoadInTurnAndUseEachAdOnce()
    {
        Harness.StartLobby();
        var applovin = ApplovinManager.singleton;
        // The helpers reach private state by reflection. Set writes a private long field; Send
        // delivers an ad event string through SendMessage.
        void Set(string field, long value) => typeof(ApplovinManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(applovin, value);
        void Send(string ev) => applovin.gameObject.SendMessage("onAppLovinEventReceived", ev);

        // An ad closed before it earned the reward is used up all the same.
        Send("LOADEDREWARDED");
        // A hidden event straight after loaded, with no reward event between them, still uses up
        // the ad.
        Send("HIDDENREWARDED");
        Assert.False(ApplovinManager.AdReady());

        // The zone that has no fill hands on to the next; the 30-second check does not start over.
        Set("retryTimestamp", -1);
        Set("checkTimestamp", -1);
        Ads.NoFill = true;
        Harness.Steps(1);
        Ads.NoFill = false;
        Harness.Steps(2);
        // Index 1 means the first zone failed and the second one loaded.
        Assert.Equal(1, applovin.loadedAdIndex);

        // Once every zone has failed, the check waits for the retry five minutes later.
        Ads.NoFill = true;
        applovin.LoadAd(true);
        // One step per zone, plus one, lets every zone fail in turn.
        Harness.Steps(AppConfig.ApplovinAdIDs().Count + 1);
        Ads.NoFill = false;
        Set("checkTimestamp", -1);
        Harness.Steps(2);
        // Fill is back and the check is due, yet no ad loads, because the retry time has not come.
        Assert.False(ApplovinManager.AdReady());

        // An Audience Network ad replaced while it loads is let go, and its late failure leaves the
        // new one alone.
        var fanAd = typeof(FANManager).GetField("rewardedVideoAd", BindingFlags.NonPublic | BindingFlags.Static);
        FANManager.singleton.LoadAd(true);
        var replaced = (AudienceNetwork.RewardedVideoAd)fanAd.GetValue(null);
        FANManager.singleton.LoadAd(true);
        Harness.Steps(2);
        Assert.True(FANManager.AdReady());
        Assert.False(replaced.IsValid());
        replaced.RewardedVideoAdDidFailWithError("No fill");
        Assert.True(FANManager.AdReady());
        Harness.NoErrors();
    }

    [Fact]
    public void TheReviewPromptAsksAfterADayAndNotLovingItLeadsToAnEmail()
    {
        Harness.StartLobby();
        PlayerPrefs.SetInt("FIRST TIME OPENING APP", 1);
        // 60 × 60 × 25 = 90000 s, more than a day since first opening.
        PlayerPrefs.SetInt("INITIAL_TIMESTAMP", Util.NowInSeconds() - 60 * 60 * 25);
        Harness.Tap("Cashier");
        Harness.Steps(3);
        Assert.Equal("Do You Love This App?", Iris.singleton.message.text);
        // "Yes!" leading to the store is TextEntryTests.AnAlertsButtonRunsItsAction.
        Harness.Tap("Not Really");
        Harness.Tap("Send Email");
        Assert.Contains("mailto:poker@studio.example?subject=Feedback&body=", Device.OpenedUrls);

        // Rating pays 2000 chips ten seconds later.
        Harness.Tap("Rate The App");
        Harness.Run(10.5f);
        Assert.Equal(3000, Bankroll);
    }

    [Fact]
    public void BonusCodesPayOnceAndThePromoOpensItsAddress()
    {
        Harness.StartLobby();
        Harness.Tap("Menu");
        Harness.Steps(3);
        // Tapping these two cards in order enters a bonus code worth 100000. Tapping the second
        // card again pays nothing more.
        Harness.Tap("As");
        Harness.Tap("9c");
        Assert.Equal(101000, Bankroll);
        Harness.Tap("9c");
        Assert.Equal(101000, Bankroll);
        Harness.Tap("Back");
        Harness.Steps(3);

        Harness.Tap("Tournament");
        // With no promo address stored yet, the button only shows a message.
        Assert.Equal("No tournament app available at this time", Iris.singleton.message.text);
        PlayerPrefs.SetString("promoURL", "https://tournament.example/app");
        PlayerPrefs.SetInt("NO_PROMO", 0);
        // The reload makes the lobby read the new address and the cleared NO_PROMO flag.
        SceneStack.ReloadScene();
        Harness.Steps(3);
        Harness.Tap("Tournament");
        Assert.Contains("https://tournament.example/app", Device.OpenedUrls);
        Harness.Steps(3);
        // Once the address has been opened, the Tournament button is gone from the lobby.
        Assert.DoesNotContain("Tournament", Harness.Look());
    }
}
