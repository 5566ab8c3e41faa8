using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Random numbers and stable hashes. An instance is a pseudo-random stream of its own, seeded from
/// the system's cryptographic generator; the static members draw from that generator directly and
/// may be called from any thread.
/// </summary>
public class CryptoUtil {
	private Random generator;

	public CryptoUtil() {
		generator = new Random(RandomNumberGenerator.GetInt32(int.MaxValue));
	}

	/// <summary>
	/// Next value of this instance's stream, in [0, 1).
	/// </summary>
	public double nextDouble() {
		lock (generator) {
			return generator.NextDouble();
		}
	}

	/// <summary>
	/// A value in [0, 1) with 53 random bits.
	/// </summary>
	public static double random() {
		byte[] bytes = new byte[8];
		RandomNumberGenerator.Fill(bytes);
		ulong bits = BitConverter.ToUInt64(bytes, 0) >> 11;
		return bits / (double)(1UL << 53);
	}

	/// <summary>
	/// A value in [min, max).
	/// </summary>
	public static double random(double min, double max) {
		return min + (max - min) * random();
	}

	/// <summary>
	/// The first 8 bytes of the SHA-256 of n, with the sign bit cleared, so the same n always gives
	/// the same non-negative value.
	/// </summary>
	public static long hash64(int n) {
		byte[] digest = SHA256.HashData(BitConverter.GetBytes(n));
		return BitConverter.ToInt64(digest, 0) & long.MaxValue;
	}

	/// <summary>
	/// 24 bits of the SHA-256 of the string's UTF-8 bytes as a fraction in [0, 1).
	/// </summary>
	public static float hashFloat(string s) {
		byte[] digest = SHA256.HashData(Encoding.UTF8.GetBytes(s));
		int bits = (digest[0] << 16) | (digest[1] << 8) | digest[2];
		return bits / 16777216f;
	}
}
