/*
 * Makes sure the Android main expansion (OBB) file is present before the game goes on.
 * DownloadObb_Async, run as a coroutine, calls CheckDownload, which on Android removes stale .obb
 * files and starts a fetch when no main file is found, then polls IsDownloadComplete every half
 * second. Nothing waits when the build setting for expansion files is off.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ZALVATIA;
using UnityEngine;

public class DownloadObb : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	
	}

    public static IEnumerator DownloadObb_Async() {
        if (ZALVATIABuildSettings.UseAPKExpansionFiles) {
            CheckDownload();
        
            while (!IsDownloadComplete()) {
                yield return new WaitForSeconds(0.5f);
            }
        }
    }
    
	/// <summary>
	/// Builds the expected name main.&lt;versionCode&gt;.&lt;packageName&gt;.obb from the running
	/// app's package info through JNI and deletes every other .obb file in the expansion folder.
	/// </summary>
	public static void DeleteOldFiles(){
		
		string obbPath = GooglePlayDownloader.GetExpansionFilePath();
		
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			AndroidJavaObject ca = jc.GetStatic<AndroidJavaObject>("currentActivity");
			
			// Get package name
			string packageName = ca.Call<string>("getPackageName");
			
			// Get version code
			AndroidJavaObject packageManager = ca.Call<AndroidJavaObject>("getPackageManager");
			AndroidJavaObject packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo", packageName, 0);
			
			int versionCode = packageInfo.Get<int>("versionCode");
			
			string mainPath = string.Format("{0}/main.{1}.{2}.obb", obbPath, versionCode, packageName);
			
			
			if(Directory.Exists(obbPath)){
				string[] filePaths = Directory.GetFiles(obbPath, "*.obb");
				foreach (string filePath in filePaths)
					if(filePath != mainPath){
						File.Delete(filePath);
				}
			}
		}
	}

	public static void CheckDownload(){
		if( !GooglePlayDownloader.RunningOnAndroid() ){
			return;
		}
		
		DeleteOldFiles();
		
		string expPath = GooglePlayDownloader.GetExpansionFilePath();
		
		if(expPath != null){
			string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
			
			if(string.IsNullOrEmpty(mainPath)){
				GooglePlayDownloader.FetchOBB();
			}
		}
	}

	/// <summary>
	/// Complete as soon as GetMainOBBPath returns a non-empty path.
	/// </summary>
	public static bool IsDownloadComplete(){
		string expPath = GooglePlayDownloader.GetExpansionFilePath();
		
		string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
		
		if(string.IsNullOrEmpty(mainPath)){
			return false;
		}
		
		return true;
	}
}
