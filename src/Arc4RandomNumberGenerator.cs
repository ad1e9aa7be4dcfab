using System.Security.Cryptography;

/// <summary>
/// ARC4 (RC4) keystream generator, like arc4random: the key schedules a 256-byte state and each
/// output byte comes from the keystream. The shared generator behind CryptographicallyRandomNumber
/// is keyed from the system's secure random source and drops the first 3072 bytes (RC4-drop).
/// </summary>
public class Arc4RandomNumberGenerator
{
	private const int DROP_BYTES = 3072;

	private static Arc4RandomNumberGenerator shared;
	private static readonly object sharedLock = new object();

	private readonly byte[] state = new byte[256];
	private int i;
	private int j;

	public Arc4RandomNumberGenerator(byte[] key) {
		for (int n = 0; n < 256; n++) {
			state[n] = (byte)n;
		}
		int k = 0;
		for (int n = 0; n < 256; n++) {
			k = (k + state[n] + key[n % key.Length]) & 0xFF;
			byte temp = state[n];
			state[n] = state[k];
			state[k] = temp;
		}
		i = 0;
		j = 0;
	}

	public byte NextByte() {
		i = (i + 1) & 0xFF;
		j = (j + state[i]) & 0xFF;
		byte temp = state[i];
		state[i] = state[j];
		state[j] = temp;
		return state[(state[i] + state[j]) & 0xFF];
	}

	/// <summary>
	/// Four keystream bytes, big-endian, as an unsigned 32-bit value.
	/// </summary>
	public uint NextUInt() {
		return ((uint)NextByte() << 24) | ((uint)NextByte() << 16) | ((uint)NextByte() << 8) | NextByte();
	}

	/// <summary>
	/// A random number from 0 to int.MaxValue (31 bits of the keystream), so callers can take it
	/// modulo a count without a negative result.
	/// </summary>
	public static int CryptographicallyRandomNumber() {
		lock (sharedLock) {
			if (shared == null) {
				byte[] key = new byte[32];
				using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) {
					rng.GetBytes(key);
				}
				shared = new Arc4RandomNumberGenerator(key);
				for (int n = 0; n < DROP_BYTES; n++) {
					shared.NextByte();
				}
			}
			return (int)(shared.NextUInt() & 0x7FFFFFFF);
		}
	}
}
