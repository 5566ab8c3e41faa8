/*
 * Drives the draggable raise control: dragging the button upward picks a bet size between a
 * minimum raise and the most any opponent still in the hand could match, and releasing it commits
 * that size. HandleDragStart records the resting position and grab offset, HandleDrag turns height
 * into raiseAmount and previews it through AdjustChips(false), and HandleDragEnd snaps back and
 * calls AdjustChips(true). Every pointer handler does nothing while the player's raise help is
 * visible or Game.raiseDisabled is set.
 */
using UnityEngine;
using TMPro;

public class RaiseButton : MonoBehaviour {
  public GameObject amount;
  public static RaiseButton singleton;
  public TextMeshProUGUI amountText;
  public TextMeshProUGUI buttonText;
  public Game game;
  public GameObject raiseHelp;

  /// <summary>
  /// Vector3.zero marks "not yet captured"; the first drag stores the button's resting position
  /// here.
  /// </summary>
  public Vector3 position0 = Vector3.zero;

  Vector3 downLoc;
  Vector3 offset;
  int raiseAmount;

  void Start() {
    singleton = this;
  }

  public void ResetPosition() {
    if (position0 != Vector3.zero) {
      transform.position = position0;
    }
    amount.SetActive(false);
    buttonText.text = "SET RAISE";
  }

  public void HandleDragStart() {
    if (Player.singleton.raiseHelp.activeSelf) return;
    if (Game.raiseDisabled) return;
    if (position0 == Vector3.zero) {
      position0 = transform.position;
    }
    // Keeps the grab point relative to the button so it does not jump under the pointer when the
    // drag begins.
    offset = transform.position - new Vector3(Input.mousePosition.x, Input.mousePosition.y, position0.z);
    amount.gameObject.SetActive(true);
    buttonText.text = "";
    game.check.gameObject.SetActive(false);
    Player.singleton.DestroyPushChips();
  }

  /// <summary>
  /// updateChips is passed through to Player.SetChips: false for the live preview during a drag,
  /// true when the drag ends. Seat 0 of investmentInStage is the seat HandleDrag leaves out of its
  /// opponent loop.
  /// </summary>
  public void AdjustChips(bool updateChips) {
    game.check.gameObject.SetActive(false);
    Player.singleton.DestroyPushChips();
    if (raiseAmount == 0) {
      // When the call level equals what seat 0 already put in this stage nothing is owed, so zero
      // means check; otherwise zero means call the shortfall.
      if (game.callLevel == game.investmentInStage[0]) {
        game.check.gameObject.SetActive(true);
        Player.SetChips("CHECK", 0, updateChips); // Not going to put any more chips in.
        Player.singleton.ShowActionMessage("CHECK");
      } else {
        Player.SetChips("CALL", game.callLevel - Player.pushedChips, updateChips);
      }
    } else if (raiseAmount + game.callLevel - game.investmentInStage[0] == Player.chipsInStack) {
      Player.SetChips("ALL IN", raiseAmount, updateChips);
    } else {
      if (game.callLevel == 0) {
        Player.SetChips("BET", raiseAmount, updateChips);
      } else {
        Player.SetChips("RAISE", raiseAmount, updateChips);
      }
    }
  }

  public void HandleDrag() {
    if (Player.singleton.raiseHelp.activeSelf) return;
    if (Game.raiseDisabled) return;

    Vector3 temp = new Vector3(Input.mousePosition.x, Input.mousePosition.y, position0.z) + offset;
    transform.position = temp;

    // The height is clamped to 5%-80% of screen height; anything below the resting height means no
    // raise.
    float loc = transform.position.y;
    float upperLimit = Screen.height * 0.8f;
    float lowerLimit = Screen.height * 0.05f;
    if (loc > upperLimit) loc = upperLimit;
    if (loc < lowerLimit) loc = lowerLimit;

    if (loc < position0.y) {
      amountText.text = "NO RAISE";
      raiseAmount = 0;
    } else {
      float minRaise = game.lastRaiseAmount + Game.bigBlind;

      // maxRaise is what remains after calling; the cap lowers it to the largest effective stack
      // among seats 1 to 5 not folded or gone. If minRaise exceeds that cap, the whole range
      // collapses to the cap.
      int maxRaise = Player.chipsInStack - (game.callLevel - game.investmentInStage[0]);
      int cappedMaxRaise = maxRaise;
      int maxStack = 0;
      for (int i = 1; i <= 5; i++) {
        if (game.folded[i]) continue;
        if (game.playerGone[i]) continue;
        int stack = game.stacks[i] - (game.callLevel - game.investmentInStage[i]);
        if (stack > maxStack) maxStack = stack;
      }
      if (cappedMaxRaise > maxStack) cappedMaxRaise = maxStack;

      if (minRaise > cappedMaxRaise) minRaise = cappedMaxRaise;

      // Example: resting y 200, upper limit 800 and loc 500 give 0.5; with minRaise 200, cap 1,000
      // and small blind 50, 600/50 + 0.01 truncates to 12 blinds, so raiseAmount is 600. The 0.01
      // keeps a value such as 11.9999 from losing a blind.
      double percentUp = (loc - position0.y) / (upperLimit - position0.y);

      int blindsUp = (int)((minRaise + (cappedMaxRaise - minRaise) * percentUp) / Game.smallBlind + 0.01f);

      raiseAmount = blindsUp * Game.smallBlind;
      // Shows ALL IN only when the amount equals the uncapped maxRaise, the player's whole stack
      // left after calling.
      if (raiseAmount == maxRaise) {
        amountText.text = "ALL IN";
      } else {
        // With AppConfig.grandmaUsesCookies positive at table 0, the amount gets a ¢ suffix
        // instead of a $ prefix.
        if (AppConfig.grandmaUsesCookies > 0 && Game.tableNum == 0) {
          amountText.text = StringUtils.NumericAbbreviation(raiseAmount) + "¢";
        } else {
          amountText.text = "$" + StringUtils.NumericAbbreviation(raiseAmount);
        }
      }
    }

    // Locks the button to its resting x and the clamped height, undoing the free pointer position
    // set above.
    transform.position = new Vector3(position0.x, loc, position0.z);
    AdjustChips(false);
  }

  public void HandleDragEnd() {
    if (Player.singleton.raiseHelp.activeSelf) return;
    if (Game.raiseDisabled) return;
    transform.position = position0;
    amount.gameObject.SetActive(false);
    buttonText.text = "SET RAISE";
    AdjustChips(true);

    Resources.UnloadUnusedAssets();
  }

  public void HandlePointerDown() {
    if (Player.singleton.raiseHelp.activeSelf) return;
    if (Game.raiseDisabled) return;
    raiseHelp.gameObject.SetActive(false);
    // Pressing the button hides the raise hint and records that under raise_help4.
    PlayerPrefs.SetInt("raise_help4", 1);
    downLoc = Input.mousePosition;
  }

  public void HandlePointerUp() {
    if (Player.singleton.raiseHelp.activeSelf) return;
    if (Game.raiseDisabled) return;
    // A press and release less than 10 pixels apart counts as a tap, not a drag; the reminder
    // appears only when Util.VariableSeenFirstTime returns true for its key.
    float mag = (Input.mousePosition - this.downLoc).magnitude;
    if (mag < 10 && Util.VariableSeenFirstTime("Drag Reminder2"))
        Iris.ShowMessageWithoutTitle("Drag the 'Set Raise' button up and down to adjust your raise");
  }
}
