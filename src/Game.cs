using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using TMPro;

public class Game : MonoBehaviour {

	public static float FOLD_DELAY = 0.5f;
	public static float TURN_DELAY = 0.5f;
	public static float SHORT_DELAY = 0.5f;

	private static PopulationNN pop = null;

	public static bool raiseDisabled = false;
	public static bool foldDisabled = false;

	public static int tableNum = 2;
	public static int smallBlind = 10;
	public static int bigBlind = 20;
	private static int baseSmallBlind = 10;
	private static int baseBigBlind = 20;
	public static int MAX_PLAYERS = 6;

	private static long lastTableOpenTime = 0;
	private static long lastBlindResetTime = 0;

	//main game object
	public static Game singleton;

	public GameObject check;
	public GameObject actionButton;
	public GameObject canvasOverlay;
	public GameBoard gameBoard;
	public GameObject newHandButton;
	public GameObject fastFowardButton;
	public GameObject tapToStart;
	public GameObject foldButton;
	public GameObject raiseButton;
	public GameObject leaveTableButton;
	public TextMeshProUGUI leaveTableText;

	//player
	public Player player;

	//opponents
	public Opponent[] opponents;

	//opponent names
	public TextMeshProUGUI[] opponentNames;

	//game stage 0 = pre-flop , 1 = flop , 2 = turn , 3 = river
	private const int PRE_FLOP = 0;
	private const int FLOP = 1;
	private const int TURN = 2;
	private const int RIVER = 3;

	public static bool actionReady = true;

	//dealer index in this.players
	public int dealerIndex;

	//library of player stack sizes
	public int[] stacks;

	//library to track how much each player has invested on each stage of play
	public int[] investmentInStage;

	//library to track how much each player has invested over all stages of play
	public int[] investmentInHand;

	//library to track if each player has had a turn in a given stage of play
	public bool[] acted;

	//given a stage level, this is the amount any player who is not folded must put to continue
	//into the next stage of play
	public int callLevel;

	//library to track who is in hand (true) and who has folded (false)
	public bool[] folded = new bool[6];

	//clubs starts with 2, spades with 15, diamonds 28 and hearts 41
	public int[] publicCards = new int[5];

	public int[,] holeCards = new int[6, 2];

	//library to track if players are not seated
	public bool[] playerGone = new bool[6];

	public static bool playingOnline = false;

	//amount of current pot
	public int currentPot;

	//amount of the last raise
	public int lastRaiseAmount;

	//a deck of cards
	private Deck deck;
		
	//number of players active after raiser when last raise was made
	private int playersAfterRaiserWhenRaiseMade;

	//amount each player raised in preflop stage
	private double[] amountRaised;

	//amount each player called in preflop stage
	private double[] amountCalled;

	//determinePlayerAction stage
	private int determineActionsStage;

	//determinePlayerAction position
	public int determineActionsN;

	public static object turnLock = new object();
	public static int playerFoldedCount = 0;

	private bool flopDealt;
	private bool turnDealt;
	private bool riverDealt;
	private bool showdownSeen;

	public CustomAnimator dummyAnimator;

	private bool isRaising;

	private bool fastForwarding;

	public bool autoStartDisabled;

	private int heroChipsAtHandStart;

	//prevent chip showing up twice in showdown
	private Dictionary<GameObject, string> removedChips;

	//if true, game is waiting for user to tap to continue
	private bool waitingToContinue;

	//true if player won the hand
	private bool playerJustWon;

	//if true, the pot being awarded is a side pot
	private bool isSubpot;

	//if true, ai decisions for hand have been saved
	private bool aiSaved;

	//if true, chips have been collected for solo winner
	private bool chipsCollectedForSoloWinner;

	//if true, hand has been played
	private bool handPlayed;

	//if true, hand is now over
	private bool handOver;

	//generate random numbers
	public static CryptoUtil random = new CryptoUtil();

	//if true, play hand automatically
	public static bool autoPlayForTesting = false;

	private int crossPromoCount;

	private int blindIncreases;

	//index of the player who won last hand, -1 if the pot was split
	public static int lastWinner = 0;

	private bool newHandBeingStarted;

	//number of chips on the table that are not the heroes chips
	private int nonHeroChipsOnTable;

	public static string playerPreflopActions = "";

	//each opponent seat is mapped to an AI profile that skews its decisions
	public int[] aiOpponentIndexHash = new int[5];

	public GameObject grandmasIntro, cardRevealAlert;

	public void TestResult(string s) {
		Util.Log("RESULT #" + s + "#");
	}

	public void Start() {
		if(this != null) {
			singleton = this;
		}

		// The first dealer is a random seat in 0 to 5, and it moves on at each new hand.
		dealerIndex = (int)((random.nextDouble()) * MAX_PLAYERS);
		dummyAnimator = gameObject.AddComponent<CustomAnimator>();

		if(Game.pop == null) {
			Game.pop = PopulationNN.loadFromBytes(Util.LoadResourceBytes("population_10_best"));
		}

		deck = new Deck();

		UseUserPrefs();

		// Short delays are used when playing online or when the animation preference is 0.
		if(playingOnline || PlayerPrefs.GetInt("prefs_animation") == 0) {
			FOLD_DELAY = 0.5f;
			TURN_DELAY = 0.5f;
			SHORT_DELAY = 0.5f;
		} else {
			FOLD_DELAY = 1.0f;
			TURN_DELAY = 1.5f;
			SHORT_DELAY = 0.5f;
		}

		if(AppConfig.grandmaUsesCookies > 0 && tableNum == 0 && Util.VariableSeenFirstTime("grandmas intro5")) {
			Util.Log("SHOWING GRANDMAS INTRO");
			grandmasIntro.SetActive(true);
			return;
		}
	}

	//losers get to see the opponents hands
	public void RevealOpponentHands() {

		//if player lost the hand, we allow them session based options to watch the showing
		if(AppConfig.grandmaUsesCookies == 2 && tableNum == 0 && folded[0] && Util.VariableSeenFirstTime("grandmas card reveal")) {
			cardRevealAlert.SetActive(true);
		}

		// Cards are revealed clockwise from the seat after the dealer, for opponents still in the
		// hand.
		int n = dealerIndex + 1;
		for(int i = 0;i < 6;i++) {
			int j = (n + i) % Game.MAX_PLAYERS;

			if(playerGone[j]) {
				continue;
			}
			if(folded[j]) {
				continue;
			}
			int[] cs = new int[2];
			cs[0] = holeCards[j, 0];
			cs[1] = holeCards[j, 1];
			if(j == 0) {
				continue;
			}

			gameBoard.opponents[j - 1].ShowHand(cs[0], cs[1]);
		}
	}

	//move play past the hero once the hero has folded
	public void Update() {
		lock(turnLock) {
			// The hero has folded but the turn pointer still rests on seat 0. Once this has been
			// seen for 10 frames, play moves on to the next active seat, so the hand cannot stall
			// waiting for a hero action that will never come.
			if(determineActionsN == 0 && folded != null && folded.Length > 0 && folded[0]) {
				Game.playerFoldedCount++;

				//if the player has had their action for >= 10 checks, forget the action
				if(Game.playerFoldedCount >= 10) {
					Util.Log("HERO JUST FOLDED");
					determineActionsN = nextActivePlayer(determineActionsN);
					Util.Log("NEXT ACTIVE PLAYER: " + determineActionsN);
					this.dummyAnimator.AddDelay(SHORT_DELAY);
					this.dummyAnimator.AddEndMethod(new CustomAnimation.StartEndMethod(determinePlayerAction));
					Game.playerFoldedCount = 0;
				}
			}
		}
	}

	public int numActivePlayers() {
		int n = 0;
		for(int i = 0;i < 6;i++) {
			if(playerGone[i]) {
				continue;
			}
			n++;
		}
		return n;
	}

	//determine which player goes first
	public int whoGoesFirst(int stage) {
		lock(turnLock) {
			int n = numActivePlayers();
			
			int firstPlayer = dealerIndex;
			if(stage == PRE_FLOP) {
				if(n >= 3) {
					for(int i = 0;i < 3;i++) {
						firstPlayer = nextActivePlayer(firstPlayer);
					}
				}
			} else {
				firstPlayer = nextActivePlayer(firstPlayer);
			}

			return firstPlayer;
		}
	}

