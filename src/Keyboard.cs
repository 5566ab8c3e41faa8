using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using TMPro;
using System.Collections;
using Random = UnityEngine.Random;

public class Keyboard : MonoBehaviour
{

	public static Keyboard singleton;
	
	[HideInInspector]
	public TextEntryBox textEntryBox;
	public TextMeshProUGUI keyPrefab;
	public GameObject keySpecialPrefab;
	public GameObject deleteWordButton, undoDeleteButton;
	public EmojiKeyboard emojiKeyboard;
	public Cursor cursor;

	public int keyHeight = 5;
	private int numRows = 4;

	private string[] keys1 = {"qwertyuiop", "1234567890", "#=&+|$%[]~"};
	private string[] keys2 = {"asdfghjkl", "><\\/()-_^", "{}´`»«·ø°"};
	private string[] keys3 = {"⬆zxcvbnm⬅", ",'\":;*?!⬅", "£¥¢¿¡ß©®⬅"};
	private string[] keys4 = {"🙂🔢     .↩", "🔡🔣     @↩", "🔡¯¬§æ¶¨³↩"};

	[HideInInspector]
	public TextMeshProUGUI textToEdit;
	private bool capsOn;
	private Image shiftButtonImage;

	private bool updated;
	[HideInInspector]
	public bool undeletePressed;

	List<TextMeshProUGUI> textBasedKeys = new List<TextMeshProUGUI>();
	List<GameObject> spriteBasedKeys = new List<GameObject>();
	Dictionary<string, TextMeshProUGUI> buttonsForKey = new Dictionary<string, TextMeshProUGUI>();

	private string charsToProcessFromMobileKeyboard = "";
	private UnityEngine.Object charLock = new UnityEngine.Object();
	
	private bool deleteButtonDown;
	private int deleteFrameDelay = 30;
	[HideInInspector]
	public List<string> deletedStrings = new List<string>();
	private Dictionary<string, string> accents = new Dictionary<string, string>();
	private TextMeshProUGUI[] accentButtons;
	public RectTransform accentsBackground, accentsSelection;
	private string accentsString;
	private TextMeshProUGUI triggeringKey;

	private int deleteDownFrameCount;
	GameObject spacebar;
	
	public static GameObject returnKey;
	public static Image returnKeyImage;

	public static bool wordDeleted;

	private const float tabletReductionScale = 0.8f;
	public static float highlightRelativeScale;
	public static GameObject staticSpecialKeyPrefab;

	void Start()
	{
		//if singleton has already been set, disable self
		if (singleton != null) {
			gameObject.SetActive(false);
			return;
		}

		//set yourself as singleton
		singleton = this;

		//init
		if (textEntryBox != null) {
			textToEdit = textEntryBox.GetComponentInChildren<TextMeshProUGUI>();
		}

		RectTransform keyboardRect = (RectTransform) transform;

		//initialize with the root node
		rootCharNode = new UnityCharNode(null);
		rootCharNode.readExpectationsFromFile("char_nodes_exp");

		Util.Log("PREDICTED: " + rootCharNode.predictNextChar("spiri"));

		//increase height of keyboard based on number of rows
		if (Util.UsingTablet()) {
			//for tablet
			keyboardRect.sizeDelta = new Vector2(keyboardRect.sizeDelta.x, keyHeight * numRows * tabletReductionScale);
		}
		else { 
			//for PC
			keyboardRect.sizeDelta = new Vector2(keyboardRect.sizeDelta.x, keyHeight * numRows);
		}

		Util.Log("KEYBOARD HEIGHT: " + keyboardRect.sizeDelta.y);

		//modify the offsetMin of other buttons in the keyboard
		RectUtil.SetOffsetMinY(deleteWordButton, keyboardRect.sizeDelta.y);
		RectUtil.SetOffsetMinY(undoDeleteButton, keyboardRect.sizeDelta.y);

		highlightRelativeScale = keyboardRect.rect.height*1f/numRows/90f*0.75f;

		staticSpecialKeyPrefab = keySpecialPrefab;

		//change emojiKeyboard size and position to match
		RectTransform emojiRect = (RectTransform) emojiKeyboard.transform;
		emojiRect.sizeDelta = keyboardRect.sizeDelta;
		emojiRect.localPosition = keyboardRect.localPosition;

		//initialize char accents
		string[] accentStrings = {"aáâäàã", "AÁÂÄÀÃ", "eéêëè", "EÉÊËÈ", "iíîïì", "IÍÎÏÌ", "oóôöòõ", "OÓÔÖÒÕ", "uúûüù", "UÚÛÜÙ", "yý", "YÝ", "nñ", "NÑ", "cç", "CÇ"};
		foreach (string accentString in accentStrings) {
			accents.Add(accentString[0]+"", accentString);
		}

		//create the keyboard (default to first one)
		DisplayStandardKeyboard(0);

		cursor.droplet.gameObject.SetActive(false);
	}

