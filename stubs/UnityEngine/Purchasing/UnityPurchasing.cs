// Stand-in for Unity IAP (UnityEngine.Purchasing), the billing service: UnityPurchasing.Initialize
// lists the products the game configured (with no store metadata: price 0, no currency) and answers
// the listener on the next frame. It answers unpaid: every purchase fails with PaymentDeclined on the
// next frame, and no receipt is made. Only a test may change that, by setting
// UnityPurchasing.testReceipt to a receipt of its own: purchases then succeed with that receipt.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public static class UnityPurchasing
	{
		// Null: purchases are declined. A test's own receipt: purchases succeed and carry it.
		public static string testReceipt;

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			Product[] products = builder.products.Select(d => new Product(d)).ToArray();
			Device.Post(() => {
				if (products.Length == 0) {
					listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				} else {
					listener.OnInitialized(new StoreController(listener, products), new ExtensionProvider());
				}
			});
		}
	}

	public sealed class StandardPurchasingModule
	{
		StandardPurchasingModule()
		{
		}

		public static StandardPurchasingModule Instance()
		{
			return new StandardPurchasingModule();
		}
	}

	public sealed class ConfigurationBuilder
	{
		internal HashSet<ProductDefinition> products = new HashSet<ProductDefinition>();

		ConfigurationBuilder()
		{
		}

		public static ConfigurationBuilder Instance(StandardPurchasingModule module)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProducts(IEnumerable<ProductDefinition> definitions)
		{
			foreach (ProductDefinition d in definitions) {
				products.Add(d);
			}
			return this;
		}
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IStoreExtension
	{
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
		void RegisterPurchaseDeferredListener(Action<Product> callback);
	}

	// The store: products as configured; purchases answered unpaid (see UnityPurchasing).
	sealed class StoreController : IStoreController
	{
		IStoreListener listener;

		internal StoreController(IStoreListener listener, Product[] products)
		{
			this.listener = listener;
			this.products = new ProductCollection(products);
		}

		public ProductCollection products { get; private set; }

		public void InitiatePurchase(string productId)
		{
			Product product = products.all.FirstOrDefault(p => p.definition.id == productId);
			string receipt = UnityPurchasing.testReceipt;
			Device.Post(() => {
				if (product == null) {
					listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
				} else if (receipt == null) {
					listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				} else {
					product.receipt = receipt;
					product.transactionID = Guid.NewGuid().ToString("N");
					listener.ProcessPurchase(new PurchaseEventArgs(product));
				}
			});
		}

		public void ConfirmPendingPurchase(Product product)
		{
		}
	}

	// Extensions of this store: the Apple one finds no purchase to restore and defers none.
	sealed class ExtensionProvider : IExtensionProvider, IAppleExtensions
	{
		public T GetExtension<T>() where T : IStoreExtension
		{
			return this is T ? (T)(object)this : default(T);
		}

		public void RestoreTransactions(Action<bool> callback)
		{
			Device.Post(() => callback(true));
		}

		public void RegisterPurchaseDeferredListener(Action<Product> callback)
		{
		}
	}
}
