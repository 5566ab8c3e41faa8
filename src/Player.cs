/*
 * Handles the human player's seat: chip objects for a bet, their push to the table, the stack and
 * pushed-amount labels, and the fold and raise buttons. SetChips shows the action text and, if
 * asked, creates chip objects through CreatePlayerChip into the pending list chipsToPush.
 * PushChips then animates them toward pushLoc, moves them to chipsOnTable, takes the amount off
 * the stack and clears the pending state. DestroyPushChips discards pending chips instead, as
 * FoldHand does. Most chip state is static and shared with other scripts. Update dims the fold
 * button whenever there is nothing to call.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class Player : MonoBehaviour
{

public TextMeshProUGUI actionText;
public TextMeshProUGUI stackText;
public TextMeshProUGUI pushText;

public GameObject chipPrefab;
public GameObject playerStack;
public GameObject sprites;
public GameObject pushLoc;

public GameObject foldButton;
public GameObject foldButtonText;
public GameObject raiseButton;
public GameObject raiseButtonText;

public GameObject raiseHelp;

public CardAnimator cardAnimator;
public Game game;

/// <summary>
/// These static counters persist across hands. PushChips reduces chipsInStack, and SetPushChips
/// records the pushed total.
/// </summary>
public static int chipsInStack = 0;
public static int pushedChips = 0;
public static int pushedChipsAndChipsToPush = 0;			// just so animations look more organic - add chipsToPush list just before pushing chips, remove from list after
public static List<GameObject> chipsOnTable;

public static ChipAnimator animator;
public static CardAnimator ownCardAnimator;

public static Player singleton;

/// <summary>
/// Chip objects created but not yet pushed. Each access takes a lock on this list, and PushChips or
/// DestroyPushChips empties it.
/// </summary>
private static List<GameObject> chipsToPush = new List<GameObject>();

public static int amountToPush = 0;

/// <summary>
/// True while the fold button is shown dimmed because calling costs nothing. FoldHand and
/// ShowFoldButton both read it.
/// </summary>
private bool foldDimmed = false;

void Start()
{
	singleton = this;
	chipsOnTable = new List<GameObject>();
	chipsToPush = new List<GameObject>();

	animator = gameObject.GetComponent<ChipAnimator>();
	ownCardAnimator = gameObject.GetComponent<CardAnimator>();

	Util.SetAlpha(actionText, 0f);
	Util.SetAlpha(stackText, 0.8f);
}

void Update()
{
	if (game.investmentInStage == null)
	{
		return;
	}

	if (game.investmentInStage.Length < 1)
	{
		return;
	}

	// The cost to call is capped at the stack. For example, with callLevel 300, 100 already
	// invested and 150 in the stack, callAmount is 150.
	int callAmount = game.callLevel - game.investmentInStage[0];

	if (callAmount > game.stacks[0])
	{
		callAmount = game.stacks[0];
	}

	// Once dimmed, the button stays dimmed until a bet makes calling cost something, which
	// restores full alpha.
	if (foldDimmed)
	{
		if (callAmount > 0)
		{
			Util.SetAlpha(foldButton, 1f);
			Util.SetAlpha(foldButtonText, 0.8f);
			foldDimmed = false;
		}

		return;
	}

	if (callAmount == 0)
	{
		Util.SetAlpha(foldButton, 0.4f);
		Util.SetAlpha(foldButtonText, 0.4f);
		foldDimmed = true;
	}
}

/// <summary>
/// Places one chip and its shadow near playerStack. chipIndex picks the denomination and position,
/// and chipNum raises the chip by 0.03 per level so chips of one denomination form a pile.
/// </summary>
public void CreatePlayerChip(int chipIndex, int chipNum)
{
	GameObject chip = Instantiate(chipPrefab);

	float dx = 0;
	float dy = 0.03f;
	
	float size = 1.5f;

	float x = 0;
	float y = 0;

	// Indexes 0 to 2 form a row at x = -0.75, 0 and 0.75, y = 0.4. Indexes 3 and 4 sit at x =
	// -0.375 and 0.375 in a lower row.
	if (chipIndex == 0)
	{
		x = -size / 2f;
		y = 0.8f / 2f;
	}

	if (chipIndex == 1)
	{
		x = 0;
		y = 0.8f / 2f;
	}

	if (chipIndex == 2)
	{
		x = size / 2f;
		y = 0.8f / 2f;
	}

	if (chipIndex == 3)
	{
		x = -size/4f;
		Util.Log("USING IPAD: " + Util.UsingWideDeviceLikeTablet());
		// On wide devices the lower row sits at y = -0.08 instead of -0.4.
		if (Util.UsingWideDeviceLikeTablet())
		{
			y = -0.8f * 0.1f;
		}
		else
		{
			y = -0.8f / 2f;
		}
	}

	if (chipIndex == 4)
	{
		x = size/4f;
		Util.Log("USING IPAD: " + Util.UsingWideDeviceLikeTablet());
		if (Util.UsingWideDeviceLikeTablet())
		{
			y = -0.8f * 0.1f;
		}
		else
		{
			y = -0.8f / 2f;
		}
	}

	x += dx*chipNum;
	y += dy*chipNum;

	int chipValue = GameBoard.chipValues[chipIndex];
	
	// On table 0 in cookie mode the sprite name is the value plus "c". Otherwise the sprite is
	// chosen by chip value. A value above 5000 that is not in the listed set keeps the prefab's
	// sprite.
	if (AppConfig.grandmaUsesCookies > 0 && Game.tableNum == 0)
	{
		chip.GetComponent<SpriteRenderer>().sprite = animator.GetSprite(chipValue + "c");
	}

	else if (chipValue <= 5000)
	{
		chip.GetComponent<SpriteRenderer>().sprite = animator.GetSprite("chip" + chipValue + "b");
	}

	else if (chipValue == 10000)
	{
		chip.GetComponent<SpriteRenderer>().sprite = animator.GetSprite("chip10k");
	}

	else if (chipValue == 50000)
	{
		chip.GetComponent<SpriteRenderer>().sprite = animator.GetSprite("chip50k");
	}

	else if (chipValue == 100000)
	{
		chip.GetComponent<SpriteRenderer>().sprite = animator.GetSprite("chip100k");
	}

	else if (chipValue == 500000)
	{
		chip.GetComponent<SpriteRenderer>().sprite = animator.GetSprite("chip500k");
	}

	else if (chipValue == 1000000)
	{
		chip.GetComponent<SpriteRenderer>().sprite = animator.GetSprite("chip1M");
	}

	else if (chipValue == 5000000)
	{
		chip.GetComponent<SpriteRenderer>().sprite = animator.GetSprite("chip5M");
	}

	// shadow
	GameObject shadowChip = Instantiate(chipPrefab);
	Util.SetAlpha(shadowChip, 0.4f);
	shadowChip.GetComponent<SpriteRenderer>().sprite = animator.GetSprite("chip_shadow");

	// The shadow becomes the parent, and the chip sits just in front of it at z = -0.01. Both are
	// scaled up by 1/0.75, which PushChips reverses when it animates the scale to 0.75 of the
	// current value.
	shadowChip.transform.SetParent(sprites.transform);
	shadowChip.transform.localPosition = playerStack.transform.localPosition + new Vector3(x, y, 0);
	shadowChip.transform.localScale = shadowChip.transform.localScale * 1f/0.75f;
	chip.transform.SetParent(shadowChip.transform);
	chip.transform.localPosition = new Vector3(0, 0, -0.01f);
	chip.transform.localScale = chip.transform.localScale * 1f/0.75f;

	// The shadow stands for the whole chip from here on, so the pending list holds shadows.
	chip = shadowChip;

	lock (chipsToPush)
	{
		chipsToPush.Add(chip);
	}

	chip.name = "" + chipIndex;
}

public void ShowActionMessage(string message)
{
	actionText.GetComponent<TextMeshProUGUI>().text = message;
	Util.SetAlpha(actionText, 0.8f);
}

/// <summary>
/// A negative numChips only clears the action text. Game.actionReady stays false while the amount
/// and chips are prepared.
/// </summary>
public static void SetChips(string message, int numChips, bool updateChips)
{
	if (numChips < 0)
	{
		singleton.ShowActionMessage("");
		return;
	}

	Game.actionReady = false;

	if (message.Equals("ALL IN"))
	{
		singleton.ShowActionMessage(message);
	}

	else if (AppConfig.grandmaUsesCookies > 0 && Game.tableNum == 0)
	{
		singleton.ShowActionMessage(message + " " + StringUtils.NumericAbbreviation(numChips) + "¢");
	}

	else
	{
		singleton.ShowActionMessage(message + " $" + StringUtils.NumericAbbreviation(numChips));
	}

	// A raise, bet or all-in also pays the outstanding call. For example, raising 100 with
	// callLevel 300 and 100 already invested pushes 300.
	if (message.Equals("RAISE") || message.Equals("BET") || message.Equals("ALL IN"))
	{
		numChips += singleton.game.callLevel - singleton.game.investmentInStage[0];
	}

	int[] chipBreakdown = ChipAnimator.ChipBreakdown(numChips);

	// amountToPush is the sum over the first four denominations of count times value from
	// ChipBreakdown.
	amountToPush = 0;
	for (int i=0; i<4; i++)
	{
		for (int j=chipBreakdown[i]-1; j>=0; j--)
		{
			amountToPush += GameBoard.chipValues[i];
		}
	}

	chipBreakdown = ChipAnimator.ChipBreakdown(numChips);

	if (updateChips)
	{
		// The running total starts from the chips already pushed this stage, so the push animation
		// can use the amount after the push.
		pushedChipsAndChipsToPush = pushedChips;

		for (int i=0; i<4; i++)
		{
			// j counts down, so each pile is created from its highest level down to 0.
			for (int j=chipBreakdown[i]-1; j>=0; j--)
			{
				pushedChipsAndChipsToPush += GameBoard.chipValues[i];
				
				singleton.CreatePlayerChip(i, j);
			}
		}
	}
	
	Game.actionReady = true;
}

public int PushChips()
	{
		// The inner push clears amountToPush, so the amount is kept first.
		int pushed = amountToPush;
		PushChips(pushed);
		return pushed;
	}

	public void FadeActionTextImmediately()
	{
		CustomAnimation alphaAnim = new CustomAnimation(actionText, 0.5f);
		alphaAnim.alpha2 = 0;
		animator.AddAnimation(alphaAnim);
	}

	public IEnumerator FadeMessage()
	{
		if (CustomAnimation.noAnimation)
		{
			yield return new WaitForSeconds(0.25f);
			FadeActionTextImmediately();
		}

		else
		{
			yield return new WaitForSeconds(2f);
			FadeActionTextImmediately();
		}
	}

/// <summary>
/// Does nothing when no chips are pending, so the stack is only reduced if chips were created
/// first.
/// </summary>
public void PushChips(int newAmountToPush)
{
	lock (chipsToPush)
	{
		if (chipsToPush.Count == 0)
		{
			return;
		}

		Util.Log("TOTAL PUSHED CHIPS: " + pushedChipsAndChipsToPush);
		Sounds.ChipSound(chipsToPush.Count, animator, true);

		if (chipsToPush != null)
		{
			for (int j=0; j<chipsToPush.Count; j++)
			{
				GameObject chip = chipsToPush[j];

				// z = -9 draws the moving chips in front of the other table objects.
				chip.transform.localPosition = new Vector3(chip.transform.localPosition.x, chip.transform.localPosition.y, -9);

				// The last chip is flagged, the scale shrinks to 0.75 of its current value, and
				// each chip gets a slot index after those already on the table.
				animator.AnimateChip(true, chip, chipsToPush.Count, j, ((j == chipsToPush.Count - 1) ? true : false), pushedChipsAndChipsToPush, chip.transform.localScale, chip.transform.localScale * 0.75f, singleton.pushLoc.transform.localPosition, chipsOnTable.Count + j);
				chipsOnTable.Add(chip);
			}
		}

		SetStack(chipsInStack - newAmountToPush);

		// The stack is saved under "chips_on_table", except on the cookie table.
		if (AppConfig.grandmaUsesCookies <= 0 || Game.tableNum != 0)
		{
			PlayerPrefs.SetInt("chips_on_table", chipsInStack);
			PlayerPrefs.Save();
		}
		
		amountToPush = 0;
		chipsToPush.Clear();
	}
}

public void SetPushChips(int numChips)
{
	pushedChips = numChips;

	// Zero hides the label and forgets the chips on the table, as between hands.
	if (numChips == 0)
	{
		Util.SetAlpha(pushText, 0f);
		chipsOnTable.Clear();
	}

	else if (AppConfig.grandmaUsesCookies > 0 && Game.tableNum == 0)
	{
		pushText.text = StringUtils.NumericAbbreviation(numChips) + "¢";
		Util.SetAlpha(pushText, 0.8f);
	}
	
	else
	{
		pushText.text = "$" + StringUtils.NumericAbbreviation(numChips);
		Util.SetAlpha(pushText, 0.8f);
	}
}

public void SetStack(int numChips)
{
	chipsInStack = numChips;

	if (AppConfig.grandmaUsesCookies > 0 && Game.tableNum == 0)
	{
		stackText.text = "Stack: " + StringUtils.NumericAbbreviation(chipsInStack) + "¢";
	}

	else
	{
		stackText.text = "Stack: $" + StringUtils.NumericAbbreviation(chipsInStack);
	}
}

/// <summary>
/// Animates card1 toward card2 over 0.25 seconds at half alpha. The target scale is the midpoint of
/// full and half scale with y flattened to 0. For example, a scale of (1,1,1) gives (0.75, 0,
/// 0.75), at a position halfway between the origin and the card.
/// </summary>
private void TossCard1(int cardIndex, bool async)
{
	GameObject card1 = cardAnimator.dealtCards[cardIndex];
	GameObject card2 = cardAnimator.dealtCards2[cardIndex];

	Vector3 scale2 = card2.transform.localScale / 2f;
	Vector3 startPosition = new Vector3(0, 0, card2.transform.localPosition.z);

	Vector3 scale_, position_;
	scale_ = (scale2 + card2.transform.localScale) / 2;
	position_ = (startPosition + card2.transform.localPosition) / 2;

	CustomAnimation colorAnim = new CustomAnimation(card1, 0.25f);
	colorAnim.gameObject2 = card2;
	colorAnim.alpha2 = 0.5f;

	colorAnim.scale2 = new Vector3(scale_.x, 0, scale_.z);
	colorAnim.position2 = position_;
	colorAnim.async = async;
	ownCardAnimator.AddAnimation(colorAnim);
}

/// <summary>
/// The second step switches images from card_shadow to back. It starts from the flattened midpoint
/// of TossCard1 and ends at half scale at the origin with alpha 0.
/// </summary>
private void TossCard2(int cardIndex, bool async)
{
	GameObject card1 = cardAnimator.dealtCards[cardIndex];
	GameObject card2 = cardAnimator.dealtCards2[cardIndex];

	Vector3 scale2 = card2.transform.localScale;
	scale2 /= 2f;

	Vector3 startPosition = new Vector3(0, 0, card2.transform.localPosition.z);

	Vector3 scale_, position_;
	scale_ = (scale2 + card2.transform.localScale) / 2;
	position_ = (startPosition + card2.transform.localPosition) / 2;

	CustomAnimation colorAnim = new CustomAnimation(card1, 0.25f);
	colorAnim.gameObject2 = card2;
	colorAnim.imageName = "card_shadow";
	colorAnim.imageName2 = "back";
	colorAnim.alpha1 = 0.5f;
	colorAnim.async = async;

	colorAnim.scale1 = new Vector3(scale_.x, 0, scale_.z);
	colorAnim.position1 = position_;
	colorAnim.alpha2 = 0;
	colorAnim.scale2 = scale2;
	colorAnim.position2 = startPosition;
	ownCardAnimator.AddAnimation(colorAnim);
}

public void DestroyPushChips()
{
	Util.Log("DESTROYING PUSH CHIPS: " + chipsToPush.Count);

	lock (chipsToPush)
	{
		if (chipsToPush != null)
		{
			foreach (GameObject chip in chipsToPush)
			{
				Util.Log("DESTROYING PUSH CHIP: " + chip.name);
				Destroy(chip);
			}
		}

		chipsToPush.Clear();
	}
}

/// <summary>
/// Runs under Game.turnLock. The raise button is reset even when the fold is refused because
/// folding is disabled or dimmed.
/// </summary>
public void FoldHand()
{
	lock (Game.turnLock)
	{
		if (RaiseButton.singleton != null)
		{
			RaiseButton.singleton.ResetPosition();
		}

		if (Game.foldDisabled)
		{
			return;
		}

		if (foldDimmed)
		{
			return;
		}

		game.autoStartDisabled = false;
		game.raiseButton.gameObject.SetActive(false);
		game.fastFowardButton.gameObject.SetActive(true);

		ownCardAnimator.AddSound("fold_hero");

		foldButton.gameObject.SetActive(false);

		ShowActionMessage("FOLD");
		StartCoroutine(FadeMessage());

		// Pending bet chips are destroyed, so a fold never pushes them.
		DestroyPushChips();

		// Cards 5 and 6 of the dealt arrays are the ones tossed. The first of each pair is queued
		// with async set and the second without.
		TossCard1(5, true);
		TossCard1(6, false);
		TossCard2(5, true);
		TossCard2(6, false);

		game.folded[0] = true;
		game.check.gameObject.SetActive(false);
	}
}

/// <summary>
/// Fades in from 0 to the same alphas Update uses: 0.4 when dimmed, otherwise 1 for the button and
/// 0.8 for its text.
/// </summary>
public void ShowFoldButton()
{
	Game.foldDisabled = false;
	foldButton.gameObject.SetActive(true);
	Util.SetAlpha(foldButton, 0f);
	Util.SetAlpha(foldButtonText, 0f);

	CustomAnimation fadeAnim = new CustomAnimation(foldButton, 0.25f);

	if (foldDimmed)
	{
		fadeAnim.alpha2 = 0.4f;
	}

	else
	{
		fadeAnim.alpha2 = 1;
	}

	fadeAnim.async = true;
	animator.AddAnimation(fadeAnim);

	fadeAnim = new CustomAnimation(foldButtonText, 0.25f);

	if (foldDimmed)
	{
		fadeAnim.alpha2 = 0.4f;
	}

	else
	{
		fadeAnim.alpha2 = 0.8f;
	}
	
	fadeAnim.async = true;
	animator.AddAnimation(fadeAnim);
}

public static int raiseHelpCount = 0;
public Vector2 helpPos0 = Vector2.zero;

/// <summary>
/// Each run adds AnimateRaiseHelp as the end method of its loop animation, so the first call
/// animates once and the second hides the hint. The static count is not reset in this class, so the
/// hint plays once per run, and never once the "raise_help4" preference is nonzero.
/// </summary>
public void AnimateRaiseHelp(string arg)
{
	raiseHelpCount++;

	if (raiseHelpCount >= 2)
	{
		raiseHelp.gameObject.SetActive(false);
		return;
	}

	if (PlayerPrefs.GetInt("raise_help4") != 0)
	{
		raiseHelp.gameObject.SetActive(false);
		return;
	}

	// The starting position is captured only while helpPos0 is still zero. The hint first rises
	// 400 units, then moves from +400 to -200.
	if (helpPos0.x == 0 && helpPos0.y == 0)
	{
		helpPos0 = raiseHelp.transform.localPosition;
		CustomAnimation moveAnim = new CustomAnimation(raiseHelp, 1f);
		moveAnim.position2 = new Vector2(helpPos0.x, helpPos0.y + 400);
		animator.AddAnimation(moveAnim);
	}

	CustomAnimation loopAnim = new CustomAnimation(raiseHelp, 1.5f);
	loopAnim.position1 = new Vector2(helpPos0.x, helpPos0.y + 400);
	loopAnim.position2 = new Vector2(helpPos0.x, helpPos0.y - 200);

	animator.AddAnimation(loopAnim);
	animator.AddEndMethod(AnimateRaiseHelp);
}

public void ShowRaiseButton()
{
	// Raising is offered only if chips remain after calling. For example, a stack of 500 facing a
	// 500 call returns early.
	if (chipsInStack - (game.callLevel - game.investmentInStage[0]) <= 0)
	{
		return;
	}

	Game.raiseDisabled = false;
	raiseButton.gameObject.SetActive(true);

	// The fade-in runs only when the button is mostly transparent, so repeated calls do not
	// restart it.
	if (Util.GetAlpha(raiseButton) < 0.5f)
	{
		Util.SetAlpha(raiseButton, 0f);
		Util.SetAlpha(raiseButtonText, 0f);
		CustomAnimation fadeAnim = new CustomAnimation(raiseButton, 0.25f);
		fadeAnim.alpha2 = 1f;
		fadeAnim.async = true;
		animator.AddAnimation(fadeAnim);
		fadeAnim = new CustomAnimation(raiseButtonText, 0.25f);
		fadeAnim.alpha2 = 0.8f;
		fadeAnim.async = true;
		animator.AddAnimation(fadeAnim);
	}

	if (PlayerPrefs.GetInt("raise_help4") == 0)
	{
		raiseHelp.gameObject.SetActive(true);
		AnimateRaiseHelp(null);
	}

	if (RaiseButton.singleton != null)
	{
		RaiseButton.singleton.ResetPosition();
	}
}

public void DisableRaise(string args)
{
	raiseButton.gameObject.SetActive(false);
}

public void FadeRaiseButton()
{
	if (RaiseButton.singleton == null)
	{
		return;
	}

	RaiseButton.singleton.ResetPosition();

	CustomAnimation fadeAnim = new CustomAnimation(raiseButton, 0.25f);
	fadeAnim.alpha2 = 0;
	fadeAnim.async = true;
	animator.AddAnimation(fadeAnim);
	fadeAnim = new CustomAnimation(raiseButtonText, 0.25f);
	fadeAnim.alpha2 = 0;
	fadeAnim.async = true;
	animator.AddAnimation(fadeAnim);
	// DisableRaise deactivates the button after the fade ends. It does not deactivate it at once.
	animator.AddEndMethod(DisableRaise);
}

public void DisableFold(string args)
{
	foldButton.gameObject.SetActive(false);
}

public void FadeFoldButton()
{
	CustomAnimation fadeAnim = new CustomAnimation(foldButton, 0.25f);
	fadeAnim.alpha2 = 0;
	fadeAnim.async = true;
	animator.AddAnimation(fadeAnim);
	fadeAnim = new CustomAnimation(foldButtonText, 0.25f);
	fadeAnim.alpha2 = 0;
	fadeAnim.async = true;
	animator.AddAnimation(fadeAnim);
	// DisableFold likewise deactivates the fold button only after the fade ends.
	animator.AddEndMethod(DisableFold);
}
}
