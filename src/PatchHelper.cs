/// <summary>
/// Reads the download figures of a patch from the header values the patcher has parsed. Both
/// are -1 until the header (file 0) has been processed.
/// </summary>
public static class PatchHelper
{
    /// <summary>
    /// Header key holding the summed byte length of every patch data file.
    /// </summary>
    public const string TotalDownloadSizeKey = "TotalOutputFileLen";

    /// <summary>
    /// Header key holding the number of patch files, header included.
    /// </summary>
    public const string NumPatchFilesKey = "NumOutputFiles";

    public static int TotalDownloadSize(LibPatchApply.Apply pa)
    {
        return HeaderValue(pa, TotalDownloadSizeKey);
    }

    public static int NumPatchFiles(LibPatchApply.Apply pa)
    {
        return HeaderValue(pa, NumPatchFilesKey);
    }

    private static int HeaderValue(LibPatchApply.Apply pa, string key)
    {
        int value;
        if (pa.Options.TryGetValue(key, out value))
        {
            return value;
        }
        return -1;
    }
}
