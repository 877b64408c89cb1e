using System.Collections;
using UnityEngine;

/// <summary>
/// Mission pop-up opened from a map plot: the mission's name, level and attack button. The home
/// base test, the PVP enemy and ladder missions each have a dialog object of their own with a
/// subclass (Home, PVP, Ladder); any other mission uses this class's plain dialog. Attacking
/// closes the pop-up and goes on to the squad builder for the mission.
/// </summary>
public class ModalMissionPopupDialog : ModalDialogBase
{
	private static readonly string dialogGroup = "MissionDialogs";

	private static ModalMissionPopupDialog activeDialog;

	protected MetaMissionData missionData;

	protected string missionUID = string.Empty;

	protected UIButton uiButtonClose;

	protected XUIPurchaseButton buttonAttack = new XUIPurchaseButton();

	private UITextBlock uiTextBlockTitle;

	private UITextBlock uiTextBlockLevel;

	/// <summary>
	/// The pop-up being shown, or null.
	/// </summary>
	public static ModalMissionPopupDialog FetchDialog()
	{
		if (activeDialog != null && activeDialog.IsDialogShown())
		{
			return activeDialog;
		}
		return null;
	}

	public static void InvokeAsync(string missionUID)
	{
		MonoSingleton<MenuController>.Instance.StartCoroutine(InvokeAsyncI(missionUID));
	}

	/// <summary>
	/// A mission that isn't known, or a dialog that can't be found, shows nothing.
	/// </summary>
	private static IEnumerator InvokeAsyncI(string missionUID)
	{
		if (!MonoSingleton<MenuControllerScenes>.Instance.IsGroupLoaded(dialogGroup))
		{
			UIHelper.ShowServerWaitDialog(1f / 15f);
			yield return MonoSingleton<MenuController>.Instance.StartCoroutine(MonoSingleton<MenuController>.Instance.LoadScenesAndModes(dialogGroup));
			UIHelper.DismissServerWaitDialog();
		}
		MetaMissionData missionData = MonoSingletonAuto<MissionManager>.Instance.FindMission(missionUID);
		if (missionData == null)
		{
			yield break;
		}
		ModalMissionPopupDialog dialog = ModalDialogBase.FindDialogObject<ModalMissionPopupDialog>(DialogName(missionData));
		if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			if (activeDialog != null && activeDialog != dialog && activeDialog.IsDialogShown())
			{
				activeDialog.DismissDialog();
			}
			dialog.InvokeDialog(missionData);
		}
	}

	private static string DialogName(MetaMissionData missionData)
	{
		if (missionData.hash == MetaConstsManager.metaConsts.missionUID_pvpBaseTest)
		{
			return "UIRoot:MissionPopupHome";
		}
		if (missionData.hash == MetaConstsManager.metaConsts.missionUID_pvpEnemy)
		{
			return "UIRoot:MissionPopupPVP";
		}
		if (missionData.IsModeLadder())
		{
			return "UIRoot:MissionPopupLadder";
		}
		return "UIRoot:MissionPopup";
	}

	private void InvokeDialog(MetaMissionData missionData)
	{
		// A pop-up already showing is cleared first, so reopening it starts from fresh items.
		if (IsDialogShown())
		{
			RemoveEventHandlers();
			CleanUp();
		}
		activeDialog = this;
		gameObject.SetActive(true);
		FindDialogRoot();
		DoBindings();
		// The view opens on the player's current stage of the mission.
		MetaMissionStat stat = MonoSingletonAuto<ProfileManager>.Instance.GetMissionStatOrBlank(missionData.hash);
		int stage = (stat != null) ? Mathf.Clamp(stat.Stage, 0, missionData.stages.Count - 1) : 0;
		ShowDialog(true, true, true);
		Populate(missionData, stage);
		AddEventHandlers();
		uiDialogRoot.ForceUpdate();
	}

	public string MissionUID()
	{
		return missionUID;
	}

	public virtual void DoBindings()
	{
		if (uiButtonClose == null)
		{
			uiButtonClose = Helper.FindInChildren<UIButton>(gameObject, "Button: Close");
			uiTextBlockTitle = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Title");
			uiTextBlockLevel = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Level");
			buttonAttack.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Attack"), OnClickAttack);
		}
	}

	/// <summary>
	/// Shows the mission at viewStage: its name (with the time left of a timed mission), the
	/// stage's level and the attack button with the stage's play cost, if it has one.
	/// </summary>
	public virtual void Populate(MetaMissionData missionData, int viewStage)
	{
		this.missionData = missionData;
		this.missionUID = missionData.hash;
		PopulateTitle();
		MetaStageData stageData = missionData.stages[viewStage];
		if (uiTextBlockLevel != null)
		{
			uiTextBlockLevel.Text = MenuMode_Helpers.FormatNumber(stageData.skillLevel);
		}
		string attackText = TextManager.Msg("MISSIONPOPUP_AttackPrompt");
		if (stageData.playCost == null || stageData.playCost.Length == 0 || !buttonAttack.PopulateForCommodity(stageData.playCost[0], attackText))
		{
			buttonAttack.PopulateForText(attackText, null);
		}
	}

	private void PopulateTitle()
	{
		if (uiTextBlockTitle != null && missionData != null)
		{
			string title = TextManager.Msg(missionData.name);
			if (missionData.HasResetPeriod())
			{
				title += " - " + MenuMode_Helpers.FormatTimeShort(missionData.GetPlayPeriodLeft());
			}
			uiTextBlockTitle.Text = title;
		}
	}

	public virtual void AddEventHandlers()
	{
		uiButtonClose.ResetAllEvents();
		uiButtonClose.onReleaseEvent += OnClickClose;
		buttonAttack.RemoveButtonHandlers();
		buttonAttack.AddButtonHandlers();
	}

	public virtual void RemoveEventHandlers()
	{
		uiButtonClose.ResetAllEvents();
		buttonAttack.RemoveButtonHandlers();
	}

	/// <summary>
	/// Keeps the time left of a timed mission current while the pop-up is open.
	/// </summary>
	public virtual void Update()
	{
		if (missionData != null && missionData.HasResetPeriod())
		{
			PopulateTitle();
		}
	}

	public virtual void CleanUp()
	{
	}

	public void DismissDialog()
	{
		if (!IsDialogShown())
		{
			return;
		}
		RemoveEventHandlers();
		CleanUp();
		ShowDialog(false, true, true);
	}

	protected override void OnShutDown()
	{
		base.OnShutDown();
		if (activeDialog == this)
		{
			activeDialog = null;
		}
	}

	public override void OnAndroidBackButton()
	{
		DismissDialog();
	}

	protected void OnClickClose(UIControl uiControl)
	{
		DismissDialog();
	}

	private void OnClickAttack(UIControl uiControl)
	{
		string attackMissionUID = missionUID;
		DismissDialog();
		MenuMode_SquadBuilder.TransitionToSquadBuilderOrStart(attackMissionUID, false);
	}
}
