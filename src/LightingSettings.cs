/*
 * Switches lighting presets for a whole hierarchy. It finds every LightingEnabler, including
 * inactive ones, under the transform three levels above this object, and turns the chosen preset's
 * list position into a single bit. It then either toggles those objects or destroys the ones that
 * don't match. TryApply also caps the shader LOD and lets each preset apply its fog and ambient
 * values.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


public sealed class LightingSettings : MonoBehaviour
{
	public List<LightingPreset> presets = new List<LightingPreset>();

	//=========================================================================
	//=========================================================================
	private Transform ParentTransform()
	{
		// Requires at least three ancestors; with fewer, the chained parent access throws.
		Transform tr = transform.parent.parent.parent;
		return tr;
	}

	//=========================================================================
	//=========================================================================
	public void ReleaseUnused(string presetName)
	{
		Transform parentTr = ParentTransform();

		LightingEnabler[] lightingEnablers = parentTr.GetComponentsInChildren<LightingEnabler>(true);

		List<LightingPreset> presetsCache = this.presets;
		string[] presetNames = presets.Select(x => x.name).ToArray();

		// A preset at position 2 gives bit 4. An unknown name makes FindIndex return -1, and C#
		// shifts by 31, giving int.MinValue.
		int presetIndex = 1 << System.Array.FindIndex(presetNames, x => x == presetName);

		for (int i = 0; i < lightingEnablers.Length; ++i)
		{
			LightingEnabler le = lightingEnablers[i];

			if (!le.CanEnable(presetName, presetIndex))
			{
				// Destroy takes effect at the end of the frame, so the array stays usable for the
				// rest of the loop.
				Destroy(le.gameObject);
			}
		}
	}

	//=========================================================================
	//=========================================================================
	public void TryApply(string presetName)
	{	
		Transform parentTr = ParentTransform();

		LightingEnabler[] lightingEnablers = parentTr.GetComponentsInChildren<LightingEnabler>(true);

		List<LightingPreset> presetsCache = this.presets;
		string[] presetNames = presets.Select(x => x.name).ToArray();

		int presetIndex = 1 << System.Array.FindIndex(presetNames, x => x == presetName);
		MonoSingletonAuto<ShaderManager>.Instance.SetGlobalMaximumLOD(300);
		for (int i = 0; i < lightingEnablers.Length; ++i)
		{
			LightingEnabler le = lightingEnablers[i];

			le.TryEnable(presetName, presetIndex);
		}

		for (int i = 0; i < presetsCache.Count; ++i)
		{
			LightingPreset pre = presetsCache[i];

			pre.TryApply(presetName);
		}
	}
}
