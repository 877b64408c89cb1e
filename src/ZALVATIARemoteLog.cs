using UnityEngine;

/// <summary>
/// Flow milestones worth reading from a device log (level loads and the like).
/// </summary>
public static class ZALVATIARemoteLog
{
	public static void Log(string message)
	{
		Debug.Log("[REMOTE] " + message);
	}
}
