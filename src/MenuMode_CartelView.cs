/*
 * Shows one cartel's details through a CartelViewUI and a header strip that Awake binds once.
 * ShowWithCartel stores the cartel ID in a static field and then transitions here. Begin first
 * pre-populates the view, then starts PopulateAsync with that ID. PopulateAsync loads the cartel,
 * its members and possibly the player's member record before filling the view. End cleans up the
 * view and Shutdown shuts it down.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System;

public sealed class MenuMode_CartelView : MenuMode
{
    public static readonly string modeScene = "MenuScene_CartelView";

    /// <summary>
    /// Written by ShowWithCartel and read by Begin when it starts loading.
    /// </summary>
    static MetaID showCartelID;

    XUIHeaderStrip uiHeaderStrip = new XUIHeaderStrip();

    CartelViewUI viewUI = new CartelViewUI();

    /// <summary>
    /// The ID is stored before TransitionToMode is called, so Begin can read it from showCartelID;
    /// it is also passed to the transition.
    /// </summary>
    public static void ShowWithCartel(MetaID internalID)
    {
        showCartelID = internalID;
        MenuController.TransitionToMode(MenuController.MenuModes.cartelView, internalID);
    }

    /// <summary>
    /// On success this asks for the members of the cartel now held in CartelData. On error it
    /// closes the wait dialog before the server error handling runs.
    /// </summary>
    static void OnServerResponseRequestCartelData(bool errorOccurred)
    {
        if (!errorOccurred)
        {
			MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMembers(MonoSingletonAuto<ProfileManager>.Instance.CartelData.InternalID, OnServerResponseRequestCartelMembers);
        }
        else
        {
            UIHelper.DismissServerWaitDialog();
            ServerErrorHandler.ProcessServerError();
        }
    }

    static void OnServerResponseRequestCartelMembers(bool errorOccurred)
    {
    }

    static void OnServerResponseRequestCartelMember(bool errorOccurred)
    {
    }


    /// <summary>
    /// Sends one request at a time and checks each completion flag once per frame.
    /// PrePopulate(true) runs once the cartel data has arrived, before the members load. Any error
    /// passes to ServerErrorHandler and stops the coroutine before Populate.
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

        viewUI.PrePopulate(true);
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

        viewUI.Populate();
        UIHelper.DismissServerWaitDialog();
    }

    public override void Awake(MenuController menuController)
    {
        base.Awake(menuController);

        GameObject goSceneRoot = MenuController.GetSceneRootNode(modeScene);

        uiHeaderStrip.Bind(Helper.FindInChildren<UIElement>(goSceneRoot, "Grid: Header Strip"));

        viewUI.Bind(goSceneRoot, Helper.FindInChildren<UIButton>(goSceneRoot, "Button: Action"), uiHeaderStrip);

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

        // PrePopulate(false) runs before any request starts; PopulateAsync later calls
        // PrePopulate(true) and then Populate.
        viewUI.PrePopulate(false);
        MenuController.ForceUIRootUpdate(modeScene);

        MonoSingleton<MenuController>.Instance.StartCoroutine(PopulateAsync(showCartelID));

        if (UITutorialArrowHelpers.tutorialType == UITutorialArrowHelpers.TutorialType.JoinCartel)
        {
            // During the join-cartel tutorial the arrow tracks the view's action button and is
            // placed above it.
            UITutorialArrow.Track(viewUI.GetActionButton(), UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative, 20, "EPSUI");
        }
    }

    public override void Update(MenuController menuController)
    {
        base.Update(menuController);

        this.uiHeaderStrip.Update();
        this.viewUI.Update();
    }

    public override void End(MenuController menuController, int nextMode)
    {
        ModalTopStripDialog.HideBackButton();
        ModalBottomStripDialog.LeaveUsingBackButton();
        this.viewUI.CleanUp();
        RemoveButtonHandlers();
        RemoveEventListeners();
    }

    public override void Shutdown(MenuController menuController)
    {
        // The view gets Shutdown here in addition to the CleanUp it received in End.
        this.viewUI.Shutdown();
        base.Shutdown(menuController);
    }

    void AddButtonHandlers()
    {
    }

    void RemoveButtonHandlers()
    {
    }

    public void PerformOnGUI()
    {
        MenuController.OnGUI_TestDebugMenu(MenuController.MenuModes.mainMenu);
    }

    void InitMenuScene(MenuController menuController)
    {
        MenuController.DisableAllCameras();
        Camera cam = MenuController.GetSceneCamera(modeScene);
        cam.GetComponent<Camera>().enabled = true;
        MenuController.SetUIRootCamera(modeScene);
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
