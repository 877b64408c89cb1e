// Stand-in for the Google Play APK expansion (OBB) downloader plugin: this host is not an Android
// device, so there is no expansion storage, no expansion file and nothing to fetch.
using UnityEngine;

public static class GooglePlayDownloader
{
	public static bool RunningOnAndroid()
	{
		return false;
	}

	// The folder of the expansion files; none here.
	public static string GetExpansionFilePath()
	{
		return null;
	}

	// The path of the main expansion file in that folder, if there is one; none here.
	public static string GetMainOBBPath(string expansionFilePath)
	{
		return null;
	}

	public static void FetchOBB()
	{
		Debug.Log("[GooglePlayDownloader] no expansion file to fetch on this host");
	}
}
