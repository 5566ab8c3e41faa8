/*
 * Animates dealing cards onto the table through the CustomAnimator queue. Each deal creates two
 * sprites, a shadow card and its partner, and records both in parallel arrays by card index.
 * Indexes 0 to 4 are community cards, 5 and 6 are the hero's hole cards, and 7 to 16 map to
 * opponentHoleCards slots. Hero and community cards flip to their face by squashing to zero height
 * and then expanding, while opponent cards stay face-down backs. The deal moves the dealing
 * opponent forward in z, and the Done callback moves it back.
 */
using UnityEngine;

public class CardAnimator : CustomAnimator {
	public GameObject cardPrefab;
	public GameObject dummyDealer;

	/// <summary>
	/// 0 means the dummy dealer deals; n above 0 means opponent n-1.
	/// </summary>
	[HideInInspector]
	public int dealerIndex;
	/// <summary>
	/// Sized 17 in Start, one slot per card index; RemoveAllCards relies on that length.
	/// </summary>
	[HideInInspector]
	public GameObject[] dealtCards;
	[HideInInspector]
	public GameObject[] dealtCards2;

	public GameObject[] opponentHoleCards;
	public GameObject[] opponentShowdownCards;
	public GameObject[] opponentDiscardedCards;
	public GameObject sprites;

	private int testPhase;
	private int testCycle;

	void Start () {
		dealtCards = new GameObject[17];
		dealtCards2 = new GameObject[17];
	}

	/// <summary>
	/// The z argument is ignored; the result always sits at z -8, in front of the table.
	/// </summary>
	public Vector3 DealerPosition(float z) {
		Vector3 pos;
		if (dealerIndex==0) {
			pos = dummyDealer.transform.position;
		} else {
			pos = GameBoard.ReturnOpponent(dealerIndex-1).transform.position;
		}
		return new Vector3(pos.x, pos.y, -8f);
	}

	/// <summary>
	/// Spaces cards 1.3 apart and centred on x 0: index 0 is at -2.6, index 2 at 0 and index 4 at
	/// 2.6.
	/// </summary>
	public Vector3 CommunityCardPosition(int cardIndex) {
		return new Vector3(-2.6f + 1.3f * cardIndex, 0.387f, 0);
	}

	/// <summary>
	/// Index 5 sits left of the other hole card; on wide devices both are raised by 0.1.
	/// </summary>
	public Vector3 HoleCardPosition(int cardIndex) {
		if (Util.UsingWideDeviceLikeTablet()) {
			if (cardIndex == 5) {
				return new Vector3(-2f, -4.51f, 0);
			}
			return new Vector3(-0.6f, -4.46f, -0.01f);
		}
		if (cardIndex == 5) {
			return new Vector3(-2f, -4.61f, 0);
		}
		return new Vector3(-0.6f, -4.56f, -0.01f);
	}

	public void Done(string arg){
		if (dealerIndex != 0) {
			// Restores the dealing opponent's z, which DealCardByName pushed to -5, by copying the
			// z of opponent dealerIndex%5. For example, dealerIndex 5 copies from opponent 0 onto
			// opponent 4.
			float z = GameBoard.ReturnOpponent(dealerIndex%5).transform.position.z;
			Opponent o = GameBoard.ReturnOpponent(dealerIndex-1);
			o.transform.position = new Vector3(o.transform.position.x, o.transform.position.y, z);
		}
		if (arg.Equals("last_hero")){
			Player.singleton.ShowFoldButton();
		}
	}

	public void DealCard(int cardIndex, int card) {
		DealCardByName(cardIndex, Deck.fullCardName(card));
	}

