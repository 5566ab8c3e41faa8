/*
 * Builds request messages for the game server and handles their replies. Each request writes a
 * two-byte operation code and its fields into a Message, then hands it to
 * NetworkRequest.SendMessage with a reply callback and an error callback, always on the same port
 * constant. Reply handlers first read one status byte and compare it with SUCCESS. The static
 * username must be set before the requests that send it.
 */
using UnityEngine;

/**
Makes requests to the game server.
*/
public class Networking
{
	public const int TORMEDEX_POKER_CLASH_PORT = 20005;
	/// <summary>
	/// Key passed to Daedalus.encrypt for the points payload only.
	/// </summary>
	const long DAEDALUS_KEY = 7120069800446088506;
	/// <summary>
	/// Reply status codes; CreateUserResponse reads SPECIAL_ERROR as a username that is already
	/// taken.
	/// </summary>
	const int ERROR = 0;
	const int SPECIAL_ERROR = 1;
	public const int SUCCESS = 99;

	/// <summary>
	/// Operation codes, sent as the first two bytes of each request.
	/// </summary>
	public const int GENERATE_NAMES = 0;
	public const int CREATE_USER = 2;
	public const int CREATE_NEW_LEAGUE = 5;
	public const int APP_STARTED = 10;
	public const int IAP_REVENUE = 13;
	public const int SURVEY_REVENUE = 15;
	public const int SYNC_STATS3 = 17;
	public const int UPDATE_USER_POINTS2 = 18;
	public const int AD_REVENUE2 = 19;
	public const int NAME_CHANGE = 20;


	public static string username;

	/// <summary>
	/// Consumes the status byte, so call it before reading the rest of the reply; it returns true
	/// and shows a message on anything but SUCCESS.
	/// </summary>
	public static bool CheckForServerError(Message response)
	{
		int code = response.readByte();
		if(code != SUCCESS)
		{
			Iris.ShowMessageWithoutTitle("A server error occurred.  Please try again later.");
			return true;
		}
		else
			return false;
	}

	static void NetworkError()
	{
		Iris.ShowMessageWithoutTitle("Unfortunately, a network error occurred.  Please try again later.");
	}
	/// <summary>
	/// Used as the error callback for background requests, so those failures are logged and not
	/// shown to the user.
	/// </summary>
	static void IgnoredNetworkError()
	{
		Util.Log("IGNORED NETWORK ERROR");
	}
	

	/********** REQUESTS **********/

	/**App Started */
	public static void AppStartedResponse(Message response)
	{
		int code = response.readByte();
		if(code != SUCCESS)
		{
			//error
			Util.Log("SILENT NETWORKING ERROR OCCURRED");
		}
		// Server parameters are read even when the status is not SUCCESS.
		AppConfig.ReadParamsFromServer (response);
	}
	
	/**
	Sends username to server.
	*/
	public static void SendAppStarted()
	{
		Message send = new Message();
		send.write2Bytes (APP_STARTED);
		send.writeString(Util.ReturnDeviceID());
		send.writeString (Networking.username);
		send.writeString (PushManager.pushToken);
		NetworkRequest.SendMessage (new MessageCallback (AppStartedResponse), new ErrorCallback (IgnoredNetworkError), send, TORMEDEX_POKER_CLASH_PORT);
	}

	/**Connect User */
	public static void CreateUserResponse(Message response)
	{
		Util.Log("a1");
		int code = response.readByte();
		// Balances the AddWaiter in CreateUser and runs on every reply, whether it succeeded or
		// failed.
		LeagueSignup.singleton.waitIndicator.RemoveWaiter ();
		Util.Log("a2");
		if(code != SUCCESS)
		{
			if(code == SPECIAL_ERROR)
			{
				Iris.ShowMessageWithoutTitle("This username has already been taken.  Please try another.");
			}
			else
			{
				Iris.ShowMessageWithoutTitle("Unfortunately, a network error occurred.  Please try again later.");
			}
		}
		else
		{
			Util.Log("a3");
			// The username is saved only after the server accepts it, and then the league UI
			// switches from signup to league info.
			PlayerPrefs.SetString ("USERNAME", username);
			PlayerPrefs.Save ();
			Util.Log("a3a");
			LeagueRanking.singleton.callToAction.SetActive (false);
			Util.Log("a3b");
			LeagueRanking.singleton.leagueInfoBar.SetActive (true);
			Util.Log("a3c");
			LeagueRanking.singleton.leagueOnboardingCanvas.gameObject.SetActive (false);
			Util.Log("a3d");
			AppConfig.LogEvent ("league_joined");
			Util.Log("a4");
		}
	}
	
