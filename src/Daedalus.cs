/// <summary>
/// The game protocol's cipher for the points upload. It XORs the data, in place, with a keystream
/// from a 64-bit xorshift generator seeded with the key, so the length never changes and applying
/// it a second time with the same key gives back the original bytes (that is how the server
/// decrypts).
/// </summary>
public class Daedalus {
	public static void encrypt(byte[] data, long key) {
		ulong state = (ulong)key;
		if (state == 0) {
			state = 0x9E3779B97F4A7C15UL;
		}
		for (int i = 0; i < data.Length; i++) {
			state ^= state << 13;
			state ^= state >> 7;
			state ^= state << 17;
			data[i] ^= (byte)(state >> 56);
		}
	}
}