	public void DealCardByName(int cardIndex, string cardName) {
		Util.Log("DEAL CARD: " + cardIndex + "\t" + cardName);

		// Online play or disabled animations remove the hold before hero and opponent deals and
		// make the flip steps async, so play does not wait on them.
		bool dealAsync = Game.playingOnline || PlayerPrefs.GetInt("prefs_animation")==0;

		GameObject card = Instantiate(cardPrefab);
		card.transform.SetParent(sprites.transform);
		card.transform.localPosition = DealerPosition(0);

		card.GetComponent<SpriteRenderer>().sprite = GetSprite("card_shadow");
		// Community and hero shadows use alpha 0.4 and opponent shadows 0.5.
		if (cardIndex < 5) {
			Util.SetAlpha(card, 0.4f);
		} else if (cardIndex < 7) {
			Util.SetAlpha(card, 0.4f);
		} else {
			Util.SetAlpha(card, 0.5f);
		}

		// Stored before animating so RemoveAllCards can destroy the card even if the animation is
		// still running.
		dealtCards[cardIndex] = card;

		Vector3 prefabScale = card.transform.localScale;
		prefabScale = new Vector3(prefabScale.x, prefabScale.y, prefabScale.z);

		Vector3 finalScale = prefabScale;
		// Hero hole cards end at twice the prefab size.
		if (cardIndex==5 || cardIndex==6) {
			finalScale = prefabScale * 2;
		}

		//initial animation
		if (dealerIndex>0){
			//half size when being dealt to opponents
			card.transform.localScale = prefabScale * 0.42f;

			//when card is dealt the opponents move slightly forward
			Opponent o = GameBoard.ReturnOpponent(dealerIndex-1);
			// Every card dealt while an opponent deals moves that opponent to z -5; Done puts it
			// back.
			o.transform.position = new Vector3(o.transform.position.x, o.transform.position.y, -5);
		}

		float animTime = 0.15f;
		// Opponent cards travel faster, 0.1 s instead of 0.15 s.
		if (cardIndex >= 7) {
			animTime = 0.1f;
		}

		if (cardIndex < 5) {
			AddSound("deal_community");
			// Community deals always keep their 0.15 s hold, even when dealing is async.
			AddDelay(0.15f);
		} else if (cardIndex < 7) {
			AddSound("deal_hero");
			if (!dealAsync){
				AddDelay(0.15f);
			}
		} else {
			AddSound("deal_opponent");
			if (!dealAsync){
				AddDelay(0.15f);
			}
		}

		// Second sprite created at the same place and scale so the animation can move both
		// together.
		GameObject card2 = Instantiate(cardPrefab);
		card2.transform.SetParent(sprites.transform);
		card2.transform.localPosition = card.transform.localPosition;
		card2.transform.localScale = card.transform.localScale;

		dealtCards2[cardIndex] = card2;

		Util.Log("DEAL CARD: 5");
		CustomAnimation dealAnim = new CustomAnimation(card,animTime);
			dealAnim.gameObject2 = card2;
			dealAnim.async = true;
			dealAnim.position1 = DealerPosition(-1);
			if (cardIndex < 5){
				dealAnim.position2 = CommunityCardPosition(cardIndex);
			} else if (cardIndex < 7) {
				dealAnim.position2 = HoleCardPosition(cardIndex);
			}
			// Hero cards start at half their final scale, which is prefab size, and grow to double
			// on the way in.
			dealAnim.scale1 = dealAnim.scale2 = finalScale;
			if (cardIndex==5 || cardIndex==6) {
				dealAnim.scale1 = dealAnim.scale1 / 2;
			}

		Util.Log("DEAL CARD: 6");
		//for opponent, start with spinning card in the middle
		if (cardIndex >= 7) {                                          
			// Cards 13 to 16 get an extra full negative turn, so they spin around once more than
			// cards 7 to 12 on arrival.
			float offset = 0f;
			if (cardIndex >= 13) {
				offset = -360f;
			}
			float opponentArc = 0f;
			dealAnim.rotation2 = new Vector3(0,0, opponentHoleCards[cardIndex-7].transform.localEulerAngles.z + opponentArc + offset);
			dealAnim.position2 = opponentHoleCards[cardIndex-7].transform.localPosition;
			// Opponent cards start oversized in the middle of the table and shrink into their slot
			// at 1.4 times the prefab scale.
			dealAnim.scale1 = prefabScale * 6;
			dealAnim.scale2 = dealAnim.scale2 * 1.4f;
			dealAnim.imageName = "card_shadow_small";
			dealAnim.imageName2 = "back_small";
		}

		// When an opponent deals, this replaces any start scale set above, including the oversized
		// opponent start.
		if (dealerIndex>0){
			//always initial size for opponents
			dealAnim.scale1 = prefabScale * 0.42f;
		}

		AddAnimation(dealAnim);

		//get rid of first sprite / turn it to second sprite
		CustomAnimation finishAnim;
		// Hero and community cards flip: the squash takes height to 0, then the finish restores it
		// while switching the second sprite to the card face.
		if (cardIndex < 7) {
			CustomAnimation squashAnim = new CustomAnimation(card,0.15f);
			squashAnim.gameObject2 = card2;
			squashAnim.async = dealAsync;
			squashAnim.scale1 = finalScale;
			squashAnim.scale2 = new Vector3(finalScale.x, 0, finalScale.z);
			AddAnimation(squashAnim);

			finishAnim = new CustomAnimation(card,0.15f);
			finishAnim.async = dealAsync;
			finishAnim.gameObject2 = card2;
			finishAnim.scale1 = new Vector3(finalScale.x, 0, finalScale.z);
			finishAnim.scale2 = new Vector3(finalScale.x, finalScale.y, finalScale.z);
			finishAnim.imageName2 = cardName;
		} else {
			// Opponent cards finish instantly (duration 0), setting their final scale and the
			// small back images with no flip.
			float sizeMul = 1.4f;
			finishAnim = new CustomAnimation(card,0);
			finishAnim.async = true;
			finishAnim.gameObject2 = card2;
			finishAnim.newScale = new Vector3(finalScale.x * sizeMul, finalScale.y * sizeMul, finalScale.z * sizeMul);
			finishAnim.imageName = "card_shadow_small";
			finishAnim.imageName2 = "back_small";
		}

		// Every card ends with Done; only card 6, the last hero card, passes "last_hero" so the
		// fold button appears after the hero's hand is complete.
		finishAnim.endMethod = Done;
		if (cardIndex==6) {
			finishAnim.endArg = "last_hero";
		} else {
			finishAnim.endArg = "";
		}
		AddAnimation(finishAnim);

Util.Log("DEAL CARD: DONE");
	}
	
	/// <summary>
	/// Destroys both sprites for all 17 slots and clears the slots, so the arrays can be reused for
	/// the next deal.
	/// </summary>
	public void RemoveAllCards() {
		for (int i=0; i<17; i++) {
			if (dealtCards[i] != null) {
				Destroy(dealtCards[i]);
			}
			if (dealtCards2[i] != null) {
				Destroy(dealtCards2[i]);
			}
			dealtCards[i] = dealtCards2[i] = null;
		}
	}
}
