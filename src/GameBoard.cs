/*
 * Runs the poker table scene. On start it gives every seat a stack of fifty big blinds, hides
 * seats according to the saved opponent-count preference, fades the opponent portraits in over
 * about sixty frames and gives each seat a different random opponent. Static state (chip
 * denominations, pot total, pot slot counters, singleton, animators) is shared with Opponent.
 * Start sets it, so most static methods here need Start to have run first. Bets move from each
 * seat's chipsOnTable into the pot through GatherChipsToPot, and from a chip list onto a winner's
 * stack through CollectChipsForWinner; both read a chip's denomination from its GameObject name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

public class GameBoard : MonoBehaviour {
	[HideInInspector]
	public static GameBoard singleton;

	public TextMeshProUGUI message;
	public Player player;
	public Opponent[] opponents;
	
	public GameObject potLoc;

	public TextMeshProUGUI potText;
	
	public GameObject[] dealerButtons;
	public GameObject dealerButton;

	public GameObject crossPromo;

	public Sprite[] tableSprites;
	
	private const float ACTION_TEXT_DELAY = 0.5f;

	[HideInInspector]
	public static int[] chipValues;
	/// <summary>
	/// Pot display slots: chipCounts holds how many chips sit in each of the twelve slots, and
	/// chipTypes holds the denomination each slot takes. They are allocated on the first gather and
	/// kept across later gathers.
	/// </summary>
	public static int[] chipCounts;
	private static int[] chipTypes;
	public static int currentPot = 0;
	public static int dealerIndex = 0;
	
	public static CardAnimator cardAnimator;
	public static ChipAnimator chipAnimator;

	/// <summary>
	/// Every chip moved into the pot since the last SetPot(0), which empties this list.
	/// </summary>
	public static List<GameObject> chipsInPot;
	
	// Use this for initialization
	void Start () {
		Statistics.Init();
		
		// The singleton, the animators and chipValues are shared static state that the static
		// methods below and Opponent read, so they are set before the seats are prepared.
		singleton = this;
		dealerIndex = 0;
		cardAnimator = this.gameObject.GetComponent<CardAnimator>();
		cardAnimator.dealerIndex = dealerIndex;
		
		chipAnimator = this.gameObject.GetComponent<ChipAnimator>();
		SetChipValuesForTable(Game.tableNum);
		
		potText.text = "";
		chipsInPot = new List<GameObject>();
 
		// Gives every opponent and the player fifty big blinds; with a big blind of 20 each stack
		// starts at 1000.
		for (int a=0; a<Game.MAX_PLAYERS-1; a++) {
			opponents[a].SetStack(Game.bigBlind * 50);
		}
		player.SetStack(Game.bigBlind * 50);

		// Preference 2 keeps seats 1 to 3 and preference 1 keeps only seat 2; removed seats get a
		// zero stack and are deactivated. Any other value keeps all five.
		if (PlayerPrefs.GetInt("prefs_opponents") == 2) {
			opponents[0].SetStack(0);
			opponents[4].SetStack(0);
			opponents[0].gameObject.SetActive(false);
			opponents[4].gameObject.SetActive(false);
		}
		if (PlayerPrefs.GetInt("prefs_opponents") == 1) {
			opponents[0].SetStack(0);
			opponents[1].SetStack(0);
			opponents[3].SetStack(0);
			opponents[4].SetStack(0);
			opponents[0].gameObject.SetActive(false);
			opponents[1].gameObject.SetActive(false);
			opponents[3].gameObject.SetActive(false);
			opponents[4].gameObject.SetActive(false);
		}
		
		// Setting the counter to zero starts the fade-in in Update; at -1 Update did nothing.
		updateCount = 0;
		this.gameObject.GetComponent<Image>().sprite = tableSprites[Game.tableNum];
		PlayerPrefs.SetString("STARTING_LEAGUE_POINTS", "" + LeagueRanking.ReturnUserPoints());
		StartCoroutine(LateStart());
	}
	
	/// <summary>
	/// Frame counter for the portrait fade; a negative value means idle.
	/// </summary>
	int updateCount = -1;
	public void Update() {
		if (updateCount < 0) {
			return;
		}
		updateCount++;
		float alpha = updateCount/60.0f;
		// Frame 60 gives exactly 1 and still applies it; frame 61 goes above 1, is clamped, and
		// -999 parks the counter so later frames return at once.
		if (alpha > 1) {
			alpha = 1;
			updateCount = -999;
		}
		for (int a=0; a<5; a++) {
			Util.SetAlpha(opponents[a].GetComponent<Image>().gameObject, alpha*(203.0f / 255.0f));
		}
	}

	/// <summary>
	/// Runs 0.1 s after Start and gives each of the five seats a different random opponent:
	/// portrait, name, and an AI index equal to hash64 of the chosen index modulo numOpponents. The
	/// image alpha is zeroed so the seat takes part in the fade-in.
	/// </summary>
	public IEnumerator LateStart() {
		yield return new WaitForSeconds(0.1f);
		// Marks opponent indices already used, so RandomOpponentIndex must stay below 200, and at
		// least five distinct values must be possible or the retry loop never ends.
		bool[] arr = new bool[200];
		for (int a=0; a<5; a++) {
			// Random Opponent.
			int rand = Opponents.RandomOpponentIndex();
			while (arr[rand]) {
				rand = Opponents.RandomOpponentIndex();
			}
			arr[rand] = true;
			var image = opponents[a].GetComponent<Image>();
			image.sprite = Opponents.ReturnSprite(rand);
			Util.SetAlpha(image.gameObject, 0);
			Game.singleton.opponentNames[a].text = Opponents.ReturnName(rand);
			long hash = CryptoUtil.hash64(rand);
			hash %= Opponents.numOpponents;
			Game.singleton.aiOpponentIndexHash[a] = (int)hash;
		}
	}
	
	/// <summary>
	/// -1 hides the button; any other value indexes dealerButtons, and the button slides there over
	/// 0.2 s on the shared chip animator.
	/// </summary>
	public void MoveDealerButton(int playerNum) {
		if (playerNum == -1) {
			dealerButton.gameObject.SetActive(false);
			return;
		}
		dealerButton.gameObject.SetActive(true);
		Util.Log("Placing dealer button: "+playerNum);
		
		CustomAnimation tempAnim = new CustomAnimation(dealerButton, 0.2f);
		tempAnim.position2 = dealerButtons[playerNum].transform.localPosition;
		chipAnimator.AddAnimation(tempAnim);
	}
	
	/// <summary>
	/// Collects the bets of the five opponents, then the player's. When clear is true each seat's
	/// push amount is zeroed, which empties its chipsOnTable; the chips were already copied into
	/// the returned list, so they are kept.
	/// </summary>
	public static List<GameObject> ReturnAllPushChipsAndClear(bool clear) {
		List<GameObject> chipList = new List<GameObject>();
		for (int a=0; a<5; a++) {
			Opponent opponent = ReturnOpponent(a);
			chipList.AddRange(opponent.chipsOnTable);
			if (clear) {
				opponent.SetPushChips(0);
			}
		}
		chipList.AddRange(Player.chipsOnTable);
		if (clear) {
			Player.singleton.SetPushChips(0);
		}
		return chipList;
	}
	
	/// <summary>
	/// Index 0 is the human player; 1 to 5 map to opponents 0 to 4. Returns that seat's chip
	/// animator.
	/// </summary>
	public static ChipAnimator CollectChipsForWinner(List<GameObject> chips, int playerIndex, int realPushTotal) {
		int stack = 0;
		Vector3 stackCenter;
		if (playerIndex == 0) {
			stack = Player.chipsInStack;
			stackCenter = Player.singleton.playerStack.transform.localPosition;
		} else {
			Opponent opp = GameBoard.ReturnOpponent(playerIndex-1);
			stack = opp.chipsInStack;
			stackCenter = opp.stackCenter.transform.localPosition;
		}
		ChipAnimator animator;
		if (playerIndex == 0) {
			animator = Player.animator;
		} else {
			animator = GameBoard.ReturnOpponent(playerIndex-1).animator;
		}
		Util.Log("COLLECTING CHIPS: "+playerIndex+" "+stack+" "+realPushTotal);
		int tempStack = stack;
		int index = 0;
		// Walk the chip list backwards.
		int newStackValue = tempStack;
		// Each chip raises the running stack by its denomination, so the label climbs as chips
		// arrive; the last chip (list index 0) sets it to stack plus realPushTotal instead.
		// Example: stack 1000, chips [10, 25], realPushTotal 40: the 25 shows 1025, then the 10
		// shows 1040 rather than 1035.
		for (int a=chips.Count-1; a>=0; a--) {
			GameObject chip = chips[a];
			if (chip != null) {
				int chipType = StringUtils.toInt(chip.name, 0);
				int chipValue = chipValues[chipType];
				newStackValue += chipValue;
				if (a == 0) {
					newStackValue = tempStack + realPushTotal;
				}
				animator.AnimatePlayerCollect(playerIndex == 0, index++, chip, a == 0, newStackValue, stackCenter);
			}
		}
		if (chips.Count == 0) {
			// No chips to animate, update the stack directly.
			if (playerIndex == 0) {
				Player.singleton.SetStack(tempStack + realPushTotal);
			} else {
				GameBoard.ReturnOpponent(playerIndex-1).SetStack(tempStack + realPushTotal);
			}
		}
		return animator;
	}
	
	/// <summary>
	/// Moves every bet into the pot: it clears the seats' push amounts, adds the chips to
	/// chipsInPot and animates each chip onto a 6 by 2 grid of slots around potLoc. The total
	/// passed to the animator is currentPot plus the chips' value; currentPot itself is not changed
	/// here.
	/// </summary>
	public static void GatherChipsToPot() {
		Util.Log("GATHER CHIPS TO POT");
		// A slot holds up to 25 chips of one denomination.
		int maxCount = 25;
		int displayWidth = 6;
		int displayHeight = 2;
		int maxChips = displayWidth * displayHeight;
		
		float width = 0.55f;
		float height = 0.5f;
		
		float offsetY = 0.0f;
		float offsetY1 = 0.020f;
	
		if (chipCounts == null) {
			chipCounts = new int[maxChips];
			chipTypes = new int[maxChips];
		}
	
		List<GameObject> chips = ReturnAllPushChipsAndClear(true);
		
		int additionalPotMoney = 0;
		foreach (GameObject chip in chips) {
			int val = StringUtils.toInt(chip.name, 0);
			int v = chipValues[val];
			additionalPotMoney += v;
			chipsInPot.Add(chip);
		}
		if (chips.Count != 0) {
			Sounds.ChipSound(chips.Count, chipAnimator, false);
		}
	
		for (int a=0; a<chips.Count; a++) {
			GameObject chip = chips[a];
			
			int val = StringUtils.toInt(chip.name, 0);
			int index = 0;
			// Takes the first empty slot, or the first slot of the same type that is not full.
			// Slots fill in order, so an empty slot means all later ones are empty. If none fits,
			// slot 11 is used and grows past 25.
			for (index=0; index<maxChips; index++) {
				if (chipCounts[index] == 0) {
					break;
				}
				if (chipCounts[index] < maxCount && chipTypes[index] == val) {
					break;
				}
				if (index == maxChips - 1) {
					break;
				}
			}
			chipCounts[index]++;
			chipTypes[index] = val;
			Vector3 loc = singleton.potLoc.transform.localPosition;
			// Add over-stacking offset.
			int w = index%displayWidth;
			int h = index/displayWidth;
			loc += new Vector3(-displayWidth/2.0f*width+width/2.0f, displayHeight/2.0f*height-height*0.55f, 0) + new Vector3(w*width, -h*height, -h*0.5f);
			loc += new Vector3(offsetY*(chipCounts[index]-1), offsetY1*(chipCounts[index]-1), -chipCounts[index]*0.1f);
			Util.Log("CHIP COUNTS: "+chipCounts[0]+"\t"+(offsetY1*(chipCounts[index]-1)));
			
			chip.transform.SetAsLastSibling();
			chipAnimator.AnimatePotCollect(chip, a == chips.Count-1, currentPot + additionalPotMoney, loc);
		}
	}
	
	/// <summary>
	/// opponentNum is 0-based here, while Opponent.opponentNum starts at 1.
	/// </summary>
	public static Opponent ReturnOpponent(int opponentNum) {
		return singleton.opponents[opponentNum];
	}
	
	/// <summary>
	/// Tables 0 to 7 each get four rising denominations; any other number leaves all four at zero.
	/// </summary>
	public static void SetChipValuesForTable(int tableNum) {
		chipValues = new int[4];
		Util.Log("TABLE NUM: "+tableNum);
		if (tableNum == 0) {
			chipValues[0] = 1;
			chipValues[1] = 5;
			chipValues[2] = 10;
			chipValues[3] = 25;
		} else if (tableNum == 1) {
			chipValues[0] = 5;
			chipValues[1] = 10;
			chipValues[2] = 25;
			chipValues[3] = 100;
		} else if (tableNum == 2) {
			chipValues[0] = 10;
			chipValues[1] = 50;
			chipValues[2] = 100;
			chipValues[3] = 500;
		} else if (tableNum == 3) {
			chipValues[0] = 25;
			chipValues[1] = 100;
			chipValues[2] = 500;
			chipValues[3] = 1000;
		} else if (tableNum == 4) {
			chipValues[0] = 100;
			chipValues[1] = 500;
			chipValues[2] = 1000;
			chipValues[3] = 5000;
		} else if (tableNum == 5) {
			chipValues[0] = 1000;
			chipValues[1] = 5000;
			chipValues[2] = 10000;
			chipValues[3] = 50000;
		} else if (tableNum == 6) {
			chipValues[0] = 10000;
			chipValues[1] = 50000;
			chipValues[2] = 100000;
			chipValues[3] = 500000;
		} else if (tableNum == 7) {
			chipValues[0] = 100000;
			chipValues[1] = 500000;
			chipValues[2] = 1000000;
			chipValues[3] = 5000000;
		} 
	}
	
	/// <summary>
	/// numChips is an amount, not a chip count. Zero hides the label and empties chipsInPot. The
	/// text is rewritten either way: a cent suffix on the first table in cookie mode, a dollar
	/// prefix otherwise.
	/// </summary>
	public void SetPot(int numChips) {
		currentPot = numChips;
		if (numChips == 0) {
			Util.SetAlpha(potText, 0);
			chipsInPot.Clear();
			Util.Log("CLEARING POT");
		} else {
			Util.SetAlpha(potText, 0.9019608f);
		}
		if (AppConfig.grandmaUsesCookies > 0 && Game.tableNum == 0) {
			potText.text = StringUtils.NumericAbbreviation(currentPot)+"¢";
		} else {
			potText.text = "$"+StringUtils.NumericAbbreviation(currentPot);
		}
	}
	
	public void SetMessage(string m) {
		message.text = m;
	}
}
