/*
 * Runs the game's bottom navigation strip: five mode buttons, a highlight that slides between
 * them, a tutorial arrow, notification badges and a vertical show/hide slide. The static helpers
 * find the strip through MenuController's common UI elements and do nothing when it is absent.
 * Each frame, Update picks the mode to display (a pending highlight or the current menu mode),
 * re-aims the tutorial arrow when that mode changes, and animates the highlight border and grid
 * column widths over animDuration. It then refreshes the badges and only then runs any mode change
 * queued by ToggleMode. So a button press first slides the highlight and switches menus once that
 * animation ends.
 */
using ZALVATIA;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class ModalBottomStripDialog : MonoBehaviour
{
    /// <summary>
    /// Sampled with the normalised animation time (0 to 1) to place the highlight between the old
    /// and new slot, and to blend the cutout width between the two buttons' text widths.
    /// </summary>
    public AnimationCurve animCurveHighlight;
    /// <summary>
    /// Read by each button: an expanding button's star width is 1 plus this value (capped at 2),
    /// and a contracting one's is 2 minus it (floored at 1).
    /// </summary>
    public AnimationCurve animCurveButtonWidth;
    public AnimationCurve animCurveButtonFade;
    public AnimationCurve animCurveButtonIconTopMargin;
    public AnimationCurve animCurveButtonIconBottomMargin;
    /// <summary>
    /// The Out curves drive a contracting button's text fade and icon margins; the curves above
    /// without Out drive an expanding button's.
    /// </summary>
    public AnimationCurve animCurveOutButtonFade;
    public AnimationCurve animCurveOutButtonIconTopMargin;
    public AnimationCurve animCurveOutButtonIconBottomMargin;
    private UIRoot uiDialogRoot;
    private UIGrid uiGridButtons;
    private UIBorder uiBorderHighlightBkgnd;
    private UIBorder uiBorderHighlightCutout;
    /// <summary>
    /// Set through SetIgnoreButtons; while true, ToggleMode returns at once, so unlocked buttons
    /// cannot change mode.
    /// </summary>
    private bool ignoreButtons;
    /// <summary>
    /// Indexed by slot: a button's position here is the order AddButton was called in Start, and is
    /// also the grid column index it animates.
    /// </summary>
    private List<XUIBottomStripButton> buttonRibbon = new List<XUIBottomStripButton>();
    /// <summary>
    /// Slots come from insertion order, not enum values: Leaderboards is the third enum member but
    /// slot 4.
    /// </summary>
    private Dictionary<ModalBottomStripDialog.ButtonID, int> mapButtonIDtoSlot = new Dictionary<ModalBottomStripDialog.ButtonID, int>();
    /// <summary>
    /// Filled by hand in Start and must match the AddButton order, because the highlight maths and
    /// ToggleMode index buttonRibbon with these values.
    /// </summary>
    private Dictionary<MenuController.MenuModes, int> mapMenuModeToSlot = new Dictionary<MenuController.MenuModes, int>();
    /// <summary>
    /// A mode the highlight should show before, or instead of, the real menu mode; noMode means
    /// follow MenuController.GetMode().
    /// </summary>
    private MenuController.MenuModes highlightMenuMode = MenuController.MenuModes.noMode;
    /// <summary>
    /// Mode queued by ToggleMode; Update passes it to MenuController.TransitionToMode only once
    /// animationTimer has gone negative.
    /// </summary>
    private MenuController.MenuModes transitionToMenuMode = MenuController.MenuModes.noMode;
    /// <summary>
    /// The mode the highlight last finished animating to; differing from the displayed mode is what
    /// starts the slide animation.
    /// </summary>
    private MenuController.MenuModes lastGoodMenuMode = MenuController.MenuModes.noMode;
    /// <summary>
    /// Displayed mode for which the tutorial arrow was last evaluated; resetting it to noMode
    /// forces a new evaluation on the next Update.
    /// </summary>
    private MenuController.MenuModes lastGoodTutorialMode = MenuController.MenuModes.noMode;
    public float animDuration = 0.125f;
    /// <summary>
    /// Counts down from 1 (or 0.01 when the slot does not change) at 1/animDuration per second; a
    /// negative value means idle and lets a queued transition run.
    /// </summary>
    private float animationTimer = -1f;
    private float sourceYOffset;
    private float destinationYOffset;
    /// <summary>
    /// Stack of strip visibility pushed by EnterUsingBackButton and popped by LeaveUsingBackButton,
    /// so calls must be paired and nested.
    /// </summary>
    private List<bool> stateStackWasVisible = new List<bool>();
    /// <summary>
    /// Seconds since TransitionShow started the vertical slide.
    /// </summary>
    private float transformTime = 1f;
    /// <summary>
    /// Null when no slide is running; UpdateYTransform returns early in that case.
    /// </summary>
    private EaseValue transitionAnim;
    private EaseValue transitionAnimIn = new EaseValue(EasingFunctions.EaseType.CircEaseIn);
    private EaseValue transitionAnimOut = new EaseValue(EasingFunctions.EaseType.CircEaseOut);

    private static UIRoot GetUIRoot()
    {
      if (MonoSingleton<MenuController>.Instance != null && MonoSingleton<MenuController>.Instance.uiCommonElements != null)
        return MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_bottomStrip as UIRoot;
      return null;
    }

    public static ModalBottomStripDialog GetDialog()
    {
      UIRoot uiRoot = ModalBottomStripDialog.GetUIRoot();
      if (uiRoot != null)
        return uiRoot.GetComponent<ModalBottomStripDialog>();
      return null;
    }

    public static void Enable()
    {
      UIRoot uiRoot = ModalBottomStripDialog.GetUIRoot();
      if (!(uiRoot != null))
        return;
      uiRoot.Activate(true);
      uiRoot.gameObject.SetActive(true);
    }

    /// <summary>
    /// Moves the strip behind a full-screen fader; if the tutorial arrow is tracking the strip, its
    /// layer changes with it so it stays with the buttons.
    /// </summary>
    public static void DemoteToBehindFader()
    {
      UIRoot uiRoot = ModalBottomStripDialog.GetUIRoot();
      if (uiRoot != null)
      {
        uiRoot.Child.ZIndex = 70;
        uiRoot.Layer = 13;
      }
      if (!UITutorialArrow.isTrackingBottomStrip)
        return;
      UITutorialArrow.SetLayer(Layers.User_EPSUI);
    }

    public static void PromoteToAboveFader(int faderZIndex)
    {
      UIRoot uiRoot = ModalBottomStripDialog.GetUIRoot();
      if (uiRoot != null)
      {
        // One above the fader's z-index so the strip draws on top of it.
        uiRoot.Child.ZIndex = faderZIndex + 1;
        uiRoot.Layer = 22;
      }
      if (!UITutorialArrow.isTrackingBottomStrip)
        return;
      UITutorialArrow.SetLayer(Layers.User_UIBluescreen);
    }

    public static void UpdateTutorialArrow()
    {
      ModalBottomStripDialog dialog = ModalBottomStripDialog.GetDialog();
      if (!(dialog != null))
        return;
      // Clearing this makes the next Update re-run the tutorial arrow logic even if the mode has
      // not changed.
      dialog.lastGoodTutorialMode = MenuController.MenuModes.noMode;
    }

    /// <summary>
    /// Clears both remembered modes, so on re-enable the next Update redoes the button highlight
    /// and the tutorial arrow.
    /// </summary>
    public static void Disable()
    {
      ModalBottomStripDialog dialog = ModalBottomStripDialog.GetDialog();
      if (dialog != null)
      {
        dialog.lastGoodMenuMode = MenuController.MenuModes.noMode;
        dialog.lastGoodTutorialMode = MenuController.MenuModes.noMode;
      }
      UIRoot uiRoot = ModalBottomStripDialog.GetUIRoot();
      if (!(uiRoot != null))
        return;
      uiRoot.gameObject.SetActive(false);
    }

    public static void SetIgnoreButtons(bool ignore)
    {
      ModalBottomStripDialog dialog = ModalBottomStripDialog.GetDialog();
      if (!(dialog != null))
        return;
      dialog.ignoreButtons = ignore;
    }

    /// <summary>
    /// Records whether the strip was visible before a back-button screen, then hides it unless hide
    /// is false.
    /// </summary>
    public static void EnterUsingBackButton(bool hide = true)
    {
      UIRoot uiRoot = ModalBottomStripDialog.GetUIRoot();
      ModalBottomStripDialog dialog = ModalBottomStripDialog.GetDialog();
      if (!(uiRoot != null) || !(dialog != null))
        return;
      dialog.stateStackWasVisible.Add(uiRoot.gameObject.activeSelf);
      if (!hide)
        return;
      ModalBottomStripDialog.Disable();
    }

    public static void LeaveUsingBackButton()
    {
      ModalBottomStripDialog dialog = ModalBottomStripDialog.GetDialog();
      if (!(dialog != null))
        return;
      if (dialog.stateStackWasVisible.Count > 0)
      {
        // The entry at the last index is the most recent push, so nested screens restore
        // visibility in reverse order; with an empty stack the strip is simply enabled.
        if (dialog.stateStackWasVisible.Pop<bool>(dialog.stateStackWasVisible.Count - 1))
          ModalBottomStripDialog.Enable();
        else
          ModalBottomStripDialog.Disable();
      }
      else
        ModalBottomStripDialog.Enable();
    }

    public static bool GetHasFocus()
    {
      UIRoot uiRoot = ModalBottomStripDialog.GetUIRoot();
      // Counts as focused only when the strip is active in the hierarchy and has an input control
      // attached.
      if (uiRoot != null)
        return uiRoot.gameObject.activeInHierarchy && uiRoot.InputControl != null;
      return false;
    }

    public static void ForceUpdate()
    {
      UIRoot uiRoot = ModalBottomStripDialog.GetUIRoot();
      if (!(uiRoot != null))
        return;
      uiRoot.ForceUpdate();
    }

    private void Start()
    {
      // Looks up child elements by exact name; a renamed child leaves the matching field null.
      this.uiDialogRoot = this.GetComponent<UIRoot>();
      this.uiGridButtons = this.gameObject.FindInChildren<UIGrid>("Grid: Buttons");
      this.uiBorderHighlightBkgnd = this.gameObject.FindInChildren<UIBorder>("Border: Highlight");
      this.uiBorderHighlightCutout = this.gameObject.FindInChildren<UIBorder>("Border: Highlight Cutout");
      // The call order fixes the slots: Squad 0, Gacha 1, Home 2, Map 3, Leaderboards 4.
      this.AddButton(ModalBottomStripDialog.ButtonID.Squad, this.uiGridButtons.FindInChildren<UIButton>("Button: Squad"), new Action<UIControl>(this.OnButtonSquad));
      this.AddButton(ModalBottomStripDialog.ButtonID.Gacha, this.uiGridButtons.FindInChildren<UIButton>("Button: Gacha"), new Action<UIControl>(this.OnButtonGacha));
      this.AddButton(ModalBottomStripDialog.ButtonID.Home, this.uiGridButtons.FindInChildren<UIButton>("Button: Home"), new Action<UIControl>(this.OnButtonHome));
      this.AddButton(ModalBottomStripDialog.ButtonID.Map, this.uiGridButtons.FindInChildren<UIButton>("Button: Map"), new Action<UIControl>(this.OnButtonMap));
      this.AddButton(ModalBottomStripDialog.ButtonID.Leaderboards, this.uiGridButtons.FindInChildren<UIButton>("Button: Leaderboards"), new Action<UIControl>(this.OnButtonLeaderboards));
      this.mapMenuModeToSlot.Clear();
      this.mapMenuModeToSlot.Add(MenuController.MenuModes.squad, 0);
      this.mapMenuModeToSlot.Add(MenuController.MenuModes.gacha, 1);
      this.mapMenuModeToSlot.Add(MenuController.MenuModes.mainMenu, 2);
      this.mapMenuModeToSlot.Add(MenuController.MenuModes.archipelago, 3);
      this.mapMenuModeToSlot.Add(MenuController.MenuModes.leaderboards, 4);
      this.lastGoodMenuMode = MenuController.MenuModes.noMode;
      this.lastGoodTutorialMode = MenuController.MenuModes.noMode;
      // Starting at 0 rather than negative lets the first Update end the initial highlight
      // animation in one frame, with no slide.
      this.animationTimer = 0.0f;
    }

    private void AddButton(ModalBottomStripDialog.ButtonID buttonID, UIButton uiButton, Action<UIControl> clickHandler)
    {
      XUIBottomStripButton bottomStripButton = new XUIBottomStripButton(this, uiButton, clickHandler);
      // Forcing the update applies the default skin and sets the Contracting state even though
      // isHighlighted is already false, so the first animation settles every column at width 1.
      bottomStripButton.HighlightButton(false, true);
      bottomStripButton.InstallEventHandlers();
      // The slot is the list count before the add, which is the index the button is about to take.
      this.mapButtonIDtoSlot.Add(buttonID, this.buttonRibbon.Count);
      this.buttonRibbon.Add(bottomStripButton);
    }

    /// <summary>
    /// Highlights or unhighlights one button; only an active button writes its render rect into
    /// activeRect, and an unknown ID leaves everything unchanged.
    /// </summary>
    private void UpdateButtonState(ModalBottomStripDialog.ButtonID buttonID, bool isActive, ref Rect activeRect)
    {
      int index = 0;
      if (!this.mapButtonIDtoSlot.TryGetValue(buttonID, out index))
        return;
      this.buttonRibbon[index].HighlightButton(isActive, false);
      if (!isActive)
        return;
      activeRect = this.buttonRibbon[index].GetUIButton().CalculateRenderRect();
    }

    public void Update()
    {
      this.UpdateYTransform();
      // Uses the pending highlight if there is one, otherwise the live menu mode.
      MenuController.MenuModes mode = this.highlightMenuMode;
      if (mode == MenuController.MenuModes.noMode)
        mode = MenuController.GetMode();
      // Once the menu has reached the highlighted mode, the override is cleared; mode keeps its
      // value for the rest of this frame.
      if (this.highlightMenuMode == MenuController.GetMode())
        this.highlightMenuMode = MenuController.MenuModes.noMode;
      bool hasArrowTarget = false;
      int arrowSlot = 0;
      MenuController.MenuModes shownMode = mode;
      if (this.highlightMenuMode != MenuController.MenuModes.noMode)
        shownMode = this.highlightMenuMode;
      // Tutorial arrow targeting runs only when the displayed mode changes or lastGoodTutorialMode
      // was reset.
      if (this.lastGoodTutorialMode != shownMode)
      {
        this.lastGoodTutorialMode = shownMode;
        MenuController.MenuModes focusOnBottomStripMode = UITutorialArrowHelpers.GetFocusOn_BottomStripMode();
        // No arrow when the tutorial targets nothing, targets the mode already displayed, or no
        // mode is displayed.
        if (focusOnBottomStripMode != MenuController.MenuModes.noMode && focusOnBottomStripMode != shownMode && shownMode != MenuController.MenuModes.noMode)
        {
          switch (focusOnBottomStripMode)
          {
            case MenuController.MenuModes.mainMenu:
              if (shownMode != MenuController.MenuModes.mainMenu)
              {
                hasArrowTarget = this.mapButtonIDtoSlot.TryGetValue(ModalBottomStripDialog.ButtonID.Home, out arrowSlot);
                break;
              }
              break;
            case MenuController.MenuModes.archipelago:
              if (shownMode != MenuController.MenuModes.archipelago)
              {
                hasArrowTarget = this.mapButtonIDtoSlot.TryGetValue(ModalBottomStripDialog.ButtonID.Map, out arrowSlot);
                break;
              }
              break;
            // For a squad target, the arrow is also suppressed while a squad member view is open.
            case MenuController.MenuModes.squad:
              if (shownMode != MenuController.MenuModes.squad && shownMode != MenuController.MenuModes.squadMember)
              {
                hasArrowTarget = this.mapButtonIDtoSlot.TryGetValue(ModalBottomStripDialog.ButtonID.Squad, out arrowSlot);
                break;
              }
              break;
            case MenuController.MenuModes.gacha:
              if (shownMode != MenuController.MenuModes.gacha)
              {
                hasArrowTarget = this.mapButtonIDtoSlot.TryGetValue(ModalBottomStripDialog.ButtonID.Gacha, out arrowSlot);
                break;
              }
              break;
          }
          // An active chat window removes the arrow instead of placing it.
          if (ModalLeftStripDialog.IsChatWindowActive())
          {
            UITutorialArrow.Remove();
          }
          else
          {
            if (hasArrowTarget)
            {
              UIButton uiButton = this.buttonRibbon[arrowSlot].GetUIButton();
              // Keeps the arrow above the button on the button's own layer, with a relative z
              // offset of 20, and fades it in over two seconds.
              UITutorialArrow.Track(uiButton, UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative, 20, LayerMask.LayerToName(uiButton.gameObject.layer));
              UITutorialArrow.isTrackingBottomStrip = true;
              UITutorialArrow.SetFadeInTimer(2f);
            }
          }
        }
      }
      // The highlight slide runs every frame until lastGoodMenuMode catches up with the displayed
      // mode.
      if (this.lastGoodMenuMode != mode)
      {
        Rect activeRect = Rect.MinMaxRect(0.0f, 0.0f, 0.0f, 0.0f);
        this.UpdateButtonState(ModalBottomStripDialog.ButtonID.Gacha, mode == MenuController.MenuModes.gacha, ref activeRect);
        this.UpdateButtonState(ModalBottomStripDialog.ButtonID.Squad, mode == MenuController.MenuModes.squad, ref activeRect);
        this.UpdateButtonState(ModalBottomStripDialog.ButtonID.Home, mode == MenuController.MenuModes.mainMenu, ref activeRect);
        this.UpdateButtonState(ModalBottomStripDialog.ButtonID.Map, mode == MenuController.MenuModes.archipelago, ref activeRect);
        this.UpdateButtonState(ModalBottomStripDialog.ButtonID.Leaderboards, mode == MenuController.MenuModes.leaderboards, ref activeRect);
        // If no button matches the mode, the rect falls back to the tutorial target button; activeRect
        // is otherwise unused here.
        if ((double) activeRect.width <= 0.0 && hasArrowTarget)
          activeRect = this.buttonRibbon[arrowSlot].GetUIButton().CalculateRenderRect();
        int newSlot;
        // Modes without a strip slot, such as squadMember, skip the highlight animation, so
        // lastGoodMenuMode keeps its value.
        if (this.mapMenuModeToSlot.TryGetValue(mode, out newSlot))
        {
          int oldSlot = 0;
          // With no previous slot (for example after Disable reset it to noMode), the old slot
          // equals the new one, so the highlight appears in place.
          if (!this.mapMenuModeToSlot.TryGetValue(this.lastGoodMenuMode, out oldSlot))
            oldSlot = newSlot;
          // A negative timer means a fresh animation; an unchanged slot gets 0.01 so the animation
          // ends almost at once.
          if (this.animationTimer < 0.0)
            this.animationTimer = newSlot == oldSlot ? 0.01f : 1f;
          this.animationTimer -= Time.deltaTime * (1f / this.animDuration);
          // Example: with animDuration 0.125 the timer drops by 8 per second, so after 0.05 s it
          // is 0.6 and normalisedAnimTime is 0.4.
          float normalisedAnimTime = 1f - this.animationTimer;
          bool lastFrame = false;
          // The last frame snaps to time 1, records the mode as reached and refreshes the tutorial
          // arrow for that mode.
          if (this.animationTimer <= 0.0)
          {
            lastFrame = true;
            normalisedAnimTime = 1f;
            this.lastGoodMenuMode = mode;
            this.UpdateMenuModeTutorialArrow();
          }
          List<UIGridColumn> uiGridColumnList = new List<UIGridColumn>(this.uiGridButtons.ColumnDefinitions);
          // Walks the grid columns by index into buttonRibbon, so the grid must not have more
          // columns than there are buttons.
          for (int index = 0; index < uiGridColumnList.Count; ++index)
          {
            // A column width is rewritten only while its button is expanding or contracting.
            if (this.buttonRibbon[index].Update(normalisedAnimTime, lastFrame))
              uiGridColumnList[index].Width = new UIGridLength(this.buttonRibbon[index].GetButtonStarWidth(), UIGridUnitType.Star);
          }
          this.uiGridButtons.ColumnDefinitions = uiGridColumnList;
          // Render width divided by UIManager.DefinitionScalar, giving definition units like those
          // the margins use.
          float stripWidth = this.uiBorderHighlightBkgnd.Root.CalculateRenderRect().width / UIManager.DefinitionScalar;
          float slotStep = stripWidth / 6f;
          float curveValue = this.animCurveHighlight.Evaluate(normalisedAnimTime);
          // Fractional slot position; for example moving from slot 1 to 3 with the curve at 0.5
          // gives 2.
          float slotPosition = Mathf.Lerp(oldSlot, newSlot, curveValue);
          float leftMargin = slotPosition * slotStep;
          // Margins of slotPosition and 4 minus slotPosition steps; with slotPosition 2 and a step
          // of 60, both margins are 120 before the extra 2 units.
          float rightMargin = (4f - slotPosition) * slotStep;
          // The extra 2 units on each side are left out at the strip's outer ends, slot 0 on the
          // left and slot 4 on the right.
          if (newSlot > 0)
            leftMargin += 2f;
          if (newSlot < 4)
            rightMargin += 2f;
          this.uiBorderHighlightBkgnd.MarginFloat = Rect.MinMaxRect(leftMargin, 0.0f, rightMargin, 0.0f);
          float newTextWidth = this.buttonRibbon[newSlot].GetTextWidth();
          float oldTextWidth = this.buttonRibbon[oldSlot].GetTextWidth();
          // The cutout width blends between the old and new buttons' text widths with the same
          // curve value as the border.
          this.uiBorderHighlightCutout.Width = Mathf.Lerp(oldTextWidth, newTextWidth, curveValue);
        }
      }
      int slot = 0;
      // Runs every frame; the button is enabled only when the leaderboard content list exists and
      // is non-empty, and EnableButton does nothing if the state already matches.
      if (this.mapButtonIDtoSlot.TryGetValue(ModalBottomStripDialog.ButtonID.Leaderboards, out slot))
        this.buttonRibbon[slot].EnableButton(MetaConstsManager.metaConsts.leaderboardsContentList != null && MetaConstsManager.metaConsts.leaderboardsContentList.Length > 0);
      // The Gacha badge shows the sum of two notification counts.
      this.UpdateNotificationIcon(ModalBottomStripDialog.ButtonID.Gacha, NotifyIcon_Gacha.GetNotifyCount() + NotifyIcon_CardCollection.GetNotifyCount(), XUIBottomStripButton.NotifyType.Red);
      this.UpdateNotificationIcon(ModalBottomStripDialog.ButtonID.Leaderboards, NotifyIcon_Leaderboards.GetNotifyCount(), XUIBottomStripButton.NotifyType.Red);
      this.UpdateNotificationIcon(ModalBottomStripDialog.ButtonID.Map, NotifyIcon_Archipelago.GetNotifyCount(), XUIBottomStripButton.NotifyType.Red);
      this.UpdateNotificationIcon(ModalBottomStripDialog.ButtonID.Home, NotifyIcon_MainMenu.GetNotifyCount(), XUIBottomStripButton.NotifyType.Red);
      NotifyIcon_Squad.NotifyType squadNotifyType;
      int notifyCount = NotifyIcon_Squad.GetNotifyCount(out squadNotifyType);
      // Squad badge colour depends on the kind of notice: New gives red, Promote gives green, and
      // anything else hides the badge.
      switch (squadNotifyType)
      {
        case NotifyIcon_Squad.NotifyType.New:
          this.UpdateNotificationIcon(ModalBottomStripDialog.ButtonID.Squad, notifyCount, XUIBottomStripButton.NotifyType.Red);
          break;
        case NotifyIcon_Squad.NotifyType.Promote:
          this.UpdateNotificationIcon(ModalBottomStripDialog.ButtonID.Squad, notifyCount, XUIBottomStripButton.NotifyType.Green);
          break;
        default:
          this.UpdateNotificationIcon(ModalBottomStripDialog.ButtonID.Squad, 0, XUIBottomStripButton.NotifyType.None);
          break;
      }
      // Waits until the highlight animation has finished (timer negative) before performing the
      // queued menu transition.
      if (this.animationTimer >= 0.0 || this.transitionToMenuMode == MenuController.MenuModes.noMode)
        return;
      MenuController.MenuModes pendingMode = this.transitionToMenuMode;
      // Cleared before the call so the transition is requested only once.
      this.transitionToMenuMode = MenuController.MenuModes.noMode;
      MenuController.TransitionToMode(pendingMode);
    }

    private void UpdateNotificationIcon(ModalBottomStripDialog.ButtonID buttonID, int notifyCount, ModalBottomStripDialog.XUIBottomStripButton.NotifyType notifyType)
    {
      int index = 0;
      if (!this.mapButtonIDtoSlot.TryGetValue(buttonID, out index))
        return;
      // Locked buttons never show a badge, whatever the count.
      if (this.GetCanUseMode(buttonID))
        this.buttonRibbon[index].ShowNotifyBadge(notifyCount, notifyType);
      else
        this.buttonRibbon[index].ShowNotifyBadge(0, ModalBottomStripDialog.XUIBottomStripButton.NotifyType.None);
    }

    public void ToggleMode(MenuController.MenuModes newMode)
    {
      if (this.ignoreButtons)
        return;
      // Pressing the button for the current mode does not transition; it dismisses a locked-area
      // dialog and sets a highlight that the next Update clears because it equals the current
      // mode.
      if (MenuController.GetMode() == newMode)
      {
        ModalNewLockedAreaDialog.ForceDismissDialog(false);
        this.highlightMenuMode = newMode;
      }
      else
      {
        if (!MenuController.IsChangeAllowed(newMode))
          return;
        // Runs only after IsChangeAllowed passes, so a refused change leaves the mode stack
        // untouched.
        MenuController.ResetModeStack();
        // While the tutorial is focused on the strip, the arrow is removed and
        // lastGoodTutorialMode is cleared so the next Update re-targets it.
        if (UITutorialArrowHelpers.GetFocusOn_BottomStripMode() != MenuController.MenuModes.noMode)
        {
          UITutorialArrow.Remove();
          this.lastGoodTutorialMode = MenuController.MenuModes.noMode;
        }
        int slot;
        // Swaps the highlight at once; the slide and column animation then run in Update while the
        // real transition waits in transitionToMenuMode.
        if (this.mapMenuModeToSlot.TryGetValue(MenuController.GetMode(), out slot))
          this.buttonRibbon[slot].HighlightButton(false, false);
        if (this.mapMenuModeToSlot.TryGetValue(newMode, out slot))
          this.buttonRibbon[slot].HighlightButton(true, false);
        this.highlightMenuMode = newMode;
        this.transitionToMenuMode = newMode;
      }
    }

    /// <summary>
    /// Leaderboards unlock with either the PVP unlock card or a valid cartel UID; Squad and Gacha
    /// need a minimum HQ level; Map and Home are always usable; any other ID is locked.
    /// </summary>
    private bool GetCanUseMode(ModalBottomStripDialog.ButtonID buttonID)
    {
      switch (buttonID)
      {
        case ModalBottomStripDialog.ButtonID.Leaderboards:
          bool hasPVPUnlockCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard("attributePVPUnlock_1") != null;
          bool hasValidCartel = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID != null && MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID.Valid();
          return hasPVPUnlockCard || hasValidCartel;
        case ModalBottomStripDialog.ButtonID.Map:
          return true;
        case ModalBottomStripDialog.ButtonID.Home:
          return true;
        case ModalBottomStripDialog.ButtonID.Squad:
          return MonoSingletonAuto<ProfileManager>.Instance.GetHQLevel() >= MetaConstsManager.metaConsts.minLevelForSquadMode;
        case ModalBottomStripDialog.ButtonID.Gacha:
          return MonoSingletonAuto<ProfileManager>.Instance.GetHQLevel() >= MetaConstsManager.metaConsts.minLevelForGachaMode;
        default:
          return false;
      }
    }

    private void OnButtonGacha(UIControl uiControl)
    {
      if (this.GetCanUseMode(ModalBottomStripDialog.ButtonID.Gacha))
      {
        this.ToggleMode(MenuController.MenuModes.gacha);
      }
      else
      {
        // A locked button moves the highlight to itself without changing mode; the dialog's close
        // callback points the highlight back at the current mode.
        this.highlightMenuMode = MenuController.MenuModes.gacha;
        ModalNewLockedAreaDialog.Show("ButtonIcon_GetCards", TextManager.Msg("BOTTOMSTRIP_LockedArea_GetCards_Title"), TextManager.Msg("BOTTOMSTRIP_LockedArea_GetCards_Unlock").Replace("<VALUE>", MenuMode_Helpers.FormatNumber(MetaConstsManager.metaConsts.minLevelForGachaMode)), TextManager.Msg("BOTTOMSTRIP_LockedArea_GetCards_Info"), () => this.highlightMenuMode = MenuController.GetMode());
      }
    }

    /// <summary>
    /// Called on the last frame of a highlight animation so the mode just reached can refresh its
    /// own tutorial arrow; squad and unlisted modes do nothing.
    /// </summary>
    private void UpdateMenuModeTutorialArrow()
    {
      switch (this.lastGoodMenuMode)
      {
        case MenuController.MenuModes.squad:
          break;
        case MenuController.MenuModes.mainMenu:
          MenuMode_MainMenu.TutorialRemoveTrackBuildingS();
          MenuMode_MainMenu.UpdateTutorialArrow();
          break;
        case MenuController.MenuModes.archipelago:
          MenuMode_Archipelago.UpdateTutorialArrow(false);
          break;
      }
    }

    private void OnButtonLeaderboards(UIControl uiControl)
    {
      if (this.GetCanUseMode(ModalBottomStripDialog.ButtonID.Leaderboards))
      {
        this.ToggleMode(MenuController.MenuModes.leaderboards);
      }
      else
      {
        this.highlightMenuMode = MenuController.MenuModes.leaderboards;
        ModalNewLockedAreaDialog.Show("ButtonIcon_Leaderboards", TextManager.Msg("BOTTOMSTRIP_LockedArea_Leaderboards_Title"), TextManager.Msg("BOTTOMSTRIP_LockedArea_Leaderboards_Unlock"), TextManager.Msg("BOTTOMSTRIP_LockedArea_Leaderboards_Info"), () => this.highlightMenuMode = MenuController.GetMode());
      }
    }

    private void OnButtonSquad(UIControl uiControl)
    {
      if (this.GetCanUseMode(ModalBottomStripDialog.ButtonID.Squad))
      {
        this.ToggleMode(MenuController.MenuModes.squad);
      }
      else
      {
        this.highlightMenuMode = MenuController.MenuModes.squad;
        ModalNewLockedAreaDialog.Show("ButtonIcon_Squad", TextManager.Msg("BOTTOMSTRIP_LockedArea_Squad_Title"), TextManager.Msg("BOTTOMSTRIP_LockedArea_Squad_Unlock").Replace("<VALUE>", MenuMode_Helpers.FormatNumber(MetaConstsManager.metaConsts.minLevelForSquadMode)), TextManager.Msg("BOTTOMSTRIP_LockedArea_Squad_Info"), () => this.highlightMenuMode = MenuController.GetMode());
      }
    }

    private void OnButtonHome(UIControl uiControl)
    {
      this.ToggleMode(MenuController.MenuModes.mainMenu);
    }

    private void OnButtonMap(UIControl uiControl)
    {
      this.ToggleMode(MenuController.MenuModes.archipelago);
      // Refreshes the archipelago tutorial arrow straight after the toggle, even though the
      // transition itself is still pending.
      MenuMode_Archipelago.UpdateTutorialArrow(false);
    }

    public void TransitionShow(bool state)
    {
      // Each slide starts from the previous target offset, not from wherever an unfinished slide
      // had reached.
      this.sourceYOffset = this.destinationYOffset;
      if (state)
      {
        this.transitionAnim = this.transitionAnimIn;
        // A tiny non-zero offset rather than 0; IsShowing treats anything under 1 as shown.
        this.destinationYOffset = 1E-05f;
      }
      else
      {
        this.transitionAnim = this.transitionAnimOut;
        this.destinationYOffset = 192f;
      }
      this.transformTime = 0.0f;
    }

    public static bool IsShowing()
    {
      // Before any TransitionShow call destinationYOffset is 0, so the strip counts as showing.
      return (bool) ModalBottomStripDialog.GetDialog() && ModalBottomStripDialog.GetDialog().destinationYOffset < 1.0;
    }

    private void UpdateYTransform()
    {
      if (this.transitionAnim == null)
        return;
      float inDuration = 0.5f;
      // Eased progress from 0 to 1 over half a second; for example from 0 towards 192 at progress
      // 0.5 the offset is 96.
      float progress = this.transitionAnimOut.Calculate(this.transformTime, 0.0f, 1f, inDuration);
      this.uiDialogRoot.Offset = new Vector2(0.0f, this.sourceYOffset + (this.destinationYOffset - this.sourceYOffset) * progress);
      this.transformTime += Time.deltaTime;
      // The slide stops once more than 0.5 s has been accumulated, and transitionAnim goes back to
      // null.
      if (this.transformTime <= (double) inDuration)
        return;
      this.transitionAnim = null;
    }

    private enum ButtonID
    {
      Squad,
      Gacha,
      Leaderboards,
      Home,
      Map,
    }

    /// <summary>
    /// Wraps one strip button: it installs its input handlers, skins it for highlight, press and
    /// disabled states, shows its badge, and computes its per-frame width, text fade and icon
    /// margins for the owner's animation.
    /// </summary>
    private sealed class XUIBottomStripButton
    {
      private static readonly Vector2 scaleWhenPressed = new Vector2(0.9f, 0.9f);
      private static readonly Color colourImageFullColour = (Color) new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
      private static readonly Color colourImageGreyed = (Color) new Color32(20, 20, 20, byte.MaxValue);
      private static readonly Color colourImageFaded = (Color) new Color32(20, 20, 20, 128);
      private static readonly Color colourTextFullColour = (Color) new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
      private static readonly Color colourTextTransparent = (Color) new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, 0);
      private ModalBottomStripDialog owner;
      private UIButton uiButton;
      private UIGrid uiGridImage;
      private UIImage uiImage;
      private UIImage uiImageNotify;
      private UITextBlock uiTextBlock;
      private UITextBlock uiTextBlockNotifyCount;
      private GameObject goNotifyIcon;
      private Action<UIControl> onClickDelegate;
      private bool isHighlighted;
      private bool isPressed;
      private ModalBottomStripDialog.XUIBottomStripButton.AnimationState animationState;
      private bool isEnabled = true;
      /// <summary>
      /// Star width of this button's grid column: 1 at rest, up to 2 when highlighted.
      /// </summary>
      private float starWidth = 1f;

      /// <summary>
      /// Leaves every reference null; Bind must run before any other member is used.
      /// </summary>
      public XUIBottomStripButton()
      {
      }

      public XUIBottomStripButton(ModalBottomStripDialog owner, UIButton uiButton, Action<UIControl> onClick)
      {
        this.Bind(owner, uiButton, onClick);
      }

      public void Bind(ModalBottomStripDialog owner, UIButton uiButton, Action<UIControl> onClick)
      {
        this.owner = owner;
        this.uiButton = uiButton;
        this.uiGridImage = this.uiButton.FindInChildren<UIGrid>("Grid: Image");
        this.uiImage = this.uiButton.FindInChildren<UIImage>("Image");
        this.uiImageNotify = this.uiButton.FindInChildren<UIImage>("Image: NI");
        this.uiTextBlock = this.uiButton.FindInChildren<UITextBlock>("TextBlock");
        this.uiTextBlockNotifyCount = this.uiButton.FindInChildren<UITextBlock>("TextBlock: NI");
        this.goNotifyIcon = this.uiButton.gameObject.FindInChildren("Notification Icon");
        // The badge starts hidden until ShowNotifyBadge turns it on.
        this.goNotifyIcon.SetActive(false);
        this.onClickDelegate = onClick;
      }

      public void InstallEventHandlers()
      {
        // Clears any existing handlers first, so calling this twice does not attach them twice.
        this.uiButton.ResetAllEvents();
        // The release event runs the click action and the click event applies the pressed skin.
        this.uiButton.onReleaseEvent += new Action<UIControl>(this.OnClick);
        this.uiButton.onClickEvent += new Action<UIControl>(this.OnHold);
        this.uiButton.onLeaveEvent += new Action<UIControl>(this.OnLeave);
      }

      public void RemoveEventHandlers()
      {
        this.uiButton.ResetAllEvents();
      }

      public void SetActive(bool isActive)
      {
        this.uiButton.gameObject.SetActive(isActive);
      }

      public UIElement.VisibilityType GetVisibility()
      {
        return this.uiButton.Visibility;
      }

      public void SetVisibility(UIElement.VisibilityType visibility)
      {
        this.uiButton.Visibility = visibility;
      }

      public void ShowNotifyBadge(int count, ModalBottomStripDialog.XUIBottomStripButton.NotifyType type)
      {
        if (type == ModalBottomStripDialog.XUIBottomStripButton.NotifyType.None)
        {
          this.goNotifyIcon.SetActive(false);
        }
        else
        {
          this.uiImageNotify.AtlasSprite = type == ModalBottomStripDialog.XUIBottomStripButton.NotifyType.Green ? "Panel_AlertGreen" : "Panel_Alert";
          // Counts above 9 show "!", so 12 displays as "!" while 7 displays as "7"; a count of 0
          // hides the badge even with a colour set.
          this.uiTextBlockNotifyCount.Text = count > 9 ? "!" : count.ToString();
          this.goNotifyIcon.SetActive(count > 0);
        }
      }

      public void EnableButton(bool enableButton)
      {
        if (enableButton)
          this.EnableButton();
        else
          this.DisableButton();
      }

      public bool IsEnabled()
      {
        return this.isEnabled;
      }

      public void EnableButton()
      {
        if (this.isEnabled)
          return;
        this.isEnabled = true;
        this.SkinAsDefault();
      }

      public void DisableButton()
      {
        if (!this.isEnabled)
          return;
        this.isEnabled = false;
        this.SkinAsDisabled();
      }

      /// <summary>
      /// Without force, repeating the current highlight state is ignored; a disabled button keeps
      /// its faded skin but still gets its animation state.
      /// </summary>
      public void HighlightButton(bool highlightButton, bool force = false)
      {
        if (this.isHighlighted == highlightButton && !force)
          return;
        this.isHighlighted = highlightButton;
        if (this.isEnabled)
          this.SkinAsDefault();
        this.animationState = this.isHighlighted ? ModalBottomStripDialog.XUIBottomStripButton.AnimationState.Expanding : ModalBottomStripDialog.XUIBottomStripButton.AnimationState.Contracting;
      }

      public UIButton GetUIButton()
      {
        return this.uiButton;
      }

      /// <summary>
      /// Returns true while expanding or contracting so the owner rewrites the column width; on
      /// lastFrame the state becomes Static and later calls return false.
      /// </summary>
      public bool Update(float normalisedAnimTime, bool lastFrame)
      {
        bool isAnimating = false;
        float newStarWidth = 0.0f;
        float textFade = 0.0f;
        float iconTopMargin = 0.0f;
        float iconBottomMargin = 0.0f;
        switch (this.animationState)
        {
          case ModalBottomStripDialog.XUIBottomStripButton.AnimationState.Expanding:
            isAnimating = true;
            // Example: a curve value of 0.4 gives width 1.4 when expanding and 1.6 when
            // contracting.
            newStarWidth = Mathf.Min(2f, 1f + this.owner.animCurveButtonWidth.Evaluate(normalisedAnimTime));
            textFade = this.owner.animCurveButtonFade.Evaluate(normalisedAnimTime);
            iconTopMargin = this.owner.animCurveButtonIconTopMargin.Evaluate(normalisedAnimTime);
            iconBottomMargin = this.owner.animCurveButtonIconBottomMargin.Evaluate(normalisedAnimTime);
            break;
          case ModalBottomStripDialog.XUIBottomStripButton.AnimationState.Contracting:
            isAnimating = true;
            newStarWidth = Mathf.Max(1f, 2f - this.owner.animCurveButtonWidth.Evaluate(normalisedAnimTime));
            textFade = this.owner.animCurveOutButtonFade.Evaluate(normalisedAnimTime);
            iconTopMargin = this.owner.animCurveOutButtonIconTopMargin.Evaluate(normalisedAnimTime);
            iconBottomMargin = this.owner.animCurveOutButtonIconBottomMargin.Evaluate(normalisedAnimTime);
            break;
        }
        if (isAnimating)
        {
          this.starWidth = newStarWidth;
          // textFade 0 gives fully transparent white text and 1 gives opaque white.
          this.uiTextBlock.FontColour = Color.Lerp(colourTextTransparent, colourTextFullColour, textFade);
          this.uiGridImage.MarginFloat = Rect.MinMaxRect(8f, iconTopMargin, 8f, iconBottomMargin);
        }
        if (lastFrame)
          this.animationState = ModalBottomStripDialog.XUIBottomStripButton.AnimationState.Static;
        return isAnimating;
      }

      public float GetButtonStarWidth()
      {
        return this.starWidth;
      }

      public float GetTextWidth()
      {
        // Same unit conversion as the owner's strip width, so the highlight cutout can use this
        // directly.
        return this.uiTextBlock.CalculateRenderRect().width / UIManager.DefinitionScalar;
      }

      public void OnClick(UIControl uiControl)
      {
        // Disabled buttons ignore release, press and leave alike, so they never change skin or run
        // the action.
        if (!this.isEnabled)
          return;
        // Cleared before reskinning so a highlighted button goes back to full scale.
        this.isPressed = false;
        Fabric.EventManager.Instance.PostEvent("Hud/Select");
        this.SkinAsDefault();
        if (this.onClickDelegate == null)
          return;
        this.onClickDelegate(uiControl);
      }

      public void OnHold(UIControl uiControl)
      {
        if (!this.isEnabled)
          return;
        this.isPressed = true;
        this.SkinAsPressed();
      }

      public void OnLeave(UIControl uiControl)
      {
        if (!this.isEnabled)
          return;
        this.isPressed = false;
        this.SkinAsDefault();
      }

      /// <summary>
      /// Highlighted buttons use the pressed skin, which only shrinks the icon while isPressed is
      /// set.
      /// </summary>
      private void SkinAsDefault()
      {
        if (this.isHighlighted)
        {
          this.SkinAsPressed();
        }
        else
        {
          this.uiImage.VertexColour = colourImageFullColour;
          this.uiGridImage.Scale = Vector2.one;
        }
      }

      private void SkinAsPressed()
      {
        this.uiImage.VertexColour = colourImageFullColour;
        // Icon shrinks to 90% only while the button is held.
        this.uiGridImage.Scale = this.isPressed ? scaleWhenPressed : Vector2.one;
      }

      private void SkinAsDisabled()
      {
        this.uiImage.VertexColour = colourImageFaded;
        this.uiGridImage.Scale = Vector2.one;
      }

      public enum AnimationState
      {
        Static,
        Expanding,
        Contracting,
      }

      public enum NotifyType
      {
        None,
        Green,
        Red,
      }
    }
  }