	public void SetSlideableDown(bool value) {
		gameObject.GetComponent<SlidableDown>().disabled = !value;
		emojiKeyboard.GetComponent<SlidableDown>().disabled = !value;
	}

	void DisplayStandardKeyboard(int keyboardNum)
	{
		buttonsForKey.Clear();

		//destroy any old text based keys
		for (int i=0; i<textBasedKeys.Count; i++) {
			Destroy(textBasedKeys[i].gameObject);
		}

		for (int i=0; i<spriteBasedKeys.Count; i++) {
			Destroy(spriteBasedKeys[i].gameObject);
		}

		textBasedKeys.Clear();
		spriteBasedKeys.Clear();

		RectTransform keyboardRect = (RectTransform) transform;
		bool onSpaceBarRow = false;

		//loop through the rows
		for (int j=0; j<numRows; j++)
		{
			string keys;
			int numKeys;
			
			if (j == 0) {
				keys = keys1[keyboardNum];
				numKeys = 10;
			}
			else if (j == 1) {
				keys = keys2[keyboardNum];
				numKeys = 9;
				
				keys = Emojify.emojify(keys);
			}
			else if (j == 2) {
				keys = keys3[keyboardNum];
				numKeys = 9;
				
				keys = Emojify.emojify(keys);
			}
			else {
				keys = keys4[keyboardNum];
				numKeys = 9;
				// Every page's bottom row fills exactly nine slots, so the count stays nine either
				// way; the five spaces in slots four to eight give the space bar its room.
				if (keys.Contains("     ")) {
					numKeys = 9;
				}

				keys = Emojify.emojify(keys);
				onSpaceBarRow = true;
			}
			
			float keyWidth = keyboardRect.rect.width*1f/numKeys;
			float keyHeight = keyboardRect.rect.height*1f/numRows;
			
			//loop through the keys
			for (int i=0; i<numKeys; i++)
			{
				string spriteName = null;
				string spriteId = "";
				if (keys.StartsWith("\\ue988")) {
					spriteName = "key_shift_off"; 
					spriteId = "shift";
				}
				else if (keys.StartsWith("\\ue987")) {
					spriteName = "key_delete";
					spriteId = "delete";
				}
				else if (keys.StartsWith("\\ue7f6")) {
					spriteName = "key_numbers";
					spriteId = "numbers";
				}
				else if (keys.StartsWith("\\ue7f5")) {
					spriteName = "key_letters";
					spriteId = "letters";
				}
				else if (keys.StartsWith("\\ue7f7")) {
					spriteName = "key_symbols";
					spriteId = "symbols";
				}
				else if (keys.StartsWith("\\ue876")) {
					spriteName = "key_emoji2";
					spriteId = "emoji";
				}
				else if (keys.StartsWith("\\ue98c")) {
					spriteName = "key_return";
					spriteId = "return";
				}

				bool usingTablet = Util.UsingTablet();
				
				if (spriteName != null)
				{
					//create sprite button
					GameObject go = Instantiate(keySpecialPrefab);
					Image img = go.gameObject.transform.GetChild(0).GetComponent<Image>();
					
					go.name = spriteId;
					
					if (spriteId.Equals("shift")) {
						shiftButtonImage = img;
					}
					if (spriteId.Equals("return")) {
						returnKey = go;
						returnKeyImage = img;
					}
					img.sprite = Resources.Load<Sprite>(spriteName);
					go.transform.SetParent(gameObject.transform);
					// Keys are laid out centred on the keyboard: slot i of n sits at -n*w/2 +
					// w*(i+0.5). With n=9 and w=40, slot 0 is at -160 and slot 8 at 160.
					go.transform.localPosition = new Vector3(-keyWidth*numKeys/2f + keyWidth*(i+0.5f), 
					                                      ((RectTransform) transform).rect.height - keyHeight*(j+0.485f), 0);

					// The prefab is treated as 90 units square. The height uses only 75% of the
					// row so that rows keep a visible gap.
					float yScale = keyHeight/90f*0.75f;
					float xScale = keyWidth/90f;
					// The ratio is kept so the icon can be scaled back against the stretched
					// button and does not look distorted.
					float ratio = xScale/yScale;
					go.transform.localScale = new Vector3(xScale, yScale, 1);
					
					if (usingTablet) { //if using tablet
						RectTransform goRect = (RectTransform) go.transform;
						goRect.sizeDelta = new Vector2(goRect.sizeDelta.x*1.25f, goRect.sizeDelta.y);
					}

					yScale = keyHeight/80f*0.75f;
					if (usingTablet) {
						yScale *= 1.25f;
					}
					else {
						yScale *= 0.9f;
					}
					// The icon is scaled from an 80-unit base, then multiplied by ratio on Y,
					// which cancels the button's non-uniform stretch.
					img.transform.localScale = new Vector3(yScale, yScale*ratio, 1);
					
					keys = keys.Substring(6); //move down 1 char
					
					spriteBasedKeys.Add(go);
				}
				else
				{
					// Only one space bar is ever built. It survives page switches because it is
					// kept in neither key list, so DisplayStandardKeyboard never destroys it.
					if (spacebar == null) {
						if (onSpaceBarRow && i == 4) {
							//create space bar
							GameObject go = Instantiate(keySpecialPrefab);
							Image img = go.gameObject.transform.GetChild(0).GetComponent<Image>();
							img.gameObject.SetActive(false);

							go.transform.SetParent(gameObject.transform);
							go.transform.localPosition = new Vector3(-keyWidth*numKeys/2f + keyWidth*(i+0.5f), 
							                                         ((RectTransform) transform).rect.height - keyHeight*(j+0.485f), 0);

							spacebar = go;

							Util.SetAlpha(go.gameObject, 0.35f);

							float yScale = keyHeight/90f*0.75f;
							float xScale = keyWidth/90f;

							if (usingTablet) {
								// The factor 5.55 widens one slot-sized key across the five blank
								// slots (4 to 8) of the bottom row.
								go.transform.localScale = new Vector3(xScale*5.55f, yScale*tabletReductionScale*1.25f, 1);
							}
							else {
								go.transform.localScale = new Vector3(xScale*5.55f, yScale, 1);
							}
						}
					}

					//create text based key
					if (onSpaceBarRow && i == 4) {
						// The symbols page (2) has no blank slots, so the space bar is hidden
						// there. Its blank keys still get built as text keys.
						spacebar.SetActive(keyboardNum != 2);
					}
					TextMeshProUGUI letter = Instantiate(keyPrefab); 
					letter.transform.SetParent(gameObject.transform);
					letter.transform.localPosition = new Vector3(-keyWidth*numKeys/2f + keyWidth*(i+0.5f), 
					                                             (transform as RectTransform).rect.height - keyHeight*(j+0.5f), 0);
					letter.transform.localScale = Vector3.one;

					PointerHeldNonGUI held = letter.GetComponent<PointerHeldNonGUI>();
					held.disabled = true;
					
					// Escaped characters use six chars of the layout string, while plain ones use
					// one. The cursor into the string has to advance by the same amount.
					if (keys.StartsWith("\\u")) { //if is a unicode char
						string realUniString = keys.Substring(0, 6);
						letter.text = StringUtils.DecodeUTF8(realUniString);
						keys = keys.Substring(6); //move down 6 chars
					}
					else {
						string firstChar = keys[0]+"";
						letter.text = firstChar;
						// Only keys with a lowercase entry in accents get long-press and a
						// buttonsForKey entry. PointerHeld looks keys up here, so keys without
						// accents must stay disabled.
						if (accents.ContainsKey(firstChar)) { //pointer held enabled only if chars has accents
							held.disabled = false;
							held.id = firstChar;
							
							buttonsForKey.Add(firstChar, letter);
						}
						keys = keys.Substring(1); //move down 1 char
					}
					
					if (usingTablet) { //is using tablet
						letter.fontSize = keyHeight*0.75f*tabletReductionScale;
					}
					else {
						letter.fontSize = keyHeight*0.57f;
					}
					
					textBasedKeys.Add(letter);
				}
			}
		}

		// Accent popups must draw above keys that have just been recreated. Sibling order sets
		// draw order in Unity UI.
		accentsBackground.transform.SetAsLastSibling();
		accentsSelection.transform.SetAsLastSibling();
	}