	//determine if betting has completed in a stage of play
	public bool isStageDone() {

		// A stage is done when every player who is in the hand and not all-in has acted and has
		// matched callLevel, or when only one player remains unfolded.
		bool checkerPlayer = true;
		bool callPlayer = true;
		int raisePlayers = 0;
		int actPlayers = 0;
		int numActive = numActivePlayers();
		int numUnfolded = 0;

		int i;
		for(i = 0;i < Game.MAX_PLAYERS;++i) {
			if(!folded[i] && !playerGone[i] && !acted[i] && stacks[i] != 0)
				checkerPlayer = false;

			//count the number of players that have acted
            if (!folded[i] && !playerGone[i] && acted[i]) {
                numUnfolded++;
            }

			//count the number of players that have acted and have run all-in
			if(!folded[i] && !playerGone[i] && acted[i] && stacks[i] == 0) {
				actPlayers++;
			}

			if(!folded[i] && !playerGone[i] && investmentInStage[i] != callLevel && stacks[i] != 0)
				callPlayer = false;

			if(!folded[i] && !playerGone[i] && stacks[i] != 0)
				raisePlayers++;

			if(folded[i] && !playerGone[i])
				numActive--;
		}

		//true if no bet stage has had an action
		if(numUnfolded == 0 && raisePlayers == 1) {
			return true;
		}

		return (checkerPlayer && callPlayer) || numActive == 1;
	}

	//returns the number of players that haven't folded
	public int numInHand() {

		int n = numActivePlayers();

        for (int i = 0; i < Game.MAX_PLAYERS; i++) {
            if (playerGone[i]) {
                continue;
            }
            if (folded[i]) {
                n--;
            }
        }

		return n;
	}

	public int numPlayersAfterPlayer(int stage, int playerIndex) {

		int firstPlayer = whoGoesFirst(stage);
		
		int d = 0;		
		int i;
		for(i = 0;i < Game.MAX_PLAYERS;i++) {
			int j = (firstPlayer + i) % Game.MAX_PLAYERS;
			if(!playerGone[j] && !folded[j]) {
				d++;
			}
			if(j == playerIndex) {
				break;
			}
		}
		// Counts the unfolded players from the first actor up to and including playerIndex.
		// Subtracting that from those still in the hand gives how many act after this player.
		return this.numInHand() - d;
	}
	
	//build inputs to the AI
	public double[] buildInputs(int n, int stage) {
		double[] arr = new double[10];

		int[] location = {holeCards[n, 0],holeCards[n, 1]};

		double total = numActivePlayers();

		Util.Log("NUM ACTIVE PLAYERS: " + total);

		Pair<double,double> o = Statistics.determineOdds(location, publicCards, 1);

		arr[0] = o.x;
		
		arr[1] = (o.y / 2);

		// The network inputs are fractions. Share of seated players still in the hand; cost to
		// call relative to pot; pot over 50 big blinds per seat; position; seat count over 6;
		// stage over 3.
		arr[2] = (this.numInHand() * 1.0) / total;

		double callAmount = this.callLevel - this.investmentInStage[n];
		// The pot is at least the blinds whenever this runs, so the divisor is not zero.
		double odds = callAmount / this.currentPot;
		arr[3] = odds;

		//the pot is scaled by 50 big blinds per active player
		int avgBet = 50 * bigBlind;

		arr[4] = (this.currentPot * 1.0) / ((total * avgBet));

		//how many players act after this player
		arr[5] = (this.numPlayersAfterPlayer(stage, n) * 1.0) / total;

		//how many players were left to act after the last raiser
		double pPlayersAfterRaiserWhenRaiseMade = (this.playersAfterRaiserWhenRaiseMade * 1.0) / total;
		arr[6] = pPlayersAfterRaiserWhenRaiseMade;

		//how many players are seated at the table
		double totalPlayers = total / 6.0;
		arr[7] = totalPlayers;

		//what stage of play the hand is at
		arr[8] = (stage * 1.0) / 3.0;

		//what portion of a players actions were raises, rather than calls
		arr[9] = 0.5;
		// With no raises or calls recorded, the aggression input stays neutral at 0.5.
		if(this.amountRaised[n] + this.amountCalled[n] != 0) {
			arr[9] = ((this.amountRaised[n] * 1.0) / (this.amountRaised[n] + this.amountCalled[n]));
		}

		return arr;
	}

	public bool raise(int stage, int playerIndex, int raiseAmount) {

        //a bet is only valid if
        //1.) it is > last raise amount
        //2.) or it is the max amount left at the table other than the players stack
        int maxStackLeftAtTable = 0;
        for (int j = 0; j < 6; j++) {
            // Finds the largest stack among the other unfolded seated players. A raise that
            // exactly equals it counts as valid even when it is not above the last raise.
            if (this.folded[j] || this.playerGone[j] || j == playerIndex || this.stacks[j] <= maxStackLeftAtTable) {
                continue;
            }
            maxStackLeftAtTable = this.stacks[j];
        }
        if (raiseAmount <= this.lastRaiseAmount && raiseAmount != maxStackLeftAtTable) {
            return false;
        }

		
		Util.Log("RAISING");
		if (raiseAmount >= this.lastRaiseAmount) {
			this.lastRaiseAmount = raiseAmount;
		}

		// The chips to put in are the call amount plus the raise, capped at the stack. Example:
		// callLevel 40, already in 20, raise 60 puts in 20 + 60 = 80.
		int ii = (this.callLevel - this.investmentInStage[playerIndex]) + raiseAmount;
		if(ii > this.stacks[playerIndex]) {
			ii = this.stacks[playerIndex];
		}

		this.playersAfterRaiserWhenRaiseMade = this.numPlayersAfterPlayer(stage, playerIndex);
		
		this.amountRaised[playerIndex] += raiseAmount;

		if(this.callLevel == 0) {
			this.invest(playerIndex, ii, "BET");
		} else {
			this.invest(playerIndex, ii, "RAISE");
		}
        return true;
	}

	public void takeAction(int stage, int playerIndex, double[] signals, bool isPlayer, bool heroFold, bool heroCall, bool heroCheck, int heroRaise) {

		//opponents get their profile's skew applied before deciding
		if(playerIndex != 0) {

			float[] ss = Opponents.aiSkew(aiOpponentIndexHash[playerIndex - 1]);

			// The profile skew shifts both signals. With probability ss[2] each signal also gets
			// 0.4 more, which pushes the bot toward continuing and raising.
			signals[0] += ss[0];
			signals[1] += ss[1];
			if(CryptoUtil.random() < ss[2]) {
				signals[0] += 0.4f;
				signals[1] += 0.4f;
			}

			Util.Log("SKEW: " + (int)(ss[0] * 100) + " " + (int)(ss[1] * 100) + " " + (int)(ss[2] * 100) + "%");
		}

		// Signal 0 at or below zero means fold. When not folding, signal 1 decides between call
		// (at or below zero) and raise.
		bool fold = signals[0] <= 0;
		bool call = ! fold && signals[1] <= 0;
		bool raise = !fold && signals[1] > 0;
		bool check = false;

		//if the action is the player, check on the value of the action index
		//override the predicted action
		if(isPlayer) {

			fold = heroFold;
			call = heroCall;
			check = heroCheck;
			if(heroRaise != 0) {
				raise = true;
			}

		}


		//cant check or call if no outstanding investment exists
		double diffBetweenCallLevelAndInStage = callLevel - investmentInStage[playerIndex];

		// With nothing owed, a fold or call becomes a check, so no player ever folds for free.
		if(diffBetweenCallLevelAndInStage == 0 && (fold || call)) {
			check = true;
			call = false;
			fold = false;
		}

		//fold
		if(fold) {
			
			//mark as a folder
			folded[playerIndex] = true;
			
			if(playerIndex != 0) {

				//show opponent folding cards
				gameBoard.opponents[playerIndex - 1].FoldHand();
				dummyAnimator.AddSound("fold_opponent");
			} else {

				//show player folding
				gameBoard.player.ShowActionMessage("FOLD");
				
			}

			dummyAnimator.AddDelay(Game.FOLD_DELAY);
			dummyAnimator.AddEndMethod(new CustomAnimation.StartEndMethod(this.determinePlayerAction));
		}
		
		//raise
		if(raise) {
			double raiseAmount = 0;
			if(isPlayer) {
				raiseAmount = heroRaise;
			} else {
				// An AI raise is the pot times its raise signal, at least one big blind, then
				// rounded up to a multiple of the small blind. Example: pot 130, signal 0.3 gives
				// 39, which rounds up to 40 with small blind 10.
				raiseAmount = this.currentPot * signals[1];
				if(raiseAmount < bigBlind) {
					raiseAmount = bigBlind;
				}
				raiseAmount = ((int)(raiseAmount / (baseSmallBlind) + 0.999f)) * baseSmallBlind;
			}

			//check too low raises, in the case they are too low, call or check after all.
			bool raiseResult = this.raise(stage, playerIndex, (int)raiseAmount);
			// A rejected raise falls through to the call branch below, so the actor calls or
			// checks rather than losing the turn.
			if (!raiseResult) {
				call = true;
			} else {
				if (!this.nextPlayerIsHero()) {
					dummyAnimator.AddDelay(Game.TURN_DELAY);
				} else {
					dummyAnimator.AddDelay(Game.SHORT_DELAY);
				}
				dummyAnimator.AddEndMethod(new CustomAnimation.StartEndMethod(this.determinePlayerAction));
			}
		}
		
		//call
		if(call) {
			//sometimes in all-in situations, check is the only call action
			if(diffBetweenCallLevelAndInStage == 0) {
				check = true;
			} else {

				this.invest(playerIndex, callLevel - this.investmentInStage[playerIndex], "CALL");
				
				this.amountCalled[playerIndex] += diffBetweenCallLevelAndInStage;
				
				if(!this.nextPlayerIsHero()) {
					dummyAnimator.AddDelay(Game.TURN_DELAY);
				} else {
					dummyAnimator.AddDelay(Game.SHORT_DELAY);
				}
				dummyAnimator.AddEndMethod(new CustomAnimation.StartEndMethod(this.determinePlayerAction));
			}
		}
		
		//check
		if(check) {

			if(playerIndex != 0) {
				dummyAnimator.AddSound("check_opponent");
				gameBoard.opponents[playerIndex - 1].ShowActionMessage("CHECK", true);
			} else {
				dummyAnimator.AddSound("check_hero");
			}

			if(!this.nextPlayerIsHero()) {
				dummyAnimator.AddDelay(Game.TURN_DELAY);
			} else {
				dummyAnimator.AddDelay(Game.SHORT_DELAY);	
			}
			dummyAnimator.AddEndMethod(new CustomAnimation.StartEndMethod(this.determinePlayerAction));
		}
		
		//mark who has acted, used by this.isStageDone()
		this.acted[playerIndex] = true;
	}

