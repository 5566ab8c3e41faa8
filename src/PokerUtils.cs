using System.Collections.Generic;

public class PokerUtils {
	public static void ShufflePseudoRandom<T>(CryptoUtil crypto, List<T> list) {
		for (int i = 0; i < list.Count; i++) {
			T temp = list[i];
			// Picks from positions i to Count-1, so items already placed are left alone; assumes
			// nextDouble stays below 1 so the index stays in range.
			int another = (int) (i + (list.Count-i) * crypto.nextDouble());
			list[i] = list[another];
			list[another] = temp;
		}
	}
}
