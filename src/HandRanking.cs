/*
 * Scores poker hands as single integers, where a larger number means a stronger hand, and turns
 * those integers back into English phrases. rankFiveCards sorts five cards by rank and packs a
 * category from 1 to 9 into bits 20–23, with up to five deciding ranks in 4-bit slots below it.
 * findBestHandRank passes every 5-card subset of two hole cards plus five board cards through
 * determineHandRank and keeps the maximum. It memoises that maximum in an LRU cache that init must
 * create first. getRankName, KickerString and the name helpers read the same slots back out.
 */
using System.Collections.Generic;

public class HandRanking {
	/// <summary>
	/// Rank slots sit at shifts 16, 12, 8, 4 and 0, and ranks 2–14 fit in a nibble, so everything
	/// below bit 20 stays under 1&lt;&lt;20. Any value in a higher category therefore compares
	/// greater than every value in a lower one.
	/// </summary>
	private const int STRAIGHT_FLUSH = 9 << 20;
	private const int FOUR_OF_A_KIND = 8 << 20;
	private const int FULL_HOUSE = 7 << 20;
	private const int FLUSH = 6 << 20;
	private const int STRAIGHT = 5 << 20;
	private const int THREE_OF_A_KIND = 4 << 20;
	private const int TWO_PAIR = 3 << 20;
	private const int PAIR = 2 << 20;
	private const int HIGH_CARD = 1 << 20;

	/// <summary>
	/// Indexed by each card's rank minus 2 (0–12); cacheValues fills ranks5 with suits ignored and
	/// flushRanks5 with flushes counted.
	/// </summary>
	private static int[,,,,] ranks5 = new int[13,13,13,13,13];
	private static int[,,,,] flushRanks5 = new int[13,13,13,13,13];
	/// <summary>
	/// Keyed by the seven card values in call order; it stays null until init runs, and
	/// Statistics.Init calls init.
	/// </summary>
	private static LRU<string, int> bestCache = null;

	public static void init() {
		bestCache = new LRU<string, int>(100000);
	}

	/// <summary>
	/// Selection sort by rank, ascending: each pass takes the lowest-ranked unused card, with 99 as
	/// a sentinel above any rank. Equal ranks keep their input order because the test is strict.
	/// Reads only the first five entries and leaves the input unchanged.
	/// </summary>
	public static int[] sort5Hand(int[] hand) {
		int[] banned = new int[5];
		int[] sorted = new int[5];

		for (int i = 0; i < 5; i++) {
			int lowest = 99;
			int lowest_card = 0;
			int lowest_pos = 0;

			for (int j = 0; j < 5; j++) {
				if (banned[j] != 1) {
					int rank = Deck.returnCardRank(hand[j]);
					if (rank < lowest) {
						lowest = rank;
						lowest_card = hand[j];
						lowest_pos = j;
					}
				}
			}

			sorted[i] = lowest_card;
			banned[lowest_pos] = 1;
		}

		return sorted;
	}

	/// <summary>
	/// Same selection sort as sort5Hand, over seven positions.
	/// </summary>
	public static int[] sort7Hand(int[] hand) {
		int[] banned = new int[7];
		int[] sorted = new int[7];

		for (int i = 0; i < 7; i++) {
			int lowest = 99;
			int lowest_card = 0;
			int lowest_pos = 0;

			for (int j = 0; j < 7; j++) {
				if (banned[j] != 1) {
					int rank = Deck.returnCardRank(hand[j]);
					if (rank < lowest) {
						lowest = rank;
						lowest_card = hand[j];
						lowest_pos = j;
					}
				}
			}

			sorted[i] = lowest_card;
			banned[lowest_pos] = 1;
		}

		return sorted;
	}

