using UnityEngine;

/// <summary>
/// The boot splash, placed in the SplashScreen scene: shows the logo for logoDuration seconds,
/// then one progress bar per boot stage. The bar's shown value follows its target at fillRate per
/// second, so progress reads smoothly; the flow waits on ProgressBarBusy before unloading the
/// splash. Server data progress is half the boot data files loaded and half the extra boot
/// requests stepped; patch progress is what SetPatchProgress reports.
/// </summary>
public class SplashScreen : MonoSingleton<SplashScreen>
{
	public enum ProgressStage
	{
		logo,
		serverData,
		patchUpdate
	}

	public float logoDuration = 2f;

	/// <summary>
	/// Bar lengths per second that the shown progress moves toward its target.
	/// </summary>
	public float fillRate = 1.5f;

	/// <summary>
	/// The bar's fill, scaled along x by the shown progress; optional.
	/// </summary>
	public Transform progressBarFill;

	/// <summary>
	/// Shown while a content update may still follow; optional.
	/// </summary>
	public GameObject contentUpdateDisplay;

	private ProgressStage stage = ProgressStage.logo;
	private float logoTime;
	private float extraProgress;
	private float patchProgress;
	private float shownProgress;

	public bool LogoComplete()
	{
		return logoTime >= logoDuration;
	}

	/// <summary>
	/// Switches the bar to a stage; it starts again from empty.
	/// </summary>
	public void SetProgressBarStage(ProgressStage newStage)
	{
		stage = newStage;
		extraProgress = 0f;
		patchProgress = 0f;
		shownProgress = 0f;
	}

	public void SetValidContentUpdate(bool valid)
	{
		if (contentUpdateDisplay != null)
		{
			contentUpdateDisplay.SetActive(valid);
		}
	}

	/// <summary>
	/// Adds one boot request's share to the server data bar, capped at full.
	/// </summary>
	public void StepServerExtraProgress(float step)
	{
		extraProgress = Mathf.Clamp01(extraProgress + step);
	}

	public void SetPatchVersions(string oldVersion, string newVersion)
	{
	}

	/// <summary>
	/// The two weighted parts of the patch bar, e.g. download 0.75 plus apply 0.25 for full.
	/// </summary>
	public void SetPatchProgress(float downloadPart, float applyPart)
	{
		patchProgress = Mathf.Clamp01(downloadPart + applyPart);
	}

	/// <summary>
	/// True while the shown progress is still catching up with its target.
	/// </summary>
	public bool ProgressBarBusy()
	{
		return shownProgress < TargetProgress();
	}

	private float TargetProgress()
	{
		switch (stage)
		{
			case ProgressStage.serverData:
				return 0.5f * DataFileProgress() + 0.5f * extraProgress;
			case ProgressStage.patchUpdate:
				return patchProgress;
			default:
				return 0f;
		}
	}

	private static float DataFileProgress()
	{
		if (!MonoSingletonAuto<ProfileManager>.ValidInstance() || !MonoSingletonAuto<ServerDataManager>.ValidInstance())
		{
			return 0f;
		}
		int total = MonoSingletonAuto<ProfileManager>.Instance.BootFileCount();
		if (total <= 0)
		{
			return 0f;
		}
		return Mathf.Clamp01((float)MonoSingletonAuto<ServerDataManager>.Instance.LoadedDataFiles() / total);
	}

	private void Update()
	{
		float dt = Time.unscaledDeltaTime;
		if (!LogoComplete())
		{
			logoTime += dt;
		}
		float target = TargetProgress();
		float step = fillRate * dt;
		shownProgress = (Mathf.Abs(target - shownProgress) <= step) ? target : shownProgress + Mathf.Sign(target - shownProgress) * step;
		if (progressBarFill != null)
		{
			Vector3 scale = progressBarFill.localScale;
			scale.x = shownProgress;
			progressBarFill.localScale = scale;
		}
	}
}