	bool accentsShown;

	void Update()
	{
		if (TextEntryBox.activeBox == null) {
			return;
		}

		//disable if alert showing
		if (!Cursor.alertShowingCursor && Iris.alertVisible) {
			return;
		}
		
		//check if any buttons are still pressed
		if (deleteButtonDown) {
			deleteDownFrameCount++;
			// The first repeat waits 30 frames. After that deleteFrameDelay drops to 5, so
			// deletion auto-repeats quickly until PointerUp restores 30.
			if (deleteDownFrameCount % deleteFrameDelay == 0) {
				deleteFrameDelay = 5;
				AddStringFromMobileKeyboard(((char) 8)+"");
			}
		}
		else {
			deleteDownFrameCount = 0;
		}
		
		//test for any incoming input
		string inputString = Input.inputString;
		
		//add anything from the mobile keyboard
		lock (charLock) {
			inputString += charsToProcessFromMobileKeyboard;
			charsToProcessFromMobileKeyboard = "";
		}

		if (inputString.Length == 0) {
			return;
		}
		
		//this is hacky because movement for these keys is implemented in Cursor.cs, but it works for now
		//need this here so Undelete works properly
		Cursor.mouseWasDragged = false;
		
		//test if is key
		for (int i=0; i<inputString.Length; i++)
		{
			char c = inputString[i];
			
			//is typical char???
			if (c < 32) {
				if (c == 8) { //backspace/delete
					DeleteAction();
				}
				else if (c == '\t') { //tab
					AddString("\t");
					
					clearUndoDelete();
				}
				else if (c == '\n' && !TextEntryBox.activeBox.isSingleLine) { //if not a single-line text entry, newlines are ok
					ReturnAction();
					
					clearUndoDelete();
				}
			}
			
			//is cursor
			if (c == 0xF700) { //up
				cursor.MoveCursorVertically(1);
				
				clearUndoDelete();
			}
			else if (c == 0xF701) { //down
				cursor.MoveCursorVertically(-1);
				
				clearUndoDelete();
			}
			else if (c == 0xF702) { //left
				cursor.MoveCursorHorizontally(-1, true);
				
				clearUndoDelete();
			}
			else if (c == 0xF703) { //right
				cursor.MoveCursorHorizontally(1, true);
				
				clearUndoDelete();
			}
			
			//could be a typeable character
			if (c >= 32 && c <= 256) {
				AddString(c+"");
				clearUndoDelete();
			}

			// Private-use characters, such as the emoji key glyphs, are inserted like normal text.
			if (c >= 0xE000 && c <= 0xEA69) { //these are all the private usage areas for unicode 
				AddString(c+"");
				clearUndoDelete();
			}
		}
	}

