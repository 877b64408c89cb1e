/// <summary>
/// Unpacks content bundles that were shipped compressed. Content is packed with the same LZ4
/// packer as the server's data files (ZALVATIA.LZ4Ash).
/// </summary>
public static class AssetCompressor
{
    /// <summary>
    /// Decompresses a packed bundle and writes the result to deviceFile, replacing any file there.
    /// A corrupt input throws and no file is written.
    /// </summary>
    public static void DecompressBytes(byte[] bytes, string deviceFile)
    {
        byte[] packed = bytes;
        byte[] unpacked = null;
        ZALVATIA.LZ4Ash.Unpack(ref packed, ref unpacked);
        System.IO.File.WriteAllBytes(deviceFile, unpacked);
    }
}
