// Stand-in for the Unity IAP plug-in (UnityEngine.Purchasing), written for this project. There is no store
// here: initialising offers the configured products, and every purchase fails as declined, so nothing is paid
// for and no receipt is ever produced.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

	public static class GooglePlay { public const string Name = "GooglePlay"; }
	public static class AppleAppStore { public const string Name = "AppleAppStore"; }

	/// <summary>A product's id in each store.</summary>
	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		private readonly Dictionary<string, string> byStore = new Dictionary<string, string>();
		public void Add(string id, string store) { byStore[store] = id; }
		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return byStore.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class ProductDefinition { public string id; public ProductType type; }

	public class ProductMetadata
	{
		public string localizedTitle, localizedDescription, localizedPriceString = string.Empty, isoCurrencyCode = string.Empty;
		public decimal localizedPrice;
	}

	public class Product
	{
		public ProductDefinition definition;
		public ProductMetadata metadata = new ProductMetadata();
		public bool hasReceipt { get { return receipt != null; } }
		public string receipt;
		public string transactionID;
	}

	public class ProductCollection
	{
		public Product[] all;
		public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs { public Product purchasedProduct; }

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

	public interface IStoreExtension { }
	public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }
	public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }

	public class StandardPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<Product> products = new List<Product>();
		public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }
		/// <summary>
		/// Store ids are ignored here and the title is set to the product id, whereas Unity IAP
		/// uses the ids to name the product in each store and reads its metadata from the store.
		/// </summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			products.Add(new Product { definition = new ProductDefinition { id = id, type = type }, metadata = new ProductMetadata { localizedTitle = id } });
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			Store store = new Store(listener, builder.products.ToArray());
			// OnInitialized is called synchronously, before Initialize returns; Unity IAP reports
			// initialisation later, asynchronously.
			listener.OnInitialized(store, store);
		}

		private class Store : IStoreController, IExtensionProvider, IAppleExtensions
		{
			private readonly IStoreListener listener;
			public ProductCollection products { get; private set; }

			public Store(IStoreListener listener, Product[] all)
			{
				this.listener = listener;
				products = new ProductCollection { all = all };
			}

			public void InitiatePurchase(string productId)
			{
				Debug.Log("UnityPurchasing stand-in: purchase of " + productId + " declined (no store)");
				listener.OnPurchaseFailed(products.WithID(productId), PurchaseFailureReason.PaymentDeclined);
			}

			/// <summary>
			/// Does nothing here; in Unity IAP this completes a purchase that was left pending.
			/// </summary>
			public void ConfirmPendingPurchase(Product product) { }
			public void RestoreTransactions(Action<bool> callback) { callback(false); }
			public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }
		}
	}
}
