/*
 * Runs the options menu screen: a single menu mode that owns a tab bar and three page objects
 * (help, settings and social), each bound to a grid under the MenuScene_Options scene root. Awake
 * binds the tabs and pages once and fills a Page-to-page lookup. Begin selects the Settings tab,
 * installs every page's button handlers and lets each page refresh its UI; End removes the
 * handlers and the back-button hooks before calling the base. A tab click sets currentPage and
 * collapses all but the chosen page, and each Update forwards only to that page. The back button
 * goes through the settings page, which either leaves the mode directly or first offers to apply a
 * changed language by restarting the menu.
 */
using System;
using System.Collections.Generic;

public sealed class MenuMode_Options : MenuMode
{
    /// <summary>
    /// Scene name with three uses: finding the scene root in Awake, forcing a UI root update at the
    /// end of Begin, and serving as the only entry DoEnumerateScenes returns.
    /// </summary>
    public static readonly string modeScene = "MenuScene_Options";

    /// <summary>
    /// Stays None until OnClickTab runs. None has no entry in pageLookup, so until then Update
    /// forwards to no page.
    /// </summary>
    private Page currentPage = Page.None;

    /// <summary>
    /// Tab IDs are the integer values of Page, so OnClickTab can cast the ID it receives straight
    /// back to a Page.
    /// </summary>
    private XUITabBar tabBar = new XUITabBar();
    private PageHelp  pageHelp = new PageHelp();
    private PageSettings pageSettings = new PageSettings();
    private PageSocial pageSocial = new PageSocial();

    /// <summary>
    /// Filled once in Awake and read by Update. Dictionary.Add throws on a repeated key, so Awake
    /// must run only once per instance.
    /// </summary>
    private Dictionary<Page, PageBase> pageLookup = new Dictionary<Page, PageBase>();

    //
    // Construction / Destruction

    // Awake
    public override void Awake(MenuController menuController)
    {
        base.Awake(menuController);

        // Get scene roots
        UnityEngine.GameObject goRoot = MenuController.GetSceneRootNode(modeScene);

        // Bind tabs
        this.tabBar.AddTabButton(Helper.FindInChildren<UIButton>(goRoot, "Button: Tab Help"), (int)Page.Help);
        this.tabBar.AddTabButton(Helper.FindInChildren<UIButton>(goRoot, "Button: Tab Settings"), (int)Page.Settings);
        this.tabBar.AddTabButton(Helper.FindInChildren<UIButton>(goRoot, "Button: Tab Social"), (int)Page.Social);
        // OnClickTab receives the ID registered above for the clicked tab: 1 for Help, 2 for
        // Settings or 3 for Social.
        this.tabBar.SetEventHandler(this.OnClickTab);

        // Bind pages
        this.pageHelp.Bind(Helper.FindInChildren<UIElement>(goRoot, "Grid: Page Help"));
        // Each page keeps its grid as uiRoot and looks up its own controls beneath it, so these
        // child names must match the scene objects exactly.
        this.pageSettings.Bind(Helper.FindInChildren<UIElement>(goRoot, "Grid: Page Settings"));
        this.pageSocial.Bind(Helper.FindInChildren<UIElement>(goRoot, "Grid: Page Social"));

        // Only these three keys exist. Page.None, or any other value cast from a tab ID, fails
        // TryGetValue in Update.
        this.pageLookup.Add(Page.Help,     this.pageHelp);
        this.pageLookup.Add(Page.Settings, this.pageSettings);
        this.pageLookup.Add(Page.Social,   this.pageSocial);
    }

    //
    // MenuMode overrides

    public override void Begin(MenuController menuController, int prevMode)
    {
        // The Settings tab is selected and the handlers are installed before the pages refresh,
        // and ForceUIRootUpdate runs last, after every page has written its new state.
        base.Begin(menuController, prevMode);

        // Init MenuScene
        this.InitMenuScene(menuController);

        // Install event handlers
        this.AddButtonHandlers();

        // Configure pages
        this.pageHelp.OnBegin();
        // Help and Settings reload state here that can change while the mode is away, such as the
        // visibility mask, profile ID, toggles and language list. Binding happens only once, in
        // Awake. Social uses the empty base hook.
        this.pageSettings.OnBegin();
        this.pageSocial.OnBegin();

        // Config dialog hooks
        ModalTopStripDialog.ShowBackButton(this.OnClickClose);
        // The top strip's back button is routed to OnClickClose, and the bottom strip is put into
        // back-button use. End undoes both, with HideBackButton and LeaveUsingBackButton.
        ModalBottomStripDialog.EnterUsingBackButton(true);

        // Update UI
        MenuController.ForceUIRootUpdate(MenuMode_Options.modeScene);
    }

    /// <summary>
    /// Undoes Begin: every page's handlers are removed and both strip hooks are released, and only
    /// then is base.End called.
    /// </summary>
    public override void End(MenuController menuController, int nextMode)
    {
        // Remove event handlers
        this.RemoveButtonHandlers();

        // End pages
        this.pageHelp.OnEnd();
        this.pageSettings.OnEnd();
        this.pageSocial.OnEnd();

        // Config dialog hooks
        ModalTopStripDialog.HideBackButton();
        ModalBottomStripDialog.LeaveUsingBackButton();

        base.End(menuController, nextMode);
    }

    /// <summary>
    /// Pages get OnShutdown before the base shutdown. None of the three pages overrides it, so
    /// these calls reach the empty PageBase hook.
    /// </summary>
    public override void Shutdown(MenuController menuController)
    {
        // Shutdown pages
        this.pageHelp.OnShutdown();
        this.pageSettings.OnShutdown();
        this.pageSocial.OnShutdown();

        base.Shutdown(menuController);
    }

    //
    // MenuMode_Options methods

    // Awake
    private void InitMenuScene(MenuController menuController)
    {
        // Kick it off with the Settings tab
        this.tabBar.SelectTab((int)Page.Settings, true);
    }

    // Update
    public override void Update(MenuController menuController)
    {
        // Of the three pages, only Settings overrides Update. Its polling of the login labels
        // therefore runs only while the Settings tab is the current page.
        base.Update(menuController);

        // Update page, if any
        PageBase pageCurrent = null;
        // When currentPage is None, or any value outside the lookup, TryGetValue leaves
        // pageCurrent null and no page is updated.
        if (this.pageLookup.TryGetValue(this.currentPage, out pageCurrent))
        {
            pageCurrent.Update();
        }
    }

    //
    // EventHandlers

    private void AddButtonHandlers()
    {
        // Called from Begin. RemoveButtonHandlers below must stay its mirror, so that End releases
        // every handler installed here.
        this.pageHelp.AddButtonHandlers();
        this.pageSettings.AddButtonHandlers();
        this.pageSocial.AddButtonHandlers();
    }

    private void RemoveButtonHandlers()
    {
        this.pageHelp.RemoveButtonHandlers();
        this.pageSettings.RemoveButtonHandlers();
        this.pageSocial.RemoveButtonHandlers();
    }

    // OnClick
    private void OnClickTab(int tabID)
    {
        // Set page
        this.currentPage = (Page)tabID;

        // Update visible pane 
        this.pageHelp.SetActive(this.currentPage == Page.Help);
        // Together with the Help call above, exactly one page ends up visible for tab IDs 1 to 3.
        // Any other ID collapses all three pages and leaves Update with no page.
        this.pageSettings.SetActive(this.currentPage == Page.Settings);
        this.pageSocial.SetActive(this.currentPage == Page.Social);
    }

