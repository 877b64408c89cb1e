/*
 * Keeps this object active at Start only when the device's Metal check equals enableForMetal.
 */
using UnityEngine;

public sealed class MetalEnable : MonoBehaviour {
	
	public bool enableForMetal = false;
	
	// Use this for initialization
	void Start () {
		gameObject.SetActive(MonoSingletonAuto<DeviceSettings>.Instance.IsMetalDevice() == enableForMetal);
	}
}