	public static int rankFiveCards(int[] hand, bool includeFlush) {
		// note that the following looks for a hand with EXACTLY five cards
		int[] hand5 = sort5Hand(hand);

		// determine whether the five cards are sequential
		int rank0 = Deck.returnCardRank(hand5[0]);
		int rank1 = Deck.returnCardRank(hand5[1]);
		int rank2 = Deck.returnCardRank(hand5[2]);
		int rank3 = Deck.returnCardRank(hand5[3]);
		int rank4 = Deck.returnCardRank(hand5[4]);

		bool straight = false;
		int highCardInStraight = 0;
		// Works only because the cards are sorted ascending; a pair anywhere breaks the chain.
		if (rank1 == rank0 + 1 &&
			rank2 == rank1 + 1 &&
			rank3 == rank2 + 1 &&
			rank4 == rank3 + 1) {
			straight = true;
			highCardInStraight = rank4;
		}
		// low ace
		if (rank4 == 14 && rank0 == 2 && rank1 == 3 && rank2 == 4 && rank3 == 5) {
			straight = true;
			highCardInStraight = rank3;
		}

		// determine whether the five cards have the same suit
		bool flush = isFlushed(hand5);

		// With includeFlush false, suits are ignored: a straight flush scores as STRAIGHT and a
		// flush as whatever its ranks give.
		if (includeFlush) {
			if (straight) {
				if (flush) {
					return STRAIGHT_FLUSH + (highCardInStraight << 16);
				}
			}
		}

		// put each rank into a bucket
		int[] ranks = new int[15];
		ranks[rank0]++;
		ranks[rank1]++;
		ranks[rank2]++;
		ranks[rank3]++;
		ranks[rank4]++;

		for (int i = 14; i >= 2; i--) {
			if (ranks[i] == 4) {
				for (int j = 2; j <= 14; j++) {
					if (ranks[j] == 1) {
						// Quad rank at shift 16 and kicker at 12; for example, four 9s with a king
						// give (8<<20)+(9<<16)+(13<<12).
						return FOUR_OF_A_KIND + (i << 16) + (j << 12);
					}
				}
			}
		}

		for (int i = 14; i >= 2; i--) {
			for (int j = 14; j >= 2; j--) {
				if (ranks[i] == 3 && ranks[j] == 2) {
					// Trips at shift 16 and pair at 12, so 3s full of aces still loses to 4s full
					// of 2s.
					return FULL_HOUSE + (i << 16) + (j << 12);
				}
			}
		}

		if (includeFlush) {
			if (flush) {
				// Fills all five slots, highest rank first, so flushes compare card by card.
				return FLUSH + (rank4 << 16) + (rank3 << 12) + (rank2 << 8) + (rank1 << 4) + rank0;
			}
		}

		if (straight) {
			return STRAIGHT + (highCardInStraight << 16);
		}

		// A full house has already returned, so the other two ranks are singles. Each kicker
		// shifts in below the previous one, which leaves the trips at shift 8. For example,
		// 7,7,7,K,2 gives (7<<8)+(13<<4)+2.
		for (int i = 14; i >= 2; i--) {
			if (ranks[i] == 3) {
				int highestThreeCard = i;
				for (int j = 14; j >= 2; j--) {
					if (ranks[j] == 1) {
						highestThreeCard = (highestThreeCard<<4) + j;
					}
				}
				
				return THREE_OF_A_KIND + highestThreeCard;
			}
		}

		// j stays below i, so the first hit is the top pair with the next pair below it. The
		// result holds the high pair at shift 8, the low pair at 4 and the kicker at 0.
		for (int i = 14; i >= 3; i--) {
			for (int j = i-1; j >= 2; j--) {
				if (ranks[i] == 2 && ranks[j] == 2) {
					int twoPairHighest = (i<<4) + j;

					for (int k = 14; k >= 2; k--) {
						if (ranks[k] == 1) {
							twoPairHighest = (twoPairHighest<<4) + k;
						}
					}

					return TWO_PAIR + twoPairHighest;
				}
			}
		}

		// Pair rank ends at shift 12, with its three kickers at 8, 4 and 0 in descending order.
		for (int i = 14; i >= 2; i--) {
			if (ranks[i] == 2) {
				int twoCard = i;
				for (int j = 14; j >= 2; j--) {
					if (ranks[j] == 1) {
						twoCard = (twoCard<<4) + j;
					}
				}
				
				return PAIR + twoCard;
			}
		}

		return HIGH_CARD + (rank4 << 16) + (rank3 << 12) + (rank2 << 8) + (rank1 << 4) + rank0;
	}

	/// <summary>
	/// Masks out the slots and returns the category number, 1–9.
	/// </summary>
	public static int getRankValue(int rank) {
		return (rank & 0x00F00000) >> 20;
	}

	/// <summary>
	/// Only when both values give the same phrase from getRankName does it scan the slots from
	/// shift 16 down and name the larger card at the first slot that differs. It returns "" when
	/// the phrases differ or every slot matches.
	/// </summary>
	public static string KickerString(int rank1, int rank2) {
		string rank1String = getRankName(rank1);
		string rank2String = getRankName(rank2);

		if (!rank1String.Equals(rank2String)) {
			return "";
		}

		for (int i = 4; i >= 0; i--) {
			int subRank1 = (rank1>>(4*i))&0x0F;
			int subRank2 = (rank2>>(4*i))&0x0F;

			if (subRank1 > subRank2) {
				return "\n" + Deck.longNameFromRank(subRank1) + " Kicker";
			} else if (subRank2 > subRank1) {
				return "\n" + Deck.longNameFromRank(subRank2) + " Kicker";
			}
		}

		return "";
	}

