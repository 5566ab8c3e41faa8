/*
 * Runs the survey-for-chips flow against a server on port 20004. RequestSurveyURL fetches a survey
 * URL, keeps it in a static field for the next Start of a SurveyNetworking to open, and stores the
 * open time in PlayerPrefs. For two days after that, regaining focus reloads the scene, and Start
 * calls CheckForOwedChips to ask how many chips are owed and award them. Both requests send a type
 * code, the application identifier and the device ID, and share NetworkError as their error
 * callback.
 */
using UnityEngine;

public class SurveyNetworking : MonoBehaviour {
	
	const int OTHERNET_SURVEY_PORT = 20004 ;
	
	public WaitIndicator waitingIndicator;
	
	public const int REQUEST_SURVEY_URL = 5 ;
	public const int CHECK_FOR_OWED_CHIPS = 6 ;
	
	/// <summary>
	/// Static so the URL outlasts this instance. Start opens it once and then clears it.
	/// </summary>
	static private string surveyURLToOpen = null ;
	
	void Start () {
		if( surveyURLToOpen != null ){
			Application.OpenURL( surveyURLToOpen );
			surveyURLToOpen = null ;
		}
		
		if( HadRecentSurvey() ){
			CheckForOwedChips();
		}
		
	}
	
	public void NetworkError(){
		// Balances the AddWaiter made by whichever request failed.
		waitingIndicator.RemoveWaiter();
		
		// Shows the error and writes its timestamp at most once per hour. For example, an error
		// 1800 s after the last one shows nothing and leaves the stored value unchanged.
		int lastShown = PlayerPrefs.GetInt("SURVEY CHECK ERROR", 0);
		if (Util.NowInSeconds() - lastShown > 3600) {
			PlayerPrefs.SetInt("SURVEY CHECK ERROR", Util.NowInSeconds());
			PlayerPrefs.Save();
			Iris.reloadSceneOnNextAlertClose = true;
			Iris.ShowMessageWithoutTitle("Unfortunately, a network error occurred.  Please try again later.");
		}
	}
	
	private void RequestSurveyURLResponse(Message response){
		waitingIndicator.RemoveWaiter();
		Util.Log("ReturnSurveyURL0");
		if( response.readByte() != Networking.SUCCESS ){
			Iris.reloadSceneOnNextAlertClose = true;
			Iris.ShowMessageWithoutTitle( "A server error occurred.  Please try again later." );
			return ;
		}
		
		surveyURLToOpen = response.readString();
		Util.Log("#" + surveyURLToOpen + "#");
		// Any reply under three characters counts as no survey available and is not kept.
		if( surveyURLToOpen.Length < 3 ){
			Iris.reloadSceneOnNextAlertClose = true;
			Iris.ShowMessageWithoutTitle( "Unfortunately, no surveys are currently available.  Please try again later." );
			surveyURLToOpen = null ;
			return ;
		}
		
		Iris.reloadSceneOnNextAlertClose = true;
		Iris.ShowMessageWithoutTitle( "A survey for you to fill out will now open in your web browser.\n\nYour free chips will be awarded immediately once the survey has been completed." );
		
		// Starts the two-day window that HadRecentSurvey reads. CheckForOwedChipsResponse resets
		// it to 0 once chips are paid.
		PlayerPrefs.SetInt("SURVEY_OPENED_TIME", Util.NowInSeconds());
		PlayerPrefs.Save();
		
	}
	
	public void RequestSurveyURL(){
		waitingIndicator.AddWaiter();
		Message writeMessage = new Message();
		writeMessage.write2Bytes( REQUEST_SURVEY_URL ) ;
		writeMessage.writeString (Application.identifier) ;
		writeMessage.writeString( Util.ReturnDeviceID() ) ;
		NetworkRequest.SendMessage( new MessageCallback(RequestSurveyURLResponse), new ErrorCallback(NetworkError), writeMessage, OTHERNET_SURVEY_PORT );
	}
	
	private void CheckForOwedChipsResponse(Message response){
		waitingIndicator.RemoveWaiter();
		Util.Log("CheckForOwedChips0");
		if( response.readByte() != Networking.SUCCESS ){
			Iris.reloadSceneOnNextAlertClose = true;
			Iris.ShowMessageWithoutTitle( "A server error occurred.  Please try again later." );
			return ;
		}
		
		int freeChipsToAward = response.read4Bytes();
		
		// Zero owed chips changes nothing, so the survey window stays open for later checks.
		if( freeChipsToAward != 0 ){
			Bankroll.AddChips( freeChipsToAward, false );
			
			// Example: 5000 chips shows the first message and records revenue. 2000 shows the
			// second message without revenue, and 1500 shows the second message with revenue.
			if( freeChipsToAward > 2000 ){
				Iris.ShowMessageWithoutTitle( "You have received\n" + freeChipsToAward + " free chips for completing the survey.\n\nFeel free to take another survey whenever you like." );
				Networking.Revenue_Survey( freeChipsToAward );
			}else{
				Iris.ShowMessageWithoutTitle( "You have received " + freeChipsToAward + " free chips.\n\nFill out more surveys to receive even more free chips." );
				if( freeChipsToAward != 2000 ){
					Networking.Revenue_Survey( freeChipsToAward );
				}
			}
			
			
			PlayerPrefs.SetInt("SURVEY_OPENED_TIME", 0);
		}
	}
	
	public void CheckForOwedChips(){
		waitingIndicator.AddWaiter();
		Message writeMessage = new Message();
		writeMessage.write2Bytes( CHECK_FOR_OWED_CHIPS ) ;
		writeMessage.writeString(Application.identifier) ;
		writeMessage.writeString( Util.ReturnDeviceID() ) ;
		NetworkRequest.SendMessage( new MessageCallback(CheckForOwedChipsResponse), new ErrorCallback(NetworkError), writeMessage, OTHERNET_SURVEY_PORT );
	}
	
	static public bool HadRecentSurvey(){
		int surveyOpenTime = PlayerPrefs.GetInt("SURVEY_OPENED_TIME") ;
		if (surveyOpenTime == 0) {
			return false;
		}
		// 2 * 24 * 60 * 60 is 172800 s. A survey opened 100000 s ago counts; one opened 200000 s
		// ago does not.
		if( Util.NowInSeconds() - surveyOpenTime  < 2 * 24 * 60 * 60 ){
			return true ;
		}
		return false ;
		
	}
	
	private void OnApplicationFocus (  bool inFocus  ){
		Util.Log("Network.OnApplicationFocus: " + inFocus);
		// Each return to focus inside the window reloads the scene, so a SurveyNetworking in the
		// reloaded scene runs Start and checks for owed chips again.
		if( inFocus && HadRecentSurvey() ){
			SceneStack.ReloadScene();
		}
	}
	
}
