/*
 * Drives an in-app purchase from request to server validation. RequestPurchase caches the item's
 * store, price, currency and a server-time uid, runs pre-checks, and then asks the profile server
 * to pre-validate. If that succeeds, RequestPurchaseHandler starts the store purchase. The store's
 * outcome arrives in PurchaseEventHandler, which on success holds the product in
 * _validatingProduct and sends its Android receipt for validation. ValidatePurchaseHandler then
 * decides whether IAPManager confirms it. The caller's callback is kept in _postPurchaseHandler
 * and fired at most once per request, and each stage reports to analytics.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using LitJson;
using UnityEngine.Purchasing;


public sealed class PurchaseManager : MonoSingletonAuto<PurchaseManager>
{
	/// <summary>
	/// These outcome codes go to the caller's callback and to analytics. Members take implicit
	/// values from 0, so reordering them shifts the numbers noted in the trailing comments.
	/// </summary>
	public enum PurchaseErrorCodes
	{
		Populate = 0,
		Cache,
		Restricted,
		Network, //3
		Validating,
		Completed,
		Cancelled, //6
		PreFailed,
		Failed,
		Invalid, //9
		InvalidCanRetry,
		None, //11
	};

	public delegate void PostPurchaseHandlerDel(PurchaseErrorCodes errorCode, string errorText);

	/// <summary>
	/// This is the purchase cache: PrepareToPurchase clears it and RequestPurchase fills it, and
	/// later steps read it for pre-validation and the transaction record.
	/// </summary>
	private string purchaseStoreName;
	private string purchaseIapId;
	private int purchaseGoldQuantity;
	private float purchaseTotalPricePaid;
	private string purchaseCurrencyCode;
	private string purchaseUid;
	private int purchaseOffers;
	/// <summary>
	/// This is the caller's callback for the current request, cleared on its first invocation so
	/// each request reports one result.
	/// </summary>
	private PostPurchaseHandlerDel _postPurchaseHandler = null;
	/// <summary>
	/// This is the product whose receipt awaits server validation. While it is non-null,
	/// IsValidating is true and RequestPurchase refuses new purchases.
	/// </summary>
	private Product _validatingProduct = null;

	public string PurchaseStoreName
	{
		// The string getters pass through FixLower, so a null or empty field reads as an empty
		// string and any other value reads in lower case.
		get { return FixLower(purchaseStoreName); }
		private set { purchaseStoreName = value; }
	}

	public string PurchaseIapId
	{
		get { return FixLower(purchaseIapId); }
		private set { purchaseIapId = value; }
	}

	public int PurchaseGoldQuantity
	{
		get { return purchaseGoldQuantity; }
		private set { purchaseGoldQuantity = value; }
	}

	public float PurchaseTotalPricePaid
	{
		get { return purchaseTotalPricePaid; }
		private set { purchaseTotalPricePaid = value; }
	}

	public string PurchaseCurrencyCode
	{
		get { return FixLower(purchaseCurrencyCode); }
		private set { purchaseCurrencyCode = value; }
	}

	public string PurchaseUid
	{
		get { return FixLower(purchaseUid); }
		private set { purchaseUid = value; }
	}

	public int PurchaseOffers
	{
		get { return purchaseOffers; }
		private set { purchaseOffers = value; }
	}

	/// <summary>
	/// Must precede RequestPurchase, because PurchaseOffers chooses the quantity there: 0 picks the
	/// item's normal quantity and any other value picks its offer quantity.
	/// </summary>
	public void PrepareToPurchase(int showOffers)
	{
		//
		//	reset all
		//
		purchaseStoreName = string.Empty;
		purchaseIapId = string.Empty;
		purchaseGoldQuantity = 0;
		purchaseTotalPricePaid = 0f;
		purchaseCurrencyCode = string.Empty;
		purchaseUid = string.Empty;
		purchaseOffers = showOffers;
	}

	public void RequestPurchase(IAPManager.IapItem item, PostPurchaseHandlerDel postPurchaseHandler)
	{
		//
		// populate the cache
		//
		PurchaseStoreName = IAPManager.Instance.StoreName;
		PurchaseIapId = item.ProductId;
		// For example, with PurchaseOffers 0 and Quantity 100 the cache records 100; with offers
		// shown it records OfferQuantity instead.
		PurchaseGoldQuantity = ((PurchaseOffers == 0) ? item.Quantity : item.OfferQuantity);
		// Without store item info, the price stays 0 and the currency stays empty.
		PurchaseTotalPricePaid = ((item.ItemInfo != null) ? (float)item.ItemInfo.localizedPrice : 0f);
		PurchaseCurrencyCode = ((item.ItemInfo != null) ? item.ItemInfo.isoCurrencyCode ?? string.Empty : string.Empty);
		// The uid is the server time in round-trip "o" format, and it is later sent as uid in the
		// transaction record.
		PurchaseUid = AnalyticsDataManager.Instance.GetServerTime().ToString("o");
		_postPurchaseHandler = postPurchaseHandler;

		// The pre-checks run in order, and the first failure reports PreBuyStart and fires the
		// callback. Purchasing unavailable gives Restricted, any other init error gives Cache, a
		// pending validation gives Validating, and an unreachable profile server gives Network.
		IAPManager.ErrorCodes iaperror = IAPManager.Instance.GetInitErrorCode();
		if (iaperror == IAPManager.ErrorCodes.NotInitialisedPurchasingUnavailable)
		{
			AnalyticsDataManager.Instance.IapAction("PreBuyStart", PurchaseErrorCodes.Restricted, string.Empty, string.Empty);
			PostPurchaseHandler(PurchaseErrorCodes.Restricted, string.Empty);
		}
		else if (iaperror != IAPManager.ErrorCodes.Ok)
		{
			AnalyticsDataManager.Instance.IapAction("PreBuyStart", PurchaseErrorCodes.Cache, iaperror.ToString(), string.Empty);
			PostPurchaseHandler(PurchaseErrorCodes.Cache, string.Empty);
		}
		else if (IsValidating)
		{
			AnalyticsDataManager.Instance.IapAction("PreBuyStart", PurchaseErrorCodes.Validating, string.Empty, string.Empty);
			PostPurchaseHandler(PurchaseErrorCodes.Validating, string.Empty);
		}
		else if (!isProfileAccessible)
		{
			AnalyticsDataManager.Instance.IapAction("PreBuyStart", PurchaseErrorCodes.Network, string.Empty, string.Empty);
			PostPurchaseHandler(PurchaseErrorCodes.Network, string.Empty);
		}
		else
		{
			// Once every check passes, this shows the wait dialog that RequestPurchaseHandler
			// dismisses and asks the server to pre-validate the cached id, currency, price and
			// quantity.
			UIHelper.ShowServerWaitDialog(-1f);
			AnalyticsDataManager.Instance.IapAction("PreBuyStart", PurchaseErrorCodes.None, string.Empty, string.Empty);
			ProfileManager.Instance.RequestPurchasePreValidate(PurchaseIapId, PurchaseCurrencyCode, PurchaseTotalPricePaid.ToString(),
				PurchaseGoldQuantity, RequestPurchaseHandler);
		}
	}

	/// <summary>
	/// Handles the pre-validation reply. On success it starts the store purchase, and an accepted
	/// start leaves the callback pending for PurchaseEventHandler. An IAP start error or a server
	/// error sends PreFailed with the error text instead.
	/// </summary>
	private void RequestPurchaseHandler(bool serverError)
	{
		UIHelper.DismissServerWaitDialog();

		if (!serverError)
		{
			//
			//	turn off session end analytics (previous session)
			//
			AnalyticsDataManager.Instance.IgnoreSessionEnd(true);

			//
			//	purchase request
			//
			IAPManager.ErrorCodes iaperror = IAPManager.Instance.StartPurchase(PurchaseIapId);
			if (iaperror == IAPManager.ErrorCodes.Ok)
			{
				AnalyticsDataManager.Instance.IapAction("PreBuyEnd", PurchaseErrorCodes.None, string.Empty, string.Empty);
			}
			else
			{
				PurchaseErrorCodes errorcode = PurchaseErrorCodes.PreFailed;
				string errorstr = iaperror.ToString();

				AnalyticsDataManager.Instance.IapAction("PreBuyEnd", errorcode, errorstr, string.Empty);
				PostPurchaseHandler(errorcode, errorstr);
			}
		}
		else
		{
			PurchaseErrorCodes errorcode = PurchaseErrorCodes.PreFailed;
			string errorstr = MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString();
			AnalyticsDataManager.Instance.IapAction("PreBuyEnd", errorcode, errorstr, string.Empty);
			PostPurchaseHandler(errorcode, errorstr);

			// The caller's callback runs before the generic server error processing.
			ServerErrorHandler.ProcessServerError();
		}
	}

	/// <summary>
	/// Invokes and then clears the stored callback, so further results for the same request are
	/// dropped, as are results when no callback is stored.
	/// </summary>
	private void PostPurchaseHandler(PurchaseErrorCodes errorCode, string errorText)
	{
		if (_postPurchaseHandler != null)
		{
			_postPurchaseHandler(errorCode, errorText);
			_postPurchaseHandler = null;
		}
	}

	/// <summary>
	/// Parses gemPurchase as pipe-separated productId=quantity pairs and stores each quantity with
	/// its offer-scaled value in IAPManager. It returns the count of entries that did not parse, so
	/// "x=100|y=500" returns 0 and "x=100|y" returns 1. Any exception returns 1.
	/// </summary>
	public int UpdateIapQuantities()
	{
		int iaps = 0;
		try
		{
			string consts = MetaConstsManager.metaConsts.gemPurchase.ToString();
			string[] constssplit = consts.Split(new char[] { '|' });

			iaps = constssplit.Length;
			foreach (string constsitem in constssplit)
			{
				string[] itemsplit = constsitem.Split(new char[] { '=' });
				int quantity;
				if (itemsplit.Length == 2 && int.TryParse(itemsplit[1], out quantity))
				{
					IAPManager.Instance.SetVirtualData(itemsplit[0], quantity, OfferManager.Instance.ApplyOfferGoldFactor(quantity));
					iaps--;
				}
			}
		}
		catch (Exception)
		{
			iaps = 1;
		}

		return iaps;
	}

	#region purchase_validation

	public bool IsValidating
	{
		get { return (_validatingProduct != null); }
	}

	/// <summary>
	/// Handles the store outcome. On success with nothing validating, it records the product, sends
	/// it for validation and reports Completed before the server answers; a success arriving while
	/// another product validates is ignored. A failure maps UserCancelled to Cancelled and anything
	/// else to Failed. The method returns true for failures and exceptions and false for successes.
	/// </summary>
	public bool PurchaseEventHandler(IAPManager.PurchaseEventData purchaseEventData)
	{
		bool outcome = false;

		try
		{
			string txid = string.Empty;
			if (purchaseEventData.Product != null)
				txid = FixLower(purchaseEventData.Product.transactionID);

			if (purchaseEventData.Success)
			{
				if (_validatingProduct == null)
				{
                    _validatingProduct = purchaseEventData.Product;
					ValidatePurchase(purchaseEventData.Product, txid);

					PurchaseErrorCodes errorcode = PurchaseErrorCodes.Completed;
					string errorstr = string.Empty;
					AnalyticsDataManager.Instance.IapAction("BuyEnd", errorcode, errorstr, txid);
					PostPurchaseHandler(errorcode, errorstr);
				}
			}
			else
			{
				PurchaseErrorCodes errorcode = (purchaseEventData.Reason == PurchaseFailureReason.UserCancelled) ?
					PurchaseErrorCodes.Cancelled : PurchaseErrorCodes.Failed;
				string errorstr = purchaseEventData.Reason.ToString();
				AnalyticsDataManager.Instance.IapAction("BuyEnd", errorcode, errorstr, txid);
				PostPurchaseHandler(errorcode, errorstr);
				outcome = true;
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			// An exception clears the pending product so that new purchases are no longer blocked.
			_validatingProduct = null;
			outcome = true;
		}

		return outcome;
	}

	/// <summary>
	/// Extracts the Android receipt's signed data and signature and sends them, with an empty
	/// transaction data string, to the profile server for Google validation. The reply goes to
	/// ValidatePurchaseHandler.
	/// </summary>
	private void ValidatePurchase(Product product, string txid)
	{
		//
		//	transaction info
		//
		Dictionary<string, object> txdict = new Dictionary<string, object>() 
		{
			{"uid", PurchaseUid},
			{"tprip", PurchaseTotalPricePaid},
			{"curr", PurchaseCurrencyCode},
			{"txid", txid},
		};
		string txjsondata = JsonMapper.ToJson(txdict);

		//
		//	platform specific validate
		//
        string signeddata;
        string sigdata;
        IAPManager.GetReceiptDataAndroid(product, out signeddata, out sigdata);
        string txdata = string.Empty;

        MonoSingletonAuto<ProfileManager>.Instance.RequestPurchaseValidateGoogle(signeddata, sigdata,
        txdata, ValidatePurchaseHandler);
    }

	/// <summary>
	/// Decides the pending product's fate. A clean reply confirms it as purchased and clears
	/// _validatingProduct. A graceful-fail reply whose text lacks 21005 confirms it without calling
	/// the purchase. A server error, or a reply text containing 21005, leaves it unconfirmed and
	/// still pending, which keeps blocking new purchases.
	/// </summary>
	private void ValidatePurchaseHandler(bool serverError)
	{
		//
		//	may or may not confirm the purchase
		//
		bool confirm = true;
		//
		//	does indeterminate mean it should still be confirmed?
		//
		bool indeterminate = (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() ==
			ServerDataManager.ServerErrorType.GracefulFail);
		//
		//	when true, the purchase should be called and confirmed in iap manager (in-game goes, config updated)
		//	when false, only confirm this in iap manager, leaving purchase as 'active/available'
		//
		bool purchasecalled = true;

		if (serverError || indeterminate)
		{
			purchasecalled = false;

			string srvErrorStr = MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString();

			//	a server error should occur if an exception is thrown server side
			if (serverError)
			{
				confirm = false;
			}
			//	test for duplicate fraud errors
			else if (!string.IsNullOrEmpty(srvErrorStr) && srvErrorStr.Contains("21005"))
			{
				confirm = false;
			}
		}

		if (confirm)
		{
			IAPManager.Instance.ConfirmPurchase(_validatingProduct, purchasecalled);
			_validatingProduct = null;
		}
		// Generic server error processing runs only for server errors that are not graceful fails.
		if (serverError && !indeterminate)
		{
			ServerErrorHandler.ProcessServerError();
		}
	}

	/// <summary>
	/// Grants PurchaseGoldQuantity gems through a debug reward request and sets UI control events
	/// back on when the reply arrives.
	/// </summary>
	private void TempAddDebugGold()
	{
		string itemdata = string.Format("commodityGem:{0}", PurchaseGoldQuantity);
		MonoSingletonAuto<ProfileManager>.Instance.DebugRequestAddReward(itemdata, delegate(bool errorOccurred)
		{
			UIManager.ProcessControlEvents = true;
			if (errorOccurred) ServerErrorHandler.ProcessServerError();
		});
	}

	#endregion //purchase_validation

	/// <summary>
	/// Returns an empty string for null or empty input and the culture-sensitive lower case
	/// otherwise.
	/// </summary>
	private static string FixLower(string str)
	{
		return (string.IsNullOrEmpty(str)) ? string.Empty : str.ToLower();
	}

	/// <summary>
	/// True only when both the ProfileManager and ServerDataManager instances exist and the profile
	/// manager reports it can take a request.
	/// </summary>
	private static bool isProfileAccessible
	{
		get
		{
			bool access = false;
			if (ProfileManager.ValidInstance() && ServerDataManager.ValidInstance())
			{
				access = ProfileManager.Instance.SafeToRequest();
			}
			return access;
		}
	}


}
