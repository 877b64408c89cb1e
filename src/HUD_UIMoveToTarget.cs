using UnityEngine;

/// <summary>
/// Moves its object from where it is to the target's position over duration seconds (the HUD's star
/// flying to the slot of a newly earned star); setting a target starts the move.
/// </summary>
public class HUD_UIMoveToTarget : MonoBehaviour
{
	public float duration = 1.0f;

	private GameObject target = null;
	private Vector3 startPosition;
	private float elapsed = 0.0f;

	public GameObject Target
	{
		get { return target; }
		set
		{
			target = value;
			startPosition = transform.position;
			elapsed = 0.0f;
		}
	}

	private void Update()
	{
		if (target == null)
		{
			return;
		}
		elapsed += Time.deltaTime;
		float t = (duration > 0.0f) ? Mathf.Clamp01(elapsed / duration) : 1.0f;
		transform.position = Vector3.Lerp(startPosition, target.transform.position, t);
	}
}
