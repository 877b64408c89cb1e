using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shares one string object between equal strings read from data files, and counts per class field
/// how many copies that saved.
/// </summary>
public static class GlobalStringCache
{
	private static readonly Dictionary<string, string> cache = new Dictionary<string, string>();
	private static readonly Dictionary<string, int> sharedCounts = new Dictionary<string, int>();

	/// <summary>
	/// The cached string equal to s (s itself the first time).
	/// </summary>
	public static string String(string s, Type owner, string field)
	{
		if (s == null)
		{
			return null;
		}
		string cached;
		if (cache.TryGetValue(s, out cached))
		{
			string key = owner.Name + "." + field.Trim();
			int count;
			sharedCounts.TryGetValue(key, out count);
			sharedCounts[key] = count + 1;
			return cached;
		}
		cache[s] = s;
		return s;
	}

	/// <summary>
	/// Replaces each string of the array by its cached copy.
	/// </summary>
	public static void Strings(string[] strings, Type owner, string field)
	{
		if (strings == null)
		{
			return;
		}
		for (int i = 0; i < strings.Length; i++)
		{
			strings[i] = String(strings[i], owner, field);
		}
	}

	public static void Log()
	{
		Debug.Log("[GlobalStringCache] " + cache.Count + " distinct strings");
		foreach (KeyValuePair<string, int> pair in sharedCounts)
		{
			Debug.Log("[GlobalStringCache] " + pair.Key + ": " + pair.Value + " shared");
		}
	}
}
