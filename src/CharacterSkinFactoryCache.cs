using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Holds at most maxFactories skin factories keyed by friendly ID; when full, only a factory
/// reporting Unused is released to make room.
/// </summary>
public class CharacterSkinFactoryCache
{
	Dictionary<string, CharacterSkinFactory> skinFactoryMap = new Dictionary<string, CharacterSkinFactory>();

	int maxFactories;
	public CharacterSkinFactoryCache(int max)
	{
		maxFactories = max;
	}

	public void GetSkinFactory(string friendlyID, Action<CharacterSkinFactory> del)
	{
		if (skinFactoryMap.ContainsKey(friendlyID))
		{
			del(skinFactoryMap[friendlyID]);
			return;
		}

		// Eviction removes at most one entry, so if every factory is in use the count stays at the
		// cap and the caller gets null.
		if (skinFactoryMap.Count == maxFactories)
		{
			// Find the first unused one
			string target = string.Empty;
			foreach (KeyValuePair<string, CharacterSkinFactory> kvp in skinFactoryMap)
			{
				if (kvp.Value.Unused())
				{
					target = kvp.Key;
					break;
				}
			}

			if (target != string.Empty)
			{
				skinFactoryMap[target].Release();
				skinFactoryMap.Remove(target);
			}
		}

		if (skinFactoryMap.Count < maxFactories)
		{
			// The factory is stored only when the callback runs, so two requests for the same ID
			// before it completes each create a factory; the later one is released and the
			// stored one is kept.
			MonoSingletonAuto<CharacterManager>.Instance.CreateCharacterSkinFactory(friendlyID, (factory) => {
				CharacterSkinFactory existing;
				if (skinFactoryMap.TryGetValue(friendlyID, out existing) && existing != factory)
				{
					if (factory != null)
						factory.Release();
					del(existing);
					return;
				}
				skinFactoryMap[friendlyID] = factory;
				del(factory);
			});
		}
		else
		{
			del(null);
		}
	}

	public void Release()
	{
		foreach(var kvp in skinFactoryMap)
		{
			kvp.Value.Release();
		}
		skinFactoryMap.Clear();
	}
}
