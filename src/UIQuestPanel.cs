/*
 * Shows the player's current quest in a panel with its description, its first reward (a commodity
 * amount or a small squad card) and a notification icon once the quest's criteria are met.
 * Populate rebuilds the whole panel from QuestManager. Update re-checks the criteria only when
 * ProfileManager.CardsVersion changes, and while they are met it alternates the description with a
 * completion message. A click on the panel does one of three things: it collects the quest through
 * a coroutine hosted on MenuController, it follows the quest's helper code to another screen, or
 * it shows a tooltip. The static instance is set in OnEnable and lets other code refresh the panel
 * or reach its button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALVATIA;
using UnityEngine;

public class UIQuestPanel : MonoBehaviour
{
	private UIElement                uiPanel;
	private UITextBlock              uiTextBlockDescription;
	private UIElement                uiElementCommodityRoot;
	private UITextBlock              uiTextBlockCommodity;
	private UIImage                  uiImageCommodity;
	private NotificationIcon         notifyIcon;
	private TimelineController       completeTimelineController;

	/// <summary>
	/// Quest that was just collected, kept so ProcessTutorials can compare its criteria with the
	/// pushRequests tutorial; ProcessTutorials clears it.
	/// </summary>
	private QuestManager.Item        previousCollectedQuest;
	private QuestManager.Item        activeQuest;
	/// <summary>
	/// Cached result of activeQuest.CriteriaMet(), refreshed only in Populate and when the cards
	/// version changes.
	/// </summary>
	private bool                     activeQuestCriteriaMet;
	private string                   activeQuestDescription = string.Empty;
	/// <summary>
	/// Update does nothing until Populate has finished. Collection clears this flag so Update
	/// leaves the quest alone while it is being collected.
	/// </summary>
	private bool                     activeQuestSetup;
	/// <summary>
	/// Value of ProfileManager.CardsVersion at the last criteria check; Update compares against it
	/// to detect card changes.
	/// </summary>
	private int                      activeCardVersion;
	/// <summary>
	/// Start of the six-second description cycle used by SetQuestDescription.
	/// </summary>
	private float                    populateTime;

	private XUIMiniSquadCard         miniCard = new XUIMiniSquadCard();
	private XUIButton                button = new XUIButton();
	private GameObject               goEffectRoot;

	//-------------------------------------------------------------------------
	// Singleton

	private static UIQuestPanel instance = null;

	//-------------------------------------------------------------------------
	// BASE METHODS

	private void Awake()
	{
		activeQuest = null;
		activeQuestCriteriaMet = false;

		uiPanel = gameObject.GetComponent<UIElement>();
		// The panel starts hidden and Populate shows it only when a current quest exists.
		uiPanel.Visibility = UIElement.VisibilityType.Hidden;

		button.Bind(uiPanel.GetComponent<UIButton>(), OnClickPanel, XUIButton.StateType.AnimateSize);

		notifyIcon = new NotificationIcon(uiPanel.FindInChildren<UIElement>("UI BottomStrip Notification Icon"), null, null);

		uiTextBlockDescription = gameObject.FindInChildren<UITextBlock>("Text:Quest");
		uiElementCommodityRoot = gameObject.FindInChildren<UIElement>("Grid: Commodity Reward");
		uiTextBlockCommodity = gameObject.FindInChildren<UITextBlock>("Text:Amount");
		uiImageCommodity = gameObject.FindInChildren<UIImage>("Image:Commodity");

		miniCard.Bind(gameObject.FindInChildren("UI Small Squad Card"), true);
		goEffectRoot = gameObject.FindInChildren("EffectRoot");
		completeTimelineController = gameObject.FindInChildren<TimelineController>("Timeline Controller");
	}

	private void OnEnable()
	{
		button.InstallEventHandlers();
		Populate();
		// Assigned after the first Populate, so PopulateS and GetButton do nothing or return null
		// before the first OnEnable.
		instance = this;
	}

	private void OnDisable()
	{
		button.RemoveEventHandlers();
		// Removes collect effects spawned under the effect root by CollectQuestAsyncI.
		if (goEffectRoot != null) goEffectRoot.DestroyAllChildren();
	}

	private void OnDestroy()
	{
		miniCard.CleanUp();
		if (goEffectRoot != null) goEffectRoot.DestroyAllChildren();
	}

	//-------------------------------------------------------------------------
	// PUBLIC METHODS

	public static UIButton GetButton()
	{
		return (instance != null) ? instance.button.GetUIButton() : null;
	}

	public static void PopulateS()
	{
		if (instance != null) instance.Populate();
	}

	//-------------------------------------------------------------------------
	// UI METHODS

	private void Populate()
	{
		// Until the "quests_1" tutorial is complete the panel stays as it is, unless the quests
		// tutorial is running right now.
		if (!MonoSingletonAuto<TutorialEventManager>.Instance.IsComplete("quests_1") &&
		        UITutorialArrowHelpers.tutorialType != UITutorialArrowHelpers.TutorialType.Quests)
			return;

		miniCard.CleanUp();
		activeQuestSetup = false;
		activeQuest = MonoSingletonAuto<QuestManager>.Instance.FindCurrentQuest();
		activeQuestCriteriaMet = false;

		if (activeQuest != null)
		{
			activeQuestCriteriaMet = activeQuest.CriteriaMet();
			activeCardVersion = ProfileManager.CardsVersion;
			notifyIcon.Update(activeQuestCriteriaMet);
			// The button is enabled when the quest can be collected, or when a click would do
			// something useful (a known helper or an existing tooltip, per GetHasValidHelper).
			button.EnableButton(activeQuestCriteriaMet || GetHasValidHelper());

			// Card click handling is reset first, then set to collect on click when the criteria
			// are met, or to preview otherwise.
			miniCard.DisableClick();

			if (activeQuestCriteriaMet) miniCard.EnableClick(OnClickPanel, true);
			else
			{
				miniCard.EnabledPreviewOnClick();
				miniCard.EnabledPreviewOnPressureTouch();
			}

			SetQuestDescription(false);

			// Both reward displays are hidden first. At most one of them is made visible below,
			// and only from the first reward entry.
			uiElementCommodityRoot.Visibility = UIElement.VisibilityType.Hidden;
			miniCard.SetVisibility(UIElement.VisibilityType.Hidden);

			if (activeQuest.reward != null && activeQuest.reward.Length > 0)
			{
				string rewardFID = activeQuest.reward[0];

				// Commodity rewards have the form "type:amount". For example, "commodityGold:500"
				// sets sprite "commodityGold" and the formatted text for 500. An entry that does
				// not split into exactly two parts, or whose amount does not parse, leaves both
				// displays hidden.
				if (rewardFID.StartsWith("commodity"))
				{
					string[] rewardFIDSplit = rewardFID.Split(':');

					if (rewardFIDSplit != null && rewardFIDSplit.Length == 2)
					{
						string rewardFID_Type = rewardFIDSplit[0];
						int quantity;

						if (rewardFID_Type.StartsWith("commodity") && int.TryParse(rewardFIDSplit[1], out quantity))
						{
							uiImageCommodity.AtlasSprite = rewardFID_Type;
							uiTextBlockCommodity.Text = MenuMode_Helpers.FormatNumber(quantity);
							uiElementCommodityRoot.Visibility = UIElement.VisibilityType.Visible;
						}
					}
				}
				else
				{
					// Any other reward is treated as a card FID and shown on the mini card.
					miniCard.Populate(rewardFID, 0, 0);
					miniCard.SetVisibility(UIElement.VisibilityType.Visible);
				}
			}

			uiPanel.Visibility = UIElement.VisibilityType.Visible;
		}
		else
		{
			uiPanel.Visibility = UIElement.VisibilityType.Hidden;
		}

		activeQuestSetup = true;
		// Restarts the description/complete alternation from the description phase.
		populateTime = Time.time;
	}

	/// <summary>
	/// With useCached false, builds the description from "QUEST_Desc_&lt;UID&gt;" and replaces each
	/// &lt;key&gt; with the profile's expression value, or with "0" when the key or the map is
	/// missing. For example, "Win &lt;wins&gt; fights" with wins=3 gives "Win 3 fights". A '&lt;'
	/// without a matching '&gt;' stops substitution and the rest is left untouched.
	/// </summary>
	private void SetQuestDescription(bool useCached)
	{
		if (!useCached)
		{
			Dictionary<string, int> expression = MonoSingletonAuto<ProfileManager>.Instance.GetExpressionMapData();
			string translated = TextManager.Msg("QUEST_Desc_" + activeQuest.UID);
			int indexLeft = translated.IndexOf('<');

			while (indexLeft >= 0)
			{
				int indexRight = translated.IndexOf('>', indexLeft + 1);

				if (indexRight >= 0)
				{
					string varKey = translated.Substring(indexLeft + 1, (indexRight - indexLeft) - 1);

					translated = translated.Remove(indexLeft, (indexRight + 1) - indexLeft);

					int varValue;

					if (expression != null && expression.TryGetValue(varKey, out varValue))
					{
						translated = translated.Insert(indexLeft, MenuMode_Helpers.FormatNumber(varValue));
					}
					else
					{
						translated = translated.Insert(indexLeft, "0");
					}

					// Scanning restarts from the beginning of the string after each replacement.
					indexLeft = translated.IndexOf('<');
				}
				else
				{
					break;
				}
			}

			activeQuestDescription = translated;
		}

		const float changeTime = 6;
		const float cacheTime = 3;
		// Time since Populate, taken modulo 6 s. When the criteria are met, the first 3 s of each
		// cycle show the description and the next 3 s show QUEST_Complete. For example, 7.5 s
		// gives 1.5 (description) and 10 s gives 4 (complete).
		float timeElapsed = (Time.time - populateTime) % changeTime;

		uiTextBlockDescription.Text = (activeQuestCriteriaMet && (timeElapsed >= cacheTime))
		                              ? TextManager.Msg("QUEST_Complete") : activeQuestDescription;
	}

	/// <summary>
	/// Returns true when the first helper starts with one of the four prefixes that OnClickPanel
	/// handles. With no helper entries, it returns true only if a tooltip message exists. A helper
	/// with any other prefix returns false, with no tooltip fallback.
	/// </summary>
	private bool GetHasValidHelper()
	{
		if (activeQuest != null)
		{
			if (activeQuest.helper != null && activeQuest.helper.Length > 0)
			{
				string helperFID = activeQuest.helper[0];

				if (helperFID.StartsWith("MUID") || helperFID.StartsWith("BULD") ||
				        helperFID.StartsWith("BUPG") || helperFID.StartsWith("MODE"))
				{
					return true;
				}
			}
			else
			{
				string tooltipFID = string.Format("TOOLTIP_Quest_{0}", activeQuest.UID);
				return TextManager.GetHasMessage(tooltipFID);
			}
		}

		return false;
	}

	//-------------------------------------------------------------------------
	// UPDATE

	private void Update()
	{
		if (activeQuestSetup)
		{
			if (activeQuest != null)
			{
				int newCardsVersion = ProfileManager.CardsVersion;

				// The criteria are re-evaluated only when the profile's cards version changes, not
				// on every frame.
				if (activeCardVersion != newCardsVersion)
				{
					activeCardVersion = newCardsVersion;
					activeQuestCriteriaMet = activeQuest.CriteriaMet();
					notifyIcon.Update(activeQuestCriteriaMet);
					button.EnableButton(activeQuestCriteriaMet || GetHasValidHelper());

					miniCard.DisableClick();

					if (activeQuestCriteriaMet) miniCard.EnableClick(OnClickPanel, true);
					else
					{
						miniCard.EnabledPreviewOnClick();
						miniCard.EnabledPreviewOnPressureTouch();
					}

					SetQuestDescription(false);
				}

				// While the quest is complete, only the alternating text is refreshed on each
				// frame, using the cached description.
				if (activeQuestCriteriaMet)
				{
					SetQuestDescription(true);
				}
			}
		}
	}

	//-------------------------------------------------------------------------
	// CALLBACK METHODS

	private void OnClickPanel(UIControl uiControl)
	{
		if (activeQuest != null)
		{
			if (activeQuestCriteriaMet)
			{
				// The wait dialog is shown before the coroutine starts, and the coroutine
				// dismisses it on both its error and success paths. The coroutine runs on
				// MenuController, so it continues even if this panel is disabled.
				UIHelper.ShowServerWaitDialog(-1);
				MonoSingleton<MenuController>.Instance.StartCoroutine(CollectQuestAsyncI());
			}
			else if (activeQuest.helper != null && activeQuest.helper.Length > 0)
			{
				// Helpers have the form "PREFIX:args". MUID, BUPG and MODE need two parts and BULD
				// needs three; any other part count is ignored.
				string[] splitHelper = activeQuest.helper[0].Split(':');

				if (splitHelper[0] == "MUID")
				{
					if (splitHelper.Length == 2)
					{
						// Sets the mission to focus on, and switches to archipelago mode only if
						// it is not already active.
						MonoSingletonAuto<ArchipelagoManager>.Instance.focusOnMissionUID = splitHelper[1];

						if (MenuController.GetMode() != MenuController.MenuModes.archipelago)
							MenuController.TransitionToMode(MenuController.MenuModes.archipelago);
					}
				}
				else if (splitHelper[0] == "BULD")
				{
					if (splitHelper.Length == 3)
					{
						UIBuildDialog.ShowAndFocus(splitHelper[1], splitHelper[2]);
					}
				}
				else if (splitHelper[0] == "BUPG")
				{
					if (splitHelper.Length == 2)
					{
						MetaCard[] playerBuildings = MonoSingletonAuto<ProfileManager>.Instance.BuildingCards();
						// Finds the first player building whose FID starts with the given prefix
						// and opens the upgrade panel for its grid cell. If no building matches,
						// nothing happens.
						int index = playerBuildings.FindIndex(0, x => x.FID.StartsWith(splitHelper[1]));

						if (index >= 0)
						{
							MetaCard card = playerBuildings[index];
							GridCell cell = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(card);
							MonoSingleton<UIContextPanel>.Instance.ShowUpgrade(cell);
						}
					}
				}
				else if (splitHelper[0] == "MODE")
				{
					if (splitHelper.Length == 2)
					{
						switch (splitHelper[1])
						{
						case "Map":
							MenuController.TransitionToMode(MenuController.MenuModes.archipelago);
							break;

						case "Squad":
							// Squad modes require the minimum hero level. SquadSell opens the same
							// mode with sell mode switched on.
							if (MenuMode_Helpers.GetHeroLevel() >= MetaConstsManager.metaConsts.minLevelForSquadMode)
							{
								MenuMode_Squad.PageMySquad.sellModeActive = false;
								MenuController.TransitionToMode(MenuController.MenuModes.squad);
							}
							break;

						case "SquadSell":
							if (MenuMode_Helpers.GetHeroLevel() >= MetaConstsManager.metaConsts.minLevelForSquadMode)
							{
								MenuMode_Squad.PageMySquad.sellModeActive = true;
								MenuController.TransitionToMode(MenuController.MenuModes.squad);
							}
							break;
						}
					}
				}
			}
			else
			{
				string tooltipFID = string.Format("TOOLTIP_Quest_{0}", activeQuest.UID);

				if (TextManager.GetHasMessage(tooltipFID))
				{
					ModalToolTipDialog.ShowTip(uiPanel, TextManager.Msg(tooltipFID), ModalToolTipDialog.HorizontalLayout.Centre);
				}
			}
		}
	}

	private IEnumerator CollectQuestAsyncI()
	{
		// Waits until no server requests are queued, or until there is no server manager, before
		// sending the finish request.
		while (MonoSingletonAuto<ServerDataManager>.ValidInstance() && MonoSingletonAuto<ServerDataManager>.Instance.RequestsInQueue() > 0)
			yield return null;

		RewardCardHelper rewardCardHelper = new RewardCardHelper();

		// Cards are snapshotted before the finish request, and rewards are gathered only after it
		// succeeds.
		MonoSingletonAuto<ProfileManager>.Instance.SnapshotCards();

		bool responseComplete = false;
		bool responseError = false;
		MonoSingletonAuto<ProfileManager>.Instance.RequestQuestFinish(activeQuest.UID, delegate(bool errorOccurred)
		{
			responseComplete = true;
			responseError = errorOccurred;
		});

		while (!responseComplete)
			yield return null;

		// On error the quest state is left unchanged, so the panel still shows the quest and can
		// be clicked again.
		if (responseError)
		{
			UIHelper.DismissServerWaitDialog();
			ServerErrorHandler.ProcessServerError();
			yield break;
		}

		if (completeTimelineController != null)
		{
			completeTimelineController.Time = 0;
			completeTimelineController.PlayRange("QuestCompleteON", false);
		}

		previousCollectedQuest = activeQuest;

		// The state is cleared so Update stops before Populate loads the next quest.
		activeQuestSetup = false;
		activeQuest = null;
		activeQuestCriteriaMet = false;

		UIHelper.DismissServerWaitDialog();

		// Medal commodities are passed to GatherRewards as an additional filter.
		string[] additionalCardFilterIn = { "commodityMedalRed", "commodityMedalGreen", "commodityMedalBlue", "commodityMedalYellow", "commodityMedalPurple" };
		List<MetaCard> rewardCards = rewardCardHelper.GatherRewards(additionalCardFilterIn);

		if (rewardCards != null && rewardCards.Count > 0)
		{
			string commodityType = string.Empty;
			int commodityValue = 0;

			// A single reward of one of the listed commodity types only plays a collect effect.
			// Several cards, or any other single card, open the reward dialog, which repopulates
			// the panel and checks card limits when closed. With no rewards at all the panel is
			// only repopulated and tutorials are not processed.
			if (rewardCards.Count == 1)
			{
				if (rewardCards[0].FID == "commodityGem" || rewardCards[0].FID == "commodityGold" ||
				        rewardCards[0].FID == "commodityOil" || rewardCards[0].FID == "commodityElixir" ||
				        rewardCards[0].FID == "commodityMedalRed" || rewardCards[0].FID == "commodityMedalGreen" ||
				        rewardCards[0].FID == "commodityMedalBlue" || rewardCards[0].FID == "commodityMedalYellow" ||
				        rewardCards[0].FID == "commodityMedalPurple")
				{
					commodityType = rewardCards[0].FID;
					commodityValue = rewardCards[0].Value;
				}
			}

			if (commodityType.Length > 0)
			{
				// just play effect, no dialog box

				MenuMode_Helpers.PlayEffectCollect(commodityValue, commodityType, goEffectRoot, false, null, Layers.User_EPSUI);
				Populate();
				ProcessTutorials();
			}
			else
			{
				ModalCardRewardDialog.InvokeAsync_Quest(rewardCards, delegate ()
				{
					Populate();
					MenuMode_Helpers.CheckCardLimits();
					ProcessTutorials();
				});
			}
		}
		else
		{
			Populate();
		}
	}

	/// <summary>
	/// When the quests tutorial is running, it continues to its second step. Otherwise, if the
	/// pushRequests tutorial's first criterion equals the collected quest's criteria string, the
	/// push-request tutorial is shown. In both cases the collected quest is then forgotten.
	/// </summary>
	private void ProcessTutorials()
	{
		if (UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.Quests)
		{
			TutorialDialog.DoQuests2();
		}
		else if (previousCollectedQuest != null)
		{
			TutorialEventManager.TutorialData active = MonoSingletonAuto<TutorialEventManager>.Instance.GetActive("pushRequests");
			if (active != null && active.criteria != null &&
			        active.criteria.Length > 0 && string.Compare(active.criteria[0], previousCollectedQuest.criteria) == 0)
			{
				TutorialDialog.DoPushRequests();
			}
		}

		previousCollectedQuest = null;
	}
}