    /// <summary>
    /// Back-button handler installed in Begin. Leaving the mode is handed to the settings page so
    /// that a pending language change can be confirmed first.
    /// </summary>
    private void OnClickClose(UIControl uiControl)
    {
        this.pageSettings.OnClickClose();
    }

    /// <summary>
    /// Reports the one scene this mode needs, the same scene Awake searched for its root.
    /// </summary>
    protected override string[] DoEnumerateScenes()
    {
        string[] result =
        {
            modeScene,
        };

        return result;
    }

    public override void OnBeginTransitionOut()
    {
        base.OnBeginTransitionOut();
    }

    //
    // PageBase

    private class PageBase
    {
        /// <summary>
        /// Null until Bind runs, so SetActive must not be called on a page that Awake has not bound
        /// yet.
        /// </summary>
        public UIElement uiRoot = null;

        // Construction / Destruction
        public PageBase()
        {
        }

        // Bind
        public virtual void Bind(UIElement uiRoot)
        {
            // Derived pages call this first, so uiRoot is set before they search beneath it.
            this.uiRoot = uiRoot;
        }

        // OnBegin
        public virtual void OnBegin()
        {
        }

        // OnEnd
        public virtual void OnEnd()
        {
        }

        // OnShutdown
        public virtual void OnShutdown()
        {
        }

        // AddButtonHandlers
        public virtual void AddButtonHandlers()
        {
        }

        // RemoveButtonHandlers
        public virtual void RemoveButtonHandlers()
        {
        }

        // Update
        public virtual void Update()
        {
        }

        // SetActive
        public virtual void SetActive(bool active)
        {
            // Inactive pages are collapsed. The active page is made visible and then laid out in
            // the block below.
            this.uiRoot.Visibility = active ? UIElement.VisibilityType.Visibile : UIElement.VisibilityType.Collapsed;

            // Only a newly shown page is re-measured. Its whole subtree is invalidated for measure
            // and then updated at once, instead of waiting for the regular UI pass.
            if (active == true)
            {
                // Kick off layout manually
                this.uiRoot.InvalidateRecursive(UIElement.InvalidateFlags.Measure, true);

                // Split the damn pixel early
                this.uiRoot.ForceUpdate();
            }
        }
    }

    // PageHelp
    private class PageHelp : PageBase
    {
        /// <summary>
        /// These four grids are shown or collapsed in OnBegin, one bit of the visibility mask each.
        /// </summary>
        private UIElement       uiElementFAQ          = null;
        private UIElement       uiElementForum        = null;
        private UIElement       uiElementReportIssue  = null;
        private UIElement       uiElementUpdates      = null;
        /// <summary>
        /// Filled on every OnBegin with the profile's AdminID, the version string and the ad
        /// network text.
        /// </summary>
        private UITextBlock     uiTextBlockPlayerUID  = null;
        private UITextBlock     uiTextBlockVersion    = null;
        private UITextBlock     uiTextBlockExternal   = null;

        /// <summary>
        /// Help row: each button opens a web page taken from meta consts, except Report Issue,
        /// which composes an email.
        /// </summary>
        private XUIButton       buttonFAQ             = new XUIButton();
        private XUIButton       buttonForum           = new XUIButton();
        private XUIButton       buttonReportIssue     = new XUIButton();
        private XUIButton       buttonUpdates         = new XUIButton();

        /// <summary>
        /// Legal row: Legal switches to the optionsLegal menu mode, and the other two buttons open
        /// web pages.
        /// </summary>
        private XUIButton       buttonLegal           = new XUIButton();
        private XUIButton       buttonPrivacyPolicy   = new XUIButton();
        private XUIButton       buttonTermsOfService  = new XUIButton();

        public override void Bind(UIElement uiRoot)
        {
            base.Bind(uiRoot);

            // Each wrapper gets its scene control, its click callback and border-colour animation
            // here. InstallEventHandlers is called separately, from AddButtonHandlers during
            // Begin.
            this.buttonFAQ.Bind(Helper.FindInChildren<UIButton>(uiRoot, "Button: FAQ"), this.OnClickFAQ, XUIButton.StateType.AnimateBorderColours);
            this.buttonForum.Bind(Helper.FindInChildren<UIButton>(uiRoot, "Button: Forum"), this.OnClickForum, XUIButton.StateType.AnimateBorderColours);
            this.buttonReportIssue.Bind(Helper.FindInChildren<UIButton>(uiRoot, "Button: ReportIssue"), this.OnClickReportIssue, XUIButton.StateType.AnimateBorderColours);
            this.buttonUpdates.Bind(Helper.FindInChildren<UIButton>(uiRoot, "Button: Updates"), this.OnClickUpdates, XUIButton.StateType.AnimateBorderColours);

            this.buttonLegal.Bind(Helper.FindInChildren<UIButton>(uiRoot, "Button: Legal"), this.OnClickLegal, XUIButton.StateType.AnimateBorderColours);
            this.buttonPrivacyPolicy.Bind(Helper.FindInChildren<UIButton>(uiRoot, "Button: PrivacyPolicy"), this.OnClickPrivacyPolicy, XUIButton.StateType.AnimateBorderColours);
            this.buttonTermsOfService.Bind(Helper.FindInChildren<UIButton>(uiRoot, "Button: TermsOfService"), this.OnClickTermsOfService, XUIButton.StateType.AnimateBorderColours);

            // Resolved once. OnBegin writes to these grids and text blocks on every Begin without
            // a null check, so these names must exist in the scene.
            this.uiElementFAQ = Helper.FindInChildren<UIElement>(uiRoot, "Grid: FAQ");
            this.uiElementForum = Helper.FindInChildren<UIElement>(uiRoot, "Grid: Forum");
            this.uiElementReportIssue = Helper.FindInChildren<UIElement>(uiRoot, "Grid: ReportIssue");
            this.uiElementUpdates = Helper.FindInChildren<UIElement>(uiRoot, "Grid: Updates");

            this.uiTextBlockPlayerUID = Helper.FindInChildren<UITextBlock>(uiRoot, "TextBlock: PlayerUID");
            this.uiTextBlockVersion = Helper.FindInChildren<UITextBlock>(uiRoot, "TextBlock: Version");
            this.uiTextBlockExternal = Helper.FindInChildren<UITextBlock>(uiRoot, "TextBlock: External");
        }

        public override void OnBegin()
        {
            base.OnBegin();

            // The low four bits of optionsHAS_VisibilityMask each show one grid: 1 FAQ, 2 Forum, 4
            // Report Issue, 8 Updates. A mask of 5 shows FAQ and Report Issue and collapses Forum
            // and Updates; higher bits are ignored.
            this.uiElementFAQ.Visibility = ((MetaConstsManager.metaConsts.optionsHAS_VisibilityMask & 1) != 0) ? UIElement.VisibilityType.Visibile : UIElement.VisibilityType.Collapsed;
            this.uiElementForum.Visibility = ((MetaConstsManager.metaConsts.optionsHAS_VisibilityMask & 2) != 0) ? UIElement.VisibilityType.Visibile : UIElement.VisibilityType.Collapsed;
            this.uiElementReportIssue.Visibility = ((MetaConstsManager.metaConsts.optionsHAS_VisibilityMask & 4) != 0) ? UIElement.VisibilityType.Visibile : UIElement.VisibilityType.Collapsed;
            this.uiElementUpdates.Visibility = ((MetaConstsManager.metaConsts.optionsHAS_VisibilityMask & 8) != 0) ? UIElement.VisibilityType.Visibile : UIElement.VisibilityType.Collapsed;

            // Read from the current profile on each Begin, so a profile change made while the mode
            // was away shows up the next time it opens.
            this.uiTextBlockPlayerUID.Text = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().AdminID;
            this.uiTextBlockVersion.Text = this.GetVersionText();
            this.uiTextBlockExternal.Text = this.GetExternalProviderText();
        }

