/*
 * Runs a cartel creation screen with a single settings tab. Awake wires one tab button and one
 * page, and pageTable maps the tab to the page. Each Begin sets the creation cost on the page,
 * then populates, updates and shows every page before selecting the start tab. The active page is
 * updated every frame. When the join-cartel tutorial is active, Begin also opens its first dialog.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class MenuMode_CartelUtils : MenuMode
{
    public static readonly string modeScene = "MenuScene_CartelUtils";

    /// <summary>
    /// The single tab; its value doubles as the tab button ID.
    /// </summary>
    enum ActiveTab
    {
        Settings,
    }

    /// <summary>
    /// Base class for a tab page; SetActive dereferences goParent, so Bind must come first.
    /// </summary>
    class PageBase
    {
        protected GameObject goParent = null;

        public PageBase()
        {
        }

        public virtual void Bind(GameObject goParent)
        {
            this.goParent = goParent;
        }
        public virtual void Populate()
        {
        }

        public virtual void SetActive(bool active)
        {
            goParent.SetActive(active);
        }

        public virtual void OnLoseFocus()
        {
        }

        public virtual void Update()
        {
        }

        public virtual void CleanUp()
        {
        }
    }

    /// <summary>
    /// The only page. Bind connects the settings UI to the page's Create button, and SetCartelInfo
    /// passes on the creation cost text.
    /// </summary>
    class PageSettings : PageBase
    {
        CartelEditSettingsUI settingsUI = new CartelEditSettingsUI();

        public PageSettings()
        {
        }

        public override void Bind(GameObject goParent)
        {
            base.Bind(goParent);
            settingsUI.Bind(goParent, Helper.FindInChildren<UIButton>(goParent, "Button: Create"));
        }

        public void SetCartelInfo(string costToCreate)
        {
            settingsUI.SetCartelInfo(costToCreate);
        }

        public override void Populate()
        {
            base.Populate();
            settingsUI.Populate();
        }

        public override void OnLoseFocus()
        {
            settingsUI.OnLoseFocus();
            base.OnLoseFocus();
        }

        public override void Update()
        {
            base.Update();
            settingsUI.Update();
        }

        public override void CleanUp()
        {
            settingsUI.CleanUp();
            base.CleanUp();
        }
    }

    /// <summary>
    /// Set to Settings on each InitMenuScene and then selected by Populate.
    /// </summary>
    ActiveTab startUpTab;
    PageBase activePage;

    XUITabBar uiTabBar = new XUITabBar();

    PageSettings pageSettings = new PageSettings();

    Dictionary<ActiveTab, PageBase> pageTable = new Dictionary<ActiveTab, PageBase>();

    public override void Awake(MenuController menuController)
    {
        base.Awake(menuController);

        GameObject goSceneRoot = MenuController.GetSceneRootNode(modeScene);

        uiTabBar.SetEventHandler(OnClickTab);
        uiTabBar.AddTabButton(Helper.FindInChildren<UIButton>(goSceneRoot, "Button: Tab Create"), (int)ActiveTab.Settings, XUITabBar.Position.LeftEdge);

        pageSettings.Bind(Helper.FindInChildren(goSceneRoot, "Grid: Page Create"));

        pageTable.Add(ActiveTab.Settings, pageSettings);
    }

    public override void Begin(MenuController menuController, int prevMode)
    {
        base.Begin(menuController, prevMode);

        RegisterEventListeners();
        InitMenuScene(menuController);
        AddButtonHandlers();

        ModalTopStripDialog.ShowBackButton();
        ModalBottomStripDialog.EnterUsingBackButton();
        MenuController.EnableSkyboxCamera(true);

        // The tutorial dialog opens only when the join-cartel tutorial is the current tutorial
        // type.
        if (UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.JoinCartel)
        {
            TutorialDialog.DoJoinCartel1();
            UpdateTutorialArrow();
        }
    }

    public override void Update(MenuController menuController)
    {
        base.Update(menuController);

        if (null != activePage)
            this.activePage.Update();
    }

    public override void End(MenuController menuController, int nextMode)
    {
        ModalTopStripDialog.HideBackButton();
        ModalBottomStripDialog.LeaveUsingBackButton();

        foreach (var item in pageTable)
        {
            item.Value.CleanUp();
        }

        RemoveButtonHandlers();
        RemoveEventListeners();
    }

    public static void UpdateTutorialArrow()
    {
    }

    void AddButtonHandlers()
    {
    }

    void RemoveButtonHandlers()
    {
    }

    void OnClickTab(int tabID)
    {
        // newTab is not stored. The page map alone decides the active page, and OnLoseFocus
        // reaches the old page only when the page changes.
        ActiveTab newTab = (ActiveTab)tabID;

        this.pageSettings.SetActive(newTab == ActiveTab.Settings);

        PageBase newPage;
        if (this.pageTable.TryGetValue(newTab, out newPage) && newPage != this.activePage)
        {
            if (null != this.activePage)
                this.activePage.OnLoseFocus();

            this.activePage = newPage;
        }

        UpdateTutorialArrow();
    }

    public void PerformOnGUI()
    {
        MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
    }

    /// <summary>
    /// Order matters here: the cost text reaches the page before its Populate, and every page is
    /// populated, updated and shown before Populate selects the start tab.
    /// </summary>
    void InitMenuScene(MenuController menuController)
    {
        MenuController.DisableAllCameras();
        Camera cam = MenuController.GetSceneCamera(modeScene);
        cam.GetComponent<Camera>().enabled = true;
        MenuController.SetUIRootCamera(modeScene);

        this.startUpTab = ActiveTab.Settings;

        this.pageSettings.SetCartelInfo(MetaConstsManager.metaConsts.cartelCostToCreate2);

        foreach (var item in pageTable)
        {
            item.Value.Populate();
            item.Value.Update();
            item.Value.SetActive(true);
        }

        Populate();
        Update();
    }

    void Populate()
    {
        // With activePage cleared, the start tab's page becomes active without any OnLoseFocus
        // call.
        this.activePage = null;

        this.uiTabBar.SelectTab((int)this.startUpTab, true);
    }

    void RegisterEventListeners()
    {
    }

    void RemoveEventListeners()
    {
    }

    protected override string[] DoEnumerateScenes()
    {
        return new string[]
        {
			modeScene
        };
    }
}
