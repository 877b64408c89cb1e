using System;
using System.Collections;
using System.Collections.Generic;
using ZALVATIA;
using UnityEngine;
using UnityEngine.SceneManagement;

// "Alex" is a standalone mount script for the AssetBundle system.  Includes GUI.
// Add this to an initial scene to just see asset loading working in isolation.
public class Alex : MonoSingletonAuto<Alex>
{
	private AssetRef assetRef;
	private Vector2 scrollPosA = Vector2.zero;
	private Vector2 scrollPosB = Vector2.zero;
	private int startIndex;
	private bool bootComplete;
	private string progressText = string.Empty;

	void OnGUI()
	{
		if (progressText != string.Empty)
		{
			GUILayout.Button(progressText, new GUILayoutOption[2] { GUILayout.Width(Screen.width), GUILayout.Height(Screen.height) });
			return;
		}
#if UNITY_EDITOR
		if (GUILayout.Button("load files", GUILayout.Width(Screen.width), GUILayout.Height(Screen.height / 16)))
			LoadFiles();
#endif
		if (GUILayout.Button("Mount StreamingAssets data", new GUILayoutOption[2] { GUILayout.Width(Screen.width), GUILayout.Height(Screen.height / 16) }))
			MountData(false);
		if (GUILayout.Button("Mount Patch data", new GUILayoutOption[2] { GUILayout.Width(Screen.width), GUILayout.Height(Screen.height / 16) }))
			MountData(true);
		if (!bootComplete)
			return;

		var assetList = MonoSingletonAuto<AssetManager>.Instance.FileList;
		var count = assetList.assetInfo.Count;
		var buttonCount = 100;
		scrollPosA = GUILayout.BeginScrollView(scrollPosA, new GUILayoutOption[1] { GUILayout.Height(Screen.height / 4) });
		for (var i = 0; i < count / buttonCount; i++)
		{
			if (GUILayout.Button((i * buttonCount) + " - " + ((i + 1) * buttonCount), new GUILayoutOption[1] { GUILayout.Width(Screen.width) }))
				startIndex = i * buttonCount;
		}
		GUILayout.EndScrollView();
		scrollPosB = GUILayout.BeginScrollView(scrollPosB);
		for (var index = startIndex; index < startIndex + buttonCount && index < count; index++)
		{
			var assetInfo = assetList.assetInfo[index];
			var assetName = assetInfo.sourcePath.Substring(assetInfo.sourcePath.LastIndexOf("/"));
			if (GUILayout.Button(assetName, new GUILayoutOption[1] { GUILayout.Width(Screen.width) }))
				LoadAndLogAsset(assetInfo.sourcePath);
		}
		GUILayout.EndScrollView();
	}

	private void LoadAndLogAsset(string name)
	{
		var assetRef = AssetManager.LoadAsset(name, (AssetRef _ref) =>
		{
			Debug.Log("Loaded : " + name);
			AssetManager.lsof(1);
		}, true);
	}

	private void LoadFiles()
	{
		var file = "TEX_VFX.unity3d";
		var file2 = "PF_ENTH_RES_GoldStorage.unity3d";
		var file3 = "ATL_Placements01_dm";
		var file4 = "PF_WEP_RED_1Handed_00";
		var bundle = LoadAndLogFile(Application.persistentDataPath + "/" + file);
		var bundle2 = LoadAndLogFile(Application.persistentDataPath + "/" + file2);
		var bundle3 = LoadAndLogFile(Application.persistentDataPath + "/" + file3);
		var bundle4 = LoadAndLogFile(Application.persistentDataPath + "/" + file4);
		bundle.Unload(true);
		bundle2.Unload(true);
		bundle3.Unload(true);
		bundle4.Unload(true);
		bundle = LoadAndLogFile(Application.streamingAssetsPath + "/" + file);
		bundle2 = LoadAndLogFile(Application.streamingAssetsPath + "/" + file2);
		bundle3 = LoadAndLogFile(Application.streamingAssetsPath + "/" + file3);
		bundle4 = LoadAndLogFile(Application.streamingAssetsPath + "/" + file4);
		bundle.Unload(true);
		bundle2.Unload(true);
		bundle3.Unload(true);
		bundle4.Unload(true);
	}

	private AssetBundle LoadAndLogFile(string path)
	{
		Debug.Log("******************************************");
		Debug.Log("LOAD : " + path);
		var bundle = AssetBundle.LoadFromFile(path);
		AssetManager.lsof(1);
		return bundle;
	}

	private void MountData(bool remote)
	{
		bootComplete = false;
		if (remote)
			StartCoroutine(UpdatePatches());
		else
			StartCoroutine(UpdateContent());
	}

	private IEnumerator UpdatePatches()
	{
		yield break;
	}

	private IEnumerator UpdateContent()
	{
		string[] localContentPackages = new string[]
		{
			"00_base|"
		};
		string[] remoteContentPackages = new string[0];

		bool done = false;
		var result = AssetManager.ContentUpdateResult.none;

		progressText = "Updating Content ";

		StartCoroutine(MonoSingletonAuto<AssetManager>.Instance.UpdateContent(localContentPackages, remoteContentPackages, string.Empty, ( _result ) =>
		{
			if ( _result == AssetManager.ContentUpdateResult.successStartingInstall )
			{
				return;
			}

			result = _result;
			done = true;
		} ) );

		while ( !done )
			yield return null;
		progressText = string.Empty;
		bootComplete = true;
	}
}
