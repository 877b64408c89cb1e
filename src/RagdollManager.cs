using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the number of simulating ragdolls down: each one settles (is frozen) after a few
/// seconds, and when too many run at once the oldest is frozen first.
/// </summary>
public sealed class RagdollManager : MonoSingletonAuto<RagdollManager>
{
	private const int maxActiveRagdolls = 6;
	private const float settleTime = 4f;

	private List<CharacterExplodeRagdoll> active = new List<CharacterExplodeRagdoll>();
	private List<float> startTimes = new List<float>();

	public void AddRagdoll(CharacterExplodeRagdoll ragdoll)
	{
		int index = active.IndexOf(ragdoll);
		if (index >= 0)
		{
			startTimes[index] = Time.time;
			return;
		}

		active.Add(ragdoll);
		startTimes.Add(Time.time);

		while (active.Count > maxActiveRagdolls)
		{
			StopAt(0);
		}
	}

	public void RemoveRagdoll(CharacterExplodeRagdoll ragdoll)
	{
		int index = active.IndexOf(ragdoll);
		if (index >= 0)
		{
			active.RemoveAt(index);
			startTimes.RemoveAt(index);
		}
	}

	private void StopAt(int index)
	{
		CharacterExplodeRagdoll ragdoll = active[index];
		active.RemoveAt(index);
		startTimes.RemoveAt(index);
		if (ragdoll != null)
		{
			ragdoll.StopRagdoll();
		}
	}

	private void Update()
	{
		for (int i = active.Count - 1; i >= 0; i--)
		{
			if (active[i] == null || Time.time - startTimes[i] >= settleTime)
			{
				StopAt(i);
			}
		}
	}
}