	public void AddString(string s)
	{
		if (s.Equals("\n")) {
			Util.Log("NEWLINE PRESSED");
		}

		Util.Log("CURRENT LENGTH: " + (textToEdit.text.Length - Cursor.END_HACK.Length) + "\t" + TextEntryBox.activeBox.maxLength);
		// END_HACK is a suffix that always stays on the text. It is left out of the length, and
		// the +1 accounts for the character being added, so a box with maxLength 10 accepts the
		// 10th character but not the 11th. A maxLength of 0 means no limit.
		if (TextEntryBox.activeBox.maxLength != 0 && textToEdit.text.Length - Cursor.END_HACK.Length+1 > TextEntryBox.activeBox.maxLength) {
			return;
		}
		if (TextEntryBox.activeBox.isPassword && s.Equals(" ")) { //if doing password + spaces, make spaces underscores instead to keep the encryption proper
			s = "_"; //HACK: gets changed to space again when encrypted (same as for touch and grid keyboards)
		}

		// The string is inserted at the cursor index. The cursor then moves by the inserted length
		// so it ends up after the new text.
		textToEdit.text = textToEdit.text.Substring(0, cursor.lastCharIndex) + s + 
			textToEdit.text.Substring(cursor.lastCharIndex);
		
		cursor.MoveCursorHorizontally(s.Length, s.Equals("\n"));
		cursor.droplet.gameObject.SetActive(false);
		Util.SetAlpha(cursor.gameObject, 1f);
	}

	public void AddStringFromMobileKeyboard(string s)
	{
		lock (charLock) {
			charsToProcessFromMobileKeyboard += s;
		}
		
		deleteWordButton.SetActive(false);
		// Backspace is what fills deletedStrings, so clearing on it would make undo impossible.
		// Any other input drops the undo history.
		if (!s.Equals(((char) 8)+"")) { //delete chars don't invalidate undelete strings
			clearUndoDelete();
		}
	}

	public void clearUndoDelete()
	{
		undoDeleteButton.SetActive(false);
		deletedStrings = new List<string>();
	}

	IEnumerator clearUndeletePressed()
	{
		yield return new WaitForSeconds(0.1f);
		
		undeletePressed = false;
	}
	
