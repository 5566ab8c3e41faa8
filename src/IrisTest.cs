/*
 * Test component with coroutines and callbacks for Iris, each callback only logging what it
 * receives.
 */
using System.Collections;
using UnityEngine;

public class IrisTest : MonoBehaviour {
    // Start is called before the first frame update
    void Start() {
    }

    private IEnumerator TestIris() {
        yield return new WaitForSeconds(1);
        // After a one-second wait, shows a confirmation whose Accept button is wired to
        // AcceptAction.
        Iris.ShowConfirmationAlert("This is just a sample message which will take up some space.", "Accept", new Iris.ButtonAction(AcceptAction));
    }

    private IEnumerator HideStatusMessage() {
        // Waits five seconds, then removes the banner shown by Iris.ShowStatusMessage.
        yield return new WaitForSeconds(5);
        Iris.HideStatusMessage();
    }

    private void AcceptAction() {
        Util.Log("ACCEPTED!!!");
    }

    private void SingleCallback(string s) {
        // Hash marks around the logged text make leading or trailing spaces visible.
        Util.Log("SINGLE CALLBACK: #" + s + "#");
    }

    private void LoginCallback(string s1, string s2) {
        Util.Log("LOGIN CALLBACK: #" + s1 + "#" + s2 + "#");
    }



    private void TestAction1() { Util.Log("PRESSED 1"); }
    private void TestAction2() { Util.Log("PRESSED 2"); }
    private void TestAction3() { Util.Log("PRESSED 3"); }
    private void TestAction4() { Util.Log("PRESSED 4"); }
}
