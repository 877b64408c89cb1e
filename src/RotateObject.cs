/*
 * Spins the object about its local up axis at Speed degrees per second, in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
public sealed class RotateObject : MonoBehaviour
{
	public float Speed = 50f;
	private void Start()
	{
	}
	private void Update()
	{
		base.transform.Rotate(Vector3.up, Time.deltaTime * this.Speed);
	}
}
