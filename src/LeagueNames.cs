/*
 * Moves the player's league, kept as a PlayerPrefs string under LEAGUE, one step along a ladder of
 * fifteen rungs: five tiers from Amateur to Elite, each split into Low, Mid and High, with a
 * newline inside each stored name. MoveUp and MoveDown rewrite and save the key, while CanMoveUp
 * and CanMoveDown only compare it with the top and bottom rungs.
 */
using UnityEngine;

public class LeagueNames {
  public static void MoveUp() {
    // Every test below compares against prev, not newLeague, so at most one branch fires: Amateur
    // Low becomes Amateur Mid, and the following Amateur Mid test still sees the old value rather
    // than climbing again.
    string prev = PlayerPrefs.GetString("LEAGUE");
    string newLeague = prev;
    if (prev.Equals("Amateur\nLeague Low")) newLeague = "Amateur\nLeague Mid";
    if (prev.Equals("Amateur\nLeague Mid")) newLeague = "Amateur\nLeague High";


    if (prev.Equals("Amateur\nLeague High")) newLeague = "Intermediate\nLeague Low";
    if (prev.Equals("Intermediate\nLeague Low")) newLeague = "Intermediate\nLeague Mid";
    if (prev.Equals("Intermediate\nLeague Mid")) newLeague = "Intermediate\nLeague High";

    if (prev.Equals("Intermediate\nLeague High")) newLeague = "Expert\nLeague Low";
    if (prev.Equals("Expert\nLeague Low")) newLeague = "Expert\nLeague Mid";
    if (prev.Equals("Expert\nLeague Mid")) newLeague = "Expert\nLeague High";

    if (prev.Equals("Expert\nLeague High")) newLeague = "Pro\nLeague Low";
    if (prev.Equals("Pro\nLeague Low")) newLeague = "Pro\nLeague Mid";
    if (prev.Equals("Pro\nLeague Mid")) newLeague = "Pro\nLeague High";

    if (prev.Equals("Pro\nLeague High")) newLeague = "Elite\nLeague Low";
    if (prev.Equals("Elite\nLeague Low")) newLeague = "Elite\nLeague Mid";
    if (prev.Equals("Elite\nLeague Mid")) newLeague = "Elite\nLeague High";

    // Elite High, an empty default or any unlisted string matches no branch and is written back
    // unchanged.
    PlayerPrefs.SetString("LEAGUE", newLeague);
    PlayerPrefs.Save();
  }

  public static void MoveDown() {
    // As in MoveUp the tests read prev, so one call drops exactly one rung; Amateur Low matches
    // nothing and stays as it is.
    string prev = PlayerPrefs.GetString("LEAGUE");
    string newLeague = prev;
    if (prev.Equals("Elite\nLeague High")) newLeague = "Elite\nLeague Mid";
    if (prev.Equals("Elite\nLeague Mid")) newLeague = "Elite\nLeague Low";
    if (prev.Equals("Elite\nLeague Low")) newLeague = "Pro\nLeague High";


    if (prev.Equals("Pro\nLeague High")) newLeague = "Pro\nLeague Mid";
    if (prev.Equals("Pro\nLeague Mid")) newLeague = "Pro\nLeague Low";
    if (prev.Equals("Pro\nLeague Low")) newLeague = "Expert\nLeague High";

    if (prev.Equals("Expert\nLeague High")) newLeague = "Expert\nLeague Mid";
    if (prev.Equals("Expert\nLeague Mid")) newLeague = "Expert\nLeague Low";
    if (prev.Equals("Expert\nLeague Low")) newLeague = "Intermediate\nLeague High";
    
    if (prev.Equals("Intermediate\nLeague High")) newLeague = "Intermediate\nLeague Mid";
    if (prev.Equals("Intermediate\nLeague Mid")) newLeague = "Intermediate\nLeague Low";

    if (prev.Equals("Intermediate\nLeague Low")) newLeague = "Amateur\nLeague High";
    if (prev.Equals("Amateur\nLeague High")) newLeague = "Amateur\nLeague Mid";
    if (prev.Equals("Amateur\nLeague Mid")) newLeague = "Amateur\nLeague Low";

    PlayerPrefs.SetString("LEAGUE", newLeague);
    PlayerPrefs.Save();
  }
  
  /// <summary>
  /// Only the top rung returns false; an empty or unknown value returns true even though MoveUp
  /// leaves it unchanged.
  /// </summary>
  public static bool CanMoveUp() {
    return !PlayerPrefs.GetString("LEAGUE").Equals("Elite\nLeague High");
  }
  
  public static bool CanMoveDown() {
    return !PlayerPrefs.GetString("LEAGUE").Equals("Amateur\nLeague Low");
  }
}
