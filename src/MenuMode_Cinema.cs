/*
 * Runs a screen that plays a video ad for a reward. Awake binds the play button and shows the
 * reward image and amount from a meta constant. Begin shows the play button only when an ad is
 * available, and shows a closed notice otherwise. Each frame, Update sizes the screen grid's
 * margins from the root grid's rendered size. Clicking play blocks UI input until the ad callback
 * re-enables it and refreshes availability.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class MenuMode_Cinema : MenuMode
{
    public static readonly string modeScene = "MenuScene_Cinema";

    XUIButton uiButton_Cinema = new XUIButton();
    UIGrid uiGridRoot;
    UIGrid uiGridScreen;
    UIImage uiImage_RewardType;
    UITextBlock uiTextBlock_RewardCount;
    UITextBlock uiTextBlock_InfoClosed;

    bool isFirstAd;

    public override void Awake(MenuController menuController)
    {
        base.Awake(menuController);

        GameObject goSceneRoot = MenuController.GetSceneRootNode(modeScene);
        this.uiGridRoot = Helper.FindInChildren<UIGrid>(goSceneRoot, "Grid: Root");
        this.uiGridScreen = Helper.FindInChildren<UIGrid>(goSceneRoot, "Grid: Screen");
        this.uiButton_Cinema.Bind(Helper.FindInChildren<UIButton>(goSceneRoot, "Button: PlayMovie"), OnClickPlayMovie, XUIButton.StateType.AnimateBorderColours);
        uiImage_RewardType = Helper.FindInChildren<UIImage>(goSceneRoot, "Image: Reward");
        uiTextBlock_RewardCount = Helper.FindInChildren<UITextBlock>(goSceneRoot, "TextBlock: Reward");
        // The reward constant is split on ':' into an atlas sprite name and a count text. With any
        // other number of parts, the scene's own image and text stay as they are.
        string watchAdReward = MetaConstsManager.metaConsts.watchAdvertReward;
        string[] watchAdRewardParts = watchAdReward.Split(':');
        if (watchAdRewardParts.Length == 2)
        {
            uiImage_RewardType.AtlasSprite = watchAdRewardParts[0];
            uiTextBlock_RewardCount.Text = watchAdRewardParts[1];
        }
        uiTextBlock_InfoClosed = Helper.FindInChildren<UITextBlock>(goSceneRoot, "TextBlock:InfoClosed");
    }

    public override void Begin(MenuController menuController, int prevMode)
    {
        base.Begin(menuController, prevMode);

        RegisterEventListeners();
        InitMenuScene(menuController);
        AddButtonHandlers();

        ModalTopStripDialog.ShowBackButton();
        ModalBottomStripDialog.Disable();
        MenuController.EnableSkyboxCamera(true);
        MenuController.ForceUIRootUpdate(modeScene);
    }

    public override void Update(MenuController menuController)
    {
        base.Update(menuController);
        // Skipped until the root has a real size. The screen grid, hidden in InitMenuScene,
        // becomes visible on the first frame with a positive height.
        if (uiGridRoot.RenderSize.height > 0)
        {
            float rootWidth = this.uiGridRoot.RenderSize.width / UIManager.DefinitionScalar;
            float rootHeight = this.uiGridRoot.RenderSize.height / UIManager.DefinitionScalar;
            // Margins are fixed fractions of the root height, and the side margins shrink by half
            // the amount height exceeds width. For example, height 1024 and width 768 give top 203
            // and bottom 567, delta 128, and left and right max(0, 210 - 128) = 82.
            int screenMarginLeft = Mathf.RoundToInt(rootHeight * 210f / 1024f);
            int screenMarginRight = Mathf.RoundToInt(rootHeight * 210f / 1024f);
            int screenMarginTop = Mathf.RoundToInt(rootHeight * 203f / 1024f);
            int screenMarginBottom = Mathf.RoundToInt(rootHeight * 567f / 1024f);
            int screenMarginLeftRightDelta = Mathf.RoundToInt((rootHeight - rootWidth) * 0.5f);
            screenMarginLeft = Mathf.Max(0, screenMarginLeft - screenMarginLeftRightDelta);
            screenMarginRight = Mathf.Max(0, screenMarginRight - screenMarginLeftRightDelta);
            this.uiGridScreen.Margin = new RectOffset(screenMarginLeft, screenMarginRight, screenMarginTop, screenMarginBottom);
            uiGridScreen.gameObject.SetActive(true);
        }
    }

    public override void End(MenuController menuController, int nextMode)
    {
        ModalTopStripDialog.HideBackButton();
        ModalBottomStripDialog.Enable();
        RemoveButtonHandlers();
        RemoveEventListeners();
        base.End(menuController, nextMode);
    }
    void AddButtonHandlers()
    {
        uiButton_Cinema.InstallEventHandlers();
    }

    void RemoveButtonHandlers()
    {
        uiButton_Cinema.RemoveEventHandlers();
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
        bool videoAvailable = MonoSingleton<MenuController>.Instance.VideoAdAvailable();

        // The play button and the closed notice come from one availability check, so exactly one
        // of them shows.
        uiButton_Cinema.SetActive(videoAvailable);
        uiTextBlock_InfoClosed.gameObject.SetActive(!videoAvailable);
        this.isFirstAd = true;
        uiGridScreen.gameObject.SetActive(false);
        MenuController.SetUIRootCamera(modeScene);
    }

    void OnClickPlayMovie(UIControl ctrl)
    {
        // Control events stay off while the ad plays and come back only in the callback. This
        // mode's root and the overlay root both go to PlayUIAdMovie.
        UIManager.ProcessControlEvents = false;
        List<GameObject> camList = new List<GameObject>();
        camList.Add(MenuController.GetSceneRootNode(modeScene));
        camList.Add(MenuController.GetSceneRootNode("MenuScene_Overlays"));

        MonoSingleton<MenuController>.Instance.PlayUIAdMovie(string.Empty, camList.ToArray(), delegate (bool shown)
        {
            // Availability is checked again after the ad, so the button and the closed notice swap
            // when no further ad is ready.
            bool videoAvailable = MonoSingleton<MenuController>.Instance.VideoAdAvailable();
            uiButton_Cinema.SetActive(videoAvailable);
            uiTextBlock_InfoClosed.gameObject.SetActive(!videoAvailable);

            UIManager.ProcessControlEvents = true;
            this.isFirstAd = false;

            return true;
        });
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
