/*
 * Runs a tutorial speech dialog in which one of two characters slides on screen and speaks a
 * series of localised lines. It also holds many static helpers that check tutorial progress and
 * open the matching conversation. Callers open a dialog or conversation, which fills the bubble
 * text, queues a character skin and sets a static mode; Update then counts down a per-mode timer
 * through delay, scroll-on, bubble swaps and scroll-off, while taps advance lines through
 * OnClickDialog. A conversation coroutine opens and closes the dialog once per line and waits on
 * callbacks between these steps. Yes/no buttons, a name entry box and quest reward collection hang
 * off the same flow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fabric;
using UnityEngine;

/// <summary>A dialog that can allow player interaction progression during tutorials.</summary>
public class TutorialDialog : MonoBehaviour
{
    // Consts
    private const int tutorialZIndex = 150;

    /// State of dialog slide
    public enum GMode
    {
        /// <summary>the None state.</summary>
        None,
        /// <summary>The waitMainMenu state.</summary>
        waitMainMenu,   //dialog scheduled but we need to wait until main menu
        /// <summary>The scrollOnDelay state.</summary>
        scrollOnDelay,  //wait until after the timer to scroll on
        /// <summary>The scrollOn state.</summary>
        scrollOn,       //sliding on screen
        /// <summary>The scrollOff state.</summary>
        scrollOff,      //sliding off screen
        /// <summary>The bubbleOn state.</summary>
        bubbleOn,
        /// <summary>The bubbleOff state.</summary>
        bubbleOff,
        /// <summary>The onScreen state.</summary>
        onScreen,       //on the screen and wait for user to tell us to continue
    }

    // UI Components (one set for hero/character and one for enemy/skeleton)
    private UIGrid uiButtonGrid = null;
    private UIGrid uiGridInput = null;
    private UITextBlock uiTextInputButton = null;
    /// <summary>
    /// Message text per side. Every write picks the entry through tutorialCharacter, so side 0
    /// writes entry 0 and side 1 writes entry 1; both entries are looked up and turned white in
    /// Bind.
    /// </summary>
    private UITextBlock[] uiTextBlockMessage = new UITextBlock[2];
    private UITextBlock uiTextYesButton = null;
    private UITextBlock uiTextNoButton = null;
    /// <summary>
    /// These wrappers exist from construction but are only tied to their scene buttons in Bind; the
    /// two buttonDialog entries are created inside Bind itself, so none of them is usable before
    /// Bind has run.
    /// </summary>
    private XUIButton buttonInputAction = new XUIButton();
    private XUIButton buttonInputText = new XUIButton();
    private XUIButton[] buttonDialog = new XUIButton[2];
    private XUIButton buttonFullScreen = new XUIButton();
    private XUIButton buttonYes = new XUIButton();
    private XUIButton buttonNo = new XUIButton();
    /// <summary>
    /// Name typed through the on-screen keyboard. OnOSKFinalise commits it, OnClickInputAction
    /// trims it, and DoEnterNameEnd sends it with the rename request.
    /// </summary>
    private string inputText = string.Empty;
    /// <summary>
    /// Placeholder shown on the input button while inputText is empty; set by InvokeDialogInput
    /// from its prompt argument.
    /// </summary>
    private string inputTextPrompt = string.Empty;
    private UIRoot uiDialogRoot = null;
    private ZALVATIA.TimelineController timelineController = null;
    /// <summary>
    /// Seconds left in the current mode. SetGMode loads it and Update counts it down, switching
    /// mode when it reaches zero; while it is zero or less the mode stays where it is.
    /// </summary>
    private float gModeTimer = 0.0f;
    private UIGrid[] uiCharacter = new UIGrid[2]; //character
    private CharacterViewer[] characterViewer = new CharacterViewer[2]; //character
    /// <summary>
    /// Run by the input action button, but only once a non-empty trimmed name has been entered.
    /// </summary>
    private System.Action onUIInput = null;
    /// <summary>
    /// Run by OnClickDialog when the shown line index reaches the last line. InvokeDialogInput
    /// points it at ShowUIInput; the other two Invoke methods and EnableSelection clear it.
    /// </summary>
    private System.Action onLastLine = null;
    /// <summary>
    /// Run by a tap on the last line. Conversations set it to a callback that tells their coroutine
    /// the player has read the line.
    /// </summary>
    private System.Action onComplete = null;

    /// <summary>
    /// Set by OpenTutorialConversationI and handed to CloseTutorialDialogV by the yes and no
    /// buttons, so the chosen action runs only after the dialog has scrolled off.
    /// </summary>
    private System.Action onYes = null;
    private System.Action onNo = null;
    private System.Action onBack = null;
    /// <summary>
    /// Run when the waitMainMenu mode sees the main menu and moves on to scrollOnDelay.
    /// </summary>
    private System.Action onModeAction = null;
    /// <summary>
    /// Parked by the close methods and run once, then cleared, when the scroll-off timer ends in
    /// Update.
    /// </summary>
    protected System.Action onScrollOff = null;
    private UISystemText uiTextInputPrompt = null;
    private UIGrid uiGridYesNo;
    private UIGrid uiGridBubble;
    private UIGrid uiGridFader;
    private UIGrid uiGridReward;
    private UITextBlock uiTextBlockReward;
    private UIImage uiImageReward;
    private UIBorder uiBorderFader;
    private UnityEngine.Camera uiOnboardingCharsCamera;
    /// <summary>
    /// Bluescreen camera depth saved by DoFreeGems2 and put back by DoFreeGems2E.
    /// </summary>
    private float oldBluescreenDepth;
    /// <summary>
    /// Per-side count of Update frames before the character is made visible. scrollOn sets 1, so
    /// the character shows on the following frame; 0 means no reveal is pending.
    /// </summary>
    private int[] visibilityDelay = new int[2];
    /// <summary>
    /// Quest reward token taken from the shown line by ExtractReward. A tap while it is set starts
    /// collecting the reward and clears it straight away.
    /// </summary>
    private string rewardID;
    private GameObject collectEffectRoot;

    /// <summary>
    /// Bubble lines that ParseMessage produced for the open dialog; dialogMsgIndex picks the one on
    /// show and is reset to 0 by every parse.
    /// </summary>
    private string[] dialogMsgs;
    private int dialogMsgIndex;
    /// <summary>
    /// True for yes/no dialogs, so that the bubble swap onto the last line enables the yes/no
    /// buttons.
    /// </summary>
    private bool selectionDialog;
    /// <summary>
    /// Set when the yes/no options are enabled and cleared by the first yes or no tap, so a second
    /// tap during the scroll-off cannot start another close.
    /// </summary>
    private bool yesNoEnabled;
    /// <summary>
    /// Speaking side, 0 or 1. It picks the message block, character grid, viewer and timeline range
    /// prefix.
    /// </summary>
    private int tutorialCharacter;
    private bool hideArrow;
    /// <summary>
    /// Skin ID queued for Update to load into the speaking side's viewer; Update sets it to null
    /// once it has requested the load.
    /// </summary>
    private string createCharacter = null;
    private string characterCol;
    private readonly Color textColourDefault = new Color32(255, 255, 255, 255);
    private readonly Color textColourInMessage = new Color32(255, 255, 255, 255);
    /// <summary>
    /// Put in front of every line written to a bubble.
    /// </summary>
    private readonly string chatMessagePrefix = "<#433B2C>";

    /// <summary>
    /// When not Undefined, the tap on the last line makes it the arrow tutorial type and closes the
    /// dialog.
    /// </summary>
    private UITutorialArrowHelpers.TutorialType nextMode = UITutorialArrowHelpers.TutorialType.Undefined;
    /// <summary>
    /// Makes Bind do its lookups only once.
    /// </summary>
    private bool bound = false;

    /// <summary>Inserts the back button delegate.</summary>
    /// <param name="del">The delegate.</param>
    public virtual void PushBackButtonDelegate(MenuController.BackButtonDelegate del)
    {
        // Forwards to the MenuController singleton. The Invoke methods push OnAndroidBackButton
        // through here, and DismissDialogI pops it through PopBackButtonDelegate.
        MonoSingleton<MenuController>.Instance.PushBackButtonDelegate(del, false);
    }

    /// <summary>Removes the back button delegate.</summary>
    /// <param name="del">The delegate.</param>
    public virtual void PopBackButtonDelegate(MenuController.BackButtonDelegate del)
    {
        MonoSingleton<MenuController>.Instance.PopBackButtonDelegate(del);
    }

    /// <summary>Query if 'mm' is processing overlay.</summary>
    /// <returns>true if processing overlay, false if not.</returns>
    public virtual bool MainMenuIsProcessingOverlay()
    {
        // Update calls this every frame in scrollOnDelay and holds the delay timer still while it
        // returns true. A missing main menu logic mode counts as not processing.
        MenuMode_MainMenu mainmenu = MonoSingleton<MenuController>.Instance.RawLogicMode<MenuMode_MainMenu>();
        if (mainmenu != null && mainmenu.inProcessingOverlay == true)
        {
            return true;
        }
        return false;
    }

    /// <summary>Gets the default layer of the speech bubble.</summary>
    /// <returns>The layer index.</returns>
    public virtual int GetDefaultLayer()
    {
        // InvokeDialog puts the bubble grid on this layer; InvokeDialogSelection and
        // EnableSelection set their own layers instead.
        return 22;
    }

    private void Start()
    {
        // Bind is public and guarded by the bound flag, so if something has already bound the
        // dialog, this call returns at once.
        this.Bind();
    }

    // Bind widgets and get our components
    public void Bind()
    {
        if (this.bound)
        {
            return;                
        }
        // Cache UI component to the UIRoot
        this.uiDialogRoot = this.GetComponent<UIRoot>();

        // All lookups are by child object name, so the scene hierarchy has to keep these names for
        // the fields to be filled.
        this.uiTextBlockMessage[0] = Helper.FindInChildren<UITextBlock>(this.gameObject, "TextBlock: Prompt");
        this.uiTextBlockMessage[1] = Helper.FindInChildren<UITextBlock>(this.gameObject, "TextBlock: EnemyPrompt");

        this.uiTextBlockMessage[0].FontColour = Color.white;
        this.uiTextBlockMessage[1].FontColour = Color.white;

        // The button grid is hidden by every Invoke method when it is found; the input grid holds
        // the name entry controls.
        this.uiButtonGrid = Helper.FindInChildren<UIGrid>(this.gameObject, "Grid: Button");
        this.uiGridInput = Helper.FindInChildren<UIGrid>(this.gameObject, "Grid:Input");
        this.buttonDialog[0] = new XUIButton();
        this.buttonDialog[1] = new XUIButton();
        this.timelineController = Helper.FindInChildren<ZALVATIA.TimelineController>(this.gameObject, "Timeline Controller");
        this.uiCharacter[0] = Helper.FindInChildren<UIGrid>(this.gameObject, "Grid:Dialog");
        this.uiCharacter[1] = Helper.FindInChildren<UIGrid>(this.gameObject, "Grid:DialogEnemy");
        this.uiGridFader = Helper.FindInChildren<UIGrid>(this.gameObject, "Grid:DialogFade");
        // The fader border is searched under the fader grid, so the grid lookup on the line above
        // must come first.
        this.uiBorderFader = Helper.FindInChildren<UIBorder>(this.uiGridFader, "Border:DialogFade");
        // Each XUIButton is tied to its scene button and click handler here. Its events are only
        // hooked up later, by AddButtonHandlers, when a dialog is invoked.
        this.buttonInputAction.Bind(Helper.FindInChildren<UIButton>(this.uiGridInput, "Button: Action"),
                                    this.OnClickInputAction, XUIButton.StateType.AnimateBorderColours);
        this.buttonInputText.Bind(Helper.FindInChildren<UIButton>(this.uiGridInput, "Button: Text"),
                                  this.OnClickInputText, XUIButton.StateType.AnimateBorderColours);
        this.buttonDialog[0].Bind(Helper.FindInChildren<UIButton>(this.uiCharacter[0], "Button:Dialog"),
                                          this.OnClickDialog, XUIButton.StateType.AnimateBorderColours);
        this.buttonDialog[1].Bind(Helper.FindInChildren<UIButton>(this.uiCharacter[1], "Button:Dialog"),
                                          this.OnClickDialog, XUIButton.StateType.AnimateBorderColours);
        // The full-screen button shares OnClickDialog with the two bubble buttons, so a tap
        // anywhere on screen advances the dialog.
        this.buttonFullScreen.Bind(Helper.FindInChildren<UIButton>(this.gameObject, "FullScreenButton"),
                                  this.OnClickDialog, XUIButton.StateType.AnimateBorderColours);
        this.buttonYes.Bind(Helper.FindInChildren<UIButton>(this.gameObject, "Button:Yes"),
                                  this.OnClickYes, XUIButton.StateType.AnimateBorderColours);
        this.buttonNo.Bind(Helper.FindInChildren<UIButton>(this.gameObject, "Button:No"),
                                  this.OnClickNo, XUIButton.StateType.AnimateBorderColours);
        // The yes and no labels are child text blocks of the bound buttons, so the buttons must be
        // bound before these lookups.
        this.uiTextYesButton = Helper.FindInChildren<UITextBlock>(this.buttonYes.GetUIButton(), "TextBlock");
        this.uiTextNoButton = Helper.FindInChildren<UITextBlock>(this.buttonNo.GetUIButton(), "TextBlock");

        this.uiGridYesNo = Helper.FindInChildren<UIGrid>(this.gameObject, "Grid:SpeechButtons");
        this.uiGridBubble = Helper.FindInChildren<UIGrid>(this.gameObject, "Grid:AnimatedBubble");

        this.uiGridReward = Helper.FindInChildren<UIGrid>(this.gameObject, "Grid: Commodity");
        this.uiTextBlockReward = Helper.FindInChildren<UITextBlock>(this.gameObject, "TextBlock: Commodity");
        this.uiImageReward = Helper.FindInChildren<UIImage>(this.gameObject, "Image: Commodity");
        // The collect effect root is looked up under this object's parent, so it stays unset for a
        // dialog without a parent. CollectQuestRewardAsyncI moves it to the reward icon.
        if (this.gameObject.transform.parent != null)
            this.collectEffectRoot = Helper.FindInChildren(this.gameObject.transform.parent.gameObject, "CollectEffectRoot");

        // Each side's viewer sits under that side's character grid, which was found above.
        for (int q = 0; q < 2; q++)
        {
            this.characterViewer[q] = Helper.FindInChildren<CharacterViewer>(this.uiCharacter[q], "CharacterViewer");
        }

        // Cache components of the input grid
        if (this.uiGridInput != null)
        {
            // The prompt and button text are only looked up when the input grid exists;
            // InvokeDialogInput checks both for null before writing to them.
            this.uiTextInputPrompt = Helper.FindInChildren<UISystemText>(this.uiGridInput, "SystemText");
            this.uiTextInputButton = Helper.FindInChildren<UITextBlock>(this.uiGridInput, "TextBlock");
        }

        // Camera for the character models. DismissDialogI turns it off, and Update turns it on
        // when a skin is queued.
        this.uiOnboardingCharsCamera = Helper.FindInChildren<UnityEngine.Camera>(this.gameObject, "OnboardingCharsCamera");
        // Neither side has a reveal pending after binding.
        this.visibilityDelay[0] = 0;
        this.visibilityDelay[1] = 0;
        this.bound = true;
    }

    /// <summary>Event Handler for awaken</summary>
    public void Awake()
    {
    }

    private void AddButtonHandlers()
    {
        // Hooks up all seven buttons. Each Invoke method calls this, so the dialog starts
        // answering taps once it has been shown.
        this.buttonInputAction.InstallEventHandlers();
        this.buttonInputText.InstallEventHandlers();
        this.buttonDialog[0].InstallEventHandlers();
        this.buttonDialog[1].InstallEventHandlers();
        this.buttonFullScreen.InstallEventHandlers();
        this.buttonYes.InstallEventHandlers();
        this.buttonNo.InstallEventHandlers();
    }

    private void RemoveButtonHandlers()
    {
        // Only the static DismissDialog unhooks the buttons; DismissDialogI leaves them hooked.
        this.buttonInputAction.RemoveEventHandlers();
        this.buttonInputText.RemoveEventHandlers();
        this.buttonDialog[0].RemoveEventHandlers();
        this.buttonDialog[1].RemoveEventHandlers();
        this.buttonFullScreen.RemoveEventHandlers();
        this.buttonYes.RemoveEventHandlers();
        this.buttonNo.RemoveEventHandlers();
    }

    private void SetVisibility(int tutorialCharacter, bool visible)
    {
        // Takes a side index of 0 or 1.
        characterViewer[tutorialCharacter].SetVisibility(visible);
    }

    // C# doesn't provide static virtual abstract, so the mode is static with virtual accessors
    private static GMode gMode = GMode.None;

    /// <summary>Gets the dialog mode.</summary>
    /// <returns>The dialog mode.</returns>
    public virtual GMode GetGMode()
    {
        // Reads the static mode field, so every instance and IsActiveCheap see the same state.
        return gMode;
    }

    /// <summary>Sets the dialog mode.</summary>
    /// <param name="g">The new dialog mode.</param>
    public virtual void SetGModeV(GMode g)
    {
        // Stores the mode only. SetGMode is the path that also starts the timeline range and loads
        // the timer.
        gMode = g;
    }

    /// <summary>Sets the dialog mode.</summary>
    /// <param name="mode">The mode.</param>
    protected void SetGMode(GMode mode)
    {
        // Side 1 uses the side 0 range names with Enemy in front, so scrollon becomes
        // Enemyscrollon.
        string ss = (tutorialCharacter == 1) ? "Enemy" : string.Empty;

        switch (mode)
        {
            case GMode.None:
                // A zero timer stops Update's countdown, so None never moves on by itself.
                gModeTimer = 0.0f;
                break;

            case GMode.scrollOnDelay:
                // The scroll-on range is frozen at its start with a time scale of zero and the
                // character is hidden, so nothing moves until Update ends the delay and switches
                // to scrollOn. OpenTutorialDialog_Character overwrites this one-second default
                // with its own delay.
                gModeTimer = 1.0f;      //scroll delay
                timelineController.PlayRange(ss + "scrollon", true);
                timelineController.GetTimeModifierComponent().TimeScale = 0;
                if (tutorialCharacter == 0)
                {
                    // Workaround for the timeline coming to life late at the start
                    timelineController.Time = 0;
                }

                SetVisibility(tutorialCharacter, false);
                visibilityDelay[tutorialCharacter] = 0;
                break;

            case GMode.scrollOn:
                // Plays the same range at normal speed. visibilityDelay of 1 makes Update show the
                // character on the next frame rather than this one.
                timelineController.gameObject.SetActive(true);
                timelineController.PlayRange(ss + "scrollon", true);
                timelineController.GetTimeModifierComponent().TimeScale = 1.0f;
                visibilityDelay[tutorialCharacter] = 1;
                // Passes true for side 0 and false for side 1.
                characterViewer[tutorialCharacter].SetTutorialTrigger(tutorialCharacter == 0);
                // Posts the character-appear event through Fabric's EventManager each time a
                // character scrolls on.
                Fabric.EventManager.Instance.PostEvent("Hud/Tutorial_CharacterAppear");

                gModeTimer = 1.0f;      //scroll time
                break;

            case GMode.scrollOff:
                // scrollOff and the bubble modes only play their range and load the timer; Update
                // does the follow-up work when each timer ends. onScreen and waitMainMenu have no
                // case, so the timer keeps whatever value it had.
                timelineController.PlayRange(ss + "scrolloff", false);
                // The viewer gets its exit trigger while the scroll-off range plays.
                characterViewer[tutorialCharacter].SetExitTutorialTrigger();
                gModeTimer = 1.0f;      //scroll time
                break;

            case GMode.bubbleOn:
                // Each bubble swap takes 0.3 seconds, so moving to the next line takes 0.6
                // seconds: bubbleOff, the text change, then bubbleOn.
                timelineController.PlayRange(ss + "bubbleon", false);
                gModeTimer = 0.3f;      //scroll time
                break;

            case GMode.bubbleOff:
                timelineController.PlayRange(ss + "bubbleoff", false);
                gModeTimer = 0.3f;      //scroll time
                break;
        }

        // The mode is written after the switch, so the cases above still see the previous mode
        // through GetGMode.
        this.SetGModeV(mode);
    }

    /// <summary>Query if this object is in an active state.</summary>
    /// <returns>true if active, false if not.</returns>
    public virtual bool IsActiveV()
    {
        // Active means any mode other than None, including waiting for the main menu, the delay
        // and scroll-off.
        return IsActiveCheap();
    }

    /// <summary>Query if this object is active cheap.</summary>
    /// <returns>true if 'TutorialDialog' is Active cheap, false if not.</returns>
    public static bool IsActiveCheap()
    {
        // Static, so callers can test for an open dialog without finding the object first.
        return gMode != GMode.None;
    }

    private void SetCharacter(string msg)
    {
        // Keys that start with TUTORIALDIALOG_Enemy_ speak from side 1; any other key uses side 0.
        SetCharacter(msg.StartsWith("TUTORIALDIALOG_Enemy_") ? 1 : 0);
    }

    private void SetCharacter(int characterIndex)
    {
        this.tutorialCharacter = characterIndex;
        // 1 ^ index gives the other side, 0 to 1 and 1 to 0, so exactly one character grid is
        // visible. Only 0 and 1 are valid indices.
        uiCharacter[tutorialCharacter].Visibility = UIElement.VisibilityType.Visible;
        uiCharacter[1 ^ tutorialCharacter].Visibility = UIElement.VisibilityType.Hidden;
    }

    private static bool ExtractToken(ref string text, string tokenPrefix, ref string tokenData)
    {
        // Finds the first tokenPrefix, takes the text up to the next '>' as tokenData, and removes
        // the whole token from text. For example, "Hi<SKIN:1>there" with prefix "<SKIN:" gives s=2
        // and e=9. The data is then 1 character from index 8, which is "1", and removing 8
        // characters from index 2 leaves "Hithere". Without the prefix or a closing '>', text and
        // tokenData are unchanged and the method returns false.
        int s = text.IndexOf(tokenPrefix);
        if (s >= 0)
        {
            int e = text.IndexOf('>', s + 1);
            while (e >= 0)
            {
                tokenData = text.Substring(s + tokenPrefix.Length, e - tokenPrefix.Length - s);
                text = text.Remove(s, e + 1 - s);
                return true;
            }
        }
        return false;
    }

    private static bool ExtractToken(ref string text, string tokenPrefix, ref int tokenValue)
    {
        // A token that is present but not a whole number is still removed from text. int.TryParse
        // then sets tokenValue to 0 through its out parameter, and false is returned. A missing
        // token leaves tokenValue untouched.
        string ts = string.Empty;
        if (TutorialDialog.ExtractToken(ref text, tokenPrefix, ref ts))
        {
            if (int.TryParse(ts, out tokenValue))
            {
                return true;
            }
        }
        return false;
    }

    private IEnumerator ShowCharacterConversation_Async(string[] conversation, System.Action onFinish, int startSide = 1, float initialDelay = 0.5f, string yesMsg = null, string noMsg = null)
    {
        // A null or empty conversation does nothing at all, not even calling onFinish.
        if (conversation != null && conversation.Length > 0)
        {
            // The tutorial arrow is hidden for the whole conversation and shown again after the
            // last line.
            UITutorialArrow.visibility = UIElement.VisibilityType.Hidden;

            // Pre-parse the conversation in case of any embedded format localisations that can cause presentation problems
            List<KeyValuePair<string, int>> conversationScript = new List<KeyValuePair<string, int>>();
            // The speaking side is worked out for every line before any line is shown.
            int skinIndex = startSide;
            string skinID = null;
            foreach (string conversationItem in conversation)
            {
                if (conversationItem.Length > 0)
                {
                    // Each item goes through TextManager.Msg. A <SKIN:n> token in the result then
                    // fixes that line's side instead of the alternation.
                    string localisedText = TextManager.Msg(conversationItem);
                    ExtractToken(ref localisedText, "<SKIN:", ref skinIndex);
                    conversationScript.Add(new KeyValuePair<string,int>(localisedText, skinIndex));
                }
                // Ping-pong the character-skin index
                skinIndex = skinIndex > 0 ? 0 : 1;
            }

            // Now run it as a conversation
            bool responseComplete = false;
            for (int index = 0; index < conversationScript.Count; index++) 
            {
                // Only the last line gets the yes and no captions, so a choice can appear only at
                // the end of a conversation.
                bool lastDialog = (index == conversationScript.Count - 1);
                KeyValuePair<string, int> kvPair = conversationScript[index];

                // Open
                string line = kvPair.Key;
                // skinID is declared outside the loop, so a <SKINID:...> token carries over to
                // later lines until another one replaces it.
                ExtractToken(ref line, "<SKINID:", ref skinID);

                responseComplete = false;
                // Each line opens as its own dialog. The completion callback fires on the tap on
                // that line's final bubble, after which the loop closes the dialog.
                OpenTutorialDialog_Character(line, kvPair.Value, skinID, () => { responseComplete = true; },
                                             true, initialDelay, 
                                             lastDialog ? yesMsg : null, lastDialog ? noMsg : null
                                             );
                // The wait also ends if something else sets the mode to None, so a forced close
                // lets the loop move on instead of waiting forever.
                while (!responseComplete && IsActiveV() == true)
                {
                    yield return null;
                }

                // Close
                responseComplete = false;
                // Waits for the scroll-off to finish; CloseTutorialDialogV calls back at once if
                // the dialog is already inactive.
                CloseTutorialDialogV(() => { responseComplete = true; });
                while (!responseComplete && IsActiveV() == true)
                {
                    yield return null;
                }

                // After the first line the delay becomes -1, which OpenTutorialDialog_Character
                // turns into 0.5 seconds. Only the first line uses the caller's delay, such as
                // 0.01 from IsPierAllowed.
                initialDelay = -1.0f;
            }

            UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
            if (onFinish != null)
            {
                // onFinish runs after the last line has scrolled off and the arrow is visible
                // again.
                onFinish();
            }
        }
    }

    /// <summary>Starts a coroutine.</summary>
    /// <param name="e">The Enumerator to process.</param>
    public virtual void StartCoroutine(IEnumerator e)
    {
        // Coroutines started through this method run on the MenuController instance rather than on
        // this component, so their life is tied to that object. this.StartCoroutine calls in this
        // class resolve here.
        MonoSingleton<MenuController>.Instance.StartCoroutine(e);
    }

    /// <summary>Open tutorial conversation.</summary>
    /// <param name="conversation">The conversation.</param>
    /// <param name="onFinish">(Optional) The on finish.</param>
    /// <param name="initialDelay">(Optional) The initial delay.</param>
    /// <param name="yesMsg">(Optional) Message describing the yes.</param>
    /// <param name="noMsg">(Optional) Message describing the no.</param>
    /// <param name="yesAction">(Optional) The yes action.</param>
    /// <param name="noAction">(Optional) The no action.</param>
    public static void OpenTutorialConversation(string conversation, System.Action onFinish = null, float initialDelay = 0.5f, string yesMsg = null, string noMsg = null, System.Action yesAction = null, System.Action noAction = null)
    {
        // Does nothing when no object named UIRoot:TutorialDialog can be found.
        TutorialDialog tutorialDialog = TutorialDialog.FindDialogObject("UIRoot:TutorialDialog");
        if (tutorialDialog != null)
        {
            tutorialDialog.OpenTutorialConversationI(conversation, onFinish, initialDelay, yesMsg, noMsg, yesAction, noAction);
        }
    }

    /// <summary>Open tutorial conversation i.</summary>
    /// <param name="conversation">The conversation.</param>
    /// <param name="onFinish">(Optional) The on finish.</param>
    /// <param name="initialDelay">(Optional) The initial delay.</param>
    /// <param name="yesMsg">(Optional) Message describing the yes.</param>
    /// <param name="noMsg">(Optional) Message describing the no.</param>
    /// <param name="yesAction">(Optional) The yes action.</param>
    /// <param name="noAction">(Optional) The no action.</param>
    public void OpenTutorialConversationI(string conversation, System.Action onFinish = null, float initialDelay = 0.5f, string yesMsg = null, string noMsg = null, System.Action yesAction = null, System.Action noAction = null)
    {
        // An onboarding variant is tried first: key K with OnBoardingSet 2 gives K_2, and the
        // plain key is used when no such message exists. The analytics point records the variant
        // ID in either case.
        string conversationElementID = conversation + "_" + MonoSingletonAuto<TutorialEventManager>.Instance.OnBoardingSet.ToString();
        MonoSingletonAuto<AnalyticsDataManager>.Instance.SetGamePoint(conversationElementID, string.Empty, 0, 0, string.Empty);

        string[] messageSet = null;
        if (TextManager.GetHasMessage(conversationElementID))
        {
            // Splitting on <SWAP> keeps empty parts. The coroutine skips them, but they still flip
            // the speaking side.
            messageSet = TextManager.Msg(conversationElementID).Split(new string[] { "<SWAP>" }, StringSplitOptions.None);
        }
        else
        {
            messageSet = TextManager.Msg(conversation).Split(new string[] { "<SWAP>" }, StringSplitOptions.None);
        }
        // Stored on this instance for the yes and no buttons, so a later conversation replaces
        // them.
        this.onYes = yesAction;
        this.onNo = noAction;
        // Conversations opened here start on side 0.
        this.StartCoroutine(ShowCharacterConversation_Async(messageSet, onFinish, 0, initialDelay, yesMsg, noMsg));
        // Runs right after the coroutine starts, before its first line is shown.
        SetDefaultDialogLayers();
    }


    /// <summary>Shows the character conversation.</summary>
    /// <param name="conversation">  The conversation.</param>
    /// <param name="onFinish">      The on finish.</param>
    public static void ShowCharacterConversation(string[] conversation, System.Action onFinish)
    {
        TutorialDialog tutorialDialog = TutorialDialog.FindDialogObject("UIRoot:TutorialDialog");
        if (tutorialDialog != null)
        {
            // Starts on side 1 with the default half-second delay and no yes/no choice.
            tutorialDialog.StartCoroutine(tutorialDialog.ShowCharacterConversation_Async(conversation, onFinish, 1));
        }
        // Runs even when no dialog was found; it searches again and does nothing in that case.
        SetDefaultDialogLayers();
    }

    /// <summary>Opens tutorial message.</summary>
    /// <param name="msg">The message.</param>
    /// <param name="characterSkinIndex">Index of the speaking character.</param>
    /// <param name="skinID">The skin identifier.</param>
    /// <param name="completeAction">The action to run when the player continues.</param>
    public void OpenTutorialDialog_Character(string msg, int characterSkinIndex, string skinID, System.Action completeAction, bool scrollOn = true, float delay = -1.0f, string yesMsg = null, string noMsg = null)
    {
        // -1 stands for the default of 0.5 seconds. Any other value, zero included, is used as
        // given.
        if (delay == -1.0f)
        {
            delay = 0.5f;
        }

        // The side is set first, because the Invoke methods below write the message block and
        // activate the grid for tutorialCharacter.
        SetCharacter(characterSkinIndex);
        if (scrollOn == true)
        {
            // When scrolling on, the previous root is deactivated and the back handler popped
            // before the Invoke below pushes it again. The bubble-only path keeps the dialog open.
            DismissDialogI();
        }

        // A choice needs both captions; with either one missing, the line opens as a plain dialog.
        if (string.IsNullOrEmpty(yesMsg) || string.IsNullOrEmpty(noMsg))
        {
            InvokeDialog(TextManager.TokenisedMsg(msg));
        }
        else
        {
            this.InvokeDialogSelection(TextManager.TokenisedMsg(msg), yesMsg, noMsg);
        }
        // Set after the Invoke, because the Invoke methods reset createCharacter to the default
        // onboarding skin.
        if (!string.IsNullOrEmpty(skinID))
        {
            this.createCharacter = skinID;
        }
        nextMode = UITutorialArrowHelpers.TutorialType.Undefined;
        // Replaces any earlier completion callback.
        onComplete = completeAction;

        if (scrollOn == true)
        {
            // With a delay of 0.5, scrollOnDelay lasts 0.5 s and scrollOn 1 s before onScreen, so
            // taps are accepted 1.5 s after opening. A delay of zero or less scrolls on at once.
            // Setting gModeTimer after SetGMode overrides its one-second default.
            if (delay > 0.0f)
            {
                this.SetGMode(GMode.scrollOnDelay);
                this.gModeTimer = delay;
            }
            else
            {
                this.SetGMode(GMode.scrollOn);
            }
        }
        else
        {
            // Without scrolling, only the bubble animates on, which takes 0.3 s.
            SetGMode(GMode.bubbleOn);
        }
    }

    /// <summary>Opens tutorial message.</summary>
    /// <param name="msg"></param>
    public static void OpenTutorialDialogInput(string msg, System.Action complete)
    {
        // Same variant lookup as conversations: the key plus _ plus the onboarding set, falling
        // back to the plain key.
        string elementID = msg + "_" + MonoSingletonAuto<TutorialEventManager>.Instance.OnBoardingSet.ToString();
        MonoSingletonAuto<AnalyticsDataManager>.Instance.SetGamePoint(elementID, string.Empty, 0, 0, string.Empty);
        // The analytics point is recorded with the variant ID before the fallback is applied.
        if (TextManager.GetHasMessage(elementID) == false)
        {
            elementID = msg;
        }

        TutorialDialog tutorialDialog = TutorialDialog.FindDialogObject("UIRoot:TutorialDialog");
        if (tutorialDialog != null)
        {
            // The side comes from the resolved element ID's prefix and must be set before
            // InvokeDialogInput writes the message.
            tutorialDialog.SetCharacter(elementID);
            tutorialDialog.DismissDialogI();
            // The prompt and action captions use the base key, not the onboarding variant.
            tutorialDialog.InvokeDialogInput(TextManager.TokenisedMsg(elementID), 
                                             TextManager.TokenisedMsg(msg + "_NamePrompt"), TextManager.TokenisedMsg(msg + "_Action"));
            // onComplete is cleared, so taps on the last line only reveal the input box through
            // onLastLine. The caller's action runs from the input action button instead.
            tutorialDialog.onUIInput = complete;
            tutorialDialog.onComplete = null;
            // Starts with SetGMode's one-second delay, then the usual scroll-on.
            tutorialDialog.SetGMode(GMode.scrollOnDelay);
        }
    }

    /// <summary>Overrides the Close action</summary>
    public virtual void CloseTutorialDialogV(System.Action closedAction = null)
    {
        // Acts on the dialog found by name, not necessarily this instance. While the mode is not
        // None, it starts the one-second scroll-off and parks closedAction for Update. A second
        // call before that ends replaces the parked callback and restarts the timer. Otherwise the
        // callback runs at once.
        TutorialDialog dlg = TutorialDialog.FindDialogObject("UIRoot:TutorialDialog");
        if (dlg != null && dlg.GetGMode() != GMode.None)
        {
        dlg.SetGMode(GMode.scrollOff);
        dlg.onScrollOff = closedAction;
        }
        else
        {
            if (closedAction != null)
            {
                closedAction();
            }
        }
    }

    /// <summary>Cause the tutorial dialog to close.</summary>
    /// <param name="closedAction">(Optional) The closed action.</param>
    public static void CloseTutorialDialog(System.Action closedAction = null)
    {
        // Static counterpart of CloseTutorialDialogV with the same rules about parking or running
        // closedAction.
        TutorialDialog dlg = TutorialDialog.FindDialogObject("UIRoot:TutorialDialog");
        if (dlg != null && dlg.GetGMode() != GMode.None)
        {
            dlg.SetGMode(GMode.scrollOff);
            dlg.onScrollOff = closedAction;
        }
        else
        {
            if (closedAction != null)
            {
                closedAction();
            }
        }
    }

    /// <summary>Cause the tutorial dialog to close.</summary>
    public static void ForceCloseTutorialDialog()
    {
        // Skips the scroll-off animation: the root is hidden and the mode set to None at once. No
        // onScrollOff callback runs, and a waiting conversation loop moves on.
        TutorialDialog dlg = TutorialDialog.FindDialogObject("UIRoot:TutorialDialog");
        if (dlg != null)
        {
            dlg.DismissDialogI();
            dlg.SetGMode(GMode.None);
        }
    }

    /// <summary>Set the layer of the Fader picture to a lower value.</summary>
    /// <remarks>Useful for boot camp mission as the tutorial dialog can turn off the backing bluescreen.</remarks>
    public static void SetDefaultDialogLayers()
    {
        TutorialDialog tutorialDialog = TutorialDialog.FindDialogObject("UIRoot:TutorialDialog");
        if (tutorialDialog != null)
        {
            // Finds the dialog again by name each time and does nothing when none exists.
            Helper.SetLayer(tutorialDialog.uiGridFader.gameObject, 13);
        }
    }

    /// <summary>Invoke a dialog box with the specified message.</summary>
    /// <param name="message">Message text to invoke.</param>
    public void InvokeDialog(string message)
    {
        // Shows the first line of message as a plain bubble and resets the selection, input and
        // reward state. The scroll animation is started afterwards by the caller through SetGMode.
        this.uiDialogRoot.Modal = true;
        this.ParseMessage(message);
        if (this.uiButtonGrid != null)
        {
            this.uiButtonGrid.Visibility = UIElement.VisibilityType.Hidden;
        }
        this.selectionDialog = false;
        this.rewardID = null;
        // Collapsed here; ExtractReward below shows the reward grid again if the first line
        // carries a reward.
        this.uiGridReward.Visibility = UIElement.VisibilityType.Collapsed;
        if (this.uiTextBlockMessage[tutorialCharacter] != null)
        {
            // The first line has its reward and skin-colour tokens removed by ExtractReward, which
            // also sets rewardID.
            this.uiTextBlockMessage[tutorialCharacter].Text = (chatMessagePrefix + this.ExtractReward(this.dialogMsgs[0]));
        }
        if (this.uiGridInput != null)
        {
            this.uiGridInput.Visibility = UIElement.VisibilityType.Hidden;
        }
        if (this.uiGridYesNo != null)
        {
            this.uiGridYesNo.Visibility = UIElement.VisibilityType.Collapsed;
        }
        if (this.uiGridBubble != null)
        {
            // The bubble uses the virtual default layer here, whereas InvokeDialogSelection fixes
            // it at 22 and EnableSelection at 13.
            Helper.SetLayer(this.uiGridBubble.gameObject, GetDefaultLayer());
            this.uiGridBubble.ZIndex = 10;
        }
        this.onLastLine = null;
        // Taps are re-enabled, since a previous selection dialog may have disabled them.
        buttonDialog[0].GetUIButton().Disabled = false;
        buttonDialog[1].GetUIButton().Disabled = false;
        buttonFullScreen.GetUIButton().Disabled = false;
        AddButtonHandlers();

        ShowDialogWithoutFader(true);
        this.uiDialogRoot.ForceUpdate();
        // The root's z index is raised to the dialog constant on every show.
        this.uiDialogRoot.ZIndex = tutorialZIndex;
        this.uiDialogRoot.Invalidate(UIElement.InvalidateFlags.Render);
        this.uiBorderFader.Visibility = UIElement.VisibilityType.Visible;
        // Both viewers drop their skin and the default onboarding skin is queued.
        // OpenTutorialDialog_Character may replace it right afterwards with a line's skin ID.
        characterViewer[0].ReleaseSkin();
        characterViewer[1].ReleaseSkin();
        createCharacter = MetaConstsManager.metaConsts.onboardingDefaultSkins[0];
        characterCol = "skinColourNONE";


        // The timeline and the speaking side's grid are activated so that the ranges started next
        // by SetGMode can play.
        this.timelineController.gameObject.SetActive(true);
        this.uiCharacter[tutorialCharacter].gameObject.SetActive(true);
        // Every Invoke pushes the back handler, and DismissDialogI pops it.
        PushBackButtonDelegate(OnAndroidBackButton);
    }

    /// <summary>Invoke a dialog box with the specified message.</summary>
    /// <param name="message">Message text to invoke.</param>
    public void InvokeDialogSelection(string message, string yesMsg, string noMsg)
    {
        this.uiDialogRoot.Modal = true;
        this.ParseMessage(message);
        if (this.uiTextBlockMessage[tutorialCharacter] != null)
        {
            // Unlike InvokeDialog, the first line is shown without passing through ExtractReward.
            this.uiTextBlockMessage[tutorialCharacter].Text = (chatMessagePrefix + this.dialogMsgs[0]);
        }
        if (this.uiGridInput != null)
        {
            this.uiGridInput.Visibility = UIElement.VisibilityType.Hidden;
        }
        // A one-line choice shows the yes/no buttons at once and disables the tap-to-advance
        // buttons, so only yes or no can move on. Longer messages keep the buttons collapsed until
        // the bubble swap onto the last line calls EnableSelection.
        bool asSimpleSelection = (this.dialogMsgs.Length == 1);

        this.selectionDialog = true;
        if (this.uiButtonGrid != null)
        {
            this.uiButtonGrid.Visibility = UIElement.VisibilityType.Hidden;
        }
        this.uiGridReward.Visibility = UIElement.VisibilityType.Collapsed;
        if (this.uiGridYesNo != null)
        {
            this.uiGridYesNo.Visibility = (asSimpleSelection == true) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed;
        }
        if (this.uiGridBubble != null)
        {
            Helper.SetLayer(this.uiGridBubble.gameObject, 22);
            this.uiGridBubble.ZIndex = 0;
        }

        if (this.buttonYes.GetUIButton() != null)
        {
            this.buttonYes.GetUIButton().Visibility = UIElement.VisibilityType.Visible;
            // The captions are message keys, resolved through TextManager.
            this.uiTextYesButton.Text = TextManager.Msg(yesMsg);
        }
        if (this.buttonNo.GetUIButton() != null)
        {
            this.buttonNo.GetUIButton().Visibility = UIElement.VisibilityType.Visible;
            this.uiTextNoButton.Text = TextManager.Msg(noMsg);
        }
        this.yesNoEnabled = true;

        buttonDialog[0].GetUIButton().Disabled = asSimpleSelection;
        buttonDialog[1].GetUIButton().Disabled = asSimpleSelection;
        buttonFullScreen.GetUIButton().Disabled = asSimpleSelection;

        this.onLastLine = null;

        AddButtonHandlers();

        ShowDialogWithoutFader(true);
        this.uiDialogRoot.ForceUpdate();
        this.uiDialogRoot.ZIndex = tutorialZIndex;
        this.uiDialogRoot.Invalidate(UIElement.InvalidateFlags.Render);
        this.uiBorderFader.Visibility = UIElement.VisibilityType.Visible;
        characterViewer[0].ReleaseSkin();
        characterViewer[1].ReleaseSkin();
        createCharacter = MetaConstsManager.metaConsts.onboardingDefaultSkins[0];
        characterCol = "skinColourNONE";


        this.timelineController.gameObject.SetActive(true);
        this.uiCharacter[tutorialCharacter].gameObject.SetActive(true);

        // ParseMessage has just reset dialogMsgIndex to 0, so this holds only for a one-line
        // message.
        if (this.dialogMsgIndex >= this.dialogMsgs.Count() - 1)
        {
            // Betting on the player to manually progress as there is no Skip button
            // For single line all conversations, expose options immediately
            EnableSelection();
        }

        PushBackButtonDelegate(OnAndroidBackButton);
    }

    /// <summary>Extracts the reward token.</summary>
    /// <param name="msg">     The message.</param>
    /// <returns>The message withe the reward token stripped out.</returns>
    /// <remarks>
    /// The reward is tracked in "rewardID" and is a token that references a particular quest completion reward.
    /// </remarks>
    public string ExtractReward(string msg)
    {
        // rewardID is only written when the token is present, so a line without a reward token
        // keeps the previous value. InvokeDialog clears it before the first line.
        TutorialDialog.ExtractToken(ref msg, "<REWARD:", ref this.rewardID);

        string skinCol = null;
        TutorialDialog.ExtractToken(ref msg, "<SKINCOL:", ref skinCol);
        // A skin-colour token stands in as the reward ID only when no reward token was found.
        if (string.IsNullOrEmpty(this.rewardID) && !string.IsNullOrEmpty(skinCol))
        {
            this.rewardID = skinCol;
        }

        // Detect expired rewards
        if (!string.IsNullOrEmpty(this.rewardID) && MonoSingletonAuto<QuestManager>.Instance.QuestCollected(this.rewardID))
        {
            // Rewards that the quest manager reports as already collected are dropped, so they are
            // neither shown nor collected again.
            this.rewardID = null;
        }

        // The reward grid is collapsed when there is no reward and hidden when the reward data is
        // missing.
        if (string.IsNullOrEmpty(this.rewardID))
        {
            // Hide missed rewards
            uiGridReward.Visibility = UIElement.VisibilityType.Collapsed;
        }
        else
        {
            string[] output = MonoSingletonAuto<QuestManager>.Instance.GetReward(this.rewardID);
            if (output == null || output.Length == 0 || string.IsNullOrEmpty(output[0]))
            {
                // Load data missing, gracefully exit
                uiGridReward.Visibility = UIElement.VisibilityType.Hidden;
            }
            else
            {
                uiGridReward.Visibility = UIElement.VisibilityType.Visible;

                // The first reward entry is split on ':' into a sprite name and text, so "a:b"
                // shows b with sprite a. With fewer than two parts, the grid is shown with its
                // previous contents.
                string[] rewardsT = output[0].Split(new char[] { ':' });
                if (rewardsT.Length >= 2)
                {
                    this.uiTextBlockReward.Text = rewardsT[1];
                    this.uiImageReward.AtlasSprite = rewardsT[0];
                }
            }
        }

        // Returns the line with both tokens removed.
        return msg;
    }

    /// <summary>Enable the YesNo selection options.</summary>
    public void EnableSelection()
    {
        // Switches the open dialog to answers only: the yes/no grid shows and every tap-to-advance
        // button is disabled, so the last line cannot complete or close through OnClickDialog.
        if (this.uiGridInput != null)
        {
            this.uiGridInput.Visibility = UIElement.VisibilityType.Hidden;
        }
        if (this.uiGridYesNo != null)
        {
            this.uiGridYesNo.Visibility = UIElement.VisibilityType.Visible;
        }

        this.yesNoEnabled = true;
        buttonDialog[0].GetUIButton().Disabled = true;
        buttonDialog[1].GetUIButton().Disabled = true;
        buttonFullScreen.GetUIButton().Disabled = true;
        if (this.uiGridBubble != null)
        {
            // While the choice is open, the bubble moves to layer 13 with z index 10.
            Helper.SetLayer(this.uiGridBubble.gameObject, 13);
            this.uiGridBubble.ZIndex = 10;
        }
        // Clearing onLastLine keeps the input box from being shown during a choice.
        this.onLastLine = null;
    }

    /// <summary>Invoke a dialog box to get information from the user</summary>
    /// <param name="message">Message text to invoke</param>
    /// <param name="prompt">Prompt text to display (above OSK)</param>
    /// <param name="buttonText">Button text to display (above OSK)</param>
    public void InvokeDialogInput(string message, string prompt, string buttonText)
    {
        // Sets up a dialog whose last line reveals a name entry box. The box starts hidden, and
        // ShowUIInput is wired to onLastLine below.
        this.uiDialogRoot.Modal = true;
        if (this.uiButtonGrid != null)
        {
            this.uiButtonGrid.Visibility = UIElement.VisibilityType.Hidden;
        }
        AddButtonHandlers();
        this.ParseMessage(message);
        this.selectionDialog = false;
        this.uiGridReward.Visibility = UIElement.VisibilityType.Collapsed;
        if (this.uiTextBlockMessage[tutorialCharacter] != null)
        {
            this.uiTextBlockMessage[tutorialCharacter].Text = (chatMessagePrefix + this.ExtractReward(this.dialogMsgs[0]));
        }
        if (this.uiGridInput != null)
        {
            this.uiGridInput.Visibility = UIElement.VisibilityType.Hidden;
        }
        if (this.uiTextInputPrompt != null)
        {
            this.uiTextInputPrompt.Text = prompt;
        }
        if (this.uiTextInputButton != null)
        {
            this.uiTextInputButton.Text = buttonText;
        }
        if (this.uiGridYesNo != null)
        {
            this.uiGridYesNo.Visibility = UIElement.VisibilityType.Collapsed;
        }
        if (this.buttonYes.GetUIButton() != null)
        {
            // The yes and no buttons themselves are hidden, not just their grid;
            // InvokeDialogSelection makes them visible again.
            this.buttonYes.GetUIButton().Visibility = UIElement.VisibilityType.Hidden;
        }
        if (this.buttonNo.GetUIButton() != null)
        {
            this.buttonNo.GetUIButton().Visibility = UIElement.VisibilityType.Hidden;
        }
        buttonDialog[0].GetUIButton().Disabled = false;
        buttonDialog[1].GetUIButton().Disabled = false;
        buttonFullScreen.GetUIButton().Disabled = false;

        this.inputTextPrompt = prompt;
        // ShowUIInput runs from OnClickDialog once the last line is reached.
        this.onLastLine = this.ShowUIInput;

        ShowDialogWithoutFader(true);
        this.uiDialogRoot.ForceUpdate();
        this.uiDialogRoot.ZIndex = tutorialZIndex;
        this.uiDialogRoot.Invalidate(UIElement.InvalidateFlags.Render);
        this.uiBorderFader.Visibility = UIElement.VisibilityType.Visible;
        characterViewer[0].ReleaseSkin();
        characterViewer[1].ReleaseSkin();
        createCharacter = MetaConstsManager.metaConsts.onboardingDefaultSkins[0];
        characterCol = "skinColourNONE";

        this.timelineController.gameObject.SetActive(true);
        // Always activates the side 0 grid, whatever tutorialCharacter is.
        this.uiCharacter[0].gameObject.SetActive(true);
        PushBackButtonDelegate(OnAndroidBackButton);
    }

    /// <summary>Shows the user input grid.</summary>
    public void ShowUIInput()
    {
        if (this.uiGridInput != null)
        {
            // Resets the bottom margin that Update's scroll-off animation pushes down.
            this.uiGridInput.Margin.bottom = 0;
            this.uiGridInput.Visibility = UIElement.VisibilityType.Visible;
        }
        UISystemText uiSet = this.buttonInputText.GetUISystemText();
        // Shows the typed name, or the prompt while nothing has been typed.
        uiSet.Text = this.GetUIInputText();
        uiSet.HorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
        uiSet.FontColour = this.textColourDefault;

        // Points the tutorial arrow at the text button, above it.
        UITutorialArrow.Track(this.buttonInputText.GetUIButton(), UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative, 10, "UIBluescreen");
    }

    private void ParseMessage(string message)
    {
        // Extract messages from string
        string[] delimiterSet = new string[] { "<cr>", "<CR>" };
        // Splits on <cr> or <CR> and drops empty pieces, then strips one leading newline from
        // pieces longer than one character. For example, "Hi<cr>\nThere<CR><cr>" gives ["Hi",
        // "There"].
        this.dialogMsgs = message.Split(delimiterSet, StringSplitOptions.RemoveEmptyEntries);
        for (int z = 0; z < this.dialogMsgs.Length; z++)
        {
            if (this.dialogMsgs[z].StartsWith("\n") && this.dialogMsgs[z].Length > 1)
            {
                this.dialogMsgs[z] = this.dialogMsgs[z].Substring(1);
            }
        }
        // Every new message starts from its first line.
        this.dialogMsgIndex = 0;
    }

    private void OnAndroidBackButton()
    {
        // Do we want to block or disable this functionality during a tutorial (or when we're not on the home menu)?
        bool playBlocking = false;

        if (playBlocking == true)
        {
            ModalQuitDialog.InvokeAsync();
        }
        else
        {
             // A stored onBack handler runs once and is then cleared. Without one, the back key
             // acts like a tap on the full-screen button and goes through OnClickDialog's mode
             // checks.
             if (onBack != null)
            {
                onBack();
                onBack = null;
            }
            else
            {
                OnClickDialog(buttonFullScreen.GetUIButton());
            }
        }
    }

    private void OnClickInputAction(UIControl uiControl)
    {
        // Closes the on-screen keyboard, then proceeds only when the trimmed name is not empty, so
        // whitespace-only input does nothing. The trimmed value is kept for the rename request.
        MonoSingletonAuto<OSKHelper>.Instance.Finish(true);
        inputText = inputText.Trim();
        if (inputText.Length > 0)
        {
            this.onUIInput();
        }
    }

    /// <summary>Progress through dialog/tutorial.</summary>
    protected void OnClickDialog(UIControl uiControl)
    {
        // Taps are ignored during any delay or animation; only None and onScreen accept them,
        // which also blocks double taps while a bubble is swapping.
        if (this.GetGMode() == GMode.None || this.GetGMode() == GMode.onScreen)
        {
            // A line that carried a reward is collected on the first tap. Clearing rewardID
            // straight away stops another tap from starting a second collection.
            if (string.IsNullOrEmpty(this.rewardID) == false)
            {
                UIHelper.ShowServerWaitDialog(-1.0f);
                this.StartCoroutine(this.CollectQuestRewardAsyncI(this.rewardID));
                this.rewardID = null;  // So it doesn't end up triggered again
            }
            // When not yet on the last line, the index advances and the end of bubbleOff in Update
            // shows the new line. On the last line, nextMode is applied if set and onComplete
            // runs.
            if (this.dialogMsgIndex < this.dialogMsgs.Length - 1)
            {
                this.dialogMsgIndex++;
                SetGMode(GMode.bubbleOff);
            }
            else
            {
                if (nextMode != UITutorialArrowHelpers.TutorialType.Undefined)
                {
                    UITutorialArrowHelpers.tutorialType = nextMode;
                    this.CloseTutorialDialogV();
                }
                if (this.onComplete != null)
                {
                    this.onComplete();
                }
            }
            // Checked after the increment, so onLastLine fires on the tap that moves onto the last
            // line and again on every tap while that line is shown. For a one-line message, the
            // first tap runs onComplete and then onLastLine. For three lines, ShowUIInput appears
            // on the second tap, while the last bubble is still swapping in.
            if (this.dialogMsgIndex == this.dialogMsgs.Length - 1)
            {
                if (this.onLastLine != null)
                {
                    this.onLastLine();
                }
            }
        }
    }

    private IEnumerator CollectQuestRewardAsyncI(string reward)
    {
        // Wait for the queued server requests to be cleared
        // The quest finish request can return a failure if user-state has not yet been sync'd with server
        while (MonoSingletonAuto<ServerDataManager>.ValidInstance() && MonoSingletonAuto<ServerDataManager>.Instance.RequestsInQueue() > 0)
        {
            yield return null;
        }

        RewardCardHelper rewardCardHelper = new RewardCardHelper();

        // A card snapshot is taken before the finish request, and GatherRewards is called after
        // the request returns.
        MonoSingletonAuto<ProfileManager>.Instance.SnapshotCards();

        bool responseComplete = false;
        bool responseError = false;
        // The callback only records the result; the coroutine polls for it every frame.
        MonoSingletonAuto<ProfileManager>.Instance.RequestQuestFinish(reward, delegate(bool errorOccurred)
        {
            responseComplete = true;
            responseError = errorOccurred;
        });

        while (responseComplete == false)
        {
            yield return null;
        }

        // The server wait dialog was opened by OnClickDialog and is dismissed on both paths.
        if (responseError == true)
        {
            UIHelper.DismissServerWaitDialog();
            ServerErrorHandler.ProcessServerError();
            yield break;
        }
        else
        {
            UIHelper.DismissServerWaitDialog();

            // Medal commodities are passed to GatherRewards as an extra filter.
            string[] additionalCardFilterIn = new string[] { "commodityMedalRed", "commodityMedalGreen", "commodityMedalBlue",
                                                             "commodityMedalYellow", "commodityMedalPurple" };
            List<MetaCard> rewardCards = rewardCardHelper.GatherRewards(additionalCardFilterIn);
            if (rewardCards != null && rewardCards.Count > 0)
            {
                string commodityType = string.Empty;
                int commodityValue = 0;
                // Only a single reward card of one of the listed commodity types gets the collect
                // effect. Several cards, or any other type, open the card reward dialog, which
                // checks card limits when it closes. A null or empty list shows nothing.
                if (rewardCards.Count == 1)
                {
                    if (rewardCards[0].FID == "commodityGem" || rewardCards[0].FID == "commodityGold" ||
                        rewardCards[0].FID == "commodityOil" || rewardCards[0].FID == "commodityElixir" || rewardCards[0].FID == "commodityXP" || 
                        rewardCards[0].FID == "commodityMedalRed" || rewardCards[0].FID == "commodityMedalGreen" || 
                        rewardCards[0].FID == "commodityMedalBlue" || rewardCards[0].FID == "commodityMedalYellow" || rewardCards[0].FID == "commodityMedalPurple")
                    {
                        commodityType = rewardCards[0].FID;
                        commodityValue = rewardCards[0].Value;
                    }
                }

                if (commodityType.Length > 0)
                {
                    // Special case to more dramatically collect commodity-rewards
                    Vector3 pos = this.uiImageReward.gameObject.transform.position;
                    // The effect starts from the reward icon's position, and its root is then
                    // moved to layer 22.
                    this.collectEffectRoot.transform.position = pos;
                    MenuMode_Helpers.PlayEffectCollect(commodityValue, commodityType, this.collectEffectRoot, true, null, Layers.User_EPSUI);
                    Helper.SetLayer(collectEffectRoot, 22);
                }
                else
                {
                    ModalCardRewardDialog.InvokeAsync_Generic(rewardCards, () => { MenuMode_Helpers.CheckCardLimits(); });
                }
            }

            yield break;
        }
    }

    private void OnClickInputText(UIControl uiControl)
    {
        // Nothing happens while the keyboard is already up.
        if (MonoSingletonAuto<OSKHelper>.Instance.GetIsActive() == false)
        {
            UISystemText uiSet = this.buttonInputText.GetUISystemText();
            uiSet.Text = this.inputText;
            uiSet.HorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
            uiSet.FontColour = this.textColourInMessage;
            // Display text updates live. Finalise and perform both commit the text, while reject
            // restores the display without changing inputText.
            OSKHelper.OSKDelegate onOSKDisplayText = delegate (string displayText)
            {
                this.OnOSKDisplayText(displayText);
            };
            OSKHelper.OSKDelegate onOSKFinalise = delegate (string finalText)
            {
                this.OnOSKFinalise(finalText);
            };
            OSKHelper.OSKDelegate onOSKReject = delegate (string finalText)
            {
                this.OnOSKReject(finalText);
            };
            OSKHelper.OSKDelegate onOSKPerform = delegate (string finalText)
            {
                this.OnOSKFinalise(finalText);
            };
            // The name and word length limits come from the meta constants.
            MonoSingletonAuto<OSKHelper>.Instance.BeginEdit(this.inputText, false, false, MetaConstsManager.metaConsts.playerMaxNameLength, MetaConstsManager.metaConsts.languageTextEntryMaxWordLength, onOSKDisplayText, onOSKFinalise, onOSKReject, onOSKPerform);
        }
    }
    
    private void OnClickYes(UIControl uiControl)
    {
        // The first yes tap clears yesNoEnabled, so repeated taps during scroll-off are ignored;
        // onYes then runs once the dialog has scrolled off. With no onYes set, the tap does
        // nothing.
        if (this.yesNoEnabled == true && this.onYes != null)
        {
            this.yesNoEnabled = false;
            CloseTutorialDialogV(this.onYes);
        }
    }

    private void OnClickNo(UIControl uiControl)
    {
        // Same guard as OnClickYes, running onNo after the scroll-off.
        if (this.yesNoEnabled == true && this.onNo != null)
        {
            this.yesNoEnabled = false;
            CloseTutorialDialogV(this.onNo);
        }
    }

    private string GetUIInputText()
    {
        // For example, an empty inputText shows the prompt, while "abc" shows "abc".
        return (this.inputText.Length > 0) ? this.inputText : this.inputTextPrompt;
    }

    private void OnOSKDisplayText(string displayText)
    {
        UISystemText uiSet = this.buttonInputText.GetUISystemText();
        uiSet.Text = displayText;
        // Right-aligns when the rendered text is wider than its parent and left-aligns otherwise.
        if (uiSet.RenderSize.width > uiSet.Parent.FinalRect.width)
        {
            uiSet.HorizontalAlignment = UIElement.HorizontalAlignmentType.Right;
        }
        else
        {
            uiSet.HorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
        }
    }

    private void OnOSKFinalise(string finalText)
    {
        // Only finalising changes inputText; live display and reject leave it as it was.
        this.inputText = finalText;
        UISystemText uiSet = this.buttonInputText.GetUISystemText();
        uiSet.Text = this.GetUIInputText();
        uiSet.HorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
        uiSet.FontColour = this.textColourDefault;
    }

    private void OnOSKReject(string finalText)
    {
        UISystemText uiSet = this.buttonInputText.GetUISystemText();
        uiSet.Text = this.GetUIInputText();
        uiSet.HorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
        uiSet.FontColour = this.textColourDefault;
    }

    private void DismissDialogI()
    {
        // Hides the dialog root without touching the mode, timers or button handlers, so callers
        // set the mode themselves. The character camera goes off here, and Update turns it back on
        // when a skin is queued.
        PopBackButtonDelegate(OnAndroidBackButton);

        ShowDialogWithoutFader(false);
        this.uiDialogRoot.Modal = false;
        this.uiOnboardingCharsCamera.gameObject.SetActive(false);
    }

    /// <summary>Unity's update callback method</summary>
    public void Update()
    {
        // While a skin is queued, the frame is spent on loading it, and none of the reveal,
        // waiting or timer logic below runs. If the speaking side's viewer is inactive, the skin
        // stays queued and the timers stay paused until the viewer becomes active.
        if (string.IsNullOrEmpty(createCharacter) == false)
        {
            CharacterViewer cv = characterViewer[tutorialCharacter];

            // The camera is enabled even before the viewer is active.
            this.uiOnboardingCharsCamera.gameObject.SetActive(true); // Enable Camera

            if (cv != null && cv.gameObject.activeInHierarchy == true)
            {
                // The callback runs whether or not the load reports an error, and it scales,
                // rotates, layers and poses the model.
                cv.SetSkin(this.createCharacter, this.characterCol, string.Empty,
                    delegate(bool err)
                    {
                        cv.SetSkinScale(Vector3.one * 50.0f);
                        cv.SetSkinRotation(Vector3.zero);
                        cv.SetSkinLayer(27, true);
                        cv.SetWeaponPose(2.0f, 0.0f, null, false);
                        // If the skin arrives during the delay, the character is hidden again so
                        // that it appears only when scrollOn starts its reveal.
                        if (GetGMode() == GMode.scrollOnDelay)
                        {
                            SetVisibility(tutorialCharacter, false);
                            visibilityDelay[tutorialCharacter] = 0;
                        }
                        cv.SetTutorialShaderKeywords();
                    });
                // Cleared straight after the request, so each queued skin is requested once.
                this.createCharacter = null;
            }
        }
        else
        {
            for (int nn = 0; nn < 2; nn++)
            {
                // A count of 1 reaches 0 on this frame and makes that side visible.
                if (visibilityDelay[nn] > 0)
                {
                    if (--visibilityDelay[nn] <= 0)
                    {
                        this.SetVisibility(nn, true);
                    }
                }
            }

            // waitMainMenu holds everything below until the menu reports mainMenu, then starts the
            // usual delay with a one-second timer and runs onModeAction.
            if (GetGMode() == GMode.waitMainMenu)
            {
                if (MenuController.GetMode() == MenuController.MenuModes.mainMenu)
                {
                    this.SetGMode(GMode.scrollOnDelay);
                    if (onModeAction != null)
                    {
                        onModeAction();
                    }
                }
                else
                {
                    // Returning here also skips the timer below, so nothing advances while
                    // waiting.
                    return;
                }
            }

            if (this.gModeTimer > 0.0f)
            {
                // The delay is frozen while the main menu shows an overlay, and side 0's timeline
                // is held at its start.
                if (GetGMode() == GMode.scrollOnDelay && MainMenuIsProcessingOverlay())
                {
                    //don't advance the timer. mainmenu is displaying server message
                    if (tutorialCharacter == 0)
                    {
                        // Timeline pauses whilst there's modal pending so keep resetting to start
                        timelineController.Time = 0;
                    }
                }
                else
                {
                    // Timers run on frame delta time. On expiry the timer is zeroed before the
                    // switch, so a case that loads no new timer leaves the mode where it is.
                    this.gModeTimer -= Time.deltaTime;
                    if (this.gModeTimer <= 0.0f)
                    {
                        this.gModeTimer = 0.0f;
                        switch (this.GetGMode())
                        {
                            case GMode.scrollOnDelay:
                                // The delay is done, so the real scroll-on starts with its
                                // one-second timer.
                                this.SetGMode(GMode.scrollOn);
                                break;

                            case GMode.scrollOff:
                                // Order matters: the root is hidden and the mode set to None
                                // before onScrollOff runs, so the callback sees an inactive dialog
                                // and can open the next one. A conversation loop waiting on
                                // IsActiveV also moves on.
                                this.DismissDialogI(); //ready
                                this.SetGMode(GMode.None);
                                if (this.onScrollOff != null)
                                {
                                    this.onScrollOff();
                                    this.onScrollOff = null;
                                }
                                if (this.hideArrow)
                                {
                                    UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
                                }
                                // Both skins are dropped once the dialog has gone.
                                characterViewer[0].ReleaseSkin();
                                characterViewer[1].ReleaseSkin();
                                break;

                            // Both animations end on screen, where taps are accepted.
                            case GMode.scrollOn:
                            case GMode.bubbleOn:
                                this.SetGMode(GMode.onScreen);
                                break;
                            case GMode.bubbleOff:
                                // Shows the line that OnClickDialog moved to, with its tokens
                                // removed. Reaching the last line of a choice dialog enables
                                // yes/no before the bubble comes back on.
                                if (this.dialogMsgIndex < this.dialogMsgs.Length)
                                {
                                    this.uiTextBlockMessage[tutorialCharacter].Text = (chatMessagePrefix + this.ExtractReward(this.dialogMsgs[this.dialogMsgIndex]));
                                    Fabric.EventManager.Instance.PostEvent("Hud/Tutorial_TextBubbleAppear");

                                    if (this.dialogMsgIndex == this.dialogMsgs.Length - 1 && this.selectionDialog == true)
                                    {
                                        this.EnableSelection();
                                    }
                                    this.SetGMode(GMode.bubbleOn);
                                }
                                else
                                {
                                    // Past the end, the bubble is emptied and the mode stays
                                    // bubbleOff.
                                    this.uiTextBlockMessage[tutorialCharacter].Text = string.Empty;
                                    this.gModeTimer = 0.0f;
                                }
                                break;
                        }
                    }
                    else if (this.GetGMode() == GMode.scrollOff)
                    {
                        // While scroll-off runs, a visible input box slides down with it: margin =
                        // (1 - timer) * -300, giving -75 with 0.75 s left and -225 with 0.25 s
                        // left.
                        if (this.uiGridInput.Visibility == UIElement.VisibilityType.Visible)
                        {
                            this.uiGridInput.Margin.bottom = (int)((1.0f - this.gModeTimer) * -300.0f);
                            this.uiGridInput.NotifyPropertyChanged("Margin");
                        }
                    }
                }
            }
        }
    }

    private void ShowDialogWithoutFader(bool state)
    {
        if (state == true)
        {
            // Used only by the Invoke methods, which activate the root, and by DismissDialogI,
            // which deactivates it.
            this.uiDialogRoot.Activate(true);
        }
        else
        {
            this.uiDialogRoot.Deactivate(true, false);
        }
    }

    /// <summary>Dismissings a dialogue</summary>
    public static void DismissDialog(string dlgName)
    {
        // Unlike DismissDialogI alone, this also unhooks the buttons, but it leaves the mode
        // unchanged.
        TutorialDialog tutorialDialog = TutorialDialog.FindDialogObject(dlgName);
        if (tutorialDialog != null)
        {
            tutorialDialog.DismissDialogI();
            tutorialDialog.RemoveButtonHandlers();
        }
    }

    /// <summary>Finds dialog object.</summary>
    /// <returns>The dialog object.</returns>
    public static TutorialDialog FindDialogObject(string dlgName)
    {
        // FindObjectsOfTypeAll also returns inactive objects, so the dialog is found even while
        // hidden. It returns the first object with exactly this name, or null, and every call
        // searches again.
        TutorialDialog[] dialogs = Resources.FindObjectsOfTypeAll(typeof(TutorialDialog)) as TutorialDialog[];
        foreach (TutorialDialog dialog in dialogs)
        {
            if (dialog.gameObject.name == dlgName)
            {
                return dialog;
            }
        }
        return null;
    }

    /// <summary>Gets forced pier.</summary>
    /// <returns>The forced pier.</returns>
    public static int GetForcedPier()
    {
        // The stage's forcePierChat holds a one-digit pier index followed by a conversation key,
        // so "3Key" forces pier 3 and names conversation Key. The result is -1 when there is no
        // active mission, no setting, or no digit first.
        if (MissionManager.ActiveMissionInstance != null && MissionManager.ActiveMissionInstance.stageData != null && string.IsNullOrEmpty(MissionManager.ActiveMissionInstance.stageData.forcePierChat) == false)
        {
            int pierIdx = -1;
            // Only the first character is parsed, so forced piers range from 0 to 9.
            if (int.TryParse(MissionManager.ActiveMissionInstance.stageData.forcePierChat.Substring(0, 1), out pierIdx) == true)
            {
                return pierIdx;
            }
        }
        return -1;
    }

    /// <summary>Determines if we can show a pier.</summary>
    /// <param name="pierUIidx">Zero-based index of the pier user interface.</param>
    /// <returns>-1 if the pier is allowed, otherwise the index of the forced pier.</returns>
    public static int IsPierAllowed(int pierUIidx)
    {
        int forcedPier = TutorialDialog.GetForcedPier();
        if (forcedPier != -1)
        {
            // Choosing the forced pier returns -1 like any allowed pier. Any other pier opens the
            // stage's conversation with a 0.01 s delay and returns the forced index.
            if (forcedPier != pierUIidx)
            {
                TutorialDialog.OpenTutorialConversation(MissionManager.ActiveMissionInstance.stageData.forcePierChat.Substring(1), null, 0.01f);
                return forcedPier;
            }
        }
        return -1;
    }

    /// <summary>Do build turret.</summary>
    public static bool DoBuildTurret()
    {
        TutorialEventManager.TutorialData tutorialData = MonoSingletonAuto<TutorialEventManager>.Instance.GetActive("buildTurretOnPath");
        if (tutorialData != null)
        {
            // Returns true only when the conversation opens, which happens when none of the
            // resource named in data[0] is available.
            int numTurretsAvailable = MonoSingletonAuto<ProfileManager>.Instance.CountResources(tutorialData.data[0], false, true);
            if (numTurretsAvailable <= 0)
            {
                // The key is built from the tutorial ID with its first letter upper-cased, so abc
                // gives TUTORIALDIALOG_Abc.
                string tut = "TUTORIALDIALOG_" + char.ToUpper(tutorialData.friendlyID[0]) + tutorialData.friendlyID.Substring(1);
                TutorialDialog.OpenTutorialConversation(tut, null, 0.5f);
                return true;
            }
        }
        return false;
    }

    /// <summary>Callback made when the server returns a response to the user's engagement in a building construction</summary>
    /// <param name="tutID">Active tutorial identifier</param>
    public static void BuildingFinished(string tutID = null)
    {
        // Without an ID, the active tutorial decides; IDs outside the five cases do nothing.
        if (string.IsNullOrEmpty(tutID))
        {
            tutID = MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveTutorialID();
        }

        switch (tutID)
        {
            case "buildTurretOnPath": TutorialDialog.BuildTurretFinish();
                break;
            case "buildMine_1":       TutorialDialog.BuildMineFinish();
                break;
            case "buildStorage_1":    TutorialDialog.BuildStorageFinish();
                break;
            case "upgradeTurret":     TutorialDialog.UpgradeTurretFinished();
                break;
            case "upgradeHQ_1":       TutorialDialog.UpgradeHQFinished();
                break;
        }
    }

    /// <summary>Query if the currently active tutorial requires user interaction</summary>
    /// <returns></returns>
    public static bool IslandInteractionRequired()
    {
        // These are the same five IDs that BuildingFinished handles.
        if (string.IsNullOrEmpty(MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveTutorialID()))
        {
            return false;
        }

        switch (MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveTutorialID())
        {
            case "buildTurretOnPath":
            case "buildMine_1":
            case "buildStorage_1":
            case "upgradeTurret":
            case "upgradeHQ_1":
                return true;
            default:
                return false;
        }
    }

    /// <summary>Do build turret finish.</summary>
    public static void BuildTurretFinish()
    {
        // Consumes whichever tutorial is active at this moment rather than a fixed ID. It then
        // clears the arrow type, hides the context panel, removes the arrow, stops building
        // tracking, returns to the main menu tutorial flow and refreshes the strip arrow.
        MonoSingletonAuto<TutorialEventManager>.Instance.Consume(MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveTutorialID());
        UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.None;
        MonoSingleton<UIContextPanel>.Instance.Hide(true, true);
        UITutorialArrow.Remove();
        MenuMode_MainMenu.TutorialRemoveTrackBuildingS();
        UITutorialArrowHelpers.LaunchTutorialInsteadOfMenuMode(MenuController.MenuModes.mainMenu);
        ModalBottomStripDialog.UpdateTutorialArrow();
    }

    /// <summary>Do build mine finish.</summary>
    public static void BuildMineFinish()
    {
        // Same sequence as BuildTurretFinish, without the building tracking and strip arrow steps.
        MonoSingletonAuto<TutorialEventManager>.Instance.Consume(MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveTutorialID());
        UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.None;
        UITutorialArrow.Remove();
        MonoSingleton<UIContextPanel>.Instance.Hide(true, true);
        UITutorialArrowHelpers.LaunchTutorialInsteadOfMenuMode(MenuController.MenuModes.mainMenu);
    }

    /// <summary>Do build storage finish.</summary>
    public static void BuildStorageFinish()
    {
        MonoSingletonAuto<TutorialEventManager>.Instance.Consume(MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveTutorialID());
        UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.None;
        UITutorialArrow.Remove();
        MonoSingleton<UIContextPanel>.Instance.Hide(true, true);
        UITutorialArrowHelpers.LaunchTutorialInsteadOfMenuMode(MenuController.MenuModes.mainMenu);
    }

    /// <summary>Do Play Mission 2.</summary>
    public static bool DoPlayMission2()
    {
        // IsActiveEither is used here, unlike the IsActive checks in most helpers.
        if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActiveEither("playMission2"))
        {
            UITutorialArrow.visibility = UIElement.VisibilityType.Hidden;
            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_PlayMission2Map", DoPlayMission2_End, 0.5f);
            return true;
        }
        return false;
    }

    /// <summary>Do Play Mission 2 - end.</summary>
    public static void DoPlayMission2_End()
    {
        MenuMode_MainMenu.UpdateTutorialArrow();
        UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
    }


    /// <summary>Do Play Mission 2 after user used up a shuffle.</summary>
    public static void DoPlayMission2ShuffleDone()
    {
        TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_PlayMission2Conversation", DoPlayMission2ShuffleDone_End, 0.5f);
        UITutorialArrow.visibility = UIElement.VisibilityType.Hidden;
    }

    /// <summary>Do Play Mission 2 - end after user used up a shuffle.</summary>
    public static void DoPlayMission2ShuffleDone_End()
    {
        UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
    }

    /// <summary>Do second buider banging.</summary>
    public static bool DoSecondBuilder_1()
    {
        TutorialEventManager.TutorialData tutorialData = MonoSingletonAuto<TutorialEventManager>.Instance.GetActive("secondBuilder_1");
        if (tutorialData != null)
        {
            // A player who already has more than one builder has the tutorial consumed and sees no
            // dialog; only otherwise is the conversation shown.
            if (MonoSingletonAuto<ProfileManager>.Instance.NumBuilders() > 1)
            {
                MonoSingletonAuto<TutorialEventManager>.Instance.Consume("secondBuilder_1");
            }
            else
            {
                TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_SecondBuilder", DoSecondBuilder2, 0.5f);
                UITutorialArrow.visibility = UIElement.VisibilityType.Hidden;
                return true;
            }
        }
        return false;
    }

    /// <summary>Do second buider banging 2.</summary>
    public static void DoSecondBuilder2()
    {
        MenuMode_MainMenu.UpdateTutorialArrow();
        UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
    }

    /// <summary>Do upgrade turret banging.</summary>
    public static bool DoUpgradeTurret()
    {
        TutorialEventManager.TutorialData tutorialData = MonoSingletonAuto<TutorialEventManager>.Instance.GetActive("upgradeTurret");
        if (tutorialData != null)
        {
            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_UpgradeTurret", DoUpgradeTurret2, 0.5f);
            UITutorialArrow.visibility = UIElement.VisibilityType.Hidden;
            return true;
        }
        return false;
    }

    /// <summary>Do turret upgrade banging 2.</summary>
    public static void DoUpgradeTurret2()
    {
        UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
    }

    /// <summary>Do upgrade turret finished.</summary>
    public static void UpgradeTurretFinished()
    {
        // Consumes upgradeTurret by name rather than by the active ID.
        MonoSingletonAuto<TutorialEventManager>.Instance.Consume("upgradeTurret");
        MenuMode_MainMenu.TutorialRemoveTrackBuildingS();
        MonoSingleton<UIContextPanel>.Instance.Hide(true, true);
        UITutorialArrow.Remove();
        UITutorialArrowHelpers.LaunchTutorialInsteadOfMenuMode(MenuController.MenuModes.mainMenu);
        ModalBottomStripDialog.UpdateTutorialArrow();
    }

    /// <summary>Do build an iron mine banging.</summary>
    public static bool DoBuildMine_1()
    {
        TutorialEventManager.TutorialData tutorialData = MonoSingletonAuto<TutorialEventManager>.Instance.GetActive("buildMine_1");
        if (tutorialData != null)
        {
            // Only say this once
            int numMinesAvailable = MonoSingletonAuto<ProfileManager>.Instance.CountResources(tutorialData.data[0], false, true);
            if (numMinesAvailable <= 0)
            {
                // Returns true whenever no mine is available, even when the done flag stops the
                // conversation from showing again.
                if (MonoSingletonAuto<TutorialEventManager>.Instance.CheckAndSetDone("doneBuildMine") == false)
                {
                    TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_BuildMine", null, 0.5f);
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>Do build a mine banging 2.</summary>
    public static void DoBuildMine2()
    {
        MenuMode_MainMenu.UpdateTutorialArrow();
        UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
    }

    /// <summary>Do build storage banging.</summary>
    public static bool DoBuildStorage_1()
    {
        TutorialEventManager.TutorialData tutorialData = MonoSingletonAuto<TutorialEventManager>.Instance.GetActive("buildStorage_1");
        if (tutorialData != null)
        {
            int numStoragesAvailable = MonoSingletonAuto<ProfileManager>.Instance.CountResources(tutorialData.data[0], false, true);
            if (numStoragesAvailable <= 0)
            {
                // ForceHandVisible shows the arrow again once the conversation ends.
                TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_BuildStorage", ForceHandVisible, 0.5f);
                return true;
            }
        }
        return false;
    }

    /// <summary>Force visibility of the hand tutorial arrow after user closes dialog.</summary>
    public static void ForceHandVisible()
    {
        UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
    }

    /// <summary>Do build a storage banging 2.</summary>
    public static void DoBuildStorage2()
    {
        MenuMode_MainMenu.UpdateTutorialArrow();
        UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
    }

    /// <summary>Do play mission3 1.</summary>
    public static bool DoPlayMission3_1()
    {
        if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("playMission3_1"))
        {
            // The arrow is updated straight away, while the conversation is still opening.
            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_PlayMission3", DoPlayMission3_End, 0.5f);
            MenuMode_MainMenu.UpdateTutorialArrow();

            return true;
        }
        return false;
    }

    /// <summary>Do Play Mission 3 - end.</summary>
    public static void DoPlayMission3_End()
    {
        // The onboarding permission prompt is only asked for when the notification manager allows
        // it.
        if (MonoSingleton<ZALVATIANotificationManager>.Instance.CanShowAskPermissionNativeDialog(ZALVATIANotificationFlowType.OnBoarding) == true)
        {
            MonoSingleton<ZALVATIANotificationManager>.Instance.ShowAskPermissionNativeDialog(ZALVATIANotificationFlowType.OnBoarding, null);
        }

        MenuMode_MainMenu.UpdateTutorialArrow();
        UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
    }

    /// <summary>Do '/ Play mission' D 1.</summary>
    public static bool DoPlayMissionD_1()
    {
        if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("playMissionD_1"))
        {
            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_PlayMissionD", DoPlayMissionD_End, 0.5f);
            MenuMode_MainMenu.UpdateTutorialArrow();
            return true;
        }
        return false;
    }

    /// <summary>Do '/ Play mission' D - end.</summary>
    public static void DoPlayMissionD_End()
    {
        if (MonoSingleton<ZALVATIANotificationManager>.Instance.CanShowAskPermissionNativeDialog(ZALVATIANotificationFlowType.OnBoarding) == true)
        {
            MonoSingleton<ZALVATIANotificationManager>.Instance.ShowAskPermissionNativeDialog(ZALVATIANotificationFlowType.OnBoarding, null);
        }

        ModalBottomStripDialog.UpdateTutorialArrow();
        UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
    }

    /// <summary>Do play boot camp 1.</summary>
    public static bool DoPlayBootCamp_1()
    {
        TutorialEventManager.TutorialData tutorialData = MonoSingletonAuto<TutorialEventManager>.Instance.GetActive("playBootCamp_1");
        if (tutorialData != null)
        {
            MetaMissionData mission;
            // Missing data or a hidden mission consumes the tutorial and returns false.
            if (tutorialData.data == null || tutorialData.data.Length < 1 || MonoSingletonAuto<MissionManager>.Instance.IsMissionVisible(tutorialData.data[0]) == false)
            {
                MonoSingletonAuto<TutorialEventManager>.Instance.Consume(tutorialData.friendlyID);
                return false;
            }
            else if ((mission = MonoSingletonAuto<MissionManager>.Instance.FindMission(tutorialData.data[0])) != null)
            {
                // Stage 0 is used when the player has no stat for the mission.
                int stage = 0;
                MetaMissionStat missionStat = MonoSingletonAuto<ProfileManager>.Instance.GetMissionStat(mission.hash);
                if (missionStat != null)
                {
                    stage = missionStat.Stage;
                }

                // Stage 0, stage 1 and any higher stage each get their own conversation, shown
                // once each through its done flag.
                switch (stage)
                {
                    case 0:
                        if (MonoSingletonAuto<TutorialEventManager>.Instance.CheckAndSetDone("doneBootCamp1") == false)
                        {
                            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_PlayBootCamp_1", null, 0.5f);
                        }
                        break;
                    case 1:
                        if (MonoSingletonAuto<TutorialEventManager>.Instance.CheckAndSetDone("doneBootCamp2") == false)
                        {
                            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_PlayBootCampStage2_1", null, 0.5f);
                        }
                        break;
                    default:
                        if (MonoSingletonAuto<TutorialEventManager>.Instance.CheckAndSetDone("doneBootCamp3") == false)
                        {
                            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_PlayBootCampStage3_1", null, 0.5f);
                        }
                        break;
                }
            }
            // Also reached when FindMission returns null, so true is returned with no conversation
            // shown.
            MenuMode_MainMenu.UpdateTutorialArrow();
            return true;
        }
        return false;
    }

    /// <summary>Do play adv boot camp 1.</summary>
    public static bool DoPlayAdvBootCamp_1()
    {
        TutorialEventManager.TutorialData tbd = MonoSingletonAuto<TutorialEventManager>.Instance.GetActive("playAdvBootCamp_1");
        if (tbd != null)
        {
            MetaMissionStat ms;
            if (tbd.data == null || tbd.data.Length < 1 || MonoSingletonAuto<MissionManager>.Instance.IsMissionVisible(tbd.data[0]) == false)
            {
                MonoSingletonAuto<TutorialEventManager>.Instance.Consume(tbd.friendlyID);
                return false;
            }

            ms = MonoSingletonAuto<ProfileManager>.Instance.GetMissionStat(tbd.data[0]);
            if (ms != null && ms.Stage > 0)
            {
                // Skip this tutorial if already on stage >= 1
                MonoSingletonAuto<TutorialEventManager>.Instance.Consume(tbd.friendlyID);
                return false;
            }

            // Shown once through the done flag; the arrow is updated and true returned either way.
            if (MonoSingletonAuto<TutorialEventManager>.Instance.CheckAndSetDone("donePlayAdvBootCamp") == false)
            {
                TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_PlayAdvBootCamp_1");
            }
            MenuMode_MainMenu.UpdateTutorialArrow();
            return true;
        }
        return false;
    }

    /// <summary>Do play mission 4 1.</summary>
    public static bool DoPlayMission4_1()
    {
        if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("playMission4_1"))
        {
            MenuMode_MainMenu.UpdateTutorialArrow();
            UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
            return true;
        }
        return false;
    }

    /// <summary>Do enter name 1.</summary>
    public static bool DoEnterName_1()
    {
        if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("enterName_1"))
        {
            UITutorialArrow.Remove();
            // Opens the name entry dialog; DoEnterNameEnd runs from the input action button.
            TutorialDialog.OpenTutorialDialogInput("TUTORIALDIALOG_EnterName", DoEnterNameEnd);
            return true;
        }
        return false;
    }

    /// <summary>Do enter name end.</summary>
    public static void DoEnterNameEnd()
    {
        // The wait dialog goes up before the rename request is sent.
        UIHelper.ShowServerWaitDialog(-1.0f);

        // Capture the user input for submission
        TutorialDialog Tutd = TutorialDialog.FindDialogObject("UIRoot:TutorialDialog");
        // Sends the name held in the dialog's inputText, already trimmed by OnClickInputAction. On
        // success the wait dialog is dismissed before moving on; on error the server error handler
        // takes over.
        MonoSingletonAuto<ProfileManager>.Instance.RequestProfileRename(Tutd.inputText, 
            delegate(bool errorOccurred)
            {
                if (errorOccurred == false)
                {
                    UITutorialArrow.Remove();
                    UIHelper.DismissServerWaitDialog();
                    DoEnterNameEnd2();
                }
                else
                {
                    ServerErrorHandler.ProcessServerError();
                }
            });
    }

    /// <summary>Do enter name end. part 2</summary>
    public static void DoEnterNameEnd2()
    {
        // Consumes the tutorial active at this moment, then enables the bottom strip and returns
        // to the main menu tutorial flow.
        MonoSingletonAuto<TutorialEventManager>.Instance.Consume(MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveTutorialID());
        ModalBottomStripDialog.Enable();
        UITutorialArrowHelpers.LaunchTutorialInsteadOfMenuMode(MenuController.MenuModes.mainMenu);
        ModalBottomStripDialog.UpdateTutorialArrow();
    }

    /// <summary>Do pick squad card 1.</summary>
    public static bool DoPickSquadCard_1()
    {
        MetaCard unininitialisedMetaCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard("commodityPickSquad");
        if (unininitialisedMetaCard != null && unininitialisedMetaCard.Value > 0)
        {
            MonoSingletonAuto<TutorialEventManager>.Instance.SetActiveTutorialID("pickSquadCard_1");
            UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.PickSquadCard;
            // The key ends in the card's ValueUsed, so 2 gives TUTORIALDIALOG_PickSquadCard_2. Its
            // end callback moves to the pick squad card screen.
            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_PickSquadCard_" + unininitialisedMetaCard.ValueUsed, DoPickSquadCardA, 0.5f);
            return true;
        }
        return false;
    }

    /// <summary>Do pick squad card A.</summary>
    public static void DoPickSquadCardA()
    {
        MenuController.TransitionToMode(MenuController.MenuModes.pickSquadCard);
    }

    /// <summary>Do upgrade squad member 1.</summary>
    public static bool DoUpgradeSquad_1()
    {
        if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("upgradeSquad_1"))
        {
            ModalBottomStripDialog.Enable();

            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_UpgradeSquad", null, 0.5f);
            ModalBottomStripDialog.UpdateTutorialArrow();
            return true;
        }
        return false;
    }

    /// <summary>Do upgrade squad member 1End.</summary>
    public static void DoUpgradeSquad_1End()
    {
        TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_UpgradeSquad_1End");
    }

    /// <summary>Do upgrade squad member 2.</summary>
    public static void DoUpgradeSquad2()
    {
        TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_UpgradeSquad2");
    }

    /// <summary>Do upgrade squad member 3.</summary>
    public static void DoUpgradeSquad3()
    {
        // The done flag is set before opening, whatever its previous value.
        MonoSingletonAuto<TutorialEventManager>.Instance.CheckAndSetDone("doneUpgradeSquad3");

        TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_UpgradeSquad3", DoUpgradeSquad3End);
    }

    /// <summary>Do upgrade squad member 3.</summary>
    public static void DoUpgradeSquad3B()
    {
        MonoSingletonAuto<TutorialEventManager>.Instance.CheckAndSetDone("doneUpgradeSquad3");

        TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_UpgradeSquad3B", DoUpgradeSquad3End);
    }

    /// <summary>Do upgrade squad member 3 end.</summary>
    public static void DoUpgradeSquad3End()
    {
        ModalBaseEvoDialog.UpdateTutorialArrowS();
    }


    /// <summary>Do upgrade squad member B 1.</summary>
    public static bool DoUpgradeSquadB_1()
    {
        if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("upgradeSquadB_1"))
        {
            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_UpgradeSquadB_1");
            return true;
        }
        return false;
    }


    public static bool CheckPromotionComplete(TutorialEventManager.TutorialData data)
    {
        // Null data counts as complete without consuming anything.
        if (data == null)
        {
            return true;
        }

        bool promoteComplete = true;
        if (data.data != null && data.data.Length > 0)
        {
            // Base tutorial on FID of first squad card in tutorial dataset (with some variant checks)
            SquadCardDefinition tutorialCard = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(data.data[0]);
            if (tutorialCard != null)
            {
                // Crawl inventory for an instance of squad card at the level where we can complete the tutorial
                // ie. card.rank >= tutorialCard.rank
                foreach (MetaCard metaCard in MonoSingletonAuto<ProfileManager>.Instance.SquadCards())
                {
                    // Only the first owned card that shares the tutorial card's baseID decides. A
                    // rank at least the target's, or an upgrade already running, counts as
                    // complete; otherwise the tutorial stays open unless some cost cannot be met.
                    // With no matching card, the result stays complete.
                    SquadCardDefinition squadCard = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(metaCard.FID);
                    if (squadCard != null && squadCard.baseID == tutorialCard.baseID)
                    {
                        if (squadCard.rank >= tutorialCard.rank)
                        {
                            promoteComplete = true;
                            break;
                        }
                        else if (metaCard.TimeTillUpgrade().TotalSeconds > 0.0)
                        {
                            promoteComplete = true;
                            break;
                        }
                        else
                        {
                            promoteComplete = false;
                            if (promoteComplete == false)
                            {
                                // Treat as complete if a commodity cost can't be met or a required squad is missing
                                foreach (string cost in squadCard.levelUpCost)
                                {
                                    // Costs are either commodity:n pairs or card IDs. For example,
                                    // commodityGold:100 held at 50 marks the tutorial complete, as
                                    // does a card ID that is not in the squad.
                                    string[] bits = cost.Split(new char[] { ':' });
                                    if (bits.Length == 2 && bits[0].StartsWith("commodity") == true)
                                    {
                                        if (MonoSingletonAuto<ProfileManager>.Instance.Commodity(bits[0]) < int.Parse(bits[1]))
                                        {
                                            promoteComplete = true;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // A non-commodity cost is treated as a card ID that must
                                        // be among the squad cards.
                                        bool found = false;
                                        foreach (MetaCard squadCheckCard in MonoSingletonAuto<ProfileManager>.Instance.SquadCards())
                                        {
                                            if (squadCheckCard.FID == cost)
                                            {
                                                found = true;
                                                break;
                                            }
                                        }
                                        if (!found)
                                        {
                                            promoteComplete = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            // The search stops after the first matching card in every case.
                            break;
                        }
                    }
                }
            }
        }

        // Completion consumes the tutorial and removes the arrow.
        if (promoteComplete == true)
        {
            MonoSingletonAuto<TutorialEventManager>.Instance.Consume(data.friendlyID);
            UITutorialArrow.Remove();
            return true;
        }
        return false;
    }

    /// <summary>Do promote squad member.</summary>
    public static bool DoPromoteSquad()
    {
        TutorialEventManager.TutorialData tutorialData = MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveEither("promoteSquad");
        // The conversation opens only while promotion is still incomplete; CheckPromotionComplete
        // consumes a finished tutorial as a side effect.
        if (tutorialData != null && CheckPromotionComplete(tutorialData) == false)
        {
            // What tutorial should be chosen: there's a context issue here when the player changes tack;
            // have to go back to basics and see what is affordable now.
            tutorialData = MonoSingletonAuto<TutorialEventManager>.Instance.GetData("upgradeSquad_1");
            // PromoteSquad is chosen when the first level-up cost of upgradeSquad_1's card is a
            // squad card; otherwise PromoteSquadB is shown.
            if (tutorialData != null && tutorialData.data != null && tutorialData.data.Length > 0)
            {
                SquadCardDefinition cd50 = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(tutorialData.data[0]);
                if (cd50 != null && cd50.levelUpCost != null && cd50.levelUpCost.Length > 0
                    && cd50.levelUpCost[0].StartsWith("squad"))
                {
                    TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_PromoteSquad", DoPromoteSquadE);
                    return true;
                }
            }
            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_PromoteSquadB", DoPromoteSquadE);
            return true;
        }
        return false;
    }

    public static void DoPromoteSquadE()
    {
    }
    /// <summary>Do promote squad member2.</summary>
    public static void DoPromoteSquad2()
    {
        UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
        TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_PromoteSquad2");
    }

    /// <summary>Do quests 1.</summary>
    public static bool DoQuests_1()
    {
        TutorialEventManager.TutorialData tutorialData = MonoSingletonAuto<TutorialEventManager>.Instance.GetActive("quests_1");
        if (tutorialData != null)
        {
            // DoQuestsE sets the quest arrow type and refreshes the quest panel after the
            // conversation.
            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_Quests_1", DoQuestsE);
            return true;
        }
        return false;
    }

    /// <summary>Do quests E.</summary>
    public static void DoQuestsE()
    {
        UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.Quests;
        UIQuestPanel.PopulateS();
        MenuMode_MainMenu.UpdateTutorialArrow();
    }

    /// <summary>Do quests 2.</summary>
    public static void DoQuests2()
    {
        TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_Quests2");
        // The arrow is cleared as the follow-up conversation opens.
        UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.None;
        UITutorialArrow.Remove();
        // Just catch it while at the source
        MonoSingletonAuto<TutorialEventManager>.Instance.Consume("quests_1");
    }

    /// <summary>Do push requests.</summary>
    public static bool DoPushRequests()
    {
        var tutDat = MonoSingletonAuto<TutorialEventManager>.Instance.GetActive("pushRequests");
        if (tutDat != null)
        {
            // If permission has already been given, the tutorial is consumed and no dialog is
            // shown.
            if (MonoSingleton<ZALVATIANotificationManager>.Instance.HasGameGivenNotificationPermission() == true)
            {
                MonoSingletonAuto<TutorialEventManager>.Instance.Consume("pushRequests");
                return false;
            }

            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_PushRequests", DoPushRequestsE);
            return true;
        }
        return false;
    }

    /// <summary>Do push requests E.</summary>
    public static void DoPushRequestsE()
    {
        // Closes the dialog, consumes the tutorial and shows a wait dialog before the registration
        // runs; its callback dismisses the wait dialog and reports any error.
        CloseTutorialDialog(null);
        MonoSingletonAuto<TutorialEventManager>.Instance.Consume("pushRequests");

        UIHelper.ShowServerWaitDialog(-1.0f);

        var Tutd = TutorialDialog.FindDialogObject("UIRoot:TutorialDialog");
        if (Tutd != null)
        {
            // The coroutine runs on the MenuController through this class's StartCoroutine.
            Tutd.StartCoroutine(MonoSingleton<ZALVATIANotificationManager>.Instance.RegisterNotificationFlow_Async((bool error) =>
            {
                UIHelper.DismissServerWaitDialog();
                if (error)
                {
                    ServerErrorHandler.ProcessServerError();
                }
            }));
        }
    }

    /// <summary>Do hero points 2.</summary>
    public static void DoHeroPoints2() {
        TutorialEventManager.TutorialData tutorialData = MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveEither("heroPoints");
        if (tutorialData != null) {
            // Just catch it while at the source
            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_HeroPoints2");
            // Consumed straight after opening, so the conversation shows once.
            MonoSingletonAuto<TutorialEventManager>.Instance.Consume(tutorialData.friendlyID);
        }
    }

    /// <summary>Do PvPShip Mission 1.</summary>
    public static bool DoPVPShip(bool force = false) {
        TutorialEventManager.TutorialData tutorialData = MonoSingletonAuto<TutorialEventManager>.Instance.GetActive("pvpShip");

        // Detect required hand-holding
        string arrowGoto = UITutorialArrowHelpers.GetFocusOn_ArchipelagoMissions();
        // A forced or active call opens the conversation and consumes pvpShip when it ends. A
        // forced call with an arrow target returns false without setting the arrow type, although
        // the conversation still opens.
        if (tutorialData != null || force == true) {
            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_PVPShip", delegate() {
                MonoSingletonAuto<TutorialEventManager>.Instance.Consume("pvpShip");
            });
            if (force == true && arrowGoto != null)
            {
                return false;
            }

            UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.PVPShip;
            return true;
        }

        return false;
    }

    /// <summary>Do PvPShip unlocked.</summary>
    public static void DoPVPShipUnlocked() {
        if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("pvpUnlocked")) {
            MonoSingletonAuto<TutorialEventManager>.Instance.Consume("pvpUnlocked");
            // Consumed before opening, and the conversation uses a two-second delay.
            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_PVPShipUnlocked", null, 2.0f);
        }
    }

    /// <summary>Do nag about Join Cartel Mission 1.</summary>
    public static bool DoJoinCartel() {
        if (CartelHelpers.CanJoinCartel() == true &&
            MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("joinClan")) {
            // A player already in a valid cartel has the tutorial consumed with no dialog.
            if (CartelHelpers.GetIsPlayerCartelValid()) {
                MonoSingletonAuto<TutorialEventManager>.Instance.Consume("joinClan");
                return false;
            }
            MonoSingleton<UIContextPanel>.Instance.Hide(true, true);
            UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.JoinCartel;
            ModalBottomStripDialog.UpdateTutorialArrow();

            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_JoinClan");
            return true;
        }
        return false;
    }

    /// <summary>Do nag about Join Cartel Mission 1, follow-up conversation.</summary>
    public static void DoJoinCartel1() {
        TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_JoinClan1");
    }

    /// <summary>Do Join Cartel Mission 2.</summary>
    public static void DoJoinedCartel() {
        MonoSingletonAuto<TutorialEventManager>.Instance.Consume("joinClan");
        UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.None;
        TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_JoinClan2", null, 1.0f);
        UITutorialArrow.Remove();
    }

    /// <summary>Do squad shuffle counted normally event.</summary>
    public static void DoSquadShuffle() {
        if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("squadShuffle") == true) {
            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_SquadShuffle");
            MonoSingletonAuto<TutorialEventManager>.Instance.Consume("squadShuffle");
        }
    }

    /// <summary>Do upgrade HQ 1.</summary>
    public static bool DoUpgradeHQ_1() {
        if (TutorialDialog.CanDoUpgradeHQ("upgradeHQ_1")) {
            UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.UpgradeHQ;
            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_UpgradeHQ_1");
            return true;
        }
        return false;
    }

    /// <summary>Tests to see if a given tutorial can be triggered based on HQ status</summary>
    public static bool CanDoUpgradeHQ(string tutID)
    {
        TutorialEventManager.TutorialData tutorialData = MonoSingletonAuto<TutorialEventManager>.Instance.GetActive(tutID);
        if (tutorialData != null && tutorialData.data != null && tutorialData.data.Length > 0) {
            // No free builder gives false without consuming the tutorial.
            if (MonoSingletonAuto<ProfileManager>.Instance.BuildersAvailable() <= 0) {
                return false;
            }

            BuildingCardDefinition cardHQ = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(tutorialData.data[0]);
            if (cardHQ != null) {
                int numHqs = MonoSingletonAuto<ProfileManager>.Instance.CountResources(tutorialData.data[0], true, false);
                // Any HQ already counted consumes the tutorial.
                if (numHqs >= 1) {
                    MonoSingletonAuto<TutorialEventManager>.Instance.Consume(tutID);
                    return false;
                }

                MetaCard[] hqCards = MonoSingletonAuto<ProfileManager>.Instance.Cards("building");
                if (hqCards != null) {
                    BuildingCardDefinition cd = null;
                    MetaCard cmReady = null;
                    // The first building card that shares the HQ's baseID is the one checked.
                    foreach (MetaCard cm in hqCards) {
                        BuildingCardDefinition cdt = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(cm.FID);
                        if (cdt != null && cdt.baseID == cardHQ.baseID)
                        {
                            cd = cdt;
                            cmReady = cm;
                            break;
                        }
                    }
                    if (cd != null && cmReady != null) {
                        // Level 2 or more, or level 1 with an upgrade running, consumes the
                        // tutorial. Otherwise every commodity cost must be affordable, so
                        // commodityGold:300 held at 200 gives false; amounts that do not parse are
                        // skipped.
                        if (cd.level >= 2 || (cd.level == 1 && cmReady.TimeTillUpgrade().TotalSeconds > 0.0)) {
                            MonoSingletonAuto<TutorialEventManager>.Instance.Consume(tutID);
                            return false;
                        }
                        else {
                            // Only active if resources are met
                            foreach(var cost in cd.levelUpCost)
                            {
                                string[] bits = cost.Split(new char[] { ':' });
                                if (bits.Length == 2 && bits[0].StartsWith("commodity") == true) {
                                    int need = 0;
                                    if (int.TryParse(bits[1], out need) == true) {
                                        if (MonoSingletonAuto<ProfileManager>.Instance.Commodity(bits[0]) < need) {
                                            return false;
                                        }
                                    }
                                }
                            }

                            // Even then, it triggers only when the current quest's criteria start
                            // with hqLevel.
                            QuestManager.Item cq = MonoSingletonAuto<QuestManager>.Instance.FindCurrentQuest();
                            if (cq != null && cq.criteria != null && cq.criteria.StartsWith("hqLevel")) {
                                return true;
                            }
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>Do upgrade headquarters finish.</summary>
    public static void UpgradeHQFinished()
    {
        MonoSingletonAuto<TutorialEventManager>.Instance.Consume(MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveTutorialID());
        UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.None;
        MenuMode_MainMenu.TutorialRemoveTrackBuildingS();
        MonoSingleton<UIContextPanel>.Instance.Hide(true, true);
        UITutorialArrow.Remove();
    }

    /// <summary>Do free gems.</summary>
    public static bool DoFreeGems()
    {
        // Returns false in every case, including when the conversation opens.
        if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("freeGems") && UIFreeGemsInfo.GetIsComplete() && UIFreeGemsInfo.GetIsVisible())
        {
            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_FreeGems", DoFreeGemsE);
            UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.FreeGems;
        }
        return false;
    }

    /// <summary>Do free gems.</summary>
    public static void DoFreeGemsE()
    {
        MenuMode_MainMenu.UpdateTutorialArrow();
    }

    /// <summary>Do 'less-free gems'.</summary>
    public static void DoFreeGems2()
    {
        TutorialDialog FreeDlg = TutorialDialog.FindDialogObject("UIRoot:TutorialDialog");
        if (FreeDlg != null)
        {
            // Raises the bluescreen camera to 29 and the character camera to 30 for this
            // conversation; DoFreeGems2E restores only the bluescreen depth saved here.
            FreeDlg.oldBluescreenDepth = MenuController.UIBluescreenCamera().depth;
            MenuController.UIBluescreenCamera().depth = 29.0f;
            FreeDlg.uiOnboardingCharsCamera.depth = 30.0f;
            FreeDlg.OpenTutorialConversationI("TUTORIALDIALOG_FreeGems2", FreeDlg.DoFreeGems2E);
        }
    }

    public void DoFreeGems2E()
    {
        MenuController.UIBluescreenCamera().depth = this.oldBluescreenDepth;
    }

    /// <summary>Do pier early selection warning.</summary>
    public static void DoPierSelectEarly() {
        if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("pierSelectEarly") == true) {
            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_PierSelectEarly");
            MonoSingletonAuto<TutorialEventManager>.Instance.Consume("pierSelectEarly");
        }
    }

    /// <summary>Do PVP pier unlocked warning.</summary> 
    public static bool DoPierPVPUnlock() {
        if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("pierPVPUnlock") == true) {
            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_PierPVPUnlock", DoPierPVPUnlockEnd);
            return true;
        }
        return false;
    }

    /// <summary>Do PVP pier unlocked warning - end.</summary>
    public static void DoPierPVPUnlockEnd() {
        MenuMode_MainMenu.UpdateTutorialArrow();
        UITutorialArrow.visibility = UIElement.VisibilityType.Visible;
    }

    /// <summary>Do PVP pier unlocked warning 2 - after user just opened the Reveille missions but not actual pier.</summary>
    public static void DoPierPVPUnlock2() {
        if (MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveTutorialID() == "pierPVPUnlock") {
            // Shown once through the done flag.
            if (MonoSingletonAuto<TutorialEventManager>.Instance.CheckAndSetDone("donePierPVPShowAll") == false) {
                TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_PierPVPUnlock2");
            }
        }
    }

    /// <summary>Do PVP pier unlocked warning 3.</summary>
    public static void DoPierPVPUnlock3() {
        if (MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveTutorialID() == "pierPVPUnlock") {
            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_PierPVPUnlock3");
            MonoSingletonAuto<TutorialEventManager>.Instance.Consume("pierPVPUnlock");
            UITutorialArrow.Remove();
        }
    }

    /// <summary>Do mission barracks unlocked warning - after opening missions page with barracks.</summary>
    public static void DoBarracksUnlocked() {
        if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("barracksUnlocked") == true) {
            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_BarracksUnlocked");
            MonoSingletonAuto<TutorialEventManager>.Instance.Consume("barracksUnlocked");
        }
    }

    /// <summary>Do first-ever squad sell warning.</summary>
    public static void DoFirstSquadSell() {
        if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("firstSquadSell") == true) {
            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_FirstSquadSell");
            MonoSingletonAuto<TutorialEventManager>.Instance.Consume("firstSquadSell");
        }
    }

    /// <summary>Do first-ever raise land warning.</summary>
    public static void DoFirstRaiseLand() {
        if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("firstRaiseLand") == true) {
            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_FirstRaiseLand");
            MonoSingletonAuto<TutorialEventManager>.Instance.Consume("firstRaiseLand");
        }
    }

    /// <summary>Do gacha Nag.</summary>
    public static bool DoGachaNag() {
        // Requires a free gacha and an HQ level at or above the meta constant.
        if (NotifyIcon_Gacha.GetHasFreeGachaAvailable() && 
            MonoSingletonAuto<ProfileManager>.Instance.GetHQLevel() >= MetaConstsManager.metaConsts.minLevelForGachaMode) {
            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_GachaNag");
            UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.FreeGacha;
            return true;
        }
        return false;
    }

    /// <summary>Do squad level Nag.</summary>
    public static bool DoSquadLevelNag() {
        if (!MonoSingletonAuto<TutorialEventManager>.Instance.IsCompleteEither("promoteSquad")) {
            return false;
        }

        foreach (MetaCard mc in MonoSingletonAuto<ProfileManager>.Instance.SquadCards()) {
            // Takes the first idle card with a single name:n cost where the held amount is
            // strictly above n, so 101 against 100 nags and 100 does not. Yes goes to that card,
            // and No closes the dialog.
            if (mc.TimeTillUpgrade().TotalSeconds == 0.0) {
                SquadCardDefinition sqCd = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(mc.FID);
                if (sqCd != null && sqCd.levelUpCost != null && sqCd.levelUpCost.Length == 1) {
                    string[] bits = sqCd.levelUpCost[0].Split(new char[] { ':' });
                    if (bits.Length == 2) {
                        int szLevelUp = 0;
                        if (int.TryParse(bits[1], out szLevelUp) && MonoSingletonAuto<ProfileManager>.Instance.Commodity(bits[0]) > szLevelUp) {
                            // The lambda captures this card for the yes answer.
                            MetaCard cmCopy = mc;
                            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_SquadLevelNag", null, 0.5f, "TUTORIALDIALOG_Yes", "TUTORIALDIALOG_No",
                                () => GoToSquadCard(cmCopy),
                                () => CloseTutorialDialog(null));
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>Do squad promotion Nag.</summary>
    public static bool DoSquadPromoteNag() {
        if (!MonoSingletonAuto<TutorialEventManager>.Instance.IsCompleteEither("promoteSquad")) {
            return false;
        }

        // If promotion is explicitly available elsewhere via timewarp, we'll keep quiet.
        if (MonoSingletonAuto<ProfileManager>.Instance.GetUpgradeCard(ProfileManager.SquadCardType) != null)
        {
            // Holding an upgrade card of squad type suppresses the nag.
            return false;
        }

        foreach (MetaCard mc in MonoSingletonAuto<ProfileManager>.Instance.SquadCards()) {
            if (mc.TimeTillUpgrade().TotalSeconds == 0.0) {
                SquadCardDefinition sqCd = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(mc.FID);
                if (sqCd != null && string.IsNullOrEmpty(sqCd.levelUpID) == false) {
                    SquadCardDefinition promoteCandidateCard = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(sqCd.levelUpID);
                    // Must be able to afford promotion and be in a position to promote (players can upgrade off-rank cards)
                    if (promoteCandidateCard != null && promoteCandidateCard.rank > sqCd.rank) {
                        // Only cards whose levelUpID points to a higher rank reach here. Commodity
                        // costs need strictly more than the amount (100 needed with 100 held
                        // fails), squad costs need the card to be found, and other costs are
                        // ignored.
                        bool eligibleForPromotion = true;
                        foreach (string cost in sqCd.levelUpCost) {
                            if (cost.StartsWith("commodity")) {
                                string[] bits = cost.Split(new char[] { ':' });
                                if (bits.Length == 2) {
                                    int need;
                                    if (int.TryParse(bits[1], out need) && MonoSingletonAuto<ProfileManager>.Instance.Commodity(bits[0]) <= need) {
                                        eligibleForPromotion = false;
                                    }
                                }
                            }
                            else if (cost.StartsWith("squad")) {
                                // If we need a squad we don't have then we're not eligible
                                if (MonoSingletonAuto<ProfileManager>.Instance.FindCard(cost) == null) {
                                    eligibleForPromotion = false;
                                }
                            }
                        }

                        if (eligibleForPromotion) {
                            MetaCard cmCopy = mc;
                            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_SquadPromoteNag", null, 0.5f, "TUTORIALDIALOG_Yes", "TUTORIALDIALOG_No",
                                () => GoToSquadCard(cmCopy),
                                () => CloseTutorialDialog(null));
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>Go to squad card.</summary>
    public static void GoToSquadCard(MetaCard mc) {
        TutorialDialog.CloseTutorialDialog();
        // The squad screen reads the card's IID from this static field after the mode change.
        MenuMode_SquadMember.squadCardIID = mc.IID;
        MenuController.TransitionToMode(MenuController.MenuModes.squadMember);
    }

    /// <summary>Do hero point assignment Nag.</summary>
    public static bool DoHeroPointsNag() {
        if (MonoSingletonAuto<ProfileManager>.Instance.HeroPoints() > 0 &&
                MonoSingletonAuto<TutorialEventManager>.Instance.IsCompleteEither("heroPoints")) {
            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_HeroPointsNag", null, 0.5f, "TUTORIALDIALOG_Yes", "TUTORIALDIALOG_No",
                            () => GoToHeroPoints(),
                            () => CloseTutorialDialog(null));
            return true;
        }
        return false;
    }

    /// <summary>Go to hero points.</summary>
    public static void GoToHeroPoints() {
        TutorialDialog.CloseTutorialDialog();
        MenuController.TransitionToMode(MenuController.MenuModes.attributes);
    }

    /// <summary>Do gold accumulated Nag.</summary>
    public static bool DoGoldNag() {
        // No free builder, or any idle affordable building, means no nag. Otherwise, including
        // when there are no building cards at all, the nag offers the archipelago.
        if (MonoSingletonAuto<ProfileManager>.Instance.BuildersAvailable() <= 0) {
            return false;
        }

        foreach (MetaCard mc in MonoSingletonAuto<ProfileManager>.Instance.BuildingCards()) {
            BuildingCardDefinition sqCd = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<BuildingCardDefinition>(mc.FID);
            if (sqCd != null) {
                if (mc.TimeTillUpgrade().TotalSeconds == 0.0 && MenuMode_MainMenu.IsBuildingAffordable(sqCd)) {
                    return false;
                }
            }
        }

        TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_GoldNag", null, 0.5f, "TUTORIALDIALOG_Yes", "TUTORIALDIALOG_No",
                        () => GoToArchipelago(),
                        () => CloseTutorialDialog(null));
        return true;
    }

    /// <summary>Go to Archipelago to enter missions.</summary>
    public static void GoToArchipelago() {
        TutorialDialog.CloseTutorialDialog();
        MenuController.TransitionToMode(MenuController.MenuModes.archipelago);
    }

    /// <summary>Do ask for game rating</summary>
    public static bool DoRateGame() {
        if (MonoSingletonAuto<TutorialEventManager>.Instance.IsActive("rateGame")) {
            TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_RateGame", null, 0.5f, "TUTORIALDIALOG_Love", "TUTORIALDIALOG_Hate",
                                                    () => DoLoveGame(),
                                                    () => DoHateGame());
            // Consumed as soon as the question is asked, so the rating question shows once
            // whatever the answer.
            MonoSingletonAuto<TutorialEventManager>.Instance.Consume("rateGame");
            return true;
        }
        return false;
    }

    /// <summary>User seems to love the game</summary>
    public static void DoLoveGame() {
        // A positive answer leads to a second yes/no question asking the player to rate the game.
        TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_RateGame_Love", null, 0.5f, "TUTORIALDIALOG_Yes", "TUTORIALDIALOG_No",
                                                () => GoRateGame(),
                                                () => CloseTutorialDialog(null));
    }

    /// <summary>Take user to the platform rating page</summary>
    private static void GoRateGame() {
        // Opens the platform's review page through the Android plugin call.
        Prime31.EtceteraAndroid.openReviewPageInPlayStore(false);
    }

    /// <summary>User isn't pleased with the game</summary>
    private static void DoHateGame() {
        // A negative answer offers the feedback screen through a second yes/no question.
        TutorialDialog.OpenTutorialConversation("TUTORIALDIALOG_RateGame_Hate", null, 0.5f, "TUTORIALDIALOG_Yes", "TUTORIALDIALOG_No",
                                                () => GoFeedback(),
                                                () => CloseTutorialDialog(null));
    }

    /// <summary>Give feedback to the development team</summary>
    private static void GoFeedback() {
        // Opens the feedback screen.
        HockeyAppAndroid.ShowFeedbackActivity();
    }
}
