/*
 * Shows the localized legal text and two buttons that open the privacy policy and terms of service
 * addresses held in the meta constants. Awake finds the text block and binds the buttons once.
 * Begin sets the text and installs the handlers, and End removes the handlers and the back button.
 */
using UnityEngine;

/// <summary>
/// The legal screen opened from the options: the legal text, with the privacy policy and terms of
/// service opened in the browser, and the back button returning to the options.
/// </summary>
public sealed class MenuMode_Options_Legal : MenuMode
{
	public static readonly string modeScene = "MenuScene_OptionsLegal";

	private UITextBlock uiTextBlockLegal;

	private XUIButton buttonPrivacyPolicy = new XUIButton();

	private XUIButton buttonTermsOfService = new XUIButton();

	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);
		GameObject sceneRoot = MenuController.GetSceneRootNode(modeScene);
		uiTextBlockLegal = Helper.FindInChildren<UITextBlock>(sceneRoot, "TextBlock: Legal");
		buttonPrivacyPolicy.Bind(Helper.FindInChildren<UIButton>(sceneRoot, "Button: Privacy Policy"), OnClickPrivacyPolicy);
		buttonTermsOfService.Bind(Helper.FindInChildren<UIButton>(sceneRoot, "Button: Terms Of Service"), OnClickTermsOfService);
	}

	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);
		uiTextBlockLegal.Text = TextManager.Msg("OPTIONS_Legal_Text");
		buttonPrivacyPolicy.InstallEventHandlers();
		buttonTermsOfService.InstallEventHandlers();
		ModalTopStripDialog.ShowBackButton(OnClickClose);
		ModalBottomStripDialog.EnterUsingBackButton(true);
		MenuController.ForceUIRootUpdate(modeScene);
	}

	public override void End(MenuController menuController, int nextMode)
	{
		// Removing the handlers here pairs with installing them in Begin, so a later Begin doesn't
		// add them a second time.
		buttonPrivacyPolicy.RemoveEventHandlers();
		buttonTermsOfService.RemoveEventHandlers();
		ModalTopStripDialog.HideBackButton();
		ModalBottomStripDialog.LeaveUsingBackButton();
		base.End(menuController, nextMode);
	}

	private void OnClickPrivacyPolicy(UIControl uiControl)
	{
		// Both addresses are read from the meta constants at the moment of the click, not stored
		// in Awake.
		MenuMode_Helpers.ViewWebPage(MetaConstsManager.metaConsts.optionsURL_PrivacyPolicy);
	}

	private void OnClickTermsOfService(UIControl uiControl)
	{
		MenuMode_Helpers.ViewWebPage(MetaConstsManager.metaConsts.optionsURL_TermsOfService);
	}

	private void OnClickClose(UIControl uiControl)
	{
		// The back button returns to whichever mode opened this screen, not to a fixed one.
		MenuController.TransitionToPreviousMode();
	}

	protected override string[] DoEnumerateScenes()
	{
		return new string[] { modeScene };
	}
}
