/*
 * When the object is enabled, its Light gets no shadows on devices below the shadow performance
 * threshold. Otherwise it gets hard shadows, with the HUD layer removed from its culling mask.
 */
using UnityEngine;

//========================================================================
//========================================================================
public class HardwareController : MonoBehaviour
{
	void OnEnable()
	{
		Light light = gameObject.GetComponent<Light>();

		if (light)
		{
			if (DeviceSettings.PerfIsLessThan(ProjectGlobals.minShadowPerf))
			{
				light.shadows = LightShadows.None;
			}
			else
			{
				light.shadows = LightShadows.Hard;

				int hudLayerNum = LayerMask.NameToLayer("HUD");
				int mask        = light.cullingMask;
				light.cullingMask = mask & ~(1 << hudLayerNum);
			}
		}
	}
}
