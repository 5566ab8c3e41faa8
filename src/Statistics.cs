/*
 * Estimates a hand's strength against a number of opponents and returns two figures: the win rate
 * and the mean category gap over beaten hands. Init must run first: it creates the caches and
 * numbers every unordered card pair, then loads stored preflop tables for one to five opponents.
 * determineOdds reads a preflop table when no board card is known. Otherwise it runs simulateOdds
 * and caches the result by exact card key.
 */
using System.Collections.Generic;
using UnityEngine;

public class Statistics {
	static Dictionary<int, Pair<double, double>>[] holeCardOdds = new Dictionary<int, Pair<double, double>>[5];
	static Dictionary<int, int> pairIndices = null;

	static LRU<string, Pair<double, double>> oddsCache = null;

	private static bool initialized = false;
	private static bool loaded = false;

	public static void Init() {
		if (initialized) {
			return;
		}
		initialized = true;

		Util.Log("INITIALIZING STATISTICS");

		HandRanking.init();

		oddsCache = new LRU<string, Pair<double, double>>(100000);

		for (int i = 0; i < 5; i++) {
			holeCardOdds[i] = new Dictionary<int, Pair<double, double>>();
		}

		int current = 0;
		pairIndices = new Dictionary<int, int>();
		for (int i = 0; i < Deck.deck.Length; i++) {
			for (int j = 0; j < Deck.deck.Length; j++) {
				if (i != j) {
					// Both orders of a card pair share one index; with 52 cards the indices run
					// 0–1325.
					int pair0 = (Deck.deck[i]<<8) + Deck.deck[j];
					int pair1 = (Deck.deck[j]<<8) + Deck.deck[i];
					if (!pairIndices.ContainsKey(pair0) && !pairIndices.ContainsKey(pair1)) {
						pairIndices.Add(pair0, current);
						pairIndices.Add(pair1, current);
						current++;
					}
				}
			}
		}

		loadHoleCardOdds();
	}

	public static int getPairIndex(int card1, int card2) {
		int pair0 = (card1<<8) + card2;
		// The Dictionary indexer throws KeyNotFoundException for a pair never numbered, such as a
		// card paired with itself.
		int index = pairIndices[pair0];

		return index;
	}

	public static Pair<double, double> simulateOdds(int[] holeCards, int[] knownPublicCards, int numOpponents) {
		int[] publicCards = new int[5];
		Deck usedCards = new Deck();

		double percentAverage = 0.0;
		int percentCount = 0;

		int handCount = 0;

		int times = 1000;

		for (int i = 0; i < times; i++) {
			usedCards.reset();
			usedCards.removeCard(holeCards[0]);
			usedCards.removeCard(holeCards[1]);

			for (int j = 0; j < 5; j++) {
				// A 0 marks an unknown board card, which is drawn at random each trial.
				if (knownPublicCards[j] != 0) {
					usedCards.removeCard(knownPublicCards[j]);
				}
			}

			for (int j = 0; j < 5; j++) {
				if (knownPublicCards[j] != 0) {
					publicCards[j] = knownPublicCards[j];
				} else {
					publicCards[j] = usedCards.removeRandomCard();
				}
			}
			int nnRank = HandRanking.findBestHandRank(holeCards, publicCards);
			int nnHighestBit = HandRanking.getRankValue(nnRank);

			bool handGood = true;
			for (int j = 0; j < numOpponents; j++) {
				int opponentRank = HandRanking.findBestHandRank(new int[] {
					usedCards.removeRandomCard(), 
					usedCards.removeRandomCard()
				}, publicCards);

				// A tie counts as a loss, so handGood needs a strictly higher rank than every
				// opponent.
				if (opponentRank >= nnRank) {
					handGood = false;
				} else {
					int opponentHighestBit = HandRanking.getRankValue(opponentRank);
					// Category difference; for example, a flush (6) over a pair (2) adds 4.
					percentAverage += (nnHighestBit - opponentHighestBit);
					percentCount++;
				}
			}
			if (handGood) {
				handCount++;
			}
		}

		// For example, 430 clean wins in 1000 trials give 0.43.
		double handProb = handCount * 1.0 / times;

		double percentProb = 0.0;

		if (percentCount != 0) {
			percentProb = percentAverage / percentCount;
		}
		return new Pair<double, double>(handProb, percentProb);
	}

	public static Pair<double, double> determineOdds(int[] holeCards, int[] knownPublicCards, int numOpponents) {
		string key = holeCards[0] + "_" + 
			holeCards[1] + "_" + 
			knownPublicCards[0] + "_" + 
			knownPublicCards[1] + "_" + 
			knownPublicCards[2] + "_" + 
			knownPublicCards[3] + "_" + 
			knownPublicCards[4];

		Pair<double, double> cachedValue;
		if (oddsCache.TryGetValue(key, out cachedValue)) {
			return cachedValue;
		}

		bool preFlop = true;
		for (int i = 0; i < 5; i++) {
			if (knownPublicCards[i] != 0) {
				preFlop = false;
				break;
			}
		}

		if (preFlop) {
			int pairIndex = getPairIndex(holeCards[0], holeCards[1]);

			Pair<double, double> bestStats;
			// numOpponents must be 1–5 to index the table; this branch returns without caching.
			holeCardOdds[numOpponents-1].TryGetValue(pairIndex, out bestStats);

			return bestStats;
		}

		Pair<double, double> stats = simulateOdds(holeCards, knownPublicCards, numOpponents);

		oddsCache.Put(key, stats);

		return stats;
	}

	public static void loadHoleCardOdds() {
		if (loaded) {
			return;
		}

		loaded = true;

		Util.Log("Loading hole card odds");

		for (int i = 1; i <= 5; i++) {
			Message m = new Message(Util.LoadResourceBytes("hole_card_odds_" + i));
			for (int j = 0; j < Deck.deck.Length; j++) {
				for (int k = j+1; k < Deck.deck.Length; k++) {
					// k starts above j, so this test never skips; each file holds one record per
					// unordered pair.
					if (j == k) {
						continue;
					}

					int pair0 = m.read4Bytes();
					int winPercent = m.read4Bytes();
					int valuePercent = m.read4Bytes();
					// Integers are scaled by 10000, so a stored 4523 becomes 0.4523; entries are
					// keyed by each record's first value.
					holeCardOdds[i-1].Add(pair0, new Pair<double, double>(winPercent/10000.0, valuePercent/10000.0));
				}
			}
		}

		Util.Log("Hole card odds loaded");
	}
}
