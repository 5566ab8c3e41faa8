/*
 * Holds the texts of one rankings-table row and, as statics, the league reward lookup and the
 * end-of-league settlement. LeagueEnded stores LAST_RANK and LEAGUE_CHIPS_WON. SettleLeagueIfEnded
 * then pays the chips, moves the player up or down, clears the end time and asks LeagueRanking for
 * a new league.
 */
using UnityEngine;
using TMPro;

public class LeagueSummary : MonoBehaviour
{
    public GameObject background;

    public TextMeshProUGUI place, user, points, reward;

    static int[] rewards = new int[] {
        100,
        200,
        300,
        400,
        500,
        1000,
        2000,
        3000,
        5000,
        7000,
        10000,
        15000,
        25000,
        50000,
        75000,
        100000,
        500000,
        1000000,
        10000000
    };

    /// <summary>
    /// Maps each of the 15 league names to a number from 4 to 18 and pays places 1 to 5 by stepping
    /// down the rewards array from that index; unknown names and other places get 0. Example: Pro /
    /// League Mid is 14, so place 1 gets rewards[14] = 75000 and place 3 gets rewards[12] = 25000.
    /// 18 is the last index and 4 minus 4 is the first, so every lookup stays in range.
    /// </summary>
    public static int Reward(string league, int place)
    {
        int leagueNumber = 0;

        if (league.Equals("Amateur\nLeague Low"))
        {
            leagueNumber = 4;
        }

        if (league.Equals("Amateur\nLeague Mid"))
        {
            leagueNumber = 5;
        }

        if (league.Equals("Amateur\nLeague High"))
        {
            leagueNumber = 6;
        }

        if (league.Equals("Intermediate\nLeague Low"))
        {
            leagueNumber = 7;
        }

        if (league.Equals("Intermediate\nLeague Mid"))
        {
            leagueNumber = 8;
        }

        if (league.Equals("Intermediate\nLeague High"))
        {
            leagueNumber = 9;
        }

        if (league.Equals("Expert\nLeague Low"))
        {
            leagueNumber = 10;
        }

        if (league.Equals("Expert\nLeague Mid"))
        {
            leagueNumber = 11;
        }

        if (league.Equals("Expert\nLeague High"))
        {
            leagueNumber = 12;
        }

        if (league.Equals("Pro\nLeague Low"))
        {
            leagueNumber = 13;
        }

        if (league.Equals("Pro\nLeague Mid"))
        {
            leagueNumber = 14;
        }

        if (league.Equals("Pro\nLeague High"))
        {
            leagueNumber = 15;
        }

        if (league.Equals("Elite\nLeague Low"))
        {
            leagueNumber = 16;
        }

        if (league.Equals("Elite\nLeague Mid"))
        {
            leagueNumber = 17;
        }

        if (league.Equals("Elite\nLeague High"))
        {
            leagueNumber = 18;
        }

        if (leagueNumber == 0)
        {
            return 0;
        }

        int index = 1;

        // index is compared and then incremented, so the checks test places 1 to 5 in turn.
        if (place == index++)
        {
            return rewards[leagueNumber];
        }

        if (place == index++)
        {
            return rewards[leagueNumber - 1];
        }

        if (place == index++)
        {
            return rewards[leagueNumber - 2];
        }

        if (place == index++)
        {
            return rewards[leagueNumber - 3];
        }

        if (place == index++)
        {
            return rewards[leagueNumber - 4];
        }

        return 0;
    }

    public static bool leagueHasEnded = false;

    public static void SettleLeagueIfEnded()
    {
        Util.Log("LeagueHasPossiblyEnded: " + leagueHasEnded);

        if(!leagueHasEnded)
        {
            return;
        }
        
        Util.Log("LEAGUE HAS ENDED!");

        PlayerPrefs.SetInt("LEAGUE_END_TIME", 0);
        PlayerPrefs.Save();

        // The stored amount is zeroed before it is paid, so the chips are not added twice.
        int won = PlayerPrefs.GetInt("LEAGUE_CHIPS_WON", 0);
        PlayerPrefs.SetInt("LEAGUE_CHIPS_WON", 0);
        PlayerPrefs.Save();

        Bankroll.AddChips(won, false);

        if(won != 0)
        {
            Bankroll.AnimateBankroll();
        }

        int lastRank = PlayerPrefs.GetInt("LAST_RANK");
        if (lastRank <= 5)
        {
            LeagueNames.MoveUp();
        }
        else if (lastRank >= 21)
        {
            LeagueNames.MoveDown();
        }

        // Runs after the move, so the request names the new league. The flag is cleared last.
        LeagueRanking.singleton.CreateNewLeague();

        leagueHasEnded = false;
    }

    public void LeagueHasPossiblyEnded()
    {
        SettleLeagueIfEnded();
    }
}
