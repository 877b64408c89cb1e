using System;
using UnityEngine;

/// <summary>
/// Base of the squad member promotion dialogs: the card to promote is set, the dialog shows the
/// paths it can take, and a chosen path is requested from the server. The promoted card is then
/// kept for GetEvoCard and the caller's promotion handler runs; closing without promoting runs the
/// close handler. During the promotion tutorial the arrow points at the promote button.
/// </summary>
public abstract class ModalBaseEvoDialog : ModalDialogBase
{
	private static ModalBaseEvoDialog activeDialog;

	protected MetaCard promoteCard;

	private MetaCard evoCard;

	private Action onPromotion;

	private Action onClose;

	private bool promoted;

	public void SetPromoteItem(MetaCard card)
	{
		promoteCard = card;
	}

	/// <summary>
	/// The promoted card, once a promotion has been requested successfully; null before.
	/// </summary>
	public MetaCard GetEvoCard()
	{
		return evoCard;
	}

	public void InvokeDialog(Action onPromotion, Action onClose)
	{
		if (promoteCard == null)
		{
			return;
		}
		this.onPromotion = onPromotion;
		this.onClose = onClose;
		evoCard = null;
		promoted = false;
		activeDialog = this;
		gameObject.SetActive(true);
		FindDialogRoot();
		Bind();
		Populate();
		ShowDialog(true, true, true);
		uiDialogRoot.ForceUpdate();
		UpdateTutorialArrow();
	}

	protected abstract void Bind();

	protected abstract void Populate();

	/// <summary>
	/// The button the promotion tutorial points at.
	/// </summary>
	protected abstract UIButton GetPromoteButton();

	protected abstract void RemoveHandlers();

	public static void UpdateTutorialArrowS()
	{
		if (activeDialog != null && activeDialog.IsDialogShown())
		{
			activeDialog.UpdateTutorialArrow();
		}
	}

	private void UpdateTutorialArrow()
	{
		UIButton button = GetPromoteButton();
		if (button != null && MonoSingletonAuto<TutorialEventManager>.Instance.IsActiveEither("promoteSquad"))
		{
			UITutorialArrow.Track(button, UITutorialArrow.Position.Above, UITutorialArrow.ZTrack.Relative, 20, "EPSUI");
		}
	}

	/// <summary>
	/// Runs the promotion request; on success the promoted card is kept and the dialog closes.
	/// </summary>
	protected void Promote(Action<ServerDataManager.ServerResponseDel> request)
	{
		MetaID cardIID = promoteCard.IID;
		UIHelper.ShowServerWaitDialog();
		request(delegate(bool error)
		{
			UIHelper.DismissServerWaitDialog();
			if (error)
			{
				ServerErrorHandler.ProcessServerError();
				return;
			}
			Fabric.EventManager.Instance.PostEvent("Hud/Select");
			evoCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(cardIID);
			promoted = true;
			DismissDialog();
		});
	}

	protected void DismissDialog()
	{
		if (!IsDialogShown())
		{
			return;
		}
		RemoveHandlers();
		UITutorialArrow.Remove();
		ShowDialog(false, true, true);
	}

	protected override void OnShutDown()
	{
		base.OnShutDown();
		if (activeDialog == this)
		{
			activeDialog = null;
		}
		Action handler = promoted ? onPromotion : onClose;
		onPromotion = null;
		onClose = null;
		if (handler != null)
		{
			handler();
		}
	}

	public override void OnAndroidBackButton()
	{
		DismissDialog();
	}
}