	public void DealHoleCards() {

		for(int i = 0;i < Game.MAX_PLAYERS;++i) {
			holeCards[i, 0] = deck.removeRandomCard();
			holeCards[i, 1] = deck.removeRandomCard();
		}

		if(Game.autoPlayForTesting) {
			holeCards[0, 0] = Deck.encodeCard("As");
			holeCards[0, 1] = Deck.encodeCard("Ac");
			for(int i = 1;i < 6;i++) {
				holeCards[i, 0] = Deck.encodeCard("Ks");
				holeCards[i, 1] = Deck.encodeCard("Kc");
			}			
		}

		int j = (this.dealerIndex + 1) % Game.MAX_PLAYERS;

		for(int k = 0;k < 2;k++) {
			for(int i = 0;i < Game.MAX_PLAYERS;++i) {
				int l = (j + i) % MAX_PLAYERS;
				if(playerGone[l]) {
					continue;
				}
				GameBoard.cardAnimator.DealCard((5 + l * 2) + k, holeCards[l, k]);
			}
		}

		
		if(playingOnline || PlayerPrefs.GetInt("prefs_animation") == 0) {
			GameBoard.cardAnimator.AddDelay(1.0f);
		}
	}

	public void dealFlopDone(string args) {
		determineActions(Game.FLOP);
	}

	public void dealFlop() {

		Util.Log("DEALING FLOP");
		publicCards[0] = deck.removeRandomCard();
		Util.Log("DEALING FLOP 1a");
		publicCards[1] = deck.removeRandomCard();
		Util.Log("DEALING FLOP 1b");
		publicCards[2] = deck.removeRandomCard();
		Util.Log("DEALING FLOP 1c");

		if(Game.autoPlayForTesting) {
			publicCards[0] = Deck.encodeCard("Ah");
			publicCards[1] = Deck.encodeCard("Ad");
			publicCards[2] = Deck.encodeCard("Kh");
		}

		GameBoard.cardAnimator.DealCard(0, publicCards[0]);
		Util.Log("DEALING FLOP 2a");

		GameBoard.cardAnimator.DealCard(1, publicCards[1]);
		Util.Log("DEALING FLOP 2b");

		GameBoard.cardAnimator.DealCard(2, publicCards[2]);
		Util.Log("DEALING FLOP 2c");

		GameBoard.cardAnimator.AddDelay(1.0f);
		GameBoard.cardAnimator.AddEndMethod(new CustomAnimation.StartEndMethod(this.dealFlopDone));

		Util.Log("DEALING FLOP 3");
	}
	

	public void dealTurnDone(string args) {
		determineActions(Game.TURN);
	}

	public void dealTurn() {

		publicCards[3] = deck.removeRandomCard();
		GameBoard.cardAnimator.DealCard(3, publicCards[3]);

		GameBoard.cardAnimator.AddDelay(1.0f);
		GameBoard.cardAnimator.AddEndMethod(new CustomAnimation.StartEndMethod(this.dealTurnDone));
	}

	public void dealRiverDone(string args) {
		determineActions(Game.RIVER);
	}

	public void dealRiver() {

		publicCards[4] = deck.removeRandomCard();
		GameBoard.cardAnimator.DealCard(4, publicCards[4]);
		
		GameBoard.cardAnimator.AddDelay(1.0f);
		GameBoard.cardAnimator.AddEndMethod(new CustomAnimation.StartEndMethod(this.dealRiverDone));
	}

	public IEnumerator AutoStartNewHand() {
		yield return new WaitForSeconds(2.0f);
		this.NewHand();
	}

	public void EnableTapToStart(string args) {
		EnableTapToStart();
	}

	public void EnableTapToStart() {
		handOver = true;
		PlayerStats.UpdateStats(Game.playerPreflopActions);
		Util.Log("PLAYER JUST WON: " + playerJustWon);
		if(playerJustWon && Networking.username != null) {
			Util.Log("PLAYER WON FROM OTHERS: " + nonHeroChipsOnTable);
			PlayerStats.AddToLeaguePoints(nonHeroChipsOnTable);
		}

		//exit game for hero
		if(!playerJustWon && Player.chipsInStack < baseBigBlind) {
            leaveTableButton.gameObject.SetActive(true);
            leaveTableText.gameObject.SetActive(true);
            leaveTableText.text = "You've lost.\nTap anywhere to leave the table.";
            canvasOverlay.gameObject.SetActive(false);
            AppConfig.LogEvent("player_loses");
		    return;
		}

		bool playerWins = true;
		for(int i = 0;i < 5;i++) {
            if (!playerGone[1 + i]) {
                playerWins = false;
                break;
            }
        }
		//all opponents are gone, the hero wins
        if (playerWins) {
            leaveTableButton.gameObject.SetActive(true);
			leaveTableText.gameObject.SetActive(true);
            leaveTableText.text = "You win!\nTap anywhere to leave the table.";
            canvasOverlay.gameObject.SetActive(false);
            AppConfig.LogEvent("player_wins");
            return;
        }
        
		// During fast-forward, a hand decided without a showdown starts the next hand
		// automatically, once.
		if(!this.showdownSeen && this.fastForwarding) {
			if(autoStartDisabled) {
				return;
			}
			autoStartDisabled = true;
			StartCoroutine(AutoStartNewHand());
			return;
		}

		newHandButton.gameObject.SetActive(true);
		Util.SetAlpha(tapToStart.gameObject, 0.49019608f);
		canvasOverlay.gameObject.SetActive(false);

		waitingToContinue = true;
	}

	public void crossPromo() {

		Application.OpenURL("market://details?id=" + "tormedex.android.Poker");
	}

