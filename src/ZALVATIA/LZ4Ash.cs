using System;
using K4os.Compression.LZ4;

namespace ZALVATIA
{
	/// <summary>
	/// LZ4 packing of the game's data: a packed buffer is the unpacked length (4 bytes, little-endian)
	/// followed by one LZ4 block.
	/// </summary>
	public static class LZ4Ash
	{
		private const int HeaderSize = 4;

		public static void Pack(ref byte[] input, ref byte[] output)
		{
			byte[] block = new byte[HeaderSize + LZ4Codec.MaximumOutputSize(input.Length)];
			WriteLength(block, input.Length);
			int packed = LZ4Codec.Encode(input, 0, input.Length, block, HeaderSize, block.Length - HeaderSize);
			if (packed < 0)
			{
				throw new InvalidOperationException("LZ4Ash: packing failed");
			}
			Array.Resize(ref block, HeaderSize + packed);
			output = block;
		}

		/// <summary>
		/// Unpacks what Pack made; throws on a malformed buffer.
		/// </summary>
		public static void Unpack(ref byte[] input, ref byte[] output)
		{
			if (input == null || input.Length < HeaderSize)
			{
				throw new FormatException("LZ4Ash: buffer too short");
			}
			int length = input[0] | (input[1] << 8) | (input[2] << 16) | (input[3] << 24);
			if (length < 0)
			{
				throw new FormatException("LZ4Ash: bad length");
			}
			byte[] data = new byte[length];
			int unpacked = LZ4Codec.Decode(input, HeaderSize, input.Length - HeaderSize, data, 0, length);
			if (unpacked != length)
			{
				throw new FormatException("LZ4Ash: malformed block");
			}
			output = data;
		}

		private static void WriteLength(byte[] buffer, int length)
		{
			buffer[0] = (byte)length;
			buffer[1] = (byte)(length >> 8);
			buffer[2] = (byte)(length >> 16);
			buffer[3] = (byte)(length >> 24);
		}
	}
}