	/// <summary>
	/// Walks the slots from shift 0 upward and prepends each name, so the highest slot reads first.
	/// Zero slots, left where a category fills fewer than five, are skipped.
	/// </summary>
	public static string getSubRankName(int rank) {
		string rankString = "";
		for (int i = 0; i < 5; i++) {
			int subRank = (rank>>(4*i))&0x0F;
			if (subRank == 0) {
				continue;
			}
			rankString = Deck.getCardNameFromRank(subRank) + rankString;
		}
		return rankString;
	}

	/// <summary>
	/// Checks only the first five entries.
	/// </summary>
	public static bool isFlushed(int[] cards) {
		int suit0 = Deck.returnSuit(cards[0]);
		int suit1 = Deck.returnSuit(cards[1]);
		int suit2 = Deck.returnSuit(cards[2]);
		int suit3 = Deck.returnSuit(cards[3]);
		int suit4 = Deck.returnSuit(cards[4]);

		bool flush = false;
		if (suit0 == suit1 &&
			suit1 == suit2 &&
			suit2 == suit3 &&
			suit3 == suit4) {
			flush = true;
		}

		return flush;
	}

	/// <summary>
	/// Builds the 21 five-card subsets of seven cards by leaving out each pair i &lt; j. Cards keep
	/// their input order, and at least seven are needed.
	/// </summary>
	public static List<int[]> createPermutations(int[] cards) {
		List<int[]> permutations = new List<int[]>();
		for (int i = 0; i < 7; i++) {
			for (int j = i+1; j < 7; j++) {
				int[] permutation = new int[5];
				int current = 0;
				for (int k = 0; k < 7; k++) {
					if (k != i && k != j) {
						permutation[current++] = cards[k];
					}
				}
				permutations.Add(permutation);
			}
		}
		return permutations;
	}

	/// <summary>
	/// Places the hole cards first, then the five board cards.
	/// </summary>
	public static List<int[]> createPermutations(int[] holeCards, int[] publicCards) {
		int[] cards = new int[7];
		cards[0] = holeCards[0];
		cards[1] = holeCards[1];
		for (int i = 0; i < 5; i++) {
			cards[2+i] = publicCards[i];
		}
		return createPermutations(cards);
	}

	public static void cacheValues() {
		Util.Log("Caching 5-card Hand Values...");
		for (int i = 0; i < 2; i++) {
			// Steps by 4 through Deck.deck, taking one card per rank with non-decreasing indices, so
			// each rank multiset is visited once. Pass i=1 fills the flush table, where all five
			// cards share a suit.
			for (int j1 = 3; j1 < 52; j1 += 4) {
				for (int k1 = j1; k1 < 52; k1 += 4) {
					for (int n1 = k1; n1 < 52; n1 += 4) {
						for (int q1 = n1; q1 < 52; q1 += 4) {
							for (int w1 = q1; w1 < 52; w1 += 4) {
								int[] hand = new int[5];

								// The five nested loops over 13 positions each, with
								// non-decreasing indices, run C(17,5) = 6188 times per pass; rank
								// minus 2 maps 2–14 onto the 0–12 table indices.
								int j2 = Deck.returnCardRank(Deck.deck[j1])-2;
								int k2 = Deck.returnCardRank(Deck.deck[k1])-2;
								int n2 = Deck.returnCardRank(Deck.deck[n1])-2;
								int q2 = Deck.returnCardRank(Deck.deck[q1])-2;
								int w2 = Deck.returnCardRank(Deck.deck[w1])-2;

								hand[0] = Deck.deck[j1];
								hand[1] = Deck.deck[k1];
								hand[2] = Deck.deck[n1];
								hand[3] = Deck.deck[q1];
								hand[4] = Deck.deck[w1];

								if (i == 1) {
									flushRanks5[j2,k2,n2,q2,w2] = rankFiveCards(hand, true);
								} else {
									ranks5[j2,k2,n2,q2,w2] = rankFiveCards(hand, false);
								}
							}
						}
					}
				}
			}
		}
		Util.Log("done");

		Util.Log("Caching 7-card Hand Values...");
		// Same walk over seven positions, C(19,7) = 50388 times, each scoring the 21 five-card
		// subsets with suits ignored.
		for (int j1 = 3; j1 < 52; j1 += 4) {
			for (int k1 = j1; k1 < 52; k1 += 4) {
				for (int n1 = k1; n1 < 52; n1 += 4) {
					for (int q1 = n1; q1 < 52; q1 += 4) {
						for (int w1 = q1; w1 < 52; w1 += 4) {
							for (int j2 = w1; j2 < 52; j2 += 4) {
								for (int k2 = j2; k2 < 52; k2 += 4) {
									int[] cards = new int[7];
									
									Deck.returnCardRank(Deck.deck[j1]);
									Deck.returnCardRank(Deck.deck[k1]);
									Deck.returnCardRank(Deck.deck[n1]);
									Deck.returnCardRank(Deck.deck[q1]);
									Deck.returnCardRank(Deck.deck[w1]);
									Deck.returnCardRank(Deck.deck[j2]);
									Deck.returnCardRank(Deck.deck[k2]);
									
									cards[0] = Deck.deck[j1];
									cards[1] = Deck.deck[k1];
									cards[2] = Deck.deck[n1];
									cards[3] = Deck.deck[q1];
									cards[4] = Deck.deck[w1];
									cards[5] = Deck.deck[j2];
									cards[6] = Deck.deck[k2];

									int maxRank = 0;
									List<int[]> perms = createPermutations(cards);
									for (int i=0; i<perms.Count; i++) {
										int rank = rankFiveCards(perms[i], false);
										if (rank > maxRank) {
											maxRank = rank;
										}
									}
								}
							}
						}
					}
				}
			}
		}
		Util.Log("done");
	}

