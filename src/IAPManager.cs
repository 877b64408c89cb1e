/*
 * Wraps Unity IAP for a Google Play store. Init registers product ids and starts asynchronous
 * initialisation, and the IStoreListener callbacks then record the controller, build the IapItems
 * list and flag completion. Purchases, confirmations and restores only reach the store controller
 * once GetInitErrorCode returns Ok, which requires OnInitialized to have run. Purchase outcomes
 * come back through ProcessPurchase or OnPurchaseFailed, which pass a PurchaseEventData to the
 * delegate given to Init and report each outcome to the tracking SDK with fields read from the
 * receipt. Init, AddProducts and the purchase calls catch exceptions and return
 * ErrorCodes.Exception instead of throwing.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using UnityEngine.Assertions;
using UnityEngine;
using LitJson;

public sealed class IAPManager : MonoSingletonAuto<IAPManager>, IStoreListener
{
	#region public
	/// <summary>
	/// Results returned by the public calls; most NotInitialised values mirror the store's
	/// InitializationFailureReason as mapped in GetInitErrorCode.
	/// </summary>
	public enum ErrorCodes {
		Ok,
		Exception,
		IapUnknown,
		IapUnvailable,
		NotInitialisedPurchasingUnavailable,
		NotInitialisedNoProductsAvailable,
		NotInitialisedAppNotKnown,
		NotInitialisedOther,
		NotInitialisedAddingProducts
	};

	/// <summary>
	/// One entry per store product, built by UpdateIapItems; Quantity and OfferQuantity change only
	/// through SetVirtualData.
	/// </summary>
	public class IapItem
	{
		public string ProductId;
		public UnityEngine.Purchasing.ProductMetadata ItemInfo;
		public int Quantity;
		public int OfferQuantity;
		public bool AvailableToPurchase;
	}

	/// <summary>
	/// Passed to the Init delegate; Success is true only from ProcessPurchase, and Reason is filled
	/// only by OnPurchaseFailed.
	/// </summary>
	public class PurchaseEventData
	{
		public bool Success;
		public Product Product;
		public UnityEngine.Purchasing.PurchaseFailureReason Reason;
	}

	/// <summary>
	/// In ProcessPurchase, returning false keeps the purchase pending until ConfirmPurchase; on
	/// failures the return value is only logged.
	/// </summary>
	public delegate bool PurchaseEventDel(PurchaseEventData purchaseEventData);
	public delegate void PurchaseSuccessDel();
	public delegate void PurchaseFailureDel(InitializationFailureReason failureReason);

	public List<IapItem> IapItems {get; private set;}
	public string StoreName {get {return _storeName;} }

	/// <summary>
	/// Linear search that returns null before the first UpdateIapItems run or for an unknown id,
	/// and the first match if an id repeats.
	/// </summary>
	public IapItem Item(string id)
	{
		if (IapItems != null)
		{
			return IapItems.FirstOrDefault(x => x.ProductId == id);
		}
		return null;
	}

	/// <summary>
	/// _initDone takes priority over any failure recorded earlier. Otherwise the last reason from
	/// OnInitializeFailed is mapped; before any callback, _initStatus holds the enum's default
	/// value, so a still-pending initialisation also reports a NotInitialised code.
	/// </summary>
	public ErrorCodes GetInitErrorCode()
	{
		if (_initDone)
		{
			return ErrorCodes.Ok;
		}

		switch (_initStatus)
		{
		case InitializationFailureReason.AppNotKnown:
			return ErrorCodes.NotInitialisedAppNotKnown;
		case InitializationFailureReason.NoProductsAvailable:
			return ErrorCodes.NotInitialisedNoProductsAvailable;
		case InitializationFailureReason.PurchasingUnavailable:
			return ErrorCodes.NotInitialisedPurchasingUnavailable;
		default:
			return ErrorCodes.NotInitialisedOther;
		}
	}

	/// <summary>
	/// Only the first call registers products and starts initialisation; later calls return Ok
	/// without reinitialising or replacing the delegate. Ok means the request was sent, not that
	/// initialisation finished, so poll GetInitErrorCode for that.
	/// </summary>
	public ErrorCodes Init(PurchaseEventDel del, string[] consumableIds, string[] nonConsumableIds, string[] subscriptionIds)
	{
		ErrorCodes error = ErrorCodes.Ok;

		try
		{
			Debug.Log ("IAPManager.Init:start");

			if (!_initStarted)
			{
				_initStarted = true;

				StandardPurchasingModule module = StandardPurchasingModule.Instance();
				_storeName = "GooglePlay";

				// Each id serves as both product id and store-specific id; null arrays are
				// skipped.
				HashSet<ProductDefinition> products = new HashSet<ProductDefinition>();
				AddProducts(products, consumableIds, ProductType.Consumable);
				AddProducts(products, nonConsumableIds, ProductType.NonConsumable);
				AddProducts(products, subscriptionIds, ProductType.Subscription);

				ConfigurationBuilder builder = ConfigurationBuilder.Instance(module);
				builder.AddProducts(products);

				// Set before Initialize is called, so it is in place by the time any listener
				// callback runs.
				_purchaseEventDel = del;

				// Asynchronous: the outcome arrives later in OnInitialized or OnInitializeFailed
				// on this object.
				UnityPurchasing.Initialize(this, builder);
			}

			Debug.Log ("IAPManager.Init:end");
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			error = ErrorCodes.Exception;
		}

		return error;
	}

	/// <summary>
	/// Requires finished initialisation; while an add is in progress (_addStarted) a further call
	/// returns NotInitialisedAddingProducts. The definitions and the two actions below are built
	/// locally, and the actions, when run, clear _addStarted again.
	/// </summary>
	public ErrorCodes AddProducts(string[] consumableIds, string[] nonConsumableIds, string[] subscriptionIds,
		PurchaseSuccessDel successDel, PurchaseFailureDel failureDel)
	{
		ErrorCodes error = ErrorCodes.Ok;

		try
		{
			error = GetInitErrorCode();

			if (error == ErrorCodes.Ok)
			{
				if (!_addStarted)
				{
					_addStarted = true;

					_purchaseSuccessDel = successDel;
					_purchaseFailureDel = failureDel;

					HashSet<ProductDefinition> products = new HashSet<ProductDefinition>();
					AddProducts(products, consumableIds, ProductType.Consumable);
					AddProducts(products, nonConsumableIds, ProductType.NonConsumable);
					AddProducts(products, subscriptionIds, ProductType.Subscription);

					// Refreshes IapItems so newly known products get entries, then notifies the
					// caller and allows another add.
					Action successAct = () =>
					{
						UpdateIapItems();

						if (_purchaseSuccessDel != null)
						{
							_purchaseSuccessDel();
						}

						_addStarted = false;
					};

					Action<InitializationFailureReason> failureAct = (InitializationFailureReason failureReason) =>
					{
						if (_purchaseFailureDel != null)
						{
							_purchaseFailureDel(failureReason);
						}

						_addStarted = false;
					};
				}
				else
				{
					error = ErrorCodes.NotInitialisedAddingProducts;
				}
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			error = ErrorCodes.Exception;
		}

		return error;
	}

	/// <summary>
	/// Validates against IapItems before calling the store: an unknown id gives IapUnknown and a
	/// known but unavailable product gives IapUnvailable. A null id is turned into an empty string
	/// so logging and lookup do not fail on it. Ok only means the purchase flow started; the
	/// outcome arrives in ProcessPurchase or OnPurchaseFailed.
	/// </summary>
	public ErrorCodes StartPurchase(string productId)
	{
		ErrorCodes error = ErrorCodes.Ok;

		try
		{
			productId = productId ?? string.Empty;
			Debug.Log ("IAPManager.StartPurchase " + productId);

			error = GetInitErrorCode();

			if (error == ErrorCodes.Ok)
			{
				IapItem item = Item(productId);

				if (item == null)
				{
					error = ErrorCodes.IapUnknown;
				}
				else if (!item.AvailableToPurchase)
				{
					error = ErrorCodes.IapUnvailable;
				}
				else
				{
					_controller.InitiatePurchase(productId);
				}
			}

			if (error != ErrorCodes.Ok)
			{
				Debug.Log ("IAPManager.StartPurchase:" + productId + " :" + error.ToString());
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			error = ErrorCodes.Exception;
		}

		return error;
	}

	/// <summary>
	/// Finishes a purchase left Pending by ProcessPurchase. Returns IapUnknown when the product or
	/// its id is missing; otherwise the store is told only when initialised, while the tracking
	/// report is sent either way, as Purchased or Failed according to purchaseSuccess.
	/// </summary>
	public ErrorCodes ConfirmPurchase(Product product, bool purchaseSuccess)
	{
		ErrorCodes error = ErrorCodes.IapUnknown;
		try
		{
			Debug.Log ("IAPManager.ConfirmPurchase");
			string sku = ((product != null) && (product.definition != null) && (product.definition.id != null)) ? product.definition.id : string.Empty;

			if (!string.IsNullOrEmpty(sku))
			{
				error = GetInitErrorCode();
				Debug.Log (sku + " : " + error);

				if (error == ErrorCodes.Ok)
				{
					_controller.ConfirmPendingPurchase(product);
				}

				TrackingRegisterPurchase(product, (purchaseSuccess ? PurchaseState.Purchased : PurchaseState.Failed));
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			error = ErrorCodes.Exception;
		}

		return error;
	}

	/// <summary>
	/// Sets _restoring for the whole restore so ProcessPurchase tags replayed purchases as
	/// Restored; the flag is cleared in the completion callback, or at once if the call throws.
	/// </summary>
	public ErrorCodes StartRestoreApple(Action<bool> restoreFinishedDel = null)
	{
		ErrorCodes error = ErrorCodes.Ok;
		try
		{
			Debug.Log ("IAPManager.StartRestoreApple");

			error = GetInitErrorCode();

			if (error == ErrorCodes.Ok)
			{
				_restoring = true;
				_appleExtensions.RestoreTransactions((bool result) => {

					if (restoreFinishedDel != null)
					{
						restoreFinishedDel (result);
					}

					_restoring = false;
				});
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			error = ErrorCodes.Exception;
			_restoring = false;
		}
		return error;
	}

	/// <summary>
	/// Registered in OnInitialized; only logs the deferred product.
	/// </summary>
	void OnDeferredApple(Product item)
	{
		Debug.Log("Purchase deferred: " + item.definition.id);
	}

	/// <summary>
	/// Stores app-side quantities on an existing item; an unknown id gives IapUnknown and nothing
	/// is created.
	/// </summary>
	public ErrorCodes SetVirtualData(string productId, int quantity, int offerQuantity)
	{
		ErrorCodes error = ErrorCodes.Ok;

		try
		{
			error = GetInitErrorCode();

			if (error == ErrorCodes.Ok)
			{
				IapItem item = Item(productId);

				if (item != null)
				{
					item.Quantity = quantity;
					item.OfferQuantity = offerQuantity;
				}
				else
				{
					error = ErrorCodes.IapUnknown;
				}
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			error = ErrorCodes.Exception;
		}

		return error;
	}

	/// <summary>
	/// Extracts the signature and the signed JSON from a Google Play receipt. Both outputs start
	/// empty and are reset to empty on any failure, such as a missing brace or field.
	/// </summary>
	public static void GetReceiptDataAndroid(Product product, out string sig, out string msg)
	{
		sig = string.Empty;
		msg = string.Empty;

		try
		{
			if (product.hasReceipt)
			{
				string data = product.receipt;
				// Keeps the text from the first '{' to the last '}' inclusive: with '{' at 1 and
				// '}' at 5 the length is 5 - 1 + 1 = 5.
				int i1 = data.IndexOf('{');
				int i2 = data.LastIndexOf('}');
				string payload = data.Substring(i1, i2 - i1 + 1);
				JsonData jsonObject = JsonMapper.ToObject(payload);
				// The receipt's Payload is itself a JSON string, so it is parsed a second time to
				// reach signature and json.
				string payload2 = (string) jsonObject["Payload"];
				JsonData jsonObject2 = JsonMapper.ToObject(payload2);
				sig = (string) jsonObject2["signature"];
				msg = (string) jsonObject2["json"];
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			sig = string.Empty;
			msg = string.Empty;
		}
	}
	#endregion
	#region private

	/// <summary>
	/// _initStarted guards Init against repeats; _initDone is set only after OnInitialized has
	/// built IapItems.
	/// </summary>
	private bool _initStarted;
	private bool _initDone;
	private InitializationFailureReason _initStatus;

	/// <summary>
	/// Held while an AddProducts request is in progress.
	/// </summary>
	private bool _addStarted;

	private PurchaseEventDel _purchaseEventDel;
	private PurchaseSuccessDel _purchaseSuccessDel;
	private PurchaseFailureDel _purchaseFailureDel;

	private IStoreController _controller;
	private IAppleExtensions _appleExtensions;
	private string _storeName = string.Empty;

	/// <summary>
	/// True only between StartRestoreApple and its completion callback.
	/// </summary>
	private bool _restoring;

	// IStoreListener
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		try
		{
			Debug.Log("IAPManager.OnInitialized");
			
			// The controller must be set before UpdateIapItems, which reads its product list.
			_controller = controller;

			_appleExtensions = extensions.GetExtension<IAppleExtensions>();
			_appleExtensions.RegisterPurchaseDeferredListener(OnDeferredApple);

			// _initDone is raised only after IapItems exists, so callers that see Ok can look
			// items up; an exception earlier in this block leaves initialisation unfinished.
			UpdateIapItems();
			_initDone = true;

			TrackingRegisterProducts();
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}
	
	public void OnInitializeFailed(InitializationFailureReason error)
	{
		// Only the reason is stored; _initStarted stays set, so a later Init call does not start
		// initialisation again.
		_initStatus = error;
	}
	
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		// Complete is the default, so a null product, an empty receipt, a missing delegate or an
		// exception before the delegate runs all finish the transaction.
		PurchaseProcessingResult result = PurchaseProcessingResult.Complete;

		try
		{
			Debug.Log("IAPManager.ProcessPurchase");
			Product product = e.purchasedProduct;

			if (product != null)
			{
				Debug.Log(string.Format("{0} : {1} : {2} : {3}",					
					((product.definition != null) && (product.definition.id != null)) ? product.definition.id : string.Empty,
						(product.transactionID ?? string.Empty), product.hasReceipt, (product.receipt ?? string.Empty)));

				if (!string.IsNullOrEmpty(product.receipt))
				{
					if (_purchaseEventDel != null)
					{
						PurchaseEventData purchaseEventData = new PurchaseEventData();
						purchaseEventData.Success = true;
						purchaseEventData.Product = product;

						bool doEnableSave = _purchaseEventDel (purchaseEventData);

						Debug.Log ("Delegate returned " + doEnableSave);

						// Pending makes the store keep the transaction open until ConfirmPurchase
						// confirms it.
						if (!doEnableSave)
						{
							result = PurchaseProcessingResult.Pending;
						}
					}
					
					// Make register call here.
					PurchaseState purchaseState = _restoring ? PurchaseState.Restored : ((result == PurchaseProcessingResult.Complete) ? PurchaseState.Purchased : PurchaseState.Purchasing);
					// Restoring takes priority; otherwise Complete maps to Purchased and Pending
					// to Purchasing, both of which TrackingRegisterPurchase reports as purchased.
					TrackingRegisterPurchase(product, purchaseState);
				}
				else
				{
					Debug.LogWarning ("Empty receipt");
				}
			}
			else
			{
				Debug.LogWarning ("Null product");
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}

		Debug.Log("IAPManager.ProcessPurchase result = " + result);

		return result;
	}
	
	/// <summary>
	/// The delegate's return value is only logged; whenever a product is given, the failure is
	/// tracked as Failed.
	/// </summary>
	public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
	{
		try
		{
			Debug.Log("IAPManager.OnPurchaseFailed");

			if (product != null)
			{
				Debug.Log(string.Format("{0} : {1} : {2} : {3} : {4}",					
					((product.definition != null) && (product.definition.id != null)) ? product.definition.id : string.Empty,
						(product.transactionID  ?? string.Empty), product.hasReceipt, (product.receipt ?? string.Empty), reason));

				if (_purchaseEventDel != null)
				{
					PurchaseEventData purchaseEventData = new PurchaseEventData();
					purchaseEventData.Success = false;
					purchaseEventData.Product = product;
					purchaseEventData.Reason = reason;

					bool doEnableSave = _purchaseEventDel (purchaseEventData);
					
					Debug.Log ("Delegate returned " + doEnableSave);
				}

				TrackingRegisterPurchase(product, PurchaseState.Failed);
			}
			else
			{
				Debug.LogWarning ("Null product");
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}

	#region IStoreListener

	/// <summary>
	/// One definition per id, with the id doubled as store id; a null array adds nothing.
	/// </summary>
	void AddProducts(HashSet<ProductDefinition> products, string[] ids, ProductType productType)
	{
		if (ids != null)
		{
			foreach (string id in ids)
			{
				products.Add(new ProductDefinition(id, id, productType));
			}
		}
	}

	/// <summary>
	/// Only appends products not yet listed, so existing entries keep their Quantity values and
	/// their earlier metadata and availability. The list's capacity comes from the product count on
	/// the first call.
	/// </summary>
	void UpdateIapItems()
	{
		if (IapItems == null)
		{
			IapItems = new List<IapItem>(_controller.products.all.Length);
		}

		foreach (Product product in _controller.products.all)
		{
			if (Item(product.definition.id) == null)
			{
				IapItem item = new IapItem();
				item.ProductId = product.definition.id;
				item.ItemInfo = product.metadata;
				item.AvailableToPurchase = product.availableToPurchase;
				
				IapItems.Add(item);
			}
		}
	}
	#endregion
	#endregion
	#region private

	/// <summary>
	/// Reads a field from the raw receipt; any error gives an empty string.
	/// </summary>
	private static string GetReceiptField(Product product, string fieldName)
	{
		try
		{
			return GetReceiptField(product.receipt, fieldName);
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			return string.Empty;
		}
	}

	/// <summary>
	/// Finds fieldName, then walks three quotes: the key's closing quote, the value's opening quote
	/// and the value's closing quote. For "purchaseToken":"abc" this gives p1 = 1, p2 = 14, p3 =
	/// 16, p4 = 20, so Substring(17, 3) = "abc". A missing quote throws, which is caught and
	/// returns an empty string.
	/// </summary>
	private static string GetReceiptField(string data, string fieldName)
	{
		try
		{
			int p1 = data.IndexOf(fieldName, StringComparison.Ordinal);
			int p2 = data.IndexOf('"', p1 + 1);
			int p3 = data.IndexOf('"', p2 + 1);
			int p4 = data.IndexOf('"', p3 + 1);
			string res = data.Substring(p3 + 1, p4 - p3 - 1);
			return res;
		}
		catch (Exception ex)
		{
			Debug.LogError ("GetReceiptField:" + (fieldName ?? string.Empty) + ":" + (data ?? string.Empty));
			Debug.LogException(ex);
			return string.Empty;
		}
	}

	private enum PurchaseState
	{
		Purchasing,
		Purchased,
		Failed,
		Restored
	};

	private void TrackingRegisterProducts()
	{
	}

	/// <summary>
	/// Maps Failed to CANCELED and every other state to PURCHASED, then sends the purchase token
	/// read from the receipt's json part together with the price, currency and transaction id. The
	/// affiliate id and server time fall back to empty and UtcNow when their managers have no valid
	/// instance.
	/// </summary>
	private void TrackingRegisterPurchase(Product product, PurchaseState purchaseState)
	{
		try
		{
			FuseMisc.IAPState state;
			switch (purchaseState)
			{
			case PurchaseState.Failed:
				state = FuseMisc.IAPState.CANCELED;
				break;
			default:
				state = FuseMisc.IAPState.PURCHASED;
				break;
			}

			string sig;
			string data;
			GetReceiptDataAndroid(product, out sig, out data);
			string purchaseToken = GetReceiptField(data, "purchaseToken");
			string affiliateId = ProfileManager.ValidInstance() ? ProfileManager.Instance.InviteID() : string.Empty;
			DateTime serverTime = AnalyticsDataManager.ValidInstance() ? AnalyticsDataManager.Instance.GetServerTime() : DateTime.UtcNow;

			FuseSDK.RegisterAndroidInAppPurchase(state, purchaseToken, product.definition.id, product.transactionID, serverTime, affiliateId,
				(double) product.metadata.localizedPrice, product.metadata.isoCurrencyCode);
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}
	#endregion
}
