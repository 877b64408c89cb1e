/*
 * Shows a mission as a vertical ladder with one item per stage: past stages are ticked, the
 * current stage is highlighted and later stages are locked. The view is then scrolled to the stage
 * being viewed. After the items are built, a coroutine collects up to ten other players, taken
 * from cartel members when the profile has a valid cartel ID or from the personal XP leaderboard
 * otherwise. It asks the server for their progress on this mission, caches the result per mission
 * for five minutes, and puts a player badge on stages those players have reached. Clicking a stage
 * repopulates the base dialog and reward section for that stage, and CleanUp sets stopCoroutines
 * so a pending server wait ends early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALVATIA;
using UnityEngine;

public class ModalMissionPopupDialogLadder : ModalMissionPopupDialog
{
	/// <summary>
	/// Holds other players' progress on one mission. The timestamp records when the object was
	/// built and is compared with missionStatsValidForMinutes to decide whether to refetch.
	/// </summary>
	public sealed class MissionStats
	{
		public DateTime timestamp;

		public List<MemberStats> memberList = new List<MemberStats>();

		public MissionStats()
		{
			timestamp = DateTime.Now;
		}

		/// <summary>
		/// Holds one player's identity and progress. A playCount of 0 and a stage of -1 mean no
		/// mission stat has been applied yet, and a negative stage gets no badge.
		/// </summary>
		public sealed class MemberStats
		{
			public MetaID profileID;

			public MetaUTF8String name;

			public int xp;

			public int league;

			public int trophies;

			public string facebookID;

			public MetaID cartelID;

			public MetaUTF8String cartelName;

			public int cartelIcon;

			public MetaCartelRank cartelRank;

			public int playCount;

			public int stage;

			/// <summary>
			/// The cartel ID, name and icon are passed in by the caller from the profile's own
			/// cartel data, while the rank comes from the member.
			/// </summary>
			public MemberStats(MetaID cartelID, MetaUTF8String cartelName, int cartelIcon, MetaCartelMember member)
			{
				profileID = member.ProfileID;
				name = member.Name;
				xp = member.XP;
				league = member.League;
				trophies = member.Trophies;
				facebookID = member.FaceBookID;
				this.cartelID = cartelID;
				this.cartelName = cartelName;
				this.cartelIcon = cartelIcon;
				cartelRank = member.Rank;
				playCount = 0;
				stage = -1;
			}

			/// <summary>
			/// Leaderboard slots supply their own cartel ID, name and icon, but no rank is read
			/// from them, so the rank is set to Unknown.
			/// </summary>
			public MemberStats(MetaPersonalLBSlot member)
			{
				profileID = member.ProfileID;
				name = member.Name;
				xp = member.XP;
				league = member.League;
				trophies = member.Trophies;
				facebookID = member.FaceBookID;
				cartelID = member.CartelID;
				cartelName = member.CartelName;
				cartelIcon = member.CartelIcon;
				cartelRank = MetaCartelRank.Unknown;
				playCount = 0;
				stage = -1;
			}

			/// <summary>
			/// Overwrites only the progress fields and leaves the identity fields as they were
			/// built.
			/// </summary>
			public void UpdateFrom(MetaMissionStat stats)
			{
				playCount = stats.Played;
				stage = stats.Stage;
			}
		}
	}

	/// <summary>
	/// Wraps one instantiated ladder prefab: the stage label, a reward mini card, highlight, locked
	/// and ticked overlays, and a player badge that scales in over scalePlayerBadgeDuration seconds
	/// once its image has loaded.
	/// </summary>
	private sealed class UILadderVerticalItem
	{
		private static readonly float miniCardHeight = 130f;

		private static readonly int facebookAvatarSize = 128;

		private static readonly float scalePlayerBadgeDuration = 0.12f;

		private static readonly Color colourPanelActive = new Color(2f, 2f, 2f, 1f);

		private static readonly Color colourPanelPast = new Color(1f, 1f, 1f, 1f);

		private static readonly Color colourPanelFuture = new Color(1f, 1f, 1f, 1f);

		private static readonly Color colourTextDefault = new Color32(160, 160, 160, byte.MaxValue);

		private static readonly Color colourTextHighlight = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);

		private int stageIndex;

		private Action<int> onClick;

		private MissionStats.MemberStats playerStats;

		private UIElement uiElementPanel;

		private UITextBlock uiTextBlock;

		private UIElement uiElementHighlight;

		private UIElement uiElementLocked;

		private UIElement uiElementTicked;

		private UIElement uiElementPlayer;

		private UIImage uiImagePlayer;

		private UIImage uiImagePlayerFB;

		private Material fbImageMaterial;

		private Texture2D fbImageTexture;

		private string missionUID = string.Empty;

		/// <summary>
		/// The timer counts down while the badge grows. A negative value means no scale animation
		/// is running.
		/// </summary>
		private float scalePlayerBadgeTimer = -1f;

		private XUIButton button = new XUIButton();

		private XUIMiniSquadCard miniCard = new XUIMiniSquadCard();

		private XUIButton buttonPlayer = new XUIButton();

		private XUIImageLoader imageLoader = new XUIImageLoader();

		/// <summary>
		/// Returns null when the prefab could not be instantiated, so callers check the result
		/// before using it.
		/// </summary>
		public static UILadderVerticalItem CreateAndBind(string missionUID, int stageIndex, string text, string[] rewards, Action<int> onClick, UIStackPanel uiParent)
		{
			UILadderVerticalItem item = new UILadderVerticalItem();
			if (item != null && item.Bind(missionUID, stageIndex, text, rewards, onClick, uiParent))
			{
				return item;
			}
			return null;
		}

		private bool Bind(string missionUID, int stageIndex, string text, string[] rewards, Action<int> onClick, UIStackPanel uiParent)
		{
			GameObject itemObject = UnityEngine.Object.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabMissionLadderVerticalItem);
			if (itemObject == null)
			{
				return false;
			}
			this.missionUID = missionUID;
			this.stageIndex = stageIndex;
			this.onClick = onClick;
			scalePlayerBadgeTimer = -1f;
			// Awake is called by hand on every PrefabLink in the instance, including ones on
			// inactive objects (the true argument), before any of the child lookups below.
			PrefabLink[] prefabLinks = itemObject.GetComponentsInChildren<PrefabLink>(true);
			foreach (PrefabLink prefabLink in prefabLinks)
			{
				prefabLink.Awake();
			}
			uiElementPanel = itemObject.GetComponent<UIElement>();
			Helper.SetClipMethod(uiElementPanel, UIElement.ClipMethodType.Partial, true);
			button.Bind(itemObject.GetComponent<UIButton>(), OnClick, XUIButton.StateType.AnimateBorderColoursNotSize);
			uiTextBlock = Helper.FindInChildren<UITextBlock>(itemObject, "TextBlock: Level");
			uiElementHighlight = Helper.FindInChildren<UIElement>(itemObject, "Grid: Highlight");
			uiElementLocked = Helper.FindInChildren<UIElement>(itemObject, "Grid: Locked");
			uiElementTicked = Helper.FindInChildren<UIElement>(itemObject, "Grid: Ticked");
			uiElementPlayer = Helper.FindInChildren<UIElement>(itemObject, "Grid: Player");
			buttonPlayer.Bind(Helper.FindInChildren<UIButton>(uiElementPlayer, "Button"), OnClickPlayer, XUIButton.StateType.AnimateBorderColours);
			buttonPlayer.InstallEventHandlers();
			uiImagePlayer = Helper.FindInChildren<UIImage>(uiElementPlayer, "Image: Player");
			uiImagePlayerFB = Helper.FindInChildren<UIImage>(uiElementPlayer, "Image: PlayerFB");
			imageLoader.Bind(uiImagePlayer, true);
			// The overlays and the player badge start hidden. ShowFor and ShowPlayer turn them on
			// later.
			uiTextBlock.Text = text;
			uiElementHighlight.gameObject.SetActive(false);
			uiElementLocked.gameObject.SetActive(false);
			uiElementTicked.gameObject.SetActive(false);
			uiElementPlayer.gameObject.SetActive(false);
			GameObject squadCard = Helper.FindInChildren(itemObject, "UI Small Squad Card");
			miniCard.Bind(squadCard, true);
			miniCard.SetSizeFromHeight(miniCardHeight);
			miniCard.EnabledPreviewOnClick();
			miniCard.EnabledPreviewOnPressureTouch();
			// The first win reward, expanded for this mission, is shown on the card. If there is
			// none, the first max path reward from IslandCards for this stage is shown instead.
			// The card hides when both are empty.
			bool rewardShown = false;
			if (rewards != null && rewards.Length > 0)
			{
				List<string> rewardList = MetaGachaManager.ExpandReward(1, rewards[0], this.missionUID, true);
				if (rewardList != null && rewardList.Count > 0)
				{
					miniCard.Populate(rewardList[0], true, false);
					miniCard.SetActive(true);
					rewardShown = true;
				}
			}
			if (!rewardShown)
			{
				MetaMissionData metaMissionData = MonoSingletonAuto<MissionManager>.Instance.FindMission(this.missionUID);
				IslandCards islandCards = new IslandCards(metaMissionData, stageIndex, 1);
				List<string> pathRewards = islandCards.MaxPathRewards();
				if (pathRewards.Count > 0)
				{
					miniCard.Populate(pathRewards[0], false, false);
					miniCard.SetActive(true);
				}
				else
				{
					miniCard.SetActive(false);
				}
			}
			// Each item is inserted at index 1, in front of the items added before it, so when
			// stages are added in order the last stage ends up nearest the top.
			uiParent.InsertChild(1, uiElementPanel);
			itemObject.transform.localScale = Vector3.one;
			return true;
		}

		public UIElement GetUIElement()
		{
			return uiElementPanel;
		}

		public void Update()
		{
			if (scalePlayerBadgeTimer >= 0f)
			{
				scalePlayerBadgeTimer -= Time.deltaTime;
				// Scale rises from 0 to 1 as the timer runs out. With 0.06 s left of 0.12 s the
				// scale is 0.5, and once the timer drops below zero the scale stays at 1 and the
				// updates stop.
				float scale = 1f - Mathf.Max(0f, scalePlayerBadgeTimer) / scalePlayerBadgeDuration;
				buttonPlayer.GetUIButton().Scale = new Vector2(scale, scale);
			}
		}

		/// <summary>
		/// Puts the FB image back to a hidden atlas image before destroying any material or texture
		/// this item holds for it.
		/// </summary>
		public void CleanUp()
		{
			miniCard.CleanUp();
			imageLoader.CleanUp();
			uiImagePlayerFB.ImageMaterial = null;
			uiImagePlayerFB.Type = UIImage.ImageType.Atlas;
			uiImagePlayerFB.Visibility = UIElement.VisibilityType.Hidden;
			if (fbImageMaterial != null)
			{
				UnityEngine.Object.Destroy(fbImageMaterial);
				fbImageMaterial = null;
			}
			if (fbImageTexture != null)
			{
				UnityEngine.Object.Destroy(fbImageTexture);
				fbImageTexture = null;
			}
		}

		public int GetStageIndex()
		{
			return stageIndex;
		}

		/// <summary>
		/// Chooses one of three looks by comparing this item's stage with the player's current
		/// stage. With missionStage 2, stages 0 and 1 are ticked and clickable, stage 2 is
		/// highlighted, and stage 3 onward is greyed, locked and has its click handlers removed.
		/// </summary>
		public void ShowFor(int missionStage)
		{
			if (stageIndex == missionStage)
			{
				miniCard.SetGreyedOut(false);
				uiElementLocked.gameObject.SetActive(false);
				uiElementTicked.gameObject.SetActive(false);
				uiTextBlock.FontColour = colourTextHighlight;
				button.SetBorderColour(colourPanelActive);
				// Handlers are taken off for future stages only, so past and current stage
				// buttons react to clicks after ShowFor.
				button.InstallEventHandlers();
				ShowHighlight(true);
			}
			else if (stageIndex < missionStage)
			{
				miniCard.SetGreyedOut(false);
				uiElementLocked.gameObject.SetActive(false);
				uiElementTicked.gameObject.SetActive(true);
				uiTextBlock.FontColour = colourTextDefault;
				button.SetBorderColour(colourPanelPast);
				button.InstallEventHandlers();
				ShowHighlight(false);
			}
			else
			{
				miniCard.SetGreyedOut(true);
				uiElementLocked.gameObject.SetActive(true);
				uiElementTicked.gameObject.SetActive(false);
				uiTextBlock.FontColour = colourTextDefault;
				button.SetBorderColour(colourPanelFuture);
				button.RemoveEventHandlers();
				ShowHighlight(false);
			}
		}

		public void ShowHighlight(bool highlight)
		{
			uiElementHighlight.gameObject.SetActive(highlight);
		}

		public void ShowPlayer(MissionStats.MemberStats playerStats)
		{
			List<SquadCardDefinition> squadDefinitions = new List<SquadCardDefinition>(MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions<SquadCardDefinition>());
			// The badge art is chosen by the absolute hash of the profile ID modulo the number of
			// squad definitions, so a hash of -17 with 5 definitions picks index 2.
			int index = Mathf.Abs(playerStats.profileID.GetHashCode()) % squadDefinitions.Count;
			SquadCardDefinition squadCardDefinition = squadDefinitions[index];
			if (squadCardDefinition != null && !string.IsNullOrEmpty(squadCardDefinition.baseID))
			{
				SquadCardDefinition baseDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(squadCardDefinition.baseID);
				// The definition's own card icon wins. Otherwise the base definition's icon is
				// used, and when both are empty no badge is loaded.
				string path = ((squadCardDefinition.cardIcon != null && squadCardDefinition.cardIcon.Length > 0) ? squadCardDefinition.cardIcon : ((baseDefinition.cardIcon == null || baseDefinition.cardIcon.Length <= 0) ? string.Empty : baseDefinition.cardIcon));
				if (!string.IsNullOrEmpty(path))
				{
					// playerStats is stored before loading, so OnClickPlayer can show a tooltip as
					// soon as the badge is visible.
					this.playerStats = playerStats;
					imageLoader.LoadFromPath(path, delegate
					{
						uiImagePlayer.gameObject.SetActive(true);
						uiImagePlayerFB.gameObject.SetActive(false);
						// The badge becomes visible only inside the load callback. It starts
						// almost at zero scale, and the timer set here lets Update grow it to full
						// size.
						buttonPlayer.GetUIButton().Scale = new Vector2(0.001f, 0.001f);
						uiElementPlayer.gameObject.SetActive(true);
						scalePlayerBadgeTimer = scalePlayerBadgeDuration;
					});
				}
			}
		}

		private void OnClick(UIControl uiControl)
		{
			if (onClick != null)
			{
				onClick(stageIndex);
			}
		}

		private void OnClickPlayer(UIControl uiControl)
		{
			// Clicks do nothing until ShowPlayer has stored a player for this item.
			if (playerStats != null)
			{
				ModalMissionPopupPlayerToolTip.ShowTip(uiControl, playerStats, missionUID, new Vector2(8f, 0f), ModalMissionPopupPlayerToolTip.HorizontalLayout.Left, ModalMissionPopupPlayerToolTip.VerticalLayout.Auto);
			}
		}
	}

	private UITextBlock uiTextBlockSquadRequirements;

	private UIStackPanel uiStackPanel;

	private UIScrollViewer uiScrollViewer;

	private UIButton buttonLadderTop;

	/// <summary>
	/// CleanUp sets this flag to end the coroutine's wait loops and result loop. The coroutine
	/// clears it again when it stops early or finishes normally.
	/// </summary>
	private bool stopCoroutines;

	private UIRewardSection uiRewardSection = new UIRewardSection();

	private List<UILadderVerticalItem> stageItemList = new List<UILadderVerticalItem>();

	/// <summary>
	/// Stats are keyed by mission UID. An entry older than missionStatsValidForMinutes is removed
	/// and refetched the next time the coroutine runs.
	/// </summary>
	private Dictionary<string, MissionStats> missionStatsTable = new Dictionary<string, MissionStats>();

	private static readonly float missionStatsValidForMinutes = 5f;

	/// <summary>
	/// At most this many other players are kept, and any extra ones are removed at random.
	/// </summary>
	private static readonly int missionStatsMaxMemberCount = 10;

	protected override bool GetUseDarkFader()
	{
		return true;
	}

	public override void Populate(MetaMissionData missionData, int viewStage)
	{
		base.Populate(missionData, viewStage);
		AddEventHandlers();
		MetaMissionStat missionStat = MonoSingletonAuto<ProfileManager>.Instance.GetMissionStatOrBlank(missionData.hash);
		// With no mission stat the player counts as being on stage 0, so only the first item is
		// unlocked.
		int currentStage = ((missionStat == null) ? 0 : missionStat.Stage);
		bool hasDisplayReward = missionData.stages[viewStage].displayReward != null;
		// When the viewed stage has a display reward, the reward section gets true then false;
		// otherwise it gets false then true.
		uiRewardSection.Populate(this.missionData.hash, viewStage, hasDisplayReward, !hasDisplayReward);
		SquadRequirementSet squadRequirementSet = new SquadRequirementSet(missionData.squadReq);
		uiTextBlockSquadRequirements.Text = squadRequirementSet.GetAsText();
		// Clear only drops the references. The item objects from an earlier Populate are destroyed
		// in CleanUp.
		stageItemList.Clear();
		List<MetaStageData> stages = missionData.stages;
		for (int i = 0; i < stages.Count; i++)
		{
			// Labels are 1-based, so stage index 0 shows the number 1.
			string text = TextManager.Msg("MODALMISSIONDIALOG_Ladder_LevelX").Replace("<VALUE>", MenuMode_Helpers.FormatNumber(i + 1));
			UILadderVerticalItem stageItem = UILadderVerticalItem.CreateAndBind(this.missionData.hash, i, text, stages[i].winReward, OnClickStage, uiStackPanel);
			if (stageItem != null)
			{
				stageItem.ShowFor(currentStage);
				stageItemList.Add(stageItem);
			}
		}
		// The layout is forced before measuring, so the render rects include the new items. It is
		// forced again after the top button is resized, so the stack height includes that button.
		uiDialogRoot.ForceUpdate();
		float parentHeight = Mathf.Abs(UIUtility.CalculateRenderRect(uiScrollViewer.Parent).height);
		float itemHeight = Mathf.Abs(UIUtility.CalculateRenderRect(uiStackPanel.Children[1]).height);
		// The top button takes up half of the space left beside one item, so a parent 800 tall
		// with items 200 tall gives 300. This leaves room for the topmost item to sit in the
		// middle of the view.
		buttonLadderTop.Height = (parentHeight - itemHeight) * 0.5f;
		uiDialogRoot.ForceUpdate();
		float viewerHeight = Mathf.Abs(UIUtility.CalculateRenderRect(uiScrollViewer).height);
		float stackHeight = Mathf.Abs(UIUtility.CalculateRenderRect(uiStackPanel).height);
		float minScroll = viewerHeight - stackHeight;
		float stageOffset = viewStage * itemHeight;
		// Viewer 600, stack 2000, item 200 and viewStage 3 give minScroll -1400, an offset of 600
		// and a centring term of -200, so scrollY is -1000. Results below minScroll are raised to
		// it.
		float scrollY = minScroll + stageOffset + (itemHeight - viewerHeight) * 0.5f;
		if (scrollY < minScroll)
		{
			scrollY = minScroll;
		}
		Vector2 scrollPosition = new Vector2(0f, scrollY);
		uiScrollViewer.ScrollPosition = scrollPosition;
		// Position, target and focus are all set to the same point, so the view starts at the
		// chosen stage.
		uiScrollViewer.SetTargetPosition(scrollPosition, true);
		uiScrollViewer.SetFocusPosition(scrollPosition);
		stopCoroutines = false;
		StartCoroutine(ShowCartelMemberStages_AsyncI());
	}

	private IEnumerator ShowCartelMemberStages_AsyncI()
	{
		bool fetchNewStats = false;
		MissionStats missionStats = null;
		// A cached entry younger than missionStatsValidForMinutes is reused without any server
		// call. A stale or missing entry triggers a fetch.
		if (missionStatsTable.TryGetValue(missionUID, out missionStats) && missionStats != null)
		{
			TimeSpan timeSpan = DateTime.Now - missionStats.timestamp;
			if (timeSpan.TotalMinutes > missionStatsValidForMinutes)
			{
				missionStatsTable.Remove(missionUID);
				missionStats = null;
				fetchNewStats = true;
			}
		}
		else
		{
			fetchNewStats = true;
		}
		if (fetchNewStats)
		{
			MissionStats newPlayerMissionStats = null;
			bool responseComplete = false;
			bool responseError = false;
			MetaID cartelID = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID;
			if (cartelID != null && cartelID.Valid())
			{
				// Cartel members are requested only when none are loaded yet. Otherwise the
				// members already held by ProfileManager are used.
				if (MonoSingletonAuto<ProfileManager>.Instance.CartelMembers == null || (MonoSingletonAuto<ProfileManager>.Instance.CartelMembers != null && MonoSingletonAuto<ProfileManager>.Instance.CartelMembers.Count == 0))
				{
					responseComplete = false;
					responseError = false;
					// Each server request clears the flags, passes a callback that records
					// completion and error, and yields one frame at a time until the callback runs
					// or CleanUp sets stopCoroutines.
					ServerDataManager.ServerResponseDel callback = delegate(bool errorOccurred)
					{
						responseComplete = true;
						responseError = errorOccurred;
					};
					MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMembers(cartelID, callback);
					while (!responseComplete && !stopCoroutines)
					{
						yield return null;
					}
					// A stop during the wait ends the coroutine before it touches items that
					// CleanUp is destroying, and resets the flag for the next Populate.
					if (stopCoroutines)
					{
						stopCoroutines = false;
						yield break;
					}
					if (responseError)
					{
						// An error leaves the cache without an entry for this mission, so the next
						// Populate tries the fetch again.
						ServerErrorHandler.ProcessServerError();
						yield break;
					}
				}
				if (MonoSingletonAuto<ProfileManager>.Instance.CartelMembers != null && MonoSingletonAuto<ProfileManager>.Instance.CartelMembers.Count > 0)
				{
					List<MetaCartelMember> playerList = new List<MetaCartelMember>(MonoSingletonAuto<ProfileManager>.Instance.CartelMembers);
					// Entries whose ProfileID equals GetAnalID() are dropped before trimming.
					playerList.RemoveAll((MetaCartelMember x) => x.ProfileID == MonoSingletonAuto<ProfileManager>.Instance.GetAnalID());
					// Fourteen remaining members lead to four random removals, leaving ten.
					while (playerList.Count > missionStatsMaxMemberCount)
					{
						int index = UnityEngine.Random.Range(0, playerList.Count);
						playerList.RemoveAt(index);
					}
					newPlayerMissionStats = new MissionStats();
					foreach (MetaCartelMember member in playerList)
					{
						newPlayerMissionStats.memberList.Add(new MissionStats.MemberStats(cartelID, MonoSingletonAuto<ProfileManager>.Instance.CartelData.Name, MonoSingletonAuto<ProfileManager>.Instance.CartelData.Icon, member));
					}
				}
			}
			else
			{
				responseComplete = false;
				responseError = false;
				ServerDataManager.ServerResponseDel callback = delegate(bool errorOccurred)
				{
					responseComplete = true;
					responseError = errorOccurred;
				};
				// Without a valid cartel ID, other players come from the personal XP leaderboard's
				// TopN list instead.
				MonoSingletonAuto<ProfileManager>.Instance.RequestPersonalLB("XP", callback);
				while (!responseComplete && !stopCoroutines)
				{
					yield return null;
				}
				if (stopCoroutines)
				{
					stopCoroutines = false;
					yield break;
				}
				if (responseError)
				{
					ServerErrorHandler.ProcessServerError();
					yield break;
				}
				if (MonoSingletonAuto<ProfileManager>.Instance.LBPersonal != null && MonoSingletonAuto<ProfileManager>.Instance.LBPersonal.TopN != null && MonoSingletonAuto<ProfileManager>.Instance.LBPersonal.TopN.Length > 0)
				{
					List<MetaPersonalLBSlot> playerList = new List<MetaPersonalLBSlot>(MonoSingletonAuto<ProfileManager>.Instance.LBPersonal.TopN);
					playerList.RemoveAll((MetaPersonalLBSlot x) => x.ProfileID == MonoSingletonAuto<ProfileManager>.Instance.GetAnalID());
					while (playerList.Count > missionStatsMaxMemberCount)
					{
						int index = UnityEngine.Random.Range(0, playerList.Count);
						playerList.RemoveAt(index);
					}
					newPlayerMissionStats = new MissionStats();
					foreach (MetaPersonalLBSlot member in playerList)
					{
						newPlayerMissionStats.memberList.Add(new MissionStats.MemberStats(member));
					}
				}
			}
			// Mission data is requested only when at least one player was collected. With none,
			// nothing is cached and the next run fetches again.
			if (newPlayerMissionStats != null && newPlayerMissionStats.memberList != null && newPlayerMissionStats.memberList.Count > 0)
			{
				List<MetaID> playerIIDs = new List<MetaID>();
				foreach (MissionStats.MemberStats member in newPlayerMissionStats.memberList)
				{
					playerIIDs.Add(member.profileID);
				}
				responseComplete = false;
				responseError = false;
				ServerDataManager.ServerResponseDel callback = delegate(bool errorOccurred)
				{
					responseComplete = true;
					responseError = errorOccurred;
				};
				MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMissionData(missionData.hash, playerIIDs.ToArray(), callback);
				while (!responseComplete && !stopCoroutines)
				{
					yield return null;
				}
				if (stopCoroutines)
				{
					stopCoroutines = false;
					yield break;
				}
				if (responseError)
				{
					ServerErrorHandler.ProcessServerError();
					yield break;
				}
				if (MonoSingletonAuto<ProfileManager>.Instance.cartelMissionStats != null)
				{
					// Results are matched to members by position, so the j-th stat updates the
					// j-th member. Stats past the end of the member list are ignored, and a null
					// stat leaves its member at stage -1.
					for (int j = 0; j < MonoSingletonAuto<ProfileManager>.Instance.cartelMissionStats.Count && !stopCoroutines; j++)
					{
						if (j < newPlayerMissionStats.memberList.Count)
						{
							MetaMissionStat metaMissionStat = MonoSingletonAuto<ProfileManager>.Instance.cartelMissionStats[j];
							if (metaMissionStat != null)
							{
								newPlayerMissionStats.memberList[j].UpdateFrom(metaMissionStat);
							}
						}
					}
				}
				// The fresh stats are cached under this mission's UID, so runs within the next
				// five minutes reuse them.
				missionStatsTable.Add(missionUID, newPlayerMissionStats);
			}
		}
		if (missionStatsTable.TryGetValue(missionUID, out missionStats) && missionStats != null)
		{
			// The first member found at a stage claims that stage's badge. Later members at the
			// same stage, and stages outside the item list, are skipped. Members at stages 2, 2
			// and 5 with four items give a single badge on stage 2.
			HashSet<int> stagesWithBadge = new HashSet<int>();
			foreach (MissionStats.MemberStats member in missionStats.memberList)
			{
				if (member.stage >= 0 && member.stage < stageItemList.Count && !stagesWithBadge.Contains(member.stage))
				{
					stagesWithBadge.Add(member.stage);
					UILadderVerticalItem stageItem = stageItemList[member.stage];
					if (stageItem != null)
					{
						stageItem.ShowPlayer(member);
					}
				}
			}
		}
		// Clearing the flag on a normal finish stops a stop request that arrives late from
		// affecting the next run.
		stopCoroutines = false;
	}

	public override void DoBindings()
	{
		// The bindings run only while uiButtonClose is null, so once it is set later calls do
		// nothing.
		if (uiButtonClose == null)
		{
			base.DoBindings();
			uiTextBlockSquadRequirements = Helper.FindInChildren<UITextBlock>(base.gameObject, "TextBlock: SquadRequirements");
			uiStackPanel = Helper.FindInChildren<UIStackPanel>(base.gameObject, "StackPanel");
			uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(base.gameObject, "ScrollViewer");
			buttonLadderTop = Helper.FindInChildren<UIButton>(base.gameObject, "Button: Ladder Top");
			uiRewardSection.Bind(base.gameObject);
		}
	}

	public override void AddEventHandlers()
	{
		base.AddEventHandlers();
		// Events are reset before the close handler is added, so repeated calls leave a single
		// handler on the top button.
		buttonLadderTop.ResetAllEvents();
		buttonLadderTop.onReleaseEvent += OnClickClose;
	}

	public override void RemoveEventHandlers()
	{
		base.RemoveEventHandlers();
		buttonLadderTop.ResetAllEvents();
	}

	public override void Update()
	{
		base.Update();
		Rect stackRect = UIUtility.CalculateRenderRect(uiStackPanel);
		Rect viewerRect = UIUtility.CalculateRenderRect(uiScrollViewer);
		// The current scroll position and the target position are both kept from going below the
		// stack height minus the viewer height.
		float minScroll = stackRect.height - viewerRect.height;
		if (uiScrollViewer.ScrollPosition.y < minScroll)
		{
			uiScrollViewer.ScrollPosition = new Vector2(0f, minScroll);
		}
		if (uiScrollViewer.GetTargetPosition().y < minScroll)
		{
			Vector3 targetPosition = new Vector3(0f, minScroll, 0f);
			uiScrollViewer.SetTargetPosition(targetPosition, false);
		}
		// Advances each item's badge scale animation.
		foreach (UILadderVerticalItem stageItem in stageItemList)
		{
			stageItem.Update();
		}
	}

	public override void CleanUp()
	{
		// The flag is set first, so the coroutine quits at its next check instead of updating
		// items that are about to be destroyed.
		stopCoroutines = true;
		base.CleanUp();
		foreach (UILadderVerticalItem stageItem in stageItemList)
		{
			// Each item's panel is removed from the stack panel before the item releases its mini
			// card, image loader and FB image resources.
			uiStackPanel.DestroyChild(stageItem.GetUIElement());
			stageItem.CleanUp();
		}
		stageItemList.Clear();
		uiRewardSection.CleanUp();
	}

	private void OnClickStage(int stageIndex)
	{
		// Only base.Populate runs here, not this override, so the items, the scroll position and
		// the coroutine stay as they are. Only the reward section and the highlight change.
		base.Populate(missionData, stageIndex);
		bool hasDisplayReward = missionData.stages[stageIndex].displayReward != null;
		uiRewardSection.Populate(missionData.hash, stageIndex, hasDisplayReward, !hasDisplayReward);
		foreach (UILadderVerticalItem stageItem in stageItemList)
		{
			stageItem.ShowHighlight(stageIndex == stageItem.GetStageIndex());
		}
	}
}
