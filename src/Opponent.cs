/*
 * Drives one opponent seat's visuals: stack and bet labels, the action bubble, chip bets, and card
 * reveal and fold animations. PushChips splits an amount into denomination chips and animates them
 * from the stack to the bet spot. It records them in chipsOnTable with their denomination index as
 * the name, which GameBoard reads when it gathers the pot or pays a winner. Fades are either set
 * at once or queued as animations on the seat's ChipAnimator or the CardAnimator. FoldHand and
 * DisableOpponent dim the seat; EnableOpponent restores it and lets ShowHand reveal again for the
 * next hand.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class Opponent : MonoBehaviour {
	/// <summary>
	/// Seat number starting at 1; the seat's cards are dealt indices 7 + (opponentNum-1)*2 and the
	/// one after, so seat 1 uses 7 and 8.
	/// </summary>
	public int opponentNum;

	public CardAnimator cardAnimator;
	public TextMeshProUGUI actionText;
	public TextMeshProUGUI stackText;
	public TextMeshProUGUI pushText;

	public GameObject blackCircle;

	public GameObject sprites;
	
	public GameObject stackCenter;
	public GameObject chipPrefab;
	
	public GameObject pushLoc;
	
	[HideInInspector]
	public ChipAnimator animator;
	
	/// <summary>
	/// Current stack amount, kept in step with stackText by SetStack.
	/// </summary>
	[HideInInspector]
	public int chipsInStack;
	/// <summary>
	/// Amount bet in front of the seat; setting it to zero also empties chipsOnTable.
	/// </summary>
	[HideInInspector]
	public int pushChips;
	/// <summary>
	/// Chip GameObjects bet this round, each named with its denomination index.
	/// </summary>
	[HideInInspector]
	public List<GameObject> chipsOnTable;
	
	/// <summary>
	/// Set by ShowHand so the cards are revealed only once; EnableOpponent clears it.
	/// </summary>
	private bool cardsShown;

	// Use this for initialization
	void Start () {
		// chipsOnTable must exist before PushChips or any GameBoard gathering reads it.
		chipsOnTable = new List<GameObject>();
		
		animator = this.gameObject.GetComponent<ChipAnimator>();
		Util.SetAlpha(actionText, 0);
		Util.SetAlpha(stackText, 0.8f);
		Util.SetAlpha(this.gameObject, 0.8f);
		Util.SetAlpha(blackCircle, 0);
	}
	
	public void PushChips(string message, int numChips) {
		ShowActionMessage(message, true);
	  // Chip count per denomination, indexed like GameBoard.chipValues.
	  int[] numChipsChipValue = ChipAnimator.ChipBreakdown(numChips);
	  // totalValue is the bet passed to the animator: the existing push plus the value of the new
	  // chips. Example: pushChips 20 and a breakdown of one 25 and two 10s gives 65.
	  int totalValue = pushChips;
	  int numChipsCount = 0;
	  for (int a=0; a<4; a++) {
	      for (int b=0; b<numChipsChipValue[a]; b++) {
	          totalValue += GameBoard.chipValues[a];
	      }
	      numChipsCount += numChipsChipValue[a];
	  }
	  Sounds.ChipSound(numChipsCount, animator, false);
		int curValue = 0;
	  for (int a=0; a<4; a++) {
	      for (int b=0; b<numChipsChipValue[a]; b++) {
	      	GameObject ch = Instantiate(chipPrefab);
					
					int chipValue = GameBoard.chipValues[a];
					// Cookie sprites on the first table in cookie mode, numbered chip sprites up
					// to 5000, and k/M-named sprites for larger denominations.
					if (AppConfig.grandmaUsesCookies > 0 && Game.tableNum == 0) {
						ch.GetComponent<SpriteRenderer>().sprite = animator.GetSprite(""+chipValue+"c");
					} else if (chipValue <= 5000) {
						ch.GetComponent<SpriteRenderer>().sprite = animator.GetSprite("chip"+chipValue+"b");
					} else {
						if (chipValue == 10000) { 	 ch.GetComponent<SpriteRenderer>().sprite = animator.GetSprite("chip10k"); }
						if (chipValue == 50000) { 	 ch.GetComponent<SpriteRenderer>().sprite = animator.GetSprite("chip50k"); }
						if (chipValue == 100000) { 	 ch.GetComponent<SpriteRenderer>().sprite = animator.GetSprite("chip100k"); }
						if (chipValue == 500000) { 	 ch.GetComponent<SpriteRenderer>().sprite = animator.GetSprite("chip500k"); }
						if (chipValue == 1000000) {  ch.GetComponent<SpriteRenderer>().sprite = animator.GetSprite("chip1M"); }
						if (chipValue == 5000000) {  ch.GetComponent<SpriteRenderer>().sprite = animator.GetSprite("chip5M"); }
					}
					
					// Each chip sits on a faded shadow placed at the stack centre. The chip is a
					// child of the shadow at z -0.1, and from here on the shadow is what gets
					// animated, named and stored.
					GameObject sh = Instantiate(chipPrefab);
					Util.SetAlpha(sh, 0.4f);
					sh.GetComponent<SpriteRenderer>().sprite = animator.GetSprite("chip_shadow");
					sh.transform.SetParent(sprites.transform);
					sh.transform.localPosition = new Vector3(stackCenter.transform.localPosition.x, stackCenter.transform.localPosition.y, -3.01f);
					
					ch.transform.SetParent(sh.transform);
					ch.transform.localPosition = new Vector3(0, 0, -0.1f);
					ch = sh;
					
	        // curValue counts chips across all denominations so the last one is flagged;
	        // chipsOnTable.Count is read before this chip is added.
	        animator.AnimateChip(false, sh, numChipsCount, curValue, curValue == numChipsCount-1, totalValue, new Vector3(ch.transform.localScale.x*0.25f,ch.transform.localScale.y*0.25f,10), ch.transform.localScale, pushLoc.transform.localPosition, chipsOnTable.Count);
	        ch.transform.localScale = Vector3.zero;
	        // GatherChipsToPot and CollectChipsForWinner parse this denomination index back into a
	        // value.
	        ch.name = ""+a;
	        chipsOnTable.Add(ch);
					
					curValue++;
	      }
	  }
	  // The stack drops by the requested amount, not by totalValue.
	  SetStack(chipsInStack - numChips);
	}
	
	/// <summary>
	/// A near-instant step puts both card layers at the showdown slot with zero scale. A 0.25 s
	/// step then grows them to the slot's scale and swaps in the named face. cardIndex-7 maps the
	/// dealt index onto the opponent slot arrays.
	/// </summary>
	private void ShowCard(int cardIndex, bool async, string cardName) {
		GameObject shadow1 = cardAnimator.dealtCards[cardIndex];
		GameObject shadow2 = cardAnimator.dealtCards2[cardIndex];
		shadow1.gameObject.SetActive(true);
		shadow2.gameObject.SetActive(true);
		
		Util.SetAlpha(shadow1, 1f);
		Util.SetAlpha(shadow2, 1f);
		shadow1.transform.localPosition = new Vector3(shadow1.transform.localPosition.x, shadow1.transform.localPosition.y, cardAnimator.opponentShowdownCards[cardIndex-7].transform.localPosition.z);
		Vector3 tempScale = cardAnimator.opponentShowdownCards[cardIndex-7].transform.localScale;
		CustomAnimation anim = new CustomAnimation(shadow1, 0.01f);
		anim.gameObject2 = shadow2;
		anim.position1 = cardAnimator.opponentShowdownCards[cardIndex-7].transform.localPosition;
		anim.scale1 = Vector3.zero;
		cardAnimator.AddAnimation(anim);
		
		anim = new CustomAnimation(shadow1, 0.25f);
		anim.async = async;
		anim.gameObject2 = shadow2;
		anim.scale1 = Vector3.zero;
		anim.scale2 = new Vector3(tempScale.x, tempScale.y, tempScale.z);
		anim.imageName2 = cardName;
		cardAnimator.AddAnimation(anim);
	}
	
	/// <summary>
	/// After 1 s (0 s with animations off), fades the body and stack label to 0.2 and the action
	/// text and circle to 0, over 0.5 s.
	/// </summary>
	public IEnumerator DisableOpponent() {
		if (CustomAnimation.noAnimation) {
			yield return new WaitForSeconds(0);
		} else {
			yield return new WaitForSeconds(1);
		}
		float t = 0.5f;
		float a = 0.2f;
		CustomAnimation anim = new CustomAnimation(this.gameObject, t);
		anim.alpha2 = a;
		anim.async = true;
		animator.AddAnimation(anim);
		anim = new CustomAnimation(actionText, t);
		anim.alpha2 = 0;
		anim.async = true;
		animator.AddAnimation(anim);
		anim = new CustomAnimation(stackText, t);
		anim.alpha2 = a;
		anim.async = true;
		animator.AddAnimation(anim);
		anim = new CustomAnimation(blackCircle, t);
		anim.alpha2 = 0;
		anim.async = true;
		animator.AddAnimation(anim);
	}
	
	/// <summary>
	/// Resets at once to the same 203/255 body opacity the board fades portraits in to.
	/// </summary>
	public void EnableOpponent() {
		Util.SetAlpha(this.gameObject, (203.0f / 255.0f));
		Util.SetAlpha(stackText, (195.0f / 255.0f));
		cardsShown = false;
		Util.SetAlpha(actionText, 0);
		Util.SetAlpha(blackCircle, 0);
	}
	
	/// <summary>
	/// Hides the action bubble after 2 s, or after 0.25 s with animations off.
	/// </summary>
	public IEnumerator FadeMessage() {
		if (CustomAnimation.noAnimation) {
			yield return new WaitForSeconds(0.25f);
		} else {
			yield return new WaitForSeconds(2);
		}
		float t = 0.5f;
		CustomAnimation anim = new CustomAnimation(actionText, t);
		anim.alpha2 = 0;
		anim.async = true;
		animator.AddAnimation(anim);
		
		anim = new CustomAnimation(blackCircle, t);
		anim.alpha2 = 0;
		anim.async = true;
		animator.AddAnimation(anim);
	}
	
	/// <summary>
	/// With autoFade false the message stays; FoldHand uses this and leaves the fade to
	/// DisableOpponent.
	/// </summary>
	public void ShowActionMessage(string message, bool autoFade) {
		actionText.GetComponent<TextMeshProUGUI>().text = message;
		Util.SetAlpha(actionText, 0.8f);
		Util.SetAlpha(blackCircle, 0.65f);
		if (autoFade) {
			StartCoroutine(FadeMessage());
		}
	}
	
	/// <summary>
	/// Slides a card from its hole slot to its discard slot and fades it out, using six times each
	/// slot's scale and the slots' rotations.
	/// </summary>
	private void TossCard(int cardIndex, bool async) {
		GameObject card = cardAnimator.dealtCards[cardIndex];
		GameObject otherCard = cardAnimator.dealtCards2[cardIndex];
		
		CustomAnimation anim;
		anim = new CustomAnimation(card, 0.50f);
		anim.gameObject2 = otherCard;
		anim.position1 = cardAnimator.opponentHoleCards[cardIndex-7].transform.localPosition;
		anim.position2 = cardAnimator.opponentDiscardedCards[cardIndex-7].transform.localPosition;
		anim.scale1 = cardAnimator.opponentHoleCards[cardIndex-7].transform.localScale * 6;
		anim.scale2 = cardAnimator.opponentDiscardedCards[cardIndex-7].transform.localScale * 6;
		anim.rotation1 = cardAnimator.opponentHoleCards[cardIndex-7].transform.localEulerAngles;
		anim.rotation2 = cardAnimator.opponentDiscardedCards[cardIndex-7].transform.localEulerAngles;
		anim.alpha2 = 0f;
		anim.async = async;
		cardAnimator.AddAnimation(anim);
	}
	
	public void FoldHand() {
		ShowActionMessage("FOLD", false);
		TossCard(7+(opponentNum-1)*2, true);
		TossCard(7+(opponentNum-1)*2+1, false);
		StartCoroutine(DisableOpponent());
	}
	
	public void ShowHand(int cardValue1, int cardValue2) {
		// Ignored after the first call until EnableOpponent clears the flag.
		if (cardsShown) { return; }	
		ShowCard(7 + (opponentNum-1)*2, true, Deck.fullCardName(cardValue1));
		ShowCard(7 + (opponentNum-1)*2+1, false, Deck.fullCardName(cardValue2));
		cardsShown = true;
  }
	
	/// <summary>
	/// Same label format as the pot: a cent suffix on table 0 in cookie mode, a dollar prefix
	/// otherwise.
	/// </summary>
	public void SetStack(int numChips) {
		chipsInStack = numChips;
		if (AppConfig.grandmaUsesCookies > 0 && Game.tableNum == 0) {
			stackText.text = StringUtils.NumericAbbreviation(chipsInStack)+"¢";
		} else {
			stackText.text = "$"+StringUtils.NumericAbbreviation(chipsInStack);
		}
	}
	
	/// <summary>
	/// Zero hides the label and drops the references from chipsOnTable without destroying the
	/// GameObjects, so callers copy the list first, as ReturnAllPushChipsAndClear does.
	/// </summary>
	public void SetPushChips(int numChips) {
		pushChips = numChips;
		if (numChips == 0) {
			Util.SetAlpha(pushText, 0);
			chipsOnTable.Clear();
			return;
		}
		if (AppConfig.grandmaUsesCookies > 0 && Game.tableNum == 0) {
			pushText.text = StringUtils.NumericAbbreviation(numChips)+"¢";
		} else {
			pushText.text = "$"+StringUtils.NumericAbbreviation(numChips);
		}
		Util.SetAlpha(pushText, 0.8f);
	}
}