	/// <summary>
	/// Works on a copy of investmentInHand and repeats the side-pot peeling, at most 10 layers. It
	/// records the winner set of each layer as a string of seat digits and returns true only if
	/// every layer has the same set. The live arrays are left unchanged for DetermineWinner.
	/// </summary>
	public bool WinnersDontChange() {

		List<string> winnerSets = new List<string>();
		int[] invHand = new int[Game.MAX_PLAYERS];
		for(int i = 0;i < Game.MAX_PLAYERS;++i) {
			invHand[i] = investmentInHand[i];
		}

		//peel off the side pots, at most 10 levels
		for(int infLev = 0;infLev < 10;infLev++) {

			int smallestInv = 99999999;
			for(int i = 0;i < Game.MAX_PLAYERS;++i) {
				if(Game.singleton.playerGone[i]) {
					continue;
				}
				if(Game.singleton.folded[i]) {
					continue;
				}
				if(invHand[i] <= 0) {
					continue;
				}
				
				if(invHand[i] < smallestInv) {
					smallestInv = invHand[i];
				}
			}
			
			int ch = 0;
			int chR = 0;
			
			bool[] playerCanWin = new bool[Game.MAX_PLAYERS];
			for(int i = 0;i < Game.MAX_PLAYERS;++i) {
				int pi = invHand[i];
				if(pi > smallestInv) {
					pi = smallestInv;
				}
				ch += pi;
				invHand[i] -= pi;
				if(pi > 0 && !Game.singleton.playerGone[i] && !Game.singleton.folded[i]) {
					playerCanWin[i] = true;
				}
				chR += invHand[i];
			}
			
			int r = -10000000;
			List<int> winners = new List<int>();
			
			for(int i = 0;i < Game.MAX_PLAYERS;++i) {
				if(!playerCanWin[i]) {
					continue;
				}
				int[] hole = {
					Game.singleton.holeCards[i, 0],
					Game.singleton.holeCards[i, 1],
				};
				int fr = HandRanking.findBestHandRank(hole, Game.singleton.publicCards);
				if(fr > r) {
					winners = new List<int>();
					winners.Add(i);
					r = fr;
				} else if(fr == r) {
					winners.Add(i);
				}
			}
			
			string s = "";
			for(int i = 0;i < winners.Count;++i) {
				s+= winners[i];
			}
			winnerSets.Add(s);
			
			
			// Stops as soon as nothing is left above the current layer. A table of 6 players has
			// far fewer than 10 distinct all-in levels.
			if(chR <= 0) {
				break;
			}
		}
		
		string firstWinners = winnerSets[0];
		for(int k = 1; k < winnerSets.Count;k++) {
			if(!firstWinners.Equals(winnerSets[k])) {
				return false;
			}
		}

		return true;

	}

	public void WinningCollectionDone(string args) {

		int t = 0;
		for(int j = 0;j < 6;j++) {
			if(j == 0) {
				t += Player.chipsInStack;
			} else {
				t += gameBoard.opponents[j - 1].chipsInStack;
			}	
		}

		// b is the number of seats the chosen opponent setting implies. The total chips at the
		// table should equal b times 50 big blinds of the starting blind. Any difference (rr) is
		// taken from, or given to, the single last winner, so rounding in stacks or pots cannot
		// create or destroy chips.
		int b = 6;
		if(PlayerPrefs.GetInt("prefs_opponents") == 1) {
			b = 2;
		}
		if(PlayerPrefs.GetInt("prefs_opponents") == 2) {
			b = 4;
		}
		// Example: 6 seats at baseBigBlind = 20 gives 6 * 20 * 50 = 6000 chips in total.
		int d = b * baseBigBlind * 50;

		int rr = t - d;
		if(rr != 0 && lastWinner != -1) {
			if(lastWinner == 0) {
				Player.singleton.SetStack(Player.chipsInStack - rr);
			} else {
				gameBoard.opponents[lastWinner - 1].SetStack(gameBoard.opponents[lastWinner - 1].chipsInStack - rr);
			}
		}

		EnableTapToStart();
		if(AppConfig.grandmaUsesCookies == 2 && tableNum == 0) {
			RevealOpponentHands();
		}
	}

	public void DetermineWinner(string args) {

		bool dontChange = this.WinnersDontChange();

		// The smallest investment among unfolded seated players sets the size of this pot layer.
		// Every player contributes up to that amount, so players who folded still feed the pot
		// they paid into.
		int smallestInv = 99999999;
		for(int i = 0;i < Game.MAX_PLAYERS;++i) {
			if(Game.singleton.playerGone[i]) {
				continue;
			}
			if(Game.singleton.folded[i]) {
				continue;
			}
			if(investmentInHand[i] <= 0) {
				continue;
			}
			
			if(investmentInHand[i] < smallestInv) {
				Util.Log("INVESTMENT IN HAND(" + i + "): " + investmentInHand[i]);
				smallestInv = investmentInHand[i];
			}
		}
			
		Util.Log("SMALLEST INVESTMENT: " + smallestInv);

		int ch = 0;
		int chR = 0;
		
		bool[] playerCanWin = new bool[Game.MAX_PLAYERS];
		for(int i = 0;i < Game.MAX_PLAYERS;++i) {
			int pi = investmentInHand[i];
			if(pi > smallestInv) {
				pi = smallestInv;
			}
			ch += pi;
			// This mutates investmentInHand, so each recursive call sees only what is left after
			// the pots already awarded.
			investmentInHand[i] -= pi;
			if(pi > 0 && !Game.singleton.playerGone[i] && !Game.singleton.folded[i]) {
				playerCanWin[i] = true;
			}
			chR += investmentInHand[i];
		}

		int r = -10000000;
		List<int> winners = new List<int>();
		
		for(int i = 0;i < Game.MAX_PLAYERS;++i) {

			Util.Log("Game.playerCanWin: " + i + "\t" + playerCanWin[i]);

			if(!playerCanWin[i]) {
				continue;
			}
			int[] hole = {
				Game.singleton.holeCards[i, 0],
				Game.singleton.holeCards[i, 1],
			};

			int fr = HandRanking.findBestHandRank(hole, Game.singleton.publicCards);
			Util.Log("\trank: " + HandRanking.getRankName(fr));

			if(fr > r) {
				winners = new List<int>();
				winners.Add(i);
				r = fr;
			} else if(fr == r) {
				winners.Add(i);
			}
		}


		// Best rank below the winning rank among players still in the pot. It stays at -100000
		// when no one else contests the pot, which selects the "takes the remaining" message.
		int secondBestRank = -100000;
		for(int i = 0;i < Game.MAX_PLAYERS;++i) {
			if(!playerCanWin[i]) {
				continue;
			}
			int[] hole = {
				Game.singleton.holeCards[i, 0],
				Game.singleton.holeCards[i, 1],
			};
			
			int fr = HandRanking.findBestHandRank(hole, Game.singleton.publicCards);
			if(fr > secondBestRank && fr < r) {
				secondBestRank = fr;
			}
		}

		//if the same players win every side pot, award everything at once
		if(dontChange) {
			// When every side pot has the same winner set, the remainder joins the main pot. With
			// chR at zero the chips are awarded in one pass and there is no recursive side-pot
			// round.
			ch += chR;
			chR = 0;
		}

		bool remaining = chR > 0;
		Util.Log("REMAINING: " + chR + " " + remaining);
		
		

		List<GameObject> chips = GameBoard.ReturnAllPushChipsAndClear(!remaining);
		chips.AddRange(GameBoard.chipsInPot);

		//remove any chips that are already being displayed
		List<GameObject> chipList = new List<GameObject>();
		for(int i = 0;i < chips.Count;i++) {
			GameObject go = chips[i];
			string ss;
			if(!removedChips.TryGetValue(go, out ss)) {
				chipList.Add(go);
			}
		}
		chips = chipList;

		//remove the chips until the remaining amount is reached
		//this happens when there is a lagging bet and the
		//hand resolves in favor of hero without him having
		//to call
		chipList = new List<GameObject>();
		if(remaining) {
			for(int i = 0;i < chips.Count;i++) {
				GameObject go = chips[i];

				int chipCount = StringUtils.toInt(go.name, 0);
				int chipValue = GameBoard.chipValues[chipCount];
				// Walks the chip objects, keeping those whose value fits inside the remaining
				// side-pot amount. The rest are recorded in removedChips and awarded now, so they
				// are not shown again in the next side pot.
				if(chipValue < chR) {
					chR -= chipValue;
				} else {
					removedChips.Add(go, "1");
					chipList.Add(go);
				}
			}
		} else {
			chipList = chips;
		}
		chips = chipList;

		

		// Integer division, so on a split any remainder is left out of the amount shown: 101 chips
		// between 2 winners shows 50 each.
		int amountEach = ch / winners.Count;
		Util.Log("AMOUNT TO PUSH: " + amountEach);
		if(winners.Count > 1) {
			Util.Log("MORE THAN ONE WINNER");

			string strW = "";
			for(int i = 0;i < winners.Count;i++) {
				Util.Log("CHECKING WINNER: " + i);

				int winner = winners[i];

				//if hero is any player, he actually wins
				if(winner == 0) {
					playerJustWon = true;
				}
				
				string sW;
				if(winner != 0) {
					sW = Game.singleton.opponentNames[winner - 1].text;
				} else {
					sW = "you";
					if(i == 0) {
						sW = "You";
					}
				}

				if(i != 0) {
					strW += " and " + sW;
				} else {
					strW = sW;
				}
			}
			Util.Log("MORE THAN ONE WINNER 2");

			string dd = "chip";
			if(AppConfig.grandmaUsesCookies > 0 && tableNum == 0) {
				dd = "cent";
			}

			string am = strW + " win " + amountEach + " " + dd + "s each with\n";
			am += HandRanking.getRankName(r);
			
			gameBoard.SetMessage(am);
			gameBoard.MoveDealerButton(-1);
			Util.SetAlpha(gameBoard.potText, 0);
		} else {
			Util.Log("NOT SPLIT");
			if(secondBestRank == -100000) {
				Util.Log("NOT SPLIT 1");
				string dd = "chip";
				if(AppConfig.grandmaUsesCookies > 0 && tableNum == 0) {
					dd = "cent";
				}

				string am = "You take the remaining " + amountEach + " " + dd + "s";
				int winner = 0;
				if(winners.Count > 0) {
					winner = winners[0];
				}
				Util.Log("NOT SPLIT 2");

				//if hero is any player, he actually wins
				if(winner == 0) {
					playerJustWon = true;
				}
				
				if(winner != 0) {
					am = Game.singleton.opponentNames[winner - 1].text + " takes the remaining " + amountEach + " " + dd + "s";
				}
				Util.Log("NOT SPLIT 3");
				gameBoard.SetMessage(am);
				gameBoard.MoveDealerButton(-1);
				Util.SetAlpha(gameBoard.potText, 0);
				Util.Log("NOT SPLIT 4");
			} else {
				Util.Log("BATTLE 1");
				string dd = "chip";
				if(AppConfig.grandmaUsesCookies > 0 && tableNum == 0) {
					dd = "cent";
				}

				string am = "You win " + amountEach + " " + dd + "s with" + "\n";
				if(isSubpot) {
					am = "You win " + amountEach + " " + dd + " subpot with" + "\n";
				}
				int winner = winners[0];
				Util.Log("BATTLE 2");

				//if hero is any player, he actually wins
				if(winner == 0) {
					playerJustWon = true;
				}
				
				if(winner != 0) {
					if(isSubpot) {
						am = Game.singleton.opponentNames[winner - 1].text + " wins " + amountEach + " " + dd + " subpot with\n";
					} else {
						am = Game.singleton.opponentNames[winner - 1].text + " wins " + amountEach + " " + dd + "s with\n";
					}
				}
				Util.Log("BATTLE 3");
				am += HandRanking.getRankName(r) + HandRanking.KickerString(r, secondBestRank);
				gameBoard.SetMessage(am);
				gameBoard.MoveDealerButton(-1);
				Util.SetAlpha(gameBoard.potText, 0);
				Util.Log("BATTLE 4");
			}
		}
		Util.Log("WINNERS COUNT: " + winners.Count);
		

		CustomAnimator collectAnimator = null;

		for(int i = 0;i < winners.Count;i++) {

			int winner = winners[i];
			Util.Log("WINNER: " + winner);

			if(winners.Count > 1) {

				List<GameObject> chipListWinner = new List<GameObject>();
				for(int j = 0;j < chips.Count;j++) {
					GameObject go = chips[j];
					// On a split, chips are dealt round-robin by list position, so winner i gets
					// every chip whose index mod the winner count equals i. Chip values are not
					// balanced between the winners.
					if(j % winners.Count == i) {
						chipListWinner.Add(go);
					}
				}

				collectAnimator = GameBoard.CollectChipsForWinner(chipListWinner, winner, amountEach);
				// -1 marks a split, so WinningCollectionDone skips its stack correction for this
				// pot.
				lastWinner = -1;

			} else {
				collectAnimator = GameBoard.CollectChipsForWinner(chips, winner, amountEach);
				lastWinner = winner;
			}

		}

		// While chips remain above the smallest all-in level, DetermineWinner runs again after the
		// animation on the reduced investmentInHand. Each run peels off one side pot.
		if(remaining) {
			this.isSubpot = true;
			collectAnimator.AddDelay(2.0f);
			collectAnimator.AddEndMethod(new CustomAnimation.StartEndMethod(this.DetermineWinner));
		} else {
			collectAnimator.AddDelay(0.1f);
			collectAnimator.AddEndMethod(new CustomAnimation.StartEndMethod(this.WinningCollectionDone));
		}
	}

