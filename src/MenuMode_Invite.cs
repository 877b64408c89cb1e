/*
 * Shows the player's invite code and the rewards for inviting and redeeming, lets the player post
 * the code to Twitter, and sends a typed code to the server to redeem it. Awake finds the scene's
 * widgets once. Each Begin fills them through Populate and installs the button handlers, which End
 * removes again. A Twitter post raises the wait dialog and starts a timeout, and the static flag
 * decides whether the timeout or another closer dismisses the dialog. A successful redeem calls
 * Populate again, which hides the redeem grid once the profile marks its invite as used.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The invite screen: the player's invite code and what inviting and redeeming give, sharing the
/// code on Twitter (when the meta constants enable it), and redeeming a friend's code once. A
/// share shows the wait dialog until the Twitter listener answers or the media wait times out.
/// </summary>
public sealed class MenuMode_Invite : MenuMode
{
	public static readonly string modeScene = "MenuScene_Invite";

	/// <summary>
	/// Set while the wait dialog of a share is up; whoever closes it first clears it.
	/// </summary>
	public static bool dismissInviteSpinnerOnTimeout;

	/// <summary>
	/// Tested as a bit of the meta constants' platform mask: a mask of 3 has this bit set and shows
	/// the Twitter button, while a mask of 2 does not and collapses it.
	/// </summary>
	private static readonly int socialPlatformTwitter = 1;

	private UITextBlock uiTextBlockCode;

	private UITextBlock uiTextBlockRewards;

	private UISystemText uiSystemTextRedeemCode;

	private UIElement uiElementRedeem;

	private XUIButton buttonTwitter = new XUIButton();

	private XUIButton buttonRedeem = new XUIButton();

	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);
		GameObject sceneRoot = MenuController.GetSceneRootNode(modeScene);
		uiTextBlockCode = Helper.FindInChildren<UITextBlock>(sceneRoot, "TextBlock: Code");
		uiTextBlockRewards = Helper.FindInChildren<UITextBlock>(sceneRoot, "TextBlock: Rewards");
		uiSystemTextRedeemCode = Helper.FindInChildren<UISystemText>(sceneRoot, "SystemText: Redeem Code");
		uiElementRedeem = Helper.FindInChildren<UIElement>(sceneRoot, "Grid: Redeem");
		// The buttons are bound once here, but their handlers are installed in Begin and removed
		// in End, so they only fire while the screen is active.
		buttonTwitter.Bind(Helper.FindInChildren<UIButton>(sceneRoot, "Button: Twitter"), OnClickTwitter);
		buttonRedeem.Bind(Helper.FindInChildren<UIButton>(sceneRoot, "Button: Redeem"), OnClickRedeem);
	}

	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);
		Populate();
		buttonTwitter.InstallEventHandlers();
		buttonRedeem.InstallEventHandlers();
		ModalTopStripDialog.ShowBackButton(OnClickClose);
		ModalBottomStripDialog.EnterUsingBackButton(true);
		MenuController.ForceUIRootUpdate(modeScene);
	}

	private void Populate()
	{
		Profile profile = MonoSingletonAuto<ProfileManager>.Instance.GetProfile();
		MetaConsts consts = MetaConstsManager.metaConsts;
		uiTextBlockCode.Text = profile.InviteID ?? string.Empty;
		uiTextBlockRewards.Text = TextManager.Msg("INVITE_Rewards").Replace("<INVITE>", RewardText(consts.rewardForInvite)).Replace("<REDEEM>", RewardText(consts.rewardForRedeem)).Replace("<LEVEL>", MenuMode_Helpers.FormatNumber(consts.inviteRewardAtLevel));
		buttonTwitter.SetVisibility(((consts.inviteEnabledSocialPlatformsMask & socialPlatformTwitter) != 0) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
		// A code can be redeemed once.
		uiElementRedeem.Visibility = profile.InviteUsed ? UIElement.VisibilityType.Collapsed : UIElement.VisibilityType.Visible;
	}

	/// <summary>
	/// Turns reward entries of the form ID:amount into localized text joined with commas. An entry
	/// "X:50" gives the formatted 50, a space and the message for X. An entry without exactly one
	/// colon or with a non-numeric amount, such as "X" or "X:5:1", shows only the message for its
	/// first part. Null rewards give an empty string.
	/// </summary>
	private static string RewardText(string[] rewards)
	{
		List<string> texts = new List<string>();
		if (rewards != null)
		{
			foreach (string reward in rewards)
			{
				string[] parts = reward.Split(':');
				int amount;
				texts.Add((parts.Length == 2 && int.TryParse(parts[1], out amount)) ? string.Format("{0} {1}", MenuMode_Helpers.FormatNumber(amount), TextManager.Msg(parts[0])) : TextManager.Msg(parts[0]));
			}
		}
		return string.Join(", ", texts.ToArray());
	}

	private void OnClickTwitter(UIControl uiControl)
	{
		Profile profile = MonoSingletonAuto<ProfileManager>.Instance.GetProfile();
		string message = TextManager.Msg("INVITE_Send_Twitter_Message").Replace("<CODE>", profile.InviteID ?? string.Empty);
		// The flag is raised together with the wait dialog, so the timeout below dismisses the
		// dialog only if nothing else has cleared the flag first.
		UIHelper.ShowServerWaitDialog();
		dismissInviteSpinnerOnTimeout = true;
		ZALVATIATwitterManager.PostMessage(message, MetaConstsManager.metaConsts.inviteAppLink);
		MonoSingleton<MenuController>.Instance.StartCoroutine(DismissSpinnerAfterTimeout());
	}

	private IEnumerator DismissSpinnerAfterTimeout()
	{
		yield return new WaitForSeconds(MetaConstsManager.metaConsts.inviteMediaWaitTimeout);
		// Checking and clearing the flag keeps the dialog from being dismissed twice when the
		// answer arrived before the timeout.
		if (dismissInviteSpinnerOnTimeout)
		{
			dismissInviteSpinnerOnTimeout = false;
			UIHelper.DismissServerWaitDialog();
		}
	}

	/// <summary>
	/// The code must have the meta constants' length; a redeemed code shows its rewards.
	/// </summary>
	private void OnClickRedeem(UIControl uiControl)
	{
		string code = (uiSystemTextRedeemCode.Text ?? string.Empty).Trim();
		// The code is trimmed first, so surrounding spaces don't count against the length. A null
		// text becomes empty and is rejected like any other wrong length.
		if (code.Length != MetaConstsManager.metaConsts.inviteCodeLength)
		{
			ModalGenericDialog dialog = ModalGenericDialog.FetchDialog();
			if (dialog != null)
			{
				dialog.SetActionHandler(null, true);
				dialog.SetCloseHandler(null, true);
				dialog.InvokeDialog(TextManager.Msg("INVITE_Redeem_Invalid_Title"), TextManager.Msg("INVITE_Redeem_Invalid_Desc"), TextManager.Msg("INVITE_Redeem_Invalid_ButtonText"), null, Layers.User_UIBluescreen);
			}
			return;
		}
		RewardCardHelper rewardCardHelper = new RewardCardHelper();
		MonoSingletonAuto<ProfileManager>.Instance.SnapshotCards();
		UIHelper.ShowServerWaitDialog();
		MonoSingletonAuto<ProfileManager>.Instance.RequestRedeemInvite(code, delegate(bool error)
		{
			UIHelper.DismissServerWaitDialog();
			if (error)
			{
				ServerErrorHandler.ProcessServerError();
				return;
			}
			Populate();
			List<MetaCard> rewardCards = rewardCardHelper.GatherRewards();
			if (rewardCards.Count > 0)
			{
				ModalCardRewardDialog.InvokeAsync_Generic(rewardCards, MenuMode_Helpers.CheckCardLimits);
			}
		});
	}

	public override void End(MenuController menuController, int nextMode)
	{
		buttonTwitter.RemoveEventHandlers();
		buttonRedeem.RemoveEventHandlers();
		ModalTopStripDialog.HideBackButton();
		ModalBottomStripDialog.LeaveUsingBackButton();
		base.End(menuController, nextMode);
	}

	private void OnClickClose(UIControl uiControl)
	{
		MenuController.TransitionToPreviousMode();
	}

	protected override string[] DoEnumerateScenes()
	{
		return new string[] { modeScene };
	}
}
