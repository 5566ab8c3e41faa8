/*
 * Keeps the user's preflop action strings for the most recent 30 hands and writes them to a file
 * as a count followed by the strings. UpdateStats appends one string, drops the oldest beyond 30
 * and saves at once. VPIP and PFR report the percentage of stored hands that contain the action
 * characters '1' or '2', or '2' alone. AddToLeaguePoints adds chips won to the stored point total
 * and sends the new total out.
 */
using System.Collections.Generic;
using UnityEngine;

public static class PlayerStats {
	private static List<string> preflopActions = new List<string>();

	public static void Load() {
		// The list is replaced by what the file holds; a missing file leaves it empty.
		preflopActions.Clear();
		if (FileUtil.Exists(Application.persistentDataPath + "/preflop_actions")) {
			Message m = new Message(FileUtil.ReadFileBytes(Application.persistentDataPath + "/preflop_actions"));
			int actionsCount = m.read4Bytes();
			Util.Log("USER LOADED PLAYER ACTIONS: " + actionsCount);
			for (int i = 0; i < actionsCount; i++) {
				string actionsForHand = m.readString();
				preflopActions.Add(actionsForHand);
			}
		}
	}

	public static void Save() {
		Message m = new Message();
		m.write4Bytes(preflopActions.Count);
		for (int i = 0; i < preflopActions.Count; i++) {
			m.writeString(preflopActions[i]);
		}
		byte[] bytes = m.returnBytes();
		FileUtil.WriteFileBytes(Application.persistentDataPath + "/preflop_actions", bytes);
	}

	public static void UpdateStats(string preflopActionsForHand) {
		Util.Log("USER PREFLOP ACTION: #" + preflopActionsForHand + "#");
		preflopActions.Add(preflopActionsForHand);

		// The oldest entries are removed first, so the list holds at most 30 strings.
		while (preflopActions.Count > 30) {
			preflopActions.RemoveAt(0);
		}

		Save();
		Util.Log("USER PREFLOP ACTION COUNT: " + preflopActions.Count);
		Util.Log("USER VPIP: " + VPIP());
		Util.Log("USER PFR: " + PFR());
	}

	public static double VPIP() {
		// Fewer than five hands report 0. For example, 30 hands with 9 containing '1' or '2' give
		// 30.0.
		if (preflopActions.Count < 5) {
			return 0.0;
		}

		int count = 0;
		for (int i = 0; i < preflopActions.Count; i++) {
			if (preflopActions[i].Contains("1") || preflopActions[i].Contains("2")) {
				count++;
			}
		}

		return (count * 100.0) / preflopActions.Count;
	}

	public static float PFR() {
		if (preflopActions.Count < 5) {
			return 0f;
		}

		int count = 0;
		for (int i = 0; i < preflopActions.Count; i++) {
			if (preflopActions[i].Contains("2")) {
				count++;
			}
		}

		return (count * 100f) / preflopActions.Count;
	}

	public static void AddToLeaguePoints(long chipsWon) {
		if (AppConfig.grandmaUsesCookies > 0 && Game.tableNum == 0) {
			// do nothing
			return;
		}
		long points = LeagueRanking.ReturnUserPoints() + chipsWon;

		// PlayerPrefs has no 64-bit integer setter, so the long total is stored as its decimal
		// string.
		PlayerPrefs.SetString("UserPointsLong", "" + points);
		PlayerPrefs.Save();

		Networking.UpdateUserPoints(points);
	}
}