	public string BuildActionKeyFromInputs(double[] inputs) {
		// Buckets win odds, pot odds and pot size to steps of 5 percent. Example: inputs[0] =
		// 0.637 gives 63.7 / 5 = 12, times 5 = 60.
		return tableNum + "_" + ((int)(inputs[0] * 100.0 / 5)) * 5 + "_" + 
			((int)(inputs[3] * 100.0 / 5)) * 5 + "_" + ((int)(inputs[4] * 100.0 / 5)) * 5 + "_" + ((int)(inputs[5] * 100.0)) + "_" + ((int)(inputs[8] * 100.0));
	}

	public IEnumerator TakeActionRoutine() {

		yield return new WaitForSeconds(0.1f);

		lock(turnLock) {

			if(determineActionsN != 0) {
				yield break;
			}
			actionButton.gameObject.SetActive(false);
			if(Game.actionReady == false) {
				yield break;
			}

			Util.Log("TAKE ACTION PRESSED");

			Game.raiseDisabled = true;
			Player.singleton.FadeRaiseButton();
			
			bool heroFold = false;
			bool heroCall = false;
			bool heroCheck = check.gameObject.activeSelf;
			int heroRaise = 0;
			// Pushing more than the call amount makes the difference a raise, and no check. Otherwise
			// a call is made unless the check control is showing.
			if(Player.amountToPush > (this.callLevel - this.investmentInStage[0])) {
				heroRaise = Player.amountToPush - (this.callLevel - this.investmentInStage[0]);
				heroCheck = false;
			} else {
				heroCall = !heroCheck;
			}

			//hero stat tracking
			if(determineActionsStage == 0) {
				if(heroCheck) {
					Game.playerPreflopActions += "0";
				} else if(Player.amountToPush > (this.callLevel - this.investmentInStage[0])) {
					Game.playerPreflopActions += "2";
				} else {
					Game.playerPreflopActions += "1";
				}
			}


			this.takeAction(determineActionsStage, 0, new double[2]{0,0}, true, heroFold, heroCall, heroCheck, heroRaise);	
			determineActionsN = nextActivePlayer(determineActionsN);
			
			if(check.gameObject.activeSelf) {
				CustomAnimation checkFade = new CustomAnimation(check, 0.5f);
				checkFade.alpha2 = 0;
				checkFade.async = true;
				Player.animator.AddAnimation(checkFade);

			}
			gameBoard.player.FadeActionTextImmediately();
		}
		
	}

	public void TakeAction() {

		if(player.raiseHelp.activeSelf) {
			return;
		}

		StartCoroutine(TakeActionRoutine());
	}
	
	public void AdjustPlayerUI() {
		Util.Log("SHOWING RAISE BUTTON");
		Player.singleton.ShowRaiseButton();

		check.gameObject.SetActive(false);
		this.actionButton.gameObject.SetActive(true);

		if(callLevel == investmentInStage[determineActionsN]) {
			Util.SetAlpha(check.gameObject, 1);
			check.gameObject.SetActive(true);
			gameBoard.player.ShowActionMessage("CHECK");
			return;
		}
		if(!this.isRaising) {
			int callDiff = callLevel - investmentInStage[determineActionsN];
			if(callDiff > stacks[0]) {
				callDiff = stacks[0];
			}
			Player.SetChips("CALL", callDiff, true);
		}
	}

	//filters weak pre-flop hands out of AI decisions, depending on AppConfig.aiAndFilter / 3

	//if 0, no filtering at all
	//if 1, filtering on all AIs that is consistent between games on a given table
	//if 2, filtering on random table AIs based on table

