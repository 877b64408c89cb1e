using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs coroutines for an owner on an object of its own and keeps track of those still running.
/// </summary>
public sealed class CoroutineManager : MonoBehaviour
{
	private readonly List<IEnumerator> running = new List<IEnumerator>();

	public new Coroutine StartCoroutine(IEnumerator routine)
	{
		return base.StartCoroutine(Track(routine));
	}

	public int RunningCoroutines()
	{
		return running.Count;
	}

	public void TraceRunningCoroutines()
	{
		Debug.Log("[CoroutineManager] " + name + ": " + running.Count + " running");
		foreach (IEnumerator routine in running)
		{
			Debug.Log("[CoroutineManager]   " + routine.GetType().Name);
		}
	}

	private IEnumerator Track(IEnumerator routine)
	{
		running.Add(routine);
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
		running.Remove(routine);
	}

	void OnDisable()
	{
		// Coroutines end with the object.
		running.Clear();
	}
}
