/*
 * Shows the cards won from a reward. Each public InvokeAsync_ entry fixes a title key (the gacha
 * entry takes it from the caller) and reads one brag duration from the meta constants. A coroutine
 * on the menu controller then loads the "Dialogs" scene group if needed and calls InvokeDialog.
 * InvokeDialog builds a mini card per reward card and starts bragBlockerTimer, which Update counts
 * down every frame until it enables the collect button. Collecting clears the cards, hides the
 * dialog and then runs the stored handler, which is cleared first so that it runs once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the cards a reward brought (a gacha pull, a quest, the daily PVP stars, the volcano, or
/// any other), each as a mini card with its amount. The collect button stays disabled for the
/// reward's brag time from the meta constants, so the player sees what was won; collecting closes
/// the dialog and runs the caller's handler.
/// </summary>
public sealed class ModalCardRewardDialog : ModalDialogBase
{
	private static readonly float miniCardHeight = 160f;

	private UITextBlock uiTextBlockTitle;

	private UIStackPanel uiStackPanelCards;

	private XUIButton buttonCollect = new XUIButton();

	private List<XUIMiniSquadCard> miniCards = new List<XUIMiniSquadCard>();

	private Action onDismiss;

	/// <summary>
	/// Seconds left before collecting is allowed; at 0 or below, the collect button is enabled.
	/// </summary>
	private float bragBlockerTimer;

	private bool bound;

	public static void InvokeAsync_Gacha(string titleKey, List<MetaCard> cards, Action onDismiss)
	{
		InvokeAsync(titleKey, cards, BragTime(c => c.bragBlockerDuration_Gacha), onDismiss);
	}

	public static void InvokeAsync_Generic(List<MetaCard> cards, Action onDismiss)
	{
		InvokeAsync("CARDREWARD_Title_Generic", cards, BragTime(c => c.bragBlockerDuration_Generic), onDismiss);
	}

	public static void InvokeAsync_Quest(List<MetaCard> cards, Action onDismiss)
	{
		InvokeAsync("CARDREWARD_Title_Quest", cards, BragTime(c => c.bragBlockerDuration_Quest), onDismiss);
	}

	public static void InvokeAsync_PVPDailyStars(List<MetaCard> cards, Action onDismiss)
	{
		InvokeAsync("CARDREWARD_Title_PVPDailyStars", cards, BragTime(c => c.bragBlockerDuration_PVPDailyStars), onDismiss);
	}

	public static void InvokeAsync_Volcano(List<MetaCard> cards, Action onDismiss)
	{
		InvokeAsync("CARDREWARD_Title_Volcano", cards, BragTime(c => c.bragBlockerDuration_Volcano), onDismiss);
	}

	/// <summary>
	/// Negative durations become 0, and missing meta constants also give 0, so the button starts
	/// enabled. For example, -2 yields 0 and 3.5 yields 3.5.
	/// </summary>
	private static float BragTime(Func<MetaConsts, float> field)
	{
		return (MetaConstsManager.metaConsts != null) ? Mathf.Max(0f, field(MetaConstsManager.metaConsts)) : 0f;
	}

	private static void InvokeAsync(string titleKey, List<MetaCard> cards, float bragTime, Action onDismiss)
	{
		MonoSingleton<MenuController>.Instance.StartCoroutine(InvokeAsyncI(titleKey, cards, bragTime, onDismiss));
	}

	/// <summary>
	/// The handler runs at once when the dialog can't be shown, so the caller's flow goes on.
	/// </summary>
	private static IEnumerator InvokeAsyncI(string titleKey, List<MetaCard> cards, float bragTime, Action onDismiss)
	{
		if (!MonoSingleton<MenuControllerScenes>.Instance.IsGroupLoaded("Dialogs"))
		{
			UIHelper.ShowServerWaitDialog(1f / 15f);
			yield return MonoSingleton<MenuController>.Instance.StartCoroutine(MonoSingleton<MenuController>.Instance.LoadScenesAndModes("Dialogs"));
			UIHelper.DismissServerWaitDialog();
		}
		ModalCardRewardDialog dialog = ModalDialogBase.FindDialogObject<ModalCardRewardDialog>("UIRoot:CardRewardDialog");
		if (dialog != null && dialog.SetDialogCamera(MenuController.CurrentPrimaryMenuScene()))
		{
			dialog.InvokeDialog(TextManager.Msg(titleKey), cards, bragTime, onDismiss);
		}
		else if (onDismiss != null)
		{
			onDismiss();
		}
	}

	private void InvokeDialog(string title, List<MetaCard> cards, float bragTime, Action onDismiss)
	{
		// A reward arriving while the dialog is shown clears the previous cards and hides the
		// dialog before the new content is built. The stored handler is then replaced by the new
		// one.
		if (IsDialogShown())
		{
			Dismiss();
		}
		this.onDismiss = onDismiss;
		gameObject.SetActive(true);
		FindDialogRoot();
		if (!bound)
		{
			bound = true;
			uiTextBlockTitle = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock: Title");
			uiStackPanelCards = Helper.FindInChildren<UIStackPanel>(gameObject, "StackPanel: Cards");
			buttonCollect.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Collect"), OnClickCollect);
		}
		uiTextBlockTitle.Text = title;
		// A null list shows the title and the button with no cards.
		if (cards != null)
		{
			foreach (MetaCard card in cards)
			{
				XUIMiniSquadCard miniCard = new XUIMiniSquadCard();
				miniCard.CreateAndBind(false);
				miniCard.SetSizeFromHeight(miniCardHeight);
				miniCard.Populate(card, true, true, true);
				// Commodities show the amount won.
				if (card.IsCommodityCard())
				{
					// Example: a commodity card with Value 500 shows "+" followed by 500 as
					// formatted by FormatNumber.
					miniCard.ShowImageText("+" + MenuMode_Helpers.FormatNumber(card.Value));
				}
				UIElement element = miniCard.GetUIElement();
				Helper.SetLayer(element.gameObject, gameObject.layer, true);
				uiStackPanelCards.AddChild(element);
				miniCards.Add(miniCard);
			}
		}
		bragBlockerTimer = bragTime;
		// With a brag time of 0, the button is enabled at once and Update does nothing. Any
		// positive time starts the button disabled.
		buttonCollect.EnableButton(bragBlockerTimer <= 0f);
		buttonCollect.InstallEventHandlers();
		ShowDialog(true, true, true);
		uiDialogRoot.ForceUpdate();
	}

	private void Update()
	{
		if (bragBlockerTimer > 0f)
		{
			// Counts down by frame time and enables the button on the frame the timer crosses
			// zero. For example, a 2 second brag at 60 frames per second enables it after about
			// 120 frames.
			bragBlockerTimer -= Time.deltaTime;
			if (bragBlockerTimer <= 0f)
			{
				buttonCollect.EnableButton(true);
			}
		}
	}

	private void Dismiss()
	{
		buttonCollect.RemoveEventHandlers();
		foreach (XUIMiniSquadCard miniCard in miniCards)
		{
			UIElement element = miniCard.GetUIElement();
			miniCard.CleanUp();
			if (element != null)
			{
				uiStackPanelCards.DestroyChild(element);
			}
		}
		miniCards.Clear();
		ShowDialog(false, true, true);
	}

	private void OnClickCollect(UIControl uiControl)
	{
		// Clicks during the brag time are ignored; the back button also routes here, so the same
		// wait applies to it.
		if (bragBlockerTimer > 0f)
		{
			return;
		}
		Fabric.EventManager.Instance.PostEvent("Hud/Select");
		// The handler is taken and cleared before Dismiss, so a second click can't run it again.
		// It runs only after the dialog is hidden, so it can open this dialog anew.
		Action dismissed = onDismiss;
		onDismiss = null;
		Dismiss();
		if (dismissed != null)
		{
			dismissed();
		}
	}

	public override void OnAndroidBackButton()
	{
		OnClickCollect(buttonCollect.GetUIButton());
	}
}
