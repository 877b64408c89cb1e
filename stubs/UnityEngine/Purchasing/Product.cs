// Stand-in for Unity IAP's product types (UnityEngine.Purchasing): a product, its definition and
// store metadata, the product list, and the enums and event data of the store's answers.
namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable,
		Subscription
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
		NoProductsAvailable,
		AppNotKnown
	}

	public enum PurchaseFailureReason
	{
		ProductUnavailable = 2,
		UserCancelled = 4,
		PaymentDeclined = 5
	}

	// Products are the same when their ids are.
	public sealed class ProductDefinition
	{
		public ProductDefinition(string id, string storeSpecificId, ProductType type)
		{
			this.id = id;
		}

		public string id { get; private set; }

		public override bool Equals(object obj)
		{
			ProductDefinition other = obj as ProductDefinition;
			return other != null && other.id == id;
		}

		public override int GetHashCode()
		{
			return id == null ? 0 : id.GetHashCode();
		}
	}

	// What the store says of a product: this store has no prices.
	public sealed class ProductMetadata
	{
		public decimal localizedPrice { get; internal set; }
		public string isoCurrencyCode { get; internal set; } = string.Empty;
	}

	public sealed class Product
	{
		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
			metadata = new ProductMetadata();
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }

		public bool availableToPurchase {
			get { return true; }
		}

		// Set only when a purchase went through.
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }

		public bool hasReceipt {
			get { return !string.IsNullOrEmpty(receipt); }
		}
	}

	public sealed class ProductCollection
	{
		internal ProductCollection(Product[] products)
		{
			all = products;
		}

		public Product[] all { get; private set; }
	}

	public sealed class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product product)
		{
			purchasedProduct = product;
		}

		public Product purchasedProduct { get; private set; }
	}
}
