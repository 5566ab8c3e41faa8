/*
 * Drives one modal popup that can show a message with buttons, a one-field text prompt, a
 * two-field login prompt, or a separate status banner. The static Show methods fill the
 * singleton's text and widgets, fade its canvas group in, and store the popup kind and callback in
 * static fields. LateUpdate resizes the body whenever the message's line count or the button count
 * changes, and the Show paths force that resize by setting lastNumLines to -1. Hide consumes the
 * scene flags, restores the keyboard focus saved at show time and resets the widgets, then passes
 * any prompt text to the stored callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using TMPro;


public class Iris : MonoBehaviour {
    //References set through editor.
    public GameObject metaUI;
    public CanvasGroup canvasGroup;
    public TextMeshProUGUI title;
    public TextMeshProUGUI message;
    public TextMeshProUGUI singleInputLabel;
    public TextMeshProUGUI loginLabel1;
    public TextMeshProUGUI loginLabel2;
    public TextEntryBox defaultLoginTextBox;
    public TextEntryBox defaultSingleTextBox;
    public TextMeshProUGUI singleText;
    public TextMeshProUGUI loginText1;
    public TextMeshProUGUI loginText2;
    public GameObject singleField;
    public GameObject loginFields;
    public GameObject body;
    /// <summary>
    /// Count of filled button slots: AddButton increments it, Hide sets it back to 0, and
    /// LateUpdate adds 90 to the height for each one.
    /// </summary>
    public int numButtons;
    public GameObject typing;
    public GameObject closebox;

    public GameObject statusAlert;
    public TextMeshProUGUI statusAlertMessage;

    public GameObject[] buttons;

    /// <summary>
    /// Callbacks matched to buttons by index; slot 0 holds the newest button because AddButton
    /// shifts older entries up one place.
    /// </summary>
    public ButtonAction[] buttonActions = new ButtonAction[4];

    public delegate void ButtonAction();
    public delegate void SingleTextAction(string s);
    public delegate void DoubleTextAction(string s1, string s2); //Login

    public static Iris singleton = null;

    //Keep track of how many lines in message. So we can know when height of body has to change.
    private int lastNumLines = -1;
    /// <summary>
    /// Compared with numButtons each frame so that adding a button also triggers a resize.
    /// </summary>
    private int lastNumButtons = -1;
    /// <summary>
    /// When nonzero, replaces the computed body height outright; the prompts set it and Hide clears
    /// it to 0.
    /// </summary>
    private int explicitBodyHeight = 0;
    /// <summary>
    /// When nonzero, added on top of the computed or explicit height; the message prompt sets it to
    /// 220.
    /// </summary>
    private int explicitHeightAddition = 0;

    [HideInInspector]
    private CustomAnimator animator;

    /// <summary>
    /// True while the popup or the status banner is up; set by each Show path and cleared by Hide
    /// and HideStatusMessage.
    /// </summary>
    public static bool alertVisible = false;

    //If the iris is visible while the player is already typing, we store what the active TextEntryBox is,
    //so dismissing the iris will put it back to the way is was before.
    private static TextEntryBox activeBoxBeforeAlert = null;
    private static int charIndexBeforeAlert = 0;

    /// <summary>
    /// -1 means no length limit was requested for the next single-input prompt.
    /// </summary>
    private static int singleInputMaxLength = -1;

    private const int MESSAGE = 0;
    private const int SINGLE  = 1;
    private const int LOGIN   = 2;
    /// <summary>
    /// Holds MESSAGE, SINGLE or LOGIN for the popup on screen, and -1 before the first one;
    /// ButtonPressed and Hide branch on it.
    /// </summary>
    private static int type = -1;

    private static SingleTextAction singleAction;
    private static DoubleTextAction doubleAction;

    /// <summary>
    /// One-shot flags read by Hide, each reset to false after its scene action runs.
    /// </summary>
    public static bool popSceneOnClose;
    public static bool reloadSceneOnNextAlertClose;




    void Awake() {
        // A second instance disables itself and leaves the first one as the singleton.
        if(singleton != null) {
            gameObject.SetActive(false);
            return;
        }

        Util.Log("Iris.Awake");
        singleton = this;
        animator = gameObject.AddComponent<CustomAnimator>();

        // The popup starts hidden, and metaUI is kept across scene loads so the singleton survives
        // them.
        gameObject.SetActive(false); 
        DontDestroyOnLoad(metaUI);
    }




    public void ButtonPressed(int buttonNum) {
        Util.Log("BUTTON PRESSED: " + type);

        // Prompt popups skip button routing here, so their buttons never fire a ButtonAction.
        if(type == SINGLE  || type == LOGIN) { return; }

        // Slots emptied by ClearButtons are null, so pressing them does nothing.
        if(buttonActions[buttonNum] != null) {
            buttonActions[buttonNum]();
        }
    }




    //Sets height of Iris to height of the contents.
    void LateUpdate() {
        var parentRect = this.transform.parent.GetComponent<RectTransform>();

        int numLines = message.textInfo.lineCount;

        // Height is recomputed only on a change; e.g. 2 lines and 1 button give (int)(93 + 70.6) =
        // 163, plus 5 and 90, so 258, while 0 lines and 1 button give 93 - 19 + 5 + 90 = 169.
        if(numLines != lastNumLines || numButtons != lastNumButtons) { //change height
            lastNumButtons = numButtons;
            lastNumLines = numLines;

            int height = (int) (93 + (numLines * 35.3f));
            if(numLines == 0) { height -= 19; } //make more compact if just title and no message
            if(numButtons > 0) { height += 5; }
            height += numButtons * 90;

            // An explicit height wins over the formula, then any addition is applied; the message
            // prompt with 2 lines and no buttons gets 163 + 220 = 383.
            if(explicitBodyHeight != 0) { height = explicitBodyHeight; }
            if(explicitHeightAddition != 0) { 
                height += explicitHeightAddition; 
                Util.Log("==== ADDING EXPLICIT HEIGHT: " + explicitHeightAddition);
            }

            var bodyRect = (RectTransform) body.transform;
            bodyRect.sizeDelta = new Vector2(bodyRect.sizeDelta.x, height);
        }
    }







    

    //===========================================================
    //                           HELPERS
    //===========================================================


    //Used for small messages.
    public static void SetMessageWithoutTitle(string message) {
        singleton.title.text = "";
        singleton.message.text = message;
        singleton.message.gameObject.SetActive(true);
    }

    //Used for larger messages.
    public static void SetTitleAndMessage(string title, string message) {
        singleton.title.text = title;
        singleton.message.text = message;
        singleton.message.gameObject.SetActive(true);
    }




    public static void ShowMessageWithoutTitle(string message) {
        Util.Log("ShowMessageWithoutTitle 1: " + Iris.singleton);
        Util.Log("ShowMessageWithoutTitle 2: " + Iris.singleton.title.text);
        Util.Log("ShowMessageWithoutTitle 3: " + Iris.singleton.message.text);
        singleton.title.text = "";
        singleton.message.text = message;
        singleton.message.gameObject.SetActive(true);
        // Show also clears the saved text box, so dismissing a plain message drops keyboard focus
        // instead of restoring it.
        Show();
        type = MESSAGE;
    }

    public static void ShowMessageWithTitle(string title, string message) {
        singleton.title.text = title;
        singleton.message.text = message;
        singleton.message.gameObject.SetActive(true);
        Show();
        type = MESSAGE;
    }



    //Single-field iris.

    public static void SetMaxLengthForSingleInput(int n) {
        // Read only when a single-input prompt opens, so it must be set before that call; Hide
        // resets it to -1.
        singleInputMaxLength = n;
    }

    //Changes the title before the message is shown.
    public static void SetTitle(string title) {
        singleton.title.text = title;
    }

    //Adds a button to the end of the list.
    public static void AddButton(string title, ButtonAction action) {
        
        //Slide up all the buttons.
        for(int i = singleton.numButtons - 1; i >= 0; i--) {
            // Copies from the top down so each label and action is moved before it is overwritten:
            // with two buttons, slot 1 moves to 2, then slot 0 to 1, and the new button lands in
            // 0. numButtons must be below the length of buttons and buttonActions, since slot
            // numButtons is written.
            GameObject currentButton = singleton.buttons[i];
            GameObject nextButton = singleton.buttons[i + 1];
            nextButton.SetActive(true);

            var currentText = currentButton.GetComponentInChildren<TextMeshProUGUI>();
            var nextText    = nextButton.GetComponentInChildren<TextMeshProUGUI>();
            nextText.text = currentText.text;

            singleton.buttonActions[i + 1] = singleton.buttonActions[i];
        }

        //Set the first button to the new button.
        GameObject btn = singleton.buttons[0];
        btn.GetComponentInChildren<TextMeshProUGUI>().text = title;
        btn.SetActive(true);

        singleton.buttonActions[0] = action;
        singleton.numButtons++;
    }


    public static void ClearButtons() {
        // Only the actions are nulled; the button objects, their labels and numButtons stay as
        // they are until Hide resets them.
        for(int i = 0; i < singleton.buttonActions.Length; i++) {
            singleton.buttonActions[i] = null;
        }
    }




    public static void ShowConfirmationAlert(string message, ButtonAction acceptAction) {
        // Forcing -1 makes LateUpdate resize for the new text even when its line count matches the
        // previous one.
        singleton.lastNumLines = -1;
        SetTitle("");
        SetMessageWithoutTitle(message);
        ClearButtons();
        AddButton("OK", acceptAction);
        Show();
    }

    public static void ShowConfirmationAlert(string message, string acceptText, ButtonAction acceptAction) {
        singleton.lastNumLines = -1;
        SetTitle("");
        SetMessageWithoutTitle(message);
        ClearButtons();
        AddButton(acceptText, acceptAction);
        Show();
    }


    public static void ShowSingleInput(string title, string label, SingleTextAction callback) {
        SetTitle(title);
        // The five-argument overload sets the title again, with empty initial text and an OK
        // button.
        ShowSingleInput(title, label, "", "OK", callback);
    }

    public static void ShowSingleInput(string title, string label, string initialText, 
                                       string buttonText, SingleTextAction callback) {

        singleton.lastNumLines = -1;
        ClearButtons();
        SetTitle(title);


        singleton.singleInputLabel.text = label;
        singleton.singleText.text = initialText;

        singleton.gameObject.SetActive(true);
        alertVisible = true;

        singleton.canvasGroup.alpha = 0;
        var anim = new CustomAnimation(singleton.canvasGroup, 0.2f);
        anim.alpha2 = 1;

        
        // A fixed body height of 286 overrides the line-based formula, and buttons[0] is turned on
        // directly instead of through AddButton, so numButtons stays 0.
        singleton.explicitBodyHeight = 242 + 44;
        singleton.singleField.SetActive(true);
        singleton.buttons[0].SetActive(true);
        singleton.buttons[0].GetComponentInChildren<TextMeshProUGUI>().text = buttonText;
        singleton.animator.AddAnimation(anim);

        //Return input to wherever it was before the iris popup.
        if(Cursor.singleton != null) { charIndexBeforeAlert = Cursor.singleton.lastCharIndex; }
        if(Keyboard.singleton != null) { activeBoxBeforeAlert = Keyboard.singleton.textEntryBox; }
        singleton.defaultSingleTextBox.DelayedGainFocus(true);

        // -1 means no limit was requested, so the entry box keeps its current maxLength. Hide
        // resets the value to -1 and the box to no limit, so a limit applies to one prompt only.
        if(singleInputMaxLength != -1) {
            singleton.defaultSingleTextBox.maxLength = singleInputMaxLength;
        }

        type = SINGLE;
        singleAction = callback;
    }





    public static void ShowSingleInputWithMessagePrompt(string title, string message,
                                                        string label, string initialText,
                                                        string buttonText, SingleTextAction callback) {

        singleton.lastNumLines = -1;
        ClearButtons();
        
        // Unlike ShowSingleInput, a message sits above the field, so the line-based height is kept
        // and 220 is added for the field instead of fixing the height.
        SetTitleAndMessage(title, message);



        singleton.singleInputLabel.text = label;
        singleton.singleText.text = initialText;

        singleton.gameObject.SetActive(true);
        alertVisible = true;

        singleton.canvasGroup.alpha = 0;
        var anim = new CustomAnimation(singleton.canvasGroup, 0.2f);
        anim.alpha2 = 1;

        singleton.explicitHeightAddition = 220;

        singleton.singleField.SetActive(true);
        singleton.buttons[0].SetActive(true);
        singleton.buttons[0].GetComponentInChildren<TextMeshProUGUI>().text = buttonText;
        singleton.animator.AddAnimation(anim);

        //Return input to wherever it was before the iris popup.
        if(Cursor.singleton != null) { charIndexBeforeAlert = Cursor.singleton.lastCharIndex; }
        if(Keyboard.singleton != null) { activeBoxBeforeAlert = Keyboard.singleton.textEntryBox; }
        singleton.defaultSingleTextBox.DelayedGainFocus(true);

        // Same one-prompt length limit as in ShowSingleInput.
        if(singleInputMaxLength != -1) {
            singleton.defaultSingleTextBox.maxLength = singleInputMaxLength;
        }

        type = SINGLE;
        singleAction = callback;
    }





    public static void ShowLogin(DoubleTextAction callback) {
        singleton.lastNumLines = -1;
        ClearButtons();

        // Title and labels are fixed here; Hide passes loginText1 as the callback's first argument
        // and loginText2 as its second.
        singleton.title.text = "Login";
        singleton.loginLabel1.text = "Password:";
        singleton.loginLabel2.text = "Username:";

        singleton.gameObject.SetActive(true);
        alertVisible = true;

        singleton.canvasGroup.alpha = 0;
        var anim = new CustomAnimation(singleton.canvasGroup, 0.2f);
        anim.alpha2 = 1;

        // The body is fixed at 395, and buttons[0] acts as the OK button outside the counted
        // button list.
        singleton.explicitBodyHeight = 242 + 153;
        singleton.loginFields.SetActive(true);
        singleton.buttons[0].SetActive(true);
        singleton.animator.AddAnimation(anim);

        //Return input to wherever it was before the iris popup.
        if(Cursor.singleton != null) { charIndexBeforeAlert = Cursor.singleton.lastCharIndex; }
        if(Keyboard.singleton != null) { activeBoxBeforeAlert = Keyboard.singleton.textEntryBox; }
        singleton.defaultLoginTextBox.DelayedGainFocus(true);

        singleton.buttons[0].GetComponentInChildren<TextMeshProUGUI>().text = "OK";

        type = LOGIN;
        doubleAction = callback;
    }




    public static void ShowStatusMessage(string message) {
        singleton.lastNumLines = -1;
        ClearButtons();

        alertVisible = true;
        // The banner is a separate object; the main popup is deactivated while it shows, and no
        // callback is involved.
        singleton.statusAlertMessage.text = message;
        singleton.statusAlert.SetActive(true);
        singleton.gameObject.SetActive(false);
    }

    public static void HideStatusMessage() {
        // Only the banner is hidden; the main popup stays inactive.
        alertVisible = false;
        singleton.statusAlert.SetActive(false);
    }




    public static void Show() {
        Show(true);
    }

    public static void Show(bool showCloseBox) {
        singleton.lastNumLines = -1;
        // The caller chooses whether the close box shows; the no-argument Show passes true.
        singleton.closebox.SetActive(showCloseBox);
        singleton.gameObject.SetActive(true);
        alertVisible = true;

        singleton.canvasGroup.alpha = 0;
        var anim = new CustomAnimation(singleton.canvasGroup, 0.2f);
        anim.alpha2 = 1;
        singleton.animator.AddAnimation(anim);

        // Every popup shown this way is a MESSAGE type, and nulling the saved box makes Hide drop
        // keyboard focus rather than restore it.
        activeBoxBeforeAlert = null;
        type = MESSAGE;
    }




    public void Hide(bool processInput) {
        // Scene flags are consumed before any callback runs, and each is reset so it acts on one
        // close only.
        if(popSceneOnClose) {
            SceneStack.PopTopScene();
            popSceneOnClose = false;
        }

        if(reloadSceneOnNextAlertClose) {
            SceneStack.ReloadScene();
            reloadSceneOnNextAlertClose = false;
        }

        // A maxLength of 0 is written back only when a limit had been applied, then the stored
        // limit is cleared for the next prompt.
        if(singleInputMaxLength != -1) {
            defaultSingleTextBox.maxLength = 0;
        }
        singleInputMaxLength = -1;

        //Put keyboard back to how it was before the alert was shown.
        if(activeBoxBeforeAlert != null) {
            activeBoxBeforeAlert.GainFocus();
            Cursor.singleton.lastCharIndex = charIndexBeforeAlert;
            Cursor.singleton.MoveToLastCharIndex(true, true);
        }
        else {
            // With no saved box, focus is dropped, the typing indicator is hidden and the cursor
            // is made invisible.
            Keyboard.singleton.textEntryBox = null;
            singleton.typing.SetActive(false);

            if(Cursor.singleton != null && Cursor.singleton.droplet != null) {
                Cursor.singleton.droplet.gameObject.SetActive(false);
            }

            if(Cursor.singleton != null) {
                Util.SetAlpha(Cursor.singleton.gameObject, 0);
            }
        }

        this.gameObject.SetActive(false);
        alertVisible = false;


        //Hide on close.
        numButtons = 0;
        // Every button slot is turned off, but buttonActions keep their entries until the next
        // ClearButtons.
        for(int i = 0; i < buttons.Length; i++) {
            buttons[i].SetActive(false);
        }

        singleField.SetActive(false);
        loginFields.SetActive(false);

        message.text = "";

        // Clearing both heights lets the next plain message fall back to the line-based formula.
        explicitHeightAddition = explicitBodyHeight = 0;
        Cursor.alertShowingCursor = false;


        // Callbacks run last, after the popup is fully reset, so a callback can open a new popup
        // without Hide undoing it.
        if(processInput) {
            if(type == SINGLE) {
                // Cursor.END_HACK is removed once from the end of the entered text before the
                // callback sees it.
                if(singleText.text.EndsWith(Cursor.END_HACK)) {
                    singleText.text = singleText.text.Substring(0, singleText.text.Length - Cursor.END_HACK.Length);
                }

                singleAction(singleText.text);
            }
            if(type == LOGIN) {
                if(loginText1.text.EndsWith(Cursor.END_HACK)) {
                    loginText1.text = loginText1.text.Substring(0, loginText1.text.Length - Cursor.END_HACK.Length);
                }
                if(loginText2.text.EndsWith(Cursor.END_HACK)) {
                    loginText2.text = loginText2.text.Substring(0, loginText2.text.Length - Cursor.END_HACK.Length);
                }

                doubleAction(loginText1.text, loginText2.text);
            }
        }
    }




    /// <summary>
    /// The same suffix strip that Hide performs, for callers holding their own strings; a string
    /// without the suffix comes back unchanged.
    /// </summary>
    public static string RemoveEndHack(string s) {
        if(s.EndsWith(Cursor.END_HACK)) {
            s = s.Substring(0, s.Length - Cursor.END_HACK.Length);
        }
        return s;
    }
}