	/**
	Registers the username with the server
	*/
	public static void CreateUser()
	{
		LeagueSignup.singleton.waitIndicator.AddWaiter ();
		Message send = new Message();
		send.write2Bytes (CREATE_USER);
		send.writeString(Util.ReturnDeviceID());
		send.writeString (username);
		NetworkRequest.SendMessage (new MessageCallback (CreateUserResponse), new ErrorCallback (NetworkError), send, TORMEDEX_POKER_CLASH_PORT);
	}

	/** Generic*/
	public static void IgnoredNetworkResult(Message response)
	{
		// Reads and discards the status byte of replies that nothing acts on.
		response.readByte();
	}
	/** User Points */
	public static void UpdateUserPoints(long points)
	{
		Message send = new Message();
		send.write2Bytes (UPDATE_USER_POINTS2);

		// Points travel as a separate block of username, the 8-byte points and 8 zero bytes,
		// encrypted in place with the key and then appended after the operation code.
		Message data = new Message();
		data.writeString (username);
		data.write8Bytes (points);
		data.write8Bytes (0);
		byte[] payload = data.returnBytes();
		Daedalus.encrypt(payload, DAEDALUS_KEY);
		send.writeBytes(payload);
		
		NetworkRequest.SendMessage(new MessageCallback(IgnoredNetworkResult), new ErrorCallback(IgnoredNetworkError), send, TORMEDEX_POKER_CLASH_PORT);
	}
	/**IAP Revenue*/
	public static void Revenue_IAP(int revenue)
	{
		Message send = new Message();
		send.write2Bytes(IAP_REVENUE);
		// Revenue reports carry the current experiment number and variation as single bytes before
		// the two-byte amount.
		send.writeByte (AppConfig.experimentNum);
		send.writeByte (AppConfig.experimentVariation);
		send.write2Bytes(revenue);
		NetworkRequest.SendMessage(new MessageCallback(IgnoredNetworkResult), new ErrorCallback(IgnoredNetworkError), send, TORMEDEX_POKER_CLASH_PORT);
	}
	/** Ad Revenue*/
	public static void Revenue_Ad()
	{
		Message send = new Message();
		send.write2Bytes(AD_REVENUE2);
		send.writeByte (AppConfig.experimentNum);
		send.writeByte (AppConfig.experimentVariation);
		// Reports the ad CPM held by AdManager instead of a parameter.
		send.write2Bytes(AdManager.viewedCPM);
		NetworkRequest.SendMessage(new MessageCallback(IgnoredNetworkResult), new ErrorCallback(IgnoredNetworkError), send, TORMEDEX_POKER_CLASH_PORT);
	}
	/** Survey Revenue*/
	public static void Revenue_Survey(int owedChips)
	{
		Message send = new Message();
		send.write2Bytes(SURVEY_REVENUE);
		send.writeByte (AppConfig.experimentNum);
		send.writeByte (AppConfig.experimentVariation);
		send.write2Bytes(owedChips);
		NetworkRequest.SendMessage(new MessageCallback(IgnoredNetworkResult), new ErrorCallback(IgnoredNetworkError), send, TORMEDEX_POKER_CLASH_PORT);
	}

	/**Change Name*/
	public static void NameChange(string newName)
	{
		Message send = new Message();
		send.write2Bytes(NAME_CHANGE);
		send.writeString (username);
		send.writeString (newName);
		
		NetworkRequest.SendMessage(new MessageCallback(IgnoredNetworkResult), new ErrorCallback(IgnoredNetworkError), send, TORMEDEX_POKER_CLASH_PORT);
	}

}
