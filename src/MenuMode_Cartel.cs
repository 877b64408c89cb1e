/*
 * Runs the cartel menu screen, which has a cartel view tab and a search tab. Awake binds the
 * header strip, tab buttons and both pages to named children of the scene root, and pageTable maps
 * each tab to its page. Begin shows the pages and selects the remembered tab straight away. It
 * then starts PopulateAsync, which fetches the cartel, its members and sometimes the player's
 * member record before filling the cartel view. When the screen is left, the mode change waits
 * until an offer trigger point has been handled.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public sealed class MenuMode_Cartel : MenuMode
{
    public static readonly string modeScene = "MenuScene_Cartel";
    /// <summary>
    /// Begin passes this ID to PopulateAsync, using whatever value it holds when the mode starts.
    /// </summary>
    public static MetaID showCartelID;

    /// <summary>
    /// The enum values also serve as the tab button IDs: OnClickTab casts the int that the tab bar
    /// reports back to this type.
    /// </summary>
    private enum ActiveTab
    {
        Cartel,
        Search
    }

    /// <summary>
    /// Base class for a tab page; it holds the scene object that the page shows and hides. Bind
    /// must come before SetActive, because SetActive dereferences goParent.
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

        public virtual void Shutdown()
        {
        }
    }
    /// <summary>
    /// viewUI is public so that the mode's Populate and PopulateAsync can drive the cartel view
    /// directly.
    /// </summary>
    class PageCartel : PageBase
    {
        public CartelViewUI viewUI = new CartelViewUI();

        public PageCartel()
        {
        }

        /// <summary>
        /// This is an overload, not an override. Awake calls this two-argument form so that the
        /// view also gets the shared header strip.
        /// </summary>
        public void Bind(GameObject goParent, XUIHeaderStrip uiHeaderStrip)
        {
            base.Bind(goParent);
            viewUI.Bind(goParent, Helper.FindInChildren<UIButton>(goParent, "Button: Action"), uiHeaderStrip);
        }
        public override void Populate()
        {
            base.Populate();

            viewUI.Populate();
        }

        public override void OnLoseFocus()
        {
            viewUI.OnLoseFocus();
            base.OnLoseFocus();
        }

        public override void Update()
        {
            viewUI.Update();
        }

        public override void CleanUp()
        {
            viewUI.CleanUp();
            base.CleanUp();
        }

        public override void Shutdown()
        {
            viewUI.Shutdown();
            base.Shutdown();
        }
    }

    /// <summary>
    /// Keeps the base no-op Update and Shutdown, so only population, focus loss and cleanup reach
    /// searchUI.
    /// </summary>
    class PageSearch : PageBase
    {
        CartelSearchUI searchUI = new CartelSearchUI();

        public PageSearch()
        {
        }

        public override void Bind(GameObject goParent)
        {
            base.Bind(goParent);
            searchUI.Bind(goParent);
        }
        public override void Populate()
        {
            base.Populate();
            searchUI.Populate(false);
        }

        public override void OnLoseFocus()
        {
            searchUI.OnLoseFocus();
            base.OnLoseFocus();
        }
        public override void CleanUp()
        {
            searchUI.CleanUp();
            base.CleanUp();
        }
    }

    XUIHeaderStrip uiHeaderStrip = new XUIHeaderStrip();
    XUITabBar uiTabBar = new XUITabBar();

    PageCartel pageCartel = new PageCartel();
    PageSearch pageSearch = new PageSearch();

    /// <summary>
    /// Persists between visits: Populate reselects the last chosen tab unless InitialiseForSetup
    /// has reset it.
    /// </summary>
    ActiveTab activeTab;
    PageBase activePage;

    /// <summary>
    /// Filled once in Awake; running Awake a second time would make Add throw on the duplicate
    /// keys.
    /// </summary>
    Dictionary<ActiveTab, PageBase> pageTable = new Dictionary<ActiveTab, PageBase>();

    public override void Awake(MenuController menuController)
    {
        base.Awake(menuController);

        GameObject goSceneRoot = MenuController.GetSceneRootNode(modeScene);

        uiHeaderStrip.Bind(Helper.FindInChildren<UIElement>(goSceneRoot, "Grid: Header Strip"));

        uiTabBar.SetEventHandler(OnClickTab);
        uiTabBar.AddTabButton(Helper.FindInChildren<UIButton>(goSceneRoot, "Button: Tab Cartel"), (int)ActiveTab.Cartel, XUITabBar.Position.LeftEdge);
        uiTabBar.AddTabButton(Helper.FindInChildren<UIButton>(goSceneRoot, "Button: Tab Search"), (int)ActiveTab.Search, XUITabBar.Position.Middle);

        pageCartel.Bind(Helper.FindInChildren(goSceneRoot, "Grid: Page Cartel"), uiHeaderStrip);
        pageSearch.Bind(Helper.FindInChildren(goSceneRoot, "Grid: Page Search"));

        pageTable.Add(ActiveTab.Cartel, pageCartel);
        pageTable.Add(ActiveTab.Search, pageSearch);
    }

    /// <summary>
    /// Sets up the scene and shows the pages at once, then starts PopulateAsync on the
    /// MenuController singleton so the cartel data loads over later frames.
    /// </summary>
    public override void Begin(MenuController menuController, int prevMode)
    {
        base.Begin(menuController, prevMode);

        RegisterEventListeners();
        InitMenuScene(menuController);
        AddButtonHandlers();

        ModalTopStripDialog.ShowBackButton();
        ModalBottomStripDialog.EnterUsingBackButton();
        MenuController.EnableSkyboxCamera(true);
        MenuController.ForceUIRootUpdate(modeScene);

        MonoSingleton<MenuController>.Instance.StartCoroutine(PopulateAsync(showCartelID));
    }

    public override void Update(MenuController menuController)
    {
        base.Update(menuController);
        this.uiHeaderStrip.Update();
        // activePage stays null until a tab click has set it, so no page update runs before then.
        if (null != activePage)
            this.activePage.Update();
    }

    /// <summary>
    /// Cleans up every page, not only the active one, before the handlers and listeners are
    /// removed.
    /// </summary>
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

    public override void Shutdown(MenuController menuController)
    {
        foreach (var item in this.pageTable)
        {
            item.Value.Shutdown();
        }

        base.Shutdown(menuController);
    }

    /// <summary>
    /// Runs three server requests one after another. Each callback sets the shared flags, and each
    /// loop checks them once per frame. The members request uses the ID from CartelData after the
    /// first response, not internalID. Any error passes to ServerErrorHandler and stops the
    /// coroutine before the view is populated.
    /// </summary>
    IEnumerator PopulateAsync(MetaID internalID)
    {
        bool responseComplete = false;
        bool responseError = false;

        UIHelper.ShowServerWaitDialog();
        MonoSingletonAuto<ProfileManager>.Instance.RequestCartelData(internalID, delegate (bool error)
        {
            responseComplete = true;
            responseError = error;
        });
        while (!responseComplete)
        {
            yield return null;
        }
        if (responseError)
        {
            ServerErrorHandler.ProcessServerError();
            yield break;
        }

        // Reset before each request; otherwise the loop below would see the previous completion
        // and not wait.
        responseComplete = false;
        MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMembers(MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID, delegate (bool error)
        {
            responseComplete = true;
            responseError = error;
        });
        while (!responseComplete)
        {
            yield return null;
        }
        if (responseError)
        {
            ServerErrorHandler.ProcessServerError();
            yield break;
        }

        // The player's member record is requested only when CartelHelpers reports the player's
        // cartel as valid.
        if (CartelHelpers.GetIsPlayerCartelValid())
        {
            responseComplete = false;
            MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMember(delegate (bool error)
            {
                responseComplete = true;
                responseError = error;
            });
            while (!responseComplete)
            {
                yield return null;
            }
            if (responseError)
            {
                ServerErrorHandler.ProcessServerError();
                yield break;
            }
        }

        this.pageCartel.viewUI.Populate();
        UIHelper.DismissServerWaitDialog();
    }

    void AddButtonHandlers()
    {
    }

    void RemoveButtonHandlers()
    {
    }

    /// <summary>
    /// Shows only the chosen page. OnLoseFocus goes to the previous page only when the page
    /// actually changes, so clicking the current tab again just reapplies visibility.
    /// </summary>
    void OnClickTab(int tabID)
    {
        this.activeTab = (ActiveTab)tabID;

        this.pageCartel.SetActive(this.activeTab == ActiveTab.Cartel);
        this.pageSearch.SetActive(this.activeTab == ActiveTab.Search);

        PageBase newPage;
        if (this.pageTable.TryGetValue(this.activeTab, out newPage) && newPage != this.activePage)
        {
            if (null != this.activePage)
                this.activePage.OnLoseFocus();

            this.activePage = newPage;
        }

    }

    public void PerformOnGUI()
    {
        MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
    }

    public void InitialiseForSetup()
    {
        this.activeTab = ActiveTab.Cartel;
    }

    void InitMenuScene(MenuController menuController)
    {
        MenuController.DisableAllCameras();
        Camera cam = MenuController.GetSceneCamera(modeScene);
        cam.GetComponent<Camera>().enabled = true;
        MenuController.SetUIRootCamera(modeScene);

        Populate();
        Update();
    }

    /// <summary>
    /// Clearing activePage makes the next tab click treat its page as new, so OnLoseFocus is sent
    /// to no page. Both pages are shown here; OnClickTab is what hides the page that was not
    /// chosen.
    /// </summary>
    void Populate()
    {
        this.activePage = null;

        this.pageCartel.viewUI.PrePopulate(true);
        this.pageCartel.SetActive(true);

        this.pageSearch.Populate();
        this.pageSearch.Update();
        this.pageSearch.SetActive(true);

        this.uiTabBar.SelectTab((int)this.activeTab, true);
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

    /// <summary>
    /// Returns false to hold back the mode change; TransitionEnd_Async performs the change itself
    /// once the offer trigger point finishes.
    /// </summary>
    public override bool CanChangeModeOnTransitionEnd()
    {
        MonoSingleton<MenuController>.Instance.StartCoroutine(TransitionEnd_Async());
        return false;
    }

    /// <summary>
    /// Saves UIManager.ProcessControlEvents first and restores that value afterwards, whatever the
    /// trigger point did to it meanwhile. The callback's error flag is ignored, so the mode change
    /// goes ahead either way.
    /// </summary>
    IEnumerator TransitionEnd_Async()
    {
        bool complete = false;
        bool precessControlEvents = UIManager.ProcessControlEvents;
        MenuMode_Helpers.ProcessOfferTriggerPoint(OfferManager.triggerPointID_OnCartelMenu_End, delegate (bool error)
        {
            complete = true;
        });
        while (!complete)
        {
            yield return Core.WaitForEndOfFrame;
        }
        UIManager.ProcessControlEvents = precessControlEvents;
        ChangeModeOnTransitionEnd();
    }
}
