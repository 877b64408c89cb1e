/*
 * Shows one squad card: a 3D character in a viewer that can be dragged to rotate, a six-slot rank
 * strip, a stats and level-up strip, and the level-up, promotion, prestige and general-buff flows.
 * Awake binds scene objects once. Begin rebinds the per-entry strips, then populates the screen
 * and spawns the character. Update drives the camera, shake, target markers and rotation every
 * frame. Level-up taps are held locally in pendingSquadCard, numPendingLevelUps and
 * pendingMedalsDeducted, and GetSquadCard returns that pending copy so the screen shows levels the
 * server has not yet been told about. CommitLevelUps sends the batch, and both Change and the
 * promotion path wait for it before going on.
 */
using Fabric;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MenuMode_SquadMember : MenuMode
{
	/// <summary>
	/// Rank strip with six slots. Each Element binds to a grid named "Grid: IconRank_1" to "Grid:
	/// IconRank_6", and Populate numbers the slots from 1.
	/// </summary>
	private sealed class XUIRankStrip
	{
		/// <summary>
		/// One rank slot. Bind must run once before any Setup call, because Setup writes through
		/// the bound UI references.
		/// </summary>
		private sealed class Element
		{
			private UIGrid uiRoot;

			private UIGrid uiGridRankContent;

			private UIImage uiImageIcon;

			private UIImage uiImageStar;

			private UITextBlock uiTextBlock;

			private UIButton uiButtonToolTip;

			private string toolTipText = string.Empty;

			private static readonly Color colourEnabled = new Color32(255, 255, 255, 255);

			private static readonly Color colourGreyed = new Color32(192, 192, 192, 255);

			public Element()
			{
			}

			/// <summary>
			/// ResetAllEvents clears the tooltip button's handlers before one is added. Begin
			/// builds fresh Elements on every entry, so without the reset, clicks would also reach
			/// handlers left by earlier instances on the same button.
			/// </summary>
			public void Bind(UIGrid uiRoot)
			{
				this.uiRoot = uiRoot;
				this.uiGridRankContent = Helper.FindInChildren<UIGrid>(this.uiRoot, "Grid: Rank Content");
				this.uiImageIcon = Helper.FindInChildren<UIImage>(this.uiRoot, "Image: Icon");
				this.uiImageStar = Helper.FindInChildren<UIImage>(this.uiRoot, "Image: Star");
				this.uiButtonToolTip = Helper.FindInChildren<UIButton>(this.uiRoot, "Button: ToolTip");
				this.uiButtonToolTip.ResetAllEvents();
				this.uiButtonToolTip.onReleaseEvent += new Action<UIControl>(this.OnClickToopTip);
				this.uiTextBlock = Helper.FindInChildren<UITextBlock>(this.uiRoot, "TextBlock");
			}

			/// <summary>
			/// Compares the slot with the card's rank to pick one of three looks. Slots below the
			/// current rank are 80 px with the simple red icon. The current slot is 100 px with a
			/// left margin of -10. Later slots are 80 px with grey dots and greyed colours.
			/// Example: with currentRank 3, slots 1 and 2 look past, slot 3 is current, and slots 4
			/// to 6 look future.
			/// </summary>
			public void Setup(int rankSlot, int currentRank, int maxRank, MetaCard card = null)
			{
				if (currentRank > rankSlot)
				{
					int size = 80;
					int left = 0;
					this.uiRoot.Width = size;
					this.uiRoot.Height = size;
					this.uiRoot.Margin = new RectOffset(left, 0, this.uiRoot.Margin.top, this.uiRoot.Margin.bottom);
					this.uiImageIcon.AtlasSprite = "SquadCard_TabRankRedSimple";
					this.uiTextBlock.FontColour = XUIRankStrip.Element.colourEnabled;
					this.uiImageStar.VertexColour = XUIRankStrip.Element.colourEnabled;
				}
				else if (currentRank == rankSlot)
				{
					int size = 100;
					int left = -10;
					this.uiRoot.Width = size;
					this.uiRoot.Height = size;
					this.uiRoot.Margin = new RectOffset(left, 0, this.uiRoot.Margin.top, this.uiRoot.Margin.bottom);
					this.uiImageIcon.AtlasSprite = "SquadCard_TabRankRed";
					this.uiTextBlock.FontColour = XUIRankStrip.Element.colourEnabled;
					this.uiImageStar.VertexColour = XUIRankStrip.Element.colourEnabled;
				}
				else
				{
					int size = 80;
					int left = 0;
					this.uiRoot.Width = size;
					this.uiRoot.Height = size;
					this.uiRoot.Margin = new RectOffset(left, 0, this.uiRoot.Margin.top, this.uiRoot.Margin.bottom);
					this.uiImageIcon.AtlasSprite = "SquadCard_TabRankGreyDots";
					this.uiTextBlock.FontColour = XUIRankStrip.Element.colourGreyed;
					this.uiImageStar.VertexColour = XUIRankStrip.Element.colourGreyed;
				}
				// Slots above the card's maximum rank are collapsed. For example, maxRank 5
				// removes slot 6 from layout.
				this.SetVisibility(maxRank >= rankSlot);
				// Tooltip key: Past for earlier slots, Future for later ones. For the current slot
				// it is Max when the current rank equals maxRank, and Active otherwise.
				if (currentRank > rankSlot)
				{
					this.toolTipText = "TOOLTIP_RankStrip_<RANK>_Past";
				}
				else if (currentRank < rankSlot)
				{
					this.toolTipText = "TOOLTIP_RankStrip_<RANK>_Future";
				}
				else if (currentRank == maxRank)
				{
					this.toolTipText = "TOOLTIP_RankStrip_<RANK>_Max";
				}
				else
				{
					this.toolTipText = "TOOLTIP_RankStrip_<RANK>_Active";
				}
				// The localized RANKNAME_n text is put into the key template first, and the
				// resulting string is then looked up as a message key. So the lookup key holds the
				// localized rank name, not the slot number.
				this.toolTipText = TextManager.Msg(this.toolTipText.Replace("<RANK>", TextManager.Msg("RANKNAME_" + rankSlot)));
				// star and number are star-unit widths of the two columns in the slot's content
				// grid. A weight of 0 gives that column no width.
				float star;
				float number;
				// Slot 6 is the only one that can carry card buffs, because Populate passes the
				// card only to index 5. With buffs, the star and the buff count share the width
				// equally. Without buffs, only the star column has width.
				if (rankSlot == 6)
				{
					if (card != null && card.BuffCount() > 0)
					{
						this.uiTextBlock.Text = card.BuffCount().ToString();
						this.uiTextBlock.Visibility = UIElement.VisibilityType.Visible;
						this.uiImageStar.Visibility = UIElement.VisibilityType.Visible;
						star = 1f;
						number = 1f;
						// A blank line follows the rank text, then each buff description goes on
						// its own line. For two buffs the result is text + "\n" + "\nDESC0" +
						// "\nDESC1", using the localized BUFFDESC_ strings.
						this.toolTipText += "\n";
						for (int i = 0; i < card.BuffCount(); i++)
						{
							this.toolTipText = this.toolTipText + "\n" + TextManager.Msg("BUFFDESC_" + card.Buff(i));
						}
					}
					else
					{
						this.uiTextBlock.Visibility = UIElement.VisibilityType.Hidden;
						this.uiImageStar.Visibility = UIElement.VisibilityType.Visible;
						star = 1f;
						number = 0f;
					}
				}
				else
				{
					// Slots 1 to 5 show their slot number and give the star column zero width.
					this.uiTextBlock.Text = rankSlot.ToString();
					this.uiTextBlock.Visibility = UIElement.VisibilityType.Visible;
					this.uiImageStar.Visibility = UIElement.VisibilityType.Hidden;
					star = 0f;
					number = 1f;
				}
				List<UIGridColumn> columns = new List<UIGridColumn>();
				columns.Add(new UIGridColumn
				{
					Width = new UIGridLength(star, UIGridUnitType.Star)
				});
				columns.Add(new UIGridColumn
				{
					Width = new UIGridLength(number, UIGridUnitType.Star)
				});
				this.uiGridRankContent.ColumnDefinitions = columns;
			}

			public void SetVisibility(bool vis)
			{
				this.uiRoot.Visibility = ((!vis) ? UIElement.VisibilityType.Collapsed : UIElement.VisibilityType.Visible);
			}

			public UIGrid Root()
			{
				return this.uiRoot;
			}

			public UIImage ImageIcon()
			{
				return this.uiImageIcon;
			}

			private void OnClickToopTip(UIControl uiControl)
			{
				ModalToolTipDialog.ShowTip(this.uiButtonToolTip, this.toolTipText, ModalToolTipDialog.HorizontalLayout.Right, ModalToolTipDialog.VerticalLayout.At, null, null);
			}
		}

		/// <summary>
		/// The array length sets the slot count, since both Bind and Populate loop over it.
		/// </summary>
		private MenuMode_SquadMember.XUIRankStrip.Element[] rankElements = new MenuMode_SquadMember.XUIRankStrip.Element[6];

		public void Bind(UIElement uiParent)
		{
			for (int i = 0; i < this.rankElements.Length; i++)
			{
				MenuMode_SquadMember.XUIRankStrip.Element element = new MenuMode_SquadMember.XUIRankStrip.Element();
				element.Bind(Helper.FindInChildren<UIGrid>(uiParent, string.Format("Grid: IconRank_{0}", i + 1)));
				this.rankElements[i] = element;
			}
		}

		/// <summary>
		/// rankIndex is the card's 1-based rank. Slot i+1 is set up against it, and only the last
		/// slot (index 5) gets the card so it can show buffs.
		/// </summary>
		public void Populate(int rankIndex, int maxRank, MetaCard squadCard)
		{
			for (int i = 0; i < this.rankElements.Length; i++)
			{
				this.rankElements[i].Setup(i + 1, rankIndex, maxRank, (i != 5) ? null : squadCard);
			}
		}
	}

	/// <summary>
	/// Info strip for squad cards. It replaces the base strip's texts with skill text and its stats
	/// with definition-based, buff-adjusted values.
	/// </summary>
	protected sealed class XUISquadMemberInfoStrip : XUIItemInfoStrip
	{
		/// <summary>
		/// Base texts are filled first. When the card has a skill, the header always becomes the
		/// skill title prefix. The description is replaced only if the skill definition is found,
		/// so an unknown skill keeps the base description under the skill header.
		/// </summary>
		public override void GetTexts(float currentATK, out string textHeader, out string textDescription)
		{
			base.GetTexts(currentATK, out textHeader, out textDescription);
			string skill = this.card.Skill;
			if (!string.IsNullOrEmpty(skill))
			{
				SquadSkillDefinition skillDef = MonoSingletonAuto<SquadSkillManager>.Instance.GetSkillDef(skill);
				textHeader = TextManager.Msg("SKILLTITLEPREFIX");
				if (skillDef != null)
				{
					// Fills <ATKSCALE> and <ATKCOUNT>, then <BUFF0>, <BUFF1> and so on by index
					// from buffValues. Placeholders with no matching value stay in the text.
					textDescription = TextManager.Msg("SKILLDESC_" + skill).Replace("<ATKSCALE>", skillDef.attackScale.ToString()).Replace("<ATKCOUNT>", skillDef.uses.ToString());
					if (skillDef.buffValues != null)
					{
						for (int i = 0; i < skillDef.buffValues.Length; i++)
						{
							textDescription = textDescription.Replace("<BUFF" + i + ">", skillDef.buffValues[i].ToString());
						}
					}
				}
			}
		}

		/// <summary>
		/// Takes the base values and then overwrites most outputs. HP and ATK come from the current
		/// definition. The maximums come from the top level of the current rank (GetMaxLevel), not
		/// the card's final form. levelUpCost is the first levelUpCost entry. It gets a
		/// "&lt;PROMOTE&gt;" prefix when the next definition changes rank or does not raise the
		/// level, and is empty when there is no next definition.
		/// </summary>
		public override void GetStats(out int currentHP, out int maxHP, out float currentATK, out float maxATK, out int currentLevel, out int maxLevel, out DamageHandlerBase.DamageElement attackType, out string levelUpCost)
		{
			base.GetStats(out currentHP, out maxHP, out currentATK, out maxATK, out currentLevel, out maxLevel, out attackType, out levelUpCost);
			SquadCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(this.card.FID);
			SquadCardDefinition baseCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(cardDef.baseID);
			SquadCardDefinition nextDef = (cardDef.levelUpID == null) ? null : MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(cardDef.levelUpID);
			SquadCardDefinition maxLevelDef = this.GetMaxLevel(this.card.FID);
			float hp = cardDef.GetHP(this.card, baseCardDef);
			float maxLevelHP = maxLevelDef.GetHP(this.card, baseCardDef);
			float baseATK = cardDef.GetATK(this.card, baseCardDef);
			maxATK = maxLevelDef.GetATK(this.card, baseCardDef);
			currentLevel = cardDef.level;
			maxLevel = maxLevelDef.level;
			// Stored on the strip so that OnClickLevelUp can scale the level-up effect by how far
			// the current level is through the rank.
			this.maxLevel = maxLevel;
			attackType = MenuMode_Helpers.GetWeaponDamageType(this.card.Weapon);
			DamageAttacker damageAttacker = new DamageAttacker();
			damageAttacker.SetOwner(DamageHandlerBase.Owner.Player);
			// Builds a player-owned attacker and runs the base ATK through the buff manager's
			// "SquadAttack" damage string. The resolved damage for the weapon's element then
			// becomes the shown ATK.
			string damageString = MonoSingletonAuto<BuffManager>.Instance.ModifyDamageString(string.Empty, "SquadAttack", damageAttacker, null, false, null, EquippedBuff.SourceType.all);
			damageAttacker.ParseAttacker(attackType, baseATK, damageString, null);
			currentATK = damageAttacker.GetResolvedDamage(attackType.ToString());
			// The buff ratio from current ATK is applied to the max-level ATK as well. Example:
			// base 100 resolving to 120 gives a ratio of 1.2, so a max of 250 becomes 300. Both
			// values are then floored.
			maxATK = maxATK * (currentATK / baseATK);
			currentATK = Mathf.FloorToInt(currentATK);
			maxATK = Mathf.FloorToInt(maxATK);
			DamageReceiver damageReceiver = new DamageReceiver();
			damageReceiver.ParseReceiver(attackType, string.Empty);
			// HP and max HP each go through the "SquadHP" stat modifier with a receiver parsed for
			// the weapon element, and are then floored.
			hp = MonoSingletonAuto<BuffManager>.Instance.ModifyStat(hp, "SquadHP", false, damageReceiver, null, false, null, EquippedBuff.SourceType.all);
			maxLevelHP = MonoSingletonAuto<BuffManager>.Instance.ModifyStat(maxLevelHP, "SquadHP", false, damageReceiver, null, false, null, EquippedBuff.SourceType.all);
			currentHP = Mathf.FloorToInt(hp);
			maxHP = Mathf.FloorToInt(maxLevelHP);
			if (nextDef != null)
			{
				// A level-up stays within a rank only when the next definition has the same rank
				// and a higher level. Anything else counts as a promotion.
				if (cardDef.rank == nextDef.rank && cardDef.level < nextDef.level)
				{
					levelUpCost = cardDef.levelUpCost[0];
				}
				else
				{
					levelUpCost = "<PROMOTE>" + cardDef.levelUpCost[0];
				}
			}
			else
			{
				levelUpCost = string.Empty;
			}
		}

		/// <summary>
		/// Walks the levelUpID chain while the rank stays the same and the level rises, and returns
		/// the last definition reached, which is the top level of the current rank.
		/// </summary>
		private SquadCardDefinition GetMaxLevel(string cardID)
		{
			SquadCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(cardID);
			int rank = cardDef.rank;
			while (!string.IsNullOrEmpty(cardDef.levelUpID))
			{
				SquadCardDefinition nextDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(cardDef.levelUpID);
				// Example: if rank 2 runs from level 1 to 10 and level 10's levelUpID leads to
				// rank 3 level 1, the walk stops and returns rank 2 level 10. A chain with no
				// levelUpID returns the starting definition.
				if (nextDef.rank != rank || nextDef.level <= cardDef.level)
				{
					break;
				}
				cardDef = nextDef;
			}
			return cardDef;
		}
	}

	/// <summary>
	/// Badge on the promotion-complete timeline. Ranks below 6 show a number. Rank 6 with star
	/// level 0 shows a plain star image. Rank 6 with stars shows the star count in the
	/// rank-and-star object.
	/// </summary>
	private sealed class PromotionCompleteRankBadgeItem
	{
		private UITextBlockCustom rankText;

		private HUDImageQuad starImage;

		private UITextBlockCustom rankAndStarText;

		private GameObject goRankAndStarOwner;

		public void Bind(UITextBlockCustom rText, HUDImageQuad sImage, UITextBlockCustom rsText, GameObject rsOwner)
		{
			this.rankText = rText;
			this.starImage = sImage;
			this.rankAndStarText = rsText;
			this.goRankAndStarOwner = rsOwner;
		}

		/// <summary>
		/// Shows the badge one step before the given state. Example: (6, 2) shows as (6, 1); (6, 0)
		/// falls through to rank 5 and shows "5"; (3, any) shows "2".
		/// </summary>
		public void PopulateForPrevious(int rank, int starLevel)
		{
			if (rank == 6 && starLevel > 0)
			{
				this.PopulateForActive(rank, starLevel - 1);
			}
			else
			{
				this.PopulateForActive(rank - 1, 0);
			}
		}

		/// <summary>
		/// Each branch sets every one of the four parts, so a badge reused from an earlier
		/// promotion leaves no stale text or objects behind.
		/// </summary>
		public void PopulateForActive(int rank, int starLevel)
		{
			if (rank < 6)
			{
				this.rankText.RefreshText = rank.ToString();
				this.rankText.gameObject.SetActive(true);
				this.starImage.gameObject.SetActive(false);
				this.rankAndStarText.RefreshText = string.Empty;
				this.goRankAndStarOwner.SetActive(false);
			}
			else if (starLevel == 0)
			{
				this.rankText.RefreshText = string.Empty;
				this.rankText.gameObject.SetActive(false);
				this.starImage.gameObject.SetActive(true);
				this.rankAndStarText.RefreshText = string.Empty;
				this.goRankAndStarOwner.SetActive(false);
			}
			else
			{
				this.rankText.RefreshText = string.Empty;
				this.rankText.gameObject.SetActive(false);
				this.starImage.gameObject.SetActive(false);
				this.rankAndStarText.RefreshText = starLevel.ToString();
				this.goRankAndStarOwner.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Scene name used for every scene-root lookup in this mode and returned by DoEnumerateScenes.
	/// </summary>
	public static readonly string modeScene = "MenuScene_SquadMember";

	/// <summary>
	/// Instance ID of the profile card shown. GetSquadCard, CommitLevelUps, RequestFinishLevelUp
	/// and the favourite toggle all look it up.
	/// </summary>
	public static MetaID squadCardIID = (MetaID)string.Empty;

	private XUIHeaderStrip headerStrip = new XUIHeaderStrip();

	private MenuMode_SquadMember.XUIRankStrip rankStrip = new MenuMode_SquadMember.XUIRankStrip();

	protected MenuMode_SquadMember.XUISquadMemberInfoStrip itemInfoStrip = new MenuMode_SquadMember.XUISquadMemberInfoStrip();

	private Vector3 originalCharacterScale = Vector3.one;

	private Vector3 originalCharacterRotation = Vector3.zero;

	private Vector3 previousMouseDragPos = Vector3.zero;

	private Vector3 currentMouseDragPos = Vector3.zero;

	private Vector3 initialMouseDragPos = Vector3.zero;

	private Vector3 characterRotationVelocity = Vector3.zero;

	/// <summary>
	/// Level-up taps not yet sent to the server. CommitLevelUps resets this together with
	/// pendingSquadCard and pendingMedalsDeducted.
	/// </summary>
	public int numPendingLevelUps;

	/// <summary>
	/// Local copy whose FID moves to the next definition on each tap. While it is set, GetSquadCard
	/// returns it in place of the profile card.
	/// </summary>
	public MetaCard pendingSquadCard;

	/// <summary>
	/// Sum of medal costs for pending taps. It is subtracted from the owned amount in affordability
	/// checks and passed to the info strip.
	/// </summary>
	public int pendingMedalsDeducted;

	private MenuMode_SquadMember.PromotionCompleteRankBadgeItem promotionCompleteBadgeOld = new MenuMode_SquadMember.PromotionCompleteRankBadgeItem();

	private MenuMode_SquadMember.PromotionCompleteRankBadgeItem promotionCompleteBadgeNew = new MenuMode_SquadMember.PromotionCompleteRankBadgeItem();

	public float timeSinceLevelUpTap;

	private CharacterViewer characterViewer;

	private bool haveOriginalCharacterRST;

	private bool mouseDragActive;

	private ZALVATIA.TimelineController levelUpEffect;

	private MaterialColorTintMessage levelUpTint;

	private ZALVATIA.TimelineController promotionCompleteTimeline;

	private UIGrid uiGridPromotionCompleteMain;

	private UIGrid uiGridPromotionCompleteGeneral;

	private UIGrid uiGridPromotionCompleteBuff;

	/// <summary>
	/// Rank icons on the promotion timeline, with index i for rank i+1. They are filled in Awake
	/// only when that timeline exists, and entries may be null.
	/// </summary>
	private UIElement[] promotionRankElement = new UIElement[6];

	private ZALVATIA.TimelineController prestigeTimeline;

	private UITextBlock uiTextBlockPrestigeHP;

	private UITextBlock uiTextBlockPrestigeHPDelta;

	private UITextBlock uiTextBlockPrestigeATK;

	private UITextBlock uiTextBlockPrestigeATKDelta;

	private UITextBlock uiTextBlockPrestigeLevel;

	private UIImage uiImagePrestigeLevel;

	/// <summary>
	/// Filled in Awake from cameraNames. UpdateCamera indexes it with currentCameraTarget, so that
	/// field must only ever hold one of those names.
	/// </summary>
	private Dictionary<string, Transform> cameraTargets = new Dictionary<string, Transform>();

	protected string currentCameraTarget = MenuMode_SquadMember.normalCameraName;

	private Vector3 lerpPosition = new Vector3(0f, 0f, 0f);

	private Camera characterCamera;

	/// <summary>
	/// Seconds left of the level-up camera. OnClickLevelUp sets it to 1 or 1.5, and SetNormalCamera
	/// drains it each frame. While it is above zero, rotation eases back to the front and CanFire
	/// is false.
	/// </summary>
	private float levelUpTimeout;

	/// <summary>
	/// Shake state. ActivateShake starts it, UpdateCameraShake applies and advances it, and End
	/// resets it.
	/// </summary>
	private CamShake shakeController = new CamShake();

	/// <summary>
	/// Asks PopulateFirstTime to run the promotion timeline coroutine. PopulateFirstTime clears it
	/// when it does so.
	/// </summary>
	public bool playPromotion;

	private string skinID;

	private ZALVATIA.TimelineController characterBackgroundTimeline;

	private Transform gymBench;

	private GameObject[] characterStages = new GameObject[2];

	private UIGrid uiGridGeneralBuffs;

	private XUIPurchaseButton buttonAddBuff = new XUIPurchaseButton();

	private XUIPurchaseButton buttonChangeBuff = new XUIPurchaseButton();

	private UITextBlock uiTextBlockBuff;

	private UITextBlock uiTextBlockStarLevel;

	/// <summary>
	/// Toggle tint while pressed. Channels of 2 exceed the default white of 1.
	/// </summary>
	private static readonly Color colorFavouriteToggleDefault = new Color(1f, 1f, 1f, 1f);

	private static readonly Color colorFavouriteToggleHilight = new Color(2f, 2f, 2f, 1f);

	private static readonly Color colorFavouriteTooltipActive = new Color32(255, 255, 255, 255);

	private static readonly Color colorFavouriteTooltipInactive = new Color32(20, 20, 20, 255);

	public UIElement uiElementFavourite;

	private UIImage uiImageFavouriteToggle;

	private UIImage uiImageFavouriteTooltip;

	private UIButton uiButtonFavouriteToggle;

	private UIButton uiButtonFavouriteTooltip;

	private UIButton uiButtonFireToggle;

	/// <summary>
	/// Set by OnPromotion when an active promotion tutorial targets this card. End and
	/// OnClickFinishNow consume "promoteSquad_1" and clear it.
	/// </summary>
	private bool tutorialPromotionInProgress;

	private static readonly string normalCameraName = "NormalCameraPos";

	private static readonly string zoomedCameraName = "ZoomedCameraPos";

	private static readonly string zoomedCameraNameTank = "ZoomedCameraPosTank";

	private static readonly string testFireCameraName = "TestFireCameraPos";

	protected static readonly string pickSquadCameraName = "PickSquadCameraPos";

	/// <summary>
	/// Every name here must exist as a child transform of the character viewer, because Awake looks
	/// each one up.
	/// </summary>
	private string[] cameraNames = new string[]
	{
		MenuMode_SquadMember.normalCameraName,
		MenuMode_SquadMember.zoomedCameraName,
		MenuMode_SquadMember.zoomedCameraNameTank,
		MenuMode_SquadMember.testFireCameraName,
		MenuMode_SquadMember.pickSquadCameraName
	};

	/// <summary>
	/// False from Begin until the spawned character's callback runs. CanBeginTransitionIn waits on
	/// it.
	/// </summary>
	private bool characterIsShowing;

	/// <summary>
	/// True while the card still has upgrade time left. It blocks drag rotation and firing.
	/// </summary>
	private bool showingPromotion;

	private UIGrid uiGridPromotionStats;

	private UITextBlock uiTextBlockPromotionStatsHP;

	private UITextBlock uiTextBlockPromotionStatsATK;

	private UITextBlock uiTextBlockPromotionStatsHPDelta;

	private UITextBlock uiTextBlockPromotionStatsATKDelta;

	private UITextBlock uiTextBlockPromotionStatsLevel;

	private UIImage uiImagePromotionStatsLevel;

	private ZALVATIA.TimelineThread promotionStatsEventHP;

	private ZALVATIA.TimelineThread promotionStatsEventATK;

	private ZALVATIA.TimelineThread promotionStatsEventLevel;

	private ZALVATIA.TimelineController maxLevelTimeline;

	/// <summary>
	/// Set while Change waits for pending level-ups to commit, so repeated requests to leave are
	/// ignored.
	/// </summary>
	private bool processingModeChange;

	/// <summary>
	/// Armed by pressing the fire toggle and cleared when rotation speed passes 0.25. This way a
	/// drag that starts on the button does not fire when released.
	/// </summary>
	private bool trackingFireToggle;

	private bool fireActive;

	private AssetRef environmentAsset;

	private GameObject environmentGO;

	private AssetRef floorAsset;

	private GameObject floorGO;

	private GameObject targetMarkerRoot;

	/// <summary>
	/// The markers swing plus or minus targetMarkerRadius along local x, with phase advancing
	/// targetMarkerSpeed radians per second.
	/// </summary>
	private float targetMarkerSpeed = 4f;

	private float targetMarkerRadius = 2f;

	private Vector3 targetMarkerInitialPos;

	private float targetMarkerTime;

	public MenuMode_SquadMember()
	{
	}

	/// <summary>
	/// Runs after UpdateCamera has placed the camera at lerpPosition, so the offset sits on top of
	/// that position for one frame. It does not build up, because UpdateCamera overwrites the
	/// position again next frame. The offset scales with orthographic size, so it keeps the same
	/// proportion at any zoom.
	/// </summary>
	private void UpdateCameraShake()
	{
		if (this.characterCamera != null)
		{
			float orthographicSize = this.characterCamera.orthographicSize;
			this.characterCamera.transform.position = this.characterCamera.transform.position + this.shakeController.shakeOffset * orthographicSize;
		}
		this.shakeController.UpdateShake();
	}

	/// <summary>
	/// Drains levelUpTimeout, never below zero. The target returns to normal only when not firing
	/// and the timeout has run out. Subclasses can override this to keep another camera target.
	/// </summary>
	protected virtual void SetNormalCamera()
	{
		this.levelUpTimeout = Mathf.Max(0f, this.levelUpTimeout - Time.deltaTime);
		if (!this.fireActive && this.levelUpTimeout <= 0f)
		{
			this.currentCameraTarget = MenuMode_SquadMember.normalCameraName;
		}
	}

	/// <summary>
	/// Smoothing by 5·deltaTime per frame. At 60 fps each frame closes about 8% of the gap to the
	/// target. The position is kept in lerpPosition, not read back from the camera, so shake
	/// offsets do not feed into the smoothing.
	/// </summary>
	private void UpdateCamera()
	{
		this.SetNormalCamera();
		this.lerpPosition = Vector3.Lerp(this.lerpPosition, this.cameraTargets[this.currentCameraTarget].position, 5f * Time.deltaTime);
		this.characterCamera.transform.rotation = Quaternion.Slerp(this.characterCamera.transform.rotation, this.cameraTargets[this.currentCameraTarget].rotation, 5f * Time.deltaTime);
		this.characterCamera.transform.position = this.lerpPosition;
	}

	/// <summary>
	/// Runs the environment load as a coroutine on the menu controller, which must finish before
	/// the floor object exists.
	/// </summary>
	public override IEnumerator Awake_Async(MenuController ctrl)
	{
		yield return MonoSingleton<MenuController>.Instance.StartCoroutine(this.LoadEnvironment());
	}

	/// <summary>
	/// One-time binding by child name, so renaming objects in the scene breaks these lookups. The
	/// promotion-complete block and the promotion stats block are skipped when their roots are
	/// missing. The prestige, general-complete and max-level timelines start inactive.
	/// </summary>
	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);
		GameObject sceneRootNode = MenuController.GetSceneRootNode(MenuMode_SquadMember.modeScene);
		this.headerStrip.Bind(Helper.FindInChildren<UIElement>(sceneRootNode, "Grid: Header Strip"));
		this.characterViewer = Helper.FindInChildren<CharacterViewer>(sceneRootNode, "CharacterViewer");
		this.characterViewer.gameObject.SetActive(true);
		this.characterStages[0] = Helper.FindInChildren(this.characterViewer.gameObject, "CharacterStage");
		this.characterStages[1] = Helper.FindInChildren(this.characterViewer.gameObject, "CharacterStageWaitingForPromotion");
		this.characterBackgroundTimeline = Helper.FindInChildren<ZALVATIA.TimelineController>(this.characterViewer.gameObject, "CharacterBackgroundTimeline");
		this.levelUpEffect = Helper.FindInChildren<ZALVATIA.TimelineController>(sceneRootNode, "UI_LevelUP_Effect");
		this.levelUpTint = this.levelUpEffect.GetComponent<MaterialColorTintMessage>();
		this.promotionCompleteTimeline = Helper.FindInChildren<ZALVATIA.TimelineController>(sceneRootNode, "PF_HUD_PromotionComplete");
		if (this.promotionCompleteTimeline != null)
		{
			this.promotionCompleteBadgeOld.Bind(Helper.FindInChildren<UITextBlockCustom>(this.promotionCompleteTimeline, "Text: RankOLD"), Helper.FindInChildren<HUDImageQuad>(this.promotionCompleteTimeline, "Image: Rank GeneralOld"), Helper.FindInChildren<UITextBlockCustom>(this.promotionCompleteTimeline, "Text: RankstarGeneralOld"), Helper.FindInChildren(this.promotionCompleteTimeline.gameObject, "2StarGeneralOld"));
			this.promotionCompleteBadgeNew.Bind(Helper.FindInChildren<UITextBlockCustom>(this.promotionCompleteTimeline, "Text: RankNew"), Helper.FindInChildren<HUDImageQuad>(this.promotionCompleteTimeline, "Image: Rank GeneralNew"), Helper.FindInChildren<UITextBlockCustom>(this.promotionCompleteTimeline, "Text: RankstarGeneralNew"), Helper.FindInChildren(this.promotionCompleteTimeline.gameObject, "2StarGeneralNew"));
			this.promotionCompleteTimeline.gameObject.SetActive(false);
			// The callback decides at the end event whether the timeline halts or continues.
			this.promotionCompleteTimeline.EventCallback = new ZALVATIA.TimelineController.EventCallbackDelegate(this.PromotionCompleteTimelineEventCallback);
			this.uiGridPromotionCompleteMain = Helper.FindInChildren<UIGrid>(this.promotionCompleteTimeline.gameObject, "Grid (1)");
			this.uiGridPromotionCompleteGeneral = Helper.FindInChildren<UIGrid>(this.promotionCompleteTimeline.gameObject, "Grid StatsLocked");
			this.uiGridPromotionCompleteBuff = Helper.FindInChildren<UIGrid>(this.promotionCompleteTimeline.gameObject, "Grid GenBuffAdd");
			// The timeline's parent is switched on while the timeline itself stays inactive. A
			// later SetActive(true) on the timeline alone is then enough to show it.
			this.promotionCompleteTimeline.transform.parent.gameObject.SetActive(true);
			this.promotionRankElement[0] = Helper.FindInChildren<UIElement>(sceneRootNode, "Privaterank");
			this.promotionRankElement[1] = Helper.FindInChildren<UIElement>(sceneRootNode, "CoporalRank");
			this.promotionRankElement[2] = Helper.FindInChildren<UIElement>(sceneRootNode, "SergentRank");
			this.promotionRankElement[3] = Helper.FindInChildren<UIElement>(sceneRootNode, "MajorRank");
			this.promotionRankElement[4] = Helper.FindInChildren<UIElement>(sceneRootNode, "ColonelRank");
			this.promotionRankElement[5] = Helper.FindInChildren<UIElement>(sceneRootNode, "GeneralRank");
		}
		this.prestigeTimeline = Helper.FindInChildren<ZALVATIA.TimelineController>(sceneRootNode, "PF_HUD_Prestige");
		this.prestigeTimeline.gameObject.SetActive(false);
		GameObject prestigeStats = Helper.FindInChildren<UIGrid>(sceneRootNode, "PrestigeStats").gameObject;
		this.uiTextBlockPrestigeHP = Helper.FindInChildren<UITextBlock>(prestigeStats, "TextBlock: HP");
		this.uiTextBlockPrestigeHPDelta = Helper.FindInChildren<UITextBlock>(prestigeStats, "TextBlock: HP delta");
		this.uiTextBlockPrestigeATK = Helper.FindInChildren<UITextBlock>(prestigeStats, "TextBlock: ATK");
		this.uiTextBlockPrestigeATKDelta = Helper.FindInChildren<UITextBlock>(prestigeStats, "TextBlock: ATK delta");
		this.uiTextBlockPrestigeLevel = Helper.FindInChildren<UITextBlock>(prestigeStats, "TextBlock: XP");
		this.uiImagePrestigeLevel = Helper.FindInChildren<UIImage>(prestigeStats, "Image: XP");
		for (int i = 0; i < this.cameraNames.Length; i++)
		{
			string cameraName = this.cameraNames[i];
			this.cameraTargets[cameraName] = Helper.FindInChildren<Transform>(this.characterViewer, cameraName);
		}
		this.characterCamera = Helper.FindInChildren<Camera>(this.characterViewer, "Camera");
		this.gymBench = Helper.FindInChildren<Transform>(sceneRootNode, "GYM_Bench");
		ZALVATIA.TimelineController generalCompleteTimeline = Helper.FindInChildren<ZALVATIA.TimelineController>(sceneRootNode, "PF_HUD_PromotionGeneralComplete");
		if (generalCompleteTimeline != null)
		{
			generalCompleteTimeline.gameObject.SetActive(false);
		}
		this.uiGridGeneralBuffs = Helper.FindInChildren<UIGrid>(sceneRootNode, "Grid: GeneralBuffs");
		this.buttonAddBuff.Bind(Helper.FindInChildren<UIButton>(this.uiGridGeneralBuffs.gameObject, "UI Purchase Button: Accept"), new Action<UIControl>(this.OnAddBuff), false, false);
		this.buttonChangeBuff.Bind(Helper.FindInChildren<UIButton>(this.uiGridGeneralBuffs.gameObject, "UI Purchase Button: Change"), new Action<UIControl>(this.OnChangeBuff), false, false);
		this.uiTextBlockBuff = Helper.FindInChildren<UITextBlock>(sceneRootNode, "TextBlock:BuffName");
		this.uiTextBlockStarLevel = Helper.FindInChildren<UITextBlock>(sceneRootNode, "TextBlock: BigStarGeneral");
		this.uiElementFavourite = Helper.FindInChildren<UIElement>(sceneRootNode, "Grid: Favourite");
		this.uiImageFavouriteToggle = Helper.FindInChildren<UIImage>(this.uiElementFavourite, "Image: FavouriteToggle");
		this.uiImageFavouriteTooltip = Helper.FindInChildren<UIImage>(this.uiElementFavourite, "Image: FavouriteTooltip");
		this.uiButtonFavouriteToggle = Helper.FindInChildren<UIButton>(this.uiElementFavourite, "Button: FavouriteToggle");
		this.uiButtonFavouriteTooltip = Helper.FindInChildren<UIButton>(this.uiElementFavourite, "Button: FavouriteTooltip");
		this.uiButtonFireToggle = Helper.FindInChildren<UIButton>(sceneRootNode, "Button:FireToggle");
		this.uiGridPromotionStats = Helper.FindInChildren<UIGrid>(sceneRootNode, "PromotionStats");
		if (this.uiGridPromotionStats != null)
		{
			this.promotionStatsEventHP = Helper.FindInChildren<ZALVATIA.TimelineThread>(this.uiGridPromotionStats, "Event:Hitpoints");
			this.promotionStatsEventATK = Helper.FindInChildren<ZALVATIA.TimelineThread>(this.uiGridPromotionStats, "Event:Attackpoints");
			this.promotionStatsEventLevel = Helper.FindInChildren<ZALVATIA.TimelineThread>(this.uiGridPromotionStats, "Event:Levelbar");
			this.uiGridPromotionStats.Visibility = UIElement.VisibilityType.Hidden;
			this.uiTextBlockPromotionStatsHP = Helper.FindInChildren<UITextBlock>(this.uiGridPromotionStats, "TextBlock: HP");
			this.uiTextBlockPromotionStatsATK = Helper.FindInChildren<UITextBlock>(this.uiGridPromotionStats, "TextBlock: ATK");
			this.uiTextBlockPromotionStatsHPDelta = Helper.FindInChildren<UITextBlock>(this.uiGridPromotionStats, "TextBlock: HP delta");
			this.uiTextBlockPromotionStatsATKDelta = Helper.FindInChildren<UITextBlock>(this.uiGridPromotionStats, "TextBlock: ATK delta");
			this.uiTextBlockPromotionStatsLevel = Helper.FindInChildren<UITextBlock>(this.uiGridPromotionStats, "TextBlock: XP");
			this.uiImagePromotionStatsLevel = Helper.FindInChildren<UIImage>(this.uiGridPromotionStats, "Image: XP");
		}
		this.maxLevelTimeline = Helper.FindInChildren<ZALVATIA.TimelineController>(sceneRootNode, "PF_HUD_MAXLevel");
		this.maxLevelTimeline.gameObject.SetActive(false);
	}

	/// <summary>
	/// Prefers the pending local copy so unsent level-ups show on screen. Otherwise it finds the
	/// profile card by squadCardIID, and the result may be null.
	/// </summary>
	private MetaCard GetSquadCard()
	{
		if (this.pendingSquadCard != null)
		{
			return this.pendingSquadCard;
		}
		return MonoSingletonAuto<ProfileManager>.Instance.FindCard(MenuMode_SquadMember.squadCardIID);
	}

	/// <summary>
	/// Maps ranks 1 to 6 to fixed English names. Any other value gives an empty string.
	/// </summary>
	private string GetRankName(int rank)
	{
		switch (rank)
		{
		case 1:
			return "Private";
		case 2:
			return "Corporal";
		case 3:
			return "Sergeant";
		case 4:
			return "Major";
		case 5:
			return "Colonel";
		case 6:
			return "General";
		default:
			return string.Empty;
		}
	}

	private void SetPromotingBackground(bool promoting)
	{
		GameObject promotionScene = Helper.FindInChildren<Transform>(this.characterViewer, "PromotionScene").gameObject;
		promotionScene.SetActive(promoting);
	}

	public override bool CanBeginTransitionIn()
	{
		return this.characterIsShowing;
	}

	/// <summary>
	/// Rebinds the rank strip, the info strip and the buff buttons on every entry. The strips must
	/// be bound before InitMenuScene populates them, and handlers are added only afterwards.
	/// </summary>
	public override void Begin(MenuController menuController, int prevMode)
	{
		this.characterIsShowing = false;
		base.Begin(menuController, prevMode);
		this.itemInfoStrip.OnBegin(menuController, prevMode);
		GameObject sceneRootNode = MenuController.GetSceneRootNode(MenuMode_SquadMember.modeScene);
		this.rankStrip.Bind(Helper.FindInChildren<UIElement>(sceneRootNode, "Grid: Rank Strip"));
		this.itemInfoStrip.Bind(Helper.FindInChildren(sceneRootNode, "UI Item Info Strip"), new Action<UIControl>(this.OnClickLevelUp), new Action<UIControl>(this.OnClickFinishNow), new Action(this.OnFinishedPromotion), null, true);
		this.uiGridGeneralBuffs = Helper.FindInChildren<UIGrid>(sceneRootNode, "Grid: GeneralBuffs");
		this.buttonAddBuff.Bind(Helper.FindInChildren<UIButton>(this.uiGridGeneralBuffs.gameObject, "UI Purchase Button: Accept"), new Action<UIControl>(this.OnAddBuff), false, false);
		this.buttonChangeBuff.Bind(Helper.FindInChildren<UIButton>(this.uiGridGeneralBuffs.gameObject, "UI Purchase Button: Change"), new Action<UIControl>(this.OnChangeBuff), false, false);
		this.uiTextBlockBuff = Helper.FindInChildren<UITextBlock>(sceneRootNode, "TextBlock:BuffName");
		this.uiTextBlockStarLevel = Helper.FindInChildren<UITextBlock>(sceneRootNode, "TextBlock: BigStarGeneral");
		this.InitMenuScene(menuController);
		this.AddButtonHandlers();
		ModalTopStripDialog.ShowBackButton(null, 0, 0);
		ModalBottomStripDialog.EnterUsingBackButton(true);
	}

	/// <summary>
	/// Populates, shows the character, then snaps the camera straight to the normal target so it
	/// does not glide from where it was last left.
	/// </summary>
	private void PopulateFirstTime(bool refreshCharacterModel)
	{
		this.PopulateSquadMemberDetails(false);
		this.ShowCharacter(refreshCharacterModel);
		MenuController.ForceUIRootUpdate(MenuMode_SquadMember.modeScene);
		this.levelUpTimeout = 0f;
		this.currentCameraTarget = MenuMode_SquadMember.normalCameraName;
		this.lerpPosition = this.cameraTargets[MenuMode_SquadMember.normalCameraName].position;
		this.characterCamera.transform.rotation = this.cameraTargets[this.currentCameraTarget].rotation;
		if (this.playPromotion && this.promotionCompleteTimeline != null)
		{
			this.playPromotion = false;
			// Input stays off until the coroutine has shown the timeline and turned it back on,
			// one frame later.
			UIManager.ProcessControlEvents = false;
			MonoSingleton<MenuController>.Instance.StartCoroutine(this.PlayPromotionEffect_Async());
		}
		else
		{
			this.promotionCompleteTimeline.gameObject.SetActive(false);
		}
		this.UpdateTutorialArrow(true);
		if (this.floorGO != null)
		{
			this.floorGO.SetActive(true);
		}
	}

	/// <summary>
	/// Finds the previous definition as the first one whose levelUpID equals the current
	/// friendlyID. It builds a temporary card for it with the live card's base stats and prestige,
	/// fills the old and new badges, waits one frame, then plays the promotion timeline while
	/// counting the stats up.
	/// </summary>
	private IEnumerator PlayPromotionEffect_Async()
	{
		MetaCard squadCard = this.GetSquadCard();
		SquadCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(squadCard.FID);
		int rankIndex = cardDef.rank;
		SquadCardDefinition prevCardDef = null;
		using (IEnumerator<SquadCardDefinition> squadCardDefs = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions<SquadCardDefinition>().GetEnumerator())
		{
			while (squadCardDefs.MoveNext())
			{
				SquadCardDefinition candidateDef = squadCardDefs.Current;
				if (candidateDef.levelUpID == cardDef.friendlyID)
				{
					prevCardDef = candidateDef;
					break;
				}
			}
		}
		MetaCard prevCard = new MetaCard();
		if (prevCardDef != null)
		{
			prevCard.FID = prevCardDef.friendlyID;
			prevCard.BaseAP = squadCard.BaseAP;
			prevCard.BaseHP = squadCard.BaseHP;
			prevCard.PrestigeLevel = squadCard.PrestigeLevel;
		}
		this.promotionCompleteBadgeOld.PopulateForPrevious(rankIndex, squadCard.BuffCount());
		this.promotionCompleteBadgeNew.PopulateForActive(rankIndex, squadCard.BuffCount());
		yield return null;
		// Rank icons past the card's maximum rank are collapsed. For example, maxRank 5 hides only
		// the sixth.
		int maxRank = SquadCardDefinition.GetMaxRank(cardDef);
		for (int i = 0; i < this.promotionRankElement.Length; i++)
		{
			if (this.promotionRankElement[i] != null)
			{
				if (i < maxRank)
				{
					this.promotionRankElement[i].Visibility = UIElement.VisibilityType.Visible;
				}
				else
				{
					this.promotionRankElement[i].Visibility = UIElement.VisibilityType.Collapsed;
				}
			}
		}
		this.promotionCompleteTimeline.gameObject.SetActive(true);
		this.promotionCompleteTimeline.Time = 0f;
		UIManager.ProcessControlEvents = true;
		if (this.uiGridPromotionStats != null)
		{
			SquadCardDefinition maxCardDef = cardDef.GetMaxLevelDef();
			MetaCard maxLevelCard = new MetaCard();
			maxLevelCard.FID = maxCardDef.friendlyID;
			maxLevelCard.BaseAP = squadCard.BaseAP;
			maxLevelCard.BaseHP = squadCard.BaseHP;
			maxLevelCard.PrestigeLevel = squadCard.PrestigeLevel;
			float maxHP = SquadCardDefinition.GetHP(maxLevelCard);
			float hp = SquadCardDefinition.GetHP(prevCard);
			float maxATK = SquadCardDefinition.GetATK(maxLevelCard);
			float atk = SquadCardDefinition.GetATK(prevCard);
			this.uiGridPromotionStats.gameObject.SetActive(true);
			this.uiGridPromotionStats.Visibility = UIElement.VisibilityType.Visible;
			this.uiTextBlockPromotionStatsLevel.TextManagerMessage = string.Empty;
			this.uiTextBlockPromotionStatsHP.TextManagerMessage = string.Empty;
			this.uiTextBlockPromotionStatsHPDelta.TextManagerMessage = string.Empty;
			this.uiTextBlockPromotionStatsATK.TextManagerMessage = string.Empty;
			this.uiTextBlockPromotionStatsATKDelta.TextManagerMessage = string.Empty;
			// Shows "L/L" first, where L is the previous definition's level, meaning the old rank
			// was full.
			this.uiTextBlockPromotionStatsLevel.Text = prevCardDef.level.ToString() + "/" + prevCardDef.level.ToString();
			this.uiTextBlockPromotionStatsHP.Text = MenuMode_Helpers.FormatNumber(Mathf.FloorToInt(hp));
			this.uiTextBlockPromotionStatsHPDelta.Text = "+" + MenuMode_Helpers.FormatNumber(Mathf.FloorToInt(maxHP - hp));
			this.uiTextBlockPromotionStatsATK.Text = MenuMode_Helpers.FormatNumber(Mathf.FloorToInt(atk));
			this.uiTextBlockPromotionStatsATKDelta.Text = "+" + MenuMode_Helpers.FormatNumber(Mathf.FloorToInt(maxATK - atk));
			bool doneStatLevel = false;
			bool doneStatHP = false;
			bool doneStatATK = false;
			// Picks a panel. Ranks below 6 get the main panel. Rank 6 without buffs gets the
			// locked-stats general panel. Rank 6 with buffs gets the buff panel.
			if (cardDef.rank < 6)
			{
				this.uiGridPromotionCompleteMain.Visibility = UIElement.VisibilityType.Visible;
				this.uiGridPromotionCompleteGeneral.Visibility = UIElement.VisibilityType.Collapsed;
				this.uiGridPromotionCompleteBuff.Visibility = UIElement.VisibilityType.Collapsed;
			}
			else if (squadCard.BuffCount() == 0)
			{
				this.uiGridPromotionCompleteMain.Visibility = UIElement.VisibilityType.Collapsed;
				this.uiGridPromotionCompleteGeneral.Visibility = UIElement.VisibilityType.Visible;
				this.uiGridPromotionCompleteBuff.Visibility = UIElement.VisibilityType.Collapsed;
			}
			else
			{
				this.uiGridPromotionCompleteMain.Visibility = UIElement.VisibilityType.Collapsed;
				this.uiGridPromotionCompleteGeneral.Visibility = UIElement.VisibilityType.Collapsed;
				this.uiGridPromotionCompleteBuff.Visibility = UIElement.VisibilityType.Visible;
			}
			// Runs every frame until the timeline passes the end of all three threads. A thread
			// whose start or end time is 0 is skipped that frame and does not count as done.
			while (!doneStatLevel || !doneStatHP || !doneStatATK)
			{
				if (!doneStatLevel && this.promotionStatsEventLevel.StartTime != 0f && this.promotionStatsEventLevel.EndTime != 0f)
				{
					float levelProgress = (this.promotionCompleteTimeline.Time - this.promotionStatsEventLevel.StartTime) / (this.promotionStatsEventLevel.EndTime - this.promotionStatsEventLevel.StartTime);
					// Stretches progress by 1.2 around 0.5, then clamps it. Raw 0.083 maps to 0
					// and raw 0.917 maps to 1, so the bar finishes slightly before the thread
					// ends.
					levelProgress = (levelProgress - 0.5f) * 1.2f + 0.5f;
					levelProgress = Mathf.Min(1f, Mathf.Max(0f, levelProgress));
					// The fill runs from full to empty while the level counts down. Example:
					// previous level 10 at progress 0.5 gives 1 + (int)(0.5·9) = 5, shown as
					// "5/10". At the end it reads "1/" plus the new rank's top level.
					this.uiImagePromotionStatsLevel.FillAmount = 1f - levelProgress;
					if (levelProgress < 1f)
					{
						this.uiTextBlockPromotionStatsLevel.Text = (1 + (int)((1f - levelProgress) * (prevCardDef.level - 1))).ToString() + "/" + prevCardDef.level.ToString();
					}
					else
					{
						this.uiTextBlockPromotionStatsLevel.Text = "1/" + maxCardDef.level.ToString();
					}
					doneStatLevel = (this.promotionCompleteTimeline.Time >= this.promotionStatsEventLevel.EndTime);
				}
				if (!doneStatHP && this.promotionStatsEventHP.StartTime != 0f && this.promotionStatsEventHP.EndTime != 0f)
				{
					float hpProgress = (this.promotionCompleteTimeline.Time - this.promotionStatsEventHP.StartTime) / (this.promotionStatsEventHP.EndTime - this.promotionStatsEventHP.StartTime);
					// HP counts from the previous definition's value up to the new rank's
					// max-level value. The 1.01 stretch makes it land on the final number just
					// before the thread ends.
					hpProgress = (hpProgress - 0.5f) * 1.01f + 0.5f;
					hpProgress = Mathf.Min(1f, Mathf.Max(0f, hpProgress));
					this.uiTextBlockPromotionStatsHP.Text = MenuMode_Helpers.FormatNumber(Mathf.FloorToInt(hp + (maxHP - hp) * hpProgress));
					doneStatHP = (this.promotionCompleteTimeline.Time >= this.promotionStatsEventHP.EndTime);
				}
				if (!doneStatATK && this.promotionStatsEventATK.StartTime != 0f && this.promotionStatsEventATK.EndTime != 0f)
				{
					float atkProgress = (this.promotionCompleteTimeline.Time - this.promotionStatsEventATK.StartTime) / (this.promotionStatsEventATK.EndTime - this.promotionStatsEventATK.StartTime);
					atkProgress = (atkProgress - 0.5f) * 1.01f + 0.5f;
					atkProgress = Mathf.Min(1f, Mathf.Max(0f, atkProgress));
					this.uiTextBlockPromotionStatsATK.Text = MenuMode_Helpers.FormatNumber(Mathf.FloorToInt(atk + (maxATK - atk) * atkProgress));
					doneStatATK = (this.promotionCompleteTimeline.Time >= this.promotionStatsEventATK.EndTime);
				}
				yield return null;
			}
		}
		// A general with buffs gets the buff panel. Accept just repopulates the screen. Change
		// costs the first squadGeneralSpinBuffCost entry. It shows the newest buff (the last
		// index) and the star count.
		if (cardDef.rank == 6 && squadCard.BuffCount() > 0)
		{
			this.uiGridGeneralBuffs.gameObject.SetActive(true);
			this.uiGridGeneralBuffs.Visibility = UIElement.VisibilityType.Visible;
			this.buttonAddBuff.PopulateForText(TextManager.Msg("SQUADEVO_AcceptBuff"), null);
			this.buttonChangeBuff.PopulateForCommodity(MetaConstsManager.metaConsts.squadGeneralSpinBuffCost[0], TextManager.Msg("SQUADEVO_ChangeBuff"));
			this.buttonAddBuff.AddButtonHandlers();
			this.buttonChangeBuff.AddButtonHandlers();
			this.uiTextBlockBuff.Text = TextManager.Msg("BUFFDESC_" + squadCard.Buff(squadCard.BuffCount() - 1));
			this.uiTextBlockStarLevel.Text = squadCard.BuffCount().ToString();
		}
		yield break;
	}

	/// <summary>
	/// At the event named "Event: End", the timeline halts unless mouse button 0 is held, in which
	/// case it continues. All other events continue.
	/// </summary>
	private ZALVATIA.TimelineEventCallbackData.ReturnType PromotionCompleteTimelineEventCallback(ZALVATIA.TimelineEventCallbackData cbData)
	{
		if (cbData.EventType == ZALVATIA.TimelineEventCallbackData.EventTypeEnum.Event && cbData.TimelineEvent.name == "Event: End")
		{
			return (!Input.GetMouseButton(0)) ? ZALVATIA.TimelineEventCallbackData.ReturnType.Halt : ZALVATIA.TimelineEventCallbackData.ReturnType.Continue;
		}
		return ZALVATIA.TimelineEventCallbackData.ReturnType.Continue;
	}

	/// <summary>
	/// Returns false because the real mode change happens later, through base.Change in the commit
	/// callback. With nothing pending, that callback runs at once.
	/// </summary>
	public override bool Change(MenuController menuController, int nextMode)
	{
		if (this.processingModeChange)
		{
			return false;
		}
		this.processingModeChange = true;
		this.CommitLevelUps(delegate
		{
			this.processingModeChange = false;
			base.Change(menuController, nextMode);
		});
		return false;
	}

	/// <summary>
	/// Leaves the screen: releases the character and its skin, closes any promotion tutorial arrow,
	/// hides the effects and floor, and removes handlers. Pending level-ups are not committed here,
	/// since Change does that first.
	/// </summary>
	public override void End(MenuController menuController, int nextMode)
	{
		this.characterViewer.Release();
		this.trackingFireToggle = false;
		if (this.tutorialPromotionInProgress)
		{
			MonoSingletonAuto<TutorialEventManager>.Instance.Consume("promoteSquad_1");
			this.tutorialPromotionInProgress = false;
			UITutorialArrow.Remove();
		}
		// The upgrade tutorial is consumed only when it is active, "upgradeSquadOutOfMedals" is
		// done, and it is the active tutorial ID.
		if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("upgradeSquad_1") && MonoSingletonAuto<TutorialEventManager>.Instance.CheckDone("upgradeSquadOutOfMedals") && !string.IsNullOrEmpty(MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveTutorialID()) && MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveTutorialID() == "upgradeSquad_1")
		{
			MonoSingletonAuto<TutorialEventManager>.Instance.Consume("upgradeSquad_1");
			MonoSingletonAuto<TutorialEventManager>.Instance.SetActiveTutorialID(null);
		}
		if (this.characterViewer != null)
		{
			// Skin scale and rotation are put back only if they were recorded, so each record is
			// restored once.
			if (this.haveOriginalCharacterRST)
			{
				this.characterViewer.SetSkinScale(this.originalCharacterScale);
				this.characterViewer.SetSkinRotation(this.originalCharacterRotation);
				this.haveOriginalCharacterRST = false;
			}
			this.characterViewer.ReleaseSkin();
		}
		this.itemInfoStrip.CleanUp();
		this.RemoveButtonHandlers();
		this.levelUpEffect.gameObject.SetActive(false);
		this.shakeController.ResetShake(1f, 1f);
		this.currentCameraTarget = MenuMode_SquadMember.normalCameraName;
		if (this.floorGO != null)
		{
			this.floorGO.SetActive(false);
		}
		ModalTopStripDialog.HideBackButton();
		ModalBottomStripDialog.LeaveUsingBackButton();
		base.End(menuController, nextMode);
	}

	/// <summary>
	/// Only the interior environment is released here. The floor instance is turned off in End.
	/// </summary>
	public override void Shutdown(MenuController menuController)
	{
		this.ReleaseEnvironment();
		base.Shutdown(menuController);
	}

	private void InitMenuScene(MenuController menuController)
	{
		this.PopulateFirstTime(true);
	}

	/// <summary>
	/// Order matters: camera placement must come before shake, which adds its offset to the placed
	/// position.
	/// </summary>
	public override void Update(MenuController menuController)
	{
		base.Update(menuController);
		this.itemInfoStrip.Update();
		this.UpdateCamera();
		this.UpdateCameraShake();
		this.UpdateTargetMarkers();
		this.UpdateRotation();
		// The level-up purchase button stays hidden while the max-level banner timeline is active.
		if (this.maxLevelTimeline != null && this.maxLevelTimeline.gameObject.activeInHierarchy)
		{
			this.itemInfoStrip.GetPurchaseButtonLevelUp().SetActive(false);
		}
		else
		{
			this.itemInfoStrip.GetPurchaseButtonLevelUp().SetActive(true);
		}
	}

	/// <summary>
	/// During the level-up timeout, any drag is cancelled and yaw eases back to zero. The yaw is
	/// folded into the range up to 180, then changed by -yaw·3·deltaTime. Example: yaw 90 at 60 fps
	/// turns by -4.5° that frame.
	/// </summary>
	protected virtual void UpdateRotation()
	{
		if (this.characterViewer != null)
		{
			if (this.levelUpTimeout > 0f)
			{
				this.characterRotationVelocity = Vector3.zero;
				this.mouseDragActive = false;
				float yaw = this.characterViewer.GetSkinRotation().y % 360f;
				if (yaw > 180f)
				{
					yaw -= 360f;
				}
				this.characterViewer.SetSkinRotation(this.characterViewer.GetSkinRotation() + new Vector3(0f, -yaw * Time.deltaTime * 3f, 0f));
			}
			else
			{
				// Spin decays by 10% per frame, so the slowdown depends on frame rate.
				this.characterRotationVelocity *= 0.9f;
				if (!this.fireActive && !this.showingPromotion)
				{
					if (!this.mouseDragActive)
					{
						// A press starts a drag only if a ray from the scene camera hits no
						// collider within 1000 units. A hit on the fire toggle button is the
						// exception and still lets the drag start.
						if (Input.GetMouseButtonDown(0))
						{
							Camera sceneCamera = MenuController.GetSceneCamera(MenuController.CurrentPrimaryMenuScene());
							Ray ray = sceneCamera.ScreenPointToRay(Input.mousePosition);
							RaycastHit raycastHit;
							bool dragBlocked = Physics.Raycast(ray.origin, ray.direction, out raycastHit, 1000f);
							if (dragBlocked && raycastHit.collider.gameObject.name == "Button:FireToggle")
							{
								dragBlocked = false;
							}
							if (!dragBlocked)
							{
								this.mouseDragActive = true;
								this.previousMouseDragPos = Input.mousePosition;
								this.currentMouseDragPos = Input.mousePosition;
								this.initialMouseDragPos = Input.mousePosition;
							}
						}
					}
					else if (Input.GetMouseButtonUp(0))
					{
						this.mouseDragActive = false;
					}
					else
					{
						this.currentMouseDragPos = Input.mousePosition;
						// Horizontal drag is scaled by 1000 / screen width. Example: 54 px on a
						// 1080 px screen adds 50 to the spin, applied as degrees per second.
						this.characterRotationVelocity += 1000f * (this.currentMouseDragPos - this.previousMouseDragPos) / Screen.width;
						this.previousMouseDragPos = this.currentMouseDragPos;
					}
					if (this.characterRotationVelocity.magnitude > 0.25f)
					{
						this.trackingFireToggle = false;
					}
					this.characterViewer.SetSkinRotation(this.characterViewer.GetSkinRotation() + new Vector3(0f, -this.characterRotationVelocity.x * Time.deltaTime, 0f));
				}
			}
			if (this.gymBench != null)
			{
				// The gym bench copies the skin's rotation every frame so the two turn together.
				this.gymBench.localEulerAngles = this.characterViewer.GetSkinRotation();
			}
		}
	}

	/// <summary>
	/// Accepting a buff needs no server call. Repopulating hides the general buff panel.
	/// </summary>
	private void OnAddBuff(UIControl uiControl)
	{
		this.PopulateSquadMemberDetails(false);
	}

	/// <summary>
	/// Asks the server to reroll the card's buff. On success it shows the newest buff's
	/// description. The wait dialog is dismissed on both outcomes.
	/// </summary>
	private void OnChangeBuff(UIControl uiControl)
	{
		UIHelper.ShowServerWaitDialog(-1f);
		MonoSingletonAuto<ProfileManager>.Instance.RequestSpinBuff(this.GetSquadCard().IID, delegate(bool errorOccurred)
		{
			if (!errorOccurred)
			{
				MetaCard squadCard = this.GetSquadCard();
				this.uiTextBlockBuff.Text = TextManager.Msg("BUFFDESC_" + squadCard.Buff(squadCard.BuffCount() - 1));
				UIHelper.DismissServerWaitDialog();
			}
			else
			{
				UIHelper.DismissServerWaitDialog();
				ServerErrorHandler.ProcessServerError();
			}
		});
	}

	/// <summary>
	/// Does nothing when no card is found. It uses the pending copy when there is one.
	/// </summary>
	private void PopulateSquadMemberDetails(bool promoted = false)
	{
		MetaCard squadCard = this.GetSquadCard();
		if (squadCard == null)
		{
			return;
		}
		this.PopulateSquadMemberDetailsFromCard(squadCard, promoted, false, -1, -1f);
		this.uiElementFavourite.Visibility = UIElement.VisibilityType.Visible;
	}

	/// <summary>
	/// Fills the header, rank strip and info strip from the card's definition. The header text keys
	/// use the base ID. In pick-squad mode, the description uses "DESC_" plus the first nine
	/// characters of FID when that message exists. maxHP and maxATK pass through to the info strip,
	/// where -1 is the default.
	/// </summary>
	protected void PopulateSquadMemberDetailsFromCard(MetaCard squadCard, bool promoted = false, bool pickSquad = false, int maxHP = -1, float maxATK = -1f)
	{
		SquadCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(squadCard.FID);
		NotifyIcon_Squad.RemoveNewCard(squadCard);
		// Favourite state is shown only for cards with an instance ID.
		if (squadCard != null && squadCard.IID != null)
		{
			bool isFavouriteCard = NotifyIcon_Squad.GetIsFavouriteCard(squadCard);
			this.uiImageFavouriteTooltip.VertexColour = ((!isFavouriteCard) ? MenuMode_SquadMember.colorFavouriteTooltipInactive : MenuMode_SquadMember.colorFavouriteTooltipActive);
			this.uiImageFavouriteToggle.AtlasSprite = ((!isFavouriteCard) ? "Icon_FavOff" : "Icon_FavOn");
		}
		this.headerStrip.HideImage1();
		this.headerStrip.ShowNumber(TextManager.Msg(string.Format("CNUMBER_{0}", cardDef.baseID)));
		this.headerStrip.SetName(TextManager.Msg(string.Format("CTITLE_{0}", cardDef.baseID)), false);
		string tid = string.Format("CBODY_{0}", cardDef.baseID);
		if (pickSquad)
		{
			string descTid = string.Format("DESC_{0}", squadCard.FID.Substring(0, 9));
			if (TextManager.GetHasMessage(descTid))
			{
				tid = descTid;
			}
		}
		this.headerStrip.ShowType(TextManager.Msg(tid));
		this.headerStrip.ShowPrestigeImage(squadCard.PrestigeLevel);
		int maxRank = SquadCardDefinition.GetMaxRank(cardDef);
		this.rankStrip.Populate(cardDef.rank, maxRank, squadCard);
		this.itemInfoStrip.Populate(squadCard, this.pendingMedalsDeducted, !pickSquad, maxHP, maxATK);
		if (pickSquad)
		{
			this.itemInfoStrip.ShowMaxLevel(false);
			this.itemInfoStrip.ShowMedals(false);
		}
		else
		{
			this.itemInfoStrip.ShowMedals(true);
			this.itemInfoStrip.ShowMaxLevel(false);
		}
		// Reaching rank 1 level 1 through promotion means a prestige. The prestige timeline
		// replaces the promotion one and compares stats with a copy whose prestige level is one
		// lower.
		if (promoted && cardDef.rank == 1 && cardDef.level == 1)
		{
			this.playPromotion = false;
			this.prestigeTimeline.Time = 0f;
			this.prestigeTimeline.gameObject.SetActive(true);
			MetaCard prevPrestigeCard = new MetaCard(squadCard);
			prevPrestigeCard.PrestigeLevel--;
			float hp = SquadCardDefinition.GetHP(squadCard);
			float atk = SquadCardDefinition.GetATK(squadCard);
			float hpDelta = hp - SquadCardDefinition.GetHP(prevPrestigeCard);
			float atkDelta = atk - SquadCardDefinition.GetATK(prevPrestigeCard);
			if (this.uiTextBlockPrestigeHP != null)
			{
				this.uiTextBlockPrestigeHP.TextManagerMessage = string.Empty;
				this.uiTextBlockPrestigeHPDelta.TextManagerMessage = string.Empty;
				this.uiTextBlockPrestigeATK.TextManagerMessage = string.Empty;
				this.uiTextBlockPrestigeATKDelta.TextManagerMessage = string.Empty;
				this.uiTextBlockPrestigeLevel.TextManagerMessage = string.Empty;
				this.uiTextBlockPrestigeHP.Text = MenuMode_Helpers.FormatNumber(hp);
				this.uiTextBlockPrestigeHPDelta.Text = "+" + MenuMode_Helpers.FormatNumber(hpDelta);
				this.uiTextBlockPrestigeATK.Text = MenuMode_Helpers.FormatNumber(atk);
				this.uiTextBlockPrestigeATKDelta.Text = "+" + MenuMode_Helpers.FormatNumber(atkDelta);
				// The level text is fixed at "1/15" with an empty bar, not taken from the
				// definition.
				this.uiTextBlockPrestigeLevel.Text = "1/15";
				this.uiImagePrestigeLevel.FillAmount = 0f;
			}
		}
		// The general buff panel is hidden on every populate. Only the promotion coroutine shows
		// it.
		this.uiGridGeneralBuffs.Visibility = UIElement.VisibilityType.Hidden;
	}

	/// <summary>
	/// A card with upgrade time left is shown in the waiting-for-promotion scene and pose. When
	/// refreshing, any recorded skin transform is restored, the old character is released and a new
	/// one spawned. The pose is set, and the character marked as showing, in the spawn callback.
	/// </summary>
	private void ShowCharacter(bool refreshCharacterModel)
	{
		MetaCard squadCard = this.GetSquadCard();
		if (squadCard == null)
		{
			return;
		}
		SquadCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(squadCard.FID);
		SquadCardDefinition baseCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(cardDef.baseID);
		bool promoting = true && squadCard.TimeTillUpgrade().TotalSeconds > 0.0;
		this.showingPromotion = promoting;
		this.SetPromotingBackground(promoting);
		if (refreshCharacterModel)
		{
			if (this.haveOriginalCharacterRST)
			{
				this.characterViewer.SetSkinScale(this.originalCharacterScale);
				this.characterViewer.SetSkinRotation(this.originalCharacterRotation);
				this.haveOriginalCharacterRST = false;
			}
			this.characterViewer.Release();
			this.characterViewer.SpawnCharacter(squadCard, delegate(bool err)
			{
				WeaponDatabase.WeaponDBItem weaponItem = WeaponDatabase.GetWeaponByID(squadCard.Weapon);
				float weaponAnimIndex = weaponItem.GetWeaponAnimIndex();
				this.characterViewer.SetWeaponPose(weaponAnimIndex, 0f, null, promoting);
				this.characterIsShowing = true;
			});
		}
		else
		{
			WeaponDatabase.WeaponDBItem weaponItem = WeaponDatabase.GetWeaponByID(squadCard.Weapon);
			float weaponAnimIndex = weaponItem.GetWeaponAnimIndex();
			this.characterViewer.SetWeaponPose(weaponAnimIndex, 0f, null, promoting);
		}
	}

	/// <summary>
	/// Handlers are added with +=, so every call must be paired with RemoveButtonHandlers. That
	/// clears all handlers on these buttons, or repeated Begin calls would stack them.
	/// </summary>
	private void AddButtonHandlers()
	{
		this.itemInfoStrip.AddButtonHandlers();
		this.uiButtonFavouriteToggle.onClickEvent += new Action<UIControl>(this.OnClickFavouriteToggle);
		this.uiButtonFavouriteToggle.onLeaveEvent += new Action<UIControl>(this.OnLeaveFavouriteToggle);
		this.uiButtonFavouriteToggle.onReleaseEvent += new Action<UIControl>(this.OnReleaseFavouriteToggle);
		this.uiButtonFavouriteTooltip.onClickEvent += new Action<UIControl>(this.OnClickFavouriteTooltip);
		this.uiButtonFavouriteTooltip.onLeaveEvent += new Action<UIControl>(this.OnLeaveFavouriteTooltip);
		this.uiButtonFavouriteTooltip.onReleaseEvent += new Action<UIControl>(this.OnReleaseFavouriteTooltip);
		this.uiButtonFireToggle.onClickEvent += new Action<UIControl>(this.OnClickFireToggle);
		this.uiButtonFireToggle.onReleaseEvent += new Action<UIControl>(this.OnReleaseFireToggle);
	}

	private void RemoveButtonHandlers()
	{
		this.itemInfoStrip.RemoveButtonHandlers();
		this.uiButtonFavouriteToggle.ResetAllEvents();
		this.uiButtonFavouriteTooltip.ResetAllEvents();
		this.uiButtonFireToggle.ResetAllEvents();
	}

	private void OnClickFavouriteToggle(UIControl uiControl)
	{
		this.uiImageFavouriteToggle.VertexColour = MenuMode_SquadMember.colorFavouriteToggleHilight;
	}

	private void OnLeaveFavouriteToggle(UIControl uiControl)
	{
		this.uiImageFavouriteToggle.VertexColour = MenuMode_SquadMember.colorFavouriteToggleDefault;
	}

	/// <summary>
	/// Toggles favourite on the profile card looked up by ID, not on any pending copy, then
	/// refreshes the star sprite and tooltip tint.
	/// </summary>
	private void OnReleaseFavouriteToggle(UIControl uiControl)
	{
		this.uiImageFavouriteToggle.VertexColour = MenuMode_SquadMember.colorFavouriteToggleDefault;
		MetaCard squadCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(MenuMode_SquadMember.squadCardIID);
		if (squadCard != null)
		{
			NotifyIcon_Squad.ToggleFavouriteCard(squadCard);
			bool isFavouriteCard = NotifyIcon_Squad.GetIsFavouriteCard(squadCard);
			this.uiImageFavouriteTooltip.VertexColour = ((!isFavouriteCard) ? MenuMode_SquadMember.colorFavouriteTooltipInactive : MenuMode_SquadMember.colorFavouriteTooltipActive);
			this.uiImageFavouriteToggle.AtlasSprite = ((!isFavouriteCard) ? "Icon_FavOff" : "Icon_FavOn");
		}
	}

	private void OnClickFavouriteTooltip(UIControl uiControl)
	{
	}

	private void OnLeaveFavouriteTooltip(UIControl uiControl)
	{
	}

	private void OnReleaseFavouriteTooltip(UIControl uiControl)
	{
		MetaCard squadCard = this.GetSquadCard();
		bool isFavourite = squadCard != null && NotifyIcon_Squad.GetIsFavouriteCard(squadCard);
		string text = (!isFavourite) ? TextManager.Msg("TOOLTIP_SquadFavourite_Inactive") : TextManager.Msg("TOOLTIP_SquadFavourite_Active");
		ModalToolTipDialog.ShowTip(this.uiButtonFavouriteTooltip, text, ModalToolTipDialog.HorizontalLayout.Auto, ModalToolTipDialog.VerticalLayout.Auto, null, null);
	}

	/// <summary>
	/// Firing is refused during the level-up camera, while waiting for a promotion, and while the
	/// promotion-complete timeline is active.
	/// </summary>
	protected virtual bool CanFire()
	{
		return this.levelUpTimeout <= 0f && !this.showingPromotion && !this.promotionCompleteTimeline.gameObject.activeInHierarchy;
	}

	private void OnClickFireToggle(UIControl uiControl)
	{
		if (!this.CanFire())
		{
			return;
		}
		this.trackingFireToggle = true;
	}

	/// <summary>
	/// Release acts as a toggle. It stops firing if active. Otherwise it starts firing only if the
	/// press armed tracking and no drag has cleared it.
	/// </summary>
	private void OnReleaseFireToggle(UIControl uiControl)
	{
		if (this.fireActive)
		{
			this.FireEnd();
		}
		else if (this.trackingFireToggle)
		{
			this.FireStart();
		}
	}

	/// <summary>
	/// Snaps the camera to the test-fire target instead of gliding there, faces the skin forward,
	/// tells the enemy AI to start, and switches the camera's culling mask. FireEnd reverses each
	/// step.
	/// </summary>
	private void FireStart()
	{
		if (!this.fireActive)
		{
			this.fireActive = true;
			this.currentCameraTarget = MenuMode_SquadMember.testFireCameraName;
			if (this.characterViewer.EnemyInstance() != null)
			{
				this.characterViewer.EnemyInstance().aiBrain.UserEvent("UIFireStart", null);
			}
			this.characterViewer.SetSkinRotation(Vector3.zero);
			this.lerpPosition = this.cameraTargets[this.currentCameraTarget].position;
			this.characterCamera.transform.rotation = this.cameraTargets[this.currentCameraTarget].rotation;
			this.characterCamera.cullingMask = -2147481584;
		}
	}

	private void FireEnd()
	{
		if (this.fireActive)
		{
			this.fireActive = false;
			this.currentCameraTarget = MenuMode_SquadMember.normalCameraName;
			if (this.characterViewer.EnemyInstance() != null)
			{
				this.characterViewer.EnemyInstance().aiBrain.UserEvent("UIFireEnd", null);
			}
			this.lerpPosition = this.cameraTargets[this.currentCameraTarget].position;
			this.characterCamera.transform.rotation = this.cameraTargets[this.currentCameraTarget].rotation;
			this.characterCamera.cullingMask = -2147483632;
		}
	}

	/// <summary>
	/// Ends any test fire, then does nothing while a timed upgrade is still running. A same-rank,
	/// higher-level next definition is handled locally as a pending level-up. Any other next
	/// definition is a promotion: pending taps are committed first, then a dialog opens. A card
	/// with no next definition does nothing.
	/// </summary>
	public virtual void OnClickLevelUp(UIControl uiControl)
	{
		this.FireEnd();
		MetaCard squadCard = this.GetSquadCard();
		SquadCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(squadCard.FID);
		if (squadCard.LevelUpTime != null && squadCard.LevelUpTime.IsValid() && squadCard.LevelUpTime.IsInTheFuture())
		{
			return;
		}
		SquadCardDefinition nextDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(cardDef.levelUpID);
		if (nextDef != null)
		{
			if (cardDef.rank == nextDef.rank && cardDef.level < nextDef.level)
			{
				string commodityName;
				int medalLevelUpCost = this.GetMedalLevelUpCost(cardDef, out commodityName);
				// Affordability counts medals already spent by pending taps. If short, pending
				// taps are committed first so the dialog shows the owned amount after the server
				// has updated.
				if (commodityName != null && medalLevelUpCost > MonoSingletonAuto<ProfileManager>.Instance.Commodity(commodityName) - this.pendingMedalsDeducted)
				{
					this.CommitLevelUps(delegate
					{
						Fabric.EventManager.Instance.PostEvent("Hud/InsufficientFunds");
						// Uses the commodity-specific prompt when that message exists, otherwise
						// the generic one. It then fills in <COMMODITY>, <OWNED> and <REQUIRED>.
						string tid = "PURCHASECONFIRMATION_NotEnough_Prompt_" + commodityName;
						if (!TextManager.GetHasMessage(tid))
						{
							tid = "PURCHASECONFIRMATION_NotEnough_Prompt";
						}
						tid = TextManager.Msg(tid);
						tid = tid.Replace("<COMMODITY>", TextManager.Msg(commodityName));
						tid = tid.Replace("<OWNED>", MenuMode_Helpers.FormatNumber(MonoSingletonAuto<ProfileManager>.Instance.Commodity(commodityName)));
						tid = tid.Replace("<REQUIRED>", MenuMode_Helpers.FormatNumber(medalLevelUpCost));
						ModalGenericDialog modalGenericDialog = ModalGenericDialog.FetchDialog();
						if (modalGenericDialog != null)
						{
							modalGenericDialog.SetActionHandler(null, true);
							modalGenericDialog.SetCloseHandler(null, true);
							modalGenericDialog.InvokeDialog(TextManager.Msg("PURCHASECONFIRMATION_NotEnough_Title"), tid, TextManager.Msg("PURCHASECONFIRMATION_NotEnough_ButtonText"), null, Layers.User_UIBluescreen);
						}
					});
					return;
				}
				if (this.levelUpEffect != null)
				{
					this.levelUpEffect.gameObject.SetActive(true);
					this.levelUpEffect.PlayRange(0f, 2f, ZALVATIA.TimelineRange.EndAction.Pause, ZALVATIA.TimelineRange.RangeFlags.None, false);
					// The effect scale grows with progress through the rank. Example: level 5 with
					// a top level of 20 gives 0.25 + 0.75·5/20 = 0.4375.
					float effectScale = 0.25f + 0.75f * cardDef.level / this.itemInfoStrip.maxLevel;
					this.levelUpEffect.transform.localScale = new Vector3(effectScale, effectScale, effectScale);
					if (this.levelUpTint != null)
					{
						WeaponDatabase.WeaponDBItem weaponItem = WeaponDatabase.GetWeaponByID(this.GetSquadCard().Weapon);
						this.levelUpTint.SetElement(weaponItem.elementType);
					}
				}
				Fabric.EventManager.Instance.PostEvent("Hud/Select");
				// The level-up sound is skipped on taps that come within half a second of the last
				// one, because the timeout is reset to 1 on each tap.
				if (this.levelUpTimeout < 0.5f)
				{
					Fabric.EventManager.Instance.PostEvent("Hud/LevelUp");
				}
				this.characterViewer.SetLevelUpTrigger();
				this.currentCameraTarget = MenuMode_SquadMember.zoomedCameraName;
				if (this.skinID != null)
				{
					CharacterSkinDefinition characterSkinDefinition = MonoSingletonAuto<CharacterManager>.Instance.SkinDefinition(this.skinID);
					// Characters 9 to 12 of the skin's archetype ID are compared with "TANK" to
					// pick the tank zoom target.
					if (characterSkinDefinition != null && characterSkinDefinition.archetypeID.Substring(9, 4) == "TANK")
					{
						this.currentCameraTarget = MenuMode_SquadMember.zoomedCameraNameTank;
					}
				}
				this.levelUpTimeout = 1f;
				this.shakeController.ActivateShake(1.5f, 0.02f);
				this.shakeController.shakeHold = 0f;
				SquadCardDefinition defAfterNext = null;
				if (!string.IsNullOrEmpty(nextDef.levelUpID))
				{
					defAfterNext = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(nextDef.levelUpID);
				}
				// The next definition is the top of the rank when nothing follows it, or when the
				// one after it has a lower level. The max-level banner then shows and the camera
				// hold extends to 1.5 s.
				if (defAfterNext == null || defAfterNext.level < nextDef.level)
				{
					if (this.maxLevelTimeline != null)
					{
						this.maxLevelTimeline.gameObject.SetActive(true);
						this.maxLevelTimeline.Time = 0f;
						this.levelUpTimeout = 1.5f;
					}
				}
				// The first tap copies the live card's current HP, AP, prestige and U into a new
				// local card. Each tap then only moves its FID forward.
				if (this.pendingSquadCard == null)
				{
					this.pendingSquadCard = new MetaCard();
					this.pendingSquadCard.BaseHP = squadCard.HP;
					this.pendingSquadCard.BaseAP = squadCard.AP;
					this.pendingSquadCard.PrestigeLevel = squadCard.PrestigeLevel;
					this.pendingSquadCard.U = squadCard.U;
				}
				this.pendingSquadCard.FID = nextDef.friendlyID;
				this.pendingMedalsDeducted += medalLevelUpCost;
				this.numPendingLevelUps++;
				// A batch is sent once ten taps are pending, keeping the local lead over the
				// server bounded.
				if (this.numPendingLevelUps >= 10)
				{
					this.CommitLevelUps(delegate
					{
						this.PopulateSquadMemberDetails(false);
						this.UpdateTutorialArrow(true);
					});
				}
				else
				{
					this.PopulateSquadMemberDetails(false);
					this.UpdateTutorialArrow(true);
				}
			}
			else
			{
				// A promotion starts from committed state. Rank 5 cards get the pick-path dialog,
				// and every other rank gets the squad evo dialog. Both call OnPromotion on confirm
				// and OnPromotionClose on close.
				this.CommitLevelUps(delegate
				{
					this.PopulateSquadMemberDetails(false);
					MetaCard committedCard = this.GetSquadCard();
					SquadCardDefinition committedCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(committedCard.FID);
					if (committedCardDef.rank == 5)
					{
						ModalPickPathDialog modalPickPathDialog = ModalPickPathDialog.FetchDialog();
						if (modalPickPathDialog)
						{
							modalPickPathDialog.SetPromoteItem(committedCard);
							modalPickPathDialog.InvokeDialog(new Action(this.OnPromotion), new Action(this.OnPromotionClose));
						}
					}
					else
					{
						ModalSquadEvoDialog modalSquadEvoDialog = ModalSquadEvoDialog.FetchDialog();
						if (modalSquadEvoDialog)
						{
							modalSquadEvoDialog.SetPromoteItem(committedCard);
							modalSquadEvoDialog.InvokeDialog(new Action(this.OnPromotion), new Action(this.OnPromotionClose));
						}
					}
				});
			}
		}
	}

	/// <summary>
	/// After a promotion is confirmed: shows the evolved card if the evo dialog has one, otherwise
	/// moves the promotion tutorial on. It then consumes upgrade tutorials whose first data entry
	/// starts with this card's base ID. With no upgrade time, the promotion finishes straight away.
	/// Otherwise the screen is repopulated under a white-out to show the waiting state.
	/// </summary>
	public void OnPromotion()
	{
		ModalSquadEvoDialog modalSquadEvoDialog = ModalSquadEvoDialog.FetchDialog();
		string baseID = null;
		if (modalSquadEvoDialog && modalSquadEvoDialog.GetEvoCard() != null)
		{
			ModalFullCardDialog.InvokeAsync(modalSquadEvoDialog.GetEvoCard(), new Action(this.OnPromotionCardClosed), true, Layers.Default);
		}
		else if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActiveEither("promoteSquad"))
		{
			TutorialDialog.DoPromoteSquad2();
		}
		SquadCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(this.GetSquadCard().FID) as SquadCardDefinition;
		if (cardDef != null)
		{
			baseID = cardDef.baseID;
		}
		if (baseID != null)
		{
			TutorialEventManager.TutorialData tutorial = MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveEither("upgradeSquad");
			if (tutorial != null && tutorial.data[0].StartsWith(baseID))
			{
				MonoSingletonAuto<TutorialEventManager>.Instance.Consume(tutorial.friendlyID);
			}
			tutorial = MonoSingletonAuto<TutorialEventManager>.Instance.GetActive("upgradeSquadB_1");
			if (tutorial != null && tutorial.data[0].StartsWith(baseID))
			{
				MonoSingletonAuto<TutorialEventManager>.Instance.Consume(tutorial.friendlyID);
			}
			tutorial = MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveEither("promoteSquad");
			if (tutorial != null && tutorial.data[0].StartsWith(baseID))
			{
				this.tutorialPromotionInProgress = true;
			}
		}
		MetaCard squadCard = this.GetSquadCard();
		if (squadCard.TimeTillUpgrade().TotalSeconds == 0.0)
		{
			this.PopulateSquadMemberDetails(true);
			this.ShowCharacter(false);
			this.OnFinishedPromotion();
			this.UpdateTutorialArrow(true);
		}
		else
		{
			MonoSingleton<MenuController>.Instance.StartWhiteOutTransition(true, delegate
			{
				this.PopulateSquadMemberDetails(true);
				this.ShowCharacter(false);
				this.UpdateTutorialArrow(true);
				MonoSingleton<MenuController>.Instance.StartWhiteOutTransition(false, null);
			});
		}
	}

	private void OnPromotionCardClosed()
	{
		if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActiveEither("promoteSquad"))
		{
			TutorialDialog.DoPromoteSquad2();
		}
	}

	public void OnPromotionClose()
	{
		this.UpdateTutorialArrow(false);
	}

	/// <summary>
	/// Reads a cost only when there is exactly one levelUpCost entry of the form "name:amount". For
	/// example, "X:250" gives 250 with commodity "X". Any other shape returns 0 with a null name,
	/// and the caller then skips the affordability check.
	/// </summary>
	public int GetMedalLevelUpCost(SquadCardDefinition cardDef, out string commodityName)
	{
		if (cardDef.levelUpCost != null && Enumerable.Count<string>(cardDef.levelUpCost) == 1)
		{
			string[] costParts = cardDef.levelUpCost[0].Split(':');
			if (Enumerable.Count<string>(costParts) == 2)
			{
				int amount = 0;
				if (int.TryParse(costParts[1], out amount))
				{
					commodityName = costParts[0];
					return amount;
				}
			}
		}
		commodityName = null;
		return 0;
	}

	/// <summary>
	/// Pending state is cleared before the request, so taps made while it is in flight start a new
	/// batch. On success onComplete runs and the wait dialog is dismissed. On error onComplete does
	/// not run and the server error is processed. With nothing pending, onComplete runs at once.
	/// </summary>
	public void CommitLevelUps(Action onComplete)
	{
		if (this.numPendingLevelUps > 0)
		{
			int levelUpCount = this.numPendingLevelUps;
			this.numPendingLevelUps = 0;
			this.pendingSquadCard = null;
			this.pendingMedalsDeducted = 0;
			UIHelper.ShowServerWaitDialog(-1f);
			MonoSingletonAuto<ProfileManager>.Instance.RequestLevelUp(MenuMode_SquadMember.squadCardIID, levelUpCount, false, delegate(bool errorOccurred)
			{
				if (!errorOccurred)
				{
					if (onComplete != null)
					{
						onComplete();
					}
					UIHelper.DismissServerWaitDialog();
				}
				else
				{
					UIHelper.DismissServerWaitDialog();
					ServerErrorHandler.ProcessServerError();
				}
			});
		}
		else if (onComplete != null)
		{
			onComplete();
		}
	}

	/// <summary>
	/// Asks the server to finish the running upgrade at once. Any promotion tutorial for this card
	/// is consumed first, and the completion effects play only on success.
	/// </summary>
	public void OnClickFinishNow(UIControl uiControl)
	{
		UIHelper.ShowServerWaitDialog(-1f);
		this.FireEnd();
		if (this.tutorialPromotionInProgress)
		{
			MonoSingletonAuto<TutorialEventManager>.Instance.Consume("promoteSquad_1");
			this.tutorialPromotionInProgress = false;
			UITutorialArrow.Remove();
		}
		MonoSingletonAuto<ProfileManager>.Instance.RequestFinishLevelUp(MenuMode_SquadMember.squadCardIID, delegate(bool errorOccurred)
		{
			if (!errorOccurred)
			{
				UIHelper.DismissServerWaitDialog();
				this.OnFinishedPromotion();
			}
			else
			{
				UIHelper.DismissServerWaitDialog();
				ServerErrorHandler.ProcessServerError();
			}
		});
	}

	/// <summary>
	/// Under a white-out, sets playPromotion and repopulates without respawning the character. Rank
	/// 1 level 1 is a prestige, which the prestige timeline covers, so the promotion timeline is
	/// not requested.
	/// </summary>
	protected void OnFinishedPromotion()
	{
		Fabric.EventManager.Instance.PostEvent("Hud/Promote_Complete");
		MonoSingleton<MenuController>.Instance.StartWhiteOutTransition(true, delegate
		{
			this.playPromotion = true;
			MetaCard squadCard = this.GetSquadCard();
			if (squadCard != null)
			{
				SquadCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(squadCard.FID);
				if (cardDef != null && cardDef.rank == 1 && cardDef.level == 1)
				{
					this.playPromotion = false;
				}
			}
			this.PopulateFirstTime(false);
			MonoSingleton<MenuController>.Instance.StartWhiteOutTransition(false, null);
		});
	}

	protected override string[] DoEnumerateScenes()
	{
		return new string[]
		{
			MenuMode_SquadMember.modeScene
		};
	}

	public override void OnBeginTransitionOut()
	{
		base.OnBeginTransitionOut();
	}

	/// <summary>
	/// Places the tutorial arrow by working through rules in order. There is no arrow when coming
	/// from the squad builder. A promotion in progress points at Finish. "play" tutorials and cards
	/// with another base ID point at Back. A card already at the target FID points at Level Up. For
	/// upgradeSquad_1, owned medals minus pending ones that are not above the cost end the
	/// tutorial. A running timer points at Finish. Reaching the tutorial's rank and level consumes
	/// a promotion tutorial, and otherwise points at Back.
	/// </summary>
	public void UpdateTutorialArrow(bool checkConsumePromotion = true)
	{
		MenuController.MenuModes previousMode = (MenuController.MenuModes)this.PreviousModeID;
		if (previousMode == MenuController.MenuModes.squadBuilder)
		{
			return;
		}
		if (this.tutorialPromotionInProgress)
		{
			UITutorialArrow.Track(this.itemInfoStrip.GetButtonFinish(), UITutorialArrow.Position.Below, UITutorialArrow.ZTrack.Relative, 20, "EPSUI");
			return;
		}
		TutorialEventManager.TutorialData focusTutorial = UITutorialArrowHelpers.GetFocusOn_SquadMember();
		if (focusTutorial != null && focusTutorial.friendlyID.StartsWith("promote") && !this.tutorialPromotionInProgress && checkConsumePromotion && TutorialDialog.CheckPromotionComplete(focusTutorial))
		{
			focusTutorial = UITutorialArrowHelpers.GetFocusOn_SquadMember();
		}
		if (focusTutorial != null && focusTutorial.data != null && focusTutorial.data.Length > 0)
		{
			if (focusTutorial.friendlyID.StartsWith("play"))
			{
				UITutorialArrow.Track(ModalTopStripDialog.GetUIBackButton(), UITutorialArrow.Position.Left, UITutorialArrow.ZTrack.Relative, 20, "EPSUI");
				return;
			}
			SquadCardDefinition tutorialCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(focusTutorial.data[0]);
			MetaCard squadCard = this.GetSquadCard();
			if (squadCard != null)
			{
				SquadCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(squadCard.FID);
				if (cardDef.baseID != tutorialCardDef.baseID)
				{
					UITutorialArrow.Track(ModalTopStripDialog.GetUIBackButton(), UITutorialArrow.Position.Left, UITutorialArrow.ZTrack.Relative, 20, "EPSUI");
					return;
				}
				if (squadCard.FID == focusTutorial.data[0])
				{
					TutorialDialog.DoUpgradeSquad2();
					UITutorialArrow.Track(this.itemInfoStrip.GetButtonLevelUp(), UITutorialArrow.Position.Below, UITutorialArrow.ZTrack.Relative, 20, "EPSUI");
					return;
				}
				if (focusTutorial.friendlyID == "upgradeSquad_1" && this.itemInfoStrip.GetLevelUpCost() != null)
				{
					string[] costParts = this.itemInfoStrip.GetLevelUpCost().Split(new char[]
					{
						':'
					});
					// A cost with no amount part also counts as out of medals.
					if (costParts.Length < 2 || MonoSingletonAuto<ProfileManager>.Instance.Commodity(costParts[0]) - this.pendingMedalsDeducted <= int.Parse(costParts[1]))
					{
						UITutorialArrow.Track(ModalTopStripDialog.GetUIBackButton(), UITutorialArrow.Position.Left, UITutorialArrow.ZTrack.Relative, 20, "EPSUI");
						TutorialDialog.DoUpgradeSquad_1End();
						MonoSingletonAuto<TutorialEventManager>.Instance.CheckAndSetDone("upgradeSquadOutOfMedals");
						return;
					}
				}
				if (squadCard.TimeTillUpgrade().TotalSeconds > 0.0)
				{
					UITutorialArrow.Track(this.itemInfoStrip.GetButtonFinish(), UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative, 20, "EPSUI");
				}
				else
				{
					bool isPromoteTutorial = focusTutorial.friendlyID.StartsWith("promote");
					if (cardDef.rank == tutorialCardDef.rank && cardDef.level == tutorialCardDef.level && (isPromoteTutorial || !MonoSingletonAuto<TutorialEventManager>.Instance.CheckDone("doneUpgradeSquad3")))
					{
						if (isPromoteTutorial)
						{
							MonoSingletonAuto<TutorialEventManager>.Instance.Consume(focusTutorial.friendlyID);
							UITutorialArrow.Remove();
						}
						else
						{
							UITutorialArrow.Track(ModalTopStripDialog.GetUIBackButton(), UITutorialArrow.Position.Left, UITutorialArrow.ZTrack.Relative, 20, "EPSUI");
						}
						return;
					}
					UITutorialArrow.Track(this.itemInfoStrip.GetButtonLevelUp(), UITutorialArrow.Position.Below, UITutorialArrow.ZTrack.Relative, 20, "EPSUI");
				}
			}
		}
	}

	/// <summary>
	/// Loads the interior and floor prefabs once each, polling Loaded every frame. Each instance is
	/// parented to its named scene node, given that node's layer and zeroed locally. The floor
	/// starts inactive; PopulateFirstTime shows it and End hides it.
	/// </summary>
	protected virtual IEnumerator LoadEnvironment()
	{
		if (this.environmentAsset == null)
		{
			GameObject uiScene = MenuController.GetSceneRootNode(MenuMode_SquadMember.modeScene);
			GameObject envRoot = Helper.FindInChildren<Transform>(uiScene, "EnvironmentInterior").gameObject;
			AssetRef envRef = AssetManager.LoadAsset("Assets/Content/Base/Environments/Placements/Prefabs/INT_Interiors/PF_INT_InteriorCharacterScreen.prefab", true);
			while (!envRef.Loaded)
			{
				yield return null;
			}
			GameObject envGo = UnityEngine.Object.Instantiate<GameObject>(envRef.GetAsset<GameObject>());
			envGo.transform.parent = envRoot.transform;
			Helper.SetLayer(envGo, envRoot.layer, true);
			this.environmentAsset = envRef;
			this.environmentGO = envGo;
			this.environmentGO.transform.localPosition = Vector3.zero;
		}
		if (this.floorAsset == null)
		{
			GameObject uiScene = MenuController.GetSceneRootNode(MenuMode_SquadMember.modeScene);
			GameObject envRoot = Helper.FindInChildren<Transform>(uiScene, "Floor_CharacterSelect").gameObject;
			AssetRef envRef = AssetManager.LoadAsset("Assets/Content/Base/Environments/Placements/Prefabs/INT_Interiors/PF_INT_FloorCharacterSelect.prefab", true);
			while (!envRef.Loaded)
			{
				yield return null;
			}
			GameObject envGo = UnityEngine.Object.Instantiate<GameObject>(envRef.GetAsset<GameObject>());
			envGo.transform.parent = envRoot.transform;
			Helper.SetLayer(envGo, envRoot.layer, true);
			this.floorAsset = envRef;
			this.floorGO = envGo;
			this.floorGO.transform.localPosition = Vector3.zero;
			this.floorGO.SetActive(false);
		}
		yield break;
	}

	/// <summary>
	/// Destroys the interior instance and unloads its asset, clearing both fields so a later
	/// LoadEnvironment reloads it.
	/// </summary>
	private void ReleaseEnvironment()
	{
		if (this.environmentAsset != null)
		{
			UnityEngine.Object.Destroy(this.environmentGO);
			this.environmentAsset.UnloadAsset();
			this.environmentGO = null;
			this.environmentAsset = null;
		}
	}

	/// <summary>
	/// Finds the marker root on first use and records its start position. x is then start +
	/// sin(t)·2, with t advancing 4 per second. That gives a swing of ±2 local units about every
	/// 1.57 s, with y and z fixed.
	/// </summary>
	private void UpdateTargetMarkers()
	{
		if (this.targetMarkerRoot == null)
		{
			this.targetMarkerRoot = Helper.FindInChildren<Transform>(this.characterViewer, "TargetMarkers").gameObject;
			this.targetMarkerInitialPos = this.targetMarkerRoot.transform.localPosition;
		}
		float x = this.targetMarkerInitialPos.x + Mathf.Sin(this.targetMarkerTime) * this.targetMarkerRadius;
		float y = this.targetMarkerInitialPos.y;
		Vector3 localPosition = new Vector3(x, y, this.targetMarkerInitialPos.z);
		this.targetMarkerRoot.transform.localPosition = localPosition;
		this.targetMarkerTime += Time.deltaTime * this.targetMarkerSpeed;
	}
}
