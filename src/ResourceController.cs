using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A scene singleton that runs the asynchronous work of its screens (scene and asset loads, dialogs)
/// as its own coroutines and counts them, so callers can wait until it is no longer busy.
/// </summary>
public class ResourceController<T> : MonoSingleton<T> where T : ResourceController<T>
{
	private int busyCount;

	public new Coroutine StartCoroutine(IEnumerator routine)
	{
		return base.StartCoroutine(Track(routine));
	}

	/// <summary>
	/// Number of coroutines started through this controller that are still running.
	/// </summary>
	public int ResourceBusyCount()
	{
		return busyCount;
	}

	public bool ResourceBusy()
	{
		return busyCount > 0;
	}

	private IEnumerator Track(IEnumerator routine)
	{
		busyCount++;
		while (true)
		{
			bool more;
			try
			{
				more = routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more)
			{
				break;
			}
			yield return routine.Current;
		}
		busyCount--;
	}
}
