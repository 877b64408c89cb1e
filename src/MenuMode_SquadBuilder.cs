/*
 * Shows the player's barracks as a scrolling list of squad items. The player either picks one to
 * launch a mission or just edits squads, which is the mode when the mission UID is empty, and the
 * code also drives a step-by-step squad-builder tutorial. The static entry points run a coroutine
 * that loads the "Mission" scene group if needed and hands the mission UID to the mode instance.
 * It then switches to this mode or, while squad picking is still locked, plays at once with a
 * tutorial barrack. Begin builds the barrack items and reads tutorial progress, and End tears them
 * down. Picking a barrack runs ProceedMission_Async, whose single error flag OnClickPlay turns
 * into the island inspector or an error dialog.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public sealed class MenuMode_SquadBuilder : MenuMode
{
	public static readonly string modeScene = "MenuScene_SquadBuilder";

	/// <summary>
	/// These statics outlive any one visit to the mode: when autoEditBarrack is set, InitMenuScene
	/// finds the item whose card IID matches lastEditedBarrackIID and reopens editing at
	/// lastEditedBarrackCardIndex, clearing the flag only if that card still exists in the profile.
	/// </summary>
	public static bool autoEditBarrack = false;
	public static MetaID lastEditedBarrackIID = null;
	public static int lastEditedBarrackCardIndex = -1;

	/// <summary>
	/// Empty means edit mode: the cooldown ad button and requirements panel are hidden and items
	/// get no play callback.
	/// </summary>
	private string missionUID = string.Empty;
	/// <summary>
	/// Copied into PVPManager.alreadyHaveEnemy just before a PVP mission is started.
	/// </summary>
	private bool alreadyHavePVPEnemy = false;
	/// <summary>
	/// Stays null in edit mode, when the mission is not found, or when the mission has no squad
	/// requirements; each item receives this value in Populate.
	/// </summary>
	private SquadRequirementSet requirementSet = null;

	private UITextBlock uiTextBlockHeaderStripTitle = null;
	private UIElement uiElementRequirements = null;
	private UITextBlock uiTextBlockRequirements = null;
	/// <summary>
	/// Filled by InitMenuScene, updated every frame, and cleaned up and cleared in End; the
	/// tutorial logic only looks at the first entry.
	/// </summary>
	private List<XUISquadBarrackItem> builderItems = new List<XUISquadBarrackItem>();

	private UIStackPanel uiStackPanel = null;
	private UIScrollViewer uiScrollViewer = null;

	private XUIButton buttonCooldownAd = new XUIButton();
	
	private bool showTutorial = false;
	/// <summary>
	/// Target count of equipped squad members for the tutorial, at most 4; it is recomputed only
	/// when the tutorial is active on Begin, otherwise it keeps its earlier value.
	/// </summary>
	private int numSquadMembers = -1;

	/// <summary>
	/// With a non-empty mission UID this may skip the builder entirely and start the mission with
	/// the tutorial barrack.
	/// </summary>
	public static void TransitionToSquadBuilderOrStart(string missionUID, bool alreadyHavePVPEnemy = false)
	{
		MonoSingleton<MenuController>.Instance.StartCoroutine(
			TransitionToSquadBuilder_AsyncI(missionUID, alreadyHavePVPEnemy)
		);
	}
	
	/// <summary>
	/// Enters the builder in edit mode by passing an empty mission UID.
	/// </summary>
	public static void TransitionToSquadBuilderSetup()
	{
		MonoSingleton<MenuController>.Instance.StartCoroutine(
			TransitionToSquadBuilder_AsyncI(string.Empty, false)
		);
	}

	private static IEnumerator TransitionToSquadBuilder_AsyncI(string missionUID, bool alreadyHavePVPEnemy)
	{
		if (!MonoSingleton<MenuControllerScenes>.Instance.IsGroupLoaded("Mission"))
		{
			// The wait dialog is shown only when the scene group actually has to be loaded, and it
			// is dismissed once loading finishes.
			UIHelper.ShowServerWaitDialog(0.06666667f);
			yield return MonoSingleton<MenuController>.Instance.StartCoroutine(
				MonoSingleton<MenuController>.Instance.LoadScenesAndModes("Mission")
			);
			UIHelper.DismissServerWaitDialog();
		}
		
		MenuMode_SquadBuilder menuMode =
			MonoSingleton<MenuController>.Instance.RawLogicMode<MenuMode_SquadBuilder>();

		// The mode instance is fetched and given its UID before any transition, because Begin and
		// InitMenuScene read missionUID.
		menuMode.SetMissionUID(missionUID, alreadyHavePVPEnemy);

		if (!string.IsNullOrEmpty(missionUID))
		{
			if (!ShowSquadBuilder())
			{
				// Squad picking is locked, so the fixed tutorial barrack card is used straight
				// away, going through the same play path as a player click.
				MetaCard barrackCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard("barrackTutorial_0_0");
				menuMode.OnClickPlay(barrackCard.IID);
			}
			else
				MenuController.TransitionToMode(MenuController.MenuModes.squadBuilder);
		}
		else
			MenuController.TransitionToMode(MenuController.MenuModes.squadBuilder);
	}

	/// <summary>
	/// Unlocked once Value plus ValueUsed reaches 2, e.g. Value 1 and ValueUsed 1 gives true, while
	/// a missing card gives false.
	/// </summary>
	public static bool ShowSquadBuilder()
	{
		MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard("commodityPickSquad");

		if ( card != null && card.Value + card.ValueUsed >= 2 )
			return true;
		else
			return false;
	}

	public void SetMissionUID(string UID, bool alreadyHavePVPEnemy)
	{
		this.missionUID = UID;
		this.alreadyHavePVPEnemy = alreadyHavePVPEnemy;
	}

	/// <summary>
	/// UI elements are looked up by name under the scene root once; the ad button's handlers are
	/// only installed and removed per Begin and End.
	/// </summary>
	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);

		GameObject menuSceneRoot = MenuController.GetSceneRootNode(MenuMode_SquadBuilder.modeScene);

		uiTextBlockHeaderStripTitle =
			Helper.FindInChildren<UIElement>(menuSceneRoot, "UI Header Strip Lite").
			       FindInChildren<UITextBlock>("TextBlock: Name");
		
		uiElementRequirements =
			Helper.FindInChildren<UIElement>( menuSceneRoot, "Grid: Requirements" );

		uiTextBlockRequirements =
			uiElementRequirements.FindInChildren<UITextBlock>("TextBlock: Requirements");

		uiStackPanel = Helper.FindInChildren<UIStackPanel>(menuSceneRoot, "StackPanel");
		uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(menuSceneRoot, "ScrollViewer");

		buttonCooldownAd.Bind(
			Helper.FindInChildren<UIButton>(menuSceneRoot, "Button: CooldownAd"), 
			OnClickCooldownAd, 
			XUIButton.StateType.AnimateBorderColours
		);
	}

	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);

		// InitMenuScene must run before the tutorial block below, since that block reads the
		// builderItems it creates.
		RegisterEventListeners();
		InitMenuScene(menuController);
		AddButtonHandlers();

		ModalTopStripDialog.ShowBackButton(null);
		ModalBottomStripDialog.EnterUsingBackButton();

		MenuController.EnableSkyboxCamera(true);
		MenuController.ForceUIRootUpdate(MenuMode_SquadBuilder.modeScene);
		
		showTutorial = false;
		
		// The tutorial target counts squad cards whose rank fits the first barrack's maximum rank,
		// capped at 4, then capped at the unlock count. Example: 6 fitting cards gives 4,
		// ValueUsed 2 plus a bootcamp slot gives 3, so the target is 3.
		if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("squadBuilder_1"))
		{
			numSquadMembers = 0;
			if (builderItems != null && builderItems.Count > 0)
			{
				XUISquadBarrackItem item = builderItems[0];
				if (item != null)
				{
					foreach (MetaCard card in MonoSingletonAuto<ProfileManager>.Instance.SquadCards())
					{
						if (card != null)
						{
							SquadCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(card.FID);
							if (def != null && def.rank <= item.GetBarrackCardDef().maximumRank)
							{
								numSquadMembers++;
							}
						}
					}
					numSquadMembers = Mathf.Min(numSquadMembers, 4);
					
					// We can't exceed how many squad members we have unlocked
					MetaCard unlockCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard("commodityPickSquad");
					// Only ValueUsed counts here, unlike ShowSquadBuilder, which adds Value too.
					int unlockCount = (unlockCard == null) ? 0 : unlockCard.ValueUsed;
					
					// If we've completed bootcamp 3 times, we can unlock another slot
					TutorialEventManager.TutorialData data = MonoSingletonAuto<TutorialEventManager>.Instance.GetData("playBootCamp_1");
					if (data != null && data.data != null && data.data.Length > 0)
					{
						// The first entry of the tutorial data is used as the mission identifier
						// whose win count is checked.
						string fid = data.data[0].ToString();
						MetaMissionStat stat = MonoSingletonAuto<ProfileManager>.Instance.GetMissionStat(fid);
						if (stat != null && stat.TotalWon >= 3)
						{
							unlockCount++;
						}
					}
					
					numSquadMembers = Mathf.Min(numSquadMembers, unlockCount);

					int cardCount = item.GetNumEquippedSquadMembers();
					// A dialog opens only for 0 or 1 equipped members; for 2 or 3 only the arrow
					// type is set and the matching dialog waits for TutorialOkToPlay. A count of 4
					// never reaches the switch, because the target is capped at 4.
					if (cardCount < numSquadMembers)
					{
						switch (cardCount)
						{
						case 0: 
							UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.SquadBuilder1;
							TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_SquadBuilder");
							showTutorial = true;
							break;
						case 1: 
							UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.SquadBuilder1;
							TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_SquadBuilder");
							showTutorial = true;
							break;
						case 2: 
							UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.SquadBuilder2;
							break;
						case 3: 
							UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.SquadBuilder3;
							break;
						}
					}
					else
					{
						// The tutorial is consumed only when all four slots are filled and
						// allowed; with a lower target it stays active and the arrow type is left
						// unchanged.
						if (cardCount >= 4 && numSquadMembers >= 4)
						{
							MonoSingletonAuto<TutorialEventManager>.Instance.Consume("squadBuilder_1");
						}
					}
				}
			}
		}
		else
		{
			TutorialDialog.DoBarracksUnlocked();
		}
		
		// Does nothing unless one of the cases above set showTutorial.
		UpdateTutorialArrow();
	}

	public override void Update(MenuController menuController)
	{
		base.Update(menuController);

		foreach (XUISquadBarrackItem barrack in builderItems)
		{
			barrack.Update();
		}
	}
	
	/// <summary>
	/// While a squad-builder tutorial step is active, this returns false and reopens that step's
	/// dialog as long as the barrack has fewer equipped members than the target. At step 3 with
	/// enough members, it consumes the tutorial and resets the type to None. Steps 1 and 2 with
	/// enough members just return true.
	/// </summary>
	public bool TutorialOkToPlay(XUISquadBarrackItem barrack)
	{
		if (UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.SquadBuilder1 || 
		    UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.SquadBuilder2 || 
		    UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.SquadBuilder3)
		{
			int cardCount = barrack.GetNumEquippedSquadMembers();
			if (cardCount < numSquadMembers)
			{
				showTutorial = true;
				
				switch (UITutorialArrowHelpers.tutorialType)
				{
					case UITutorialArrowHelpers.TutorialType.SquadBuilder1:
						TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_SquadBuilder");
						break;
					case UITutorialArrowHelpers.TutorialType.SquadBuilder2:
						TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_SquadBuilder2");
						break;
					case UITutorialArrowHelpers.TutorialType.SquadBuilder3:
						TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_SquadBuilder3");
						break;
				}
				UpdateTutorialArrow();
				return false;
			}
			else if (UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.SquadBuilder3)
			{
				MonoSingletonAuto<TutorialEventManager>.Instance.Consume("squadBuilder_1");
				showTutorial = false;
				UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.None;
			}
		}

		return true;
	}
	
	/// <summary>
	/// The arrow points at the first item's first empty slot until the target count is equipped,
	/// then at its play button.
	/// </summary>
	public void UpdateTutorialArrow()
	{
		if (showTutorial && builderItems != null && builderItems.Count > 0)
		{
			XUISquadBarrackItem item = builderItems[0];
			if (item != null)
			{
				int cardCount = item.GetNumEquippedSquadMembers();
				if (cardCount < numSquadMembers)
				{
					UITutorialArrow.Track(item.GetFirstEmptyButton(), UITutorialArrow.Position.Below, UITutorialArrow.ZTrack.Relative, 10, "EPSUI");
				}
				else
				{
					UITutorialArrow.Track(item.GetPlayButton(), UITutorialArrow.Position.Below, UITutorialArrow.ZTrack.Relative, 10, "EPSUI");
				}
			}
		}
	}
	
	public static void ClearTutorialArrow()
	{
	}

	public override void End(MenuController menuController, int nextMode)
	{
		// Each item is cleaned up before the list is cleared and the stack panel's children are
		// destroyed, so the next Begin starts from an empty list.
		foreach (XUISquadBarrackItem barrack in builderItems)
		{
			barrack.CleanUp();
		}
		builderItems.Clear();
		
		uiStackPanel.DestroyChildElements();

		ModalTopStripDialog.HideBackButton();
		ModalBottomStripDialog.LeaveUsingBackButton();
		RemoveButtonHandlers();
		RemoveEventListeners();
		ClearTutorialArrow();
	}

	public override void Shutdown(MenuController menuController)
	{
		base.Shutdown(menuController);
	}

	private void AddButtonHandlers()
	{
		buttonCooldownAd.InstallEventHandlers();
	}
	
	private void RemoveButtonHandlers()
	{
		buttonCooldownAd.RemoveEventHandlers();
	}

	/// <summary>
	/// UI control events are switched off while the ad plays. They come back on after the server
	/// reply when the ad was shown, or at once when it was not.
	/// </summary>
	private void OnClickCooldownAd(UIControl uiControl)
	{
		UIManager.ProcessControlEvents = false;

		MonoSingleton<MenuController>.Instance.PlayUIAdMovie( 
			MenuMode_Helpers.adZoneIDCoolDown, 
			(bool shown) => {
				
				if (shown)
				{
					UIHelper.ShowServerWaitDialog();
					MonoSingletonAuto<ProfileManager>.Instance.RequestFreeCooldown((bool errorOccurred) => {
						UIManager.ProcessControlEvents = true;
						UIHelper.DismissServerWaitDialog();

						if (!errorOccurred)
						{
							// A request without error can still be a graceful failure reported by
							// ServerDataManager, which gets its own reward-failure dialog instead
							// of the generic server error handling.
							if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.GracefulFail)
							{
								ModalGenericDialog dialog = ModalGenericDialog.FetchDialog();
								if (dialog != null)
								{
									dialog.SetActionHandler(null);
									dialog.SetCloseHandler(null);
									dialog.InvokeDialog(
										TextManager.Msg("ADPLAY_RewardFailure_Title"), 
										TextManager.Msg("ADPLAY_RewardFailure_Desc"), 
										TextManager.Msg("ADPLAY_RewardFailure_ButtonText")
									);
								}
							}
						}
						else
						{
							ServerErrorHandler.ProcessServerError();
						}
					});
				}
				else
				{
					UIManager.ProcessControlEvents = true;

					ModalGenericDialog dialog = ModalGenericDialog.FetchDialog();
					if (dialog != null)
					{
						dialog.SetActionHandler(null);
						dialog.SetCloseHandler(null);
						dialog.InvokeDialog(
							TextManager.Msg("ADPLAY_ViewFailure_Title"), 
							TextManager.Msg("ADPLAY_ViewFailure_Desc"), 
							TextManager.Msg("ADPLAY_ViewFailure_ButtonText")
						);
					}
				}

				return true;
			}
		);
	}

	/// <summary>
	/// Passed to items as their play callback only outside edit mode, and also called directly by
	/// the transition coroutine.
	/// </summary>
	private void OnClickPlay(MetaID barrackIID)
	{
		MonoSingleton<MenuController>.Instance.StartCoroutine(
			ProceedMission_Async(barrackIID, missionUID, (err) => {
				if (err)
				{
					if (MonoSingletonAuto<PVPManager>.Instance.FailedToFindEnemy())
					{
						ModalGenericDialog modalDialog = ModalGenericDialog.FetchDialog();
						if (modalDialog != null)
						{
							// The same handler serves both action and close, so either way out of
							// the dialog resets to the main menu and closes the PVP session.
							Action<UIControl> new_hdlr = delegate(UIControl hdlr) {
								MenuController.ResetModeStack();
								MenuController.SetMode(MenuController.MenuModes.mainMenu);

								modalDialog.SetActionHandler(null);
								modalDialog.SetCloseHandler(null);
								MonoSingletonAuto<PVPManager>.Instance.ClosePVPSession();
							};
							
							modalDialog.SetActionHandler(new_hdlr);
							modalDialog.SetCloseHandler(new_hdlr);
							modalDialog.InvokeDialog(
								TextManager.Msg("PVP_Title_NoEnemy"), 
								TextManager.Msg("PVP_Body_NoEnemy"), 
								TextManager.Msg("PVP_Btn_NoEnemy")
							);
						}
					}
					else
					{
						ServerErrorHandler.ProcessServerError();
						return;
					}
				}
				else
				{
					MenuMode_IslandInspector menuMode = 
						MonoSingleton<MenuController>.Instance.RawLogicMode<MenuMode_IslandInspector>();

					menuMode.SetMissionUID(missionUID);

					MenuController.SetMode(MenuController.MenuModes.islandInspector);
				}
			})
		);
	}

	/// <summary>
	/// Runs the server steps one after another, each one resetting the shared flags before its
	/// request and polling once per frame until its callback fires. First comes using the barracks,
	/// then either opening a PVP session and proceeding with the PVP mission, or proceeding with
	/// the PVE mission. An error skips the later steps, and the last error flag is what reaches
	/// del.
	/// </summary>
	private IEnumerator ProceedMission_Async(MetaID barracksIID, string uid, Action<bool> del)
	{
		// These locals are captured by every callback below, so the same pair signals completion
		// for each step in turn.
		bool responseComplete = false;
		bool responseError = false;

		UIHelper.ShowServerWaitDialog();

		responseComplete = false;
		responseError = false;
		MonoSingletonAuto<ProfileManager>.Instance.RequestUseBarracks(barracksIID, (err) => {
			responseComplete = true;
			responseError = err;
		});

		while (!responseComplete)
			yield return null;
		
		if (!responseError)
		{
			// The barracks choice is recorded only after the server accepts it.
			MonoSingletonAuto<MissionManager>.Instance.barracksIID = barracksIID;

			// If this is creating a PVP instance of a mission, start-up a session with the server.
			// We need to check the open enemies on the server before we continue on to starting the mission
			if (missionUID == MetaConstsManager.metaConsts.missionUID_pvpEnemy)
			{
				responseComplete = false;
				responseError = false;
				MonoSingletonAuto<PVPManager>.Instance.OpenPVPSession((err) => {
					responseComplete = true;
					responseError = err;
				});
				
				while (!responseComplete)
					yield return null;

				if (!responseError)
				{
					MonoSingletonAuto<TutorialEventManager>.Instance.mainMenuSinceGoldNag=0;
					
					MonoSingletonAuto<PVPManager>.Instance.alreadyHaveEnemy = alreadyHavePVPEnemy;
					MonoSingletonAuto<PVPManager>.Instance.ClearErrors();
					
					responseComplete = false;
					responseError = false;
					MenuMode_Helpers.ProceedPVPMission(uid, (err) => {
						responseComplete = true;
						responseError = err;
					});

					while (!responseComplete)
						yield return null;
				}
			}
			else
			{
				MonoSingletonAuto<TutorialEventManager>.Instance.mainMenuSinceGoldNag=0;
				
				MonoSingletonAuto<PVPManager>.Instance.ClearErrors();
				responseComplete = false;
				responseError = false;
				MenuMode_Helpers.ProceedPVEMission(uid, (err) => {
					responseComplete = true;
					responseError = err;
				});
				
				while (!responseComplete)
					yield return null;
			}
		}

		// Reached on every path, error or not, so the wait dialog shown at the start is always
		// dismissed before del runs.
		UIHelper.DismissServerWaitDialog();

		del( responseError );
	}

	public void PerformOnGUI()
	{
		MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
	}

	private void InitMenuScene(MenuController menuController)
	{
		// All cameras are disabled first so that only this scene's camera renders.
		MenuController.DisableAllCameras();

		Camera sceneCam = MenuController.GetSceneCamera(MenuMode_SquadBuilder.modeScene);
		Camera comp = sceneCam.GetComponent<Camera>();
		comp.enabled = true;

		MenuController.SetUIRootCamera(MenuMode_SquadBuilder.modeScene);

		bool editMode = string.IsNullOrEmpty(missionUID);

		// The label shows advertCoolReduction as seconds, e.g. 300 becomes "-" followed by the
		// short form of five minutes.
		TimeSpan timespan = new TimeSpan(0, 0, MetaConstsManager.metaConsts.advertCoolReduction);
		UITextBlock uiTextBlockCost =
			buttonCooldownAd.GetUIButton().FindInChildren<UITextBlock>("TextBlock: Cooldown Time");
		uiTextBlockCost.Text = string.Format("-{0}", MenuMode_Helpers.FormatTimeShort(timespan));

		// Hidden in edit mode and whenever video ads are unavailable.
		buttonCooldownAd.SetActive( !editMode && MonoSingleton<MenuController>.Instance.VideoAdEnabled() );

		uiTextBlockHeaderStripTitle.TextManagerMessage =
			( string.IsNullOrEmpty(missionUID) ? "SQUADBUILDER_Title_Edit" : "SQUADBUILDER_Title_Play" );
		
		// Reset on every visit so that requirements from an earlier mission do not carry over. If
		// the mission is not found, the panel's visibility is left as it was.
		this.requirementSet = null;
		if ( editMode )
		{
			uiElementRequirements.Visibility = UIElement.VisibilityType.Collapsed;
		}
		else
		{
			MetaMissionData mission = MonoSingletonAuto<MissionManager>.Instance.FindMission(missionUID);
			if (mission != null)
			{
				// A fresh set is built from the mission's squad requirements and kept only if it
				// actually contains requirements.
				SquadRequirementSet requirementSet = new SquadRequirementSet(mission.squadReq);
				if (requirementSet.GetHasRequirements())
				{
					this.requirementSet = requirementSet;
					uiElementRequirements.Visibility = UIElement.VisibilityType.Visible;
					uiTextBlockRequirements.Text = requirementSet.GetAsText();
				}
				else
				{
					uiElementRequirements.Visibility = UIElement.VisibilityType.Collapsed;
				}
			}
		}

		List< KeyValuePair< MetaCard, BarrackCardDefinition > > cardList =
			BarrackCardDefinition.BuildBarrackList();

		if (cardList != null)
		{
			int i = 1;
			foreach (KeyValuePair<MetaCard, BarrackCardDefinition> pair in cardList)
			{
				XUISquadBarrackItem barrackItem = new XUISquadBarrackItem();
				// Items whose Create fails are dropped and never added to builderItems.
				if (barrackItem != null && barrackItem.Create(uiStackPanel))
				{
					if (editMode)
					{
						barrackItem.Populate(pair.Key, pair.Value, requirementSet, missionUID, null);
					}
					else
					{
						barrackItem.Populate(pair.Key, pair.Value, requirementSet, missionUID, OnClickPlay);
					}
					builderItems.Add(barrackItem);
					
					// The IID match and the profile lookup both have to succeed before the
					// automatic edit fires and the flag is cleared.
					if ( autoEditBarrack &&
					     lastEditedBarrackIID != null && lastEditedBarrackIID == pair.Key.IID )
					{
						MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(lastEditedBarrackIID);
						if (card != null)
						{
							autoEditBarrack = false;
							barrackItem.EditSquadMember(lastEditedBarrackCardIndex);
						}
					}
					
					++i;
				}
			}
		}
	}

	private void RegisterEventListeners()
	{
	}

	private void RemoveEventListeners()
	{
	}

	/// <summary>
	/// The only scene this mode uses, the same one whose root Awake searches.
	/// </summary>
	protected override string[] DoEnumerateScenes()
	{
		return new string[] { modeScene };
	}
}
