/*
 * Rotates its object in local space each frame, at per-axis rates in degrees per second.
 */
using UnityEngine;

public class SpinXYZ : UnityEngine.MonoBehaviour
{
	Transform		trans;
	public int		spinRateX;
	public int		spinRateY;
	public int		spinRateZ;

	void Start()
	{
		trans = transform;
	}
	void Update()
	{
		if (trans != null)
		trans.Rotate(Time.deltaTime * new Vector3(spinRateX, spinRateY, spinRateZ), Space.Self);
	}
}
