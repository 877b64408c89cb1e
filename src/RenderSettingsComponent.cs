/*
 * Stores one preset of fog, ambient, directional light and water colour values, and pushes it into
 * Unity's RenderSettings, global shader colours and child lights. When enabled during play it
 * applies itself, either at once or tweened with LeanTween over blendTime seconds. CopyFromScene
 * reads current scene values back into the fields so a preset can be captured.
 */
using UnityEngine;
using System.Collections.Generic;

public class RenderSettingsComponent : MonoBehaviour
{
	public enum Mode
	{
		None = 0,
		Day,
		Overcast,
		Dusk,
		Night,
	};

	public Mode mode;

	public bool modeEditor;

	public bool fog;
	public float blendTime;
	
	// System settings
	
	public FogMode fogMode = FogMode.ExponentialSquared;
	public Color fogColour = new Color(0.5f, 0.5f, 0.5f, 1);
	public float fogDensity = 0.01f;

	public Color ambientLightColour = new Color(0.2f, 0.2f, 0.2f, 1);
	
	
	// Lighting

	public Color directionalLightColour = new Color(0.89f, 0.85f, 0.77f, 1.0f);
	public float directionalLightIntensity = 1.0f;

	public Color shallowWaterColour = new Color(0.3f, 0.75f, 0.7f, 1);
	public Color deepWaterColour = new Color(0.0f, 0.87f, 1, 1);
	public Color foamColour = new Color(0.8f, 0.95f, 1, 1);

	private static Dictionary<string, Mode> modeDictionary = null;
	/// <summary>
	/// Built on the first call and reused afterwards; keys are lowercase, and Mode.None has no
	/// entry, so looking it up or using a differently cased name finds nothing.
	/// </summary>
	public static Dictionary<string, Mode> GetStringToModeDictionary()
	{
		if (modeDictionary != null)
			return modeDictionary;

		modeDictionary = new Dictionary<string, Mode>(4);
		modeDictionary.Add("day", Mode.Day);
		modeDictionary.Add("overcast", Mode.Overcast);
		modeDictionary.Add("dusk", Mode.Dusk);
		modeDictionary.Add("night", Mode.Night);
		return modeDictionary;
	}


	public void OnEnable()
	{
		// Enabling in edit mode applies nothing, so switching presets in the editor leaves the
		// scene as it is.
		if (Application.isPlaying)
		{
			ApplyToScene();
		}
	}

	public void ApplyToScene()
	{
		if (blendTime > 0.0f)
		{
			// Blend settings to target over time
			LeanTween.value(gameObject, x => RenderSettings.fogColor = x, RenderSettings.fogColor, fogColour, blendTime).setEase(LeanTweenType.linear);
			LeanTween.value(gameObject, x => RenderSettings.ambientLight = x, RenderSettings.ambientLight, ambientLightColour, blendTime).setEase(LeanTweenType.linear);
			Shader.SetGlobalColor("shallowWaterColor", shallowWaterColour);
			Shader.SetGlobalColor("deepWaterColor", deepWaterColour);
			Shader.SetGlobalColor("foamColor", foamColour);
			
			// The true argument includes inactive children, and only lights named directional
			// light, in any letter case, are driven.
			Light[] lightsComponents = GetComponentsInChildren<Light>(true);
			for (int i=0; i<lightsComponents.Length; ++i)
			{
				Light li = lightsComponents[i];
				if (li.name.ToLower() == "directional light")
				{
					LeanTween.value(li.gameObject, x => li.color = x, li.color, directionalLightColour, blendTime).setEase(LeanTweenType.linear);
					LeanTween.value(li.gameObject, x => li.intensity = x, li.intensity, directionalLightIntensity, blendTime).setEase(LeanTweenType.linear);
				}
			}

			if (fog)
			{
				if (RenderSettings.fog) //its already on
				{
					LeanTween.value(gameObject, x => RenderSettings.fogDensity = x, RenderSettings.fogDensity, fogDensity, blendTime).setEase(LeanTweenType.linear);
				}
				else //its off; turn it on, then blend
				{
					RenderSettings.fog = true;
					// Fog that was off starts from density 0, so it fades in rather than appearing
					// at its old density.
					LeanTween.value(gameObject, x => RenderSettings.fogDensity = x, 0, fogDensity, blendTime).setEase(LeanTweenType.linear);
				}
			}
			else
			{
				if (RenderSettings.fog) //its on; blend out, then turn off.
				{
					// Fog stays enabled while its density falls to 0 and is switched off only when
					// the tween completes.
					LeanTween.value(gameObject, x => RenderSettings.fogDensity = x, RenderSettings.fogDensity, 0, blendTime).setEase(LeanTweenType.linear).setOnComplete(delegate() { RenderSettings.fog = false; });
				}
				else //its already off
				{
					//continue with nothing	
				}
			}
		}
		else
		{
			// Set target to scene immediately
			RenderSettings.fog = fog;
			// fogMode is written only in this immediate branch, and the blended branch leaves the
			// scene's fog mode unchanged.
			RenderSettings.fogMode = fogMode;
			RenderSettings.fogColor = fogColour;
			RenderSettings.fogDensity = fogDensity;
			RenderSettings.ambientLight = ambientLightColour;
			Shader.SetGlobalColor("shallowWaterColor", shallowWaterColour);
			Shader.SetGlobalColor("deepWaterColor", deepWaterColour);
			Shader.SetGlobalColor("foamColor", foamColour);

			Light[] lightsComponents = GetComponentsInChildren<Light>(true);
			for (int i=0; i<lightsComponents.Length; ++i)
			{
				Light li = lightsComponents[i];
				if (li.name.ToLower() == "directional light")
				{
					li.color = directionalLightColour;
					li.intensity = directionalLightIntensity;
				}
			}


		}
	}

	public void CopyFromScene()
	{
		fog = RenderSettings.fog;
		fogMode = RenderSettings.fogMode;
		fogColour = RenderSettings.fogColor;
		fogDensity = RenderSettings.fogDensity;
		ambientLightColour = RenderSettings.ambientLight;

		Light[] lightsComponents = GetComponentsInChildren<Light>(true);
		for (int i=0; i<lightsComponents.Length; ++i)
		{
			Light li = lightsComponents[i];
			// If several lights match, the last one found supplies the stored values; the water
			// colours are not read back.
			if (li.name.ToLower() == "directional light")
			{
				directionalLightColour = li.color;
				directionalLightIntensity = li.intensity;
			}
		}
	}
}
