/*
 * Runs the cartel settings screen. Awake binds a CartelEditSettingsUI once to the body grid and
 * the action button. Each Begin enables only this scene's camera, then fills the settings UI from
 * the profile's current cartel data and populates it. The UI is updated every frame and cleaned up
 * in End.
 */
using UnityEngine;
using System;

public sealed class MenuMode_CartelConfig : MenuMode
{
    public static readonly string modeScene = "MenuScene_CartelConfig";

    CartelEditSettingsUI settingsUI = new CartelEditSettingsUI();

    public override void Awake(MenuController menuController)
    {
        base.Awake(menuController);

        GameObject goSceneRoot = MenuController.GetSceneRootNode(modeScene);

        settingsUI.Bind(Helper.FindInChildren(goSceneRoot, "Grid: Body"), Helper.FindInChildren<UIButton>(goSceneRoot, "Button: Action"));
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
        MenuController.ForceUIRootUpdate(modeScene);
    }

    public override void Update(MenuController menuController)
    {
        base.Update(menuController);
        settingsUI.Update();
    }

    public override void End(MenuController menuController, int nextMode)
    {
        ModalTopStripDialog.HideBackButton();
        ModalBottomStripDialog.LeaveUsingBackButton();
        settingsUI.CleanUp();
        RemoveButtonHandlers();
        RemoveEventListeners();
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

        // Reads CartelData afresh on every Begin, so the settings show whatever cartel data the
        // profile last received.
        settingsUI.SetCartelInfo(MonoSingletonAuto<ProfileManager>.Instance.CartelData);
        settingsUI.Populate();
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
