// Part of the Unity engine stand-in: the CRC-32 checksum (IEEE polynomial), used for the engine's
// stable name hashes (Animator.StringToHash) and for the chunks of PNG files (Texture2D.EncodeToPNG).
using System.Text;

namespace UnityEngine
{
	static class Crc32
	{
		static readonly uint[] table = MakeTable();

		static uint[] MakeTable()
		{
			uint[] t = new uint[256];
			for (uint n = 0; n < 256; n++) {
				uint c = n;
				for (int k = 0; k < 8; k++) {
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				}
				t[n] = c;
			}
			return t;
		}

		// Continues a running checksum over bytes [offset, offset + count).
		internal static uint Update(uint crc, byte[] data, int offset, int count)
		{
			uint c = crc ^ 0xFFFFFFFFu;
			for (int i = offset; i < offset + count; i++) {
				c = table[(c ^ data[i]) & 0xFF] ^ (c >> 8);
			}
			return c ^ 0xFFFFFFFFu;
		}

		internal static uint Of(string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
			return Update(0u, bytes, 0, bytes.Length);
		}
	}
}
