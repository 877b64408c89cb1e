using System;
using System.IO;
using System.IO.Compression;

namespace LibPack
{
    /// <summary>
    /// Unpacks the data files of a patch (see LibPatchApply.Apply): each is a raw Deflate stream
    /// (RFC 1951), unpacked with the framework's DeflateStream.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// The unpacked data does not fit in the output buffer.
        /// </summary>
        const int ErrorOutputTooSmall = -1;

        /// <summary>
        /// The packed data is not a valid Deflate stream.
        /// </summary>
        const int ErrorCorruptData = -2;

        /// <summary>
        /// Unpacks length bytes of src from offset into dst, which must be large enough. Returns
        /// the number of bytes unpacked, or a negative error code.
        /// </summary>
        public static int Decompress(byte[] src, int offset, int length, ref byte[] dst)
        {
            try
            {
                using (var input = new MemoryStream(src, offset, length, false))
                using (var deflate = new DeflateStream(input, CompressionMode.Decompress))
                {
                    int total = 0;
                    int read;
                    while (total < dst.Length && (read = deflate.Read(dst, total, dst.Length - total)) > 0)
                    {
                        total += read;
                    }
                    // A full buffer with more data behind it is an overflow.
                    if (total == dst.Length && deflate.ReadByte() >= 0)
                    {
                        return ErrorOutputTooSmall;
                    }
                    return total;
                }
            }
            catch (InvalidDataException)
            {
                return ErrorCorruptData;
            }
        }
    }
}