        public override void AddButtonHandlers()
        {
            base.AddButtonHandlers();

            // Install "Help" handlers
            this.buttonFAQ.InstallEventHandlers();
            this.buttonForum.InstallEventHandlers();
            this.buttonReportIssue.InstallEventHandlers();
            this.buttonUpdates.InstallEventHandlers();

            // Install "Legal" handlers
            this.buttonLegal.InstallEventHandlers();
            this.buttonPrivacyPolicy.InstallEventHandlers();
            this.buttonTermsOfService.InstallEventHandlers();
        }

        public override void RemoveButtonHandlers()
        {
            base.RemoveButtonHandlers();

            // Remove "Help" handlers
            this.buttonFAQ.RemoveEventHandlers();
            this.buttonForum.RemoveEventHandlers();
            this.buttonReportIssue.RemoveEventHandlers();
            this.buttonUpdates.RemoveEventHandlers();

            // Remove "Legal" handlers
            this.buttonLegal.RemoveEventHandlers();
            this.buttonPrivacyPolicy.RemoveEventHandlers();
            this.buttonTermsOfService.RemoveEventHandlers();
        }

        /// <summary>
        /// Web-page handlers pass a URL from meta consts to MenuMode_Helpers.ViewWebPage, and the
        /// clicked control argument is ignored.
        /// </summary>
        private void OnClickForum(UIControl uiControl)
        {
            MenuMode_Helpers.ViewWebPage(MetaConstsManager.metaConsts.optionsURL_Forums);
        }

        private void OnClickFAQ(UIControl uiControl)
        {
            MenuMode_Helpers.ViewWebPage(MetaConstsManager.metaConsts.optionsURL_FAQ);
        }

        private void OnClickUpdates(UIControl uiControl)
        {
            MenuMode_Helpers.ViewWebPage(MetaConstsManager.metaConsts.optionsURL_Updates);
        }

        private void OnClickLegal(UIControl uiControl)
        {
            // Unlike the other Help buttons, this one changes menu mode instead of opening a URL.
            MenuController.TransitionToMode(MenuController.MenuModes.optionsLegal);
        }

        private void OnClickPrivacyPolicy(UIControl uiControl)
        {
            MenuMode_Helpers.ViewWebPage(MetaConstsManager.metaConsts.optionsURL_PrivacyPolicy);
        }

        private void OnClickTermsOfService(UIControl uiControl)
        {
            MenuMode_Helpers.ViewWebPage(MetaConstsManager.metaConsts.optionsURL_TermsOfService);
        }

        private void OnClickReportIssue(UIControl uiControl)
        {
            // Without an email composer, the player gets a single-button dialog instead of an
            // email.
            if (ZALVATIAEmailManager.IsEmailAvailable())
            {
                string emailAddress = string.Empty;
                // Subject and body start as localized templates. Tokens such as <PLAYERID> and
                // <VERSION> are replaced below, and a template without a given token comes back
                // from Replace unchanged.
                string emailSubject = TextManager.Msg("OPTIONS_ReportAnIssue_Email_Subject");
                string emailBody = TextManager.Msg("OPTIONS_ReportAnIssue_Email_Message");

                {
                    // Append Android device model information to the string that Unity is providing
                    string device = (AndroidSystemInfo.Device ?? string.Empty);
                    string hardware = (AndroidSystemInfo.Hardware ?? string.Empty);
                    // Null Android properties become empty strings, so the field always keeps its
                    // two '|' separators. A model with neither device nor hardware values yields
                    // the model name followed by '||'.
                    string deviceModel = (UnityEngine.SystemInfo.deviceModel + '|' + device + '|' + hardware);
                    // The subject receives only the player ID, while the body receives every
                    // token.
                    emailSubject = emailSubject.Replace("<PLAYERID>", MonoSingletonAuto<ProfileManager>.Instance.GetProfile().AdminID.ToString());
                    emailBody = emailBody.Replace("<DEVICETYPE>", deviceModel);
                    emailBody = emailBody.Replace("<LANGUAGE>", TextManager.GetLanguage());
                    emailBody = emailBody.Replace("<OSVERSION>", UnityEngine.SystemInfo.operatingSystem);
                    emailBody = emailBody.Replace("<PLAYERID>", MonoSingletonAuto<ProfileManager>.Instance.GetProfile().AdminID.ToString());
                    // UTC timestamp on a 24-hour clock with zero-padded fields, so 2:05:09 PM UTC
                    // prints as 14:05:09 after the date.
                    emailBody = emailBody.Replace("<UTCTIME>", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
                    // The same version and ad network strings that OnBegin shows on the page.
                    emailBody = emailBody.Replace("<VERSION>", this.GetVersionText());
                    emailBody = emailBody.Replace("<EXTERNAL>", this.GetExternalProviderText());
                    emailBody = emailBody.Replace("<COUNTRY>", MonoSingletonAuto<LanguageManager>.Instance.SystemCountryCode);

                    string platformTag = string.Empty;

                    // The recipient comes from options_ReportEmail, and the platform tag is always
                    // Android.
                    emailAddress = MetaConstsManager.metaConsts.options_ReportEmail;
                    platformTag = "Android";
                    
                    emailBody = emailBody.Replace("<PLATFORM>", platformTag);
                    // The hash is taken last, over the finished body, which still contains the
                    // <HASH> token itself, so every earlier substitution affects it. The cast to
                    // uint prints a negative hash code as its unsigned value: -1 becomes
                    // 4294967295.
                    emailBody = emailBody.Replace("<HASH>", ((uint)emailBody.GetHashCodeMonoMethod()).ToString());

                }

                // The composer receives the finished address, subject and body.
                ZALVATIAEmailManager.ShowComposer(emailAddress, emailSubject, emailBody);
            }
            else
            {
                // Because the email composer isn't a pop up on Android (springs to a new app) it is likely OK to show a bluescreen dialog

                ModalGenericDialog dialog = ModalGenericDialog.FetchDialog();
                // If FetchDialog returns null, the player sees nothing at all.
                if (dialog != null)
                {
                    // Neither an action handler nor a close handler is set, so this dialog only
                    // informs.
                    dialog.SetActionHandler(null, true);
                    dialog.SetCloseHandler(null, true);
                    dialog.InvokeDialog(
                                        TextManager.Msg("OPTIONS_ReportAnIssue_NoEmail_Title"),
                                        TextManager.Msg("OPTIONS_ReportAnIssue_NoEmail_Prompt"),
                                        TextManager.Msg("OPTIONS_ReportAnIssue_NoEmail_ButtonText"),
                                        null,
                                        Layers.User_UIBluescreen);
                }
            }
        }

        /// <summary>
        /// Builds "bundle-global-server : levels", with the memory and performance levels run
        /// together and no separator. On the production server with levels 2 and 1, the string ends
        /// "-P : 21".
        /// </summary>
        private string GetVersionText()
        {
            string metaServerTag;
            switch (MonoSingletonAuto<ServerDataManager>.Instance.metaServer)
            {
                // Any server value without its own case shows "?".
                default:
                    metaServerTag = "?";
                    break;
                case ServerDataManager.MetaServers.GAEInternalDevelopment:
                    metaServerTag = "IntDev";
                    break;
                case ServerDataManager.MetaServers.GAEExternalDemo:
                    metaServerTag = "ExtDem";
                    break;
                case ServerDataManager.MetaServers.GAEExternalStaging:
                    metaServerTag = "ExtStg";
                    break;
                case ServerDataManager.MetaServers.GAEExternalQA:
                    metaServerTag = "ExtQA";
                    break;
                case ServerDataManager.MetaServers.GAEExternalProduction:
                    metaServerTag = "P";
                    break;
            }
            string result = string.Format("{0}-{1}-{2} : {3}{4}", ZALVATIAAnalyticsManager.BundleVersion, GlobalVersion.Version, metaServerTag, DeviceSettings.DeviceCapsMemLevel, DeviceSettings.DeviceCapsPerfLevel);
            return result;
        }

        private string GetExternalProviderText()
        {
            // The ad network enum is printed as its integer value, so a network whose underlying
            // value is 3 gives "A: 3".
            string result = string.Format("A: {0}", (int)MonoSingletonAuto<ZALVATIAAdManager>.Instance.adNetwork);
            return result;
        }
    }