	//table 0: 0 AIs
	//table 1: 25% AIs
	//table 2: 50% AIs
	//table 3: 75% AIs
	//table 4+: 100% AIs
	public void filterBotSignal(int playerNum, int stage, double[] signal) {
		if(stage != PRE_FLOP) {
			return;
		}
		// Divided by 3, aiAndFilter picks the mode: 0 leaves signals alone, 1 always filters, 2
		// filters with a probability that grows with the table number.
		int aiSignalFilter = AppConfig.aiAndFilter / 3;
		if(aiSignalFilter == 0) {
			return;
		}

		bool filterOut = false;

		if(aiSignalFilter == 1) {
			//always filter out at all tables
			filterOut = true;

		} else if(aiSignalFilter == 2) {

			//filter out based on the table
			float pct = 0.0f;
			if(Game.tableNum == 0) {
				pct = 0.0f;}
			if(Game.tableNum == 1) {
				pct = 0.25f;}
			if(Game.tableNum == 2) {
				pct = 0.5f;}
			if(Game.tableNum == 3) {
				pct = 0.75f;}
			if(Game.tableNum >= 4) {
				pct = 1.0f;}
			filterOut = (CryptoUtil.random() <= pct);
		}

		if(!filterOut) {
			return;
		}

		int[] playerHands = {holeCards[playerNum, 0],holeCards[playerNum, 1]};
		Pair<double,double> o = Statistics.determineOdds(playerHands, publicCards, 1);

		double odds = o.x;

		int playersAfterPlayer = this.numPlayersAfterPlayer(stage, playerNum);

		//REMOVE THE EARLY AI
		if(playersAfterPlayer >= 4) {
			playerHands[0] = Deck.encodeCard("Ks");
			playerHands[1] = Deck.encodeCard("Js");
			o = Statistics.determineOdds(playerHands, publicCards, 1);
			if(odds < o.x) {
				if(signal[0] >= 0) {
					Util.Log("FILTERING OUT EARLY POSITION");
					signal[0] = signal[1] = -1;
				}
			}
			return;
		}

		//REMOVE THE MID AI
		if(playersAfterPlayer >= 2) {
			playerHands[0] = Deck.encodeCard("Qs");
			playerHands[1] = Deck.encodeCard("Jd");
			o = Statistics.determineOdds(playerHands, publicCards, 1);
			if(odds < o.x) {
				if(signal[0] >= 0) {
					Util.Log("FILTERING OUT MID POSITION");
					signal[0] = signal[1] = -1;
				}
			}
			return;
		}

		//REMOVE ANY TYPE OF LATE AI
		playerHands[0] = Deck.encodeCard("Ks");
		playerHands[1] = Deck.encodeCard("8s");
		o = Statistics.determineOdds(playerHands, publicCards, 1);
		if(odds < o.x) {
			if(signal[0] >= 0) {
				Util.Log("FILTERING OUT LATE POSITION");
				signal[0] = signal[1] = -1;
			}
		}

	}

	public void determinePlayerAction(string args) {

		lock(turnLock) {

			if(waitingToContinue) {
				return;
			}
			Util.Log("DETERMINE PLAYER ACTION: " + determineActionsN);
			//the stage is done, so move to the next stage
			if(this.isStageDone()) {

				// Chips are gathered between streets. On the river, or when one player is left,
				// they stay as push chips for the collection animation.
				if((this.determineActionsStage != Game.RIVER) && (this.numInHand() != 1)) {
					GameBoard.GatherChipsToPot();
				}

				//one player wins
				if(!chipsCollectedForSoloWinner && this.numInHand() == 1) {

					chipsCollectedForSoloWinner = true;

					//prevents lost fastforward attempts, due to custom animations
					fastFowardButton.gameObject.SetActive(false);
					Player.singleton.FadeFoldButton();
					foldDisabled = true;

					int winner = -1;
					for(int i = 0;i < 6;++i) {
						if(!this.playerGone[i] && !this.folded[i]) {
							winner = i;
						}
					}

					//if hero is any player, he actually wins
					if(winner == 0) {
						playerJustWon = true;
					}
					
					List<GameObject> chips = GameBoard.ReturnAllPushChipsAndClear(true);
					chips.AddRange(GameBoard.chipsInPot);
					
					Util.Log("NUMBER OF CHIPS: " + chips.Count);

					if(winner == 0) {
						Util.Log("PLAYER STACK: " + Player.chipsInStack + " " + this.currentPot);
					} else {
						Util.Log("PLAYER STACK: " + gameBoard.opponents[winner - 1].chipsInStack + " " + this.currentPot);
					}

					CustomAnimator collectAnimator = GameBoard.CollectChipsForWinner(chips, winner, this.currentPot);


					string wStr = "You take";
					if(winner != 0) {
						wStr = this.opponentNames[winner - 1].text + " takes";
					}

					string dd = "chip";
					if(AppConfig.grandmaUsesCookies > 0 && tableNum == 0) {
						dd = "cent";
					}

					gameBoard.SetMessage(wStr + " the " + this.currentPot + " " + dd + " pot");
					
					gameBoard.MoveDealerButton(-1);
					
					collectAnimator.AddDelay(0.1f);

					lastWinner = winner;
					collectAnimator.AddEndMethod(new CustomAnimation.StartEndMethod(this.WinningCollectionDone));
				}

				if(this.numInHand() > 1) {

					if((!this.flopDealt) && (this.determineActionsStage == Game.PRE_FLOP)) {
						this.flopDealt = true;
						this.newStage();
						this.dealFlop();
					}
					if((!this.turnDealt) && (this.determineActionsStage == Game.FLOP)) {
						this.turnDealt = true;
						this.newStage();
						this.dealTurn();
					}
					if((!this.riverDealt) && (this.determineActionsStage == Game.TURN)) {
						this.riverDealt = true;
						this.newStage();
						this.dealRiver();
					}
					if(!this.showdownSeen && (this.determineActionsStage == Game.RIVER)) {
						
						this.showdownSeen = true;
						//prevents lost fastforward attempts, due to custom animations
						fastFowardButton.gameObject.SetActive(false);
						Player.singleton.FadeFoldButton();
						foldDisabled = true;


						Util.Log("SHOWDOWN");

						int n = dealerIndex + 1;
						for(int i = 0;i < 6;i++) {
							int j = (n + i) % Game.MAX_PLAYERS;
							
							if(playerGone[j]) {
								continue;
							}
							if(folded[j]) {
								continue;
							}
							
							int[] cs = new int[2];
							cs[0] = holeCards[j, 0];
							cs[1] = holeCards[j, 1];
							if(j == 0) {
								continue;
							}

							gameBoard.opponents[j - 1].ShowHand(cs[0], cs[1]);
						}

						GameBoard.cardAnimator.AddDelay(0.25f);
						GameBoard.cardAnimator.AddEndMethod(new CustomAnimation.StartEndMethod(this.DetermineWinner));
					}
				}
				
				return;
			}

			//continue in the stage, taking action for the current actor
			if(this.determineActionsN == 0) {
				
				bool hideControlsAfter = true;
				if(!this.acted[0] || callLevel != investmentInStage[0]) {

					//taking the player action synchronously prevents the checks from happening too fast...
					if(stacks[0] != 0) {
						AdjustPlayerUI();
						hideControlsAfter = false;
					}
				}
				
				if(hideControlsAfter) {
					determineActionsN = nextActivePlayer(determineActionsN);
					dummyAnimator.AddDelay(Game.SHORT_DELAY);
					dummyAnimator.AddEndMethod(new CustomAnimation.StartEndMethod(this.determinePlayerAction));
				}

			} else {

				//so there is not a method in the dummy animator that shuts off the control panel
				//when control passes to an AI
				bool controlPassedToAI = false;

				if(!this.folded[determineActionsN] && stacks[determineActionsN] != 0) {

					if(!this.acted[determineActionsN] || callLevel != investmentInStage[determineActionsN]) {

						Util.Log("determinePlayerAction 1");
						double[] inputs = buildInputs(determineActionsN, determineActionsStage);
						
						double[] signals = pop.calculateGroupOutput(inputs);

						// On the river, with win odds above 0.9, the bot bets the pot. It always
						// does so when last to act, otherwise half the time.
						if(determineActionsStage == 3 && inputs[0] > 0.9f) {
							Util.Log("CHANCE ON RIVER: " + inputs[0]);
							if(numPlayersAfterPlayer(determineActionsStage, determineActionsN) == 0) {
								Util.Log("FORCING POT BET");
								signals[1] = 1;
							} else if(CryptoUtil.random() < 0.5f) {
								Util.Log("FORCING POT BET");
								signals[1] = 1;
							}          
						}

						float pfr = PlayerStats.PFR();

						if(determineActionsStage == 0) {
							
							Pair<double,double> o = Statistics.determineOdds(new int[]{
								Deck.encodeCard("Ts"),Deck.encodeCard("Td")
							}, publicCards, 1);
							if(o.x <= inputs[0] && signals[0] <= 0) {
								Util.Log("FORCING PRE-FLOP CALL WITH TENS+");
								signals[0] = 1;
							}

							if(playerPreflopActions.Contains("2") && !folded[0] && AppConfig.userAggressionAdjustment == 1) {
								// Aggression against a raising hero scales with the table,
								// reaching full strength at table 4. Example: table 2 with PFR 60
								// adds 0.25 * 0.5 = 0.125 to the fold signal.
								float tableRatio = ((float)tableNum) / ((float)4);
								if(tableRatio >= 1.0f) {
									tableRatio = 1.0f;
								}
								float adj = 0.0f;
								if(pfr > 80.0f) {
									adj = 0.325f;
								} else if(pfr > 50.0f) {
									adj = 0.25f;
								} else if(pfr > 30.0f) {
									adj = 0.125f;
								}
								adj *= tableRatio;
								Util.Log("ADJUSTMENT: " + pfr + "\t" + (adj));
								signals[0] += adj;
							}
						}

						string sf = Deck.fullCardName(holeCards[determineActionsN, 0]);
				    	string ss = Deck.fullCardName(holeCards[determineActionsN, 1]);

						
						Util.Log(determineActionsN + "(" + sf + " " + ss + ")" + "   SIGNAL: " + ((int)(signals[0] * 100)) + " " + ((int)(signals[1] * 100)));
						// Weak preflop hands are only filtered while the hero's PFR is under 30 or
						// the adjustment is off, so aggressive heroes face looser bots.
						if(pfr < 30.0f || AppConfig.userAggressionAdjustment == 0) {
							filterBotSignal(determineActionsN, determineActionsStage, signals);
						}

						this.takeAction(determineActionsStage, determineActionsN, signals, false, false, false, false, 0);						
						controlPassedToAI = true;
					}
				}
				determineActionsN = nextActivePlayer(determineActionsN);
				// When no AI acted, this turn adds no animation, so the loop is re-queued here to
				// keep the hand moving.
				if(!controlPassedToAI) {
					dummyAnimator.AddDelay(Game.SHORT_DELAY);
					dummyAnimator.AddEndMethod(new CustomAnimation.StartEndMethod(this.determinePlayerAction));
				}
			}
		}
	}

