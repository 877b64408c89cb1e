/*
 * Shows one cartel's details and member list, and handles join, leave and member-rank actions. The
 * outer class fills header, trophy, member-count and motto fields from the ProfileManager's
 * current CartelData, and fades them in from Update. A coroutine then builds one MemberPanel per
 * member, one per frame, sorted by trophies; when it finishes, an opaque shutter over the list
 * fades out. Each MemberPanel builds a popup menu from the viewer's rank-based permit arrays.
 * After a rank change succeeds, it refetches cartel data, the member list and the player's own
 * member record in that order, then asks the parent to repopulate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CartelViewUI
{
	/// <summary>
	/// One row in the member list, tied to one MetaCartelMember and to the owning view, which it
	/// repopulates after a rank change.
	/// </summary>
	private sealed class MemberPanel : PlayerInfoPanel
	{
		/// <summary>
		/// Bit flags, so GetMenuOptions can OR several actions into one value and OnClickMenu can
		/// test each bit on its own.
		/// </summary>
		[Flags]
		private enum MenuOptions
		{
			None = 0x0,
			DemoteToMember = 0x1,
			Kick = 0x2,
			PromoteToElder = 0x4,
			PromoteToLeader = 0x8,
			ViewBase = 0x10,
			TestPVPSafehouse = 0x20
		}

		private CartelViewUI parentObject;

		private MetaCartelMember memberData;

		/// <summary>
		/// Binds the row's UI before filling it, because Populate writes into controls that
		/// CreateAndBind sets up.
		/// </summary>
		public static MemberPanel Create(CartelViewUI parentObject, UIStackPanel uiParent, MetaCartelMember memberData, int position)
		{
			MemberPanel memberPanel = new MemberPanel();
			memberPanel.CreateAndBind(parentObject, uiParent);
			memberPanel.Populate(memberData, position);
			return memberPanel;
		}

		/// <summary>
		/// Stores the parent before the base bind so the rank-change callbacks can reach it, then
		/// sets partial clipping on the panel's UIElement.
		/// </summary>
		public void CreateAndBind(CartelViewUI parentObject, UIStackPanel uiParent)
		{
			this.parentObject = parentObject;
			CreateAndBind(uiParent);
			UIElement uiElt = goPanel.GetComponent<UIElement>();
			Helper.SetClipMethod(uiElt, UIElement.ClipMethodType.Partial, true);
		}

		/// <summary>
		/// For the local player, trophies and league come from the live profile rather than the
		/// stored member record, which may be older. The position is shown as "3." for position 3.
		/// The last argument shows the menu button only when GetMenuOptions returns at least one
		/// option.
		/// </summary>
		public void Populate(MetaCartelMember memberData, int position)
		{
			this.memberData = memberData;
			bool isLocalPlayer = memberData.ProfileID == MonoSingletonAuto<ProfileManager>.Instance.GetAnalID();
			int trophies = ((!isLocalPlayer) ? memberData.Trophies : MonoSingletonAuto<ProfileManager>.Instance.Trophies());
			int league = ((!isLocalPlayer) ? memberData.League : MonoSingletonAuto<ProfileManager>.Instance.PersonalLeague());
			Populate(memberData.Name, league, new MetaUTF8String(MenuMode_Helpers.GetCartelRankAsText(memberData.Rank)), null, string.Empty, memberData.XP, trophies, memberData.ProfileID, memberData.FaceBookID, memberData.VIPTokens, string.Format("{0}.", position), GetMenuOptions() != MenuOptions.None);
		}

		/// <summary>
		/// Success starts three refreshes in sequence: cartel data, then cartel members, then the
		/// player's own member record. Each step is issued only from the previous step's success
		/// callback. The wait dialog is dismissed and both halves of the view are repopulated only
		/// when all three succeed; a failure at any step goes to ServerErrorHandler.
		/// </summary>
		private void OnServerResponseRequestChangeCartelMemberRank(bool errorOccurred)
		{
			if (!errorOccurred)
			{
				MonoSingletonAuto<ProfileManager>.Instance.RequestCartelData(MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID, delegate(bool errorOccurred_s1)
				{
					if (!errorOccurred_s1)
					{
						MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMembers(MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID, delegate(bool errorOccurred_s2)
						{
							if (!errorOccurred_s2)
							{
								MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMember(delegate(bool errorOccurred_s3)
								{
									if (!errorOccurred_s3)
									{
										UIHelper.DismissServerWaitDialog();
										parentObject.PopulateWithCartelDetails();
										parentObject.PopulateWithCartelMembers();
									}
									else
									{
										ServerErrorHandler.ProcessServerError();
									}
								});
							}
							else
							{
								ServerErrorHandler.ProcessServerError();
							}
						});
					}
					else
					{
						ServerErrorHandler.ProcessServerError();
					}
				});
			}
			else
			{
				ServerErrorHandler.ProcessServerError();
			}
		}

		/// <summary>
		/// A kick shares the same refresh chain as other rank changes, since it is sent as a change
		/// to the Banished rank.
		/// </summary>
		private void OnServerResponseRequestChangeCartelMemberRank_Kicked(bool errorOccurred)
		{
			OnServerResponseRequestChangeCartelMemberRank(errorOccurred);
		}

		private void OnMenuDemoteToMember(UIControl uiControl)
		{
			UIHelper.ShowServerWaitDialog();
			MonoSingletonAuto<ProfileManager>.Instance.RequestChangeCartelMemberRank(memberData.InternalID, MetaCartelRank.Member, OnServerResponseRequestChangeCartelMemberRank);
		}

		/// <summary>
		/// A kick is a rank change to Banished, not a separate request.
		/// </summary>
		private void OnMenuKick(UIControl uiControl)
		{
			UIHelper.ShowServerWaitDialog();
			MonoSingletonAuto<ProfileManager>.Instance.RequestChangeCartelMemberRank(memberData.InternalID, MetaCartelRank.Banished, OnServerResponseRequestChangeCartelMemberRank_Kicked);
		}

		private void OnMenuPromoteToElder(UIControl uiControl)
		{
			UIHelper.ShowServerWaitDialog();
			MonoSingletonAuto<ProfileManager>.Instance.RequestChangeCartelMemberRank(memberData.InternalID, MetaCartelRank.Elder, OnServerResponseRequestChangeCartelMemberRank);
		}

		/// <summary>
		/// Promoting to leader first asks for confirmation; the rank request is sent only from the
		/// dialog's action handler. Nothing happens if no dialog can be fetched.
		/// </summary>
		private void OnMenuPromoteToLeader(UIControl uiControl)
		{
			ModalGenericDialog modalGenericDialog = ModalGenericDialog.FetchDialog();
			if (modalGenericDialog != null)
			{
				modalGenericDialog.SetActionHandler(delegate
				{
					UIHelper.ShowServerWaitDialog();
					MonoSingletonAuto<ProfileManager>.Instance.RequestChangeCartelMemberRank(memberData.InternalID, MetaCartelRank.Leader, OnServerResponseRequestChangeCartelMemberRank);
				});
				modalGenericDialog.SetAction2Handler();
				modalGenericDialog.SetCloseHandler();
				modalGenericDialog.InvokeDialog(TextManager.Msg("CARTEL_PromoteToLeader_Title"), TextManager.Msg("CARTEL_PromoteToLeader_Message"), TextManager.Msg("CARTEL_PromoteToLeader_ButtonText"), TextManager.Msg("CARTEL_PromoteToLeader_ButtonText2"));
			}
		}

		private void OnMenuViewBase(UIControl uiControl)
		{
			MenuMode_IslandInspector.ShowIslandForPlayer(memberData.ProfileID, -1, memberData.Trophies);
		}

		private void OnMenuTestPVPSafehouse(UIControl uiControl)
		{
		}

		/// <summary>
		/// Rank actions are offered only when the viewed cartel is the player's own cartel. The
		/// permit array is picked by the viewer's rank; any other viewer rank adds nothing.
		/// ViewBase is added for every member except the player. Example: a Leader viewing a Member
		/// gets the bits cartelLeaderPermit allows, plus ViewBase.
		/// </summary>
		private MenuOptions GetMenuOptions()
		{
			MenuOptions menuOptions = MenuOptions.None;
			if (MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID == MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID)
			{
				switch (MonoSingletonAuto<ProfileManager>.Instance.CartelMember.Rank)
				{
				case MetaCartelRank.Elder:
					menuOptions |= GetMenuOptions(MetaConstsManager.metaConsts.cartelElderPermit);
					break;
				case MetaCartelRank.Leader:
					menuOptions |= GetMenuOptions(MetaConstsManager.metaConsts.cartelLeaderPermit);
					break;
				case MetaCartelRank.Member:
					menuOptions |= GetMenuOptions(MetaConstsManager.metaConsts.cartelMemberPermit);
					break;
				}
			}
			if (memberData.ProfileID != MonoSingletonAuto<ProfileManager>.Instance.GetAnalID())
			{
				menuOptions |= MenuOptions.ViewBase;
			}
			return menuOptions;
		}

		/// <summary>
		/// The array slots used here are: 0 promote to leader, 1 promote a member to elder, 2
		/// demote to member, 3 kick an elder, 4 kick a member. The array therefore needs at least
		/// five entries. A Leader target can only be demoted. The player's own row, or a target
		/// with any other rank, gets no rank options. Example: Elder target with permits [true,
		/// false, false, true, …] gives PromoteToLeader | Kick.
		/// </summary>
		private MenuOptions GetMenuOptions(bool[] accessPermits)
		{
			MenuOptions menuOptions = MenuOptions.None;
			switch (memberData.Rank)
			{
			case MetaCartelRank.Elder:
				if (memberData.ProfileID != MonoSingletonAuto<ProfileManager>.Instance.GetAnalID())
				{
					menuOptions |= ((!accessPermits[0]) ? MenuOptions.None : MenuOptions.PromoteToLeader);
					menuOptions |= ((!accessPermits[2]) ? MenuOptions.None : MenuOptions.DemoteToMember);
					menuOptions |= ((!accessPermits[3]) ? MenuOptions.None : MenuOptions.Kick);
				}
				break;
			case MetaCartelRank.Leader:
				if (memberData.ProfileID != MonoSingletonAuto<ProfileManager>.Instance.GetAnalID())
				{
					menuOptions |= ((!accessPermits[2]) ? MenuOptions.None : MenuOptions.DemoteToMember);
				}
				break;
			case MetaCartelRank.Member:
				if (memberData.ProfileID != MonoSingletonAuto<ProfileManager>.Instance.GetAnalID())
				{
					menuOptions |= ((!accessPermits[1]) ? MenuOptions.None : MenuOptions.PromoteToElder);
					menuOptions |= ((!accessPermits[0]) ? MenuOptions.None : MenuOptions.PromoteToLeader);
					menuOptions |= ((!accessPermits[4]) ? MenuOptions.None : MenuOptions.Kick);
				}
				break;
			}
			return menuOptions;
		}

		/// <summary>
		/// Buttons are added in a fixed order (demote, elder, leader, kick, view base, test), so
		/// the menu order does not depend on flag values. The dialog is anchored at the centre of
		/// the menu button's screen rect and titled with the row's name text.
		/// </summary>
		protected override void OnClickMenu(UIControl uiControl)
		{
			ModalPopupMenuDialog modalPopupMenuDialog = ModalPopupMenuDialog.FetchDialog();
			if (modalPopupMenuDialog != null)
			{
				List<KeyValuePair<string, Action<UIControl>>> buttons = new List<KeyValuePair<string, Action<UIControl>>>();
				MenuOptions menuOptions = GetMenuOptions();
				if ((menuOptions & MenuOptions.DemoteToMember) != 0)
				{
					buttons.Add(new KeyValuePair<string, Action<UIControl>>(TextManager.Msg("CARTEL_PopUpMenu_DemoteToMember"), OnMenuDemoteToMember));
				}
				if ((menuOptions & MenuOptions.PromoteToElder) != 0)
				{
					buttons.Add(new KeyValuePair<string, Action<UIControl>>(TextManager.Msg("CARTEL_PopUpMenu_PromoteToElder"), OnMenuPromoteToElder));
				}
				if ((menuOptions & MenuOptions.PromoteToLeader) != 0)
				{
					buttons.Add(new KeyValuePair<string, Action<UIControl>>(TextManager.Msg("CARTEL_PopUpMenu_PromoteToLeader"), OnMenuPromoteToLeader));
				}
				if ((menuOptions & MenuOptions.Kick) != 0)
				{
					buttons.Add(new KeyValuePair<string, Action<UIControl>>(TextManager.Msg("CARTEL_PopUpMenu_Kick"), OnMenuKick));
				}
				if ((menuOptions & MenuOptions.ViewBase) != 0)
				{
					buttons.Add(new KeyValuePair<string, Action<UIControl>>(TextManager.Msg("CARTEL_PopUpMenu_ViewBase"), OnMenuViewBase));
				}
				if ((menuOptions & MenuOptions.TestPVPSafehouse) != 0)
				{
					buttons.Add(new KeyValuePair<string, Action<UIControl>>(TextManager.Msg("CARTEL_PopUpMenu_TestPVPSafehouse"), OnMenuTestPVPSafehouse));
				}
				// The last-online line is shown only when the span is under 10000 days; otherwise
				// it stays empty. The "<VALUE>" token in the localized text is replaced with the
				// formatted span.
				TimeSpan timeSinceActive = memberData.LastActive.SpanFromServer();
				string lastOnlineText = string.Empty;
				if (timeSinceActive.TotalDays < 10000.0)
				{
					string timeAgo = MenuMode_Helpers.FormatTimeAgo(timeSinceActive);
					lastOnlineText = TextManager.Msg("CARTEL_PopUpMenu_LastOnline").Replace("<VALUE>", timeAgo);
				}
				Rect screenRect = UIUtility.CalculateRenderRect(buttonMenu.GetUIButton());
				modalPopupMenuDialog.InvokeDialog(screenRect.center, uiSystemTextName.Text, buttons, lastOnlineText);
			}
		}
	}

	/// <summary>
	/// Fields found by name in Bind; they stay null until Bind runs.
	/// </summary>
	private XUIHeaderStrip headerStrip;

	private XUIButton buttonAction = new XUIButton();

	private XUIButton buttonSettings = new XUIButton();

	private UIImage uiImageClanMinTrophy;

	private UIImage uiImageClanTrophies;

	private UISystemText uiSystemTextMotto;

	private UITextBlock uiTextBlockTrophies;

	private UITextBlock uiTextBlockMembers;

	private UITextBlock uiTextBlockRequiredTrophy;

	private UIBorder uiBorderMembersShutter;

	private UIStackPanel uiStackPanel;

	/// <summary>
	/// Cancels the member-building coroutine: it is checked before each panel is created, and
	/// CleanUp clears it.
	/// </summary>
	private bool asyncPopulateActive;

	private List<MemberPanel> memberPanels = new List<MemberPanel>();

	/// <summary>
	/// PlayerPrefs key holding the InternalID of the last invite-only cartel the player asked to
	/// join. It keeps the request button disabled for that cartel.
	/// </summary>
	private static readonly string playerPrefLastJoinRequestID = "UI_Cartel_LastJoinRequestID";

	private string lastCartelId = string.Empty;

	/// <summary>
	/// Seconds since the last VIP toggle; Update flips toggleVip every 5 seconds and pushes the new
	/// value to every panel.
	/// </summary>
	private float toggleTimer;

	private bool toggleVip;

	/// <summary>
	/// fadeInDetails raises detail alpha each frame until it reaches 1. fadeInMembers lowers the
	/// shutter alpha until it reaches 0.
	/// </summary>
	private bool fadeInDetails;

	private bool fadeInMembers;

	/// <summary>
	/// Must run before any populate call. The children are looked up by their exact object names
	/// under goParent. The header's number and first image are hidden until details are shown.
	/// </summary>
	public void Bind(GameObject goParent, UIButton uiButtonAction, XUIHeaderStrip uiHeaderStrip)
	{
		headerStrip = uiHeaderStrip;
		headerStrip.HideNumber();
		headerStrip.HideImage1();
		buttonAction.Bind(Helper.FindInChildren<UIButton>(goParent, "Button: Action"), OnClickAction, XUIButton.StateType.AnimateBorderColours);
		buttonAction.InstallEventHandlers();
		buttonSettings.Bind(Helper.FindInChildren<UIButton>(goParent, "Button: Settings"), OnClickSettings, XUIButton.StateType.AnimateBorderColours);
		buttonSettings.InstallEventHandlers();
		uiImageClanMinTrophy = Helper.FindInChildren<UIImage>(goParent, "Image: Clan Min Trophy");
		uiImageClanTrophies = Helper.FindInChildren<UIImage>(goParent, "Image: Clan Trophies Icon");
		uiSystemTextMotto = Helper.FindInChildren<UISystemText>(goParent, "SystemText: Motto");
		uiTextBlockTrophies = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Clan Trophies");
		uiTextBlockMembers = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Clan Members");
		uiTextBlockRequiredTrophy = Helper.FindInChildren<UITextBlock>(goParent, "TextBlock: Clan Min Trophy");
		uiBorderMembersShutter = Helper.FindInChildren<UIBorder>(goParent, "Border:MembersShutter");
		uiStackPanel = Helper.FindInChildren<UIStackPanel>(goParent, "StackPanel");
	}

	/// <summary>
	/// Sets the members shutter fully opaque so the list stays hidden until the member coroutine
	/// finishes and Update fades it out.
	/// </summary>
	public void PrePopulate(bool showCartelDetails)
	{
		ClearCartelDetails();
		uiBorderMembersShutter.Colour = SetAlpha(uiBorderMembersShutter.Colour, 1f);
		if (showCartelDetails)
		{
			PopulateMinimalCartelDetails();
		}
	}

	/// <summary>
	/// Resets the VIP toggle so every freshly built list starts in the non-VIP state and flips 5
	/// seconds later.
	/// </summary>
	public void Populate()
	{
		PopulateWithCartelDetails();
		PopulateWithCartelMembers();
		toggleTimer = 0f;
		toggleVip = false;
	}

	public UIButton GetActionButton()
	{
		return buttonAction.GetUIButton();
	}

	/// <summary>
	/// The fade step is deltaTime divided by uiElementGenericFadeInDuration. Example: with a 0.5 s
	/// duration at 60 fps, each frame adds about 0.033, so a fade takes about 30 frames. The
	/// trophies text alpha is the reference value for all six detail elements, so they stay in
	/// step.
	/// </summary>
	public void Update()
	{
		toggleTimer += Time.deltaTime;
		if (toggleTimer > 5f)
		{
			toggleTimer = 0f;
			toggleVip = !toggleVip;
			foreach (MemberPanel memberPanel in memberPanels)
			{
				memberPanel.ToggleRespectVIP(toggleVip);
			}
		}
		// The alpha is clamped to 1 and the flag cleared, so the fade stops and never overshoots.
		if (fadeInDetails)
		{
			float detailsAlpha = uiTextBlockTrophies.FontColour.a + Time.deltaTime / MetaConstsManager.metaConsts.uiElementGenericFadeInDuration;
			if (detailsAlpha >= 1f)
			{
				detailsAlpha = 1f;
				fadeInDetails = false;
			}
			uiTextBlockTrophies.FontColour = SetAlpha(uiTextBlockTrophies.FontColour, detailsAlpha);
			uiTextBlockMembers.FontColour = SetAlpha(uiTextBlockMembers.FontColour, detailsAlpha);
			uiTextBlockRequiredTrophy.FontColour = SetAlpha(uiTextBlockRequiredTrophy.FontColour, detailsAlpha);
			uiSystemTextMotto.FontColour = SetAlpha(uiSystemTextMotto.FontColour, detailsAlpha);
			uiImageClanMinTrophy.VertexColour = SetAlpha(uiImageClanMinTrophy.VertexColour, detailsAlpha);
			uiImageClanTrophies.VertexColour = SetAlpha(uiImageClanTrophies.VertexColour, detailsAlpha);
		}
		// The shutter fades from opaque toward 0, revealing the member rows behind it.
		if (fadeInMembers)
		{
			float shutterAlpha = uiBorderMembersShutter.Colour.a - Time.deltaTime / MetaConstsManager.metaConsts.uiElementGenericFadeInDuration;
			if (shutterAlpha <= 0f)
			{
				shutterAlpha = 0f;
				fadeInMembers = false;
			}
			uiBorderMembersShutter.Colour = SetAlpha(uiBorderMembersShutter.Colour, shutterAlpha);
		}
	}

	public void OnLoseFocus()
	{
	}

	protected Color SetAlpha(Color color, float alpha)
	{
		return new Color(color.r, color.g, color.b, alpha);
	}

	/// <summary>
	/// Zeroes every detail alpha and stops any running fade, so a later
	/// PopulateMinimalCartelDetails fades in from 0. It also hides the action button and collapses
	/// settings until PopulateWithCartelDetails decides their state.
	/// </summary>
	public void ClearCartelDetails()
	{
		headerStrip.AlphaOutDetails();
		uiTextBlockTrophies.FontColour = SetAlpha(uiTextBlockTrophies.FontColour, 0f);
		uiTextBlockMembers.FontColour = SetAlpha(uiTextBlockMembers.FontColour, 0f);
		uiTextBlockRequiredTrophy.FontColour = SetAlpha(uiTextBlockRequiredTrophy.FontColour, 0f);
		uiSystemTextMotto.FontColour = SetAlpha(uiSystemTextMotto.FontColour, 0f);
		uiImageClanMinTrophy.VertexColour = SetAlpha(uiImageClanMinTrophy.VertexColour, 0f);
		uiImageClanTrophies.VertexColour = SetAlpha(uiImageClanTrophies.VertexColour, 0f);
		fadeInDetails = false;
		headerStrip.FadeInDetails(fadeInDetails);
		buttonAction.SetActive(false);
		buttonSettings.SetVisibility(UIElement.VisibilityType.Collapsed);
	}

	/// <summary>
	/// Does nothing when CartelData is null. Otherwise it writes the text fields and starts the
	/// fade-in. "&lt;VALUE&gt;" and "&lt;MAX&gt;" are replaced in order; with 12 members and a
	/// maximum of 50, both tokens get formatted numbers.
	/// </summary>
	public void PopulateMinimalCartelDetails()
	{
		if (MonoSingletonAuto<ProfileManager>.Instance.CartelData != null)
		{
			headerStrip.ShowImage1(MonoSingleton<MenuController>.Instance.uiAtlases.atlasCartelIcons, MenuMode_Helpers.GetCartelIconFromIndex(MonoSingletonAuto<ProfileManager>.Instance.GetCartelIcon()));
			headerStrip.SetName((string)MonoSingletonAuto<ProfileManager>.Instance.CartelData.Name, true);
			headerStrip.ShowType(TextManager.Msg(MenuMode_Helpers.GetCartelAccessibilityAsManagedText(MonoSingletonAuto<ProfileManager>.Instance.CartelData.Access)));
			uiTextBlockTrophies.Text = MenuMode_Helpers.FormatNumber(MonoSingletonAuto<ProfileManager>.Instance.CartelData.Trophies);
			uiTextBlockMembers.Text = TextManager.Msg("CARTEL_Details_Members").Replace("<VALUE>", MenuMode_Helpers.FormatNumber(MonoSingletonAuto<ProfileManager>.Instance.CartelData.NumMembers)).Replace("<MAX>", MenuMode_Helpers.FormatNumber(MetaConstsManager.metaConsts.cartelMaxMembers));
			uiTextBlockRequiredTrophy.Text = MenuMode_Helpers.FormatNumber(MonoSingletonAuto<ProfileManager>.Instance.CartelData.MinTrophies);
			uiSystemTextMotto.Text = (string)MonoSingletonAuto<ProfileManager>.Instance.CartelData.Motto;
			fadeInDetails = true;
			headerStrip.FadeInDetails(fadeInDetails);
		}
	}

	/// <summary>
	/// For the player's own cartel, the settings button shows if the viewer's rank has any of
	/// permit slots 6, 7 or 8, so the permit array needs at least nine entries. The action button
	/// becomes Leave and the method returns early.
	/// </summary>
	public void PopulateWithCartelDetails()
	{
		PopulateMinimalCartelDetails();
		if (MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID == MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID)
		{
			bool permit8 = false;
			bool permit7 = false;
			bool permit6 = false;
			switch (MonoSingletonAuto<ProfileManager>.Instance.CartelMember.Rank)
			{
			case MetaCartelRank.Elder:
				permit8 = MetaConstsManager.metaConsts.cartelElderPermit[8];
				permit7 = MetaConstsManager.metaConsts.cartelElderPermit[7];
				permit6 = MetaConstsManager.metaConsts.cartelElderPermit[6];
				break;
			case MetaCartelRank.Leader:
				permit8 = MetaConstsManager.metaConsts.cartelLeaderPermit[8];
				permit7 = MetaConstsManager.metaConsts.cartelLeaderPermit[7];
				permit6 = MetaConstsManager.metaConsts.cartelLeaderPermit[6];
				break;
			case MetaCartelRank.Member:
				permit8 = MetaConstsManager.metaConsts.cartelMemberPermit[8];
				permit7 = MetaConstsManager.metaConsts.cartelMemberPermit[7];
				permit6 = MetaConstsManager.metaConsts.cartelMemberPermit[6];
				break;
			}
			buttonSettings.SetVisibility((!permit8 && !permit7 && !permit6) ? UIElement.VisibilityType.Collapsed : UIElement.VisibilityType.Visible);
			buttonAction.SetText(TextManager.Msg("CARTEL_Details_LeaveButton"));
			buttonAction.EnableButton();
			buttonAction.SetActive(true);
			return;
		}
		// For any other cartel, settings stay collapsed and the action button offers Join or
		// Request Join.
		buttonSettings.SetVisibility(UIElement.VisibilityType.Collapsed);
		if (MonoSingletonAuto<ProfileManager>.Instance.CartelData.Access == MetaCartel.Accessibility.InviteOnly)
		{
			buttonAction.SetText(TextManager.Msg("CARTEL_Details_RequestJoinButton"));
			// Request Join is enabled only if the player may join, has no valid cartel, and the
			// stored last-request ID differs from this cartel's ID. This stops a repeat request to
			// the same cartel.
			bool enable = CartelHelpers.CanJoinCartel() && !CartelHelpers.GetIsPlayerCartelValid() && PlayerPrefsHelper.ReadString(playerPrefLastJoinRequestID, string.Empty) != MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID.ToString();
			buttonAction.EnableButton(enable);
		}
		else
		{
			buttonAction.SetText(TextManager.Msg("CARTEL_Details_JoinButton"));
			buttonAction.EnableButton(CartelHelpers.CanJoinCartel() && !CartelHelpers.GetIsPlayerCartelValid());
		}
		buttonAction.SetActive(true);
	}

	/// <summary>
	/// The coroutine is started on MenuController because this plain class cannot run coroutines
	/// itself.
	/// </summary>
	public void PopulateWithCartelMembers()
	{
		MonoSingleton<MenuController>.Instance.StartCoroutine(PopulateWithCartelMembers_Async());
	}

	/// <summary>
	/// Works on a copy so sorting does not reorder the ProfileManager's list. Panels are added one
	/// per frame. Clearing asyncPopulateActive stops it before the next panel. The shutter fade
	/// starts only after the last panel is built.
	/// </summary>
	private IEnumerator PopulateWithCartelMembers_Async()
	{
		asyncPopulateActive = true;
		ClearCartelMembers();
		memberPanels.Clear();
		List<MetaCartelMember> cartelMembers = new List<MetaCartelMember>(MonoSingletonAuto<ProfileManager>.Instance.CartelMembers);
		MetaID playerProfileID = MonoSingletonAuto<ProfileManager>.Instance.GetAnalID();
		int playerTrophies = MonoSingletonAuto<ProfileManager>.Instance.Trophies();
		// Sorts by trophies, highest first, comparing B to A, and uses live trophies for the local
		// player. Example: A with 900 and B with 1200 gives 1200.CompareTo(900) = 1, so A sorts
		// after B. List.Sort is unstable, so members with equal trophies may appear in any order.
		cartelMembers.Sort((MetaCartelMember memberA, MetaCartelMember memberB) => ((memberB.ProfileID != playerProfileID) ? memberB.Trophies : playerTrophies).CompareTo((memberA.ProfileID != playerProfileID) ? memberA.Trophies : playerTrophies));
		int memberIndex = 0;
		while (memberIndex < cartelMembers.Count)
		{
			if (!asyncPopulateActive)
			{
				yield break;
			}
			// Positions are 1-based, so the first row shows "1.".
			MemberPanel panel = MemberPanel.Create(this, uiStackPanel, cartelMembers[memberIndex], memberIndex + 1);
			memberPanels.Add(panel);
			yield return Core.WaitForEndOfFrame;
			memberIndex++;
		}
		asyncPopulateActive = false;
		fadeInMembers = true;
	}

	/// <summary>
	/// Clears the flag first so a running build coroutine creates no more panels. Then it cleans up
	/// each panel and destroys every child of the stack panel.
	/// </summary>
	public void CleanUp()
	{
		ClearCartelDetails();
		asyncPopulateActive = false;
		foreach (MemberPanel memberPanel in memberPanels)
		{
			memberPanel.CleanUp();
		}
		memberPanels.Clear();
		ClearCartelMembers();
	}

	public void Shutdown()
	{
		buttonAction.RestoreToOriginal();
		buttonSettings.RestoreToOriginal();
	}

	/// <summary>
	/// Destroys every child of the stack panel, not just tracked MemberPanels, then forces a layout
	/// update so the panel reflects the removal at once.
	/// </summary>
	private void ClearCartelMembers()
	{
		List<GameObject> children = Helper.FetchChildList(uiStackPanel.transform);
		foreach (GameObject child in children)
		{
			UIElement childElement = child.GetComponent<UIElement>();
			uiStackPanel.DestroyChild(childElement);
		}
		uiStackPanel.ForceUpdate();
	}

	/// <summary>
	/// On success, the mode stack is reset to the main menu from OnCartelChanged's callback. On
	/// failure, the server error handler takes over.
	/// </summary>
	private void OnServerResponseRequestLeaveCartel(bool errorOccurred)
	{
		if (!errorOccurred)
		{
			UIHelper.DismissServerWaitDialog();
			CartelHelpers.OnCartelChanged(delegate
			{
				MenuController.ResetModeStack();
				MenuController.TransitionToMode(MenuController.MenuModes.mainMenu);
			});
		}
		else
		{
			ServerErrorHandler.ProcessServerError();
		}
	}

	/// <summary>
	/// On success, the main menu is told to open the cartel chat tab, and the mode reset runs from
	/// OnCartelChanged's callback. The achievement, the tutorial step and the offer trigger are
	/// issued here after that callback has been handed off. The wait dialog is dismissed on both
	/// paths.
	/// </summary>
	private void OnServerResponseRequestJoinCartel(bool errorOccurred)
	{
		if (!errorOccurred)
		{
			UIHelper.DismissServerWaitDialog();
			CartelHelpers.OnCartelChanged(delegate
			{
				MenuMode_MainMenu.autoShowChatTab = ChatWindow.ActiveTab.Cartel;
				MenuController.ResetModeStack();
				MenuController.TransitionToMode(MenuController.MenuModes.mainMenu);
			});
			MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.UnlockAchievement("achievementJoinACartel");
			if (UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.JoinCartel)
			{
				TutorialDialog.DoJoinedCartel();
			}
			MonoSingletonAuto<OfferManager>.Instance.OnTriggerPointEvent(OfferManager.triggerPointEventID_JoinCartel);
		}
		else
		{
			UIHelper.DismissServerWaitDialog();
			ServerErrorHandler.ProcessServerError();
		}
	}

	/// <summary>
	/// An invite-only request does not change membership. It shows an info dialog, stores this
	/// cartel's ID under the last-request key and disables the button. PopulateWithCartelDetails
	/// reads that stored ID to keep the button disabled on later views.
	/// </summary>
	private void OnServerResponseRequestJoinInviteOnlyCartel(bool errorOccurred)
	{
		if (!errorOccurred)
		{
			UIHelper.DismissServerWaitDialog();
			ModalGenericDialog modalGenericDialog = ModalGenericDialog.FetchDialog();
			if (modalGenericDialog != null)
			{
				modalGenericDialog.SetActionHandler();
				modalGenericDialog.SetCloseHandler();
				modalGenericDialog.InvokeDialog(TextManager.Msg("CARTEL_JoinInviteOnly_Title"), TextManager.Msg("CARTEL_JoinInviteOnly_Message"), TextManager.Msg("CARTEL_JoinInviteOnly_ButtonText"));
			}
			if (UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.JoinCartel)
			{
				TutorialDialog.DoJoinedCartel();
			}
			PlayerPrefsHelper.WriteString(playerPrefLastJoinRequestID, MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID.ToString());
			buttonAction.EnableButton(false);
		}
		else
		{
			UIHelper.DismissServerWaitDialog();
			ServerErrorHandler.ProcessServerError();
		}
	}

	/// <summary>
	/// Records the current cartel ID as a string, or an empty string when the player has no valid
	/// cartel, before sending the leave request.
	/// </summary>
	private void OnLeaveCartel(UIControl uiControl)
	{
		UIHelper.ShowServerWaitDialog();
		lastCartelId = ((!CartelHelpers.GetIsPlayerCartelValid()) ? string.Empty : MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.ToString());
		MonoSingletonAuto<ProfileManager>.Instance.RequestLeaveCartel(OnServerResponseRequestLeaveCartel);
	}

	/// <summary>
	/// There are three cases. A member of the viewed cartel gets a leave confirmation. A player
	/// with no valid cartel goes through join checks. A player in a different cartel gets no
	/// action.
	/// </summary>
	private void OnClickAction(UIControl uiControl)
	{
		if (CartelHelpers.GetIsPlayerCartelValid() && MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID == MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID)
		{
			ModalGenericDialog modalGenericDialog = ModalGenericDialog.FetchDialog();
			if (modalGenericDialog != null)
			{
				modalGenericDialog.SetActionHandler(OnLeaveCartel);
				modalGenericDialog.SetCloseHandler();
				modalGenericDialog.InvokeDialog(TextManager.Msg("CARTEL_LeavePrompt_Title"), TextManager.Msg("CARTEL_LeavePrompt_Message"), TextManager.Msg("CARTEL_LeavePrompt_ButtonText"));
			}
		}
		else if (!CartelHelpers.GetIsPlayerCartelValid())
		{
			// The trophy criteria are checked before capacity. Capacity fails when NumMembers is
			// not below cartelMaxMembers; for example, 50 of 50 shows the full dialog.
			if (CartelHelpers.CheckCartelJoinCriteria(MonoSingletonAuto<ProfileManager>.Instance.Trophies(), MonoSingletonAuto<ProfileManager>.Instance.CartelData))
			{
				if (MonoSingletonAuto<ProfileManager>.Instance.CartelData.NumMembers < MetaConstsManager.metaConsts.cartelMaxMembers)
				{
					UIHelper.ShowServerWaitDialog();
					// Open cartels are joined directly. Invite-only cartels get a join request
					// with an empty message string.
					if (MonoSingletonAuto<ProfileManager>.Instance.CartelData.Access == MetaCartel.Accessibility.Open)
					{
						Fabric.EventManager.Instance.PostEvent("Hud/JoinCartel");
						MonoSingletonAuto<ProfileManager>.Instance.RequestJoinCartel(MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID, OnServerResponseRequestJoinCartel);
					}
					else if (MonoSingletonAuto<ProfileManager>.Instance.CartelData.Access == MetaCartel.Accessibility.InviteOnly)
					{
						MonoSingletonAuto<ProfileManager>.Instance.RequestRequestJoinCartel(MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID, string.Empty, OnServerResponseRequestJoinInviteOnlyCartel);
					}
				}
				else
				{
					ModalGenericDialog modalGenericDialog = ModalGenericDialog.FetchDialog();
					if (modalGenericDialog != null)
					{
						modalGenericDialog.SetActionHandler();
						modalGenericDialog.SetCloseHandler();
						modalGenericDialog.InvokeDialog(TextManager.Msg("CARTEL_IsFull_Title"), TextManager.Msg("CARTEL_IsFull_Message"), TextManager.Msg("CARTEL_IsFull_ButtonText"));
					}
				}
			}
			else
			{
				ModalGenericDialog modalGenericDialog = ModalGenericDialog.FetchDialog();
				if (modalGenericDialog != null)
				{
					modalGenericDialog.SetActionHandler();
					modalGenericDialog.SetCloseHandler();
					modalGenericDialog.InvokeDialog(TextManager.Msg("CARTEL_NotEnoughTrophies_Title"), TextManager.Msg("CARTEL_NotEnoughTrophies_Message"), TextManager.Msg("CARTEL_NotEnoughTrophies_ButtonText"));
				}
			}
		}
	}

	/// <summary>
	/// Opens the cartel configuration mode. The button is visible only when the viewer's rank holds
	/// one of permit slots 6 to 8.
	/// </summary>
	private void OnClickSettings(UIControl uiControl)
	{
		MenuController.TransitionToMode(MenuController.MenuModes.cartelConfig);
	}
}