    // PageSettings
    private class PageSettings : PageBase
    {
        /// <summary>
        /// Green and red borders are for the on/off toggles, blue and red for the login buttons,
        /// and tick and cross for the on/off icons.
        /// </summary>
        private readonly string atlasSpriteBorderGreen = "Button_Green";
        private readonly string atlasSpriteBorderBlue  = "Button_Blue";
        private readonly string atlasSpriteBorderRed   = "Button_Red";
        private readonly string atlasSpriteTick        = "Image_Tick";
        private readonly string atlasSpriteCross       = "Image_Close";

        /// <summary>
        /// The language border uses the default colour while the browsed language equals the one
        /// active at Begin, and the changed colour otherwise.
        /// </summary>
        private readonly UnityEngine.Color  colorLanguageBorderDefault = new UnityEngine.Color32(177, 159, 108, 255);
        private readonly UnityEngine.Color  colorLanguageBorderChanged = new UnityEngine.Color32(135, 224, 106, 255);

        /// <summary>
        /// Images and borders are drawn by PopulateDynamic and Update, not by Bind.
        /// </summary>
        private XUIButton       buttonFacebook          = new XUIButton();
        private XUIButton       buttonGameCenterGoogle  = new XUIButton();
        private XUIButton       buttonLeftHanded        = new XUIButton();
        private XUIButton       buttonMusic             = new XUIButton();
        private XUIButton       buttonSFX               = new XUIButton();
        private XUIButton       buttonAimAbove          = new XUIButton();
        private XUIButton       buttonChatMutes         = new XUIButton();
        private XUIButton       buttonNotifications     = new XUIButton();

        /// <summary>
        /// languageIndexDefault is the index of the game language at Begin, and languageIndex is
        /// where the player has browsed to. The change is applied only after confirmation, in
        /// OnClickClose.
        /// </summary>
        private int languageIndexDefault    = 0;
        private int languageIndex           = 0;

        /// <summary>
        /// Supported language types in meta-consts order, rebuilt on every Begin.
        /// </summary>
        private List<string> languageList   = new List<string>();

        private XUIButton       buttonLanguagePrev  = new XUIButton();
        private XUIButton       buttonLanguageNext  = new XUIButton();

        private UIBorder        uiBorderLanguage        = null;
        private UISystemText    uiSystemTextLanguage    = null;

        private UIImage         uiImageGameCenterGoogle = null;
        private UITextBlock     textBlockGCGPrompt      = null;
        private UITextBlock     textBlockGameCenterGoogle   = null;
        private UITextBlock     textBlockFacebook       = null;

        /// <summary>
        /// Last-seen login states for Update's change detection. The has flags are cleared in
        /// OnBegin, so the first Update after each Begin repaints both login buttons.
        /// </summary>
        private bool hasLastGoodIsActiveGameCenterGoogle    = false;
        private bool lastGoodIsActiveGameCenterGoogle       = false;
        private bool hasLastGoodIsActiveFacebook            = false;
        private bool lastGoodIsActiveFacebook               = false;

        // Bind
        public override void Bind(UIElement uiRoot)
        {
            base.Bind(uiRoot);

            this.buttonFacebook.Bind(Helper.FindInChildren<UIButton>(uiRoot, "Button: Facebook"), this.OnClickFacebook, XUIButton.StateType.AnimateBorderColours);
            this.buttonGameCenterGoogle.Bind(Helper.FindInChildren<UIButton>(uiRoot, "Button: GameCenterGoogle"), this.OnClickGameCenterGoogle, XUIButton.StateType.AnimateBorderColours);
            this.buttonLeftHanded.Bind(Helper.FindInChildren<UIButton>(uiRoot, "Button: LeftHanded"), this.OnClickLeftHanded, XUIButton.StateType.AnimateBorderColours);
            this.buttonMusic.Bind(Helper.FindInChildren<UIButton>(uiRoot, "Button: Music"), this.OnClickMusic, XUIButton.StateType.AnimateBorderColours);
            this.buttonSFX.Bind(Helper.FindInChildren<UIButton>(uiRoot, "Button: SFX"), this.OnClickSFX, XUIButton.StateType.AnimateBorderColours);
            this.buttonAimAbove.Bind(Helper.FindInChildren<UIButton>(uiRoot, "Button: AimAbove"), this.OnClickAimAbove, XUIButton.StateType.AnimateBorderColours);
            this.buttonChatMutes.Bind(Helper.FindInChildren<UIButton>(uiRoot, "Button: ChatMutes"), this.OnClickChatMutes, XUIButton.StateType.AnimateBorderColours);
            this.buttonNotifications.Bind(Helper.FindInChildren<UIButton>(uiRoot, "Button: Notifications"), this.OnClickNotifications, XUIButton.StateType.AnimateBorderColours);

            // Language picker: a bordered text showing the browsed language, plus previous and
            // next buttons.
            this.uiBorderLanguage = Helper.FindInChildren<UIBorder>(uiRoot, "Border: Language");
            this.uiSystemTextLanguage = Helper.FindInChildren<UISystemText>(uiRoot, "SystemText: Language");
            this.buttonLanguagePrev.Bind(Helper.FindInChildren<UIButton>(uiRoot, "Button: Previous Language"), this.OnClickLanguagePrev, XUIButton.StateType.AnimateBorderColours);
            this.buttonLanguageNext.Bind(Helper.FindInChildren<UIButton>(uiRoot, "Button: Next Language"), this.OnClickLanguageNext, XUIButton.StateType.AnimateBorderColours);

            // Update skips a login button whose text block was not found here. It checks both text
            // blocks for null before using them.
            this.uiImageGameCenterGoogle = Helper.FindInChildren<UIImage>(uiRoot, "Image: GameCenterGoogle");
            this.textBlockGCGPrompt = Helper.FindInChildren<UITextBlock>(uiRoot, "TextBlock: GCG_Prompt");
            this.textBlockGameCenterGoogle = Helper.FindInChildren<UITextBlock>(uiRoot, "TextBlock: GameCenterGoogle");
            this.textBlockFacebook = Helper.FindInChildren<UITextBlock>(uiRoot, "TextBlock: Facebook");
        }

