/*
 * Builds a tabbed leaderboards screen. Awake reads a configuration list to decide which of four
 * pages and which leaderboards exist, binds each page to its scene subtree and enables the
 * matching tab buttons. OnClickTab then hides every page, shows the chosen one and calls its
 * Populate. Leaderboard pages request data from ProfileManager, cache it per board name, and build
 * rows across frames in coroutines run on MenuController; a flag, plus a generation counter on two
 * pages, stops stale passes. Update refreshes countdowns and rebuilds when the UTC month changes,
 * and End cleans every page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Menu mode whose lifecycle is Awake once, then Begin, per-frame Update and End for each visit,
/// and Shutdown at the end. pageLookup maps each Page value to its page object and is the one list
/// those lifecycle calls iterate.
/// </summary>
public sealed class MenuMode_Leaderboards : MenuMode
{
	// Constants
	public static readonly string modeScene = "MenuScene_Leaderboards";

	// Types
	public enum Page : int
	{
		/// <summary>
		/// None marks no selected page: OnClickTab and Update find nothing under it in pageLookup,
		/// and Awake uses it as the not-yet-chosen value of defaultPage. The integer values double
		/// as the tab IDs handed to XUITabBar.
		/// </summary>
		None = 0,
		MyLeague,
		TopCartels,
		TopPlayers,
		HallOfFame
	}

	// Content
	private class PageBase
	{
		// Members
		protected MenuMode_Leaderboards parentObject;
		/// <summary>
		/// goParent is the page's root in the scene; SetActive toggles it and subclasses search
		/// under it for their widgets. Both fields are set only in Bind, so every other member here
		/// assumes Bind has already run.
		/// </summary>
		protected GameObject goParent;

		// Constructor/Destructor
		public PageBase()
		{
		}

		// Methods
		public virtual void Bind(MenuMode_Leaderboards parentObject, GameObject goParent)
		{
			this.parentObject = parentObject;
			this.goParent = goParent;
		}

		/// <summary>
		/// These hooks do nothing by default, so a page overrides only the stages it needs. The
		/// mode calls InstallEventHandlers in Begin, RemoveEventHandlers and CleanUp in End,
		/// Populate when the page's tab is chosen, Update every frame while the page is current,
		/// and Shutdown when the mode shuts down.
		/// </summary>
		public virtual void InstallEventHandlers()
		{
		}

		public virtual void RemoveEventHandlers()
		{
		}

		public virtual void Populate()
		{
		}

		public virtual void SetActive(bool active)
		{
			// Only the game object's active state changes here; page data and populated flags
			// survive, so showing the page again can reuse what it already built.
			goParent.SetActive(active);
		}

		public virtual void Update()
		{
		}

		public virtual void CleanUp()
		{
		}

		public virtual void Shutdown()
		{
		}

		/// <summary>
		/// One leaderboard row built from a shared prefab. Bind caches its widgets,
		/// PopulatePosition and PopulateContent fill the rank and the right-hand column, and
		/// subclasses handle the avatar, name line and buttons. Pages pool these rows and
		/// repopulate them in place, so every Populate path sets each widget it uses instead of
		/// relying on the prefab's defaults.
		/// </summary>
		public class EntryItemBase
		{
			// Static
			protected static Color colorDefaultBackground = new Color32(230, 223, 201, 255);	// #E6DFC9
			/// <summary>
			/// Row background tint: the own colour goes on the row whose ID matches the local
			/// profile or its cartel, and the default colour goes on every other row.
			/// </summary>
			protected static Color colorOwnBackground = new Color32(143, 211, 137, 255);		// #8FD389

			/// <summary>
			/// Rank badge tints for positions 1, 2 and 3. Any other position gets
			/// colourPositionDefault, whose alpha of 0 makes the badge background fully
			/// transparent.
			/// </summary>
			protected static readonly Color colourPositionFirst = new Color32(253, 210, 095, 255);
			protected static readonly Color colourPositionSecond = new Color32(195, 209, 209, 255);
			protected static readonly Color colourPositionThird = new Color32(231, 188, 159, 255);
			protected static readonly Color colourPositionDefault = new Color32(255, 255, 255, 000);

			/// <summary>
			/// Selects what the right-hand column shows. XP shows the level and progress bar, None
			/// hides both sections, and each other value shows one commodity icon with a count.
			/// </summary>
			public enum Content
			{
				None = 0,
				Trophies,
				XP,
				PVPGold,
				PVPOil,
				PVPElixir,
				PVPAttack,
				PVPRevenge,
			}

			// Members
			protected GameObject goPanel;
			protected UIElement uiPanel;
			/// <summary>
			/// Margin captured from the prefab at Bind time. SetSpaceAbove always adds to this base
			/// value rather than to the current margin, so repeated calls on a reused row do not
			/// pile up spacing.
			/// </summary>
			protected RectOffset panelMargin;
			protected UIBorder uiBorderBackground;
			protected UIBorder uiBorderPositionBkGnd;
			protected UITextBlock uiTextBlockPosition;
			protected UIElement uiSectionAvatar;
			protected UIImage uiImageAvatar;
			protected UIImage uiImageAvatarOverlay;
			protected UISystemText uiSystemTextName;
			protected UIImage uiImageInfoIcon;
			protected UISystemText uiSystemTextInfo;
			protected UIElement uiSectionXP;
			protected UITextBlock uiTextBlockXPLevel;
			protected UITextBlock uiTextBlockXPProgress;
			protected UIImage uiImageXPProgress;
			protected UIElement uiSectionCommodity;
			protected UIImage uiImageCommodity;
			protected UITextBlock uiTextBlockCommodityCount;
			/// <summary>
			/// buttonPanel wraps the row's own UIButton and buttonMenu wraps a child button. Both
			/// route clicks to the virtual handlers below, and each subclass chooses which of the
			/// two has handlers installed.
			/// </summary>
			protected XUIButton buttonPanel = new XUIButton();
			protected XUIButton buttonMenu = new XUIButton();

			// Constructor/Destructor
			public EntryItemBase()
			{
			}

			// Methods
			protected void Bind(GameObject go)
			{
				// Each widget is found by its child name in the prefab. The three XP widgets are
				// searched inside the XP grid only, so a node with the same name elsewhere in the
				// row cannot be picked up in their place.
				goPanel = go;

				// Find the widgets we'll need to update
				uiPanel = goPanel.GetComponent<UIElement>();
				// The margin is read once here to serve as the baseline for SetSpaceAbove.
				panelMargin = uiPanel.Margin;
				uiBorderBackground = Helper.FindInChildren<UIBorder>(go, "Border: Background");
				uiBorderPositionBkGnd = Helper.FindInChildren<UIBorder>(go, "Border: Position");
				uiTextBlockPosition = Helper.FindInChildren<UITextBlock>(go, "TextBlock: Position");
				uiSectionAvatar = Helper.FindInChildren<UIElement>(go, "Grid: Avatar");
				uiImageAvatar = Helper.FindInChildren<UIImage>(go, "Image: Avatar");
				uiImageAvatarOverlay = Helper.FindInChildren<UIImage>(go, "Image: Avatar Overlay");
				uiSystemTextName = Helper.FindInChildren<UISystemText>(go, "SystemText: Name");
				uiImageInfoIcon = Helper.FindInChildren<UIImage>(go, "Image: Info Icon");
				uiSystemTextInfo = Helper.FindInChildren<UISystemText>(go, "SystemText: Info");
				uiSectionXP = Helper.FindInChildren<UIElement>(go, "Grid: XP");
				uiTextBlockXPLevel = Helper.FindInChildren<UITextBlock>(uiSectionXP, "TextBlock: XP Level");
				uiTextBlockXPProgress = Helper.FindInChildren<UITextBlock>(uiSectionXP, "TextBlock: XP Progress");
				uiImageXPProgress = Helper.FindInChildren<UIImage>(uiSectionXP, "Image: XP Progress");
				uiSectionCommodity = Helper.FindInChildren<UIElement>(go, "Grid: Commodity");
				uiImageCommodity = Helper.FindInChildren<UIImage>(go, "Image: Commodity");
				uiTextBlockCommodityCount = Helper.FindInChildren<UITextBlock>(go, "TextBlock: Commodity");

				// Bind button widgets
				buttonPanel.Bind(goPanel.GetComponent<UIButton>(), OnClickPanel, XUIButton.StateType.AnimateSize);
				buttonMenu.Bind(Helper.FindInChildren<UIButton>(go, "Button: Menu"), OnClickMenu, XUIButton.StateType.AnimateImageBrightness);
			}

			public GameObject GetGameObject()
			{
				return goPanel;
			}

			/// <summary>
			/// Pages pass this element to UIStackPanel.RemoveChild when they trim surplus pooled
			/// rows.
			/// </summary>
			public UIElement GetUIElement()
			{
				return uiPanel;
			}

			/// <summary>
			/// Writes the rank with a trailing dot, so position 7 shows as '7.'. Only 1, 2 and 3
			/// get a coloured badge; 0, negative values and anything above 3 fall to the
			/// transparent default.
			/// </summary>
			protected void PopulatePosition(int position)
			{
				// Handle positions
				uiTextBlockPosition.Text = string.Format("{0}.", position);
				switch (position)
				{
					case 1:
						uiBorderPositionBkGnd.Colour = colourPositionFirst;
						break;
					case 2:
						uiBorderPositionBkGnd.Colour = colourPositionSecond;
						break;
					case 3:
						uiBorderPositionBkGnd.Colour = colourPositionThird;
						break;
					default:
						uiBorderPositionBkGnd.Colour = colourPositionDefault;
						break;
				}
			}

			/// <summary>
			/// Both sections are collapsed first so each case only has to reveal what it uses. The
			/// commodity cases differ only in sprite, and Trophies is the one case that shows the
			/// trophies argument instead of commodity. PVPAttack and PVPRevenge share the shield
			/// sprite.
			/// </summary>
			private void PopulateGenericContent(Content content, int trophies, int commodity)
			{
				uiSectionXP.Visibility = UIElement.VisibilityType.Collapsed;
				uiSectionCommodity.Visibility = UIElement.VisibilityType.Collapsed;

				// Update content
				switch (content)
				{
					case Content.PVPAttack:
						uiSectionXP.Visibility = UIElement.VisibilityType.Collapsed;
						uiSectionCommodity.Visibility = UIElement.VisibilityType.Visible;
						uiImageCommodity.AtlasSprite = "commodityPVPShield";
						uiTextBlockCommodityCount.Text = MenuMode_Helpers.FormatNumber(commodity);
						break;
					case Content.PVPElixir:
						uiSectionXP.Visibility = UIElement.VisibilityType.Collapsed;
						uiSectionCommodity.Visibility = UIElement.VisibilityType.Visible;
						uiImageCommodity.AtlasSprite = "commodityElixir";
						uiTextBlockCommodityCount.Text = MenuMode_Helpers.FormatNumber(commodity);
						break;
					case Content.PVPGold:
						uiSectionXP.Visibility = UIElement.VisibilityType.Collapsed;
						uiSectionCommodity.Visibility = UIElement.VisibilityType.Visible;
						uiImageCommodity.AtlasSprite = "commodityGold";
						uiTextBlockCommodityCount.Text = MenuMode_Helpers.FormatNumber(commodity);
						break;
					case Content.PVPOil:
						uiSectionXP.Visibility = UIElement.VisibilityType.Collapsed;
						uiSectionCommodity.Visibility = UIElement.VisibilityType.Visible;
						uiImageCommodity.AtlasSprite = "commodityOil";
						uiTextBlockCommodityCount.Text = MenuMode_Helpers.FormatNumber(commodity);
						break;
					case Content.PVPRevenge:
						uiSectionXP.Visibility = UIElement.VisibilityType.Collapsed;
						uiSectionCommodity.Visibility = UIElement.VisibilityType.Visible;
						uiImageCommodity.AtlasSprite = "commodityPVPShield";
						uiTextBlockCommodityCount.Text = MenuMode_Helpers.FormatNumber(commodity);
						break;
					case Content.Trophies:
						uiSectionXP.Visibility = UIElement.VisibilityType.Collapsed;
						uiSectionCommodity.Visibility = UIElement.VisibilityType.Visible;
						uiImageCommodity.AtlasSprite = "commodityTrophy";
						uiTextBlockCommodityCount.Text = MenuMode_Helpers.FormatNumber(trophies);
						break;
					case Content.XP:
						break;
					case Content.None:
					default:
						uiSectionXP.Visibility = UIElement.VisibilityType.Collapsed;
						uiSectionCommodity.Visibility = UIElement.VisibilityType.Collapsed;
						break;
				}
			}

			/// <summary>
			/// Variant for callers holding a raw XP total. GetXPProgress splits the total into a
			/// level, progress within that level, the amount needed for the next level and a bar
			/// colour. Any content other than XP goes to the generic path, and xp is then ignored.
			/// </summary>
			protected void PopulateContent(Content content, int trophies, int commodity, int xp)
			{
				if (content == Content.XP)
				{
					// Update content
					int progressToNextLevel;
					int requiredXPForNextLevel;
					int level;
					Color fillColour;
					MenuMode_Helpers.GetXPProgress(xp, out level, out progressToNextLevel, out requiredXPForNextLevel, out fillColour);

					uiSectionXP.Visibility = UIElement.VisibilityType.Visible;
					uiSectionCommodity.Visibility = UIElement.VisibilityType.Collapsed;

					uiImageXPProgress.VertexColour = fillColour;
					// The fill is progress over the requirement, so 250 of 1000 gives 0.25. A
					// requirement of 0 would divide by zero, so that case shows a full bar
					// instead.
					uiImageXPProgress.FillAmount = (requiredXPForNextLevel != 0) ? (progressToNextLevel / (float)requiredXPForNextLevel) : 1.0f;
					uiTextBlockXPProgress.Text = string.Format("{0}/{1}", MenuMode_Helpers.FormatNumber(progressToNextLevel), MenuMode_Helpers.FormatNumber(requiredXPForNextLevel));
					uiTextBlockXPLevel.Text = MenuMode_Helpers.FormatNumber(level);
				}
				else
				{
					PopulateGenericContent(content, trophies, commodity);
				}
			}

			/// <summary>
			/// Variant for callers that already hold the level and progress split, such as the
			/// local player's hero values. Only the bar colour is derived here, from the level
			/// alone.
			/// </summary>
			protected void PopulateContent(Content content, int trophies, int commodity, int level, int progressToNextLevel, int requiredXPForNextLevel)
			{
				if (content == Content.XP)
				{
					// Update content
					Color fillColour;
					MenuMode_Helpers.GetXPProgressColour(level, out fillColour);

					uiSectionXP.Visibility = UIElement.VisibilityType.Visible;
					uiSectionCommodity.Visibility = UIElement.VisibilityType.Collapsed;

					uiImageXPProgress.VertexColour = fillColour;
					uiImageXPProgress.FillAmount = (requiredXPForNextLevel != 0) ? (progressToNextLevel / (float)requiredXPForNextLevel) : 1.0f;
					uiTextBlockXPProgress.Text = string.Format("{0}/{1}", MenuMode_Helpers.FormatNumber(progressToNextLevel), MenuMode_Helpers.FormatNumber(requiredXPForNextLevel));
					uiTextBlockXPLevel.Text = MenuMode_Helpers.FormatNumber(level);
				}
				else
				{
					PopulateGenericContent(content, trophies, commodity);
				}
			}

			public void SetSpaceAbove(int spacer)
			{
				// Example: a prefab top margin of 4 with spacer 80 gives 84, and a later call with
				// 0 restores 4. This lets a pooled row move between the first below-the-fold slot
				// and an ordinary slot.
				uiPanel.Margin = new RectOffset(panelMargin.left, panelMargin.right, panelMargin.top + spacer, panelMargin.bottom);
			}

			// EVENT HANDLER
			protected virtual void OnClickPanel(UIControl uiControl)
			{
			}

			// EVENT HANDLER
			protected virtual void OnClickMenu(UIControl uiControl)
			{
			}
		}

		/// <summary>
		/// Row for a cartel. It shows the cartel icon as its avatar and the member count as its
		/// info text, and tapping the row opens the cartel view. The secondary menu button is
		/// always hidden.
		/// </summary>
		public sealed class CartelEntryItem : EntryItemBase
		{
			// Members
			protected MetaCartelLBSlot cartelData;

			// Constructor/Destructor
			public CartelEntryItem()
			{
			}

			// Methods
			public static CartelEntryItem CreateAndBind(UIStackPanel uiParent)
			{
				// Instantiates the shared row prefab and appends it to uiParent, so rows appear in
				// creation order. Callers keep the returned item in their own lists so they can
				// repopulate or remove it later.
				CartelEntryItem entryItem = new CartelEntryItem();
				if (entryItem != null)
				{
					GameObject go = UnityEngine.Object.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabLeaderboardEntryItem);
					if (go != null)
					{
						entryItem.Bind(go);
						uiParent.AddChild(go.GetComponent<UIElement>());
					}
				}
				return entryItem;
			}

			/// <summary>
			/// Stores the slot for the click handler, then fills every widget. Because rows are
			/// reused, the avatar section, overlay, info text and info icon are given an explicit
			/// visibility on every call.
			/// </summary>
			public void Populate(MetaCartelLBSlot cartelData, int position, Content content, bool showAvatar)
			{
				// Cache items
				this.cartelData = cartelData;

				// Determine own vs not
				bool isOurEntry = (cartelData.CartelID == MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID);
				// Highlight rule: the row whose CartelID equals the local profile's CartelUID gets
				// the own background.
				uiBorderBackground.Colour = (isOurEntry) ? colorOwnBackground : colorDefaultBackground;

				// Position
				PopulatePosition(position);

				// Avatar
				if (showAvatar)
				{
					uiImageAvatar.Atlas = MonoSingleton<MenuController>.Instance.uiAtlases.atlasCartelIcons;
					uiImageAvatar.AtlasSprite = MenuMode_Helpers.GetCartelIconFromIndex(cartelData.CartelIcon);
					uiImageAvatarOverlay.Visibility = UIElement.VisibilityType.Collapsed;// HIDDEN
					uiSectionAvatar.Visibility = UIElement.VisibilityType.Visible;// SHOWN/HIDDEN
				}
				else
				{
					uiSectionAvatar.Visibility = UIElement.VisibilityType.Collapsed;
				}

				// Info
				uiSystemTextName.Text = (string)cartelData.CartelName;
				// Membership text fills the localized template's <VALUE> and <MAX> tokens with the
				// member count and the configured maximum, each passed through FormatNumber. For
				// example, 12 members against a limit of 50 substitutes 12 and 50.
				uiSystemTextInfo.Text = TextManager.Msg("CARTEL_Info_Membership").Replace("<VALUE>", MenuMode_Helpers.FormatNumber(cartelData.NumMembers)).Replace("<MAX>", MenuMode_Helpers.FormatNumber(MetaConstsManager.metaConsts.cartelMaxMembers));
				uiSystemTextInfo.Visibility = UIElement.VisibilityType.Visible;// SHOWN
				uiImageInfoIcon.Visibility = UIElement.VisibilityType.Collapsed;// HIDDEN

				// Content
				int commodity = 0;// Cartel's have no side-content atm, this may change in the future
				// Cartel rows pass a commodity of 0, so commodity boards show 0 for cartels.
				// Trophies content uses the slot's trophies, and XP content uses the slot's total
				// XP.
				PopulateContent(content, cartelData.Trophies, commodity, cartelData.XP);

				// Install the button handlers, hide the secondary button, update our display for a sec
				buttonPanel.InstallEventHandlers();

				// Hide secondary avatar button because we have no such button, since we can't view any profile info
				buttonMenu.SetVisibility(UIElement.VisibilityType.Collapsed);
				// Handlers are removed as well as the button being collapsed, so a hidden menu
				// button on a reused row cannot still fire.
				buttonMenu.RemoveEventHandlers();
			}

			// EVENT HANDLER
			protected override void OnClickPanel(UIControl uiControl)
			{
				// Ignore if no ID to view, or the cartel has no members
				if (cartelData.CartelID != null
					&& 0 < cartelData.NumMembers
					&& cartelData.CartelID.Valid())
				{
					// We have a valid cartel, just show it in the mode
					MenuMode_CartelView.ShowWithCartel(cartelData.CartelID);
				}
			}
		}

		/// <summary>
		/// Row for a player. It shows the league badge as its avatar, the cartel name and icon as
		/// its info, and a menu button that opens a popup of actions; the row itself takes no
		/// click. Both public entry points funnel into one private Populate that receives every
		/// value explicitly.
		/// </summary>
		public sealed class PlayerEntryItem : EntryItemBase
		{
			/// <summary>
			/// Bit set of popup actions. GetMenuOptions builds it, and both the menu button's
			/// visibility and the popup's buttons are derived from it, so adding an action needs a
			/// bit here, a test in GetMenuOptions and a button in OnClickMenu.
			/// </summary>
			[Flags]
			protected enum MenuOptions
			{
				None			= 0,
				ViewBase		= 1 << 0,	// OTHER PLAYERS
			}

			// Members
			private MetaID profileID;
			/// <summary>
			/// These fields are cached by Populate for the click handlers: name titles the popup,
			/// and profileID, league and trophies go to the island inspector.
			/// </summary>
			private MetaUTF8String name;
			private int league;
			private int trophies;

			// Constructor/Destructor
			public PlayerEntryItem()
			{
			}

			// Methods
			public static PlayerEntryItem CreateAndBind(UIStackPanel uiParent)
			{
				// Same creation steps as the cartel row, using the same prefab; only the item type
				// differs.
				PlayerEntryItem entryItem = new PlayerEntryItem();
				if (entryItem != null)
				{
					GameObject go = UnityEngine.Object.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabLeaderboardEntryItem);
					if (go != null)
					{
						entryItem.Bind(go);
						uiParent.AddChild(go.GetComponent<UIElement>());
					}
				}
				return entryItem;
			}

			public void PopulateForPlayer(int position, Content content, bool showAvatar)
			{
				// Data needed to visualize the local player's leaderboard data, since there was none for the local player
				// This method generates it in the given params, and then forwards it to an overload of Populate().

				// XP Progress values
				int level;
				int progressToNextLevel;
				int requiredXPForNextLevel;
				Color fillColour;
				// Hero XP arrives already split into level and progress, which is why the private
				// Populate takes those parts rather than a raw total.
				MenuMode_Helpers.GetHeroXPProgress(out level, out progressToNextLevel, out requiredXPForNextLevel, out fillColour);

				// Cartel info
				MetaCartel cartelData = MonoSingletonAuto<ProfileManager>.Instance.CartelData;
				// When the profile has no cartel, the name and ID are null and the icon is -1. The
				// null ID sends the private Populate down its no-cartel branch, which hides the
				// info text and icon.
				MetaUTF8String cartelName = (cartelData != null) ? cartelData.Name : null;
				MetaID cartelID = (cartelData != null) ? cartelData.InternalID : null;
				int cartelIcon = (cartelData != null) ? cartelData.Icon : -1;

				// With a commodity of 0, a commodity column on the player's own row shows 0.
				int commodity = 0;// Self-profile has no side-content atm, this may change in the future

				Populate
				(
					MonoSingletonAuto<ProfileManager>.Instance.GetAnalID(),// PlayerID
					(MetaUTF8String)MetaUTF8String.Encode(MonoSingletonAuto<ProfileManager>.Instance.GetName()),// Name
					level,
					progressToNextLevel,
					requiredXPForNextLevel,
					MonoSingletonAuto<ProfileManager>.Instance.Trophies(),// Trophies
					commodity,
					MonoSingletonAuto<ProfileManager>.Instance.PersonalLeague(),// League
					cartelName,
					cartelID,
					cartelIcon,
					position,
					content,
					showAvatar
				);
			}

			/// <summary>
			/// Builds a row from a server slot. If the slot belongs to the local player, XP and
			/// trophies come from the live profile instead of the slot, so the player's own row
			/// matches their current values even when the board data is older. League, cartel and
			/// commodity still come from the slot.
			/// </summary>
			public void Populate(MetaPersonalLBSlot playerData, int position, Content content, bool showAvatar)
			{
				// XP Progress values
				int level;
				int progressToNextLevel;
				int requiredXPForNextLevel;
				Color fillColour;
				int trophies;
				if (playerData.ProfileID == MonoSingletonAuto<ProfileManager>.Instance.GetAnalID())
				{
					MenuMode_Helpers.GetHeroXPProgress(out level, out progressToNextLevel, out requiredXPForNextLevel, out fillColour);
					trophies = MonoSingletonAuto<ProfileManager>.Instance.Trophies();
				}
				else
				{
					MenuMode_Helpers.GetXPProgress(playerData.XP, out level, out progressToNextLevel, out requiredXPForNextLevel, out fillColour);
					trophies = playerData.Trophies;
				}

				Populate
				(
					playerData.ProfileID,
					playerData.Name,
					level,
					progressToNextLevel,
					requiredXPForNextLevel,
					trophies,
					playerData.Value,
					playerData.League,
					playerData.CartelName,
					playerData.CartelID,
					playerData.CartelIcon,
					position,
					content,
					showAvatar
				);
			}

			/// <summary>
			/// Shared renderer for all player rows. Steps run in the order cache, highlight, rank,
			/// avatar, info, content, buttons. The cached fields must be set before GetMenuOptions
			/// runs at the end, because it reads profileID.
			/// </summary>
			private void Populate(MetaID profileID, MetaUTF8String name, int level, int progressToNextLevel, int requiredXPForNextLevel, int trophies, int commodity, int league, MetaUTF8String cartelName, MetaID cartelID, int cartelIcon, int position, Content content, bool showAvatar)
			{
				// Cache items
				this.profileID = profileID;
				this.name = name;
				this.league = league;
				this.trophies = trophies;

				// Determine own vs not
				bool isOurEntry = (profileID == MonoSingletonAuto<ProfileManager>.Instance.GetAnalID());
				uiBorderBackground.Colour = (isOurEntry) ? colorOwnBackground : colorDefaultBackground;

				// Position
				PopulatePosition(position);

				// Avatar
				if (showAvatar)
				{
					string avatarSpriteInner;
					string avatarSpriteOuter;
					// The league index picks an inner and an outer sprite, which are layered as
					// the avatar and its overlay from the league atlas.
					MenuMode_Helpers.GetLeagueIconsFromIndex(league, out avatarSpriteInner, out avatarSpriteOuter);
					uiImageAvatar.Atlas = MonoSingleton<MenuController>.Instance.uiAtlases.atlasLeagueIcons;
					uiImageAvatar.AtlasSprite = avatarSpriteInner;
					uiImageAvatarOverlay.Atlas = MonoSingleton<MenuController>.Instance.uiAtlases.atlasLeagueIcons;
					uiImageAvatarOverlay.AtlasSprite = avatarSpriteOuter;
					uiImageAvatarOverlay.Visibility = UIElement.VisibilityType.Visible;// SHOWN
					uiSectionAvatar.Visibility = UIElement.VisibilityType.Visible;// SHOWN
				}
				else
				{
					uiSectionAvatar.Visibility = UIElement.VisibilityType.Collapsed;
				}

				// Info
				uiSystemTextName.Text = (string)name;
				// Cartel info shows only for a non-null ID that also reports Valid(); otherwise
				// both the text and the icon collapse, so a reused row never keeps the previous
				// player's cartel.
				if (cartelID != null
					&& cartelID.Valid())
				{
					uiSystemTextInfo.Text = (string)cartelName;
					uiSystemTextInfo.Visibility = UIElement.VisibilityType.Visible;// SHOWN
					uiImageInfoIcon.Atlas = MonoSingleton<MenuController>.Instance.uiAtlases.atlasCartelIcons;
					uiImageInfoIcon.AtlasSprite = MenuMode_Helpers.GetCartelIconFromIndex(cartelIcon);
					uiImageInfoIcon.Visibility = UIElement.VisibilityType.Visible;// SHOWN
				}
				else
				{
					uiSystemTextInfo.Visibility = UIElement.VisibilityType.Collapsed;// HIDDEN
					uiImageInfoIcon.Visibility = UIElement.VisibilityType.Collapsed;// HIDDEN
				}

				// Content
				PopulateContent(content, trophies, commodity, level, progressToNextLevel, requiredXPForNextLevel);

				// Remove the button handlers, show the secondary button, update our display for a sec
				buttonPanel.RemoveEventHandlers();

				// Show/hide the secondary avatar button based on whether we have a menu for this
				MenuOptions menuOptions = GetMenuOptions();
				// The local player's row has no options, so its menu button collapses; every other
				// player's row shows the button.
				buttonMenu.SetVisibility((menuOptions != MenuOptions.None) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);

				// Install the button handlers, hide the secondary button, update our display for a sec
				buttonMenu.InstallEventHandlers();
			}

			/// <summary>
			/// Currently the only rule: ViewBase is offered for any profile other than the local
			/// one, compared against GetAnalID.
			/// </summary>
			protected MenuOptions GetMenuOptions()
			{
				MenuOptions options = MenuOptions.None;

				// Add all OTHER PLAYERS options here
				if (profileID != MonoSingletonAuto<ProfileManager>.Instance.GetAnalID())
				{
					// View base
					options |= MenuOptions.ViewBase;
				}

				return options;
			}

			// EVENT HANDLER
			protected override void OnClickMenu(UIControl uiControl)
			{
				// Builds one popup entry per set option bit, pairing a localized label with its
				// handler. The dialog is anchored at the centre of the menu button's rendered
				// rectangle, with the cached name as its title. If FetchDialog returns null, the
				// click does nothing.
				ModalPopupMenuDialog uiDialog = ModalPopupMenuDialog.FetchDialog();
				if (uiDialog != null)
				{
					List<KeyValuePair<string, Action<UIControl>>> buttons = new List<KeyValuePair<string, Action<UIControl>>>();

					MenuOptions options = GetMenuOptions();
					if ((options & MenuOptions.ViewBase) != 0)
					{
						buttons.Add(new KeyValuePair<string, Action<UIControl>>(TextManager.Msg("CHAT_PopUpMenu_ViewBase"), OnMenuViewBase));
					}

					Rect screenRect = UIUtility.CalculateRenderRect(buttonMenu.GetUIButton());

					uiDialog.InvokeDialog(screenRect.center, (string)name, buttons, string.Empty);
				}
			}

			// EVENT HANDLER
			protected void OnMenuViewBase(UIControl uiControl)
			{
				// Uses the values cached by the most recent Populate, so the inspector opens for
				// whichever player this pooled row currently shows.
				MenuMode_IslandInspector.ShowIslandForPlayer(profileID, league, trophies);
			}
		}
	}

	// MenuMode_Leaderboards.PageLeaderboardBase
	private class PageLeaderboardBase : PageBase
	{
		// Static
		protected static readonly int spacerAroundUs = 80;

		// Content
		protected sealed class LeaderboardItem
		{
			// Members
			public string lbName = string.Empty;

			// Constructor/Destructor
			public LeaderboardItem()
			{
			}
		};

		// Members
		protected int activeLeaderboardIndex = 0;
		/// <summary>
		/// activeLeaderboardContent is recomputed from activeLeaderboardName on every Populate.
		/// Names the switch does not recognise map to None, which hides the row's right-hand
		/// column.
		/// </summary>
		protected EntryItemBase.Content activeLeaderboardContent = EntryItemBase.Content.None;
		/// <summary>
		/// Leaderboard names in the order AddLeaderboard received them. The sort button cycles
		/// through this list, and activeLeaderboardIndex is kept inside its bounds.
		/// </summary>
		protected List<LeaderboardItem> availableLeaderboards = new List<LeaderboardItem>();
		protected string activeLeaderboardName = string.Empty;
		protected UIElement uiElementSort;
		protected UITextBlock uiTextBlockSortHeader;
		protected XUIButton buttonSort = new XUIButton();
		protected UIElement uiElementHeader;
		protected UIImage uiImageHeaderBadge;
		protected UITextBlock uiTextBlockHeaderTime;
		protected UITextBlock uiTextBlockHeaderSeason;
		protected UITextBlock uiTextBlockHeaderDescription;
		protected UIGrid uiGridDetails;
		protected UIImage uiImageHeaderDetailsCommodity1;
		protected UIImage uiImageHeaderDetailsCommodity2;
		protected UIImage uiImageHeaderDetailsCommodity3;
		protected UISystemText uiSystemTextHeaderDetailsName1;
		protected UISystemText uiSystemTextHeaderDetailsName2;
		protected UISystemText uiSystemTextHeaderDetailsName3;
		protected UITextBlock uiTextBlockHeaderDetailsValue1;
		protected UITextBlock uiTextBlockHeaderDetailsValue2;
		protected UITextBlock uiTextBlockHeaderDetailsValue3;
		protected UIScrollViewer uiScrollViewer;
		protected UIStackPanel uiStackPanel;
		/// <summary>
		/// isPopulated lets subclasses skip the fetch and rebuild on repeat tab visits; setting it
		/// to false before Populate forces a full refresh.
		/// </summary>
		protected bool isPopulated = false;
		/// <summary>
		/// The UTC month captured by Populate. Subclasses compare it with the current month in
		/// Update to detect a season change.
		/// </summary>
		protected int seasonIndex = 0;
		/// <summary>
		/// asyncPopulateActive and populateGeneration together govern the row-building coroutines.
		/// Clearing the flag stops any running pass, and each new pass takes a fresh generation so
		/// older passes stop at their next check.
		/// </summary>
		protected bool asyncPopulateActive = false;
		protected int populateGeneration = 0;

		// Constructor/Destructor
		public PageLeaderboardBase()
		{
		}

		// Methods
		public override void Bind(MenuMode_Leaderboards parentObject, GameObject goParent)
		{
			// Clearing the list means Bind starts from no leaderboards, so AddLeaderboard calls
			// must come after Bind.
			base.Bind(parentObject, goParent);

			// Find the widgets we'll need to update
			availableLeaderboards.Clear();

			uiElementSort = Helper.FindInChildren<UIElement>(goParent, "Border: Sort");
			uiTextBlockSortHeader = Helper.FindInChildren<UITextBlock>(uiElementSort, "TextBlock: Header");
			buttonSort.Bind(Helper.FindInChildren<UIButton>(uiElementSort, "Button: Sort"), OnClickSort, XUIButton.StateType.AnimateImageBrightness);

			uiElementHeader = Helper.FindInChildren<UIElement>(goParent, "Border: Header");
			uiImageHeaderBadge = Helper.FindInChildren<UIImage>(uiElementHeader, "Image: Badge");
			uiTextBlockHeaderTime = Helper.FindInChildren<UITextBlock>(uiElementHeader, "TextBlock: Time");
			uiTextBlockHeaderSeason = Helper.FindInChildren<UITextBlock>(uiElementHeader, "TextBlock: Season");
			uiTextBlockHeaderDescription = Helper.FindInChildren<UITextBlock>(uiElementHeader, "TextBlock: Description");
			uiGridDetails = Helper.FindInChildren<UIGrid>(uiElementHeader, "Grid: Details");
			// The nine detail widgets are looked up only when the grid is found. HideDetails and
			// PopulateDetailsI use the grid and these widgets directly.
			if (uiGridDetails != null)
			{
				uiImageHeaderDetailsCommodity1 = Helper.FindInChildren<UIImage>(uiGridDetails, "Image: Commodity 1");
				uiImageHeaderDetailsCommodity2 = Helper.FindInChildren<UIImage>(uiGridDetails, "Image: Commodity 2");
				uiImageHeaderDetailsCommodity3 = Helper.FindInChildren<UIImage>(uiGridDetails, "Image: Commodity 3");
				uiSystemTextHeaderDetailsName1 = Helper.FindInChildren<UISystemText>(uiGridDetails, "SystemText: Name 1");
				uiSystemTextHeaderDetailsName2 = Helper.FindInChildren<UISystemText>(uiGridDetails, "SystemText: Name 2");
				uiSystemTextHeaderDetailsName3 = Helper.FindInChildren<UISystemText>(uiGridDetails, "SystemText: Name 3");
				uiTextBlockHeaderDetailsValue1 = Helper.FindInChildren<UITextBlock>(uiGridDetails, "TextBlock: Value 1");
				uiTextBlockHeaderDetailsValue2 = Helper.FindInChildren<UITextBlock>(uiGridDetails, "TextBlock: Value 2");
				uiTextBlockHeaderDetailsValue3 = Helper.FindInChildren<UITextBlock>(uiGridDetails, "TextBlock: Value 3");
			}

			// Bind list widgets
			uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(goParent, "ScrollViewer");
			uiStackPanel = Helper.FindInChildren<UIStackPanel>(goParent, "StackPanel");
		}

		/// <summary>
		/// The modulo keeps the index inside the grown list. Starting from 0 it stays 0, so the
		/// first name added becomes active; for example, adding TR and then XP leaves index 0 with
		/// TR active.
		/// </summary>
		public void AddLeaderboard(string lbName)
		{
			LeaderboardItem item = new LeaderboardItem();
			item.lbName = lbName;
			availableLeaderboards.Add(item);

			activeLeaderboardIndex = activeLeaderboardIndex % availableLeaderboards.Count;
			activeLeaderboardName = availableLeaderboards[activeLeaderboardIndex].lbName;
		}

		public override void InstallEventHandlers()
		{
			base.InstallEventHandlers();
			buttonSort.InstallEventHandlers();
		}

		public override void RemoveEventHandlers()
		{
			base.RemoveEventHandlers();
			buttonSort.RemoveEventHandlers();
		}

		/// <summary>
		/// Runs on every tab selection and sort change, even when a subclass skips its refetch, so
		/// the header text, sort icon, content type and season title always follow the active
		/// leaderboard. Subclasses call this first and rely on activeLeaderboardContent being set
		/// before they build rows.
		/// </summary>
		public override void Populate()
		{
			base.Populate();

			// Populate Header Content
			uiTextBlockSortHeader.Text = TextManager.Msg(string.Format("LEADERBOARDS_Leaderboard_{0}_Name", activeLeaderboardName));

			// Determine active leaderboard content type and associated button icon
			switch (activeLeaderboardName)
			{
				// The two-letter names match those Awake accepts from configuration, and each maps
				// to a row content type and a sort-button sprite. A name outside this list leaves
				// the sort button's previous sprite in place.
				case "TR":
					activeLeaderboardContent = MenuMode_Leaderboards.PageBase.EntryItemBase.Content.Trophies;
					buttonSort.SetImageAtlasSprite("commodityTrophy");
					break;
				case "XP":
					activeLeaderboardContent = MenuMode_Leaderboards.PageBase.EntryItemBase.Content.XP;
					buttonSort.SetImageAtlasSprite("commodityXP");
					break;
				case "PG":
					activeLeaderboardContent = MenuMode_Leaderboards.PageBase.EntryItemBase.Content.PVPGold;
					buttonSort.SetImageAtlasSprite("commodityGold");
					break;
				case "PE":
					activeLeaderboardContent = MenuMode_Leaderboards.PageBase.EntryItemBase.Content.PVPElixir;
					buttonSort.SetImageAtlasSprite("commodityElixir");
					break;
				case "PO":
					activeLeaderboardContent = MenuMode_Leaderboards.PageBase.EntryItemBase.Content.PVPOil;
					buttonSort.SetImageAtlasSprite("commodityOil");
					break;
				case "PA":
					activeLeaderboardContent = MenuMode_Leaderboards.PageBase.EntryItemBase.Content.PVPAttack;
					buttonSort.SetImageAtlasSprite("commodityPVPShield");
					break;
				case "PR":
					activeLeaderboardContent = MenuMode_Leaderboards.PageBase.EntryItemBase.Content.PVPRevenge;
					buttonSort.SetImageAtlasSprite("commodityPVPShield");
					break;
				default:
					activeLeaderboardContent = MenuMode_Leaderboards.PageBase.EntryItemBase.Content.None;
					break;
			}

			// Populate Header Description
			DateTime now = DateTime.UtcNow;
			// The month number picks a localized season-name key, and the year fills <YEAR>. The
			// same month number is stored as seasonIndex.
			seasonIndex = now.Month;
			string season = TextManager.Msg("LEADERBOARDS_SeasonTitle");
			season = season.Replace("<SEASON>", TextManager.Msg(string.Format("LEADERBOARDS_SeasonName_{0}", now.Month)));
			season = season.Replace("<YEAR>", now.Year.ToString());
			uiTextBlockHeaderSeason.Text = season;

			// The countdown is filled here as well, so the header is correct on the first frame,
			// before Update runs.
			PopulateSeasonEndTime();
		}

		/// <summary>
		/// Used by boards with no reward details: it blanks the description and hides the grid.
		/// </summary>
		protected void HideDetails()
		{
			uiTextBlockHeaderDescription.Text = string.Empty;
			uiGridDetails.Visibility = UIElement.VisibilityType.Hidden;
		}

		/// <summary>
		/// Fills the description with the previous month's season title. AddMonths(-1) crosses year
		/// boundaries, so in the first month of a year it names the last month of the prior year.
		/// The names and commodity strings then go to PopulateDetailsI.
		/// </summary>
		protected void PopulateDetailsForPrevious(string name1, string commodity1, string name2, string commodity2, string name3, string commodity3)
		{
			// Populate Header Description
			DateTime now = DateTime.UtcNow.AddMonths(-1);// Previous month
			string season = TextManager.Msg("LEADERBOARDS_PreviousSeasonTitle");
			season = season.Replace("<SEASON>", TextManager.Msg(string.Format("LEADERBOARDS_SeasonName_{0}", now.Month)));
			season = season.Replace("<YEAR>", now.Year.ToString());
			uiTextBlockHeaderDescription.Text = season;

			// Populate Header details
			PopulateDetailsI(commodity1, commodity2, commodity3, name1, name2, name3);
		}

		/// <summary>
		/// The description replaces &lt;CARTELCOUNT&gt; and &lt;PLAYERCOUNT&gt; in the localized
		/// template. Names are passed as null, so PopulateDetailsI switches the grid to its
		/// no-names column layout.
		/// </summary>
		protected void PopulateDetailsForRewards(int cartelCount, int playerCount, string commodity1, string commodity2, string commodity3)
		{
			string desc = TextManager.Msg("LEADERBOARDS_SeasonRewardDesc");
			desc = desc.Replace("<CARTELCOUNT>", MenuMode_Helpers.FormatNumber(cartelCount));
			desc = desc.Replace("<PLAYERCOUNT>", MenuMode_Helpers.FormatNumber(playerCount));
			uiTextBlockHeaderDescription.Text = desc;

			PopulateDetailsI(commodity1, commodity2, commodity3, null, null, null);
		}

		/// <summary>
		/// Parses text of the form 'type:value'. For example, 'commodityGold:250' returns true with
		/// type commodityGold and value 250. Null or empty input, text without exactly one colon
		/// such as 'a:b:c', or a non-integer value such as 'gold:lots' returns false and hands back
		/// the fallbacks.
		/// </summary>
		protected bool SplitCommodity(string commodity, out string type, out int value, string fallbackType = "", int fallbackValue = 0)
		{
			// Attempt to get the values from the source param
			if (!string.IsNullOrEmpty(commodity))
			{
				var split = commodity.Split(new char[] { ':' });
				if (split.Length == 2)
				{
					int intValue;
					if (Int32.TryParse(split[1], out intValue))
					{
						type = split[0];
						value = intValue;
						return true;
					}
				}
			}

			// On failure, resort to the fallback params
			type = fallbackType;
			value = fallbackValue;
			return false;
		}

		/// <summary>
		/// The column layout depends on whether any name is present. Each commodity string is then
		/// split into a sprite name and an amount; a string that cannot be parsed gives an empty
		/// sprite and shows 0.
		/// </summary>
		protected void PopulateDetailsI(string commodity1, string commodity2, string commodity3, string name1, string name2, string name3)
		{
			// Populate Header Details
			var columns = new List<UIGridColumn>(uiGridDetails.ColumnDefinitions);
			// Example: with all three names null, column 0 gets one star and column 2 gets zero,
			// so column 0 takes the whole star width. A single non-empty name swaps the two.
			if (string.IsNullOrEmpty(name1) && string.IsNullOrEmpty(name2) && string.IsNullOrEmpty(name3))
			{
				// Hide the left
				columns[0].Width = new UIGridLength(1.0f, UIGridUnitType.Star);
				columns[2].Width = new UIGridLength(0.0f, UIGridUnitType.Star);
			}
			else
			{
				// Show the left
				columns[0].Width = new UIGridLength(0.0f, UIGridUnitType.Star);
				columns[2].Width = new UIGridLength(1.0f, UIGridUnitType.Star);
			}
			uiGridDetails.ColumnDefinitions = columns;

			uiSystemTextHeaderDetailsName1.Text = (!string.IsNullOrEmpty(name1)) ? name1 : string.Empty;
			uiSystemTextHeaderDetailsName2.Text = (!string.IsNullOrEmpty(name2)) ? name2 : string.Empty;
			uiSystemTextHeaderDetailsName3.Text = (!string.IsNullOrEmpty(name3)) ? name3 : string.Empty;
			string ct1;
			int cn1;
			SplitCommodity(commodity1, out ct1, out cn1, string.Empty, 0);
			string ct2;
			int cn2;
			SplitCommodity(commodity2, out ct2, out cn2, string.Empty, 0);
			string ct3;
			int cn3;
			SplitCommodity(commodity3, out ct3, out cn3, string.Empty, 0);

			uiImageHeaderDetailsCommodity1.AtlasSprite = ct1;
			// The first image is reset to one row and the other two are forced visible, so every
			// call leaves these widgets in the same state whatever earlier calls did.
			uiImageHeaderDetailsCommodity1.RowSpan = 1;
			uiImageHeaderDetailsCommodity2.AtlasSprite = ct2;
			uiImageHeaderDetailsCommodity2.Visibility = UIElement.VisibilityType.Visible;
			uiImageHeaderDetailsCommodity3.AtlasSprite = ct3;
			uiImageHeaderDetailsCommodity3.Visibility = UIElement.VisibilityType.Visible;
			uiTextBlockHeaderDetailsValue1.Text = MenuMode_Helpers.FormatNumber(cn1);
			uiTextBlockHeaderDetailsValue2.Text = MenuMode_Helpers.FormatNumber(cn2);
			uiTextBlockHeaderDetailsValue3.Text = MenuMode_Helpers.FormatNumber(cn3);

			uiGridDetails.Visibility = UIElement.VisibilityType.Visible;
		}

		/// <summary>
		/// The season ends at the midnight that opens the next month, which is the first day of the
		/// current month plus one month. For example, at noon on day 15 of a 30-day month, 15 days
		/// 12 hours remain; in the last month of the year, AddMonths rolls over into the next year.
		/// Subtraction uses raw ticks, so the DateTime built here without a kind still measures the
		/// gap from UTC now.
		/// </summary>
		private void PopulateSeasonEndTime()
		{
			DateTime utcTimeStart = DateTime.UtcNow;
			DateTime utcTimeEnd = new DateTime(utcTimeStart.Year, utcTimeStart.Month, 1).AddMonths(1);
			TimeSpan utctimeRemaining = utcTimeEnd - utcTimeStart;
			uiTextBlockHeaderTime.Text = TextManager.Msg("LEADERBOARDS_EndsIn").Replace("<VALUE>", MenuMode_Helpers.FormatTimeShort(utctimeRemaining));
		}

		/// <summary>
		/// Called every frame, for the current page only; rewriting the countdown text each frame
		/// keeps it ticking.
		/// </summary>
		public override void Update()
		{
			base.Update();

			// Check for timer counting down
			PopulateSeasonEndTime();
		}

		// EVENT HANDLER
		private void OnClickSort(UIControl uiControl)
		{
			// Does nothing when there are one or zero leaderboards. Otherwise the index advances
			// and wraps: with three boards, index 2 becomes (2+1)%3 = 0. Clearing isPopulated
			// makes the subclass reuse or fetch data for the new name and rebuild its rows.
			if (1 < availableLeaderboards.Count)
			{
				activeLeaderboardIndex = (activeLeaderboardIndex + 1) % availableLeaderboards.Count;
				activeLeaderboardName = availableLeaderboards[activeLeaderboardIndex].lbName;
				isPopulated = false;
				Populate();
			}
		}

		/// <summary>
		/// Called from End. Clearing isPopulated forces the next visit to rebuild, clearing
		/// asyncPopulateActive stops running passes at their next check, and RemovePanels destroys
		/// the rows.
		/// </summary>
		public override void CleanUp()
		{
			base.CleanUp();
			isPopulated = false;
			asyncPopulateActive = false;
			RemovePanels();
		}

		/// <summary>
		/// Subclasses override this to clear their pooled row lists before the stack panel's
		/// children are destroyed, so no list keeps references to destroyed rows.
		/// </summary>
		protected virtual void RemovePanels()
		{
			// This method destroys any other panels
			uiStackPanel.DestroyChildElements();
		}
	};

	// MenuMode_Leaderboards.PageMyLeague
	private sealed class PageMyLeague : PageBase
	{
		// Static
		private static readonly int spacerAroundUs = 80;

		// Members
		private UIElement uiElementHeader;
		/// <summary>
		/// Widgets for five regions under the page: a header for the current league, a footer for
		/// the next league, a no-league panel for league 0, a new-league panel shown after a league
		/// change, and the scrolling entry list. Populate shows a subset of them according to the
		/// player's state.
		/// </summary>
		private UIImage uiImageActiveLeagueBadgeMajor;
		private UIImage uiImageActiveLeagueBadgeMinor;
		private UIImage uiImageActiveLeagueRewardElixir;
		private UIImage uiImageActiveLeagueRewardGold;
		private UIImage uiImageActiveLeagueRewardOil;
		private UITextBlock uiTextBlockActiveLeagueTitle;
		private UITextBlock uiTextBlockActiveLeagueRange;
		private UITextBlock uiTextBlockActiveLeagueTime;
		private UITextBlock uiTextBlockActiveLeagueRewardElixir;
		private UITextBlock uiTextBlockActiveLeagueRewardGold;
		private UITextBlock uiTextBlockActiveLeagueRewardOil;
		private UIElement uiElementNoLeague;
		private UITextBlock uiTextBlockBonus;
		private UITextBlock uiTextBlockNoLeagueGold;
		private UITextBlock uiTextBlockNoLeagueElixir;
		private UITextBlock uiTextBlockNoLeagueOil;
		private UITextBlock uiTextBlockNoLeagueRibbonTrophies1;
		private UITextBlock uiTextBlockNoLeagueRibbonTrophies2;
		private UITextBlock uiTextBlockNoLeagueRibbonTrophies3;
		private UITextBlock uiTextBlockNoLeagueRibbonTrophies4;
		private UITextBlock uiTextBlockNoLeagueRibbonTrophies5;
		private UITextBlock uiTextBlockNoLeagueRibbonTrophies6;
		private UITextBlock uiTextBlockNoLeagueRibbonTrophies7;
		private UITextBlock uiTextBlockNoLeagueRibbonTrophies8;
		private UIElement uiElementNewLeague;
		private UIImage uiImageNewLeagueBadgeMajor;
		private UIImage uiImageNewLeagueBadgeMinor;
		private UIImage uiImageNewLeagueGold;
		private UIImage uiImageNewLeagueElixir;
		private UIImage uiImageNewLeagueOil;
		private UITextBlock uiTextBlockNewLeagueState;
		private UITextBlock uiTextBlockNewLeagueLeague;
		private UITextBlock uiTextBlockNewLeagueGold;
		private UITextBlock uiTextBlockNewLeagueElixir;
		private UITextBlock uiTextBlockNewLeagueOil;
		private UIElement uiElementFooter;
		private UIImage uiImageNextLeagueBadgeMajor;
		private UIImage uiImageNextLeagueBadgeMinor;
		private UIImage uiImageNextLeagueRewardElixir;
		private UIImage uiImageNextLeagueRewardGold;
		private UIImage uiImageNextLeagueRewardOil;
		private UITextBlock uiTextBlockNextLeagueTitle;
		private UITextBlock uiTextBlockNextLeagueRewardElixir;
		private UITextBlock uiTextBlockNextLeagueRewardGold;
		private UITextBlock uiTextBlockNextLeagueRewardOil;
		private UIElement uiElementEntries;
		private UIScrollViewer uiScrollViewer;
		private UIStackPanel uiStackPanel;
		private XUIButton buttonNewLeagueAccept = new XUIButton();
		/// <summary>
		/// Rows built by the latest pass. Unlike the leaderboard pages, this page destroys and
		/// recreates every row on each pass instead of reusing them.
		/// </summary>
		private List<PlayerEntryItem> playerPanels = new List<PlayerEntryItem>();
		private bool isPopulated = false;
		private int seasonIndex = 0;
		private bool asyncPopulateActive = false;
		/// <summary>
		/// The last personal league data received. It is kept across visits until a month change or
		/// the accept button clears it, and is reused whenever LeaderboardUIManager reports that no
		/// fetch is due.
		/// </summary>
		private MetaPersonalLB personalLB;

		// Constructor/Destructor
		public PageMyLeague()
		{
		}

		// Methods
		public void Bind(MenuMode_Leaderboards parentObject, GameObject goParent)
		{
			// Called from Awake through the PageMyLeague-typed field, so this version runs. It
			// stores the parent and root via the base, then looks up each region's widgets by
			// name.
			base.Bind(parentObject, goParent);

			// Find the widgets we'll need to update
			uiElementHeader = Helper.FindInChildren<UIElement>(goParent, "Grid: Header");
			uiImageActiveLeagueBadgeMajor = Helper.FindInChildren<UIImage>(uiElementHeader, "Image: Badge Major");
			uiImageActiveLeagueBadgeMinor = Helper.FindInChildren<UIImage>(uiElementHeader, "Image: Badge Minor");
			uiImageActiveLeagueRewardElixir = Helper.FindInChildren<UIImage>(uiElementHeader, "Image: Elixir");
			uiImageActiveLeagueRewardGold = Helper.FindInChildren<UIImage>(uiElementHeader, "Image: Gold");
			uiImageActiveLeagueRewardOil = Helper.FindInChildren<UIImage>(uiElementHeader, "Image: Oil");
			uiTextBlockActiveLeagueTitle = Helper.FindInChildren<UITextBlock>(uiElementHeader, "TextBlock: Title");
			uiTextBlockActiveLeagueRange = Helper.FindInChildren<UITextBlock>(uiElementHeader, "TextBlock: Range");
			uiTextBlockActiveLeagueTime = Helper.FindInChildren<UITextBlock>(uiElementHeader, "TextBlock: Time");
			uiTextBlockActiveLeagueRewardGold = Helper.FindInChildren<UITextBlock>(uiElementHeader, "TextBlock: Gold");
			uiTextBlockActiveLeagueRewardElixir = Helper.FindInChildren<UITextBlock>(uiElementHeader, "TextBlock: Elixir");
			uiTextBlockActiveLeagueRewardOil = Helper.FindInChildren<UITextBlock>(uiElementHeader, "TextBlock: Oil");

			uiElementFooter = Helper.FindInChildren<UIElement>(goParent, "Grid: Footer");
			uiImageNextLeagueBadgeMajor = Helper.FindInChildren<UIImage>(uiElementFooter, "Image: Badge Major");
			uiImageNextLeagueBadgeMinor = Helper.FindInChildren<UIImage>(uiElementFooter, "Image: Badge Minor");
			uiImageNextLeagueRewardElixir = Helper.FindInChildren<UIImage>(uiElementFooter, "Image: Elixir");
			uiImageNextLeagueRewardGold = Helper.FindInChildren<UIImage>(uiElementFooter, "Image: Gold");
			uiImageNextLeagueRewardOil = Helper.FindInChildren<UIImage>(uiElementFooter, "Image: Oil");
			uiTextBlockNextLeagueTitle = Helper.FindInChildren<UITextBlock>(uiElementFooter, "TextBlock: Title");
			uiTextBlockNextLeagueRewardElixir = Helper.FindInChildren<UITextBlock>(uiElementFooter, "TextBlock: Elixir");
			uiTextBlockNextLeagueRewardGold = Helper.FindInChildren<UITextBlock>(uiElementFooter, "TextBlock: Gold");
			uiTextBlockNextLeagueRewardOil = Helper.FindInChildren<UITextBlock>(uiElementFooter, "TextBlock: Oil");

			uiElementEntries = Helper.FindInChildren<UIElement>(goParent, "Grid: Entries");
			uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(uiElementEntries, "ScrollViewer");
			uiStackPanel = Helper.FindInChildren<UIStackPanel>(uiElementEntries, "StackPanel");

			uiElementNoLeague = Helper.FindInChildren<UIElement>(goParent, "Grid: No League");
			uiTextBlockBonus = Helper.FindInChildren<UITextBlock>(uiElementNoLeague, "TextBlock: Bonus");
			uiTextBlockNoLeagueGold = Helper.FindInChildren<UITextBlock>(uiElementNoLeague, "TextBlock: Gold");
			uiTextBlockNoLeagueElixir = Helper.FindInChildren<UITextBlock>(uiElementNoLeague, "TextBlock: Elixir");
			uiTextBlockNoLeagueOil = Helper.FindInChildren<UITextBlock>(uiElementNoLeague, "TextBlock: Oil");
			// Each ribbon's trophies text sits inside its own numbered ribbon element, so the
			// lookup first finds the ribbon and then the text within it.
			uiTextBlockNoLeagueRibbonTrophies1 = Helper.FindInChildren<UITextBlock>(Helper.FindInChildren<UIElement>(uiElementNoLeague, "Ribbon: 1"), "TextBlock: Trophies");
			uiTextBlockNoLeagueRibbonTrophies2 = Helper.FindInChildren<UITextBlock>(Helper.FindInChildren<UIElement>(uiElementNoLeague, "Ribbon: 2"), "TextBlock: Trophies");
			uiTextBlockNoLeagueRibbonTrophies3 = Helper.FindInChildren<UITextBlock>(Helper.FindInChildren<UIElement>(uiElementNoLeague, "Ribbon: 3"), "TextBlock: Trophies");
			uiTextBlockNoLeagueRibbonTrophies4 = Helper.FindInChildren<UITextBlock>(Helper.FindInChildren<UIElement>(uiElementNoLeague, "Ribbon: 4"), "TextBlock: Trophies");
			uiTextBlockNoLeagueRibbonTrophies5 = Helper.FindInChildren<UITextBlock>(Helper.FindInChildren<UIElement>(uiElementNoLeague, "Ribbon: 5"), "TextBlock: Trophies");
			uiTextBlockNoLeagueRibbonTrophies6 = Helper.FindInChildren<UITextBlock>(Helper.FindInChildren<UIElement>(uiElementNoLeague, "Ribbon: 6"), "TextBlock: Trophies");
			uiTextBlockNoLeagueRibbonTrophies7 = Helper.FindInChildren<UITextBlock>(Helper.FindInChildren<UIElement>(uiElementNoLeague, "Ribbon: 7"), "TextBlock: Trophies");
			uiTextBlockNoLeagueRibbonTrophies8 = Helper.FindInChildren<UITextBlock>(Helper.FindInChildren<UIElement>(uiElementNoLeague, "Ribbon: 8"), "TextBlock: Trophies");

			uiElementNewLeague = Helper.FindInChildren<UIElement>(goParent, "Grid: New League");
			uiImageNewLeagueBadgeMajor = Helper.FindInChildren<UIImage>(uiElementNewLeague, "Image: Badge Major");
			uiImageNewLeagueBadgeMinor = Helper.FindInChildren<UIImage>(uiElementNewLeague, "Image: Badge Minor");
			uiImageNewLeagueGold = Helper.FindInChildren<UIImage>(uiElementNewLeague, "Image: Gold");
			uiImageNewLeagueElixir = Helper.FindInChildren<UIImage>(uiElementNewLeague, "Image: Elixir");
			uiImageNewLeagueOil = Helper.FindInChildren<UIImage>(uiElementNewLeague, "Image: Oil");
			uiTextBlockNewLeagueState = Helper.FindInChildren<UITextBlock>(uiElementNewLeague, "TextBlock: State");
			uiTextBlockNewLeagueLeague = Helper.FindInChildren<UITextBlock>(uiElementNewLeague, "TextBlock: League");
			uiTextBlockNewLeagueGold = Helper.FindInChildren<UITextBlock>(uiElementNewLeague, "TextBlock: Gold");
			uiTextBlockNewLeagueElixir = Helper.FindInChildren<UITextBlock>(uiElementNewLeague, "TextBlock: Elixir");
			uiTextBlockNewLeagueOil = Helper.FindInChildren<UITextBlock>(uiElementNewLeague, "TextBlock: Oil");

			// Bind button widgets
			buttonNewLeagueAccept.Bind(Helper.FindInChildren<UIButton>(uiElementNewLeague, "Button: OK"), OnClickNewLeagueAccept, XUIButton.StateType.AnimateBorderColours);
		}

		public override void InstallEventHandlers()
		{
			base.InstallEventHandlers();
			buttonNewLeagueAccept.InstallEventHandlers();
		}

		public override void RemoveEventHandlers()
		{
			base.RemoveEventHandlers();
			buttonNewLeagueAccept.RemoveEventHandlers();
		}

		/// <summary>
		/// All the work runs once, until isPopulated is cleared by CleanUp, by Update's month check
		/// or by the accept button. Three exclusive states are tested in order: league 0, then a
		/// pending new league, then the normal list. Each state sets the visibility of every
		/// region, so switching states leaves nothing stale on screen.
		/// </summary>
		public override void Populate()
		{
			base.Populate();

			if (!isPopulated)
			{
				isPopulated = true;
				// Recording the month lets Update detect a season change and rebuild the page.
				seasonIndex = DateTime.UtcNow.Month;

				int personalLeague = MonoSingletonAuto<ProfileManager>.Instance.PersonalLeague();
				if (personalLeague == 0)
				{
					// This frame is for new players, don't show panels
					uiElementEntries.Visibility = UIElement.VisibilityType.Hidden;
					uiElementNewLeague.Visibility = UIElement.VisibilityType.Hidden;
					uiElementHeader.Visibility = UIElement.VisibilityType.Collapsed;
					uiElementFooter.Visibility = UIElement.VisibilityType.Collapsed;

					// A fixed band of 6 with sub-index 0 supplies the league name in the bonus
					// text and the three reward figures. The eight ribbons then show the minimum
					// trophies for bands 1 to 8, each as a number followed by a plus sign.
					const int band = 6;
					LeaderboardUIManager.LeagueInfo leagueInfo = MonoSingletonAuto<LeaderboardUIManager>.Instance.GetLeagueInfo(band, 0);
					uiTextBlockBonus.Text = TextManager.Msg("LEADERBOARDS_MyLeague_NoLeague_2").Replace("<VALUE>", TextManager.Msg(string.Format("LEADERBOARDS_LeagueName_{0}", band)));
					// These do require the leagueInfo to be non-null
					uiTextBlockNoLeagueElixir.Text = MenuMode_Helpers.FormatNumber(leagueInfo.winElixer);
					uiTextBlockNoLeagueGold.Text = MenuMode_Helpers.FormatNumber(leagueInfo.winGold);
					uiTextBlockNoLeagueOil.Text = MenuMode_Helpers.FormatNumber(leagueInfo.winOil);
					// We'll fill out these 8 unconditionally regardless
					uiTextBlockNoLeagueRibbonTrophies1.Text = string.Format("{0}+", MenuMode_Helpers.FormatNumber(MonoSingletonAuto<LeaderboardUIManager>.Instance.GetLeagueInfo(1, 0).min));
					uiTextBlockNoLeagueRibbonTrophies2.Text = string.Format("{0}+", MenuMode_Helpers.FormatNumber(MonoSingletonAuto<LeaderboardUIManager>.Instance.GetLeagueInfo(2, 0).min));
					uiTextBlockNoLeagueRibbonTrophies3.Text = string.Format("{0}+", MenuMode_Helpers.FormatNumber(MonoSingletonAuto<LeaderboardUIManager>.Instance.GetLeagueInfo(3, 0).min));
					uiTextBlockNoLeagueRibbonTrophies4.Text = string.Format("{0}+", MenuMode_Helpers.FormatNumber(MonoSingletonAuto<LeaderboardUIManager>.Instance.GetLeagueInfo(4, 0).min));
					uiTextBlockNoLeagueRibbonTrophies5.Text = string.Format("{0}+", MenuMode_Helpers.FormatNumber(MonoSingletonAuto<LeaderboardUIManager>.Instance.GetLeagueInfo(5, 0).min));
					uiTextBlockNoLeagueRibbonTrophies6.Text = string.Format("{0}+", MenuMode_Helpers.FormatNumber(MonoSingletonAuto<LeaderboardUIManager>.Instance.GetLeagueInfo(6, 0).min));
					uiTextBlockNoLeagueRibbonTrophies7.Text = string.Format("{0}+", MenuMode_Helpers.FormatNumber(MonoSingletonAuto<LeaderboardUIManager>.Instance.GetLeagueInfo(7, 0).min));
					uiTextBlockNoLeagueRibbonTrophies8.Text = string.Format("{0}+", MenuMode_Helpers.FormatNumber(MonoSingletonAuto<LeaderboardUIManager>.Instance.GetLeagueInfo(8, 0).min));
					uiElementNoLeague.Visibility = UIElement.VisibilityType.Visible;

					// Remove player panels for a new player
					RemovePanels();
				}
				else if (NotifyIcon_Leaderboards.GetHasNewLeague())
				{
					// This frame is for a new league, don't show panels
					uiElementEntries.Visibility = UIElement.VisibilityType.Hidden;
					uiElementNoLeague.Visibility = UIElement.VisibilityType.Hidden;
					uiElementHeader.Visibility = UIElement.VisibilityType.Collapsed;
					uiElementFooter.Visibility = UIElement.VisibilityType.Collapsed;

					// The badge and title use the league index split into band and sub-league. If
					// no info exists for the index, the badge, texts and rewards keep whatever
					// they last showed, and the panel still appears.
					LeaderboardUIManager.LeagueInfo leagueInfo = MonoSingletonAuto<LeaderboardUIManager>.Instance.GetLeagueInfo(personalLeague);
					if (leagueInfo != null)
					{
						// Populate specific info for the league
						int band;
						int sub;
						MenuMode_Helpers.DecomposeLeagueIndex(personalLeague, out band, out sub);
						string leagueSpriteInner;
						string leagueSpriteOuter;
						MenuMode_Helpers.GetLeagueIconsFromIndex(personalLeague, out leagueSpriteInner, out leagueSpriteOuter);
						uiImageNewLeagueBadgeMajor.AtlasSprite = leagueSpriteInner;
						uiImageNewLeagueBadgeMinor.AtlasSprite = leagueSpriteOuter;
						// Promotion means the league last seen is lower than the current one; an
						// equal or higher last-seen value shows the demoted text.
						bool isPromoted = (NotifyIcon_Leaderboards.GetLastSeenLeague() < personalLeague);
						uiTextBlockNewLeagueState.Text = TextManager.Msg((isPromoted) ? "LEADERBOARDS_MyLeague_New_Promoted" : "LEADERBOARDS_MyLeague_New_Demoted");
						uiTextBlockNewLeagueLeague.Text = MonoSingletonAuto<LeaderboardUIManager>.Instance.GetLeagueName(band, sub, TextManager.Msg("LEADERBOARDS_MyLeague_New_League"));

						// Rewards
						uiImageNewLeagueElixir.Visibility = ((leagueInfo.winElixer > 0) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
						uiTextBlockNewLeagueElixir.Text = (leagueInfo.winElixer > 0) ? MenuMode_Helpers.FormatNumber(leagueInfo.winElixer) : string.Empty;
						uiImageNewLeagueGold.Visibility = ((leagueInfo.winGold > 0) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
						uiTextBlockNewLeagueGold.Text = (leagueInfo.winGold > 0) ? MenuMode_Helpers.FormatNumber(leagueInfo.winGold) : string.Empty;
						uiImageNewLeagueOil.Visibility = ((leagueInfo.winOil > 0) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
						uiTextBlockNewLeagueOil.Text = (leagueInfo.winOil > 0) ? MenuMode_Helpers.FormatNumber(leagueInfo.winOil) : string.Empty;
					}

					// Always show these widgets
					uiElementNewLeague.Visibility = UIElement.VisibilityType.Visible;
				}
				else
				{
					// Normal state: the list is visible, and the header and footer each appear
					// only when league info exists for their index.
					uiElementEntries.Visibility = UIElement.VisibilityType.Visible;
					uiElementNewLeague.Visibility = UIElement.VisibilityType.Hidden;
					uiElementNoLeague.Visibility = UIElement.VisibilityType.Hidden;

					// Populate Header Content
					LeaderboardUIManager.LeagueInfo leagueInfo = MonoSingletonAuto<LeaderboardUIManager>.Instance.GetLeagueInfo(personalLeague);
					if (leagueInfo != null)
					{
						int band;
						int sub;
						MenuMode_Helpers.DecomposeLeagueIndex(personalLeague, out band, out sub);
						string leagueSpriteInner;
						string leagueSpriteOuter;
						MenuMode_Helpers.GetLeagueIconsFromIndex(personalLeague, out leagueSpriteInner, out leagueSpriteOuter);
						uiImageActiveLeagueBadgeMajor.AtlasSprite = leagueSpriteInner;
						uiImageActiveLeagueBadgeMinor.AtlasSprite = leagueSpriteOuter;
						uiTextBlockActiveLeagueTitle.Text = MonoSingletonAuto<LeaderboardUIManager>.Instance.GetLeagueName(band, sub, TextManager.Msg("LEADERBOARDS_MyLeague_ActiveLeagueTitle"));
						// The range text joins the league's minimum and maximum trophies as 'min -
						// max'.
						uiTextBlockActiveLeagueRange.Text = string.Format("{0} - {1}", MenuMode_Helpers.FormatNumber(leagueInfo.min), MenuMode_Helpers.FormatNumber(leagueInfo.max));
						uiImageActiveLeagueRewardElixir.Visibility = ((leagueInfo.winElixer > 0) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
						uiTextBlockActiveLeagueRewardElixir.Text = (leagueInfo.winElixer > 0) ? MenuMode_Helpers.FormatNumber(leagueInfo.winElixer) : string.Empty;
						uiTextBlockActiveLeagueRewardElixir.Visibility = ((leagueInfo.winElixer > 0) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
						uiImageActiveLeagueRewardGold.Visibility = ((leagueInfo.winGold > 0) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
						uiTextBlockActiveLeagueRewardGold.Text = (leagueInfo.winGold > 0) ? MenuMode_Helpers.FormatNumber(leagueInfo.winGold) : string.Empty;
						uiTextBlockActiveLeagueRewardGold.Visibility = ((leagueInfo.winGold > 0) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
						uiImageActiveLeagueRewardOil.Visibility = ((leagueInfo.winOil > 0) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
						uiTextBlockActiveLeagueRewardOil.Text = (leagueInfo.winOil > 0) ? MenuMode_Helpers.FormatNumber(leagueInfo.winOil) : string.Empty;
						uiTextBlockActiveLeagueRewardOil.Visibility = ((leagueInfo.winOil > 0) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
						PopulateSeasonEndTime();
						uiElementHeader.Visibility = UIElement.VisibilityType.Visible;
					}
					else
					{
						uiElementHeader.Visibility = UIElement.VisibilityType.Collapsed;
					}

					// Populate Footer Content
					leagueInfo = MonoSingletonAuto<LeaderboardUIManager>.Instance.GetLeagueInfo(personalLeague + 1);
					if (leagueInfo != null)
					{
						int band;
						int sub;
						MenuMode_Helpers.DecomposeLeagueIndex(personalLeague + 1, out band, out sub);
						string leagueSpriteInner;
						string leagueSpriteOuter;
						MenuMode_Helpers.GetLeagueIconsFromIndex(personalLeague + 1, out leagueSpriteInner, out leagueSpriteOuter);
						uiImageNextLeagueBadgeMajor.AtlasSprite = leagueSpriteInner;
						uiImageNextLeagueBadgeMinor.AtlasSprite = leagueSpriteOuter;
						uiTextBlockNextLeagueTitle.Text = MonoSingletonAuto<LeaderboardUIManager>.Instance.GetLeagueName(band, sub, TextManager.Msg("LEADERBOARDS_MyLeague_NextLeagueTitle"));
						uiImageNextLeagueRewardElixir.Visibility = ((leagueInfo.winElixer > 0) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
						uiTextBlockNextLeagueRewardElixir.Text = (leagueInfo.winElixer > 0) ? MenuMode_Helpers.FormatNumber(leagueInfo.winElixer) : string.Empty;
						uiImageNextLeagueRewardGold.Visibility = ((leagueInfo.winGold > 0) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
						uiTextBlockNextLeagueRewardGold.Text = (leagueInfo.winGold > 0) ? MenuMode_Helpers.FormatNumber(leagueInfo.winGold) : string.Empty;
						uiImageNextLeagueRewardOil.Visibility = ((leagueInfo.winOil > 0) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
						uiTextBlockNextLeagueRewardOil.Text = (leagueInfo.winOil > 0) ? MenuMode_Helpers.FormatNumber(leagueInfo.winOil) : string.Empty;
						uiElementFooter.Visibility = UIElement.VisibilityType.Visible;
					}
					else
					{
						uiElementFooter.Visibility = UIElement.VisibilityType.Collapsed;
					}

					// Fetches when nothing is cached or LeaderboardUIManager says a fetch is due.
					// On success, the data is stored and the fetch recorded only if LBPersonal is
					// non-null, but the row pass starts either way and draws from whatever
					// personalLB then holds. On error, no rows are built.
					if (personalLB == null
						|| MonoSingletonAuto<LeaderboardUIManager>.Instance.GetDoLeagueFetch())
					{
						MonoSingletonAuto<ProfileManager>.Instance.RequestPersonalLeague((errorOccurred) =>
						{
							if (!errorOccurred)
							{
								if (MonoSingletonAuto<ProfileManager>.Instance.LBPersonal != null)
								{
									personalLB = MonoSingletonAuto<ProfileManager>.Instance.LBPersonal;
									MonoSingletonAuto<LeaderboardUIManager>.Instance.RecordLeagueFetch();
								}
								MonoSingleton<MenuController>.Instance.StartCoroutine(Populate_Async());
							}
							else
							{
								// Process error
								ServerErrorHandler.ProcessServerError();
							}
						});
					}
					else
					{
						MonoSingleton<MenuController>.Instance.StartCoroutine(Populate_Async());
					}
				}
			}
		}

		/// <summary>
		/// Same end-of-month calculation as the leaderboard pages, but it writes into this page's
		/// header time text using its own localized template.
		/// </summary>
		private void PopulateSeasonEndTime()
		{
			DateTime utcTimeStart = DateTime.UtcNow;
			DateTime utcTimeEnd = new DateTime(utcTimeStart.Year, utcTimeStart.Month, 1).AddMonths(1);
			TimeSpan utctimeRemaining = utcTimeEnd - utcTimeStart;
			uiTextBlockActiveLeagueTime.Text = TextManager.Msg("LEADERBOARDS_SeasonEndsIn").Replace("<VALUE>", MenuMode_Helpers.FormatTimeShort(utctimeRemaining));
		}

		/// <summary>
		/// Wraps the row pass so that asyncPopulateActive is true while it runs and false once it
		/// finishes. Update and the accept button clear the flag early so a running pass stops at
		/// its next check.
		/// </summary>
		private IEnumerator Populate_Async()
		{
			asyncPopulateActive = true;
			yield return MonoSingleton<MenuController>.Instance.StartCoroutine(PopulateWithPanels_Async());
			asyncPopulateActive = false;
		}

		/// <summary>
		/// Rebuilds the list from personalLB, one row per frame. When OurPosition is 0 or more, no
		/// separate row is made for the local player. When it is negative, one own row is inserted
		/// before the first TopN entry with fewer trophies, or appended after TopN if no entry has
		/// fewer.
		/// </summary>
		private IEnumerator PopulateWithPanels_Async()
		{
			// This method destroys any lingering panels
			RemovePanels();

			// Populate new panels
			MetaPersonalLB lbData = personalLB;
			// lbData is a local reference, so clearing personalLB during a pass does not change
			// the data this pass is drawing from.
			if (lbData != null)
			{
				// Determine content to show, trophies, xp, etc...
				MenuMode_Leaderboards.PageBase.EntryItemBase.Content panelContentToShow = EntryItemBase.Content.Trophies;

				// 'playerInLeaderboard' is used to determine whether the local player already has a panel
				bool playerInLeaderboard = (lbData.OurPosition >= 0);
				// Live trophies decide where an unranked local player is inserted.
				int playerTrophies = MonoSingletonAuto<ProfileManager>.Instance.Trophies();

				// Top N
				if (lbData.TopN != null)
				{
					// visiblePosition numbers rows as they are drawn, so an inserted own row
					// shifts every later entry down by one.
					int visiblePosition = 1;

					// Create entry panels
					for (int position = 0; position < lbData.TopN.Count(); position++)
					{
						if (!asyncPopulateActive)
						{
							yield break;
						}

						MetaPersonalLBSlot playerData = lbData.TopN[position];
						PlayerEntryItem panel = null;

						// If the local player needs to be inserted into the list, do it here
						if (!playerInLeaderboard && playerTrophies > playerData.Trophies)
						{
							// Example: TopN trophies are 500, 400 and 300, and the player has 450
							// with OurPosition -1. The first slot is not beaten, so 500 is row 1;
							// at 400 the player is inserted as row 2, 400 becomes row 3 and 300
							// row 4. Because the test is strictly greater, a tie places the player
							// after the tied entry.
							panel = PlayerEntryItem.CreateAndBind(uiStackPanel);
							panel.PopulateForPlayer(visiblePosition, panelContentToShow, false);
							panel.SetSpaceAbove(0);
							visiblePosition++;

							// Cache as a panel
							playerPanels.Add(panel);
							playerInLeaderboard = true;
						}

						// Create panel
						panel = PlayerEntryItem.CreateAndBind(uiStackPanel);
						panel.Populate(playerData, visiblePosition, panelContentToShow, false);
						panel.SetSpaceAbove(0);
						visiblePosition++;

						// Cache as a panel
						playerPanels.Add(panel);

						// Wait for complete paint
						yield return Core.WaitForEndOfFrame;
					}

					// We have a visible set below the fold, and wish to populate with it
					if (lbData.AroundUs != null && lbData.OurPosition >= lbData.TopN.Count())
					{
						// Create entry panels
						for (int position = 0; position < lbData.AroundUs.Count(); position++)
						{
							// The flag is checked before each row, so clearing it ends the pass
							// before the next row is created.
							if (!asyncPopulateActive)
							{
								yield break;
							}

							MetaPersonalLBSlot playerData = lbData.AroundUs[position];

							// Create panel
							var panel = PlayerEntryItem.CreateAndBind(uiStackPanel);
							// AroundUs is drawn only when OurPosition is at least the TopN count.
							// Labels start one before OurPosition: with OurPosition 150 the rows
							// read 149, 150, 151 and so on. Only the first of these rows gets the
							// 80-unit gap above it.
							panel.Populate(playerData, lbData.OurPosition + position - 1, panelContentToShow, false);
							panel.SetSpaceAbove((position == 0) ? spacerAroundUs : 0);

							// Cache as a panel
							playerPanels.Add(panel);

							// Wait for complete paint
							yield return Core.WaitForEndOfFrame;
						}
					}
				}

				// If the player wasn't visible in the TopN or AroundUs rows, force them in
				if (!playerInLeaderboard)
				{
					// Create panel
					int pos = (lbData.TopN != null) ? lbData.TopN.Length + 1 : 1;
					var panel = PlayerEntryItem.CreateAndBind(uiStackPanel);
					panel.PopulateForPlayer(pos, panelContentToShow, false);
					panel.SetSpaceAbove(0);

					// Cache as a panel
					playerPanels.Add(panel);

					// Wait for complete paint
					yield return Core.WaitForEndOfFrame;
				}
			}
		}

		/// <summary>
		/// Every frame the countdown is refreshed. When the UTC month differs from the one recorded
		/// in Populate, cached data is dropped and the page rebuilds, so the new season's league is
		/// fetched.
		/// </summary>
		public override void Update()
		{
			base.Update();

			PopulateSeasonEndTime();
			if (seasonIndex != DateTime.UtcNow.Month)
			{
				asyncPopulateActive = false;
				personalLB = null;
				isPopulated = false;
				Populate();
			}
		}

		/// <summary>
		/// Stops running passes and destroys the rows. personalLB is kept, so the next visit may
		/// reuse it unless a fetch is due.
		/// </summary>
		public override void CleanUp()
		{
			base.CleanUp();
			isPopulated = false;
			asyncPopulateActive = false;
			RemovePanels();
		}

		// This method destroys any other panels
		private void RemovePanels()
		{
			// The list is cleared before the children are destroyed, so it never holds rows whose
			// objects are gone.
			playerPanels.Clear();
			uiStackPanel.DestroyChildElements();
		}

		// EVENT HANDLER
		private void OnClickNewLeagueAccept(UIControl uiControl)
		{
			// NotifyIcon_Leaderboards.Sync runs first; then cached data is dropped and Populate
			// runs again from scratch, choosing its state afresh.
			NotifyIcon_Leaderboards.Sync();
			asyncPopulateActive = false;
			personalLB = null;
			isPopulated = false;
			Populate();
		}
	};

	// MenuMode_Leaderboards.PageTopCartels
	private sealed class PageTopCartels : PageLeaderboardBase
	{
		// Members
		private Dictionary<string, MetaCartelLB> lbDataLookup = new Dictionary<string, MetaCartelLB>();
		/// <summary>
		/// Pool of cartel rows in stack-panel order. A pass overwrites rows by index, creates new
		/// ones only past the end, and trims the surplus when it finishes. lbDataLookup caches the
		/// last response per board name, so switching back to a board refetches only when
		/// LeaderboardUIManager says a fetch is due.
		/// </summary>
		private List<CartelEntryItem> panels = new List<CartelEntryItem>();

		// Constructor/Destructor
		public PageTopCartels()
		{
		}

		// Methods
		public override void Populate()
		{
			// The base runs first to set activeLeaderboardContent and the header before any rows
			// are built.
			base.Populate();

			if (!isPopulated)
			{
				isPopulated = true;

				// Only the cartel trophy board shows rewards. The number of reward entries and the
				// configured player count fill the description, and the first three reward strings
				// fill the details, so the rewards array needs at least three entries here.
				if (activeLeaderboardName == "TR")
				{
					int brCount = MetaConstsManager.metaConsts.leaderboardsCartelTrophyRewards.Length;
					int brNumber = MetaConstsManager.metaConsts.leaderboardsCartelTrophyNumber;
					PopulateDetailsForRewards(brCount, brNumber, MetaConstsManager.metaConsts.leaderboardsCartelTrophyRewards[0], MetaConstsManager.metaConsts.leaderboardsCartelTrophyRewards[1], MetaConstsManager.metaConsts.leaderboardsCartelTrophyRewards[2]);
				}
				else
				{
					HideDetails();
				}

				MetaCartelLB lbData;
				if (!lbDataLookup.TryGetValue(activeLeaderboardName, out lbData))
				{
					lbData = null;
				}

				// The second argument is true here and false on the player page, both for this due
				// check and for RecordLeaderboardFetch.
				if (lbData == null || MonoSingletonAuto<LeaderboardUIManager>.Instance.GetDoLeaderboardFetch(activeLeaderboardName, true))
				{
					// Download updated leaderboard from server
					UIHelper.ShowServerWaitDialog(-1f);
					MonoSingletonAuto<ProfileManager>.Instance.RequestCartelLB(activeLeaderboardName, (errorOccurred) =>
					{
						UIHelper.DismissServerWaitDialog();

						if (!errorOccurred)
						{
							if (MonoSingletonAuto<ProfileManager>.Instance.LBCartel != null)
							{
								lbDataLookup[activeLeaderboardName] = MonoSingletonAuto<ProfileManager>.Instance.LBCartel;
								MonoSingletonAuto<LeaderboardUIManager>.Instance.RecordLeaderboardFetch(activeLeaderboardName, true);
							}
							MonoSingleton<MenuController>.Instance.StartCoroutine(Populate_Async());
						}
						else
						{
							// Process error
							ServerErrorHandler.ProcessServerError();
						}
					});
				}
				else
				{
					MonoSingleton<MenuController>.Instance.StartCoroutine(Populate_Async());
				}
			}
		}

		/// <summary>
		/// Each pass takes a new generation number. When a pass ends, it clears asyncPopulateActive
		/// only if no newer pass has started, because clearing it then would stop the newer pass.
		/// Example: pass 3 is running when a sort starts pass 4; pass 3 exits at its next check
		/// and, seeing generation 4, leaves the flag set.
		/// </summary>
		private IEnumerator Populate_Async()
		{
			asyncPopulateActive = true;
			int generation = ++populateGeneration;
			yield return MonoSingleton<MenuController>.Instance.StartCoroutine(PopulateWithPanels_Async());
			if (generation == populateGeneration)
			{
				asyncPopulateActive = false;
			}
		}

		/// <summary>
		/// The inner pass reads the generation the wrapper has just set, because StartCoroutine
		/// runs it synchronously up to its first yield.
		/// </summary>
		private IEnumerator PopulateWithPanels_Async()
		{
			// Get parameters as per scenario, populate panels
			int generation = populateGeneration;
			int panelIndex = 0;
			MetaCartelLB lbData = null;
			if (lbDataLookup.TryGetValue(activeLeaderboardName, out lbData)
				&& lbData != null
				&& lbData.TopN != null)
			{
				// Create entry panels
				for (int position = 0; position < lbData.TopN.Count(); position++)
				{
					// Checked before each row, so a stale pass stops between rows rather than
					// halfway through one.
					if (!asyncPopulateActive || generation != populateGeneration)
					{
						yield break;
					}

					MetaCartelLBSlot playerData = lbData.TopN[position];

					// Create panel, allowing for re-use
					CartelEntryItem panel = null;
					bool waitForFrameEnd = false;
					// Reused rows are repopulated without waiting; only newly created rows wait
					// for the end of the frame. A refresh over an existing list therefore
					// completes in one frame, while a first build is spread across frames.
					if (panelIndex < panels.Count)
					{
						panel = panels[panelIndex];
					}
					else
					{
						panel = CartelEntryItem.CreateAndBind(uiStackPanel);
						panels.Add(panel);
						waitForFrameEnd = true;
					}
					panelIndex++;
					// Cartel ranks come straight from the slot index, so position 0 shows as '1.'.
					// Cartel rows always show their avatars.
					panel.Populate(playerData, position + 1, activeLeaderboardContent, true);
					panel.SetSpaceAbove(0);

					// Wait for complete paint
					if (waitForFrameEnd)
					{
						yield return Core.WaitForEndOfFrame;
					}
				}

				// If the local player wasn't in the TopN list, show it under the fold
				if (lbData.AroundUs != null && lbData.OurPosition >= lbData.TopN.Count())
				{
					// Create entry panels
					for (int position = 0; position < lbData.AroundUs.Count(); position++)
					{
						if (!asyncPopulateActive || generation != populateGeneration)
						{
							yield break;
						}

						MetaCartelLBSlot playerData = lbData.AroundUs[position];

						// Create panel
						CartelEntryItem panel = null;
						bool waitForFrameEnd = false;
						if (panelIndex < panels.Count)
						{
							panel = panels[panelIndex];
						}
						else
						{
							panel = CartelEntryItem.CreateAndBind(uiStackPanel);
							panels.Add(panel);
							waitForFrameEnd = true;
						}
						panelIndex++;
						// Same labelling as the personal page: with OurPosition 150 the rows read
						// 149, 150, 151 and so on, and the first row below the top list carries
						// the 80-unit gap.
						panel.Populate(playerData, lbData.OurPosition + position - 1, activeLeaderboardContent, true);
						panel.SetSpaceAbove((position == 0) ? spacerAroundUs : 0);

						// Wait for complete paint
						if (waitForFrameEnd)
						{
							yield return Core.WaitForEndOfFrame;
						}
					}
				}
			}

			// Remove any excess entities
			if (panelIndex < panels.Count)
			{
				// Rows beyond those used are removed from the stack panel and dropped from the
				// pool. For example, 50 pooled rows and a new list of 30 removes rows 30 to 49. A
				// pass that stops early returns before reaching this, leaving its rows for the
				// newer pass to reuse.
				for (int i = panelIndex; i < panels.Count; i++)
				{
					uiStackPanel.RemoveChild(panels[i].GetUIElement());
				}
				panels.RemoveRange(panelIndex, panels.Count - panelIndex);
			}
		}

		/// <summary>
		/// On a month change, cached boards for every name are dropped, not only the active one,
		/// and the page rebuilds.
		/// </summary>
		public override void Update()
		{
			base.Update();

			if (seasonIndex != DateTime.UtcNow.Month)
			{
				asyncPopulateActive = false;
				lbDataLookup.Clear();
				isPopulated = false;
				Populate();
			}
		}

		// This method destroys any other panels
		protected override void RemovePanels()
		{
			// The pool is cleared before the base destroys the children.
			panels.Clear();
			base.RemovePanels();
		}
	};

	// MenuMode_Leaderboards.PageTopPlayers
	private sealed class PageTopPlayers : PageLeaderboardBase
	{
		// Members
		private Dictionary<string, MetaPersonalLB> lbDataLookup = new Dictionary<string, MetaPersonalLB>();
		/// <summary>
		/// Per-name cache and row pool, used the same way as on the cartel page.
		/// </summary>
		private List<PlayerEntryItem> panels = new List<PlayerEntryItem>();

		// Constructor/Destructor
		public PageTopPlayers()
		{
		}

		// Methods
		public override void Populate()
		{
			base.Populate();

			if (!isPopulated)
			{
				isPopulated = true;
				// Player boards never show the details grid.
				HideDetails();

				MetaPersonalLB lbData;
				if (!lbDataLookup.TryGetValue(activeLeaderboardName, out lbData))
				{
					lbData = null;
				}

				// Same fetch-or-reuse flow as the cartel page, using RequestPersonalLB and false
				// as the board-kind argument.
				if (lbData == null || MonoSingletonAuto<LeaderboardUIManager>.Instance.GetDoLeaderboardFetch(activeLeaderboardName, false))
				{
					// Download updated leaderboard from server
					UIHelper.ShowServerWaitDialog(-1f);
					MonoSingletonAuto<ProfileManager>.Instance.RequestPersonalLB(activeLeaderboardName, (errorOccurred) =>
					{
						UIHelper.DismissServerWaitDialog();

						if (!errorOccurred)
						{
							if (MonoSingletonAuto<ProfileManager>.Instance.LBPersonal != null)
							{
								lbDataLookup[activeLeaderboardName] = MonoSingletonAuto<ProfileManager>.Instance.LBPersonal;
								MonoSingletonAuto<LeaderboardUIManager>.Instance.RecordLeaderboardFetch(activeLeaderboardName, false);
							}
							MonoSingleton<MenuController>.Instance.StartCoroutine(Populate_Async());
						}
						else
						{
							// Process error
							ServerErrorHandler.ProcessServerError();
						}
					});
				}
				else
				{
					MonoSingleton<MenuController>.Instance.StartCoroutine(Populate_Async());
				}
			}
		}

		/// <summary>
		/// Same generation scheme as the cartel page: only the newest pass may clear
		/// asyncPopulateActive.
		/// </summary>
		private IEnumerator Populate_Async()
		{
			asyncPopulateActive = true;
			int generation = ++populateGeneration;
			yield return MonoSingleton<MenuController>.Instance.StartCoroutine(PopulateWithPanels_Async());
			if (generation == populateGeneration)
			{
				asyncPopulateActive = false;
			}
		}

		private IEnumerator PopulateWithPanels_Async()
		{
			// Get parameters as per scenario, populate panels
			int generation = populateGeneration;
			int panelIndex = 0;
			MetaPersonalLB lbData = null;
			if (lbDataLookup.TryGetValue(activeLeaderboardName, out lbData)
				&& lbData != null
				&& lbData.TopN != null)
			{
				// Create entry panels
				int position = 1;
				// Unlike on the cartel page, rank labels count only rows that pass the visibility
				// level, so hidden players leave no gap: if the second entry is below the level,
				// the third entry is labelled 2.
				for (int index = 0; index < lbData.TopN.Count(); index++)
				{
					if (!asyncPopulateActive || generation != populateGeneration)
					{
						yield break;
					}

					MetaPersonalLBSlot playerData = lbData.TopN[index];

					// The level is derived from the slot's total XP and compared with
					// leaderboardsMinPlayerVisibilityLevel. Rows below it are skipped without
					// consuming a pooled row.
					int playerLevel = MenuMode_Helpers.GetXPProgressAsLevel(playerData.XP);
					if (playerLevel >= MetaConstsManager.metaConsts.leaderboardsMinPlayerVisibilityLevel)
					{
						// Create panel, allowing for re-use
						PlayerEntryItem panel = null;
						bool waitForFrameEnd = false;
						if (panelIndex < panels.Count)
						{
							panel = panels[panelIndex];
						}
						else
						{
							panel = PlayerEntryItem.CreateAndBind(uiStackPanel);
							panels.Add(panel);
							waitForFrameEnd = true;
						}
						panelIndex++;
						panel.Populate(playerData, position, activeLeaderboardContent, true);
						panel.SetSpaceAbove(0);
						position++;

						// Wait for complete paint
						if (waitForFrameEnd)
						{
							yield return Core.WaitForEndOfFrame;
						}
					}
				}

				// If the local player wasn't in the TopN list, show it under the fold
				if (lbData.AroundUs != null && lbData.OurPosition >= lbData.TopN.Count())
				{
					// Numbering resumes at OurPosition - 1 and again advances only on shown rows.
					// The spacer goes on index 0, so if that slot is filtered out, no AroundUs row
					// gets the gap.
					position = lbData.OurPosition - 1;
					for (int index = 0; index < lbData.AroundUs.Count(); index++)
					{
						if (!asyncPopulateActive || generation != populateGeneration)
						{
							yield break;
						}

						MetaPersonalLBSlot playerData = lbData.AroundUs[index];

						int playerLevel = MenuMode_Helpers.GetXPProgressAsLevel(playerData.XP);
						if (playerLevel >= MetaConstsManager.metaConsts.leaderboardsMinPlayerVisibilityLevel)
						{
							// Create panel
							PlayerEntryItem panel = null;
							bool waitForFrameEnd = false;
							if (panelIndex < panels.Count)
							{
								panel = panels[panelIndex];
							}
							else
							{
								panel = PlayerEntryItem.CreateAndBind(uiStackPanel);
								panels.Add(panel);
								waitForFrameEnd = true;
							}
							panelIndex++;
							panel.Populate(playerData, position, activeLeaderboardContent, true);
							panel.SetSpaceAbove((index == 0) ? spacerAroundUs : 0);
							position++;

							// Wait for complete paint
							if (waitForFrameEnd)
							{
								yield return Core.WaitForEndOfFrame;
							}
						}
					}
				}
			}

			// Remove any excess entities
			if (panelIndex < panels.Count)
			{
				for (int i = panelIndex; i < panels.Count; i++)
				{
					uiStackPanel.RemoveChild(panels[i].GetUIElement());
				}
				// Same trimming as on the cartel page. Filtered rows make panelIndex smaller than
				// the slot count, so more pooled rows may be removed.
				panels.RemoveRange(panelIndex, panels.Count - panelIndex);
			}
		}

		public override void Update()
		{
			base.Update();

			if (seasonIndex != DateTime.UtcNow.Month)
			{
				asyncPopulateActive = false;
				lbDataLookup.Clear();
				isPopulated = false;
				Populate();
			}
		}

		// This method destroys any other panels
		protected override void RemovePanels()
		{
			panels.Clear();
			base.RemovePanels();
		}
	};

	// MenuMode_Leaderboards.PageHallOfFame
	private sealed class PageHallOfFame : PageBase
	{
		// Members
		private UIStackPanel uiStackPanel;
		/// <summary>
		/// Set on the first Populate so the content list is built once per visit; CleanUp clears it
		/// after destroying the rows.
		/// </summary>
		private bool populated = false;

		// Constructor/Destructor
		public PageHallOfFame()
		{
		}

		// Methods
		public override void Bind(MenuMode_Leaderboards parentObject, GameObject goParent)
		{
			base.Bind(parentObject, goParent);

			// Bind list widgets
			uiStackPanel = Helper.FindInChildren<UIStackPanel>(goParent, "StackPanel");
		}

		/// <summary>
		/// Parses a hex number and takes its lowest three bytes as red, green and blue, keeping
		/// alpha from the fallback. Example: 'FF8000' gives r 1, g 128/255 (about 0.502) and b 0;
		/// higher digits are ignored, so '12FF8000' gives the same colour. Text that Parse rejects
		/// returns the fallback unchanged, since the exception comes before any channel is written.
		/// </summary>
		private Color ExtractRGB(string cString, Color fallback)
		{
			Color color = fallback;
			try
			{
				UInt32 integer = UInt32.Parse(cString, System.Globalization.NumberStyles.HexNumber);
				color.r = ((integer >> 16) & 0xff) / 255.0f;
				color.g = ((integer >> 8) & 0xff) / 255.0f;
				color.b = ((integer >> 0) & 0xff) / 255.0f;
			}
			catch
			{
			}
			return color;
		}

		public override void Populate()
		{
			base.Populate();

			if (!populated)
			{
				populated = true;

				// Content order comes straight from the configuration list, so headings and
				// entries appear in the order they are listed.
				var rows = MetaConstsManager.metaConsts.leaderboardsHOF_Content;
				foreach (string row in rows)
				{
					// Each row looks like this...
					// E:1000 for entry with index 1000
					// H:1000 for header with index 1000

					var columns = row.Split(new char[] { ':' });
					// A row needs at least one colon and a one-character type, or it is skipped.
					// Any parts after the second colon-separated part are ignored.
					if (1 < columns.Length && 1 == columns[0].Length)
					{
						if (columns[0] == "E")
						{
							try
							{
								// A non-numeric index makes Convert.ToInt32 throw, and the catch
								// skips only that row.
								int index = Convert.ToInt32(columns[1]);

								string titleId = string.Format("LEADERBOARDS_HallOfFrame_Title_{0}", index);
								string contentId = string.Format("LEADERBOARDS_HallOfFrame_Content_{0}", index);
								// An entry is created only when both its title key and its content
								// key exist in TextManager, so a configured row without matching
								// text adds nothing.
								if (TextManager.GetHasMessage(titleId)
									&& TextManager.GetHasMessage(contentId))
								{
									// Create panel
									GameObject go = UnityEngine.Object.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabLeaderboardHallOfFameItem);
									if (go != null)
									{
										// Title
										var uiTextBlockTitle = Helper.FindInChildren<UITextBlock>(go, "TextBlock: Title");
										uiTextBlockTitle.Text = TextManager.Msg(titleId);

										// Content
										var uiSystemTextContent = Helper.FindInChildren<UISystemText>(go, "SystemText: Content");
										uiSystemTextContent.Text = TextManager.Msg(contentId);

										// Add
										uiStackPanel.AddChild(go.GetComponent<UIElement>());
									}
								}
							}
							catch
							{
							}
						}
						else if (columns[0] == "H")
						{
							try
							{
								int index = Convert.ToInt32(columns[1]);

								string titleId = string.Format("LEADERBOARDS_HallOfFame_Heading_{0}", index);
								// A heading needs only its title key. It uses a separate prefab,
								// whose text block is found by the plain name 'TextBlock'.
								if (TextManager.GetHasMessage(titleId))
								{
									// Create panel
									GameObject go = UnityEngine.Object.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabLeaderboardHallOfFameHeading);
									if (go != null)
									{
										// Title
										var uiTextBlockTitle = Helper.FindInChildren<UITextBlock>(go, "TextBlock");
										uiTextBlockTitle.Text = TextManager.Msg(titleId);

										// Add
										uiStackPanel.AddChild(go.GetComponent<UIElement>());
									}
								}
							}
							catch
							{
							}
						}
					}
				}

				// Some sizing issue annoyingly
				uiStackPanel.InvalidateRecursive(UIElement.InvalidateFlags.Measurment, false);
			}
		}

		/// <summary>
		/// Rows are destroyed and the flag is reset, so the next visit rebuilds from the current
		/// configuration and text.
		/// </summary>
		public override void CleanUp()
		{
			base.CleanUp();
			RemovePanels();
			populated = false;
		}

		// This method destroys any other panels
		private void RemovePanels()
		{
			uiStackPanel.DestroyChildElements();
		}
	};

	// MenuMode_Leaderboards
	XUITabBar tabBar = new XUITabBar();
	/// <summary>
	/// currentPage follows the last tab click and decides which page Update drives.
	/// </summary>
	Page currentPage = Page.None;
	PageMyLeague pageMyLeague = new PageMyLeague();
	PageTopCartels pageTopCartels = new PageTopCartels();
	PageTopPlayers pageTopPlayers = new PageTopPlayers();
	PageHallOfFame pageHallOfFame = new PageHallOfFame();
	/// <summary>
	/// Filled once in Awake. Begin, End, Shutdown, Update and tab clicks all reach the pages only
	/// through this lookup.
	/// </summary>
	Dictionary<Page, PageBase> pageLookup = new Dictionary<Page, PageBase>();

	// Meta Data
	public static Page defaultPage = Page.MyLeague;

	/// <summary>
	/// Runs once. It binds all four pages, deactivates every tab button and page, then parses
	/// leaderboardsContentList to enable only the configured tabs, placed left to right in the
	/// fixed order My League, Top Cartels, Top Players, Hall of Fame. defaultPage is static, so its
	/// value is shared by every instance of this mode.
	/// </summary>
	public override void Awake(MenuController menuController)
	{
		// Set the parent object
		base.Awake(menuController);

		// Setup the UI
		GameObject rootNode = MenuController.GetSceneRootNode(modeScene);

		// Config Tab Handler and Tabs
		tabBar.SetEventHandler(OnClickTab);

		UIButton uiButtonTabMyLeague = Helper.FindInChildren<UIButton>(rootNode, "Button: Tab My League");
		UIButton uiButtonTabTopCartels = Helper.FindInChildren<UIButton>(rootNode, "Button: Tab Top Cartels");
		UIButton uiButtonTabTopPlayers = Helper.FindInChildren<UIButton>(rootNode, "Button: Tab Top Players");
		UIButton uiButtonTabHallOfFame = Helper.FindInChildren<UIButton>(rootNode, "Button: Tab Hall Of Fame");
		// All tab buttons start inactive, and EnableTabButton reactivates only the configured
		// ones.
		uiButtonTabMyLeague.gameObject.SetActive(false);
		uiButtonTabTopCartels.gameObject.SetActive(false);
		uiButtonTabTopPlayers.gameObject.SetActive(false);
		uiButtonTabHallOfFame.gameObject.SetActive(false);

		// Pages
		pageMyLeague.Bind(this, Helper.FindInChildren<UIElement>(rootNode, "Grid: Page My League").gameObject);
		pageTopCartels.Bind(this, Helper.FindInChildren<UIElement>(rootNode, "Grid: Page Top Cartels").gameObject);
		pageTopPlayers.Bind(this, Helper.FindInChildren<UIElement>(rootNode, "Grid: Page Top Players").gameObject);
		pageHallOfFame.Bind(this, Helper.FindInChildren<UIElement>(rootNode, "Grid: Page Hall Of Fame").gameObject);

		// Create Page Lookup
		pageLookup.Add(Page.MyLeague, pageMyLeague);
		pageLookup.Add(Page.TopCartels, pageTopCartels);
		pageLookup.Add(Page.TopPlayers, pageTopPlayers);
		pageLookup.Add(Page.HallOfFame, pageHallOfFame);

		// Remove/Disable panels in case they're visible from the editor
		pageMyLeague.SetActive(false);
		pageTopCartels.SetActive(false);
		pageTopPlayers.SetActive(false);
		pageHallOfFame.SetActive(false);

		// Setup mode now
		bool canMyLeague = false;
		List<string> cartelLeaderboards = new List<string>();
		List<string> playerLeaderboards = new List<string>();
		bool canHallOfFame = false;

		// Rows are split on '|' into parameters, and each parameter on ':' into a key and a value.
		// For example, 'L:Y|HOF:Y' enables My League and Hall of Fame; the value after L or HOF is
		// never read. Unknown keys are skipped, and a CLB or PLB value outside its accepted set is
		// dropped.
		var rows = MetaConstsManager.metaConsts.leaderboardsContentList;
		foreach (string row in rows)
		{
			// Each row looks like this...
			// L:Y|HOF:Y for the first 2 columns in this group
			// CLB:TR for top cartels trophy leaderboard
			// CLB:XP for top cartels xp leaderboard
			// PLB:TR for top players trophy leaderboard
			// PLB:XP for top players xp leaderboard
			// PLB:PG for top players gold leaderboard
			// PLB:PE for top players elixir leaderboard
			// PLB:PO for top players oil leaderboard
			// PLB:PA for top players attack leaderboard
			// PLB:PR for top players revenge leaderboard

			var columns = row.Split(new char[] { '|' });
			foreach (string column in columns)
			{
				var parameter = column.Split(new char[] { ':' });
				string key = parameter[0];
				if (string.IsNullOrEmpty(key))
				{
					// Ignore malformed parameter
					continue;
				}

				if (key == "L")
				{
					canMyLeague = true;
				}
				else if (key == "CLB")
				{
					// CLB and PLB read the part at index 1, so these keys are expected to carry a
					// value after the colon.
					string value = parameter[1];
					switch (value)
					{
						// Cartel boards accept only TR and XP. Duplicates are not filtered, so a
						// board listed twice appears twice in the sort cycle.
						case "TR":
						case "XP":
							cartelLeaderboards.Add(value);
							break;
						default:
							// Ignore malformed parameter
							break;
					}
				}
				else if (key == "PLB")
				{
					string value = parameter[1];
					switch (value)
					{
						case "PG":
						case "PE":
						case "PO":
						case "PA":
						case "PR":
						case "TR":
						case "XP":
							playerLeaderboards.Add(value);
							break;
						default:
							// Ignore malformed parameter
							break;
					}
				}
				else if (key == "HOF")
				{
					canHallOfFame = true;
				}
			}
		}

		// Determine if anything to show in the cartel leaderboards section
		bool canCartelArea = 0 < cartelLeaderboards.Count;

		// Determine if anything to show in the player leaderboards section
		bool canPlayerArea = 0 < playerLeaderboards.Count;

		// Fill out the sections......
		int tabIndex = 0;
		// The total is computed before any tab is enabled so EnableTabButton can tell which index
		// is last. Example: with My League, player boards and Hall of Fame enabled but no cartel
		// boards, tabCount is 3 and Top Players sits in column 1.
		int tabCount = (canMyLeague ? 1 : 0) + (canCartelArea ? 1 : 0) + (canPlayerArea ? 1 : 0) + (canHallOfFame ? 1 : 0);

		// Reset so that the first enabled tab becomes the default; if nothing is configured, it
		// stays None.
		defaultPage = Page.None;
		if (canMyLeague)
		{
			EnableTabButton(uiButtonTabMyLeague, Page.MyLeague, tabIndex, tabCount);
			tabIndex++;
		}
		if (canCartelArea)
		{
			// Boards are added in configuration order, so the first one listed is active when the
			// page first opens.
			foreach (string cartelLB in cartelLeaderboards)
			{
				pageTopCartels.AddLeaderboard(cartelLB);
			}

			EnableTabButton(uiButtonTabTopCartels, Page.TopCartels, tabIndex, tabCount);
			tabIndex++;
		}
		if (canPlayerArea)
		{
			foreach (string playerLB in playerLeaderboards)
			{
				pageTopPlayers.AddLeaderboard(playerLB);
			}

			EnableTabButton(uiButtonTabTopPlayers, Page.TopPlayers, tabIndex, tabCount);
			tabIndex++;
		}
		if (canHallOfFame)
		{
			EnableTabButton(uiButtonTabHallOfFame, Page.HallOfFame, tabIndex, tabCount);
			tabIndex++;
		}
	}

	/// <summary>
	/// Neighbouring tabs overlap by 3 units, on inner edges only. Example with three tabs: index 0
	/// gets left 0 and right -3, index 1 gets -3 on both sides, and index 2 gets left -3 and right
	/// 0. A single tab gets 0 on both sides.
	/// </summary>
	private void EnableTabButton(UIButton uiButton, Page page, int tabIndex, int tabCount)
	{
		uiButton.gameObject.SetActive(true);
		uiButton.Column = tabIndex;
		uiButton.Margin = new RectOffset((tabIndex == 0) ? 0 : -3, (tabIndex == (tabCount - 1)) ? 0 : -3, 0, 0);
		tabBar.AddTabButton(uiButton, (int)page, XUITabBar.Position.Middle);

		// Only the first call sets defaultPage, because Awake reset it to None just before
		// enabling tabs.
		if (defaultPage == Page.None)
		{
			defaultPage = page;
		}
	}

	/// <summary>
	/// Each visit selects the default tab, installs every page's handlers, disables the top strip
	/// and pushes a back-button delegate; End undoes each of these. The final forced UI update
	/// brings the scene's layout up to date before the first frame is shown.
	/// </summary>
	public override void Begin(MenuController menuController, int prevMode)
	{
		// Base processing
		base.Begin(menuController, prevMode);

		// Init Menu settings
		InitMenuScene(menuController);

		// Install all button handlers
		AddButtonHandlers();

		// Disable top strip button
		ModalTopStripDialog.Disable();

		// Push back button handlers
		MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton, false);

		// Force update of UI to get from mid-scene to scene 0 frame state
		MenuController.ForceUIRootUpdate(modeScene);
	}

	/// <summary>
	/// Pages are cleaned after their handlers are removed, and the base End runs last.
	/// </summary>
	public override void End(MenuController menuController, int nextMode)
	{
		// Remove all button handlers
		RemoveButtonHandlers();

		// Do cleanups for pages
		foreach (var page in pageLookup)
		{
			page.Value.CleanUp();
		}

		// Re-Enable top strip button
		ModalTopStripDialog.Enable();

		// Pop back button handlers
		MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(OnAndroidBackButton);

		// Base processing
		base.End(menuController, nextMode);
	}

	/// <summary>
	/// Calls Shutdown on every page; each of the four pages inherits the empty base version.
	/// </summary>
	public override void Shutdown(MenuController menuController)
	{
		// Shut down pages
		foreach (var page in pageLookup)
		{
			page.Value.Shutdown();
		}

		// Base processing
		base.Shutdown(menuController);
	}

	/// <summary>
	/// Selects the tab whose ID equals defaultPage: the first configured tab on the first visit,
	/// and afterwards the page last shown, as recorded by Update.
	/// </summary>
	private void InitMenuScene(MenuController menuController)
	{
		// Go to the appropriate tab page
		tabBar.SelectTab((int)defaultPage, true);
	}

	public override void Update(MenuController menuController)
	{
		base.Update(menuController);

		// Update pages
		PageBase page;
		// Only the current page is updated. Storing it in defaultPage makes the next Begin reopen
		// this tab.
		if (pageLookup.TryGetValue(currentPage, out page))
		{
			defaultPage = currentPage;
			page.Update();
		}
	}

	private void AddButtonHandlers()
	{
		// Query Pages
		foreach (var page in pageLookup)
		{
			page.Value.InstallEventHandlers();
		}
	}

	private void RemoveButtonHandlers()
	{
		// Query Pages
		foreach (var page in pageLookup)
		{
			page.Value.RemoveEventHandlers();
		}
	}

	/// <summary>
	/// Registered in Begin and removed in End; it goes straight to the main menu from any page.
	/// </summary>
	private void OnAndroidBackButton()
	{
		MenuController.TransitionToMode(MenuController.MenuModes.mainMenu);
	}

	private void OnClickTab(int tabID)
	{
		// The tab ID is the Page value that EnableTabButton passed to AddTabButton, cast back to
		// Page.
		currentPage = (Page)tabID;

		// Enable/Disable pages accordingly
		foreach (var page in pageLookup)
		{
			// Every page is hidden first, so at most one page shows afterwards. An ID not found in
			// the lookup leaves all pages hidden.
			page.Value.SetActive(false);
		}

		// Enable as required
		PageBase pageBase;
		if (pageLookup.TryGetValue(currentPage, out pageBase))
		{
			pageBase.SetActive(true);
			// Populate runs on every selection; the pages use their own flags to skip refetching
			// and rebuilding when already built.
			pageBase.Populate();
		}
	}

	/// <summary>
	/// The mode owns a single scene, the one named by modeScene.
	/// </summary>
	protected override string[] DoEnumerateScenes()
	{
		return (new string[] { modeScene });
	}

	public override void OnBeginTransitionOut()
	{
		base.OnBeginTransitionOut();
	}
}
