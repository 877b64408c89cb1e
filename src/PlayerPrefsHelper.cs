/*
 * Stores settings in Unity PlayerPrefs under keys prefixed with the current profile's UID, so each
 * profile keeps its own values. Every read and write builds the key the same way, and reads return
 * the caller's fallback when the key is absent. Bools are stored as the ints 1 and 0.
 */
using UnityEngine;

public static class PlayerPrefsHelper
{
	public static bool ContainsKey(string key)
	{
		string storageKey = GenerateStorageKey(key);
		return PlayerPrefs.HasKey(storageKey);
	}

	public static void WriteInt(string key, int val)
	{
		string storageKey = GenerateStorageKey(key);
		PlayerPrefs.SetInt(storageKey, val);
	}

	public static int ReadInt(string key, int fallback)
	{
		string storageKey = GenerateStorageKey(key);
		return PlayerPrefs.GetInt(storageKey, fallback);
	}

	public static void WriteBool(string key, bool val)
	{
		string storageKey = GenerateStorageKey(key);
		int iVal = (val ? 1 : 0);
		PlayerPrefs.SetInt(storageKey, iVal);
	}

	public static bool ReadBool(string key, bool fallback)
	{
		string storageKey = GenerateStorageKey(key);
		int iFallback = (fallback ? 1 : 0);
		// Only a stored 1 reads as true; any other int stored under the key reads as false.
		return PlayerPrefs.GetInt(storageKey, iFallback) == 1;
	}

	public static void WriteString(string key, string val)
	{
		string storageKey = GenerateStorageKey(key);
		PlayerPrefs.SetString(storageKey, val);
	}

	public static string ReadString(string key, string fallback)
	{
		string storageKey = GenerateStorageKey(key);
		return PlayerPrefs.GetString(storageKey, fallback);
	}

	public static void WriteFloat(string key, float val)
	{
		string storageKey = GenerateStorageKey(key);
		PlayerPrefs.SetFloat(storageKey, val);
	}

	public static float ReadFloat(string key, float fallback)
	{
		string storageKey = GenerateStorageKey(key);
		return PlayerPrefs.GetFloat(storageKey, fallback);
	}

	private static string GenerateStorageKey(string suffix)
	{
		// A UID u and the key "sound" give "u_sound". Changing this format would leave existing
		// saved values under keys that are no longer read.
		return (string)MonoSingletonAuto<ProfileManager>.Instance.GetUID() + "_" + suffix;
	}
}