        // OnBegin
        public override void OnBegin()
        {
            base.OnBegin();

            // Prompt text and icon are set to the Android Google Play variants on each Begin.
            this.textBlockGCGPrompt.TextManagerMessage = "OPTIONS_GameCenterGoogle_Prompt_Android";
            this.uiImageGameCenterGoogle.AtlasSprite = "Social_GooglePlay";

            // Makes the next Update repaint both login buttons, whatever states were seen before.
            this.hasLastGoodIsActiveGameCenterGoogle    = false;
            this.hasLastGoodIsActiveFacebook            = false;

            // The list is rebuilt from scratch. Only names that LanguageDic contains and marks
            // isSupported are kept, and info.languageType is stored rather than the key. An
            // available list of three with one unsupported entry leaves two.
            this.languageList.Clear();

            foreach (string type in MetaConstsManager.metaConsts.languageSortedAvailableList)
            {
                LanguageManager.LanguageInfo    info;
                if ((MonoSingletonAuto<LanguageManager>.Instance.LanguageDic.TryGetValue(type, out info) == true) && (info.isSupported == true))
                {
                    this.languageList.Add(info.languageType);
                }
            }

            // Browsing needs two or more languages. With only one, both arrow buttons are
            // disabled.
            this.buttonLanguagePrev.EnableButton(this.languageList.Count > 1);
            this.buttonLanguageNext.EnableButton(this.languageList.Count > 1);

            // Starts on the current game language. If that language is not in the filtered list,
            // FindIndex returns -1 and the picker falls back to the first entry.
            this.languageIndex = this.languageList.FindIndex(0, (x) => { return x == MonoSingletonAuto<LanguageManager>.Instance.GameLanguage; });
            if (this.languageIndex < 0)
            {
                this.languageIndex = 0;
            }
            
            // The snapshot is taken after the fallback. A game language missing from the list
            // therefore counts as unchanged at index 0, and closing without browsing prompts
            // nothing.
            this.languageIndexDefault = this.languageIndex;
            // The display name is looked up with the key LANGUAGE_ followed by the language type.
            this.uiSystemTextLanguage.Text = TextManager.Msg(string.Format("LANGUAGE_{0}", this.languageList[this.languageIndex]));
            // The index equals the snapshot just taken, so the border always starts in the default
            // colour.
            this.uiBorderLanguage.Colour = (this.languageIndex == this.languageIndexDefault) ? this.colorLanguageBorderDefault : this.colorLanguageBorderChanged;

            this.PopulateDynamic();
        }

        /// <summary>
        /// Redraws the four on/off toggles from MissionManager: on shows a tick with a green
        /// border, off a cross with a red border. Each toggle handler and the chat-mutes and
        /// notification dialog callbacks call it after a change.
        /// </summary>
        private void PopulateDynamic()
        {
            this.buttonMusic.SetImageAtlasSprite(MonoSingletonAuto<MissionManager>.Instance.GameMusicOn ? this.atlasSpriteTick : this.atlasSpriteCross);
            this.buttonSFX.SetImageAtlasSprite(MonoSingletonAuto<MissionManager>.Instance.GameSfxOn ? this.atlasSpriteTick : this.atlasSpriteCross);

            this.buttonLeftHanded.SetImageAtlasSprite(MonoSingletonAuto<MissionManager>.Instance.LeftHandOn ? this.atlasSpriteTick : this.atlasSpriteCross);
            this.buttonAimAbove.SetImageAtlasSprite(MonoSingletonAuto<MissionManager>.Instance.AimAboveOn ? this.atlasSpriteTick : this.atlasSpriteCross);

            this.buttonMusic.SetBorderSprite(MonoSingletonAuto<MissionManager>.Instance.GameMusicOn ? this.atlasSpriteBorderGreen : this.atlasSpriteBorderRed);
            this.buttonSFX.SetBorderSprite(MonoSingletonAuto<MissionManager>.Instance.GameSfxOn ? this.atlasSpriteBorderGreen : this.atlasSpriteBorderRed);

            this.buttonLeftHanded.SetBorderSprite(MonoSingletonAuto<MissionManager>.Instance.LeftHandOn ? this.atlasSpriteBorderGreen : this.atlasSpriteBorderRed);
            this.buttonAimAbove.SetBorderSprite(MonoSingletonAuto<MissionManager>.Instance.AimAboveOn ? this.atlasSpriteBorderGreen : this.atlasSpriteBorderRed);

            // The chat mutes button is enabled only while GetHasMutes reports at least one mute.
            this.buttonChatMutes.EnableButton(MonoSingletonAuto<ChatGlobalMessagePool>.Instance.GetHasMutes());
        }
        public override void AddButtonHandlers()
        {
            base.AddButtonHandlers();

            this.buttonFacebook.InstallEventHandlers();
            this.buttonGameCenterGoogle.InstallEventHandlers();
            this.buttonLeftHanded.InstallEventHandlers();
            this.buttonMusic.InstallEventHandlers();
            this.buttonSFX.InstallEventHandlers();
            this.buttonAimAbove.InstallEventHandlers();
            this.buttonChatMutes.InstallEventHandlers();
            this.buttonNotifications.InstallEventHandlers();
            this.buttonLanguagePrev.InstallEventHandlers();
            this.buttonLanguageNext.InstallEventHandlers();
        }

        /// <summary>
        /// Must list the same ten buttons that AddButtonHandlers installs.
        /// </summary>
        public override void RemoveButtonHandlers()
        {
            base.RemoveButtonHandlers();

            this.buttonFacebook.RemoveEventHandlers();
            this.buttonGameCenterGoogle.RemoveEventHandlers();
            this.buttonLeftHanded.RemoveEventHandlers();
            this.buttonMusic.RemoveEventHandlers();
            this.buttonSFX.RemoveEventHandlers();
            this.buttonAimAbove.RemoveEventHandlers();
            this.buttonChatMutes.RemoveEventHandlers();
            this.buttonNotifications.RemoveEventHandlers();
            this.buttonLanguagePrev.RemoveEventHandlers();
            this.buttonLanguageNext.RemoveEventHandlers();
        }

        public override void Update()
        {
            base.Update();

            // Update label on Google Login button

            if (this.textBlockGameCenterGoogle != null)
            {
                // Polls the login state on every update but touches the UI only on the first
                // update after Begin or when the state flips. Signing in to Google Play turns the
                // border from red to blue and swaps the label once.
                bool isActive = MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.IsUserAuthenticated();
                if ((this.hasLastGoodIsActiveGameCenterGoogle == false) || (isActive != this.lastGoodIsActiveGameCenterGoogle))
                {
                    this.hasLastGoodIsActiveGameCenterGoogle = true;
                    this.lastGoodIsActiveGameCenterGoogle = isActive;

                    this.buttonGameCenterGoogle.SetBorderSprite(isActive ? atlasSpriteBorderBlue : this.atlasSpriteBorderRed);
                    this.textBlockGameCenterGoogle.Text = (isActive ? TextManager.Msg("OPTIONS_GameCenterGoogle_ButtonText_On") : TextManager.Msg("OPTIONS_GameCenterGoogle_ButtonText_Off"));
                }
            }

            // Update label on Facebook Login button
            if (this.textBlockFacebook != null)
            {
                // Facebook login uses the same change detection, with its own pair of last-seen
                // fields.
                bool isActive = ZALVATIAFacebookManager.IsLoggedIn();
                if ((this.hasLastGoodIsActiveFacebook == false) || (isActive != this.lastGoodIsActiveFacebook))
                {
                    this.hasLastGoodIsActiveFacebook = true;
                    this.lastGoodIsActiveFacebook = isActive;

                    this.buttonFacebook.SetBorderSprite(isActive ? atlasSpriteBorderBlue : this.atlasSpriteBorderRed);
                    this.textBlockFacebook.Text = (isActive ? TextManager.Msg("OPTIONS_Facebook_ButtonText_On") : TextManager.Msg("OPTIONS_Facebook_ButtonText_Off"));
                }
            }
        }

