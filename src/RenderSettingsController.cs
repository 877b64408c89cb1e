/*
 * Chooses which child RenderSettingsComponent is active by mode and editor flag, and activating
 * one runs its OnEnable, which applies it during play. Requests are compared with the last applied
 * pair, so a repeated request does nothing.
 */
using UnityEngine;

public class RenderSettingsController : MonoSingleton<RenderSettingsController>
{
	public RenderSettingsComponent.Mode currMode;
	/// <summary>
	/// Starts as Mode.None with the editor flag false, so a first request for that pair causes no
	/// update.
	/// </summary>
	private RenderSettingsComponent.Mode prevMode;

	public bool currModeEditor;
	private bool prevModeEditor;

    public void SetRenderSettingsMode(RenderSettingsComponent.Mode mode, bool modeEditor = false)
    {
        currMode = mode;
        currModeEditor = modeEditor;
        UpdateOnChanges();
    }

	public bool UpdateOnChanges()
	{
		if (currMode != prevMode || 
			currModeEditor != prevModeEditor)
		{
			UpdateRenderSettings();
			prevMode = currMode;
			prevModeEditor = currModeEditor;
			return true;
		}
		return false;
	}

	public void UpdateRenderSettings()
	{
		RenderSettingsComponent[] rsc = GetComponentsInChildren<RenderSettingsComponent>(true);
		foreach (RenderSettingsComponent r in rsc)
			r.gameObject.SetActive(false);

		foreach (RenderSettingsComponent r in rsc)
		{
			bool shouldBe = ((r.mode == currMode) && (r.modeEditor == currModeEditor));
			if (r.gameObject.activeSelf != shouldBe)
				r.gameObject.SetActive(shouldBe);
		}
	}

	public RenderSettingsComponent GetCurrentRenderSettingsComponent()
	{
		return GetRenderSettingsComponentByMode(currMode, currModeEditor);
	}

	public RenderSettingsComponent GetRenderSettingsComponentByMode(RenderSettingsComponent.Mode mode, bool modeEditor)
	{
		// Inactive children are searched too, and the first match is returned, or null if none has
		// that pair.
		RenderSettingsComponent[] rsc = GetComponentsInChildren<RenderSettingsComponent>(true);
		foreach (RenderSettingsComponent r in rsc)
		{
			if (r.mode == mode && r.modeEditor == modeEditor)
				return r;
		}
		return null;
	}
}