	//returns the next seated player who has not folded
	public int nextActivePlayer(int n) {
		n = (n + 1) % Game.MAX_PLAYERS;
		// Loops forever if every seat is folded or gone. Callers rely on at least one unfolded
		// seated player.
		while(folded[n] || playerGone[n]) {
			n = (n + 1) % Game.MAX_PLAYERS;
		}
		return n;
	}

	public bool nextPlayerIsHero() {
		return nextActivePlayer(determineActionsN) == 0;
	}

	public void determineActions(int stage) {
		this.determineActionsStage = stage;
		this.determineActionsN = whoGoesFirst(stage);
		this.determinePlayerAction(null);
	}

	//decorates players appropriately for a new game
	public void clearPlayerData() {
		Player.pushedChips = 0;
		Player.pushedChipsAndChipsToPush = 0;
		stacks = new int[Game.MAX_PLAYERS];
		stacks[0] = Player.chipsInStack;
		for(int j = 0;j < 5;j++) {			
			stacks[j + 1] = gameBoard.opponents[j].chipsInStack;
			gameBoard.opponents[j].pushChips = 0;
		}
		investmentInStage = new int[Game.MAX_PLAYERS];
		investmentInHand = new int[Game.MAX_PLAYERS];
		acted = new bool[Game.MAX_PLAYERS];
		folded = new bool[Game.MAX_PLAYERS];
		for(int k = 1;k < Game.MAX_PLAYERS;k++) {
			// Opponents with less than a starting big blind leave the table for good, since
			// playerGone is never reset here.
			if(stacks[k] < baseBigBlind) {
				playerGone[k] = true;
				gameBoard.opponents[k - 1].gameObject.SetActive(false);
			}
		}

	}

	public void newStage() {

		//number of players active after raiser when last raise was made
		playersAfterRaiserWhenRaiseMade = 0;

		//clear callLevel
		callLevel = 0;

		//clear betting flag records
		for(int i = 0;i < Game.MAX_PLAYERS;++i) {
			acted[i] = false;
		}

		//clear investment credits
		this.investmentInStage = new int[Game.MAX_PLAYERS];

		//last raise amount
		this.lastRaiseAmount = 0;
	}

	public void PushChips(int playerIndex, int amount, string message) {

		if(playerIndex == 0) {
			if(message.Equals("POST")) {
				Player.SetChips(message, amount, true);
				gameBoard.player.StartCoroutine(gameBoard.player.FadeMessage());			
			}
			gameBoard.player.PushChips(amount);
		} else {
			gameBoard.opponents[playerIndex - 1].PushChips(message, amount);
		}
	}

	public void invest(int playerIndex, int amount, string message) {

		// An all-in player adds nothing. Amounts beyond the stack are capped, so a short call puts
		// the player all-in.
		if(stacks[playerIndex] == 0) {
			return;
		}
		if(amount > stacks[playerIndex]) {
			amount = stacks[playerIndex];
		}

		this.PushChips(playerIndex, amount, message);
		
		//remove the amount from the players stack
		stacks[playerIndex] -= amount;

		//add the amount to the investment library
		investmentInStage[playerIndex] += amount;

		//adjust the invested per hand library.
		//this is used in game.determineWinner
		investmentInHand[playerIndex] += amount;


		if(playerIndex != 0) {
			nonHeroChipsOnTable += amount;
		}
		Util.Log("PLAYER " + playerIndex + " ADDED: " + amount + "    INVESTED: " + investmentInStage[playerIndex]);


		//if this investment is greater than the call level
		//adjust the call level to reflect that
		if(investmentInStage[playerIndex] > callLevel) {
			callLevel = investmentInStage[playerIndex];
			Util.Log("NEW CALL LEVEL: " + callLevel);
		}

		//adjust the pot
		currentPot += amount;
	}

	public void postBlinds() {
		int sbPlayer = dealerIndex + 1;
		// Heads-up, the dealer posts the small blind and the other player the big blind.
		if(numActivePlayers() == 2) {
			sbPlayer = dealerIndex;
		}
		bool firstBlind = false;
		int i;
		for(i = 0;i < Game.MAX_PLAYERS;++i) {
			// Blinds go to the first two seated players from sbPlayer onward, skipping empty
			// seats. The folded state is not checked, because it is reset at the start of a hand.
			if(!playerGone[(sbPlayer + i) % MAX_PLAYERS]) {
				if(!firstBlind) {
					this.invest((sbPlayer + i) % MAX_PLAYERS, Game.smallBlind, "POST");
					firstBlind = true;
				} else {
					this.invest((sbPlayer + i) % MAX_PLAYERS, Game.bigBlind, "POST");
					break;
				}
			}
		}
	}

	public void CardsDealtBeginPlay(string arg) {
		this.determineActions(0);
	}

	public void BlindsPosted(string arg) {
		this.DealHoleCards();

		GameBoard.cardAnimator.AddEndMethod(new CustomAnimation.StartEndMethod(CardsDealtBeginPlay));
	}

	//plays the current hand
	public void PlayHand() {
		handPlayed = true;

		//make all stacks sizes multiple of small blind
		for(int i = 0;i < 6;i++) {
			if(stacks[i] % baseSmallBlind != 0) {
				// Rounds a stack up to the next multiple of the small blind, never down: with
				// baseSmallBlind = 10, a stack of 237 becomes 230 + 10 = 240. The seat's displayed
				// stack is updated to match.
				stacks[i] = (stacks[i] / baseSmallBlind * baseSmallBlind) + baseSmallBlind;
				Util.Log("NEW STACKS[" + i + "]: " + stacks[i]);
				if(i == 0) {
					player.SetStack(stacks[i]);
				} else {
					opponents[i - 1].SetStack(stacks[i]);
				}
			}
		}

		this.newStage();

		this.postBlinds();
		GameBoard.chipAnimator.AddEndMethod(new CustomAnimation.StartEndMethod(BlindsPosted));
	}

	public void UseUserPrefs() {
		bool animation = true;
		if(PlayerPrefs.GetInt("prefs_animation") == 2) {
			animation = false;
		}
		CustomAnimation.noAnimation = !animation;

		bool sound = true;
		if(PlayerPrefs.GetInt("prefs_sound") == 1) {
			sound = false;
		}
		Sounds.noSound = !sound;
	}

