using UnityEngine;

/// <summary>
/// Pauses every IPauseable object while the application is paused (sent to the background) and
/// resumes them when it comes back.
/// </summary>
public sealed class PauseManager : MonoSingletonAuto<PauseManager>
{
	void OnApplicationPause(bool pause)
	{
		foreach (MonoBehaviour b in FindObjectsOfType<MonoBehaviour>())
		{
			IPauseable p = b as IPauseable;
			if (p != null)
			{
				p.OnPause(pause);
			}
		}
	}
}
