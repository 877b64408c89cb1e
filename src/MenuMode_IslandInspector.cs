/*
 * Drives the island inspection menu mode. It builds a 3D island from a set of island cards and
 * lets the player pick a pier by tapping it or by using the pier info panel. It then shows the
 * rewards for the chosen route and starts a PvE mission or a PvP attack; when playerBaseID is set,
 * it instead shows another player's base with the attack controls hidden. ShowIslandForPlayer
 * fetches a profile peek into the static playerBase fields before transitioning here, Begin reads
 * them to pick the starting selection mode, and End clears them again. CreateIsland_Async rebuilds
 * the island and then must run RegisterPiers, PopulatePierInfo and SelectInitialPier in that
 * order, because piers is null until registration. GetIslandCards picks the card source in
 * priority order (player base, open PvP session, active mission), and the panels, reward display,
 * route selection and camera framing all read through it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVATIA;
using UnityEngine;

/// <summary>
/// Island inspector screen (the large 3D island model)
/// </summary>
public sealed class MenuMode_IslandInspector : MenuMode
{
  /// <summary>
  /// Scene name used by BindScene to find the root node, by Begin to force a UI root update, and by
  /// DoEnumerateScenes to declare the scene this mode needs.
  /// </summary>
  public static readonly string modeScene = "MenuScene_IslandInspector";

  private TouchPanData touchPanData = new TouchPanData();
  private TouchPinchZoomData touchPinchZoomData = new TouchPinchZoomData();

  private Vector3 mouseDownPosStart = Vector3.zero;
  private Vector3 mouseDownPos = Vector3.zero;
  private Vector3 touchWorldPosStart = Vector3.zero;
  private Vector3 touchCameraPosStart = Vector3.zero;
  private Vector3 zoomVector = Vector3.zero;

  private readonly float minDeltaForDrag = 15.0f;
  private readonly float maxDeltaForClick = 30.0f;

  /// <summary>
  /// Set once by InitMenuScene so the scene lookups there run only on the first Begin; the camera
  /// rotation reset at the end of InitMenuScene still runs on every Begin.
  /// </summary>
  private bool isInitialised;

  private GameObject uiScene;
  private GameObject quadrantRoot;

  private UIBorder uiBorderMapBackground;

  XUIButton buttonAttack = new XUIButton();
  XUIButton buttonMap = new XUIButton();
  XUIPurchaseButton buttonShuffle = new XUIPurchaseButton();
  XUIPurchaseButton buttonNewEnemy = new XUIPurchaseButton();

  private XUIElementTransitionHelper bottomStripTransitionHelper = new XUIElementTransitionHelper();

  private bool touchHasOccurred;
  private int touchHeldFrameCount;
  private bool panOrPinchZoomHasOccurred;
  private bool rotationHasOccurred;
  private bool tapHasOccurred;
  /// <summary>
  /// Compared by name against pierName in OnReleaseMap to decide whether a release selects a pier;
  /// OnMoveMap and OnReleaseMap both reset it to null.
  /// </summary>
  private Collider inputControl;

  private Camera mapCamera;
  private Transform lookAtTransform;
  private UIGrid uiGridTopStrip;
  private UIElement uiElementBottomStrip;
  private UIGrid uiGridArrows;
  private UIGrid uiGridShuffle;
  private UIGrid uiGridNewEnemyBackground;
  private UIBorder uiBorderPanelL;

  /// <summary>
  /// Vertical offsets for the bottom strip when the pier info panel is open;
  /// GetPierInfoPanelOffsetMax picks the one-row value for up to four piers and the two-row value
  /// for more piers or for PvP.
  /// </summary>
  static private readonly float bottomStripTransOffset1Row = -105.0f;
  static private readonly float bottomStripTransOffset2Rows = -200.0f;
  /// <summary>
  /// The one transition item that slides the bottom strip; PopulatePierInfo rewrites its on-screen
  /// offset each time the island is rebuilt.
  /// </summary>
  private XUIElementTransitionHelper.Item bottomStripTransitionItem;
  private UIElement uiElementPierInfoButtonScaler;
  /// <summary>
  /// Whether the pier info panel is open; restored from PlayerPrefs under preferenceKeyPIIV in
  /// Begin and written back every time the tab is toggled.
  /// </summary>
  private bool pierInfoIsVisible;
  private static readonly string preferenceKeyPIIV = "UI_IslandInspector_PierPanelIsVisible";

  /// <summary>
  /// Pier objects sorted by ascending pierID in RegisterPiers; null between the start of an island
  /// rebuild and the next RegisterPiers call.
  /// </summary>
  private UIIndexer[] piers;
  /// <summary>
  /// Index into piers, not a pier ID; -1 means no pier is selected. RemapPierIDToIndex converts IDs
  /// from scene objects into this index.
  /// </summary>
  private int selectedPierIndex;

  private SquadInfoPanel squadInfoPanel = new SquadInfoPanel();
  private XUIButton buttonPierInfo = new XUIButton();
  private PierInfoPanel pierInfoPanel = new PierInfoPanel();
  private PlayerInfoPanel playerInfoPanel = new PlayerInfoPanel();
  private PlayerTrophyPanel playerTrophyPanel = new PlayerTrophyPanel();

  private UIElement rewardsRoot;
  private UITextBlock textblockAmountGold;
  private UITextBlock textblockAmountElixir;
  private UITextBlock textblockAmountOil;
  private UITextBlock textblockAmountTrophyWin;
  private UITextBlock textblockAmountTrophyLoss;
  private UITextBlock textblockDefeat;
  private UITextBlock textblockTimeLeft;

  private UIGrid uiGridTrophyWin;
  private UIGrid uiGridTrophyLoss;

  /// <summary>
  /// Set from outside through SetMissionUID; compared with the tutorial focus mission and with the
  /// free-shuffle and PvP mission UIDs in the meta constants.
  /// </summary>
  private string missionUID;
  /// <summary>
  /// Gold total for the currently selected route, written by UpdateRewards; UpdateTutorialArrow
  /// reads it to decide when the player has enough gold to attack.
  /// </summary>
  private int currentAmountGold;
  private bool doneShuffleTutorial;
  private string pierName = string.Empty;
  /// <summary>
  /// The pierNumberUI value the tutorial wants the player to choose; -1 means the tutorial is not
  /// forcing a pier.
  /// </summary>
  private int highlightPier = -1;
  /// <summary>
  /// True until the first UpdateTutorialArrow call in the playMission2 tutorial outside
  /// ChooseEntry, so that first call always points at the shuffle button.
  /// </summary>
  private bool firstShuffle;
  /// <summary>
  /// Helper object placed at the highlighted pier so the tutorial arrow has a UI element to track;
  /// recreated on every TutorialTrackPier call.
  /// </summary>
  private GameObject dummyTrackingGO;
  private int numPierClicks;

  /// <summary>
  /// Start time of the PvP pick-an-enemy countdown; UpdateTimer subtracts the elapsed seconds from
  /// pvpChooseAttackTime.
  /// </summary>
  private DateTime switchEnemyTimeStart;
  /// <summary>
  /// Cleared while a new PvP enemy is loading so the countdown neither shows nor expires;
  /// ResetEnemySwitchTimer sets it again after the island is built.
  /// </summary>
  private bool pvpTimerValid;

  private TouchCameraControl touchCameraControl;
  private TimelineController wipeTimelineController;
  private TimelineController finalCountdownController;

  /// <summary>
  /// The current screen state; only SetSelectionMode writes it. The enum order matters because
  /// UpdateTimer and OnClickAttack advance by adding one, and UpdateHexDisplay compares with &gt;=.
  /// </summary>
  private SelectionMode selectionMode;

  // performance stuff...
  private float camHeight = 0.99f;
  /// <summary>
  /// Camera yaw in degrees, eased toward camRotationTarget by UpdateCameraTargetLock while
  /// camRotationTargetLock is set.
  /// </summary>
  private float camRotation;
  private float camRotationTarget;
  private bool camRotationTargetLock;
  /// <summary>
  /// Number of UpdateCameraTargetLock calls to wait before easing starts; SetupCamTargetLock sets
  /// it to 2.
  /// </summary>
  private int camRotationTargetLockFrameSkip;
  /// <summary>
  /// Multiplied by Time.deltaTime to get the per-frame easing fraction; at 60 fps that is 10 ×
  /// 0.0167 ≈ 0.17, clamped to at most 1 on long frames.
  /// </summary>
  private float snapBackRate = 10.0f;

  private float panDeltaX;
  private float panDeltaY;
  private float scaleDeltaX;
  private float angleDelta;

  /// <summary>
  /// Cached trophy and maximum-commodity amounts written by UpdateRewards each time it runs.
  /// </summary>
  private int amountTrophyWin;
  private int amountTrophyLoss;
  private int maxAmountGold;
  private int maxAmountElixir;
  private int maxAmountOil;

  // nested classes . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . . .

  private enum SelectionMode
  {
    /// <summary>
    /// Values are consecutive and stepped by +1: ChooseEntry plus one is ChoosePath, which starts
    /// the mission.
    /// </summary>
    ViewBase,
    ChooseEntry,
    ChoosePath,
    Attack,
    ViewPlayerBase
  }

  private sealed class TouchPanData
  {
    public bool isActive;
    public int fingerID;
    public Vector2 initialPosition = Vector2.zero;
    public Vector2 deltaPosition = Vector2.zero;
    public Vector2 lastGoodPosition = Vector2.zero;
  }

  private sealed class TouchPinchZoomData
  {
    public bool isActive;
    public int fingerID_A;
    public int fingerID_B;
    public float lastGoodDistance;
    public float lastGoodAngle;
  }

  /// <summary>
  /// Shows up to four mini squad cards for the cards assigned to the barracks card.
  /// </summary>
  private sealed class SquadInfoPanel
  {
    private UIElement ui;
    private XUIMiniSquadCard[] squadCards = new XUIMiniSquadCard[4];

    public SquadInfoPanel()
    {
    }

    /// <summary>
    /// Binds one mini card to each child named "Squad Card 0" to "Squad Card 3", so the panel
    /// element must contain all four. Both preview modes are enabled on every card.
    /// </summary>
    public void Bind(UIElement ui)
    {
      this.ui = ui;
      for (int index = 0; index < squadCards.Length; index++)
      {
        XUIMiniSquadCard miniSquadCard = new XUIMiniSquadCard();
        miniSquadCard.Bind(Helper.FindInChildren(ui.gameObject, string.Format("Squad Card {0}", index)), true);
        miniSquadCard.EnabledPreviewOnClick();
        miniSquadCard.EnabledPreviewOnPressureTouch();
        squadCards[index] = miniSquadCard;
      }
    }

    /// <summary>
    /// Fills slots in the order of AssignedIIDs. IDs that FindCard cannot resolve are skipped
    /// without using a slot, and assignments past the fourth are ignored. For example, three
    /// assigned IDs with one unresolvable fill slots 0 and 1, and the loop below collapses slots 2
    /// and 3. With no barracks card, all four slots collapse but the panel itself is still shown.
    /// </summary>
    public void Show()
    {
      int count = 0;
      MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(MonoSingletonAuto<MissionManager>.Instance.barracksIID);
      if (card != null)
      {
        foreach (MetaID assignedIID in card.AssignedIIDs)
        {
          if (count < squadCards.Length)
          {
            MetaCard miniCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(assignedIID);
            if (miniCard != null)
            {
              squadCards[count].Populate(miniCard, true, true, true);
              squadCards[count].HideOverlay();
              squadCards[count].SetVisibility(UIElement.VisibilityType.Visible);
              count++;
            }
          }
        }
      }

      // Continues from the first unfilled slot so every unused card is collapsed instead of
      // keeping data from an earlier Show.
      for (; count < squadCards.Length; count++)
      {
        squadCards[count].SetVisibility(UIElement.VisibilityType.Collapsed);
      }

      ui.Visibility = UIElement.VisibilityType.Visible;
    }

    public void Hide()
    {
      ui.Visibility = UIElement.VisibilityType.Hidden;
    }

    /// <summary>
    /// Called from End so that the card bindings are released when the mode closes.
    /// </summary>
    public void CleanUp()
    {
      foreach (XUIMiniSquadCard squadCard in squadCards)
      {
        squadCard.CleanUp();
      }
    }
  }

  /// <summary>
  /// Eight fixed buttons indexed by raw pier index. Each shown button stores the pier's position in
  /// the piers array as UserData, so a click reports an index that SelectPier understands.
  /// </summary>
  private sealed class PierInfoPanel
  {
    private System.Action<int> onClickPier;

    private PierInfoItem[] items = new PierInfoItem[8];

    private int arrowCycleItem = -1;
    private float arrowCycleTime;

    public PierInfoPanel()
    {
    }

    /// <summary>
    /// Requires children "Button: Pier 0" to "Button: Pier 7"; every item starts hidden because
    /// PierInfoItem.Bind ends with Hide.
    /// </summary>
    public void Bind(UIElement ui, System.Action<int> onClickPier)
    {
      this.onClickPier = onClickPier;
      for (int index = 0; index < 8; index++)
      {
        PierInfoItem pierInfoItem = new PierInfoItem();
        UIButton button = Helper.FindInChildren<UIButton>(ui, string.Format("Button: Pier {0}", index));
        pierInfoItem.Bind(button, new System.Action<UIControl>(OnClickPierInfo));
        items[index] = pierInfoItem;
      }
    }

    /// <summary>
    /// Hides all items first, so slots without a matching pier stay hidden. Each pier's ID is then
    /// mapped to a raw index by LevelBuilder, and that slot is shown with the route's rewards and
    /// win trophies. For example, piers[1] with an ID that maps to raw index 3 shows items[3]
    /// carrying index 1, so clicking item 3 selects piers[1]. Raw indices outside 0–7 are skipped.
    /// </summary>
    public void Populate(IslandCards islandCards, UIIndexer[] piers)
    {
      foreach (PierInfoItem item in items)
      {
        item.Hide();
      }

      for (int index = 0; index < piers.Length; index++)
      {
        UIIndexer pier = piers[index];
        int pierID = pier.pierID;
        int rawPierIndex = MonoSingletonAuto<LevelBuilder>.Instance.PierRawIndex(pierID);
        if (rawPierIndex >= 0 && rawPierIndex < items.Length)
        {
          List<string> itemRewards = islandCards.PathRewards(rawPierIndex);
          int itemTrophies = islandCards.PathTrophiesWin(rawPierIndex);
          items[rawPierIndex].Show(index, itemRewards, itemTrophies);
        }
      }

      // Resets the tutorial arrow cycling state for the newly populated island.
      arrowCycleItem = -1;
      arrowCycleTime = 0.0f;
    }

    /// <summary>
    /// Runs every frame from the mode's Update so the selected outline keeps pulsing, then re-runs
    /// the static tutorial arrow logic against the active mode.
    /// </summary>
    public void Update()
    {
      foreach (PierInfoItem pierInfoItem in items)
      {
        pierInfoItem.Update();
      }

      MenuMode_IslandInspector.UpdateTutorialArrow();
    }

    /// <summary>
    /// Marks only the item whose stored piers index equals pierIndex. Hidden items hold -1, so
    /// passing -1 marks them selected, but they still draw the disabled colour because Update
    /// checks isEnabled first.
    /// </summary>
    public void SelectPier(int pierIndex)
    {
      foreach (PierInfoItem pierInfoItem in items)
      {
        pierInfoItem.SetSelected(pierInfoItem.GetPierInternalIndex() == pierIndex);
      }
    }

    /// <summary>
    /// UserData was written in PierInfoItem.Show; the callback passed to Bind in Awake selects that
    /// pier with feedback and blends the camera to it.
    /// </summary>
    private void OnClickPierInfo(UIControl inControl)
    {
      if (onClickPier != null)
      {
        int pierInternalIndex = (inControl as UIButton).UserData;
        onClickPier(pierInternalIndex);
        MenuMode_IslandInspector.UpdateTutorialArrow(true);
      }
    }

    /// <summary>
    /// Used by the boot camp tutorial to point at raw slot 2, only when that slot currently holds a
    /// pier.
    /// </summary>
    public void CycleTutorialArrow()
    {
      if (items.Length > 2 && items[2].isEnabled)
      {
        UITutorialArrow.Track(items[2].GetButton(), UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative, 20);
      }
    }

    private sealed class PierInfoItem
    {
      private XUIButton button = new XUIButton();
      private UIBorder uiBorderOutline;
      private UIImage uiImageElixir;
      private UIImage uiImageGold;
      private UIImage uiImageOil;
      private UIImage uiImageTrophy;
      private UITextBlock uiTextBlockElixir;
      private UITextBlock uiTextBlockGold;
      private UITextBlock uiTextBlockOil;
      private UITextBlock uiTextBlockTrophy;

      /// <summary>
      /// Border colours: white for an active slot and a muted brown-grey for a slot with no pier.
      /// </summary>
      private static readonly Color colourBorderActive = new Color32(255, 255, 255, 255);
      private static readonly Color colourBorderDisabled = new Color32(147, 137, 103, 255);

      /// <summary>
      /// The selected outline pulses between these two colours in Update.
      /// </summary>
      private static readonly Color colourOutlineSelectedA = new Color32(255, 0, 0, 255);
      private static readonly Color colourOutlineSelectedB = new Color32(255, 255, 255, 255);

      /// <summary>
      /// Position of this slot's pier in the piers array; -1 while the slot is hidden.
      /// </summary>
      private int pierInternalIndex = -1;

      public bool isEnabled;
      private bool isSelected;

      /// <summary>
      /// Finds the named child images and text blocks under the button, so each pier button must
      /// contain them. Texts are cleared, and Hide leaves the button without event handlers until
      /// Show installs them.
      /// </summary>
      public void Bind(UIButton ui, System.Action<UIControl> onClick)
      {
        button.Bind(ui, onClick, XUIButton.StateType.AnimateSize);

        uiBorderOutline = Helper.FindInChildren<UIBorder>(ui, "Border: Outline");

        uiImageElixir = Helper.FindInChildren<UIImage>(ui, "Image: Elixir");
        uiImageGold = Helper.FindInChildren<UIImage>(ui, "Image: Gold");
        uiImageOil = Helper.FindInChildren<UIImage>(ui, "Image: Oil");
        uiImageTrophy = Helper.FindInChildren<UIImage>(ui, "Image: Trophy");

        uiTextBlockElixir = Helper.FindInChildren<UITextBlock>(ui, "TextBlock: Elixir");
        uiTextBlockGold = Helper.FindInChildren<UITextBlock>(ui, "TextBlock: Gold");
        uiTextBlockOil = Helper.FindInChildren<UITextBlock>(ui, "TextBlock: Oil");
        uiTextBlockTrophy = Helper.FindInChildren<UITextBlock>(ui, "TextBlock: Trophy");

        uiTextBlockElixir.Text = string.Empty;
        uiTextBlockGold.Text = string.Empty;
        uiTextBlockOil.Text = string.Empty;
        uiTextBlockTrophy.Text = string.Empty;

        Hide();
      }

      /// <summary>
      /// Finds the first reward string starting with the commodity prefix and expects "name:amount"
      /// with exactly two tokens. For example, "commodityGold:200" gives 200, or 300 when a reward
      /// boost of 1.5 is active (rounded to the nearest integer). A missing, malformed or
      /// non-numeric entry gives 0. Only the first match counts, unlike UpdateRewards, which sums
      /// every match.
      /// </summary>
      private int GetCommodityReward(List<string> rewards, string commodity)
      {
        string commodityReward = rewards.Find((string x) => { return x.StartsWith(commodity); });
        if (!string.IsNullOrEmpty(commodityReward))
        {
          string[] rewardTokens = commodityReward.Split(new[] { ':' });
          int rewardAmount;
          if (rewardTokens.Length == 2 && int.TryParse(rewardTokens[1], out rewardAmount))
          {
            if (MonoSingletonAuto<MissionManager>.Instance.RewardBoostActive)
            {
              rewardAmount = Mathf.RoundToInt(rewardAmount * MonoSingletonAuto<MissionManager>.Instance.RewardBoostAmount);
            }
            return rewardAmount;
          }
        }

        return 0;
      }

      /// <summary>
      /// Enables the slot, installs the click handlers and records the piers index in the button's
      /// UserData. The trophy column appears only when trophiesForPVPWin is zero or more, and then
      /// the oil text spans one column; otherwise the oil text spans three columns to fill the
      /// space left by the hidden trophy items.
      /// </summary>
      public void Show(int pierInternalIndex, List<string> rewards, int trophiesForPVPWin = -1)
      {
        this.pierInternalIndex = pierInternalIndex;
        isEnabled = true;
        isSelected = false;
        button.InstallEventHandlers();
        button.GetUIButton().UserData = this.pierInternalIndex;
        button.SetBorderColour(colourBorderActive);

        int elixirReward = GetCommodityReward(rewards, "commodityElixir");
        int goldReward = GetCommodityReward(rewards, "commodityGold");
        int oilReward = GetCommodityReward(rewards, "commodityOil");

        uiTextBlockElixir.Text = MenuMode_Helpers.FormatNumber(elixirReward);
        uiTextBlockGold.Text = MenuMode_Helpers.FormatNumber(goldReward);
        uiTextBlockOil.Text = MenuMode_Helpers.FormatNumber(oilReward);

        uiImageElixir.Visibility = UIElement.VisibilityType.Visible;
        uiImageGold.Visibility = UIElement.VisibilityType.Visible;
        uiImageOil.Visibility = UIElement.VisibilityType.Visible;

        uiTextBlockElixir.Visibility = UIElement.VisibilityType.Visible;
        uiTextBlockGold.Visibility = UIElement.VisibilityType.Visible;
        uiTextBlockOil.Visibility = UIElement.VisibilityType.Visible;

        if (trophiesForPVPWin >= 0)
        {
          uiTextBlockTrophy.Text = MenuMode_Helpers.FormatNumber(trophiesForPVPWin);

          uiImageTrophy.Visibility = UIElement.VisibilityType.Visible;
          uiTextBlockTrophy.Visibility = UIElement.VisibilityType.Visible;

          uiTextBlockOil.ColumnSpan = 1;
        }
        else
        {
          uiImageTrophy.Visibility = UIElement.VisibilityType.Hidden;
          uiTextBlockTrophy.Visibility = UIElement.VisibilityType.Hidden;

          uiTextBlockOil.ColumnSpan = 3;
        }
      }

      /// <summary>
      /// Removes the handlers so a hidden slot ignores taps, and resets the stored index to -1 so
      /// SelectPier cannot match it.
      /// </summary>
      public void Hide()
      {
        pierInternalIndex = -1;
        isEnabled = false;
        isSelected = false;
        button.RemoveEventHandlers();
        button.SetBorderColour(colourBorderDisabled);

        uiImageElixir.Visibility = UIElement.VisibilityType.Hidden;
        uiImageGold.Visibility = UIElement.VisibilityType.Hidden;
        uiImageOil.Visibility = UIElement.VisibilityType.Hidden;
        uiImageTrophy.Visibility = UIElement.VisibilityType.Hidden;

        uiTextBlockElixir.Visibility = UIElement.VisibilityType.Hidden;
        uiTextBlockGold.Visibility = UIElement.VisibilityType.Hidden;
        uiTextBlockOil.Visibility = UIElement.VisibilityType.Hidden;
        uiTextBlockTrophy.Visibility = UIElement.VisibilityType.Hidden;
      }

      /// <summary>
      /// For a selected slot, PingPong(time × 2, 1) rises from 0 to 1 and back once per second; at
      /// time 0.25 it gives 0.5, halfway between red and white. An unselected active slot is white,
      /// and a disabled slot is brown-grey.
      /// </summary>
      public void Update()
      {
        if (isEnabled)
        {
          if (isSelected)
          {
            float my = Mathf.PingPong((Time.time * 2.0f), 1.0f);
            uiBorderOutline.Colour = Color.Lerp(colourOutlineSelectedA, colourOutlineSelectedB, my);
          }
          else
          {
            uiBorderOutline.Colour = colourBorderActive;
          }
        }
        else
        {
          uiBorderOutline.Colour = colourBorderDisabled;
        }
      }

      public int GetPierInternalIndex()
      {
        return pierInternalIndex;
      }

      /// <summary>
      /// Calls Update right away so the outline changes this frame instead of on the next panel
      /// update.
      /// </summary>
      public void SetSelected(bool isSelected)
      {
        this.isSelected = isSelected;
        Update();
      }

      public UIButton GetButton()
      {
        return button.GetUIButton();
      }
    }
  }

  /// <summary>
  /// Shows a profile's name, league avatar and cartel, plus a menu button whose options depend on
  /// whether the viewer and the shown player belong to cartels.
  /// </summary>
  private sealed class PlayerInfoPanel
  {
    /// <summary>
    /// Flags that can be combined; GetMenuOptions ORs them together and OnClickMenu tests each bit.
    /// </summary>
    [System.Flags]
    protected enum MenuOptions
    {
      None                = 0x00,
      ViewCartel          = 0x01,
      InviteToJoinCartel  = 0x02,
    }

    /// <summary>
    /// Null when showing a PvP opponent, which makes GetMenuOptions return None and deactivates the
    /// menu button.
    /// </summary>
    private MetaID playerID;
    private MetaProfilePeek profilePeek;

    private UIElement ui;
    private UISystemText uiSystemTextName;
    private UISystemText uiSystemTextCartel;

    private UIImage uiImageCartelIcon;
    private UIImage uiImageAvatar;
    private UIImage uiImageAvatarOverlay;

    private XUIButton buttonMenu = new XUIButton();

    public PlayerInfoPanel()
    {
    }

    public void Bind(UIElement ui)
    {
      this.ui = ui;
      uiSystemTextName = Helper.FindInChildren<UISystemText>(ui, "SystemText: Name");
      uiSystemTextCartel = Helper.FindInChildren<UISystemText>(ui, "SystemText: Cartel");

      uiImageCartelIcon = Helper.FindInChildren<UIImage>(ui, "Image: Cartel");
      uiImageAvatar = Helper.FindInChildren<UIImage>(ui, "Image: Avatar");
      uiImageAvatarOverlay = Helper.FindInChildren<UIImage>(ui, "Image: Avatar Overlay");

      buttonMenu.Bind(Helper.FindInChildren<UIButton>(ui, "Button: Menu"), new System.Action<UIControl>(OnClickMenu), XUIButton.StateType.AnimateImageBrightness);
    }

    public void AddButtonHandlers()
    {
      buttonMenu.InstallEventHandlers();
    }

    public void RemoveButtonHandlers()
    {
      buttonMenu.RemoveEventHandlers();
    }

    /// <summary>
    /// A negative visibleLeague is replaced by the value of the first card whose FID starts with
    /// "miscLeagueLevel", or 0 if there is none. Without a cartel name, the cartel text is emptied
    /// and the icon collapses. The recursive invalidate and ForceUpdate make the layout pick up the
    /// new text sizes right away.
    /// </summary>
    public void Show(MetaID playerID, MetaProfilePeek profilePeek, int visibleLeague)
    {
      this.playerID = playerID;
      this.profilePeek = profilePeek;
      uiSystemTextName.Text = (string) profilePeek.Name;

      if (visibleLeague < 0)
      {
        int index = profilePeek.Cards.FindIndex(0, (MetaCard x) => { return x.FID.StartsWith("miscLeagueLevel"); });
        visibleLeague = (index >= 0) ? profilePeek.Cards[index].Value : 0;
      }

      string avatarIcon;
      string avatarOverlay;
      MenuMode_Helpers.GetLeagueIconsFromIndex(visibleLeague, out avatarIcon, out avatarOverlay);
      uiImageAvatar.AtlasSprite = avatarIcon;
      uiImageAvatarOverlay.AtlasSprite = avatarOverlay;

      if (profilePeek.CartelName != null)
      {
        uiSystemTextCartel.Text = (string) profilePeek.CartelName;
        uiImageCartelIcon.AtlasSprite = MenuMode_Helpers.GetCartelIconFromIndex(profilePeek.Icon);
        uiImageCartelIcon.Visibility = UIElement.VisibilityType.Visible;
      }
      else
      {
        uiSystemTextCartel.Text = string.Empty;
        uiImageCartelIcon.Visibility = UIElement.VisibilityType.Collapsed;
      }

      buttonMenu.SetActive(GetMenuOptions() != MenuOptions.None);

      ui.Visibility = UIElement.VisibilityType.Visible;
      ui.InvalidateRecursive(UIElement.InvalidateFlags.Size | UIElement.InvalidateFlags.PreferredSize | UIElement.InvalidateFlags.UpdateRotationScale);
      ui.ForceUpdate();
    }

    public void Hide()
    {
      ui.Visibility = UIElement.VisibilityType.Collapsed;
    }

    /// <summary>
    /// Truth table: if both players have valid cartel IDs, View is offered, plus Invite when the
    /// two IDs compare unequal. If only the viewer has one, Invite is offered when
    /// CartelHelpers.CanJoinCartel accepts the other player's cards. If only the other player has
    /// one, View is offered. If neither has one, or playerID is null, nothing is offered.
    /// </summary>
    private MenuOptions GetMenuOptions()
    {
      MenuOptions ret = MenuOptions.None;

      if (playerID != null)
      {
        // check cartel options..
        MetaID playerCartelUID = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID;
        bool playerHasCartel = playerCartelUID != null && playerCartelUID.Valid();
        MetaID otherCartelUID = profilePeek.CartelUID;
        bool otherHasCartel = otherCartelUID != null && otherCartelUID.Valid();
        if (playerHasCartel)
        {
          if (otherHasCartel)
          {
            ret |= MenuOptions.ViewCartel;
            if (playerCartelUID != otherCartelUID)
            {
              ret |= MenuOptions.InviteToJoinCartel;
            }
          }
          else if (CartelHelpers.CanJoinCartel(profilePeek.Cards))
          {
            ret |= MenuOptions.InviteToJoinCartel;
          }
        }
        else if (otherHasCartel)
        {
          ret |= MenuOptions.ViewCartel;
        }
      }

      return ret;
    }

    private void OnMenuViewCartel(UIControl uiControl)
    {
      MenuMode_CartelView.ShowWithCartel(profilePeek.CartelUID);
    }

    /// <summary>
    /// Shows the wait dialog and sends the invite. On success, it dismisses the wait dialog and
    /// shows a confirmation dialog with no action or close handlers; on error, it passes control to
    /// ServerErrorHandler.
    /// </summary>
    private void OnMenuInviteToJoinCartel(UIControl uiControl)
    {
      UIHelper.ShowServerWaitDialog();
      MonoSingletonAuto<ProfileManager>.Instance.RequestCartelInviteMember(playerID, string.Empty, (errorOccurred) =>
      {
        if (!errorOccurred)
        {
          UIHelper.DismissServerWaitDialog();
          ModalGenericDialog dlg = ModalGenericDialog.FetchDialog();
          if (dlg != null)
          {
            dlg.SetActionHandler(null, true);
            dlg.SetCloseHandler(null, true);
            dlg.InvokeDialog(TextManager.Msg("CHAT_PopUpMenu_InviteToJoinCartel_Title"), TextManager.Msg("CHAT_PopUpMenu_InviteToJoinCartel_Prompt"), TextManager.Msg("CHAT_PopUpMenu_InviteToJoinCartel_ButtonText"), null, Layers.User_UIBluescreen);
          }
        }
        else
        {
          ServerErrorHandler.ProcessServerError();
        }
      });
    }

    /// <summary>
    /// Builds the popup entries from the current flags in a fixed order, View before Invite. The
    /// popup is anchored at the centre of the menu button's render rect and titled with the shown
    /// name.
    /// </summary>
    private void OnClickMenu(UIControl uiControl)
    {
      ModalPopupMenuDialog dlg = ModalPopupMenuDialog.FetchDialog();
      if (dlg != null)
      {
        List<KeyValuePair<string, System.Action<UIControl>>> options = new List<KeyValuePair<string, System.Action<UIControl>>>();

        MenuOptions menuOptions = GetMenuOptions();
        if ((menuOptions & MenuOptions.ViewCartel) != 0)
        {
          options.Add(new KeyValuePair<string, System.Action<UIControl>>(TextManager.Msg("CHAT_PopUpMenu_ViewCartel"), new System.Action<UIControl>(OnMenuViewCartel)));
        }

        if ((menuOptions & MenuOptions.InviteToJoinCartel) != 0)
        {
          options.Add(new KeyValuePair<string, System.Action<UIControl>>(TextManager.Msg("CHAT_PopUpMenu_InviteToJoinCartel"), new System.Action<UIControl>(OnMenuInviteToJoinCartel)));
        }

        Rect rect = UIUtility.CalculateRenderRect(buttonMenu.GetUIButton());
        dlg.InvokeDialog(rect.center, uiSystemTextName.Text, options, string.Empty);
      }
    }
  }

  /// <summary>
  /// Shows one formatted trophy count for the base being viewed.
  /// </summary>
  private sealed class PlayerTrophyPanel
  {
    private UIElement ui;
    private UITextBlock uiTextBlockTrophies;

    public PlayerTrophyPanel()
    {
    }

    public void Bind(UIElement ui)
    {
      this.ui = ui;
      uiTextBlockTrophies = Helper.FindInChildren<UITextBlock>(ui, "TextBlock: Trophy Amount");
    }

    public void Show(int visibleTrophies)
    {
      uiTextBlockTrophies.Text = MenuMode_Helpers.FormatNumber(visibleTrophies);
      ui.Visibility = UIElement.VisibilityType.Visible;
    }

    public void Hide()
    {
      ui.Visibility = UIElement.VisibilityType.Hidden;
    }
  }

  // .........................................................................................

  public static MetaID playerBaseID;
  /// <summary>
  /// Static state shared between ShowIslandForPlayer and the mode instance; -1 and null mean unset.
  /// playerBaseID being non-null is what switches Begin and GetIslandCards into player-base
  /// viewing, and End resets all six fields.
  /// </summary>
  public static int playerBaseVisibleLeague = -1;
  public static int playerBaseVisibleTrophies = -1;
  public static IslandCards playerBaseIslandCards;
  public static MissionDecks playerBaseMissionDecks;
  public static int playerBaseClanIndex = -1;

  /// <summary>
  /// Requests a profile peek and, on success, replaces any negative trophy or league value with the
  /// first matching card's value, or 0 if there is none. It builds island cards from the peek and
  /// enemy decks from their "building" cards. The static fields must be filled before
  /// TransitionToMode, because Begin reads them. Server errors go to ServerErrorHandler.
  /// </summary>
  public static void ShowIslandForPlayer(MetaID playerID, int playerVisibleLeague, int playerVisibleTrophies)
  {
    UIHelper.ShowServerWaitDialog();
    MonoSingletonAuto<ProfileManager>.Instance.RequestPeekProfile(playerID, (errorOccurred) =>
    {
      if (!errorOccurred)
      {
        UIHelper.DismissServerWaitDialog();

        if (playerVisibleTrophies < 0)
        {
          int index = MonoSingletonAuto<ProfileManager>.Instance.ProfilePeek.Cards.FindIndex(0, (MetaCard x) => { return x.FID.StartsWith("commodityTrophy"); });
          playerVisibleTrophies = (index >= 0) ? MonoSingletonAuto<ProfileManager>.Instance.ProfilePeek.Cards[index].Value : 0;
        }

        if (playerVisibleLeague < 0)
        {
          int index = MonoSingletonAuto<ProfileManager>.Instance.ProfilePeek.Cards.FindIndex(0, (MetaCard x) => { return x.FID.StartsWith("miscLeagueLevel"); });
          playerVisibleLeague = (index >= 0) ? MonoSingletonAuto<ProfileManager>.Instance.ProfilePeek.Cards[index].Value : 0;
        }

        playerBaseID = playerID;
        playerBaseVisibleLeague = playerVisibleLeague;
        playerBaseVisibleTrophies = playerVisibleTrophies;
        playerBaseIslandCards = new IslandCards(MonoSingletonAuto<ProfileManager>.Instance.ProfilePeek);
        playerBaseMissionDecks = new MissionDecks();
        playerBaseClanIndex = MonoSingletonAuto<ProfileManager>.Instance.ProfilePeek.Icon;

        MonoSingletonAuto<EnemyDeckManager>.Instance.BuildEnemyDecks(playerBaseMissionDecks, playerBaseIslandCards.Cards("building"));
        MenuController.TransitionToMode(MenuController.MenuModes.islandInspector, playerID, playerVisibleLeague, playerVisibleTrophies);
      }
      else
      {
        ServerErrorHandler.ProcessServerError();
      }
    });
  }

  public static bool IsShowingIslandForPlayer()
  {
    return playerBaseID != null;
  }

  /// <summary>
  /// One-time binding of the mode's scene; every named child looked up here must exist in the
  /// scene.
  /// </summary>
  public override void Awake(MenuController menuController)
  {
    base.Awake(menuController);

    this.BindScene();
    buttonAttack.Bind(Helper.FindInChildren<UIButton>(uiScene, "Button: Attack"), new System.Action<UIControl>(this.OnClickAttack), XUIButton.StateType.AnimateImageBrightness);
    buttonMap.Bind(Helper.FindInChildren<UIButton>(uiScene, "Button: Map"), new System.Action<UIControl>(this.OnClickMapButton), XUIButton.StateType.AnimateImageBrightness);
    buttonShuffle.Bind(Helper.FindInChildren<UIButton>(uiScene, "Button: Shuffle"), new System.Action<UIControl>(this.OnClickShuffle), false, false);
    buttonNewEnemy.Bind(Helper.FindInChildren<UIButton>(uiScene, "Button: NewEnemy"), new System.Action<UIControl>(this.OnClickNewEnemy), false, false);
    buttonPierInfo.Bind(Helper.FindInChildren<UIButton>(uiScene, "Button: Pier Info Tab"), new System.Action<UIControl>(this.OnClickPierInfoTab), XUIButton.StateType.AnimateImageBrightnessAndScale);
    uiElementPierInfoButtonScaler = Helper.FindInChildren<UIElement>(buttonPierInfo.GetUIButton(), "Grid: Scaler");

    uiGridTopStrip = Helper.FindInChildren<UIGrid>(this.uiScene, "TopStrip");
    uiElementBottomStrip = Helper.FindInChildren<UIGrid>(this.uiScene, "BottomStrip");
    uiGridShuffle = Helper.FindInChildren<UIGrid>(this.uiScene, "Shuffle");
    uiGridArrows = Helper.FindInChildren<UIGrid>(this.uiScene, "MiddleStrip");
    uiGridNewEnemyBackground = Helper.FindInChildren<UIGrid>(this.uiScene, "NewEnemyBackground");
    textblockTimeLeft = Helper.FindInChildren<UITextBlock>(uiScene, "TextBlock: TimeLeft");
    finalCountdownController = Helper.FindInChildren<TimelineController>(uiScene, "Timeline:FinalCountdown");
    uiBorderPanelL = Helper.FindInChildren<UIBorder>(uiScene, "ButtonPanelL");

    squadInfoPanel.Bind(Helper.FindInChildren<UIElement>(uiScene, "Grid: Squad Info Panel"));
    // A click in the pier panel selects that pier with pulse and sound feedback and then blends
    // the camera to frame it.
    pierInfoPanel.Bind(Helper.FindInChildren<UIElement>(uiScene, "Border: Pier Info"), (int pierIndex) =>
    {
      SelectPier(pierIndex, true);
      SetPierCamera(false);
    });
    playerInfoPanel.Bind(Helper.FindInChildren<UIElement>(uiScene, "Grid: Player Info Panel"));
    playerTrophyPanel.Bind(Helper.FindInChildren<UIElement>(uiScene, "Grid: Player Trophy Panel"));

    // OnPierInfoHidden and OnPierInfoVisible are given to the item as callbacks so the tab arrow
    // flips when the strip finishes moving; PopulatePierInfo later replaces the on-screen offset.
    bottomStripTransitionItem = new XUIElementTransitionHelper.Item(uiElementBottomStrip, XUIElementTransitionHelper.Orientation.Vertical, 0.15f, 0.0f, 0.0f, OnPierInfoHidden, bottomStripTransOffset1Row, 0.0f, OnPierInfoVisible);
    bottomStripTransitionHelper.Add(bottomStripTransitionItem);
    bottomStripTransitionHelper.SetOffScreen();
  }

  /// <summary>
  /// Sets up the mode on every entry: scene init and handlers, then the back button by mode,
  /// strips, map camera and selection mode, then the saved pier panel state and island creation.
  /// Touch events subscribed here are removed in End, and the Android back delegate pushed here is
  /// popped there.
  /// </summary>
  public override void Begin(MenuController menuController, int prevMode)
  {
    base.Begin(menuController, prevMode);

    this.InitMenuScene(menuController);
    this.AddButtonHandlers();

    // This local shadows the field; the field keeps its previous value until SetSelectionMode runs
    // below.
    SelectionMode selectionMode = (playerBaseID != null) ? SelectionMode.ViewPlayerBase : SelectionMode.ChooseEntry;
    if (selectionMode == SelectionMode.ViewPlayerBase)
    {
      ModalTopStripDialog.ShowBackButton(this.OnClickClose);
    }
    else
    {
      ModalTopStripDialog.HideBackButton();
    }
    ModalBottomStripDialog.Disable();

    // Force an update of the UIScene root
    MenuController.ForceUIRootUpdate(modeScene);

    // Enable the 3D Map Camera
    MenuController.EnableMapCamera(true, false, 16777729);

    // Grab the 3D camera and set it manually
    Camera camera = MenuController.GetMap3DCamera();
    camera.transform.position = new Vector3(8.2f, 10f, 12f);
    camera.transform.rotation.Set(60f, 180f, 0.0f, 0.0f);

    this.SetSelectionMode((int) selectionMode);

    highlightPier = TutorialDialog.GetForcedPier();
    pierInfoIsVisible = PlayerPrefsHelper.ReadBool(preferenceKeyPIIV, false);
    // The pier panel is never restored as open while viewing another player's base, because that
    // mode has no pier panel.
    if (pierInfoIsVisible && selectionMode != SelectionMode.ViewPlayerBase)
    {
      bottomStripTransitionHelper.SetOnScreen();
      OnPierInfoVisible();
    }
    else
    {
      bottomStripTransitionHelper.SetOffScreen();
      OnPierInfoHidden();
    }

    MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(OnAndroidBackButton, false);

    // show 1-star version of the cards for display
    GetIslandCards().SetMinimumBuildingLevel(1);
    // Starts an asynchronous build, so piers is still null when the lines after this run;
    // registration and initial pier selection happen at the end of CreateIsland_Async.
    CreateIsland(GetIslandCards(), (playerBaseID != null) ? playerBaseClanIndex : GetIslandClanIndex());

    this.numPierClicks = 0;
    string viewArchipMissionUID = UITutorialArrowHelpers.GetFocusOn_ArchipelagoMissions();
    if (viewArchipMissionUID != null && viewArchipMissionUID == missionUID)
    {
      MenuMode_IslandInspector.UpdateTutorialArrow();
    }

    this.firstShuffle = true;

    ResetEnemySwitchTimer();

    // The character conversation plays only in mission mode, and only when the active stage has a
    // non-empty islandChat array.
    if (playerBaseID == null && MissionManager.ActiveMissionInstance != null && MissionManager.ActiveMissionInstance.stageData != null && MissionManager.ActiveMissionInstance.stageData.islandChat != null && MissionManager.ActiveMissionInstance.stageData.islandChat.Length > 0)
    {
      TutorialDialog.ShowCharacterConversation(MissionManager.ActiveMissionInstance.stageData.islandChat, () => { });
    }

    // The events are static, so these handlers must be removed in End or they would keep firing on
    // this mode after it closes.
    TouchCameraControl.selectionEvent += TouchSelectionEvent;
    TouchCameraControl.idleTimeoutEvent += TouchIdleTimeout;

    GetIslandCards().DebugLogPaths();

    routePreview.Deactivate(touchCameraControl);
  }

  public void SetMissionUID(string UID)
  {
    missionUID = UID;
  }

  /// <summary>
  /// Static so that panels and callbacks can call it; it resolves the running instance and does
  /// nothing when this mode is not active. In the playMission2 tutorial the arrow guides from
  /// attack to shuffle to attack. For a focused archipelago mission it points at attack for
  /// playMission3 or 4, or, at boot camp stage 2, guides the player to raw pier 2 through the panel
  /// tab and then its button.
  /// </summary>
  public static void UpdateTutorialArrow(bool incPierClicks = false)
  {
    MenuMode_IslandInspector instance = MonoSingleton<MenuController>.Instance.RawLogicMode<MenuMode_IslandInspector>();
    if (instance != null)
    {
      if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActiveEither("playMission2"))
      {
        if (instance.selectionMode == SelectionMode.ChooseEntry)
        {
          UITutorialArrow.Track(instance.buttonAttack.GetUIButton(), UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative, 20);
        }
        else
        {
          // For example, with 1,200 gold the arrow stays on shuffle. After a shuffle yields 1,800
          // gold on a later call in ChoosePath, the shuffle-done dialog shows once and the arrow
          // moves to attack.
          if (instance.currentAmountGold > 1500 && !instance.firstShuffle && instance.selectionMode == SelectionMode.ChoosePath)
          {
            // enough cash to start mission.
            if (!instance.doneShuffleTutorial)
            {
              TutorialDialog.DoPlayMission2ShuffleDone();
              instance.doneShuffleTutorial = true;
            }
            UITutorialArrow.Track(instance.buttonAttack.GetUIButton(), UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative, 20);
          }
          else
          {
            UITutorialArrow.Track(instance.buttonShuffle.GetButton().GetUIButton(), UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative, 20);
          }
          // Cleared after the first non-ChooseEntry call so that only the first call skips the
          // attack-arrow branch.
          instance.firstShuffle = false;
        }
      }
      else
      {
        string viewArchipMissionUID = UITutorialArrowHelpers.GetFocusOn_ArchipelagoMissions();
        if (viewArchipMissionUID != null && viewArchipMissionUID == instance.missionUID)
        {
          if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActiveEither("playMission3") || MonoSingletonAuto<TutorialEventManager>.Instance.IsActiveEither("playMission4"))
          {
            UITutorialArrow.Track(instance.buttonAttack.GetUIButton(), UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative, 20);
          }
          else if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("playBootCamp_1") && MissionManager.ActiveMissionInstance.missionStat.Stage == 2)
          {
            // Stage 2 of boot camp wants piers[2]: the arrow points at the panel tab while it is
            // closed, at the panel slot once it is open, and is removed when that pier is
            // selected.
            if (instance.selectedPierIndex != 2)
            {
              if (!instance.pierInfoIsVisible)
              {
                UITutorialArrow.Track(instance.buttonPierInfo.GetUIButton(), UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative, 20);
              }
              else
              {
                instance.pierInfoPanel.CycleTutorialArrow();
              }
            }
            else
            {
              UITutorialArrow.Remove();
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Finds pier objects by the name LevelBuilder generated, falling back to the fixed test jetty
  /// name when none match. It then sorts them by pierID, so array order follows ID order.
  /// </summary>
  public void RegisterPiers()
  {
    pierName = MonoSingletonAuto<LevelBuilder>.Instance.AutoGeneratedPierName;
    piers = Helper.FindAllInChildren<UIIndexer>(uiScene, pierName);
    if (piers == null || piers.Length == 0)
    {
      pierName = "TST_SpawnJetty";
      piers = Helper.FindAllInChildren<UIIndexer>(uiScene, pierName);
    }

    Array.Sort(piers, (UIIndexer x, UIIndexer y) => { return x.pierID.CompareTo(y.pierID); });

    foreach (UIIndexer pier in piers)
    {
      // Reading Renderer.material makes Unity give each jetty renderer its own material instance,
      // so later changes to one pier's material do not affect the others.
      List<Renderer> jettyRenderers = pier.JettyRenderers();
      foreach (Renderer jettyRenderer in jettyRenderers)
      {
        Material m = jettyRenderer.material;
        jettyRenderer.material = m;
      }
    }

    // A fresh island starts with no selection; SelectInitialPier picks one right after.
    selectedPierIndex = -1;
  }

  /// <summary>
  /// Stops each pier flashing before the array is dropped, so no pier is left highlighted.
  /// </summary>
  public void DeregisterPiers()
  {
    foreach (UIIndexer pier in piers)
    {
      pier.Flash(false);
    }
    piers = null;
  }

  /// <summary>
  /// Undoes Begin in roughly reverse order, releases the UI island and restores day render
  /// settings. Clearing the static player-base fields makes the next entry default to mission or
  /// PvP mode.
  /// </summary>
  public override void End(MenuController menuController, int nextMode)
  {
    TouchCameraControl.selectionEvent -= TouchSelectionEvent;
    TouchCameraControl.idleTimeoutEvent -= TouchIdleTimeout;

    this.DeregisterPiers();
    this.RemoveButtonHandlers();
    ModalTopStripDialog.HideBackButton();
    ModalBottomStripDialog.Enable();

    MenuController.EnableMapCamera(false);
    MonoSingleton<RenderSettingsController>.Instance.SetRenderSettingsMode(RenderSettingsComponent.Mode.Day);

    squadInfoPanel.CleanUp();

    MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(OnAndroidBackButton);

    MonoSingletonAuto<IslandManager>.Instance.ReleaseUIIsland();

    playerBaseID = null;
    playerBaseVisibleLeague = -1;
    playerBaseVisibleTrophies = -1;
    playerBaseIslandCards = null;
    playerBaseMissionDecks = null;
    playerBaseClanIndex = -1;

    base.End(menuController, nextMode);
  }

  public override void Shutdown(MenuController menuController)
  {
    base.Shutdown(menuController);
  }

  /// <summary>
  /// The lookups inside the guard run once per mode object; the cost texts are filled here the
  /// first time. The camera yaw is reset to 180 degrees on every Begin.
  /// </summary>
  private void InitMenuScene(MenuController menuController)
  {
    if (!isInitialised)
    {
      UnityEngine.Transform islandMapContent = Helper.FindInChildren<UnityEngine.Transform>(uiScene, "IslandViewer");
      islandMapContent.gameObject.SetActive(true);
      touchCameraControl = this.uiScene.GetComponentInChildren<TouchCameraControl>();
      mapCamera = MenuController.GetMap3DCamera();
      if (touchCameraControl != null)
      {
        touchCameraControl.Camera3D = mapCamera;
      }

      wipeTimelineController = Helper.FindInChildren<TimelineController>(islandMapContent.gameObject, "CloudWipe TimelineController");
      if (wipeTimelineController != null)
      {
        wipeTimelineController.RangeCallback = new TimelineController.RangeCallbackDelegate(TimelineRangeCallback);
      }

      uiBorderMapBackground = Helper.FindInChildren<UIBorder>(uiScene, "Border: Map Background");

      rewardsRoot = Helper.FindInChildren<UIElement>(uiScene, "Grid: Reward Stats");

      textblockAmountGold = Helper.FindInChildren<UITextBlock>(rewardsRoot, "TextBlock:AmountGold");
      textblockAmountElixir = Helper.FindInChildren<UITextBlock>(rewardsRoot, "TextBlock:AmountElixir");
      textblockAmountOil = Helper.FindInChildren<UITextBlock>(rewardsRoot, "TextBlock:AmountOil");
      textblockAmountTrophyWin = Helper.FindInChildren<UITextBlock>(rewardsRoot, "TextBlock:AmountTrophyWin");
      textblockAmountTrophyLoss = Helper.FindInChildren<UITextBlock>(rewardsRoot, "TextBlock:AmountTrophyLoss");

      textblockDefeat = Helper.FindInChildren<UITextBlock>(rewardsRoot, "TextBlock:Defeat");

      uiGridTrophyWin = Helper.FindInChildren<UIGrid>(rewardsRoot, "commodityTrophyWin");
      uiGridTrophyLoss = Helper.FindInChildren<UIGrid>(rewardsRoot, "commodityTrophyLoss");

      isInitialised = true;

      UpdateShuffleCost();
      UpdateNewEnemyCost();
    }

    camRotation = 180.0f;
    camRotationTarget = camRotation;
    camRotationTargetLock = false;
  }

  /// <summary>
  /// Must run before any lookup in Awake, since every later search starts from uiScene.
  /// </summary>
  private void BindScene()
  {
    uiScene = MenuController.GetSceneRootNode(modeScene);
    quadrantRoot = Helper.FindInChildren<UnityEngine.Component>(uiScene, "QuadrantRoot").gameObject;
  }

  /// <summary>
  /// Returns the world point hit by a ray through the screen position within 10,000 units, or
  /// Vector3.zero when nothing is hit.
  /// </summary>
  private Vector3 GetTouchWorldPosStart(Vector3 pos)
  {
    Vector3 pos3d = Vector3.zero;

    // what's on the other side?
    Ray ray = mapCamera.ScreenPointToRay(pos);

    int relevantCollisionLayers = int.MinValue;

    RaycastHit hit;
    if (Physics.Raycast(ray, out hit, 10000.0f, relevantCollisionLayers) && hit.transform != null && hit.transform.gameObject != null)
    {
      pos3d = hit.point;
      pos3d.z += 5.0f; // this is for the invisible N touches in the corners of the hexagon background, useful for panning the camera around but not for raytracing.
    }

    return pos3d;
  }

  private void UpdateMapCamera(bool forceUpdate)
  {
  }

  /// <summary>
  /// Input.mousePosition has its origin at the bottom left, so y is flipped to Screen.height minus
  /// y to match the top-left origin of the UI render rect.
  /// </summary>
  private bool IsMapUnderTap()
  {
    Rect renderRect = UIUtility.CalculateRenderRect(uiBorderMapBackground);
    renderRect.height = -renderRect.height;
    Vector3 pos = new Vector3(Input.mousePosition.x, Screen.height - Input.mousePosition.y, 0);
    return renderRect.Contains(pos);
  }

  /// <summary>
  /// Casts against the GridCell layer only, within 1,000 units, then walks up the hit object's
  /// parents to the first GridCell. It refreshes the building info display for that cell and plays
  /// the Select effect on a building that newly opened its info.
  /// </summary>
  private void OnClickMap(Vector3 mousePosition)
  {
    Ray ray = mapCamera.ScreenPointToRay(mousePosition);
    // I'm omitting setting cullinglayer as it's not rendered as part of the 3d scene.
    // it's for the UIrendered items to be rendered in the 3d scene, and in this case they are targeted so rendered (outside of the 3d scene, so they can be touched).
    // I've filtered the targeting rays on GridCell then looped from thence to get the controratia.
    int cellMask = 1 << LayerMask.NameToLayer("GridCell");

    RaycastHit hit;
    if (Physics.Raycast(ray, out hit, 1000.0f, cellMask) && hit.collider)
    {
      for (Transform hitTransform = hit.collider.transform; hitTransform; hitTransform = hitTransform.parent)
      {
        GridCell cell = hitTransform.GetComponent<GridCell>();
        if (cell != null)
        {
          MetaCard card = UpdateBuildingStatDisplayOnSelection(cell);
          if (card != null)
          {
            PlayBuildingEffect("Select", card);
          }
          break;
        }
      }
    }
  }

  /// <summary>
  /// Decides for every building card whether it covers the given cell, then switches each
  /// building's ResourceItem between Info and Inactive. All changes are collected first, so every
  /// hide runs before any show. The return value is the last building that newly entered Info, so
  /// tapping a building whose info is already open returns null. A null cell hides every open info
  /// panel and returns null.
  /// </summary>
  private MetaCard UpdateBuildingStatDisplayOnSelection(GridCell gridCell)
  {
    LevelBuilder.IslandType islandType = MonoSingletonAuto<LevelBuilder>.Instance.GetIslandType();

    MetaCard firstCard = null;
    IslandCards islandCards = GetIslandCards();
    List<SelectedBuildingInfo> doShow = new List<SelectedBuildingInfo>();
    List<SelectedBuildingInfo> doHide = new List<SelectedBuildingInfo>();
    if (islandCards != null)
    {
      MetaCard[] buildingCards = islandCards.Cards("building");
      foreach (MetaCard buildingCard in buildingCards)
      {
        if (buildingCard != null)
        {
          BuildingCardDefinition definition = BuildingCardDefinition.Definition(buildingCard);
          if (definition != null)
          {
            bool show = false;

            if (gridCell != null)
            {
              if (definition.layout != null)
              {
                // multi grid..
                GridLocation loc = new GridLocation(buildingCard.GridY, buildingCard.GridX);
                int cardA = buildingCard.GridA;
                // Walks the building's layout from its anchor cell. An entry of -1 stays on the
                // current cell, and any other entry steps to the neighbour in direction entry +
                // GridA, the card's rotation. For example, layout {-1, 0, 2} with GridA 1 tests
                // the anchor, then its neighbour in direction 1, then that cell's neighbour in
                // direction 3.
                for (int layoutIndex = 0; layoutIndex < definition.layout.Length; layoutIndex++)
                {
                  int layoutEntry = definition.layout[layoutIndex];
                  if (layoutEntry != -1)
                  {
                    loc = loc.GetNeighbour(layoutEntry + cardA);
                  }

                  if (loc.row == gridCell.Location.row && loc.column == gridCell.Location.column)
                  {
                    show = true;
                    break;
                  }
                }
              }
              else
              {
                // single grid..
                if (buildingCard.GridY == gridCell.Location.row && buildingCard.GridX == gridCell.Location.column)
                {
                  show = true;
                }
              }

              // Buildings whose definition cannot display stats stay hidden on non-PvE islands and
              // on another player's base, even when tapped.
              if (!definition.CanDisplayBuildingStats())
              {
                if (islandType != LevelBuilder.IslandType.PvE || IsShowingIslandForPlayer())
                {
                  show = false;
                }
              }
            }

            GridLocation gridLocation = new GridLocation(buildingCard.GridY, buildingCard.GridX);
            GridCell gridCell2 = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(gridLocation);

            GameObject buildingChild = (gridCell2 != null) ? gridCell2.BuildingObj : null;
            if (buildingChild != null)
            {
              ResourceItem resourceItem = buildingChild.GetComponent<ResourceItem>();
              if (resourceItem != null)
              {
                if (show)
                {
                  // do show..
                  if (resourceItem.GetMode() != ResourceItem.Mode.Info)
                  {
                    doShow.Add(new SelectedBuildingInfo(buildingCard, definition, gridCell2, resourceItem));
                  }
                }
                else
                {
                  // do hide..
                  if (resourceItem.GetMode() == ResourceItem.Mode.Info)
                  {
                    doHide.Add(new SelectedBuildingInfo(buildingCard, definition, gridCell2, resourceItem));
                  }
                }
              }
            }
          }
        }
      }
    }

    foreach (SelectedBuildingInfo info in doHide)
    {
      ShowBuildingMarkers(false, info.card, info.definition, info.cell);
      info.resourceItem.SetMode(ResourceItem.Mode.Inactive);
    }
    foreach (SelectedBuildingInfo info in doShow)
    {
      ShowBuildingMarkers(true, info.card, info.definition, info.cell);
      info.resourceItem.LinkToCard(info.card);
      info.resourceItem.LinkToCamera(mapCamera);
      info.resourceItem.SetMode(ResourceItem.Mode.Info);
      firstCard = info.card;
    }

    return firstCard;
  }

  /// <summary>
  /// Draws or clears the markers on every cell the building covers. It follows the same layout walk
  /// as UpdateBuildingStatDisplayOnSelection, looking each cell up in the passed cell's parent
  /// grid. A -1 entry reuses the last resolved cell, and cells missing from the grid are skipped.
  /// </summary>
  private void ShowBuildingMarkers(bool show, MetaCard card, BuildingCardDefinition definition, GridCell cell)
  {
    if (card == null || definition == null || cell == null)
    {
      return;
    }

    if (definition.layout == null)
    {
      // single grid..
      UIGame.DisplayBuildingMarkers(show, show, show, card, definition, cell);
      return;
    }

    // multi grid..
    GridLocation loc = new GridLocation(card.GridY, card.GridX);
    int cardA = card.GridA;
    GridCell layoutCell = cell;
    for (int layoutIndex = 0; layoutIndex < definition.layout.Length; layoutIndex++)
    {
      int layoutEntry = definition.layout[layoutIndex];
      if (layoutEntry != -1)
      {
        loc = loc.GetNeighbour(layoutEntry + cardA);
        layoutCell = cell.Parent.Cell(loc);
      }

      if (layoutCell != null)
      {
        UIGame.DisplayBuildingMarkers(show, show, show, card, definition, layoutCell);
      }
    }
  }

  /// <summary>
  /// Holds one pending show or hide so both lists can be applied after the scan ends.
  /// </summary>
  private class SelectedBuildingInfo
  {
    public MetaCard card;
    public BuildingCardDefinition definition;
    public GridCell cell;
    public ResourceItem resourceItem;

    public SelectedBuildingInfo(MetaCard card, BuildingCardDefinition definition, GridCell cell, ResourceItem resourceItem)
    {
      this.card = card;
      this.definition = definition;
      this.cell = cell;
      this.resourceItem = resourceItem;
    }
  }

  /// <summary>
  /// Selects a pier only if the stored collider carries the pier object name; its pierID is mapped
  /// to a piers index before selecting.
  /// </summary>
  private void OnReleaseMap(Vector3 mousePosition)
  {
    if (inputControl != null && inputControl.name == pierName)
    {
      int pierID = inputControl.GetComponent<UIIndexer>().pierID;
      int interRef = RemapPierIDToIndex(pierID);
      SelectPier(interRef, true);
    }

    inputControl = null;
  }

  private void OnMoveMap(Vector3 mousePosition)
  {
    inputControl = null;
  }

  /// <summary>
  /// Runs only while a PvP session is open; only ChooseEntry counts down. For example, with
  /// pvpChooseAttackTime 30 and 27 seconds elapsed, 3 is left, so the text turns red and the "Play"
  /// range starts once, because the active identifier is checked. At 0 the mode advances to
  /// ChoosePath, which auto-attacks. If a frame jumps straight to -1, the session closes and the
  /// game returns to the archipelago.
  /// </summary>
  private void UpdateTimer()
  {
    switch (selectionMode)
    {
      case SelectionMode.ChooseEntry:
        {
          textblockTimeLeft.Visibility = pvpTimerValid ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;

          int secondsLeft = MetaConstsManager.metaConsts.pvpChooseAttackTime - (int)((System.DateTime.Now - switchEnemyTimeStart).TotalSeconds);
          textblockTimeLeft.Text = TextManager.Msg("ISLANDINSPECTOR_PickEnemyTimer").Replace("<VALUE>", secondsLeft.ToString());

          // While a new enemy is loading, the label is hidden and the value is forced to 30, so
          // neither the red warning nor either transition can fire.
          if (!pvpTimerValid)
          {
            secondsLeft = 30;
          }

          if (secondsLeft < 4)
          {
            textblockTimeLeft.FontColour = Color.red;
            if (finalCountdownController.ActiveRange.identifier != "Play")
            {
              finalCountdownController.PlayRange("Play", false);
            }
          }
          else
          {
            textblockTimeLeft.FontColour = Color.white;
          }

          if (secondsLeft < 0)
          {
            MonoSingletonAuto<PVPManager>.Instance.ClosePVPSession();
            MenuController.TransitionToMode(MenuController.MenuModes.archipelago);
          }
          else if (secondsLeft < 1)
          {
            SetSelectionMode((int)(selectionMode + 1));
          }
        }
        break;

      case SelectionMode.ChoosePath:
        break;

      default:
        textblockTimeLeft.Visibility = UIElement.VisibilityType.Hidden;
        break;
    }
  }

  /// <summary>
  /// Per-frame order: pier panel colours and tutorial arrow, bottom strip slide, PvP countdown,
  /// route preview and route marker animation.
  /// </summary>
  public override void Update(MenuController menuController)
  {
    base.Update(menuController);

    pierInfoPanel.Update();
    bottomStripTransitionHelper.Update();
    
    if (MonoSingletonAuto<PVPManager>.Instance.PVPSessionOpen())
    {
      UpdateTimer();
    }
    else
    {
      textblockTimeLeft.Visibility = UIElement.VisibilityType.Hidden;
    }

    routePreview.Update(touchCameraControl);

    UpdateHexDisplay();
  }

  /// <summary>
  /// Eases the camera yaw toward its target while the lock is set. Both angles are converted to
  /// radians and wrapped, then interpolated by snapBackRate × deltaTime. Once the remaining gap is
  /// within 0.1 degree, it snaps to the target and releases the lock. Pan deltas are zeroed every
  /// locked frame so panning cannot fight the snap.
  /// </summary>
  public void UpdateCameraTargetLock()
  {
    if (!camRotationTargetLock)
    {
      return;
    }

    panDeltaX = 0.0f;
    panDeltaY = 0.0f;

    // Easing waits for camRotationTargetLockFrameSkip calls, counting down one per call, so it
    // starts two calls after SetupCamTargetLock.
    if (camRotationTargetLockFrameSkip <= 0)
    {
      float curRot = ZALVATIA.Math.MakeAngleBiPolar(camRotation * Mathf.Deg2Rad);
      float target = ZALVATIA.Math.MakeAngleBiPolar(camRotationTarget * Mathf.Deg2Rad);

      float t = ZALVATIA.Math.Limit(snapBackRate * Time.deltaTime, 0.0f, 1.0f);
      float interp = ZALVATIA.Math.InterpAngle(curRot, target, t);

      float diff = ZALVATIA.Math.AngleDiff(interp, target) * Mathf.Rad2Deg;

      if (Mathf.Abs(diff) > 0.1f)
      {
        camRotation = interp * Mathf.Rad2Deg;
      }
      else
      {
        camRotation = target * Mathf.Rad2Deg;
        camRotationTargetLock = false;
      }
    }

    if (camRotationTargetLockFrameSkip > 0)
    {
      camRotationTargetLockFrameSkip--;
    }
  }

  /// <summary>
  /// Animates the route cell markers over time in every mode from ChooseEntry upward. When the
  /// marker sits on an attackable building, that building plays its Select effect.
  /// </summary>
  public void UpdateHexDisplay()
  {
    if (MonoSingletonAuto<LevelBuilder>.Instance.Route == null)
    {
      return;
    }

    bool showRoute = selectionMode >= SelectionMode.ChooseEntry;
    if (showRoute)
    {
      int routeLocation = MonoSingletonAuto<LevelBuilder>.Instance.Route.DisplayRouteCellMarkers(Time.time);
      if (routeLocation >= 0)
      {
        IslandCards islandCards = GetIslandCards();
        BuildingController buildingController;
        MetaCard buildingCard;
        BuildingCardDefinition definition;
        if (islandCards != null && MonoSingletonAuto<LevelBuilder>.Instance.Route.GetBuildingAtRouteLocation(routeLocation, islandCards, out buildingController, out buildingCard, out definition) && buildingController != null && buildingController.IsBuildingAttackable())
        {
          PlayBuildingEffect("Select", buildingCard);
        }
      }
    }
  }

  public class RoutePreview
  {
    private const float speedBuilding = 4.0f;
    private const float speedNoBuilding = 50.0f;

    private const float accelerationBlend = 9.599999f;

    private const float buildingDetectDist = 5.0f;

    private const float posBlend = 12.0f;
    private const float dirBlend = 3.0f;

    private bool active;
    private LinearPath path;
    private float blend;
    private float speed;
    private bool lagSet;
    private Vector3 lagPos = Vector3.zero;
    private Vector3 lagDir = Vector3.zero;
    private List<KeyValuePair<float, BuildingController>> encounteredBuildings;
    private float endTimer;

    private Vector3 originalPos = Vector3.zero;
    private Quaternion originalRot = Quaternion.identity;

    public void Activate(TouchCameraControl tcc, UIIndexer pier)
    {
    }

    /// <summary>
    /// Each entry's key is the distance along the path where a building is met. A building counts
    /// as reached while dist lies strictly within 5 units of that key; for example, key 20 matches
    /// dist 17 but not 25. When updateInfoPanel is set, each building's info switches to match. The
    /// return value tells whether any building is in range.
    /// </summary>
    public bool ProcessEncounteredBuildings(float dist, bool updateInfoPanel)
    {
      bool doingSomething = false;
      for (int index = 0; index < encounteredBuildings.Count; index++)
      {
        KeyValuePair<float, BuildingController> enc = encounteredBuildings[index];

        ResourceItem newResourceItem = enc.Value.GetComponent<ResourceItem>();
        if (newResourceItem != null)
        {
          bool valid = dist > enc.Key - buildingDetectDist && dist < enc.Key + buildingDetectDist;

          doingSomething |= valid;

          if (updateInfoPanel)
          {
            if (valid)
            {
              newResourceItem.SetMode(ResourceItem.Mode.Info);
            }
            else
            {
              newResourceItem.SetMode(ResourceItem.Mode.Inactive);
            }
          }
        }
      }

      return doingSomething;
    }

    public void Deactivate(TouchCameraControl tcc)
    {
    }

    public void Update(TouchCameraControl tcc)
    {
    }
  }

  private RoutePreview routePreview = new RoutePreview();
  
  /// <summary>
  /// Selects the pier nearest the camera, comparing squared distances, which keeps the same order
  /// without a square root. Ties go to the lower index because the comparison is strict. Nothing
  /// happens when the nearest pier is already selected or when there are no piers or camera.
  /// </summary>
  private void AutoSelectPier(bool feedback)
  {
    if (piers == null)
    {
      return;
    }

    Camera cam = mapCamera;
    if (cam == null)
    {
      return;
    }

    int newPierIndex = -1;
    float closestSqrMag = float.MaxValue;

    for (int index = 0; index < piers.Count(); ++index)
    {
      UIIndexer pier = piers[index];
      float sqrMag = (pier.transform.position - cam.transform.position).sqrMagnitude;
      if (sqrMag < closestSqrMag)
      {
        newPierIndex = index;
        closestSqrMag = sqrMag;
      }
    }

    if (newPierIndex >= 0 && newPierIndex != selectedPierIndex)
    {
      SelectPier(newPierIndex, feedback);
    }
  }

  /// <summary>
  /// Moves the flash from the old pier to the new one, adding a pulse and a sound when feedback is
  /// requested. The route and rewards are rebuilt only when the pier object actually changes, so
  /// reselecting the same pier is cheap. An out-of-range index flashes nothing, but it is still
  /// stored, and UpdateSelectedRoute then returns early.
  /// </summary>
  private bool SelectPier(int pierIndex, bool feedback)
  {
    UIIndexer oldPierIndexer = GetPierByIndex(selectedPierIndex);
    if (oldPierIndexer != null)
    {
      oldPierIndexer.Flash(false);
    }

    UIIndexer newPierIndexer = GetPierByIndex(pierIndex);
    if (newPierIndexer != null)
    {
      newPierIndexer.Flash(true);
      if (feedback)
      {
        newPierIndexer.Pulse();
        Fabric.EventManager.Instance.PostEvent("Hud/Toggle");
      }
    }

    int oldSelectedPierIndex = selectedPierIndex;
    selectedPierIndex = pierIndex;
    pierInfoPanel.SelectPier(selectedPierIndex);

    if (newPierIndexer != oldPierIndexer)
    {
      UpdateSelectedRoute();
    }

    // While the tutorial forces a pier, choosing it removes the arrow and any other choice points
    // the arrow back at it.
    if (highlightPier >= 0)
    {
      if (newPierIndexer != null && newPierIndexer.pierNumberUI == highlightPier)
      {
        UITutorialArrow.Remove();
      }
      else
      {
        TutorialTrackPier();
      }
    }

    return true;
  }

  /// <summary>
  /// Returns null for negative or too-large indices, so callers can pass -1 safely.
  /// </summary>
  public UIIndexer GetPierByIndex(int pierIndex)
  {
    if (pierIndex >= 0 && pierIndex < piers.Length)
    {
      return piers[pierIndex];
    }
    return null;
  }

  /// <summary>
  /// Linear search for the pier with this ID; returns -1 when none matches.
  /// </summary>
  public int RemapPierIDToIndex(int id)
  {
    for (int pierIndex = 0; pierIndex < piers.Length; pierIndex++)
    {
      if (piers[pierIndex].pierID == id)
      {
        return pierIndex;
      }
    }

    return -1;
  }

  /// <summary>
  /// Drops the island assets to LOD 0 for browsing (StartMission raises them to 1) and tells the
  /// route generator which pier route to use. It shows the sat-nav object only for the selected
  /// pier, clears the route markers and refreshes the per-route reward text.
  /// </summary>
  public void UpdateSelectedRoute()
  {
    IslandCards cards = GetIslandCards();
    if (cards == null)
    {
      return;
    }

    if (selectedPierIndex < 0 || selectedPierIndex >= piers.Length)
    {
      return;
    }

    UIIndexer pier = GetPierByIndex(selectedPierIndex);
    if (pier == null)
    {
      return;
    }

    cards.SetAssetLOD(0);

    MonoSingletonAuto<LevelBuilder>.Instance.Route.SelectPierRoute(pier.pierID, cards);

    List<RouteGenerator.PierInfo> pierInfos = MonoSingletonAuto<LevelBuilder>.Instance.Route.Piers;
    if (pierInfos != null)
    {
      for (int index = 0; index < pierInfos.Count; index++)
      {
        MonoSingletonAuto<LevelBuilder>.Instance.ShowPierRouteSatNavObject(pierInfos[index].id, pierInfos[index].id == pier.pierID);
      }
    }

    MonoSingletonAuto<LevelBuilder>.Instance.Route.DisableRouteCellMarkers();

    UpdateRewards(false);
  }

  /// <summary>
  /// Hardware back closes the player-base view, and from any other state acts like the map button.
  /// </summary>
  private void OnAndroidBackButton()
  {
    if (selectionMode == SelectionMode.ViewPlayerBase)
    {
      OnClickClose(null);
    }
    else
    {
      OnClickMapButton(buttonMap.GetUIButton());
    }
  }

  /// <summary>
  /// The tutorial can veto the attack: a non-negative result from IsPierAllowed is the pier number
  /// the player must pick, so the arrow is aimed there and the mode does not advance. Otherwise
  /// ChooseEntry plus one gives ChoosePath, which starts the mission.
  /// </summary>
  private void OnClickAttack(UIControl uiControl)
  {
    bool go = true;

    // special tutorial case! (can only attack the left 2-start pier)
    UIIndexer currentPier = GetPierByIndex(selectedPierIndex);
    if (currentPier != null)
    {
      highlightPier = TutorialDialog.IsPierAllowed(currentPier.pierNumberUI);
      if (highlightPier >= 0)
      {
        TutorialTrackPier();
        return;
      }
    }

    if (go)
    {
      SetSelectionMode((int) (selectionMode + 1));
    }

    MenuMode_IslandInspector.UpdateTutorialArrow();
  }

  /// <summary>
  /// Closes any PvP session and clears the mode stack before returning to the archipelago.
  /// </summary>
  private void OnClickMapButton(UIControl uiControl)
  {
    MonoSingletonAuto<PVPManager>.Instance.ClosePVPSession();
    MenuController.ResetModeStack();
    MenuController.TransitionToMode(MenuController.MenuModes.archipelago);
  }

  /// <summary>
  /// Shuffles the route through the PvP or PvE request, depending on whether a session is open;
  /// both report to OnShuffleResponse.
  /// </summary>
  private void OnClickShuffle(UIControl uiControl)
  {
    UIHelper.ShowServerWaitDialog();
    if (MonoSingletonAuto<PVPManager>.Instance.PVPSessionOpen())
    {
      MonoSingletonAuto<ProfileManager>.Instance.RequestPvPShufflePath(new ServerDataManager.ServerResponseDel(OnShuffleResponse));
    }
    else
    {
      MonoSingletonAuto<ProfileManager>.Instance.deprecated_RequestPvEShufflePath(new ServerDataManager.ServerResponseDel(OnShuffleResponse));
    }
  }

  /// <summary>
  /// After a successful shuffle the route and rewards are re-read, the shuffle cost is recalculated
  /// from the new shuffle count, and the tutorial arrow is re-aimed.
  /// </summary>
  private void OnShuffleResponse(bool errorOccurred)
  {
    if (!errorOccurred)
    {
      UpdateSelectedRoute();
      UpdateShuffleCost();
      UpdateTutorialArrow();
      UIHelper.DismissServerWaitDialog();
    }
    else
    {
      UIHelper.DismissServerWaitDialog();
      ServerErrorHandler.ProcessServerError();
    }
  }

  private void ResetEnemySwitchTimer()
  {
    switchEnemyTimeStart = System.DateTime.Now;
    pvpTimerValid = true;
  }

  private void OnClickNewEnemy(UIControl uiControl)
  {
    UpdateNewEnemyCost();
    NewPVPEnemy();
  }

  /// <summary>
  /// Returns how far the bottom strip rises when the pier panel is open: 0 for a player base, two
  /// rows during PvP, and otherwise two rows only for more than four piers. For example, 5 piers
  /// give -200 and 3 piers give -105.
  /// </summary>
  private float GetPierInfoPanelOffsetMax()
  {
    if (selectionMode == SelectionMode.ViewPlayerBase)
    {
      return 0.0f;
    }
    else if (MonoSingletonAuto<PVPManager>.Instance.PVPSessionOpen())
    {
      return bottomStripTransOffset2Rows;
    }
    else if (piers != null)
    {
      return (piers.Length > 4) ? bottomStripTransOffset2Rows : bottomStripTransOffset1Row;
    }
    return 0.0f;
  }

  /// <summary>
  /// Refills the pier panel for the new island and resets the strip's on-screen offset for the new
  /// pier count; the strip slides in only if the saved state says the panel is open.
  /// </summary>
  private void PopulatePierInfo()
  {
    if (selectionMode != SelectionMode.ViewPlayerBase)
    {
      pierInfoPanel.Populate(GetIslandCards(), piers);
      float pierInfoMaxOffsetY = GetPierInfoPanelOffsetMax();
      bottomStripTransitionItem.SetOnScreen(pierInfoMaxOffsetY);

      if (pierInfoIsVisible)
      {
        bottomStripTransitionHelper.TransitionOnScreen();
      }
    }
  }

  /// <summary>
  /// The scaler's y scale is 1 while the panel is hidden and -1 while it is visible, mirroring the
  /// tab arrow vertically.
  /// </summary>
  private void OnPierInfoHidden()
  {
    uiElementPierInfoButtonScaler.Scale = new Vector2(1.0f, 1.0f);
  }

  private void OnPierInfoVisible()
  {
    uiElementPierInfoButtonScaler.Scale = new Vector2(1.0f, -1.0f);
  }

  /// <summary>
  /// Toggles and saves the panel state. If the user has not moved the camera, the pier framing is
  /// recomputed, because PanCameraToAvoidUI depends on how much screen the strip covers.
  /// </summary>
  private void OnClickPierInfoTab(UIControl uiControl)
  {
    if (pierInfoIsVisible)
    {
      bottomStripTransitionHelper.TransitionOffScreen();
      pierInfoIsVisible = false;
    }
    else
    {
      bottomStripTransitionHelper.TransitionOnScreen();
      pierInfoIsVisible = true;
    }
    PlayerPrefsHelper.WriteBool(MenuMode_IslandInspector.preferenceKeyPIIV, pierInfoIsVisible);

    if (touchCameraControl != null && !touchCameraControl.CameraUserModified)
    {
      SetPierCamera(false);
    }

    MenuMode_IslandInspector.UpdateTutorialArrow();
  }

  /// <summary>
  /// The shuffle is free when the mission is in the free-shuffle list. Otherwise it costs one gem
  /// more than the player's current shuffle count, read from the PvP or PvE counter; for example, a
  /// count of 2 gives "commodityGem:3".
  /// </summary>
  private void UpdateShuffleCost()
  {
    if (MetaConstsManager.metaConsts.missionUID_FreeShufflePath != null && MetaConstsManager.metaConsts.missionUID_FreeShufflePath.Contains(missionUID))
    {
      buttonShuffle.PopulateForCommodity("commodityGold:0", TextManager.Msg("ISLANDINSPECTOR_ShufflePath"));
    }
    else
    {
      int shuffleCount = MonoSingletonAuto<ProfileManager>.Instance.Commodity(MonoSingletonAuto<PVPManager>.Instance.PVPSessionOpen() ? "commodityPvPShuffle" : "commodityPvEShuffle");
      int shuffleCost = shuffleCount + 1;
      string shuffleButtonCost = string.Format("commodityGem:{0}", shuffleCost);
      buttonShuffle.PopulateForCommodity(shuffleButtonCost, TextManager.Msg("ISLANDINSPECTOR_ShufflePath"));
    }
  }

  private void UpdateNewEnemyCost()
  {
    // Always shows the first entry of the configured new-enemy cost list.
    string buttonCost = MetaConstsManager.metaConsts.pvpNewEnemyShuffleCost2[0];
    buttonNewEnemy.PopulateForCommodity(buttonCost, TextManager.Msg("ISLANDINSPECTOR_NewEnemy"));
  }

  /// <summary>
  /// Replaces the tracking helper with a fresh object under the piers root at the local position of
  /// the pier whose pierNumberUI equals highlightPier; if none matches, it stays at the root's
  /// origin. The 10×10 UIGrid and canvas drawer give the tutorial arrow a UI element to track.
  /// </summary>
  private void TutorialTrackPier()
  {
    if (dummyTrackingGO != null)
    {
      UICanvasDrawerHelper.DestroyCanvasDrawer(dummyTrackingGO);
      UnityEngine.Object.Destroy(dummyTrackingGO);
      dummyTrackingGO = null;
    }

    GameObject pierGO = MonoSingletonAuto<LevelBuilder>.Instance.PiersObj;
    if (pierGO != null)
    {
      if (dummyTrackingGO == null)
      {
        dummyTrackingGO = new GameObject();
        dummyTrackingGO.name = "Onboarding Pier Tracking";
        dummyTrackingGO.transform.parent = pierGO.transform;
      }

      if (dummyTrackingGO)
      {
        // find it, move it there.
        UIIndexer[] pierIndexers = pierGO.GetComponentsInChildren<UIIndexer>();
        foreach (UIIndexer pierIndexer in pierIndexers)
        {
          if (pierIndexer.pierNumberUI == highlightPier)
          {
            dummyTrackingGO.transform.localPosition = pierIndexer.transform.localPosition;
            break;
          }
        }

        // must have elements for this to work..
        UIGrid grid = dummyTrackingGO.GetComponent<UIGrid>();
        if (grid == null)
        {
          grid = dummyTrackingGO.AddComponent<UIGrid>();
        }
        grid.Width = 10.0f;
        grid.Height = 10.0f;

        UICanvasDrawer drawer = UICanvasDrawerHelper.AttachCanvasDrawer(dummyTrackingGO, grid, new Vector3(0.0f, 1.0f, -7.0f));

        UITutorialArrow.Track(drawer.DrawableElement, UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative, 20);
      }
    }
  }

  /// <summary>
  /// Reads the route from LevelBuilder's current route rather than from selectedPierIndex. Trophy
  /// rows and the defeat label show only in PvP. Reward strings are "sku:amount", and an amount
  /// that fails to parse counts as 0.
  /// </summary>
  private void UpdateRewards(bool maximumReward)
  {
    bool isPVP = MonoSingletonAuto<PVPManager>.Instance.PVPSessionOpen();
    int pierID = MonoSingletonAuto<LevelBuilder>.Instance.Route.CurrentRoute.pierID;
    int pierIndexIntoDB = MonoSingletonAuto<LevelBuilder>.Instance.PierRawIndex(pierID);

    uiGridTrophyWin.Visibility = isPVP ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
    uiGridTrophyLoss.Visibility = isPVP ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;

    textblockDefeat.Visibility = isPVP ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;

    // The maximum reward shown on entering ChooseEntry assigns per SKU, so a later entry for the
    // same SKU replaces an earlier one.
    if (maximumReward)
    {
      // maximum reward for the route..

      maxAmountGold = 0;
      maxAmountElixir = 0;
      maxAmountOil = 0;

      List<string> maxRoute = GetIslandCards().MaxPathRewards();
      foreach (string rewardString in maxRoute)
      {
        string[] tokens = rewardString.Split(new[] { ':' });
        string sku = tokens[0];

        int amount = 0;
        int.TryParse(tokens[1], out amount);

        switch (sku)
        {
          case "commodityGold":
            maxAmountGold = amount;
            break;
          case "commodityElixir":
            maxAmountElixir = amount;
            break;
          case "commodityOil":
            maxAmountOil = amount;
            break;
        }
      }

      textblockAmountGold.Text = MenuMode_Helpers.FormatNumber(maxAmountGold);
      textblockAmountElixir.Text = MenuMode_Helpers.FormatNumber(maxAmountElixir);
      textblockAmountOil.Text = MenuMode_Helpers.FormatNumber(maxAmountOil);
    }
    else
    {
      // the reward for this pier.
 
      currentAmountGold = 0;
      int prizeElixir = 0;
      int prizeOil = 0;

      List<string> pierRewards = GetIslandCards().PathRewards(pierIndexIntoDB);
      foreach (string rewardString in pierRewards)
      {
        string[] tokens = rewardString.Split(new[] { ':' });
        string sku = tokens[0];

        int amount = 0;
        int.TryParse(tokens[1], out amount);

        switch (sku)
        {
          case "commodityGold":
            currentAmountGold += amount;
            break;
          case "commodityElixir":
            prizeElixir += amount;
            break;
          case "commodityOil":
            prizeOil += amount;
            break;
        }
      }

      textblockAmountGold.Text = MenuMode_Helpers.FormatNumber(currentAmountGold);
      textblockAmountElixir.Text = MenuMode_Helpers.FormatNumber(prizeElixir);
      textblockAmountOil.Text = MenuMode_Helpers.FormatNumber(prizeOil);

      if (isPVP)
      {
        // trophies!

        amountTrophyWin = GetIslandCards().PathTrophiesWin(pierIndexIntoDB);
        amountTrophyLoss = GetIslandCards().PathTrophiesLoss(pierIndexIntoDB);

        textblockAmountTrophyWin.Text = MenuMode_Helpers.FormatNumber(amountTrophyWin);
        textblockAmountTrophyLoss.Text = MenuMode_Helpers.FormatNumber(amountTrophyLoss);
      }
    }
  }

  /// <summary>
  /// Must stay paired with RemoveButtonHandlers, which End calls, so each Begin installs exactly
  /// one set of handlers.
  /// </summary>
  private void AddButtonHandlers()
  {
    buttonAttack.InstallEventHandlers();
    buttonMap.InstallEventHandlers();
    buttonShuffle.AddButtonHandlers();
    buttonNewEnemy.AddButtonHandlers();
    buttonPierInfo.InstallEventHandlers();

    playerInfoPanel.AddButtonHandlers();
  }

  private void RemoveButtonHandlers()
  {
    buttonAttack.RemoveEventHandlers();
    buttonMap.RemoveEventHandlers();
    buttonShuffle.RemoveButtonHandlers();
    buttonNewEnemy.RemoveButtonHandlers();
    buttonPierInfo.RemoveEventHandlers();

    playerInfoPanel.RemoveButtonHandlers();
  }

  private void OnClickClose(UIControl uiControl)
  {
    MenuController.TransitionToPreviousMode();
  }

  /// <summary>
  /// Applies the UI for the new state. ChooseEntry shows the attack controls, the squad panel and
  /// the maximum rewards, plus the opponent panel and new-enemy button during PvP. ChoosePath
  /// requests the mission start from the server and leaves the menu on success. ViewPlayerBase
  /// hides every action and shows the stored player's info and trophies. Any other value starts the
  /// mission directly.
  /// </summary>
  private void SetSelectionMode(int mode)
  {
    this.selectionMode = (SelectionMode) mode;
    switch (selectionMode)
    {
      case SelectionMode.ChooseEntry:
        uiGridTopStrip.Visibility = UIElement.VisibilityType.Visible;
        
        uiGridArrows.Visibility = UIElement.VisibilityType.Hidden;
        uiGridShuffle.Visibility = UIElement.VisibilityType.Hidden;
        buttonShuffle.SetVisibility(UIElement.VisibilityType.Hidden);
        UIElement.VisibilityType newEnemyVisibility = MonoSingletonAuto<PVPManager>.Instance.PVPSessionOpen() ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Hidden;
        buttonNewEnemy.SetVisibility(newEnemyVisibility);
        uiGridNewEnemyBackground.Visibility = newEnemyVisibility;

        buttonMap.SetVisibility(UIElement.VisibilityType.Visible);
        buttonAttack.SetVisibility(UIElement.VisibilityType.Visible);
        uiBorderPanelL.Visibility = UIElement.VisibilityType.Visible;
        buttonPierInfo.SetVisibility(UIElement.VisibilityType.Visible);
        squadInfoPanel.Show();
        playerTrophyPanel.Hide();
        if (MonoSingletonAuto<PVPManager>.Instance.PVPSessionOpen())
        {
          playerInfoPanel.Show(null, MonoSingletonAuto<PVPManager>.Instance.PVPSessionContext().profilePeek, -1);
        }
        else
        {
          playerInfoPanel.Hide();
        }

        UpdateRewards(true);
        rewardsRoot.gameObject.SetActive(true);
        break;

      case SelectionMode.ChoosePath:
        buttonMap.SetVisibility(UIElement.VisibilityType.Hidden);
        buttonAttack.SetVisibility(UIElement.VisibilityType.Hidden);
        
        if (MonoSingletonAuto<PVPManager>.Instance.PVPSessionOpen())
        {
          MenuMode_Helpers.StartProceedPVPMission(MetaConstsManager.metaConsts.missionUID_pvpEnemy, (bool err) =>
          {
            if (err)
            {
              ServerErrorHandler.ProcessServerError();
              return;
            }

            // attack the enemy!
            int attackTimeTest = MetaConstsManager.metaConsts.pvpChooseAttackTime - (int)((System.DateTime.Now - switchEnemyTimeStart).TotalSeconds);
            attackTimeTest = Mathf.Min(0, attackTimeTest);
            MonoSingletonAuto<PVPManager>.Instance.StartPVPAttackTimer(attackTimeTest);
            StartMission();
          });
        }
        else
        {
          MenuMode_Helpers.StartPVEMission(missionUID, (bool err) =>
          {
            if (err)
            {
              ServerErrorHandler.ProcessServerError();
              return;
            }

            StartMission();
          });
        }
        break;

      case SelectionMode.ViewPlayerBase:
        uiGridTopStrip.Visibility = UIElement.VisibilityType.Hidden;

        uiGridArrows.Visibility = UIElement.VisibilityType.Hidden;
        uiGridShuffle.Visibility = UIElement.VisibilityType.Hidden;
        uiGridNewEnemyBackground.Visibility = UIElement.VisibilityType.Hidden;


        buttonAttack.SetVisibility(UIElement.VisibilityType.Hidden);
        buttonMap.SetVisibility(UIElement.VisibilityType.Hidden);
        buttonNewEnemy.SetVisibility(UIElement.VisibilityType.Hidden);
        buttonShuffle.SetVisibility(UIElement.VisibilityType.Hidden);
        buttonPierInfo.SetVisibility(UIElement.VisibilityType.Hidden);
        squadInfoPanel.Hide();

        rewardsRoot.gameObject.SetActive(false);

        playerInfoPanel.Show(playerBaseID, MonoSingletonAuto<ProfileManager>.Instance.ProfilePeek, playerBaseVisibleLeague);
        playerTrophyPanel.Show(playerBaseVisibleTrophies);
        break;

      default:
        StartMission();
        break;
    }
  }

  /// <summary>
  /// Finds the building object through the card's grid position. If it has no timeline helper yet,
  /// one is created from the prefab (pooled when the prefab carries a PoolObject) and parented to
  /// the building, so later calls find and reuse it. The named range is then played.
  /// </summary>
  public void PlayBuildingEffect(string range, MetaCard selectedCard)
  {
    if (selectedCard != null)
    {
      GridLocation loc = new GridLocation(selectedCard.GridY, selectedCard.GridX);
      GridCell cell = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(loc);
      if (cell != null)
      {
        GameObject objBuilding = cell.BuildingObj;
        if (objBuilding != null)
        {
          // do the timeline thing if there is one..
          BuildingTimelineHelper timelineHelper = objBuilding.GetComponentInChildren<BuildingTimelineHelper>();
          if (timelineHelper == null)
          {
            // we need to add one..
            GameObject prefab = GameResourceHolder.Instance.GetReferencedPrefab("PF_BuildingTimeline");
            if (prefab != null)
            {
              GameObject obj = null;

              if (prefab.GetComponent<PoolObject>())
              {
                obj = SceneManager.ObjectPools.Instantiate(prefab, false);
              }
              else
              {
                obj = GameObject.Instantiate(prefab);
              }

              if (obj != null)
              {
                timelineHelper = obj.GetComponent<BuildingTimelineHelper>();
              }
              if (timelineHelper != null)
              {
                timelineHelper.transform.parent = objBuilding.transform;
              }
            }
          }

          if (timelineHelper != null)
          {
            timelineHelper.PlayTimelineRange(range);
          }
        }
      }
    }
  }

  /// <summary>
  /// Records when the wipe's "In" range completes; NewPVPEnemy_Async waits for this before
  /// reporting, so the new island appears only behind a fully closed wipe.
  /// </summary>
  private void TimelineRangeCallback(ZALVATIA.TimelineRangeCallbackData cbData)
  {
    if (cbData.CallbackType == ZALVATIA.TimelineRangeCallbackData.CallbackTypes.OnComplete)
    {
      if (wipeTimelineController.ActiveRange.identifier == "In")
      {
        rangeInEnded = true;
      }
    }
  }

  private bool rangeInEnded;

  /// <summary>
  /// Plays the wipe in, hides the countdown and fetches a new opponent in a coroutine run by the
  /// MenuController. If no enemy is found, a dialog whose action and close both return to the main
  /// menu and close the session is shown; other errors go to ServerErrorHandler. On success, the
  /// island is rebuilt from the new session and the opponent panel is refreshed.
  /// </summary>
  private void NewPVPEnemy()
  {
    rangeInEnded = false;

    if (wipeTimelineController != null)
    {
      wipeTimelineController.PlayRange("In");
    }

    pvpTimerValid = false;

    MonoSingleton<MenuController>.Instance.StartCoroutine(NewPVPEnemy_Async((bool err) =>
    {
      if (err)
      {
        if (MonoSingletonAuto<PVPManager>.Instance.FailedToFindEnemy())
        {
          ModalGenericDialog modalDialog = ModalGenericDialog.FetchDialog();
          if (modalDialog != null)
          {
            System.Action<UIControl> closeHandler = (UIControl hdlr) =>
            {
              MenuController.ResetModeStack();
              MenuController.SetMode(MenuController.MenuModes.mainMenu);

              modalDialog.SetActionHandler(null, true);
              modalDialog.SetCloseHandler(null, true);
              MonoSingletonAuto<PVPManager>.Instance.ClosePVPSession();
            };
            modalDialog.SetActionHandler(closeHandler, true);
            modalDialog.SetCloseHandler(closeHandler, true);

            modalDialog.InvokeDialog(TextManager.Msg("PVP_Title_NoEnemy"), TextManager.Msg("PVP_Body_NoEnemy"), TextManager.Msg("PVP_Btn_NoEnemy"), null, Layers.User_UIBluescreen);
          }
        }
        else
        {
          ServerErrorHandler.ProcessServerError();
        }
      }
      else
      {
        CreateIsland(MonoSingletonAuto<PVPManager>.Instance.PVPSessionContext().islandCards, GetIslandClanIndex());
        playerInfoPanel.Show(null, MonoSingletonAuto<PVPManager>.Instance.PVPSessionContext().profilePeek, -1);
      }
    }));
  }

  private void CreateIsland(IslandCards islandCards, int clanIndex)
  {
    MonoSingleton<MenuController>.Instance.StartCoroutine(CreateIsland_Async(islandCards, clanIndex));
  }

  /// <summary>
  /// Clears piers first because the old pier objects belong to the island being replaced. It plays
  /// the wipe out, builds at LOD 0 behind a wait dialog and applies the island's render settings.
  /// Then it must register, populate and select piers in that order, since each step reads the
  /// previous one's result. The countdown restarts so building time is not charged to the player.
  /// </summary>
  private System.Collections.IEnumerator CreateIsland_Async(IslandCards islandCards, int clanIndex)
  {
    piers = null;

    if (wipeTimelineController != null)
    {
      wipeTimelineController.PlayRange("Out");
    }

    islandCards.SetAssetLOD(0);

    UIHelper.ShowServerWaitDialog(0.0f);
    yield return MonoSingleton<MenuController>.Instance.StartCoroutine(MonoSingletonAuto<IslandManager>.Instance.BuildUIIsland(quadrantRoot, islandCards, clanIndex));
    UIHelper.DismissServerWaitDialog();

    RenderSettingsComponent.Mode renderSettingsMode = MonoSingletonAuto<LevelBuilder>.Instance.GetRequiredRenderSettingsMode();
    MonoSingleton<RenderSettingsController>.Instance.SetRenderSettingsMode(renderSettingsMode);

    RegisterPiers();
    PopulatePierInfo();
    SelectInitialPier();

    ResetEnemySwitchTimer();

    routePreview.Deactivate(touchCameraControl);
  }

  /// <summary>
  /// Fails at once when no session is open. Otherwise it waits until both the server reply and the
  /// wipe-in completion have arrived, then dismisses the wait dialog and reports the error flag to
  /// del.
  /// </summary>
  private System.Collections.IEnumerator NewPVPEnemy_Async(System.Action<bool> del)
  {
    if (!MonoSingletonAuto<PVPManager>.Instance.PVPSessionOpen())
    {
      del(true);
      yield break;
    }

    UIHelper.ShowServerWaitDialog(0.0f);

    bool done = false;
    bool error = false;
    MonoSingletonAuto<PVPManager>.Instance.NewPVPEnemy((bool err) =>
    {
      done = true;
      error = err;
    });

    while (!done || !rangeInEnded)
    {
      yield return null;
    }

    if (error)
    {
      UIHelper.DismissServerWaitDialog();
      del(true);
      yield break;
    }

    UIHelper.DismissServerWaitDialog();
    del(false);
    yield break;
  }

  /// <summary>
  /// Priority order: a viewed player's base, then the open PvP session, then the active mission;
  /// returns null when none applies.
  /// </summary>
  public static IslandCards GetIslandCards()
  {
    if (playerBaseID != null)
    {
      return playerBaseIslandCards;
    }
    else if (MonoSingletonAuto<PVPManager>.Instance.PVPSessionOpen())
    {
      return MonoSingletonAuto<PVPManager>.Instance.PVPSessionContext().islandCards;
    }
    else if (MissionManager.ActiveMissionInstance != null)
    {
      return MissionManager.ActiveMissionInstance.islandCards;
    }
    return null;
  }

  /// <summary>
  /// The base-test mission uses the player's own cartel icon and the PvP enemy mission uses the
  /// peeked profile's icon; anything else returns -1.
  /// </summary>
  private int GetIslandClanIndex()
  {
    if (missionUID == MetaConstsManager.metaConsts.missionUID_pvpBaseTest)
    {
      return MonoSingletonAuto<ProfileManager>.Instance.GetCartelIcon();
    }
    else if (missionUID == MetaConstsManager.metaConsts.missionUID_pvpEnemy)
    {
      return MonoSingletonAuto<ProfileManager>.Instance.ProfilePeek.Icon;
    }
    return -1;
  }

  /// <summary>
  /// Aims the yaw target from the grid centre toward the selected pier. Atan2(x, z) measures
  /// degrees from +z toward +x, so a pier due east of the centre gives 90. It returns false and
  /// leaves the lock off when the builder, grid, selection, pier or centre cell is missing.
  /// </summary>
  public bool SetupCamTargetLock()
  {
    camRotationTargetLock = false;
    if (!MonoSingletonAuto<LevelBuilder>.ValidInstance())
    {
      return false;
    }

    Grid grid = MonoSingletonAuto<LevelBuilder>.Instance.GetGrid();
    if (grid == null)
    {
      return false;
    }

    if (selectedPierIndex < 0)
    {
      return false;
    }

    UIIndexer pier = GetPierByIndex(selectedPierIndex);
    if (pier == null)
    {
      return false;
    }

    GridCell gridCentreCell = grid.Cell(MonoSingletonAuto<LevelBuilder>.Instance.GridCenter);
    if (gridCentreCell == null)
    {
      return false;
    }

    Vector3 dirToPierFromGridCentre = (pier.transform.position - gridCentreCell.transform.position);
    dirToPierFromGridCentre.Normalize();

    camRotationTarget = Mathf.Atan2(dirToPierFromGridCentre.x, dirToPierFromGridCentre.z) * Mathf.Rad2Deg;
    camRotationTargetLock = true;
    camRotationTargetLockFrameSkip = 2;

    return true;
  }

  /// <summary>
  /// Raises assets back to LOD 1 before leaving, and consumes finished mission tutorials before the
  /// exit transition.
  /// </summary>
  private void StartMission()
  {
    // lod up, back at highest detail
    GetIslandCards().SetAssetLOD(1);

    MonoSingletonAuto<TutorialEventManager>.Instance.CheckConsumeMissionTutorials();

    MenuController.TransitionToMode(MenuController.MenuModes.exit);
  }

  protected override string[] DoEnumerateScenes()
  {
    return new string[] { MenuMode_IslandInspector.modeScene };
  }

  public override void OnBeginTransitionOut()
  {
    base.OnBeginTransitionOut();
    ModalLeftStripDialog.HideChatButton();
  }

  /// <summary>
  /// Cells with negative ground height are treated as no hit so that taps reaching the ocean floor
  /// do not count. The stat display is refreshed before anything else, so a tap on empty space
  /// closes open building info. A pier tap changes the selection only in ChooseEntry or
  /// ViewPlayerBase.
  /// </summary>
  private void TouchSelectionEvent(UnityEngine.GameObject obj)
  {
    GridCell gridCell = null;
    if (obj != null)
    {
      gridCell = obj.GetComponent<GridCell>();
      if (gridCell != null && gridCell.GetGroundHeight() < 0)
      {
        // null this, it could pass through to ocean depth which should not register as a valid hit
        gridCell = null;
      }
    }

    MetaCard selectedCard = UpdateBuildingStatDisplayOnSelection(gridCell);

    if (obj == null)
    {
      return;
    }

    if (gridCell != null)
    { 
      if (selectedCard != null)
      {
        PlayBuildingEffect("Select", selectedCard);
      }

      Fabric.EventManager.Instance.PostEvent("Hud/Structure/Select", obj);
      return;
    }

    UIIndexer pier = obj.GetComponent<UIIndexer>();
    if (pier != null)
    {
      if (selectionMode == SelectionMode.ChooseEntry || selectionMode == SelectionMode.ViewPlayerBase)
      {
        int internalPierIndex = RemapPierIDToIndex(pier.pierID);
        SelectPier(internalPierIndex, true);
      }
      return;
    }
  }

  private void TouchIdleTimeout()
  {
  }

  /// <summary>
  /// PvP picks the pier with the highest pierNumberUI. On a non-PvE island, it picks the pier the
  /// route reports as furthest toward -z. Otherwise, or if that fails, it picks the lowest
  /// non-negative pierID, which, since piers is sorted by ID, is the first non-negative entry. The
  /// choice is made without feedback and the camera snaps to it.
  /// </summary>
  public void SelectInitialPier()
  {
    int initialPierIndex = -1;

    if (MonoSingletonAuto<PVPManager>.Instance.PVPSessionOpen())
    {
      // right-most
      int rightMostSeen = -1;

      for (int index = 0; index < piers.Length; index++)
      {
        if (piers[index].pierNumberUI > rightMostSeen)
        {
          rightMostSeen = piers[index].pierNumberUI;
          initialPierIndex = index;
        }
      }
    }
    else
    {  
      LevelBuilder.IslandType islandType = MonoSingletonAuto<LevelBuilder>.Instance.GetIslandType();
      if (islandType != LevelBuilder.IslandType.PvE)
      {
        // towards the diner..
        int bestPier = MonoSingletonAuto<LevelBuilder>.Instance.Route.PickFurthestPierInDirection(new Vector3(0.0f, 0.0f, -1.0f));
        if (bestPier >= 0)
        {
          for (int index = 0; index < piers.Length; index++)
          {
            if (piers[index].pierID == bestPier)
            {
              initialPierIndex = index;
              break;
            }
          }
        }
      }

      // if we couldn't pick that pier, then find the pier with the lowest ID
      if (initialPierIndex < 0)
      {
        int lowestIDSeen = int.MaxValue;

        for (int index = 0; index < piers.Length; index++)
        {
          int id = piers[index].pierID;
          if (id >= 0 && id < lowestIDSeen)
          {
            lowestIDSeen = id;
            initialPierIndex = index;
          }
        }
      }
    }

    if (initialPierIndex >= 0)
    {
      SelectPier(initialPierIndex, false);
      SetPierCamera(true);
    }
  }

  /// <summary>
  /// Snaps the camera when initialise is true and blends it otherwise; nothing happens if no pose
  /// can be computed.
  /// </summary>
  public void SetPierCamera(bool initialise)
  {
    if (touchCameraControl == null)
    {
      return;
    }

    Vector3 pos;
    Quaternion rot;
    if (!GetPierCameraPosRot(out pos, out rot))
    {
      return;
    }

    if (initialise)
    {
      touchCameraControl.CameraSetTo(pos, rot);
    }
    else
    {
      touchCameraControl.CameraBlendTo(pos, rot);
    }
  }

  /// <summary>
  /// Computes a 45-degree pitched camera pose for the selected pier, returning false if any scene
  /// piece is missing. PvE islands run the zoom, width-pan, height-pan and zoom framing steps; the
  /// second zoom corrects the distance after panning. Every island type is then panned clear of the
  /// bottom strip. The camera's maximum distance becomes at least 120 or 110% of the chosen
  /// distance; for example, 150 gives 165.
  /// </summary>
  public bool GetPierCameraPosRot(out Vector3 pos, out Quaternion rot)
  {
    pos = Vector3.zero;
    rot = Quaternion.identity;

    Grid grid = MonoSingletonAuto<LevelBuilder>.Instance.GetGrid();
    if (grid == null)
    {
      return false;
    }

    IslandCards islandCards = GetIslandCards();
    if (islandCards == null)
    {
      return false;
    }

    if (selectedPierIndex < 0)
    {
      return false;
    }

    UIIndexer pier = GetPierByIndex(selectedPierIndex);
    if (pier == null)
    {
      return false;
    }

    RouteGenerator.PierInfo pierInfo = MonoSingletonAuto<LevelBuilder>.Instance.Route.GetPierInfoByID(pier.pierID);
    if (pierInfo == null)
    {
      return false;
    }

    GridCell pierGridCell = grid.Cell(pierInfo.location);
    if (pierGridCell == null)
    {
      return false;
    }

    GridCell homeBaseCell;
    BuildingCardDefinition homeBaseCardDef;
    if (!MonoSingletonAuto<LevelBuilder>.Instance.GetGridCellByBuildingCategory(BuildingCardDefinition.buildingSubTypeHomeBase, islandCards, out homeBaseCell, out homeBaseCardDef))
    {
      return false;
    }

    Vector3 islandCentre;
    float islandRadius;
    float islandWorldYExtent;
    Bounds islandWorldBounds;
    List<Vector3> islandTargetPoints;
    if (!MonoSingletonAuto<LevelBuilder>.Instance.GetIslandCentreRadius(out islandCentre, out islandRadius, out islandWorldYExtent, out islandWorldBounds, out islandTargetPoints))
    {
      return false;
    }

    if (touchCameraControl == null)
    {
      return false;
    }

    Camera camera = touchCameraControl.Camera3D;
    if (camera == null)
    {
      return false;
    }

    float camHorzFOV = camera.fieldOfView;
    float camHorzFOV_Rad = camHorzFOV * Mathf.Deg2Rad;

    float camAspectRatioInv = Screen.width / ((float)Screen.height);

    // Camera.fieldOfView is Unity's vertical angle, and multiplying its half-angle tangent by
    // width over height gives the half-angle tangent across the screen width. For example, 60° at
    // 16:9 gives tan 30° × 1.778 ≈ 1.03, so camDistMultiply ≈ 0.97.
    float camVertFOV_Rad = 2.0f * Mathf.Atan(Mathf.Tan(camHorzFOV_Rad * 0.5f) * camAspectRatioInv);

    float x = Mathf.Tan((camVertFOV_Rad) * 0.5f);
    if (x == 0.0f)
    {
      return false;
    }

    float camDistMultiply = 1.0f / x;

    float trueHeightToTarget;
    float targetDist;
    LevelBuilder.IslandType islandType = MonoSingletonAuto<LevelBuilder>.Instance.GetIslandType();
    if (islandType == LevelBuilder.IslandType.PvE)
    {
      float viewBoundYExtent_Degrees = camHorzFOV * 0.75f; // this is a bit arbitrarily chosen, attempting to calculate the required for the bounding box might be entirely too expensive.

      float alpha = 45.0f;
      float cosAlpha = Mathf.Cos(alpha * Mathf.Deg2Rad);
      float tanPosAlpha = Mathf.Tan((alpha + viewBoundYExtent_Degrees * 0.5f) * Mathf.Deg2Rad);
      float tanNegAlpha = Mathf.Tan((alpha - viewBoundYExtent_Degrees * 0.5f) * Mathf.Deg2Rad);
      float sinAlpha = Mathf.Sin(alpha * Mathf.Deg2Rad);

      // With fov 60, viewBoundYExtent is 45, so tan 67.5° − tan 22.5° ≈ 2.414 − 0.414 = 2.0. With
      // cos 45° ≈ 0.707, fracHeightMax ≈ 1.414 × islandWorldYExtent and trueHeightToTarget ≈ 0.586
      // × islandWorldYExtent.
      float fracHeightMax = (islandWorldYExtent * 2.0f / (cosAlpha * (tanPosAlpha - tanNegAlpha)));

      // height max is due to island coverage area, not due to being higher up in the sky
      trueHeightToTarget = fracHeightMax * (sinAlpha - cosAlpha * tanNegAlpha);

      targetDist = fracHeightMax;
    }
    else
    {
      trueHeightToTarget = 0.0f;
      // Non-PvE islands back off until the island radius spans the screen's horizontal half-width.
      targetDist = islandRadius * camDistMultiply;
    }

    float spreadAngle = MonoSingletonAuto<LevelBuilder>.Instance.GetIslandPierSpreadAngle(islandCentre) * Mathf.Rad2Deg;
    bool narrowIsland = spreadAngle > 170.0f; // there should only be at most two piers narrowly together, evenly spaced apart in a 360 degree arc .. therefore 180 degree grouping is considered wide, not narrow.
    bool wideCameraZoom = islandType != LevelBuilder.IslandType.PvE || narrowIsland; // poorly named, but should return true for non p&e areas, and narrow ones in s&d
    float lerpCentreFactor = 0.75f;
    Vector3 islandTarget;
    Vector3 backDir;
    // For wide islands, the view looks from the pier toward the home base, flattened to the ground
    // plane, and aims 75% of the way from the pier to the island centre. Other PvE islands look
    // along +z at a point offset from the centre.
    if (wideCameraZoom)
    {
      Vector3 homeBasePos = homeBaseCell.transform.position;
      Vector3 pierPos = pierGridCell.transform.position;

      backDir = (homeBasePos - pierPos);
      backDir.y = 0.0f;
      backDir.Normalize();

      // just use the pier/home-base position (weighted towards island center)
      islandTarget = Vector3.Lerp(pierPos, islandCentre, lerpCentreFactor); // 75%
    }
    else
    {
      backDir = Vector3.forward;

      islandTarget = islandCentre + backDir * (trueHeightToTarget - islandWorldYExtent);
    }

    // recalc
    float angleDegrees = Mathf.Atan2(backDir.x, backDir.z) * Mathf.Rad2Deg;

    // Yaw from Atan2(x, z) turns the camera so that its forward direction follows backDir, with a
    // fixed 45-degree downward pitch.
    rot = Quaternion.Euler(45.0f, angleDegrees, 0.0f);
    Vector3 rotationForward = rot * Vector3.forward;

    if (islandType == LevelBuilder.IslandType.PvE)
    {
      FrameIslandByZoom(islandTarget, rotationForward, ref targetDist, rot, islandTargetPoints);
      FrameIslandByPanWidth(ref islandTarget, rotationForward, targetDist, rot, islandTargetPoints);
      FrameIslandByPanHeight(ref islandTarget, rotationForward, targetDist, rot, islandTargetPoints);
      FrameIslandByZoom(islandTarget, rotationForward, ref targetDist, rot, islandTargetPoints);
    }
    PanCameraToAvoidUI(ref islandTarget, rotationForward, targetDist, rot, islandTargetPoints);

    pos = islandTarget - rotationForward * targetDist;
    touchCameraControl.CameraMaxDistance = Mathf.Max(120.0f, targetDist * 1.1f);
    return true;
  }

  /// <summary>
  /// Temporarily moves the real camera to test poses and restores it at the end. It binary-searches
  /// a distance change in ±200 over at most 10 halvings. For each test it takes the smallest margin
  /// of any island point to the horizontal bounds and to the vertical band between 20% and 80% of
  /// screen height. A negative margin means a point is off-frame, so the search moves further back.
  /// It accepts a margin between 0 and 5 pixels, and if none is found the distance stays unchanged.
  /// </summary>
  public void FrameIslandByZoom(Vector3 focusPos, Vector3 camDir, ref float d, Quaternion camRot, List<Vector3> islandPoints)
  {
    if (touchCameraControl == null)
    {
      return;
    }

    Grid grid = MonoSingletonAuto<LevelBuilder>.Instance.GetGrid();
    if (grid == null)
    {
      return;
    }

    Camera camera = touchCameraControl.Camera3D;

    Vector3 oldPos = camera.transform.position;
    Quaternion oldRot = camera.transform.rotation;

    camera.transform.position = focusPos - camDir * d;
    camera.transform.rotation = camRot;

    float inc = 0.0f, imin = -200.0f, imax = +200.0f;

    float threshold = 5.0f;

    float scrW = Screen.width;
    float scrH = Screen.height;

    float scrCenW = scrW * 0.5f;
    float scrCenH = scrH * 0.5f;

    float minX = 0;
    float maxX = scrH;

    float padLeft = scrH * 0.2f;
    float padRight = scrH - scrH * 0.2f;

    float imid;

    for (int nTest = 0; nTest < 10; ++nTest)
    {
      imid = imin + (imax - imin) * 0.5f;
      camera.transform.position = focusPos - camDir * (d + imid);

      float maxOvershoot = float.MaxValue;

      for (int index = 0; index < islandPoints.Count; index++)
      {
        Vector3 screenPoint = camera.WorldToScreenPoint(islandPoints[index]);

        float xSideDist;
        if (screenPoint.x > scrCenW)
        {
          xSideDist = maxX - screenPoint.x;
        }
        else
        {
          xSideDist = screenPoint.x - minX;
        }

        float ySideDist;
        if (screenPoint.y > scrCenH)
        {
          ySideDist = padRight - screenPoint.y;
        }
        else
        {
          ySideDist = screenPoint.y - padLeft;
        }

        maxOvershoot = Mathf.Min(maxOvershoot, xSideDist);
        maxOvershoot = Mathf.Min(maxOvershoot, ySideDist);
      }

      if (maxOvershoot > 0.0f && maxOvershoot < threshold)
      {
        inc = imid;
        break;
      }

      if (maxOvershoot < 0.0f)
      {
        imin = imid;
      }
      else
      {
        imax = imid;
      }
    }

    camera.transform.position = oldPos;
    camera.transform.rotation = oldRot;

    d = d + inc;
  }

  /// <summary>
  /// Binary-searches a horizontal screen offset within ± half the screen width. It turns that
  /// offset into a world shift on the grid-centre plane by projecting the screen centre and the
  /// offset point, then compares the left gap (smallest island x) with the right gap (screen width
  /// minus the largest x). More room on the right lowers the upper bound. The shift is applied only
  /// if the gaps come within 5 pixels; otherwise the focus is unchanged.
  /// </summary>
  public void FrameIslandByPanWidth(ref Vector3 focusPos, Vector3 camDir, float d, Quaternion camRot, List<Vector3> islandPoints)
  {
    if (touchCameraControl == null)
    {
      return;
    }

    Grid grid = MonoSingletonAuto<LevelBuilder>.Instance.GetGrid();
    if (grid == null)
    {
      return;
    }

    Vector3 gridCentre = grid.transform.position;
    Camera camera = touchCameraControl.Camera3D;

    Vector3 oldPos = camera.transform.position;
    Quaternion oldRot = camera.transform.rotation;

    camera.transform.position = focusPos - camDir * d;
    camera.transform.rotation = camRot;

    float capWidth = Screen.width;
    float capHeight = Screen.height;

    Vector3 camOffsetAdjust = new Vector3(capWidth * 0.5f, capHeight * 0.5f);
    Vector3 delta = Vector3.zero;

    float minX = -capWidth * 0.5f;
    float maxX = +capWidth * 0.5f;

    float threshold = 5.0f;

    int maxLoop = 0;

    for (int nLoop = 0; nLoop < 10; ++nLoop)
    {
      float mid = minX + (maxX - minX) * 0.5f;

      Vector3 gridCen_LocalAtCenterScreen;
      if (!TouchCameraControl.ScreenPointToTargetPlanePositionCamera(camera, camOffsetAdjust, gridCentre.y, out gridCen_LocalAtCenterScreen))
      {
        break;
      }

      Vector3 gridCen_LocalAtOffsetSideScreen;
      if (!TouchCameraControl.ScreenPointToTargetPlanePositionCamera(camera, camOffsetAdjust + (Vector3.right * mid), gridCentre.y, out gridCen_LocalAtOffsetSideScreen))
      {
        break;
      }

      Vector3 delta_LocalAtSideScreen = (gridCen_LocalAtOffsetSideScreen - gridCen_LocalAtCenterScreen);

      camera.transform.position = focusPos + delta_LocalAtSideScreen - camDir * d;

      Vector3 minScreenPoint = Vector3.one * float.MaxValue;
      Vector3 maxScreenPoint = Vector3.one * float.MinValue;
      for (int index = 0; index < islandPoints.Count; index++)
      {
        Vector3 islandScreenPoint = camera.WorldToScreenPoint(islandPoints[index]);
        minScreenPoint = Vector3.Min(minScreenPoint, islandScreenPoint);
        maxScreenPoint = Vector3.Max(maxScreenPoint, islandScreenPoint);
      }

      float leftSideSoloDist = minScreenPoint.x;
      float rightSideSoloDist = capWidth - maxScreenPoint.x;

      float delta_Screen = (rightSideSoloDist - leftSideSoloDist);
      if (Mathf.Abs(delta_Screen) < threshold)
      {
        delta = delta_LocalAtSideScreen;
        break;
      }
      else if (delta_Screen > 0.0f)
      {
        maxX = mid;
      }
      else
      {
        minX = mid;
      }

      ++maxLoop;
      if (maxLoop >= 10)
      {
        break;
      }
    }

    camera.transform.position = oldPos;
    camera.transform.rotation = oldRot;

    focusPos = focusPos + delta;
  }

  /// <summary>
  /// Same search as FrameIslandByPanWidth along the screen's vertical axis, balancing the gap below
  /// the lowest island point against the gap above the highest.
  /// </summary>
  public void FrameIslandByPanHeight(ref Vector3 focusPos, Vector3 camDir, float d, Quaternion camRot, List<Vector3> islandPoints)
  {
    if (touchCameraControl == null)
    {
      return;
    }

    Grid grid = MonoSingletonAuto<LevelBuilder>.Instance.GetGrid();
    if (grid == null)
    {
      return;
    }

    Vector3 gridCentre = grid.transform.position;
    Camera camera = touchCameraControl.Camera3D;

    Vector3 oldPos = camera.transform.position;
    Quaternion oldRot = camera.transform.rotation;

    camera.transform.position = focusPos - camDir * d;
    camera.transform.rotation = camRot;

    float capWidth = Screen.width;
    float capHeight = Screen.height;

    Vector3 camOffsetAdjust = new Vector3(capWidth * 0.5f, capHeight * 0.5f);
    Vector3 delta = Vector3.zero;

    float minX = -capHeight * 0.5f;
    float maxX = +capHeight * 0.5f;

    float threshold = 5.0f;

    int maxLoop = 0;

    for (int nLoop = 0; nLoop < 10; ++nLoop)
    {
      float mid = minX + (maxX - minX) * 0.5f;

      Vector3 gridCen_LocalAtCenterScreen;
      if (!TouchCameraControl.ScreenPointToTargetPlanePositionCamera(camera, camOffsetAdjust, gridCentre.y, out gridCen_LocalAtCenterScreen))
      {
        break;
      }

      Vector3 gridCen_LocalAtOffsetSideScreen;
      if (!TouchCameraControl.ScreenPointToTargetPlanePositionCamera(camera, camOffsetAdjust + (Vector3.up * mid), gridCentre.y, out gridCen_LocalAtOffsetSideScreen))
      {
        break;
      }

      Vector3 delta_LocalAtSideScreen = (gridCen_LocalAtOffsetSideScreen - gridCen_LocalAtCenterScreen);

      camera.transform.position = focusPos + delta_LocalAtSideScreen - camDir * d;

      Vector3 minScreenPoint = Vector3.one * float.MaxValue;
      Vector3 maxScreenPoint = Vector3.one * float.MinValue;
      for (int index = 0; index < islandPoints.Count; index++)
      {
        Vector3 islandScreenPoint = camera.WorldToScreenPoint(islandPoints[index]);
        minScreenPoint = Vector3.Min(minScreenPoint, islandScreenPoint);
        maxScreenPoint = Vector3.Max(maxScreenPoint, islandScreenPoint);
      }

      float botSideSoloDist = minScreenPoint.y;
      float topSideSoloDist = capHeight - maxScreenPoint.y;

      float delta_Screen = (topSideSoloDist - botSideSoloDist);
      if (Mathf.Abs(delta_Screen) < threshold)
      {
        delta = delta_LocalAtSideScreen;
        break;
      }
      else if (delta_Screen > 0.0f)
      {
        maxX = mid;
      }
      else
      {
        minX = mid;
      }

      ++maxLoop;
      if (maxLoop >= 10)
      {
        break;
      }
    }

    camera.transform.position = oldPos;
    camera.transform.rotation = oldRot;

    focusPos = focusPos + delta;
  }

  /// <summary>
  /// Returns how many screen pixels the bottom strip covers. Its render height, plus the panel's
  /// rise when open (the offset is negative, so subtracting it adds height), is scaled by the root
  /// height to the real screen. For example, 300 UI units on a 1,536-unit root with a 768-pixel
  /// screen gives 150 pixels. It returns 0 when viewing a player base, when the strip or root is
  /// missing, or when the root has zero height.
  /// </summary>
  private float GetUIBottomStripScreenPosY()
  {
    if (uiElementBottomStrip == null)
    {
      return 0f;
    }
    if (uiElementBottomStrip.Root == null)
    {
      return 0f;
    }

    float uiTransitionYOffset = 0f;
    if (selectionMode != SelectionMode.ViewPlayerBase)
    {
      Rect uiElementRenderRect = UIUtility.CalculateRenderRect(uiElementBottomStrip);
      float uiCurrentPierInfoYOffsetMax = (pierInfoIsVisible) ? GetPierInfoPanelOffsetMax() : 0f;
      uiTransitionYOffset = Mathf.Abs(uiElementRenderRect.height) - UIUtility.AdjustForDefinition(uiCurrentPierInfoYOffsetMax);
    }

    Rect uiRootRenderRect = UIUtility.CalculateRenderRect(uiElementBottomStrip.Root);
    float uiRootHeight = Mathf.Abs(uiRootRenderRect.height);
    if (uiRootHeight == 0f)
    {
      return 0f;
    }

    float uiActualScreenHeight = Screen.height;
    return (uiTransitionYOffset / uiRootHeight) * uiActualScreenHeight;
  }

  /// <summary>
  /// Uses the island point lying least far along the view direction, taken at grid height, as the
  /// point to keep visible. If that point is already above the strip on the first test, it stops.
  /// Otherwise it binary-searches a vertical offset until the point sits within 5 pixels of the
  /// strip's top edge, and shifts the focus by the negated world offset only on success.
  /// </summary>
  public void PanCameraToAvoidUI(ref Vector3 focusPos, Vector3 camDir, float d, Quaternion camRot, List<Vector3> islandPoints)
  {
    if (touchCameraControl == null)
    {
      return;
    }

    Grid grid = MonoSingletonAuto<LevelBuilder>.Instance.GetGrid();
    if (grid == null)
    {
      return;
    }

    Vector3 gridCentre = grid.transform.position;

    Vector3 gridCentrePos = focusPos - (camDir * d);

    float checkDirAmount = float.MaxValue;
    Vector3 checkPoint = Vector3.zero;
    for (int index = 0; index < islandPoints.Count; index++)
    {
      Vector3 item = islandPoints[index];
      float newDirAmount = Vector3.Dot(item - gridCentrePos, camDir);
      if (newDirAmount < checkDirAmount)
      {
        checkDirAmount = newDirAmount;
        checkPoint = item;
      }
    }

    Vector3 checkTarget = checkPoint;
    Vector3 checkTargetOnScreenYAdjust = checkTarget;
    checkTargetOnScreenYAdjust.y = gridCentre.y;

    float uiBottomStrip_ScreenPosY = GetUIBottomStripScreenPosY();

    Camera camera = touchCameraControl.Camera3D;

    Vector3 oldPos = camera.transform.position;
    Quaternion oldRot = camera.transform.rotation;

    camera.transform.position = gridCentrePos;
    camera.transform.rotation = camRot;

    float capWidth = Screen.width;
    float capHeight = Screen.height;

    Vector3 camOffsetAdjust = new Vector3(capWidth * 0.5f, capHeight * 0.5f);
    Vector3 delta = Vector3.zero;

    float minX = -capHeight * 0.5f;
    float maxX = +capHeight * 0.5f;

    float threshold = 5.0f;

    int maxLoop = 0;

    bool initialTest = true;

    for (int nLoop = 0; nLoop < 10; ++nLoop)
    {
      float mid = minX + (maxX - minX) * 0.5f;

      Vector3 gridCen_LocalAtCenterScreen;
      if (!TouchCameraControl.ScreenPointToTargetPlanePositionCamera(camera, camOffsetAdjust, gridCentre.y, out gridCen_LocalAtCenterScreen))
      {
        break;
      }

      Vector3 gridCen_LocalAtOffsetSideScreen;
      if (!TouchCameraControl.ScreenPointToTargetPlanePositionCamera(camera, camOffsetAdjust + (Vector3.up * mid), gridCentre.y, out gridCen_LocalAtOffsetSideScreen))
      {
        break;
      }

      Vector3 delta_LocalAtSideScreen = (gridCen_LocalAtOffsetSideScreen - gridCen_LocalAtCenterScreen);

      // The offset is subtracted here, so the final focus change also subtracts delta, which keeps
      // the applied shift consistent with the tested camera position.
      gridCentrePos = focusPos - delta_LocalAtSideScreen - (camDir * d);

      camera.transform.position = gridCentrePos;

      Vector3 screenPoint = camera.WorldToScreenPoint(checkTargetOnScreenYAdjust);

      float xSideDist = screenPoint.y - uiBottomStrip_ScreenPosY;
      if (initialTest)
      {
        if (xSideDist > 0.0f)
        {
          break; // no point.
        }
        initialTest = false;
      }

      if (Mathf.Abs(xSideDist) < threshold)
      {
        delta = delta_LocalAtSideScreen;
        break;
      }

      if (xSideDist > 0.0f)
      {
        maxX = mid;
      }
      else
      {
        minX = mid;
      }

      ++maxLoop;
      if (maxLoop >= 10)
      {
        break;
      }
    }

    camera.transform.position = oldPos;
    camera.transform.rotation = oldRot;

    focusPos = focusPos - delta;
  }
}
