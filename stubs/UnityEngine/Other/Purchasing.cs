// Stand-in for Unity IAP (UnityEngine.Purchasing): a billing stand-in that answers unpaid.
// The store lists the configured products (price 0, price text "" unless a test sets one) and declines every
// purchase the game starts. Only a test's own call, StandInStoreController.approve, makes one go through; like
// the real store it delivers it again after each later initialization until the game confirms it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum InitializationFailureReason { PurchasingUnavailable }
	public enum PurchaseFailureReason { ProductUnavailable, PaymentDeclined }

	public interface IPurchasingModule { }

	public class StandardPurchasingModule : IPurchasingModule
	{
		private static readonly StandardPurchasingModule module = new StandardPurchasingModule();
		public static StandardPurchasingModule Instance() { return module; }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.RemoveAll(p => p.id == id);
			products.Add(new ProductDefinition(id));
			return this;
		}
	}

	public class ProductDefinition
	{
		public string id { get; private set; }

		internal ProductDefinition(string id) { this.id = id; }
	}

	public class ProductMetadata
	{
		public decimal localizedPrice { get; internal set; }
		public string localizedPriceString { get; internal set; }
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get { return true; } }
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }

		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
		}
	}

	public class ProductCollection
	{
		private readonly Product[] products;

		internal ProductCollection(Product[] products) { this.products = products; }

		public Product[] all { get { return products; } }

		public Product WithID(string id) { return Array.Find(products, p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IExtensionProvider { }

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public static class UnityPurchasing
	{
		// Answers on the next frame, as the store does: OnInitialized, then the approved purchases not yet confirmed.
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			StandInStoreController store = new StandInStoreController(listener, builder.products);
			StandInStoreController.current = store;
			StandInStoreController.later(store.initialized);
		}
	}

	// The stand-in store. Its static methods are for tests only; nothing in the game or the host calls them.
	public sealed class StandInStoreController : IStoreController, IExtensionProvider
	{
		private sealed class Purchase { public string productId, transactionId, receipt; }

		internal static StandInStoreController current;
		private static readonly Dictionary<string, KeyValuePair<decimal, string>> prices = new Dictionary<string, KeyValuePair<decimal, string>>();
		private static readonly List<Purchase> unconfirmed = new List<Purchase>();
		private static readonly Queue<Action> queued = new Queue<Action>();
		private static Runner runner;

		private readonly IStoreListener listener;
		private readonly ProductCollection collection;

		internal StandInStoreController(IStoreListener listener, List<ProductDefinition> definitions)
		{
			this.listener = listener;
			Product[] list = new Product[definitions.Count];
			for (int i = 0; i < list.Length; i++) {
				ProductMetadata metadata = new ProductMetadata { localizedPrice = 0m, localizedPriceString = "" };
				KeyValuePair<decimal, string> price;
				if (prices.TryGetValue(definitions[i].id, out price)) {
					metadata.localizedPrice = price.Key;
					metadata.localizedPriceString = price.Value;
				}
				list[i] = new Product(definitions[i], metadata);
			}
			collection = new ProductCollection(list);
		}

		public ProductCollection products { get { return collection; } }

		// Every purchase the game starts is declined (on the next frame, as the store answers).
		public void InitiatePurchase(Product product)
		{
			Product known = product == null ? null : collection.WithID(product.definition.id);
			later(() => listener.OnPurchaseFailed(product,
				known == null ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.PaymentDeclined));
		}

		public void ConfirmPendingPurchase(Product product)
		{
			if (product != null)
				unconfirmed.RemoveAll(p => p.productId == product.definition.id && p.transactionId == product.transactionID);
		}

		internal void initialized()
		{
			listener.OnInitialized(this, this);
			foreach (Purchase p in unconfirmed.ToArray())
				if (collection.WithID(p.productId) != null && unconfirmed.Contains(p))
					deliver(p);
		}

		private void deliver(Purchase p)
		{
			Product product = collection.WithID(p.productId);
			product.receipt = p.receipt;
			product.transactionID = p.transactionId;
			if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
				unconfirmed.Remove(p);
		}

		// TEST HOOK: the store accepts a payment for productId now and hands it to the game's listener
		// (ProcessPurchase) with that transaction id and receipt (Unity IAP's unified receipt JSON).
		// Returns false when the store is not initialized or does not list the product.
		public static bool approve(string productId, string transactionId, string receipt)
		{
			if (current == null || current.collection.WithID(productId) == null)
				return false;
			Purchase p = new Purchase { productId = productId, transactionId = transactionId, receipt = receipt };
			unconfirmed.Add(p);
			current.deliver(p);
			return true;
		}

		// TEST HOOK: the localized price the store lists for productId from its next initialization on
		// (and at once in the current store).
		public static void setPrice(string productId, decimal price, string priceString)
		{
			prices[productId] = new KeyValuePair<decimal, string>(price, priceString);
			Product product = current == null ? null : current.collection.WithID(productId);
			if (product != null) {
				product.metadata.localizedPrice = price;
				product.metadata.localizedPriceString = priceString;
			}
		}

		// TEST HOOK: forgets the store, its prices, the purchases not yet confirmed and the answers not yet given.
		public static void reset()
		{
			current = null;
			prices.Clear();
			unconfirmed.Clear();
			queued.Clear();
		}

		// Runs an action on the next frame.
		internal static void later(Action action)
		{
			queued.Enqueue(action);
			if (runner == null) {
				GameObject go = new GameObject("StandInStore");
				Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<Runner>();
			}
		}

		private sealed class Runner : MonoBehaviour
		{
			private void Update()
			{
				for (int n = queued.Count; n > 0; n--)
					queued.Dequeue()();
			}
		}
	}
}