	/// <summary>
	/// The flag comes from the cards' own suit check, so a five-card flush is scored as a flush.
	/// </summary>
	public static int determineHandRank(int[] cards) {
		int[] sortedCards = sort5Hand(cards);
		bool includeFlush = isFlushed(sortedCards);
		return rankFiveCards(sortedCards, includeFlush);
	}

	public static int findBestHandRank(int[] holeCards, int[] publicCards) {
		int[] suits = new int[4];

		for (int i = 0; i < 5; i++) {
			suits[Deck.returnSuit(publicCards[i])]++;
		}

		suits[Deck.returnSuit(holeCards[0])]++;
		suits[Deck.returnSuit(holeCards[1])]++;

		// The key lists card values in the order given, so the same cards in another order are
		// cached separately.
		string key = holeCards[0] + "_" + 
			holeCards[1] + "_" + 
			publicCards[0] + "_" + 
			publicCards[1] + "_" + 
			publicCards[2] + "_" + 
			publicCards[3] + "_" + 
			publicCards[4];

		int value;
		if (bestCache.TryGetValue(key, out value)) {
			return value;
		}

		// Zero is below any scored hand, because the lowest category, HIGH_CARD, starts at 1<<20.
		int bestRank = 0;

		List<int[]> perms = createPermutations(holeCards, publicCards);
		for (int i = 0; i < perms.Count; i++) {
			int rank = determineHandRank(perms[i]);
			if (rank > bestRank) {
				bestRank = rank;
			}
		}

		bestCache.Put(key, bestRank);

		return bestRank;
	}

	public static string cardNameInRank(int rank, int pos) {
		int rank1 = (rank >> (4 * pos))&0x0F;
		return Deck.longNameFromRank(rank1);
	}

	public static string pluralNameInRank(int rank, int pos) {
		int rank0 = (rank >> (4 * pos))&0x0F;
		return Deck.pluralCardNameFromRank(rank0);
	}

	/// <summary>
	/// Each phrase reads the slot where rankFiveCards put that category's deciding rank. That is
	/// shift 16 for quads and full-house trips, 12 for a pair, and 8 for trips and the higher of
	/// two pairs. A value outside the nine categories, such as 0, yields null.
	/// </summary>
	public static string getRankName(int rank) {
		int rankBase = rank & 0x00F00000;

		string highCard = cardNameInRank(rank, 4);
		string secondHighestPair = pluralNameInRank(rank, 1);
		string secondHighestPairAfterTwo = pluralNameInRank(rank, 2);
		string highestPair = pluralNameInRank(rank, 3);
		string highTwoPair = pluralNameInRank(rank, 4);

		switch (rankBase) {
		case STRAIGHT_FLUSH:
			// An ace-high straight flush is named a royal flush.
			if (highCard.Equals("Ace")) {
				return "a Royal Flush";
			}
			return "a Straight Flush, " + highCard + " high";
		case FOUR_OF_A_KIND:
			return "Four " + highTwoPair;
		case FULL_HOUSE:
			return "a Full House, " + highTwoPair + " over " + highestPair;
		case FLUSH:
			return "a Flush, " + highCard + " high";
		case STRAIGHT:
			return "a Straight, " + highCard + " high";
		case THREE_OF_A_KIND:
			return "Three " + secondHighestPairAfterTwo;
		case TWO_PAIR:
			return "Two Pair, " + secondHighestPairAfterTwo + " and " + secondHighestPair;
		case PAIR:
			return "A Pair of " + highestPair;
		case HIGH_CARD:
			return "the High Card, " + highCard;
		}
		return null;
	}
}
