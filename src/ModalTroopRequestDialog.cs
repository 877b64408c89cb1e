/*
 * Loads the Dialogs scene group if it isn't loaded, then finds the dialog and shows the HQ troop
 * count and the default message. The cooldown rests on one player-preference value: the UTC tick
 * count of the last accepted request, written only in the server's success callback. While the
 * dialog is shown, Update reads that value every frame, so the button enables itself and the
 * countdown collapses once the timeout has passed. A request sends the trimmed message and closes
 * the dialog on success. On error the server error handler runs and the dialog stays open.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Asks the player's cartel for troops: the HQ's troops against its capacity, a message (cut to
/// the meta constants' length) and the request button, which waits out the request timeout after
/// each request.
/// </summary>
public sealed class ModalTroopRequestDialog : ModalDialogBase
{
	/// <summary>
	/// Key under which the last accepted request's UTC ticks are stored as a string.
	/// </summary>
	private static readonly string playerPrefLastRequest = "TroopRequest_LastRequest";

	private UITextBlock uiTextBlockTroops;

	private UISystemText uiSystemTextMessage;

	private UITextBlock uiTextBlockCooldown;

	private XUIButton buttonRequest = new XUIButton();

	private XUIButton buttonClose = new XUIButton();

	private bool bound;

	public static void InvokeAsync()
	{
		// A static call has no instance to run a coroutine on, so the menu controller hosts it.
		MonoSingleton<MenuController>.Instance.StartCoroutine(InvokeAsyncI());
	}

	private static IEnumerator InvokeAsyncI()
	{
		if (!MonoSingleton<MenuControllerScenes>.Instance.IsGroupLoaded("Dialogs"))
		{
			// The wait dialog covers only the loading of the Dialogs group and is dismissed once
			// that coroutine has finished.
			UIHelper.ShowServerWaitDialog(1f / 15f);
			yield return MonoSingleton<MenuController>.Instance.StartCoroutine(MonoSingleton<MenuController>.Instance.LoadScenesAndModes("Dialogs"));
			UIHelper.DismissServerWaitDialog();
		}
		ModalTroopRequestDialog dialog = ModalDialogBase.FindDialogObject<ModalTroopRequestDialog>("UIRoot:TroopRequestDialog");
		// If the dialog isn't found or its camera can't be set, nothing is shown and no error is
		// reported.
		if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			dialog.InvokeDialog();
		}
	}

	private void InvokeDialog()
	{
		gameObject.SetActive(true);
		FindDialogRoot();
		if (!bound)
		{
			bound = true;
			uiTextBlockTroops = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Troops");
			uiSystemTextMessage = Helper.FindInChildren<UISystemText>(gameObject, "SystemText: Message");
			uiTextBlockCooldown = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Cooldown");
			buttonRequest.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Request"), OnClickRequest);
			buttonClose.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Close"), OnClickClose);
		}
		int owned;
		int capacity;
		MonoSingletonAuto<ProfileManager>.Instance.GetHQTroopInfo(out owned, out capacity);
		uiTextBlockTroops.Text = string.Format("{0}/{1}", MenuMode_Helpers.FormatNumber(owned), MenuMode_Helpers.FormatNumber(capacity));
		// The message is reset to the default text on every open, so anything typed in an earlier
		// visit is lost.
		uiSystemTextMessage.Text = TextManager.Msg("TROOPS_Request_DefaultMessage");
		UpdateCooldown();
		buttonRequest.InstallEventHandlers();
		buttonClose.InstallEventHandlers();
		ShowDialog(true, true, true);
		uiDialogRoot.ForceUpdate();
	}

	/// <summary>
	/// The time left before another request can be made; zero or less when one can.
	/// </summary>
	private static TimeSpan TimeUntilNextRequest()
	{
		long ticks;
		// A missing, unparseable or non-positive value counts as never having requested, so a
		// request is allowed at once.
		if (!long.TryParse(PlayerPrefsHelper.ReadString(playerPrefLastRequest, "0"), out ticks) || ticks <= 0L)
		{
			return TimeSpan.Zero;
		}
		// Example: with a timeout of 600 seconds and a request stored four minutes ago, this
		// returns six minutes. Once the ten minutes have passed it turns negative.
		DateTime nextRequest = new DateTime(ticks, DateTimeKind.Utc).AddSeconds(MetaConstsManager.metaConsts.requestTroopTimeout);
		return nextRequest - DateTime.UtcNow;
	}

	private void UpdateCooldown()
	{
		TimeSpan remaining = TimeUntilNextRequest();
		// A remainder of exactly zero counts as ready.
		bool waiting = remaining > TimeSpan.Zero;
		buttonRequest.EnableButton(!waiting);
		uiTextBlockCooldown.Visibility = waiting ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed;
		if (waiting)
		{
			uiTextBlockCooldown.Text = TextManager.Msg("TROOPS_Request_Cooldown").Replace("<VALUE>", MenuMode_Helpers.FormatTimeShort(remaining));
		}
	}

	private void Update()
	{
		if (IsDialogShown())
		{
			UpdateCooldown();
		}
	}

	private void OnClickRequest(UIControl uiControl)
	{
		// The cooldown is checked again here, because the button's enabled state is only refreshed
		// once per frame.
		if (TimeUntilNextRequest() > TimeSpan.Zero)
		{
			return;
		}
		string message = uiSystemTextMessage.Text ?? string.Empty;
		// A limit of zero or less turns trimming off. With a limit of 140, a 150-character message
		// keeps its first 140 characters.
		int maxLength = MetaConstsManager.metaConsts.troopMaxRequestMessageLength;
		if (maxLength > 0 && message.Length > maxLength)
		{
			message = message.Substring(0, maxLength);
		}
		Fabric.EventManager.Instance.PostEvent("Hud/Select");
		UIHelper.ShowServerWaitDialog();
		MonoSingletonAuto<ProfileManager>.Instance.RequestCartelRequestTroops(message, delegate(bool error)
		{
			UIHelper.DismissServerWaitDialog();
			if (error)
			{
				ServerErrorHandler.ProcessServerError();
				return;
			}
			// The cooldown starts only once the server accepts the request, so a failed request
			// can be retried at once.
			PlayerPrefsHelper.WriteString(playerPrefLastRequest, DateTime.UtcNow.Ticks.ToString());
			DismissDialog();
		});
	}

	private void DismissDialog()
	{
		// This guard keeps repeated close or back presses from removing the handlers twice.
		if (!IsDialogShown())
		{
			return;
		}
		buttonRequest.RemoveEventHandlers();
		buttonClose.RemoveEventHandlers();
		ShowDialog(false, true, true);
	}

	private void OnClickClose(UIControl uiControl)
	{
		DismissDialog();
	}

	public override void OnAndroidBackButton()
	{
		DismissDialog();
	}
}