	public void UndeleteAction()
	{
		undeletePressed = true;
		// undeletePressed stays true for 0.1 s so that other components can tell this input came
		// from undo.
		StartCoroutine(clearUndeletePressed());

		//itirate through the deleted strings backwards
		while (deletedStrings.Count != 0)
		{
			//IMPORTANT: DO NOT INVERT THE STRING OR ANYTHING FOR RIGHT-TO-LEFT LANGUAGES
			string s = deletedStrings[deletedStrings.Count-1];
			deletedStrings.RemoveAt(deletedStrings.Count-1);

			lock (charLock) {
				charsToProcessFromMobileKeyboard += s;
			}
		}

		//force the cursor to be visible
		cursor.ForceShowCursor();
		
		undoDeleteButton.SetActive(false);
	}

	public void PointerUp()
	{
		accentsShown = false;

		deleteButtonDown = false;
		deleteFrameDelay = 30;

		// The emoji page only opens on release, which stops the same touch from landing on an
		// emoji key.
		if (lastBestKey != null && lastBestKey.Equals("emoji")) {
			emojiKeyboard.gameObject.SetActive(true);
			Util.SetAlpha(gameObject, 0);
			lastBestKey = "";
		}
	}

	public static void CreateKeyHighlight(GameObject parent, Vector3 position)
	{
		//make a key highlight
		GameObject go = Instantiate(staticSpecialKeyPrefab);
		Image img = go.gameObject.transform.GetChild(0).GetComponent<Image>();
		img.gameObject.SetActive(false);
		
		go.transform.SetParent(parent.transform);
		go.transform.position = position;
		
		Util.SetAlpha(go, 0.5f);
		
		go.transform.localScale = new Vector3(highlightRelativeScale, highlightRelativeScale, 1);
		
		if (Util.UsingTablet()) { //if using tablet
			RectTransform goRect = (RectTransform) go.transform;
			goRect.sizeDelta = new Vector2(goRect.sizeDelta.x*1.25f, goRect.sizeDelta.y);
		}
		
		CustomAnimation animation = new CustomAnimation(go, 0.25f);
		animation.alpha2 = 0;
		animation.destroyWhenDone = true;
		go.AddComponent<CustomAnimator>().AddAnimation(animation);
	}

	public void PointerDown()
	{
		if (TextEntryBox.activeBox == null) {
			return;
		}

		Vector2 mousePos = Input.mousePosition;
		// During multi-touch, the newest touch is taken as the press.
		if (Input.touchCount > 1) { //use the latest touch
			mousePos = Input.GetTouch(Input.touchCount-1).position;
		}
		
		string charPressed = "";
		Vector3 keyPos = Vector3.zero;
		float closestDist = float.MaxValue;
		
		//find closest big button
		foreach (GameObject go in spriteBasedKeys)
		{
			Vector3 goPos = go.transform.position;
			string goChar = go.name;
			
			float dist = Vector2.Distance(mousePos, goPos);
			if (dist < closestDist) {
				closestDist = dist;
				charPressed = goChar;
				keyPos = goPos;
			}
		}

		// Letter keys only compete if they are nearer than the closest special key. Among those,
		// the weight is (100-dist)² times probability³. A key 100 or more units away scores zero,
		// so a likely letter still cannot win from far off.
		float bestWeight = 0f;
		//using letter prediction
		double[] possibilities = rootCharNode.nextCharExpectations(textToEdit.text.ToLower(), cursor.lastCharIndex);

		for(int i = 0; i < textBasedKeys.Count; i++) {
			TextMeshProUGUI letter = textBasedKeys[i];
			Vector3 goPos = letter.transform.position;
			string goChar = letter.text;
			
			float dist = Vector2.Distance(mousePos, goPos);

			//higher dist = higher weight, we need to invert the distance
			if(dist < closestDist) {
				float damper = 100f - dist;
				if (damper < 0f) {
					damper = 0f;
				}
				damper *= damper;
				// charMap maps the key's character code to its slot in the prediction array. Every
				// key character must have a mapping here, or the lookup fails.
				double weight = Math.Pow(possibilities[UnityCharNode.charMap[(int)goChar[0]]], 3);
				float finalWeight = (float)(damper * weight);
				if(finalWeight > bestWeight) {
					bestWeight = finalWeight;
					charPressed = goChar;
					keyPos = goPos;
				}
			}
		}
		
		
		//create the key press animation
		bool isNonActiveState = false;
		// Return in a single-line box does nothing, so no highlight is shown for it.
		if (charPressed.Equals("return") && TextEntryBox.activeBox.isSingleLine) {
			isNonActiveState = true;
		}
		if (!isNonActiveState) {
			CreateKeyHighlight(gameObject, keyPos);
		}
		
		Util.Log("MOUSE LOC: " + mousePos.x + ", " + mousePos.y + "\t" + keyPos.x + ", " + keyPos.y);
		
		// Special keys are named with multi-character ids, while character keys are a single
		// character. The length tells the two apart.
		if (charPressed.Length > 1)
		{
			if (charPressed.Equals("shift")) {
				ShiftAction();
			}
			if (charPressed.Equals("return")) {
				AddStringFromMobileKeyboard("\n");
			}
			if (charPressed.Equals("delete")) {
				AddStringFromMobileKeyboard(((char) 8)+"");
				deleteButtonDown = true;
			}
			if (charPressed.Equals("letters")) {
				DisplayStandardKeyboard(0);
			}
			if (charPressed.Equals("numbers")) {
				DisplayStandardKeyboard(1);
			}
			if (charPressed.Equals("symbols")) {
				DisplayStandardKeyboard(2);
			}
			
			lastBestKey = charPressed;
			
			return;
		}
		AddStringFromMobileKeyboard(charPressed);
	}

	
	private void ShiftAction()
	{
		Util.Log("SHIFT ACTION");
		
		capsOn = !capsOn;
		
		if (capsOn) {
			shiftButtonImage.sprite = Resources.Load<Sprite>("key_shift_on");
		}
		else {
			shiftButtonImage.sprite = Resources.Load<Sprite>("key_shift_off");
		}
		
		foreach (TextMeshProUGUI letter in textBasedKeys) {
			// This rewrites the labels in place. PointerHeld relies on capsOn to pick the
			// uppercase accent row, because held.id stays lowercase.
			letter.text = capsOn ? letter.text.ToUpper() : letter.text.ToLower();
		}
	}
	
