/*
 * Spins the object about its local forward axis at Speed degrees per second, in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
public sealed class MuzzleSpin : MonoBehaviour
{
	public float Speed = 50f;
	private void Start()
	{
	}
	private void Update()
	{
		base.transform.Rotate(Vector3.forward, Time.deltaTime * this.Speed);
	}
}