        /// <summary>
        /// Four outcomes, from the login state and two meta flags. Signed out: show the status
        /// dialog if showProfileStatusDialogToConnect is set, otherwise start sign-in. Signed in:
        /// show it if showProfileStatusDialogToDisconnect is set, otherwise request sign-out, which
        /// allowGoogleSignOut can still block.
        /// </summary>
        private void OnClickGameCenterGoogle(UIControl uiControl)
        {
            bool isActive = MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.IsUserAuthenticated();
            if (!isActive)
            {
                if (MetaConstsManager.metaConsts.showProfileStatusDialogToConnect)
                {
                    ShowProfileLinkedStatus();
                }
                else
                {
                    RequestSocialAccountSignIn(false);
                }
            }
            else
            {
                if (MetaConstsManager.metaConsts.showProfileStatusDialogToDisconnect)
                {
                    ShowProfileLinkedStatus();
                }
                else
                {
                    RequestSocialAccountSignOut();
                }
            }
        }

        /// <summary>
        /// Shows the server wait dialog and dismisses it in the SignIn callback whatever the
        /// result. The button label changes later through Update's polling, not in this callback.
        /// </summary>
        private void RequestSocialAccountSignIn(bool skipGameCenterAppPrompt = false)
        {
            UIHelper.ShowServerWaitDialog();

            MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.SignIn(
            (isAuthenticated, authTimeout, authID) =>
            {
                UIHelper.DismissServerWaitDialog();
            },
            ZALVATIAUnitySocialHelper.InitCallbackStage.AfterInitComplete,
            true);
        }

        private void RequestSocialAccountSignOut()
        {
            // Log out of Google Play, only if this is allowed
            if (MetaConstsManager.metaConsts.allowGoogleSignOut)
            {
                // Without allowGoogleSignOut, a sign-out request does nothing.
                MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.SignOut();
            }
        }

        /// <summary>
        /// Signed in with sign-out allowed: OK plus a Sign Out button that calls
        /// RequestSocialAccountSignOut. Signed in otherwise: OK only. Signed out: one Sign In
        /// button that calls RequestSocialAccountSignIn(true). Nothing appears if FetchDialog
        /// returns null.
        /// </summary>
        private void ShowProfileLinkedStatus()
        {
            ModalGenericDialog dialog = ModalGenericDialog.FetchDialog();

            if (dialog != null)
            {
                bool isUserAuthenticated = MonoSingleton<ZALVATIAUnitySocialHelper>.Instance.IsUserAuthenticated();

                // The title and body depend on the profile's link state as well as on the login
                // state.
                GenerateProfileStatusDialogText(isUserAuthenticated, out string dialogTitle, out string dialogBodyText);

                bool isSignedInAndAllowedToLogout = ( (isUserAuthenticated == true) && (MetaConstsManager.metaConsts.allowGoogleSignOut == true) );

                dialog.SetCloseHandler(null, true);

                string dialogActionButtonText;
                string dialogAction2ButtonText;
                if (isSignedInAndAllowedToLogout == true)
                {
                    dialogActionButtonText = TextManager.Msg("PROFILESTATUS_OK");
                    dialogAction2ButtonText = TextManager.Msg("PROFILESTATUS_SignOut");

                    dialog.SetActionHandler(null, true);
                    dialog.SetAction2Handler((x) => RequestSocialAccountSignOut(), true);
                }
                else
                {
                    if (isUserAuthenticated == true)
                    {
                        dialogActionButtonText = TextManager.Msg("PROFILESTATUS_OK");
                        dialog.SetActionHandler(null, true);
                    }
                    else
                    {
                        dialogActionButtonText = TextManager.Msg("PROFILESTATUS_SignIn");
                        dialog.SetActionHandler((x) => RequestSocialAccountSignIn(true), true);
                    }
                    // The second button's text is blanked, and the one-button InvokeDialog
                    // overload below does not take it.
                    dialogAction2ButtonText = string.Empty;
                }

                // The two-button overload is used only when Sign Out is offered, matching the
                // Action2 handler set above.
                if (isSignedInAndAllowedToLogout == true)
                {
                    dialog.InvokeDialog(dialogTitle, dialogBodyText, dialogActionButtonText, dialogAction2ButtonText, null, Layers.User_UIBluescreen);
                }
                else
                {
                    dialog.InvokeDialog(dialogTitle, dialogBodyText, dialogActionButtonText, null, Layers.User_UIBluescreen);
                }
            }
        }

        /// <summary>
        /// Maps ProfileManager's permutation to a Secured or Unsecured label and a body message.
        /// The body reads "platform : Connected or Disconnected", a blank line, "profile : label",
        /// a blank line, then the message. A profile linked to this account shows the
        /// linked-to-this-account text when signed in and the linked-but-no-account text when
        /// signed out.
        /// </summary>
        private void GenerateProfileStatusDialogText(bool isSignedIntoAuthAccount, out string title, out string body)
        {
            // All text IDs are Android variants, resolved through TextManager.Msg below.
            string platformTextId = "PROFILESTATUS_Platform_Android";
            string dialogTitle = "PROFILESTATUS_DialogTitle_Android";

            string notLinkedBodyTextId = "PROFILESTATUS_NotLinked_Android";
            string linkedButNoAuthAcctBodyTextId = "PROFILESTATUS_LinkedButNoAuthAcct_Android";
            string linkedToThisAuthAcctBodyTextId = "PROFILESTATUS_LinkedToAuthAcct_Android";
            string linkedToOtherAuthAcctBodyTextId = "PROFILESTATUS_LinkedToOtherAuthAcct_Android";
            string linkedProfToThisAuthAccountButNotAuthenticated = "PROFILESTATUS_CannotLinkToAuthAcct_Android";

            string unknownProfileStatusBodyTextId = "PROFILESTATUS_Unknown_Android";

            ProfileManager.ProfilePermutationEnum profileState = MonoSingletonAuto<ProfileManager>.Instance.GetProfilePermutationEnum();

            string platformName = String.Empty;
            string bodyDescription = String.Empty;
            
            switch(profileState)
            {
                // Any permutation not listed below gets the Unknown label and body text.
                default:
                {
                    platformName = TextManager.Msg("PROFILESTATUS_Unknown");
                    bodyDescription = TextManager.Msg(unknownProfileStatusBodyTextId);
                }
                break;

                case ProfileManager.ProfilePermutationEnum.NoAuthAccountProfNotLinked:
                {
                    platformName = TextManager.Msg("PROFILESTATUS_Unsecured");
                    bodyDescription = TextManager.Msg(notLinkedBodyTextId);
                }
                break;
                case ProfileManager.ProfilePermutationEnum.NoAuthAccountProfLinked:
                {
                    platformName = TextManager.Msg("PROFILESTATUS_Secured");
                    bodyDescription = TextManager.Msg(linkedButNoAuthAcctBodyTextId);
                }
                break;

                case ProfileManager.ProfilePermutationEnum.AuthAccountJustLinkedToThisProf:
                case ProfileManager.ProfilePermutationEnum.AuthAccountLinkedToThisProf:
                {
                    platformName = TextManager.Msg("PROFILESTATUS_Secured");
                    bodyDescription = TextManager.Msg(isSignedIntoAuthAccount ? linkedToThisAuthAcctBodyTextId : linkedButNoAuthAcctBodyTextId);;
                }
                break;

                case ProfileManager.ProfilePermutationEnum.AuthAccountNotLinkedProfLinked:
                case ProfileManager.ProfilePermutationEnum.AuthAccountLinkedProfLinkedToOther:
                {
                    platformName = TextManager.Msg("PROFILESTATUS_Secured");
                    bodyDescription = TextManager.Msg(linkedToOtherAuthAcctBodyTextId);
                }
                break;
                // This permutation depends on the login state: signed in shows the cannot-link
                // text, signed out the plain not-linked text.
                case ProfileManager.ProfilePermutationEnum.AuthAccountLinkedProfNotLinked:
                {
                    platformName = TextManager.Msg("PROFILESTATUS_Unsecured");
                    bodyDescription = TextManager.Msg(isSignedIntoAuthAccount ? linkedProfToThisAuthAccountButNotAuthenticated : notLinkedBodyTextId);
                }
                break;
            }

            title = TextManager.Msg(dialogTitle);
            string platformStatus = TextManager.Msg(isSignedIntoAuthAccount ? "PROFILESTATUS_Connected" : "PROFILESTATUS_Disconnected" );
            string profileTypeName = TextManager.Msg("PROFILESTATUS_PlayerProfile");
            string platformTypeName = TextManager.Msg(platformTextId);
            
            body = string.Format("{0} : {1} \n\n {2} : {3}\n\n{4}", platformTypeName, platformStatus, profileTypeName, platformName, bodyDescription);
        }

