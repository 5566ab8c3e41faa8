using UnityEngine;

public class ChipAnimator : CustomAnimator {
	/// <summary>
	/// Greedy split into the four chip values held in GameBoard.chipValues, in ascending order. For
	/// example, with values 1, 5, 25 and 100, 131 gives {1,1,1,1}. The loop ends only if the amount
	/// reaches exactly 0, so chipValues[0] must divide every amount and the amount must not be
	/// negative.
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
		// -1 stands for an unparsable argument, so a real count of -1 is ignored as well.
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
		float CHIP_WIDTH = 0.05f;
		float CHIP_HEIGHT = 0.25f;
		int CHIPS_PER_ROW = 8;
		// Fewer chips than a row fill only one narrower row. This also keeps the divisor above 0
		// while totalChips is positive.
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

		CustomAnimation a0 = new CustomAnimation(chip, 0.2f);
		a0.scale1 = scale1;
		a0.scale2 = scale2;
		a0.alpha1 = 1;
		a0.alpha2 = 1;
		// Each chip already on the table moves new ones 0.01 closer on z, so later chips draw on
		// top.
		a0.position2 = endLoc + new Vector3(left, bottom, -3.01f - numChipsOnTable * 0.01f);
		// Only the last chip blocks the queue and commits the new pushed-chip count.
		a0.async = !isLast;

		if (isLast) {
			if (isPlayer) {
				a0.endMethod = SetPlayerPushChips;
			} else {
				a0.endMethod = SetPushChips;
			}
			a0.endArg = "" + pushedChipsAndChipsToPush;
		}

		AddAnimation(a0);
	}

	public void SetPotChips(string arg) {
		int num = StringUtils.toInt(arg, -1);
		if (num != -1) {
			GameBoard.singleton.SetPot(num);
		}
	}

	public void AnimatePotCollect(GameObject chip, bool isLast, int newChipTotal, Vector3 endLoc) {
		CustomAnimation a0 = new CustomAnimation(chip, 0.3f);
		a0.position2 = endLoc;
		a0.async = !isLast;
		if (isLast) {
			a0.endMethod = SetPotChips;
			a0.endArg = "" + (newChipTotal);
		}
		Util.SetAlpha(chip, 0.2f);

		AddAnimation(a0);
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
			// The stack is saved unless the cookie experiment is active at table 0.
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
			// The player's chips take time in proportion to their distance. For example, 5 units
			// gives 0.4 × 1 = 0.4 s.
			speedMulti = 0.2f * Vector3.Distance(chip.transform.localPosition, endLoc);
		}

		CustomAnimation a0 = new CustomAnimation(chip, 0.4f * speedMulti);
		a0.position2 = endLoc;
		if (isPlayer) {
			if (chipNum == 0) {
				AddSound("chips");
			}
			AddSound("chip_player", (chipNum+1) * 2);
			a0.async = !isLast;
			a0.idleFrames = chipNum * 2;
			// Every player chip sets the stack, but only the last one blocks the queue.
			isLast = true;
			a0.scale2 = a0.scale1 / 0.75f;
		} else {
			if (chipNum == 0) {
				AddSound("chips");
			}
			a0.async = !isLast;
			a0.scale2 = new Vector3(chip.transform.localScale.x * 0.25f, chip.transform.localScale.y * 0.25f, 10f);
		}
		a0.destroyWhenDone = true;

		if (isLast) {
			if (isPlayer) {
				a0.endMethod = SetPlayerStack;
			} else {
				a0.endMethod = SetOpponentStack;
			}
			a0.endArg = "" + (newChipTotal);
		}

		AddAnimation(a0);
	}
}
