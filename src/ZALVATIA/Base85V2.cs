using System;

namespace ZALVATIA
{
	/// <summary>
	/// Base85 text of bytes with lengths known up front, so callers can size their buffers: each
	/// 4-byte group (big-endian) becomes 5 characters, least significant digit first, in Base85's
	/// alphabet; a trailing group of 1 to 3 bytes becomes 2 to 4 characters, with no padding.
	/// </summary>
	public static class Base85V2
	{
		/// <summary>
		/// The lengths of one encoding or decoding.
		/// </summary>
		public struct Lengths
		{
			public int SrcLen;
			public int DstLen;
		}

		private const string Alphabet = "!$()*,-./0123456789:=?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[<]^_`abcdefghijklmnopqrstuvwxyz{|}~";

		private static int[] digitOf;

		public static Lengths GetEncodeLen(byte[] src)
		{
			int rem = src.Length % 4;
			return new Lengths { SrcLen = src.Length, DstLen = src.Length / 4 * 5 + (rem > 0 ? rem + 1 : 0) };
		}

		public static Lengths GetDecodeLen(string src)
		{
			int rem = src.Length % 5;
			if (rem == 1)
			{
				throw new OverflowException("Base85V2: a trailing group of one character");
			}
			return new Lengths { SrcLen = src.Length, DstLen = src.Length / 5 * 4 + (rem > 0 ? rem - 1 : 0) };
		}

		public static void Encode(byte[] src, byte[] dst, Lengths lengths)
		{
			int si = 0;
			int di = 0;
			while (si < lengths.SrcLen)
			{
				int count = System.Math.Min(4, lengths.SrcLen - si);
				uint value = 0;
				for (int k = 0; k < count; k++)
				{
					value = (value << 8) | src[si + k];
				}
				int digits = count == 4 ? 5 : count + 1;
				for (int k = 0; k < digits; k++)
				{
					dst[di + k] = (byte)Alphabet[(int)(value % 85)];
					value /= 85;
				}
				si += count;
				di += digits;
			}
		}

		/// <summary>
		/// Decodes src into dst; a character outside the alphabet throws OverflowException.
		/// </summary>
		public static void Decode(string src, byte[] dst, Lengths lengths)
		{
			if (digitOf == null)
			{
				int[] table = new int[128];
				for (int i = 0; i < table.Length; i++)
				{
					table[i] = -1;
				}
				for (int i = 0; i < Alphabet.Length; i++)
				{
					table[Alphabet[i]] = i;
				}
				digitOf = table;
			}
			int si = 0;
			int di = 0;
			while (si < lengths.SrcLen)
			{
				int digits = System.Math.Min(5, lengths.SrcLen - si);
				ulong value = 0;
				ulong place = 1;
				for (int k = 0; k < digits; k++)
				{
					char c = src[si + k];
					int d = c < 128 ? digitOf[c] : -1;
					if (d < 0)
					{
						throw new OverflowException("Base85V2: '" + c + "' is not a Base85 character");
					}
					value += (ulong)d * place;
					place *= 85;
				}
				int count = digits == 5 ? 4 : digits - 1;
				if (value >> (8 * count) != 0)
				{
					throw new OverflowException("Base85V2: group out of range");
				}
				for (int k = count - 1; k >= 0; k--)
				{
					dst[di + k] = (byte)value;
					value >>= 8;
				}
				si += digits;
				di += count;
			}
		}
	}
}
