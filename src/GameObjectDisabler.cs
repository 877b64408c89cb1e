/*
 * At Start, deactivates this GameObject when DeviceSettings reports performance below the chosen
 * hardware level, which is iPad2 by default.
 */
using UnityEngine;

public class GameObjectDisabler : MonoBehaviour 
{
	public	Hardware.iDevice		disableForHardwareBelow = Hardware.iDevice.iPad2;

	// Use this for initialization
	void Start () 
	{
		if (DeviceSettings.PerfIsLessThan(disableForHardwareBelow))
		{
			gameObject.SetActive(false);
		}
	}
}
