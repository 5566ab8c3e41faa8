/*
 * Menu scene logic: dims the change-name button while no username exists. When a username exists,
 * it opens the league-name canvas from LeagueRanking.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/************************ MENU SCENE ************************/

public class Menu : MonoBehaviour
{
	public GameObject dimChangeLeagueName;

	public void Update() 
	{ 
		dimChangeLeagueName.SetActive(Networking.username == null);
	}

	public void ChangeLeagueName()
	{
		if (Networking.username != null)
		{
			LeagueRanking.singleton.changeLeagueNameCanvas.SetActive(true);
	        LeagueRanking.singleton.changeLeagueNameSignup.RequestUserNames();
	        // Prefills the field with a pending name from NEW_USERNAME, falling back to the
	        // current username.
	        LeagueRanking.singleton.leagueNameField.text = PlayerPrefs.GetString("NEW_USERNAME", Networking.username);
			LeagueRanking.singleton.changeLeagueNameTextbox.DelayedGainFocus(true);
	    }
	}


}
