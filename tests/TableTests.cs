/*
 * Tests of table play. Some tests tap through real hands and poll with RunUntil; others write
 * Game's fields directly (hole cards, board, investments, stacks, folded and acted flags) and then
 * call rule methods such as isStageDone, whoGoesFirst, raise, DetermineWinner and filterBotSignal.
 * Seat 0 is the player and seats 1 to 5 are opponents[0] to opponents[4], as Stack shows. At Table
 * 1 each stack starts at 500 and calling the blind leaves 490. Private fields and statics are
 * reached by reflection, and static switches are put back in finally blocks so they do not carry
 * into later tests.
 */
using System;
using System.Reflection;
using UnityEngine;
using Xunit;

// Table play through Game, GameBoard, Player and Opponent as the host builds them.
public class TableTests
{
    static Game Game => Game.singleton;

    /// <summary>
    /// Half a second of run time is enough for the GameBoard scene to load.
    /// </summary>
    static void OpenTable(string button = "Table 1")
    {
        Harness.StartLobby();
        Harness.Tap(button);
        Harness.Run(0.5f);
        Assert.Equal("GameBoard", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Polls done once per frame of simulated time until it holds or the time is spent. done is
    /// checked once more after the loop, so a condition reached on the last frame still counts.
    /// Returns false on timeout, so callers wrap it in Assert.True.
    /// </summary>
    static bool RunUntil(Func<bool> done, float seconds = 60)
    {
        for (float t = 0; t < seconds; t += Harness.Frame)
        {
            if (done()) return true;
            Harness.Steps(1);
        }
        return done();
    }

    /// <summary>Deals a hand with the dealer button on seat 3, so the player is first to act, facing the big blind.</summary>
    static void DealWithPlayerFirst()
    {
        // The new hand moves the button to seat 3, which puts the blinds on seats 4 and 5 and the
        // player first to act.
        Game.dealerIndex = 2;
        Harness.Tap("New Hand");
        Assert.True(RunUntil(() => Game.actionButton.activeSelf));
        Harness.Run(3);  // the raise hint blocks the controls at first
    }

    /// <summary>
    /// Between hands every chip is in a stack, so this sum should stay at the table's starting
    /// total.
    /// </summary>
    static int TableTotal()
    {
        int total = Player.chipsInStack;
        foreach (var o in Game.opponents) total += o.chipsInStack;
        return total;
    }

    [Fact]
    public void AHandIsPlayedToTheShowdownWithTheChipsConserved()
    {
        OpenTable();
        Game.autoPlayForTesting = true;  // the player holds aces, the bots kings, the flop AAK
        try
        {
            Harness.Tap("New Hand");
            Harness.Run(0.5f);
            Assert.True(RunUntil(() =>
            {
                // Action is tapped only while the controls are shown and the raise hint is not
                // covering them.
                if (Game.actionButton.activeSelf && !Game.singleton.player.raiseHelp.activeSelf) Harness.Tap("Action");
                return Game.newHandButton.activeSelf;
            }, 120));
        }
        finally { Game.autoPlayForTesting = false; }
        Harness.Run(1);
        Assert.StartsWith("You win", Game.gameBoard.message.text);
        Assert.Contains("Four Aces", Game.gameBoard.message.text);
        // Six seats of 500 each: 6 × 10 × 50 = 3000 chips, none lost or made.
        Assert.Equal(6 * 10 * 50, TableTotal());
        Assert.True(Player.chipsInStack > 500);
        Harness.NoErrors();
    }

    [Fact]
    public void FoldingThenFastForwardingLeavesTheStackAlone()
    {
        OpenTable();
        DealWithPlayerFirst();
        // The player is facing a bet, so folding is a real choice here.
        Assert.True(Game.callLevel > Game.investmentInStage[0]);
        Harness.Tap("Fold");
        Assert.True(Game.folded[0]);
        Assert.True(Game.fastFowardButton.activeSelf);
        Harness.Tap("Fast Forward");
        Assert.True(CustomAnimation.noAnimation);
        Assert.True(RunUntil(() => Game.gameBoard.message.text.Length > 0, 60));
        // The player folded before putting in any chips, so the stack is still 500.
        Assert.Equal(500, Player.chipsInStack);
        Harness.NoErrors();
    }

    [Fact]
    public void AHandWithTwoOpponentsRunsToItsEnd()
    {
        Harness.StartLobby();
        // With two opponents set, some seats are left empty, opponents[0] among them.
        PlayerPrefs.SetInt("prefs_opponents", 2);
        Harness.Tap("Table 1");
        Harness.Run(0.5f);
        Assert.False(Game.opponents[0].gameObject.activeSelf);
        Game.dealerIndex = 1;  // the button moves to seat 2, so the player acts first, facing the big blind
        Harness.Tap("New Hand");
        Assert.True(RunUntil(() => Game.actionButton.activeSelf));
        Harness.Run(3);
        Harness.Tap("Fold");
        Assert.True(RunUntil(() => Game.newHandButton.activeSelf, 120));
        // Either wording of the winner message is accepted.
        Assert.Matches("win|take", Game.gameBoard.message.text);
        Harness.Tap("New Hand");
        // Tapping New Hand hides the button within ten seconds, so a second hand starts.
        Assert.True(RunUntil(() => !Game.newHandButton.activeSelf, 10));
        Harness.NoErrors();
    }

    [Fact]
    public void TheTablesPromotionOpensTheOtherGamesStorePage()
    {
        OpenTable();
        Harness.Tap("Cross Promotion");
        Assert.Contains(EngineStandIn.Device.OpenedUrls, url => url.StartsWith("market://details?id="));
    }

    [Fact]
    public void DraggingTheRaiseButtonUpRaises()
    {
        OpenTable();
        DealWithPlayerFirst();
        Harness.Do(Host.Commands.Drag("Raise", 300));
        Assert.StartsWith("RAISE $", Game.player.actionText.text);
        // The raise is the staged amount above the call. For example, staging 60 against a call of
        // 10 is a raise of 50, and it must be at least one big blind of 10.
        int raise = Player.amountToPush - Game.callLevel;
        Assert.True(raise >= 10);
        Harness.Tap("Action");
        Harness.Steps(5);
        // After acting, the call level rises to the player's stage investment, and the player's
        // stack drops by that same amount from 500.
        Assert.Equal(Game.callLevel, Game.investmentInStage[0]);
        Assert.Equal(raise, Game.lastRaiseAmount);
        Assert.Equal(500 - Game.callLevel, Game.stacks[0]);
        Harness.NoErrors();
    }

    [Fact]
    public void PushingTheStagedChipsGivesTheirAmount()
    {
        OpenTable();
        DealWithPlayerFirst();
        Harness.Do(Host.Commands.Drag("Raise", 300));
        int staged = Player.amountToPush;
        Assert.True(staged > 10);
        // PushChips returns the staged amount and takes it out of the stack.
        Assert.Equal(staged, Game.player.PushChips());
        Assert.Equal(500 - staged, Player.chipsInStack);
    }

    [Fact]
    public void LeavingWithChipsInPlayWarnsAndTheStackGoesBackToTheBankroll()
    {
        OpenTable();
        DealWithPlayerFirst();
        // Action with nothing dragged calls the big blind: 500 − 10 = 490.
        Harness.Tap("Action");
        Harness.Run(1);
        Assert.Equal(490, Player.chipsInStack);
        Assert.Equal(0.0, Game.buildInputs(0, 0)[9]);  // a call, no raise: the raise share is 0
        Harness.Tap("Leave");
        Assert.Contains("chips in play", Iris.singleton.message.text);
        Harness.Tap("Leave Anyways");
        Harness.Steps(5);
        Assert.Equal("Tables", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // 990 = the 500 left in the bankroll + the 490 stack brought back.
        Assert.Equal("990", PlayerPrefs.GetString("BANKROLL_STRING"));
        Harness.NoErrors();
    }

    [Fact]
    public void ATableNeedsFiftyBigBlindsAndSetsItsBlinds()
    {
        Harness.StartLobby();
        // The bankroll of 1000 is too small for Table 3, so only a message appears.
        Harness.Tap("Table 3");
        Assert.Contains("bankroll is not large enough", Iris.singleton.message.text);
        Assert.Equal("Tables", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        System.Threading.Thread.Sleep(1100);  // taps within a second of the last opening are ignored
        // Called directly to avoid the button's one-second guard. Fifty big blinds of 20 is 1000,
        // the whole bankroll, so BANKROLL_STRING drops to "0" and 1000 goes on the table.
        Game.singleton.OpenTable(2);
        Harness.Steps(3);
        Assert.Equal("GameBoard", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(10, Game.smallBlind);
        Assert.Equal(20, Game.bigBlind);
        Assert.Equal("0", PlayerPrefs.GetString("BANKROLL_STRING"));
        Assert.Equal(1000, PlayerPrefs.GetInt("chips_on_table"));
    }

    [Fact]
    public void BustingEndsThePlayersGameAndClearingTheTableWinsIt()
    {
        OpenTable();
        // The player folded the last of the stack away.
        Game.newHandButton.SetActive(false);
        // The player is folded with a stack of 0, so once the pot is settled the player is out.
        SetHand(new[] { "7c2d", "KcKd", "QcQd", "5h6h", "5c6c", "5d6d" }, "2c 7d 9h Js 3s",
            new[] { 5, 300, 300, 0, 0, 0 }, new[] { 0, 400, 395, 500, 500, 500 }, new[] { true, false, false, true, true, true });
        // Null is passed straight in here, and the result is read from leaveTableText.
        Game.DetermineWinner(null);
        Assert.True(RunUntil(() => Game.leaveTableText.gameObject.activeSelf, 20));
        Assert.StartsWith("You've lost.", Game.leaveTableText.text);
        Harness.Tap("Leave Table Overlay");
        Harness.Steps(3);
        Assert.Equal("Tables", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

        // Every opponent is out of chips: the next hand clears the table.
        OpenTable();
        // With every opponent at 0, dealing finds no one to play against and shows the win.
        Game.player.SetStack(3000);
        foreach (var o in Game.opponents) o.SetStack(0);
        Harness.Tap("New Hand");
        Assert.True(RunUntil(() => Game.leaveTableText.gameObject.activeSelf, 20));
        Assert.StartsWith("You win!", Game.leaveTableText.text);
        Harness.NoErrors();
    }

    [Fact]
    public void TheBlindsDoubleWhenTheirTimeIsUp()
    {
        OpenTable();
        PlayerPrefs.SetInt("prefs_blinds", 1);  // every 5 minutes
        // Util.now is in milliseconds, so this backdates the last reset by 301 s, just past the
        // five minutes.
        typeof(Game).GetField("lastBlindResetTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Util.now() - 301 * 1000);
        Harness.Tap("New Hand");
        Harness.Run(0.5f);
        Assert.Equal("Blinds increasing to 10/20", Iris.singleton.message.text);
        Assert.Equal(10, Game.smallBlind);
        Assert.Equal(20, Game.bigBlind);
        // The blinds go from 5/10 to 10/20, and the pot holds both: 10 + 20 = 30.
        Assert.Equal(30, Game.currentPot);
        // Not again before the next five minutes.
        Assert.True(RunUntil(() => Game.newHandButton.activeSelf || Game.actionButton.activeSelf));
        Assert.Equal(20, Game.bigBlind);
    }

    [Fact]
    public void ThePlayersPreflopActionsAreKeptAndMeasured()
    {
        OpenTable();
        DealWithPlayerFirst();
        Harness.Do(Host.Commands.Drag("Raise", 300));
        Harness.Tap("Action");
        Harness.Run(0.3f);
        // The raise is recorded as "2" for this hand.
        Assert.Equal("2", Game.playerPreflopActions);
        Assert.True(RunUntil(() =>
        {
            // Folding and fast-forwarding when facing a bet, and otherwise taking the action,
            // drives the hand to its end, where the file gets written.
            if (Game.actionButton.activeSelf && Game.callLevel > Game.investmentInStage[0]) { Game.player.FoldHand(); Game.FastForward(); }
            else if (Game.actionButton.activeSelf) Game.TakeAction();
            return System.IO.File.Exists(Application.persistentDataPath + "/preflop_actions");
        }));
        var saved = new Message(System.IO.File.ReadAllBytes(Application.persistentDataPath + "/preflop_actions"));
        // The file holds a 4-byte count followed by one string per hand.
        Assert.Equal(1, saved.read4Bytes());
        Assert.Equal("2", saved.readString());

        // Each lobby visit loads the saved hands again; the list holds each of them once.
        PlayerStats.Load();
        PlayerStats.Load();
        PlayerStats.Save();
        // Two loads followed by a save still write one hand, so loading does not add duplicates.
        Assert.Equal(1, new Message(System.IO.File.ReadAllBytes(Application.persistentDataPath + "/preflop_actions")).read4Bytes());

        // Fewer than five hands measure nothing; then the share of hands played and raised.
        Assert.Equal(0, PlayerStats.PFR());
        // With the saved "2", five hands: "2" and "12" contain a raise, 2 of 5 = 40%; "2", "1" and
        // "12" put money in, 3 of 5 = 60%.
        foreach (var hand in new[] { "1", "0", "12", "0" }) PlayerStats.UpdateStats(hand);
        Assert.Equal(40f, PlayerStats.PFR());
        Assert.Equal(60.0, PlayerStats.VPIP());
        for (int i = 0; i < 30; i++) PlayerStats.UpdateStats("0");
        // After thirty more hands without action, the two earlier raises no longer count toward
        // the share.
        Assert.Equal(0f, PlayerStats.PFR());
    }

    // ------------------------------------------------------------------ the rules

    /// <summary>Sets a finished hand on the table: hole cards, board, what each seat put in and kept.</summary>
    static void SetHand(string[] holes, string board, int[] invested, int[] stacks, bool[] folded)
    {
        for (int i = 0; i < 6; i++)
        {
            // Each hole string is two 2-character cards.
            Game.holeCards[i, 0] = Deck.encodeCard(holes[i].Substring(0, 2));
            Game.holeCards[i, 1] = Deck.encodeCard(holes[i].Substring(2, 2));
            // Seat 0's stack belongs to the player; seat i's to opponents[i - 1].
            if (i == 0) Game.player.SetStack(stacks[0]); else Game.opponents[i - 1].SetStack(stacks[i]);
        }
        Game.publicCards = Array.ConvertAll(board.Split(' '), Deck.encodeCard);
        Game.investmentInHand = invested;
        Game.folded = folded;
        // playerGone is reset so no seat is left marked out from an earlier hand.
        Game.playerGone = new bool[6];
        // The private removedChips dictionary is replaced with an empty one, so no entries from
        // the earlier hand remain.
        typeof(Game).GetField("removedChips", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Game, new System.Collections.Generic.Dictionary<GameObject, string>());
    }

    static int Stack(int seat) => seat == 0 ? Player.chipsInStack : Game.opponents[seat - 1].chipsInStack;

    [Fact]
    public void SidePotsArePeeledOffAndSplitPotsShared()
    {
        OpenTable();
        string board = "2c 7d 9h Js 3s";

        // The short all-in stack has the best hand: it takes the main pot, the next best the side pot.
        SetHand(new[] { "AcAd", "KcKd", "QcQd", "5h6h", "5c6c", "5d6d" }, board,
            new[] { 100, 300, 300, 0, 0, 0 }, new[] { 0, 400, 400, 500, 500, 500 }, new[] { false, false, false, true, true, true });
        Assert.False(Game.WinnersDontChange());
        // Hiding the button lets RunUntil wait for it to come back once the pot is paid.
        Game.newHandButton.SetActive(false);
        Game.DetermineWinner(null);
        Assert.True(RunUntil(() => Game.newHandButton.activeSelf, 20));
        Assert.Equal(new[] { 300, 800, 400, 500, 500, 500 }, new[] { Stack(0), Stack(1), Stack(2), Stack(3), Stack(4), Stack(5) });
        Assert.Contains("subpot", Game.gameBoard.message.text);

        // Two equal best hands share the pot, the folded player's chips included.
        Game.newHandButton.SetActive(false);
        SetHand(new[] { "AcAd", "KcKd", "KhKs", "5h6h", "5c6c", "5d6d" }, board,
            new[] { 100, 300, 300, 0, 0, 0 }, new[] { 400, 200, 200, 500, 500, 500 }, new[] { true, false, false, true, true, true });
        Assert.True(Game.WinnersDontChange());
        Game.DetermineWinner(null);
        Assert.True(RunUntil(() => Game.newHandButton.activeSelf, 20));
        Assert.Equal(550, Stack(1));
        Assert.Equal(550, Stack(2));
        Assert.Contains(" and ", Game.gameBoard.message.text);
        Assert.Contains("win 350 chips each with\nA Pair of Kings", Game.gameBoard.message.text);
        Harness.NoErrors();
    }

    /// <summary>
    /// Sets only the fields isStageDone reads in the test below, with playerGone cleared.
    /// </summary>
    static void SetStage(int callLevel, int[] investment, bool[] acted, int[] stacks, bool[] folded)
    {
        Game.callLevel = callLevel;
        Game.investmentInStage = investment;
        Game.acted = acted;
        Game.stacks = stacks;
        Game.folded = folded;
        Game.playerGone = new bool[6];
    }

    [Fact]
    public void AStageIsDoneWhenEveryoneInHasActedAndMatchedOrOneIsLeft()
    {
        OpenTable();
        var all = new[] { true, true, true, true, true, true };
        var none = new bool[6];
        var full = new[] { 500, 500, 500, 500, 500, 500 };
        SetStage(20, new[] { 20, 20, 20, 20, 20, 20 }, all, full, none);
        Assert.True(Game.isStageDone());
        // Seat 5 has put in 10 against a call level of 20, so the stage is not done.
        SetStage(20, new[] { 20, 20, 20, 20, 20, 10 }, all, full, none);
        Assert.False(Game.isStageDone());
        // Everyone has matched, but seat 5 has not acted yet.
        SetStage(20, new[] { 20, 20, 20, 20, 20, 20 }, new[] { true, true, true, true, true, false }, full, none);
        Assert.False(Game.isStageDone());
        // An all-in player owes nothing more.
        SetStage(40, new[] { 20, 40, 40, 40, 40, 40 }, all, new[] { 0, 500, 500, 500, 500, 500 }, none);
        Assert.True(Game.isStageDone());
        // Everyone else folded.
        SetStage(40, new[] { 0, 40, 0, 0, 0, 0 }, new bool[6], full, new[] { true, false, true, true, true, true });
        Assert.True(Game.isStageDone());
    }

    [Fact]
    public void WhoActsFirstAndWhoPostsTheBlinds()
    {
        OpenTable();
        Game.playerGone = new bool[6];
        Game.folded = new bool[6];
        Game.dealerIndex = 1;
        // With the dealer on seat 1, the blinds fall on 2 and 3. Before the flop seat 4 acts
        // first; after it, seat 2 does.
        Assert.Equal(4, Game.whoGoesFirst(0));
        Assert.Equal(2, Game.whoGoesFirst(1));

        // Heads-up, the dealer posts the small blind and acts first before the flop, last after it.
        for (int seat = 1; seat <= 4; seat++) Game.opponents[seat - 1].SetStack(0);
        Game.dealerIndex = 4;  // the new hand moves the button to the next seat in play: seat 5
        Harness.Tap("New Hand");
        Assert.True(RunUntil(() => Game.investmentInStage.Length > 0 && Game.investmentInStage[0] == 10 && Game.dealerIndex == 5, 5));
        Assert.Equal(2, Game.numActivePlayers());
        // Seat 5, the dealer, posted the small blind of 5 and the player the big blind of 10.
        Assert.Equal(5, Game.investmentInStage[5]);
        Assert.Equal(5, Game.whoGoesFirst(0));
        Assert.Equal(0, Game.whoGoesFirst(1));
    }

    [Fact]
    public void ARaiseMustBeatTheLastOneUnlessItPutsInTheBiggestStackLeft()
    {
        OpenTable();
        Game.NewHand();
        // A pot of 15 means the blinds of 5 and 10 are posted.
        Assert.True(RunUntil(() => Game.investmentInStage.Length > 0 && Game.currentPot == 15, 5));
        Game.newStage();
        Game.playerGone = new bool[6];
        Game.folded = new bool[6];
        Game.stacks = new[] { 500, 500, 120, 300, 80, 500 };
        Game.lastRaiseAmount = 100;
        // With the last raise at 100 and stacks of up to 500 still in play, both raises are
        // refused.
        Assert.False(Game.raise(1, 1, 100));
        Assert.False(Game.raise(1, 1, 50));
        Game.stacks = new[] { 70, 60, 120, 30, 80, 40 };
        // A raise that is too short is still accepted, but it leaves the last raise amount at 100
        // while the call level becomes 80.
        Assert.True(Game.raise(1, 2, 80));  // all the other stacks are smaller: 80 is the most anyone can call
        Assert.Equal(100, Game.lastRaiseAmount);
        Assert.Equal(80, Game.callLevel);
        // A raise of 150 beats the last one, so it becomes the new last raise amount.
        Assert.True(Game.raise(1, 4, 150));
        Assert.Equal(150, Game.lastRaiseAmount);
    }

    [Fact]
    public void TheFilterTakesWeakHandsOutOfPreflopButNotStrongOnesOrLaterStages()
    {
        OpenTable();
        int filter = AppConfig.aiAndFilter;
        // The value is saved above and put back in finally, because AppConfig is shared by every
        // test.
        AppConfig.aiAndFilter = 3;  // always filter
        try
        {
            Game.playerGone = new bool[6];
            Game.folded = new bool[6];
            // With the dealer on seat 0, seat 1 is the small blind, seat 2 the big blind and seat
            // 3 first to act. The empty board stands for the preflop stage.
            Game.dealerIndex = 0;
            Game.publicCards = new int[5];
            void Hold(int seat, string a, string b) { Game.holeCards[seat, 0] = Deck.encodeCard(a); Game.holeCards[seat, 1] = Deck.encodeCard(b); }

            Hold(3, "7c", "2d");  // first to act: four players after it
            var signal = new double[] { 0.5, 0.2 };
            Game.filterBotSignal(3, 0, signal);
            // A weak hand has both signals set to -1.
            Assert.Equal(new[] { -1.0, -1.0 }, signal);

            Hold(3, "Ac", "Ad");
            signal = new double[] { 0.5, 0.2 };
            Game.filterBotSignal(3, 0, signal);
            // Aces pass with the signal unchanged.
            Assert.Equal(new[] { 0.5, 0.2 }, signal);

            Hold(1, "7c", "2d");  // the small blind, one player after it, is held to king-eight suited
            signal = new double[] { 0.5, 0.2 };
            Game.filterBotSignal(1, 0, signal);
            Assert.Equal(-1.0, signal[0]);

            signal = new double[] { 0.5, 0.2 };
            // Stage 1 is past preflop, so the same hand is not filtered.
            Game.filterBotSignal(3, 1, signal);
            Assert.Equal(0.5, signal[0]);

            // With the filter off, seven-deuce keeps its signal.
            AppConfig.aiAndFilter = 0;
            Hold(3, "7c", "2d");
            signal = new double[] { 0.5, 0.2 };
            Game.filterBotSignal(3, 0, signal);
            Assert.Equal(0.5, signal[0]);
        }
        finally { AppConfig.aiAndFilter = filter; }
    }
}
