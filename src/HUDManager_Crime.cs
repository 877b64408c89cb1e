using UnityEngine;

/// <summary>
/// The level HUD's own prefabs, set in the inspector: the overhead damage and hit texts spawned on
/// hits, and the tutorial dialog that levels need when the front end's one is not loaded.
/// </summary>
public class HUDManager_Crime : MonoSingletonAuto<HUDManager_Crime>
{
	private const string tutorialDialogName = "UIRoot:TutorialDialog";

	public GameObject hudDamageHitText;
	public GameObject hudBuildingHitText;
	public GameObject hudCriticalHitOverhead;
	public GameObject hudHeadShotOverhead;
	public GameObject inGameTutorialDialog;

	/// <summary>
	/// Makes the tutorial dialog for a level's onboarding, unless one exists already.
	/// </summary>
	public void CreateInGameTutorialDialog()
	{
		if (inGameTutorialDialog == null || TutorialDialog.FindDialogObject(tutorialDialogName) != null)
		{
			return;
		}
		GameObject dialog = Instantiate(inGameTutorialDialog);
		dialog.name = tutorialDialogName;
		dialog.transform.SetParent(HUDManager.instance.transform, false);
	}
}
