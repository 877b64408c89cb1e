/*
 * A serializable, named set of ambient and fog values, written into the global RenderSettings only
 * when TryApply receives its exact name.
 */
using UnityEngine;

//=========================================================================
//=========================================================================
[System.Serializable]
public class LightingPreset
{
	public string name = "Preset 1";
	public Color ambientLightColour = new Color(0.2f, 0.2f, 0.2f);
	public Color fogColour = new Color(0.2f, 0.2f, 0.2f);
	public float fogDensity = 0.01f;

	//=========================================================================
	//=========================================================================
	public void TryApply(string usePresetName)
	{
		if (usePresetName == name)
		{
			RenderSettings.ambientLight = ambientLightColour;
			RenderSettings.fog = true;
			// Fog is always switched on in exponential-squared mode. With density 0.01 at distance
			// 100 the fog factor is exp(-1), which leaves about 37% visibility.
			RenderSettings.fogMode = FogMode.ExponentialSquared;
			RenderSettings.fogColor = fogColour;
			RenderSettings.fogDensity = fogDensity;
		}
	}
}
