/*
 * Spins its object about the local Y axis at spinRate degrees per second.
 */
using UnityEngine;

public class SpinY : UnityEngine.MonoBehaviour
{
	Transform	trans;
	public int	spinRate;
	
	void Start()
	{
		trans = transform;
	}
	void Update()
	{
		if (trans != null)
		trans.localEulerAngles += new Vector3(0, Time.deltaTime * spinRate, 0);
	}
}
