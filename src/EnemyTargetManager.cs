/*
 * A singleton that holds one EnemyTargetGroup per side. Asking for a group re-evaluates both
 * groups at most once per frame. Before evaluating, it lets TargetMarkerManager process
 * cover-point markers against the main camera.
 */
using UnityEngine;

public class EnemyTargetManager : MonoSingletonAuto<EnemyTargetManager>
{
	public enum Loyalty
	{
		None = 0,
		Attacker,
		Defender
	}


	public EnemyTargetManager()
	{
	}

	/// <summary>
	/// Maps None, or any other value, to None.
	/// </summary>
	public Loyalty GetOppositeLoyalty(Loyalty loyalty)
	{
		switch (loyalty)
		{
		case Loyalty.Attacker:
			return Loyalty.Defender;
		case Loyalty.Defender:
			return Loyalty.Attacker;
		default:
			return Loyalty.None;
		}
	}

	/// <summary>
	/// Every call may first re-evaluate, so the returned group is current for this frame; None
	/// gives null.
	/// </summary>
	public EnemyTargetGroup GetEnemyTargetGroup(Loyalty loyalty)
	{
		EvaluateEnemyTargetGroups();
		switch (loyalty)
		{
		case Loyalty.Attacker:
			return enemyGroupAttacker;
		case Loyalty.Defender:
			return enemyGroupDefender;
		default:
			return null;
		}
	}

	public void EvaluateEnemyTargetGroups()
	{
		// The frame-count guard makes repeated calls within one frame return at once.
		if (Time.frameCount == enemyTargetGroupFrameCount)
		{
			return;
		}
		enemyTargetGroupFrameCount = Time.frameCount;

		if (TargetMarkerManager.Instance != null && CameraManager.GetMainCamera() != null)
		{
			TargetMarkerManager.Instance.ProcessCoverPointActiveMarkers(CameraManager.GetMainCamera());
		}

		// Initialise enemy group
		enemyGroupAttacker.EvaluateEnemyTargets();
		enemyGroupDefender.EvaluateEnemyTargets();
	}

	private int enemyTargetGroupFrameCount = 0;
	private EnemyTargetGroup enemyGroupAttacker = new EnemyTargetGroup(Loyalty.Attacker);
	private EnemyTargetGroup enemyGroupDefender = new EnemyTargetGroup(Loyalty.Defender);
}