	private void ReturnAction()
	{
		AddString("\n");
	}

	public void DeleteWordAction()
	{
		wordDeleted = true; //FOR DEBUGGING PURPOSES

		Util.Log("DeleteWordAction");
		
		//first delete backwards
		string deletedString = "";
		char deleted = 'X';
		// The loop stops on a word separator or the 'ø' marker that DeleteAction returns at the
		// start of the text. The separator itself is deleted and also recorded; the marker is not.
		while (deleted != ' ' && deleted != ',' && deleted != '.' && deleted != '\n' && deleted != '\t' && deleted != 'ø')
		{
			deleted = DeleteAction(false);
			
			deletedString = (deleted == 'ø' ? "" : deleted + "") + deletedString;
		}
		
		deleted = 'X';
		while (deleted != ' ' && deleted != ',' && deleted != '.' && deleted != '\n' && deleted != '\t' && deleted != 'ø')
		{
			// DeleteForwardAction returns a separator without removing it, so the text after the
			// word keeps its leading space or punctuation.
			deleted = DeleteForwardAction(' ');
			
			switch (deleted) {
			case ' ':
			case ',':
			case '.':
				break;

			default:
				if (deleted != '\n' && deleted != '\t' && deleted != 'ø') {
					deletedString += deleted;
				}
				break;
			}
		}
		
		deletedStrings.Add(deletedString);
	}

	public void DeleteSentenceAction()
	{
		Util.Log("DeleteSentenceAction");
		
		//first delete backwards
		string deletedString = "";
		char deleted = 'X';
		while (deleted != '.' && deleted != '!' && deleted != '\n' && deleted != 'ø')
		{
			deleted = DeleteAction(false);

			// Terminators are deleted going backward but left out of the undo string. The forward
			// pass appends the terminator it stops on, but not the 'ø' end marker.
			if (deleted != '.' && deleted != '!' && deleted != '\n' && deleted != 'ø') {
				deletedString = deleted + deletedString;
			}
		}

		// The terminator the backward pass deleted, or 'ø' at the start of the text.
		char deletedBefore = deleted;
		deleted = 'X';
		while (deleted != '.' && deleted != '!' && deleted != '\n' && deleted != 'ø')
		{
			deleted = DeleteForwardAction('.');
			
			deletedString += deleted == 'ø' ? "" : deleted + "";
		}
		// The kept terminator stands in the undo string for the one deleted before the sentence.
		// With none deleted before it, it is left out; with none kept at the end of the text, the
		// deleted one goes back first.
		if (deletedBefore == 'ø' && deleted != 'ø') {
			deletedString = deletedString.Substring(0, deletedString.Length - 1);
		} else if (deletedBefore != 'ø' && deleted == 'ø') {
			deletedString = deletedBefore + deletedString;
		}

		// The forward pass leaves the terminator in place, and this steps the cursor past it,
		// unless nothing before the sentence was deleted to stand for it.
		if (deletedBefore != 'ø') {
			cursor.MoveCursorHorizontally(1); //move past the period
		}

		deletedStrings.Add(deletedString);
	}

