using System;
using System.Collections.Generic;

/// <summary>
/// Extension methods on lists and arrays used across the game.
/// </summary>
public static class CollectionExtensionMethods
{
	/// <summary>
	/// Adds item unless the list holds an equal one already.
	/// </summary>
	public static void AddUnique<T>(this IList<T> list, T item)
	{
		if (!list.Contains(item))
		{
			list.Add(item);
		}
	}

	public static void Swap<T>(this IList<T> list, int a, int b)
	{
		T item = list[a];
		list[a] = list[b];
		list[b] = item;
	}

	/// <summary>
	/// Removes and returns the item at index.
	/// </summary>
	public static T Pop<T>(this List<T> list, int index)
	{
		T item = list[index];
		list.RemoveAt(index);
		return item;
	}

	public static T Get<T>(this IList<T> list, int index)
	{
		return list[index];
	}

	/// <summary>
	/// Index of the first item from startIndex on that matches, or -1.
	/// </summary>
	public static int FindIndex<T>(this IList<T> list, int startIndex, Predicate<T> match)
	{
		for (int i = startIndex; i < list.Count; i++)
		{
			if (match(list[i]))
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Index of the first item that matches, or -1.
	/// </summary>
	public static int FindIndex<T>(this IList<T> list, Predicate<T> match)
	{
		return FindIndex(list, 0, match);
	}

	/// <summary>
	/// An item picked with UnityEngine.Random.
	/// </summary>
	public static T GetRandom<T>(this IList<T> list)
	{
		return list[UnityEngine.Random.Range(0, list.Count)];
	}
}
