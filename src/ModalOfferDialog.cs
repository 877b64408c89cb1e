using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows an offer with its downloaded content: the content's text mapping fills the dialog's text
/// blocks, its images the "Image:&lt;key&gt;" images, and the purchase button buys the offer's store
/// product at the offer quantity, after which the offer is consumed on the server.
/// </summary>
public sealed class ModalOfferDialog : ModalDialogBase
{
	/// <summary>
	/// Seconds LoadAssets waits for the offer's images before reporting an error.
	/// </summary>
	private static readonly float loadTimeout = 10f;

	private OfferData offer;

	private OfferContentManager.OfferContent content;

	private XUIButton buttonPurchase = new XUIButton();

	private XUIButton buttonClose = new XUIButton();

	private List<XUIImageLoader> imageLoaders = new List<XUIImageLoader>();

	private Action onClose;

	private bool bound;

	/// <summary>
	/// Takes the offer with that UID and its content: the content of contentFriendlyID when one is
	/// given, else the offer's own.
	/// </summary>
	public void BindOffer(string offerUID, string contentFriendlyID)
	{
		offer = MonoSingletonAuto<OfferManager>.Instance.FindOffer(offerUID);
		string contentID = !string.IsNullOrEmpty(contentFriendlyID) ? contentFriendlyID : ((offer != null) ? offer.contentID : null);
		content = string.IsNullOrEmpty(contentID) ? null : MonoSingletonAuto<OfferContentManager>.Instance.GetOfferContentByFriendlyID(contentID);
		FindDialogRoot();
		if (!bound)
		{
			bound = true;
			buttonPurchase.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Purchase"), OnClickPurchase);
			buttonClose.Bind(Helper.FindInChildren<UIButton>(gameObject, "Button: Close"), OnClickClose);
		}
	}

	/// <summary>
	/// Loads the content's images into the dialog; onLoaded gets true when the offer or its
	/// content is missing, an image isn't registered, or the images don't arrive in time.
	/// </summary>
	public void LoadAssets(Action<bool> onLoaded)
	{
		MonoSingleton<MenuController>.Instance.StartCoroutine(LoadAssets_Async(onLoaded));
	}

	private IEnumerator LoadAssets_Async(Action<bool> onLoaded)
	{
		ReleaseImages();
		if (offer == null || content == null)
		{
			onLoaded(true);
			yield break;
		}
		int pending = 0;
		bool missing = false;
		if (content.contentImages != null)
		{
			foreach (string imageDef in content.contentImages)
			{
				string key = imageDef.Split(':')[0];
				if (!MonoSingletonAuto<OfferContentManager>.Instance.ValidateContentID(content.friendlyID, key))
				{
					missing = true;
					continue;
				}
				UIImage uiImage = Helper.FindInChildren<UIImage>(gameObject, "Image:" + key);
				if (uiImage == null)
				{
					continue;
				}
				XUIImageLoader loader = new XUIImageLoader();
				loader.Bind(uiImage, true);
				imageLoaders.Add(loader);
				pending++;
				loader.LoadFromPath(MonoSingletonAuto<OfferContentManager>.Instance.CreateContentID(content.friendlyID, key), delegate
				{
					pending--;
				});
			}
		}
		float waited = 0f;
		while (pending > 0 && waited < loadTimeout)
		{
			waited += Time.deltaTime;
			yield return null;
		}
		onLoaded(missing || pending > 0);
	}

	private void ReleaseImages()
	{
		foreach (XUIImageLoader loader in imageLoaders)
		{
			loader.CleanUp();
		}
		imageLoaders.Clear();
	}

	/// <summary>
	/// onClose runs once the offer has closed, bought or not.
	/// </summary>
	public void InvokeDialog(Action onClose = null)
	{
		this.onClose = onClose;
		gameObject.SetActive(true);
		FindDialogRoot();
		if (content != null)
		{
			foreach (UITextBlock textBlock in GetComponentsInChildren<UITextBlock>(true))
			{
				string key = content.GetTextKey(textBlock.gameObject.name);
				if (key != textBlock.gameObject.name)
				{
					textBlock.Text = TextManager.Msg(key);
				}
			}
		}
		IAPManager.IapItem item = StoreItem();
		buttonPurchase.SetVisibility((item != null) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed);
		buttonPurchase.InstallEventHandlers();
		buttonClose.InstallEventHandlers();
		ShowDialog(true, true, true);
		uiDialogRoot.ForceUpdate();
	}

	private IAPManager.IapItem StoreItem()
	{
		return (offer != null && !string.IsNullOrEmpty(offer.iapID)) ? MonoSingletonAuto<IAPManager>.Instance.Item(offer.iapID) : null;
	}

	private void OnClickPurchase(UIControl uiControl)
	{
		IAPManager.IapItem item = StoreItem();
		if (item == null)
		{
			return;
		}
		Fabric.EventManager.Instance.PostEvent("Hud/Select");
		UIHelper.ShowServerWaitDialog();
		// Offer purchases give the offer quantity.
		MonoSingletonAuto<PurchaseManager>.Instance.PrepareToPurchase(1);
		MonoSingletonAuto<PurchaseManager>.Instance.RequestPurchase(item, OnPurchaseComplete);
	}

	private void OnPurchaseComplete(PurchaseManager.PurchaseErrorCodes errorCode, string errorText)
	{
		if (errorCode != PurchaseManager.PurchaseErrorCodes.Completed)
		{
			UIHelper.DismissServerWaitDialog();
			return;
		}
		MonoSingletonAuto<ProfileManager>.Instance.RequestConsumeOffer(offer.uid, delegate(bool error)
		{
			UIHelper.DismissServerWaitDialog();
			if (error)
			{
				ServerErrorHandler.ProcessServerError();
			}
			DismissDialog();
		});
	}

	private void DismissDialog()
	{
		if (!IsDialogShown())
		{
			return;
		}
		buttonPurchase.RemoveEventHandlers();
		buttonClose.RemoveEventHandlers();
		ShowDialog(false, true, true);
	}

	protected override void OnShutDown()
	{
		base.OnShutDown();
		ReleaseImages();
		Action close = onClose;
		onClose = null;
		if (close != null)
		{
			close();
		}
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
