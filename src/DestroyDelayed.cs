using UnityEngine;

/// <summary>
/// Returns its object to the pool (or destroys it) once delay seconds have passed since it was
/// enabled; ForceTimeout ends the wait at once.
/// </summary>
public class DestroyDelayed : MonoBehaviour
{
	public float delay = 1.5f;

	private float timer;

	private void OnEnable()
	{
		timer = 0f;
	}

	public void ForceTimeout()
	{
		timer = delay;
	}

	private void Update()
	{
		timer += Time.deltaTime;
		if (timer >= delay)
		{
			timer = 0f;
			ZALVATIA.SceneManager.ObjectPools.Destroy(gameObject);
		}
	}
}
