/*
 * Backs the username screen: it asks the server for suggested names, lets the player copy one into
 * the active text box, and submits a chosen or changed name. RequestUserNames adds a waiter and
 * hides the refresh button, and both the reply and the error callback undo that. AcceptName and
 * ChangeName trim the entry and require at least 3 characters. ChangeName also saves NEW_USERNAME,
 * which the rankings table shows for the player.
 */
using UnityEngine;
using TMPro;

public class LeagueSignup : MonoBehaviour
{
    public static LeagueSignup singleton;

    public WaitIndicator waitIndicator;
    public GameObject namesContainer;
    public TextMeshProUGUI[] names;
    public TextMeshProUGUI enteredUsername;
    public GameObject refreshButton;

    private void Start()
    {
        singleton = this;
        namesContainer.SetActive(false);
    }

    public void SelectName(int index)
    {
		// index has to fall within names.
		Keyboard.singleton.SetTextForActiveBoxAndMoveCursorToEnd (names[index].text);
    }

    // --------------
    // NETWORKING
    // --------------
    static void _____________NETWORKING______________()
    {
    }

    void NetworkError()
    {
        waitIndicator.RemoveWaiter();
        refreshButton.SetActive(true);
        Iris.ShowMessageWithoutTitle("Unfortunately, a network error occurred.  Please try again later.");
    }

    void RequestUserNamesResponse(Message response)
    {
        Util.Log("RequestUserNames0");

        waitIndicator.RemoveWaiter();

        refreshButton.SetActive(true);

        if(Networking.CheckForServerError(response))
        {
            return;
        }

        int count = response.read4Bytes();
        // At most names.Length names are read. Slots beyond the count keep their old text.
        if(count > names.Length)
        {
            count = names.Length;
        }

        Util.Log("NUMBER OF NAMES: " + count);

		for (int i = 0; i < count; i++)
		{
			string newname = response.readString();
			names [i].text = newname;
		}
        namesContainer.SetActive(true);
    }

    public void RequestUserNames()
    {
		waitIndicator.AddWaiter ();

        refreshButton.SetActive(false);

        Message request = new Message();
        request.write2Bytes(Networking.GENERATE_NAMES);

		NetworkRequest.SendMessage (RequestUserNamesResponse, NetworkError, request, Networking.TORMEDEX_POKER_CLASH_PORT);
    }
    
    public void RefreshNames()
    {
        refreshButton.SetActive(false);

        RequestUserNames();
    }

    public void AcceptName()
    {
        // A valid name goes to Networking.CreateUser; an entry that is too short clears the field
        // instead.
        string username = Iris.RemoveEndHack(enteredUsername.text);
        username = username.Trim();
        
		if (username.Length < 3)
		{
			Iris.ShowMessageWithoutTitle("Usernames must be at least 3 characters");
			
			enteredUsername.text = "";
			
			return;
		}
        
		Networking.username = username;
		Networking.CreateUser();
    }

    public void ChangeName()
    {
        string newName = Iris.RemoveEndHack(enteredUsername.text);
        newName = newName.Trim();

        if (newName.Length < 3)
        {
            Iris.ShowMessageWithoutTitle("Usernames must be at least 3 characters");

            enteredUsername.text = "";

            return;
        }

        PlayerPrefs.SetString("NEW_USERNAME", newName);
        PlayerPrefs.Save();

        Networking.NameChange(newName);
    }
}