        /// <summary>
        /// Without the Facebook app installed, a native alert explains why and nothing else
        /// happens. Otherwise the button toggles: logged out, it logs in with LoggedInFacebook as
        /// the callback; logged in, it logs out. Labels change later through Update's polling.
        /// </summary>
        private void OnClickFacebook(UIControl uiControl)
        {
            if( ZALVATIAFacebookManager.IsFacebookAppInstalled() == false )
            {
                string title = TextManager.Msg("INVITE_Send_Facebook_NotAvailable_Title");
                string body  = TextManager.Msg("INVITE_Send_Facebook_NotAvailable_Desc");

                NativeDialog.MessageBox1("noFacebookApp", title, body, NativeDialog.IconType.Alert, "OK", (id) => { });
                return;
            }

            if (ZALVATIAFacebookManager.IsLoggedIn() == false)
            {
                ZALVATIAFacebookManager.Login(this.LoggedInFacebook);
            }
            else
            {
                ZALVATIAFacebookManager.Logout();
            }
        }

        /// <summary>
        /// The login callback carries no outcome, so this checks the login state again, and only a
        /// real login registers the Facebook user ID with the profile. On success, a player in a
        /// valid cartel also gets a cartel member update. A failure of either request goes to
        /// ServerErrorHandler.
        /// </summary>
        private void LoggedInFacebook()
        {
            if (ZALVATIAFacebookManager.IsLoggedIn())
            {
                MonoSingletonAuto<ProfileManager>.Instance.RequestProfileRegisterFB(ZALVATIAFacebookManager.UserId(),
                    (bool errorOccurred) =>
                    {
                        if (!errorOccurred)
                        {
                            if (CartelHelpers.GetIsPlayerCartelValid())
                            {
                                // Update profile this user is in.
                                MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMemberUpdate(
                                    (bool errorOccurred2) =>
                                    {
                                        if (!errorOccurred2)
                                        {

                                        }
                                        else
                                        {
                                            ServerErrorHandler.ProcessServerError();
                                        }
                                    }
                                );
                            }
                        }
                        else
                        {
                            ServerErrorHandler.ProcessServerError();
                        }


                    }
                );
            }
        }

        /// <summary>
        /// Flips the flag, passes both the music and SFX states to UpdateAudioState, then redraws
        /// the toggles. SFX below works the same way.
        /// </summary>
        private void OnClickMusic(UIControl uiControl)
        {
            MonoSingletonAuto<MissionManager>.Instance.GameMusicOn = !MonoSingletonAuto<MissionManager>.Instance.GameMusicOn;
            MonoSingletonAuto<MissionManager>.Instance.UpdateAudioState(MonoSingletonAuto<MissionManager>.Instance.GameMusicOn, MonoSingletonAuto<MissionManager>.Instance.GameSfxOn);

            this.PopulateDynamic();
        }

        private void OnClickSFX(UIControl uiControl)
        {
            MonoSingletonAuto<MissionManager>.Instance.GameSfxOn = !MonoSingletonAuto<MissionManager>.Instance.GameSfxOn;
            MonoSingletonAuto<MissionManager>.Instance.UpdateAudioState(MonoSingletonAuto<MissionManager>.Instance.GameMusicOn, MonoSingletonAuto<MissionManager>.Instance.GameSfxOn);

            this.PopulateDynamic();
        }

        /// <summary>
        /// No audio update here: only the stored flag and the drawn toggle change, as with
        /// aim-above below.
        /// </summary>
        private void OnClickLeftHanded(UIControl uiControl)
        {
            MonoSingletonAuto<MissionManager>.Instance.LeftHandOn = !MonoSingletonAuto<MissionManager>.Instance.LeftHandOn;

            this.PopulateDynamic();
        }

        private void OnClickAimAbove(UIControl uiControl)
        {
            MonoSingletonAuto<MissionManager>.Instance.AimAboveOn = !MonoSingletonAuto<MissionManager>.Instance.AimAboveOn;

            this.PopulateDynamic();
        }

        /// <summary>
        /// The callback given to InvokeDialog redraws the toggles, which decides again whether the
        /// chat-mutes button stays enabled.
        /// </summary>
        private void OnClickChatMutes(UIControl uiControl)
        {
            ModalChatMutesDialog dialog = ModalChatMutesDialog.FetchDialog();

            if (dialog != null)
            {
                dialog.InvokeDialog(() =>
                {
                    this.PopulateDynamic();
                });
            }
        }

        /// <summary>
        /// Three paths. With both game and user permission, the options dialog opens directly. With
        /// game permission but no user permission, an Android warning appears first and the options
        /// dialog opens when it is dismissed. Without game permission, the player is asked
        /// natively, and the options dialog opens only on Yes with no error.
        /// </summary>
        private void OnClickNotifications(UIControl uiControl)
        {
			if( MonoSingleton<ZALVATIANotificationManager>.Instance.HasGameGivenNotificationPermission() )
            {
                if( MonoSingleton<ZALVATIANotificationManager>.Instance.HasUserPermission() )
                {
                    InvokeNotifOptionsDialog();
                }
                else
                {
                    string title = TextManager.Msg("NOTIFDIALOG_WarnPerm_Title");
                    string body  = TextManager.Msg("NOTIFDIALOG_WarnPerm_Body_Android");
                    string btn   = TextManager.Msg("NOTIFDIALOG_WarnPerm_Btn");

                    NativeDialog.MessageBox1("WarnNotifPerm", title, body, NativeDialog.IconType.Alert, btn, (id) =>
                        {
                            InvokeNotifOptionsDialog();
                        } );
                }
            }
            else
            {
                MonoSingleton<ZALVATIANotificationManager>.Instance.ShowAskPermissionNativeDialog(1,
                    ((bool error, int btn) =>
                    {
                        if (!error && btn == (int)NativeDialog.ButtonID.Yes)
                        {
                            InvokeNotifOptionsDialog();
                        }
                    } ));
            }

        }

        /// <summary>
        /// Does nothing if no dialog can be fetched. The dialog's callback redraws the toggles.
        /// </summary>
        private void InvokeNotifOptionsDialog()
        {
            ModalNotifOptionsDialog dialog = ModalNotifOptionsDialog.FetchDialog();

            if (dialog != null)
            {
                dialog.InvokeDialog(() =>
                {
                    this.PopulateDynamic();
                });
            }
        }

