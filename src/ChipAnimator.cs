/*
 * Animates chips as they are pushed into bets, gathered into the pot and collected back into
 * stacks, all through the CustomAnimator queue. Chips before the last run async, and only the last
 * queued chip carries an end callback. The callback receives the new total as a string, parses it
 * back and updates the opponent, the player, the pot or the player's stack. A parse failure gives
 * -1, which every callback ignores.
 */
using UnityEngine;

public class ChipAnimator : CustomAnimator {
	/// <summary>
	/// Greedy breakdown: it repeatedly takes the highest of the four chipValues not above the
	/// remaining amount and counts it in that slot. An amount of 0 returns four zeros.
	/// </summary>
	public static int[] ChipBreakdown(int amount) {
		int[] ret = new int[4];
		if (amount == 0) {
			return ret;
		}
		for (int i = 0; i < 4; i++) {
			ret[i] = 0;
		}
		do {
			int slot = 0;
			for (int i = 3; i >= 0; i--) {
				if (GameBoard.chipValues[i] <= amount) {
					slot = i;
					break;
				}
			}
			ret[slot]++;
			amount -= GameBoard.chipValues[slot];
		} while (amount != 0);

		return ret;
	}

	public void SetPushChips(string arg) {
		int num = StringUtils.toInt(arg, -1);
		if (num != -1) {
			gameObject.GetComponent<Opponent>().SetPushChips(num);
		}
	}

	public void SetPlayerPushChips(string arg) {
		Util.Log("SET PLAYER PUSH CHIPS: " + arg);
		int num = StringUtils.toInt(arg, -1);
		if (num != -1) {
			Player.singleton.SetPushChips(num);
		}
	}

	public void AnimateChip(	bool isPlayer, GameObject chip, int totalChips, int chipNum, bool isLast,
								int pushedChipsAndChipsToPush,
								Vector3 scale1, Vector3 scale2, Vector3 endLoc, int numChipsOnTable
	) {
		// Lays chips out in rows of up to eight. For example, with 20 chips, chip 10 is in column
		// 2, row 1: left = -0.2 + 0.1 = -0.1 and bottom = 0.25, before a random jitter of up to
		// 60% of a cell.
		float CHIP_WIDTH = 0.05f;
		float CHIP_HEIGHT = 0.25f;
		int CHIPS_PER_ROW = 8;
		if (CHIPS_PER_ROW > totalChips) {
			CHIPS_PER_ROW = totalChips;
		}

		int column = chipNum % CHIPS_PER_ROW;
		int row = chipNum / CHIPS_PER_ROW;

		float actualWidth = CHIP_WIDTH * CHIPS_PER_ROW;
		float actualHeight = 0f;
		float left = -actualWidth/2 + CHIP_WIDTH * column;
		float bottom = actualHeight/2 + (CHIP_HEIGHT) * row;


		float variance = 0.6f;
		left += (float)CryptoUtil.random(-CHIP_WIDTH * variance, CHIP_WIDTH * variance);
		bottom += (float)CryptoUtil.random(-CHIP_HEIGHT * variance, CHIP_HEIGHT * variance);

		CustomAnimation anim = new CustomAnimation(chip, 0.2f);
		anim.scale1 = scale1;
		anim.scale2 = scale2;
		anim.alpha1 = 1;
		anim.alpha2 = 1;
		// Each chip already on the table lowers z by 0.01 from -3.01, so every new chip gets its
		// own depth.
		anim.position2 = endLoc + new Vector3(left, bottom, -3.01f - numChipsOnTable * 0.01f);
		// Only the last chip blocks the queue and reports pushedChipsAndChipsToPush to the player
		// or opponent.
		anim.async = !isLast;

		if (isLast) {
			if (isPlayer) {
				anim.endMethod = SetPlayerPushChips;
			} else {
				anim.endMethod = SetPushChips;
			}
			anim.endArg = "" + pushedChipsAndChipsToPush;
		}

		AddAnimation(anim);
	}

	public void SetPotChips(string arg) {
		int num = StringUtils.toInt(arg, -1);
		if (num != -1) {
			GameBoard.singleton.SetPot(num);
		}
	}

	public void AnimatePotCollect(GameObject chip, bool isLast, int newChipTotal, Vector3 endLoc) {
		CustomAnimation anim = new CustomAnimation(chip, 0.3f);
		anim.position2 = endLoc;
		anim.async = !isLast;
		if (isLast) {
			anim.endMethod = SetPotChips;
			anim.endArg = "" + (newChipTotal);
		}
		// The pot chip is dimmed to 0.2 alpha at once, before its move starts.
		Util.SetAlpha(chip, 0.2f);

		AddAnimation(anim);
	}

	public void SetOpponentStack(string arg) {
		int num = StringUtils.toInt(arg, -1);
		if (num != -1) {
			gameObject.GetComponent<Opponent>().SetStack(num);
		}
	}

	public void SetPlayerStack(string arg) {
		int num = StringUtils.toInt(arg, -1);
		if (num != -1) {
			Player.singleton.SetStack(num);
			// The stack is saved to PlayerPrefs unless cookies mode is on while at table 0.
			if (!(AppConfig.grandmaUsesCookies>0) || Game.tableNum!=0) {
				PlayerPrefs.SetInt("chips_on_table", Player.chipsInStack);
				PlayerPrefs.Save();
			}
		}
	}

	public void AnimatePlayerCollect(	bool isPlayer, int chipNum, GameObject chip, bool isLast, int newChipTotal,
										Vector3 endLoc
	) {
		float speedMulti = 1;
		if (isPlayer) {
			// Player chips take longer the farther they travel: 0.4 × 0.2 × distance, so a
			// distance of 5 takes 0.4 s.
			speedMulti = 0.2f * Vector3.Distance(chip.transform.localPosition, endLoc);
		}

		CustomAnimation anim = new CustomAnimation(chip, 0.4f * speedMulti);
		anim.position2 = endLoc;
		if (isPlayer) {
			if (chipNum == 0) {
				AddSound("chips");
			}
			AddSound("chip_player", (chipNum+1) * 2);
			anim.async = !isLast;
			// Chips are staggered by two idle frames each, and the sound waits (chipNum+1)×2 for
			// each chip. isLast is forced true after async is set, so every player chip also calls
			// SetPlayerStack.
			anim.idleFrames = chipNum * 2;
			isLast = true;
			anim.scale2 = anim.scale1 / 0.75f;
		} else {
			if (chipNum == 0) {
				AddSound("chips");
			}
			anim.async = !isLast;
			// Opponent chips shrink to a quarter of their size as they leave; all collected chips
			// are destroyed when their animation finishes.
			anim.scale2 = new Vector3(chip.transform.localScale.x * 0.25f, chip.transform.localScale.y * 0.25f, 10f);
		}
		anim.destroyWhenDone = true;

		if (isLast) {
			if (isPlayer) {
				anim.endMethod = SetPlayerStack;
			} else {
				anim.endMethod = SetOpponentStack;
			}
			anim.endArg = "" + (newChipTotal);
		}

		AddAnimation(anim);
	}
}