	public IEnumerator NewHandRoutine() {

		yield return new WaitForSeconds(0.1f);

		nonHeroChipsOnTable = 0;

		if(PlayerPrefs.GetInt("prefs_blinds") > 0) {
			// The blinds setting is in 5-minute steps. The blinds double once that many seconds
			// have passed, no more than 6 times.
			int timeTable = (5 * (PlayerPrefs.GetInt("prefs_blinds") * 60));
			if(autoPlayForTesting) {
				timeTable = 30;
			}
			Util.Log("BLINDS DELAY: " + timeTable);

			long diff = Util.now() - lastBlindResetTime;
			int diffInSecs = (int)(diff / 1000);
			
			Util.Log("BLINDS DELAY: " + diff + "\t" + lastBlindResetTime + "\t" + diffInSecs + " / " + timeTable);
			if(diffInSecs >= timeTable && blindIncreases <= 5) {
				smallBlind *= 2;
				bigBlind *= 2;
				blindIncreases++;
				lastBlindResetTime = Util.now();
				Iris.ShowMessageWithoutTitle("Blinds increasing to " + smallBlind + "/" + bigBlind);
			}
		}
		lastTableOpenTime = Util.now();

		lock(Game.turnLock) {

			playerFoldedCount = 0;
			isSubpot = false;

			GameBoard.cardAnimator.RemoveAllCards();
			Resources.UnloadUnusedAssets();
			GC.Collect();

			handOver = false;

			UseUserPrefs();

			fastForwarding = false;

			chipsCollectedForSoloWinner = false;
			playerJustWon = false;

			waitingToContinue = false;
			showdownSeen = flopDealt = turnDealt = riverDealt = false;

			GameBoard.singleton.SetPot(0);

			removedChips = new Dictionary<GameObject, string>();

			fastFowardButton.gameObject.SetActive(false);
			Game.raiseDisabled = true;
        	Player.singleton.foldButton.gameObject.SetActive(false);
			this.raiseButton.gameObject.SetActive(false);

			for(int i = 0;i < 5;i++) {
				gameBoard.opponents[i].EnableOpponent();
			}
		
			gameBoard.SetMessage("");

			Util.Log("====== NEW HAND ======");

			this.deck.reset();
			
			Util.Log("NUM PLAYERS: " + Game.MAX_PLAYERS);
			
			GameBoard.chipCounts = null;

			gameBoard.SetPot(0);
			
			//the level of investment a player much match to continue ing the round
			this.callLevel = 0;

			this.currentPot = 0;

			this.publicCards = new int[5];
			this.amountRaised = new double[6];
			this.amountCalled = new double[6];

			this.clearPlayerData();
			
			// The button moves to the next seated player before clearPlayerData is used, so seats
			// that just left are skipped.
			this.dealerIndex = nextActivePlayer(this.dealerIndex);
			Util.Log("DEALER: " + this.dealerIndex);
			gameBoard.MoveDealerButton(this.dealerIndex);
					
			heroChipsAtHandStart = Player.chipsInStack;
			this.PlayHand();

			newHandButton.gameObject.SetActive(false);
			canvasOverlay.SetActive(true);
		}
		newHandBeingStarted = false;
	}

	public void NewHand() {
		// Guards against a double tap starting two hands. The flag is cleared only at the end of
		// NewHandRoutine.
		if(newHandBeingStarted) {
			return;
		}
		newHandBeingStarted = true;
		StartCoroutine(NewHandRoutine());
		playerPreflopActions = "";
	}

	//simply opens up the game board, without disturbing table bank roles, clearing chip counts, etc.
	public void OpenUpGameBoard() {

		//grandma doesn't park chips on the table for online purchases, the player borrows from grandma in a buy in
		//and if they don't borrow, they shouldn't lose chips just for tapping to join a table
		if(AppConfig.grandmaUsesCookies <= 0 || tableNum != 0) {
	    	// Buy-in is 50 big blinds from the bankroll, stored so it can be returned or accounted
	    	// for later.
	    	int chipsAtTable = bigBlind * 50;
	    	Bankroll.SubtractChips(chipsAtTable);
	    	PlayerPrefs.SetInt("chips_on_table", chipsAtTable);
	    	PlayerPrefs.Save();
		}

    	SceneStack.PushScene("GameBoard");
  		PersistentSound.OpenScene();
	}

	public void PlayOffline() {
		playingOnline = false;
		OpenUpGameBoard();
	}

	public void OpenTable(int newTableNum) {

		if(!SceneStack.initialSceneSet) {
			return;
		}

		blindIncreases = 0;
		// Taps within one second of the last opening are ignored, to avoid opening a table twice.
		if(Util.now() - lastTableOpenTime < 1000) {
			return;
		}
		lastTableOpenTime = lastBlindResetTime = Util.now();
		Util.Log("====== SETTING THE INITIAL BLIND RESET TIME: " + lastBlindResetTime);


		tableNum = newTableNum;

		if(tableNum == 0) {
			Game.bigBlind = Game.baseBigBlind = 2;
			Game.smallBlind = Game.baseSmallBlind = 1;
		}
		if(Game.tableNum == 1) {
			Game.bigBlind = Game.baseBigBlind = 10;
			Game.smallBlind = Game.baseSmallBlind = 5;
		}
		if(Game.tableNum == 2) {
			Game.bigBlind = Game.baseBigBlind = 20;
			Game.smallBlind = Game.baseSmallBlind = 10;
		}
		if(Game.tableNum == 3) {
			Game.bigBlind = Game.baseBigBlind = 100;
			Game.smallBlind = Game.baseSmallBlind = 50;
		}
		if(Game.tableNum == 4) {
			Game.bigBlind = Game.baseBigBlind = 200;
			Game.smallBlind = Game.baseSmallBlind = 100;
		}
		if(Game.tableNum == 5) {
			Game.bigBlind = Game.baseBigBlind = 2000;
			Game.smallBlind = Game.baseSmallBlind = 1000;
		}
		if(Game.tableNum == 6) {
			Game.bigBlind = Game.baseBigBlind = 20000;
			Game.smallBlind = Game.baseSmallBlind = 10000;
		}
		if(Game.tableNum == 7) {
			Game.bigBlind = Game.baseBigBlind = 200000;
			Game.smallBlind = Game.baseSmallBlind = 100000;
		}

		Game.MAX_PLAYERS = 6;

		//grandma doesn't park chips on the table for online purchases, the player borrows from grandma in a buy in
		//and if they don't borrow, they shouldn't lose chips just for tapping to join a table
		if(AppConfig.grandmaUsesCookies <= 0 || tableNum != 0) {
			//see if the player even has enough to enter the game...
			int chipsAtTable = Game.bigBlind * 50;
			// The same 50 big blind buy-in is checked before anything is charged.
			if(Bankroll.ReturnBankroll() < chipsAtTable && (AppConfig.grandmaUsesCookies <= 0 || tableNum != 0)) {
				Iris.reloadSceneOnNextAlertClose = true;
				Iris.ShowMessageWithoutTitle("Your bankroll is not large enough to join this table.\n\nVisit the Cashier to add more chips instantly.");
				return;
			}
		}

		//throw up message sending player to buy cookies
		if(AppConfig.grandmaUsesCookies > 0 && tableNum == 0) {
			if(Tables.NumCookies() == 0) {
				Tables.singleton.adForCookiesAlert.SetActive(true);
				return;
			} else {
				Tables.UseCookie();
			}
		}

		PlayOffline();

		AppConfig.LogEvent("open_table");

		//for grandma make sure the league ranking doesn't show up when sitting at a game table
		//it should only show up when on the table selection scene.
		if(AppConfig.grandmaUsesCookies > 0 && tableNum == 0) {
			LeagueRanking.HideLeagueRanking();
		}

	}

	public void FastForward() {
		fastFowardButton.gameObject.SetActive(false);

		fastForwarding = true;

		//disable sound and visuals during fastforward
		CustomAnimation.noAnimation = true;
		Sounds.noSound = true;
	}

	public void PopGameBoard() {
		SceneStack.PopTopScene();
	}


	//leave without the confirmation prompt of LeaveTable()
	public void LeaveTableImmediately() {
		Util.Log("Game.LeaveTableImmediately");
		Tables.promptToDoubleLeaguePoints = true;
		PopGameBoard();
	}

	public IEnumerator CaptureScreenshot() {
		yield return new WaitForSeconds(5.0f);
		ScreenCapture.CaptureScreenshot("/Users/devuser/temp/screenshot.png");
	}

	//if the user has chips on the table, don't allow them to leave until the hand is finished.
	public void LeaveTable() {
		Util.Log("Game.LeaveTable");
		// A warning is shown only when the hero is still in a live hand and has already put in
		// chips.
		if(!handOver && handPlayed && !folded[0] && (heroChipsAtHandStart != Player.chipsInStack)) {
			//grandma doesn't park chips on the table for online purchases, the player borrows from grandma in a buy in
			//and if they don't borrow, they shouldn't lose chips just for tapping to join a table
			if(AppConfig.grandmaUsesCookies <= 0 || tableNum != 0) {
				Iris.SetMessageWithoutTitle("If you leave the table with chips in play, those chips will be lost.");
				Iris.AddButton("Leave Anyways", new Iris.ButtonAction(LeaveTableImmediately));
				Iris.Show();
				return;
			}
		}

		LeaveTableImmediately();

	}

}