	public void DeleteAction()
	{
		DeleteAction(true);
	}

	private char DeleteAction(bool rememberDelete)
	{
		Util.Log("DELETE ACTION");
		
		// 'ø' signals that there is nothing before the cursor. The word and sentence loops treat
		// it as a stop.
		if (cursor.lastCharIndex == 0) {
			return 'ø';
		}
		
		char deleted = textToEdit.text[cursor.lastCharIndex-1];
		if (rememberDelete) {
			deletedStrings.Add(deleted+"");
		}
		
		string substring = textToEdit.text.Substring(0, cursor.lastCharIndex-1) + textToEdit.text.Substring(cursor.lastCharIndex);
		// The cursor is moved before the text is replaced, so it keeps pointing at the same place
		// in the shortened string.
		cursor.MoveCursorHorizontally(-1, true);
		
		textToEdit.text = substring;
		
		deleteWordButton.SetActive(true);
		undoDeleteButton.SetActive(true);
		
		Util.Log("DELETE ACTION: " + cursor.lastCharIndex + "\t" + deleted);
		
		return deleted;
	}
	
	private char DeleteForwardAction(char charToStopAt)
	{
		// 'ø' here means the end of the editable text, where the END_HACK suffix starts.
		if (cursor.lastCharIndex == textToEdit.text.Length - Cursor.END_HACK.Length) {
			return 'ø';
		}
		
		char deleted = textToEdit.text[cursor.lastCharIndex];
		
		//test if char is a stopper
		if (charToStopAt == ((char) 32)) { //' '
			switch (deleted) {
				case ' ':
				case ',':
				case '.':
				case '\n':
				case '\t':
					return deleted;
			}
		}
		if (charToStopAt == '.') { //'.'
			switch (deleted) {
				case '.':
				case '!':
				case '\n':
					return deleted;
			}
		}
		
		string substring = textToEdit.text.Substring(0, cursor.lastCharIndex) + textToEdit.text.Substring(cursor.lastCharIndex+1);
		
		textToEdit.text = substring;
		
		deleteWordButton.SetActive(true);
		undoDeleteButton.SetActive(true);
		
		Util.Log("DELETE ACTION: " + cursor.lastCharIndex + "\t" + deleted);
		
		return deleted;
	}

	public void AccentEntered(string accent)
	{
		Util.Log("ACCENT PRESSED: " + accent);
		
		// The base letter was already queued on touch, so it is removed before the accent is
		// queued. Hovering several accents swaps the character each time.
		DeleteAction(false); //remove key that was already in the textfield
		AddStringFromMobileKeyboard(accent);
		
		accentsSelection.gameObject.SetActive(true);
		
		//calculate index in accents array
		int index = 0;
		// If the accent is not found, the index falls back to 0, which is the base letter's slot.
		for (int i=0; i<accentsString.Length; i++) {
			if (accent.Equals(accentsString[i]+"")) {
				index = i;
				break;
			}
		}
		
		//update accent selection
		accentsSelection.anchorMin = triggeringKey.rectTransform.anchorMin;
		accentsSelection.anchorMax = triggeringKey.rectTransform.anchorMax;
		accentsSelection.pivot = triggeringKey.rectTransform.pivot;
		
		// Accent i sits i rows above the triggering key, and the selection box follows the same
		// rule.
		accentsSelection.transform.localPosition = new Vector3(triggeringKey.transform.localPosition.x, triggeringKey.transform.localPosition.y + triggeringKey.rectTransform.rect.height*index, 0);
		accentsSelection.transform.localScale = Vector3.one;

		accentsSelection.offsetMin = new Vector2(triggeringKey.rectTransform.offsetMin.x, accentsSelection.offsetMin.y);
		accentsSelection.offsetMax = new Vector2(triggeringKey.rectTransform.offsetMax.x, accentsSelection.offsetMax.y);

		accentsSelection.sizeDelta = triggeringKey.rectTransform.sizeDelta;
	}