        private void OnClickLanguagePrev(UIControl uiControl)
        {
            // Count is added before subtracting, so the left operand is never negative, since C#'s
            // % keeps the sign of the dividend. With 3 languages, index 0 steps back to (0+3-1)%3
            // = 2.
            this.languageIndex = (this.languageIndex + this.languageList.Count - 1) % this.languageList.Count;
            this.uiSystemTextLanguage.Text = TextManager.Msg(string.Format("LANGUAGE_{0}", this.languageList[this.languageIndex]));
            // The border switches to the changed colour whenever the browsed language differs from
            // the one at Begin, and back to the default on returning to it.
            this.uiBorderLanguage.Colour = (this.languageIndex == this.languageIndexDefault) ? this.colorLanguageBorderDefault : this.colorLanguageBorderChanged;
        }

        private void OnClickLanguageNext(UIControl uiControl)
        {
            // With 3 languages, index 2 wraps forward to (2+1)%3 = 0.
            this.languageIndex = (this.languageIndex + 1) % this.languageList.Count;
            this.uiSystemTextLanguage.Text = TextManager.Msg(string.Format("LANGUAGE_{0}", this.languageList[this.languageIndex]));
            this.uiBorderLanguage.Colour = (this.languageIndex == this.languageIndexDefault) ? this.colorLanguageBorderDefault : this.colorLanguageBorderChanged;
        }

        /// <summary>
        /// If the language is unchanged, the player goes straight back to the previous mode. If it
        /// changed, a dialog asks first: confirming stores the new language and restarts the menu,
        /// and the second button goes back without applying it. If no dialog can be fetched, the
        /// change is dropped and the mode is left.
        /// </summary>
        public void OnClickClose()
        {
            if (this.languageIndex != this.languageIndexDefault)
            {
                ModalGenericDialog dialog = ModalGenericDialog.FetchDialog();
                if (dialog != null)
                {
                    // The language is read before the dialog opens and captured by the action
                    // handler.
                    string language = this.languageList[this.languageIndex];
                    dialog.SetActionHandler((x) =>
                    {
                        MonoSingletonAuto<LanguageManager>.Instance.SetLanguageAndStore(language, true);
                        MenuController.ForceRestart();
                    }, true);
                    dialog.SetAction2Handler((x) => MenuController.TransitionToPreviousMode(), true);
                    dialog.SetCloseHandler(null, true);
                    dialog.InvokeDialog(TextManager.Msg("LANGUAGE_Change_Prompt"), TextManager.Msg("LANGUAGE_Change_Desc"), TextManager.Msg("LANGUAGE_Change_ButtonText"), TextManager.Msg("LANGUAGE_Change_ButtonText2"), null, Layers.User_UIBluescreen);
                }
                else
                {
                    MenuController.TransitionToPreviousMode();
                }
            }
            else
            {
                MenuController.TransitionToPreviousMode();
            }
        }
    }

    // PageSocial
    private class PageSocial : PageBase
    {
        /// <summary>
        /// Outbound links only. This page has no OnBegin or Update work of its own.
        /// </summary>
        private XUIButton   buttonCommunity = new XUIButton();
        private XUIButton   buttonFacebook  = new XUIButton();
        private XUIButton   buttonInstagram = new XUIButton();
        private XUIButton   buttonTwitch    = new XUIButton();
        private XUIButton   buttonTwitter   = new XUIButton();
        private XUIButton   buttonYouTube   = new XUIButton();

        public override void Bind(UIElement uiRoot)
        {
            base.Bind(uiRoot);

            this.buttonCommunity.Bind(Helper.FindInChildren<UIButton>(uiRoot, "Button: Community"), this.OnClickCommunity, XUIButton.StateType.AnimateBorderColours);
            this.buttonFacebook.Bind(Helper.FindInChildren<UIButton>(uiRoot, "Button: Facebook"), this.OnClickFacebook, XUIButton.StateType.AnimateBorderColours);
            this.buttonInstagram.Bind(Helper.FindInChildren<UIButton>(uiRoot, "Button: Instagram"), this.OnClickInstagram, XUIButton.StateType.AnimateBorderColours);
            this.buttonTwitch.Bind(Helper.FindInChildren<UIButton>(uiRoot, "Button: Twitch"), this.OnClickTwitch, XUIButton.StateType.AnimateBorderColours);
            this.buttonTwitter.Bind(Helper.FindInChildren<UIButton>(uiRoot, "Button: Twitter"), this.OnClickTwitter, XUIButton.StateType.AnimateBorderColours);
            this.buttonYouTube.Bind(Helper.FindInChildren<UIButton>(uiRoot, "Button: YouTube"), this.OnClickYouTube, XUIButton.StateType.AnimateBorderColours);
        }

        public override void AddButtonHandlers()
        {
            base.AddButtonHandlers();
            
            this.buttonCommunity.InstallEventHandlers();
            this.buttonFacebook.InstallEventHandlers();
            this.buttonInstagram.InstallEventHandlers();
            this.buttonTwitch.InstallEventHandlers();
            this.buttonTwitter.InstallEventHandlers();
            this.buttonYouTube.InstallEventHandlers();
        }

        public override void RemoveButtonHandlers()
        {
            base.RemoveButtonHandlers();

            this.buttonCommunity.RemoveEventHandlers();
            this.buttonFacebook.RemoveEventHandlers();
            this.buttonInstagram.RemoveEventHandlers();
            this.buttonTwitch.RemoveEventHandlers();
            this.buttonTwitter.RemoveEventHandlers();
            this.buttonYouTube.RemoveEventHandlers();
        }

        /// <summary>
        /// Community uses the same forums URL as the Help page's Forum button.
        /// </summary>
        private void OnClickCommunity(UIControl uiControl)
        {
            MenuMode_Helpers.ViewWebPage(MetaConstsManager.metaConsts.optionsURL_Forums);
        }

        /// <summary>
        /// Opens options_FacebookApp through Application.OpenURL only when the app is installed,
        /// the player is logged in and that link is set. If any condition fails, the
        /// optionsURL_Facebook web page opens instead.
        /// </summary>
        private void OnClickFacebook(UIControl uiControl)
        {
            if (ZALVATIAFacebookManager.IsFacebookAppInstalled() &&
                ZALVATIAFacebookManager.IsLoggedIn() &&
                string.IsNullOrEmpty(MetaConstsManager.metaConsts.options_FacebookApp) == false)
            {
                UnityEngine.Application.OpenURL(MetaConstsManager.metaConsts.options_FacebookApp);
            }
            else
            {
                MenuMode_Helpers.ViewWebPage(MetaConstsManager.metaConsts.optionsURL_Facebook);
            }
        }

        private void OnClickInstagram(UIControl uiControl)
        {
            MenuMode_Helpers.ViewWebPage(MetaConstsManager.metaConsts.optionsURL_Instagram);
        }

        private void OnClickTwitch(UIControl uiControl)
        {
            MenuMode_Helpers.ViewWebPage(MetaConstsManager.metaConsts.optionsURL_Twitch);
        }

        private void OnClickTwitter(UIControl uiControl)
        {
            MenuMode_Helpers.ViewWebPage(MetaConstsManager.metaConsts.optionsURL_Twitter);
        }

        private void OnClickYouTube(UIControl uiControl)
        {
            MenuMode_Helpers.ViewWebPage(MetaConstsManager.metaConsts.optionsURL_YouTube);
        }
    }

    // Page
    private enum Page
    {
        /// <summary>
        /// None is 0 and has no page. Help, Settings and Social take 1, 2 and 3, the tab IDs
        /// registered in Awake.
        /// </summary>
        None = 0,
        Help,
        Settings,
        Social,
    }
};