	public void AccentExited()
	{
		// Leaving an accent button into space outside the popup closes it. Moving between buttons
		// keeps it open.
		if (!RectUtil.ContainsWorldPoint(accentsBackground.gameObject, Input.mousePosition)) {
			PointerReleased(null); //pass dummy key
		}
	}
	
	public void PointerHeld(string key)
	{
		// A long press during a slide-down drag does not open accents.
		if (GetComponent<SlidableDown>().dragged) { //if still being dragged, return
			return;
		}
		
		Util.Log(accentsShown+"");
		
		// The popup is shown once per press. PointerUp clears this flag.
		if (accentsShown) {
			return;
		}
		accentsShown = true;

		string firstString = capsOn ? accents[key.ToUpper()] : accents[key];
		this.accentsString = firstString;
		
		Util.Log("KEY HELD DOWN: " + key + "\t" + firstString + "\t");
		
		//create accents buttons
		triggeringKey = buttonsForKey[key];
		accentButtons = new TextMeshProUGUI[firstString.Length];
		for (int i=0; i<firstString.Length; i++)
		{
			TextMeshProUGUI accentButtonText = Instantiate(keyPrefab);
			accentButtonText.transform.SetParent(transform);
			accentButtonText.rectTransform.anchorMin = triggeringKey.rectTransform.anchorMin;
			accentButtonText.rectTransform.anchorMax = triggeringKey.rectTransform.anchorMax;
			accentButtonText.rectTransform.pivot = triggeringKey.rectTransform.pivot;
			accentButtonText.transform.localPosition = new Vector3(triggeringKey.transform.localPosition.x, triggeringKey.transform.localPosition.y + triggeringKey.rectTransform.rect.height*i, 0);
			accentButtonText.transform.localScale = Vector3.one;

			accentButtonText.rectTransform.offsetMin = new Vector2(triggeringKey.rectTransform.offsetMin.x, accentButtonText.rectTransform.offsetMin.y);
			accentButtonText.rectTransform.offsetMax = new Vector2(triggeringKey.rectTransform.offsetMax.x, accentButtonText.rectTransform.offsetMax.y);

			accentButtonText.rectTransform.sizeDelta = triggeringKey.rectTransform.sizeDelta;

			accentButtonText.fontSize = triggeringKey.fontSize;

			accentButtonText.text = firstString[i]+"";
			
			
			Util.AddEventTriggerListener(accentButtonText.gameObject, EventTriggerType.PointerEnter, AccentEntered, firstString[i]+"");
			Util.AddEventTriggerListener(accentButtonText.gameObject, EventTriggerType.PointerExit, AccentExited);
			
			accentButtons[i] = accentButtonText;
		}
		
		//update background img
		accentsBackground.gameObject.SetActive(true);
		// The background is centred between the key and its top accent. It spans Length-1 rows,
		// for example six accents for a give five row-heights.
		accentsBackground.transform.localPosition = new Vector3(triggeringKey.rectTransform.localPosition.x, triggeringKey.transform.localPosition.y + triggeringKey.rectTransform.rect.height*(firstString.Length-1)/2, 0);
		accentsBackground.sizeDelta = new Vector2(triggeringKey.rectTransform.sizeDelta.x, triggeringKey.rectTransform.rect.height*(firstString.Length-1));
	}

	public void PointerReleased(string key)
	{
		if (accentButtons == null) { //didn't find any accents
			return;
		}
		
		//destroy the accent buttons
		if (accentButtons != null) {
			for (int i=0; i<accentButtons.Length; i++) {
				Destroy(accentButtons[i].gameObject);
			}
		}
		accentButtons = null;

		//disable the bg and selection bg
		accentsBackground.gameObject.SetActive(false);
		accentsSelection.gameObject.SetActive(false);
	}
	
	public void SetTextForActiveBoxAndMoveCursorToEnd(string text)
	{
		if (textToEdit != null) {
			textToEdit.text = text;
		}
		
		if (Cursor.singleton != null) {
			// The index is set before END_HACK is appended, so the cursor ends up before the
			// suffix.
			Cursor.singleton.lastCharIndex = text.Length;
		}
		
		if (textToEdit != null) {
			textToEdit.text = textToEdit.text + Cursor.END_HACK;
		}
		
		if (Cursor.singleton != null) {
			Cursor.singleton.MoveToLastCharIndex(false);
			if (Cursor.singleton.droplet != null) {
				Cursor.singleton.droplet.gameObject.SetActive(false);
			}
		}
	}

	[HideInInspector]
	public UnityCharNode rootCharNode;

	private string lastBestKey;

}
