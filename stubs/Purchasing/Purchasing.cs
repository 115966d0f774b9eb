// Stand-in for Unity IAP (UnityEngine.Purchasing): plain billing; a purchase is unpaid unless a test sets StoreStandIn.Paying.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	/// Test-side switch of the stand-in store.
	public static class StoreStandIn
	{
		public static bool Paying;
	}

	public enum ProductType { Consumable }
	public enum AppStore { NotSpecified, GooglePlay, XiaomiMiPay }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum PurchaseFailureReason { UserCancelled }
	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	public static class AppleAppStore { public const string Name = "AppleAppStore"; }
	public static class AmazonApps { public const string Name = "AmazonAppStore"; }
	public static class GooglePlay { public const string Name = "GooglePlay"; }
	public static class XiaomiMiPay { public const string Name = "XiaomiMiPay"; }

	/// A product's id per store name.
	public class IDs : IEnumerable<KeyValuePair<string, string>>
	{
		readonly Dictionary<string, string> ids = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (var store in stores)
				ids[store] = id;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => ids.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class ProductDefinition
	{
		public string id;
	}

	public class ProductMetadata
	{
		public decimal localizedPrice;
		public string localizedPriceString, localizedTitle, localizedDescription, isoCurrencyCode;
	}

	public class Product
	{
		public ProductDefinition definition;
		public ProductMetadata metadata;
		public bool availableToPurchase;
		public string receipt, transactionID;
	}

	public class ProductCollection
	{
		public Product[] all;
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct;
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RegisterPurchaseDeferredListener(Action<Product> callback);
	}

	public interface ISamsungAppsExtensions : IStoreExtension { }
	public interface IMoolahExtension : IStoreExtension { }
	public interface IMicrosoftExtensions : IStoreExtension { }
	public interface IUnityChannelExtensions : IStoreExtension { }

	public interface IGooglePlayConfiguration : IStoreConfiguration
	{
		void SetPublicKey(string key);
	}

	public interface IUnityChannelConfiguration : IStoreConfiguration
	{
		bool fetchReceiptPayloadOnPurchase { get; set; }
	}

	/// The store module of this build: on this desktop no store is specified.
	public class StandardPurchasingModule
	{
		static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

		/// <summary>
		/// Always NotSpecified here, whatever the platform, whereas in Unity IAP the module reports
		/// the store of the build's target, such as GooglePlay on Android.
		/// </summary>
		public AppStore appStore => AppStore.NotSpecified;

		public static StandardPurchasingModule Instance() => instance;
	}

	public class ConfigurationBuilder : IGooglePlayConfiguration, IUnityChannelConfiguration
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
		internal string publicKey;

		public bool fetchReceiptPayloadOnPurchase { get; set; }

		public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();

		public T Configure<T>() where T : IStoreConfiguration => (T)(IStoreConfiguration)this;

		public void SetPublicKey(string key)
		{
			publicKey = key;
		}

		/// <summary>
		/// Only the id is kept. The type and the per-store ids are ignored, so the catalogue is
		/// looked up by the general id even where a store id differs, unlike Unity IAP, which uses
		/// the store's own id.
		/// </summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			products.Add(new ProductDefinition { id = id });
			return this;
		}
	}

	public static class UnityPurchasing
	{
		/// Reports OnInitialized with the builder's products, priced from the store's catalogue.
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			// Unity IAP answers asynchronously and fails when the store has none of the products.
			// Here the listener is called before Initialize returns, and the failure depends only
			// on the builder's count.
			if (builder.products.Count == 0)
			{
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			var store = new StandInStore(listener, builder.products);
			listener.OnInitialized(store, store);
		}
	}

	class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions, ISamsungAppsExtensions, IMoolahExtension, IMicrosoftExtensions, IUnityChannelExtensions
	{
		readonly IStoreListener listener;
		/// The store's catalogue, Purchasing/products.json: each product's price and currency.
		readonly Dictionary<string, Entry> catalogue = JsonSerializer.Deserialize<Dictionary<string, Entry>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Purchasing", "products.json")));

		record Entry(decimal price, string currency);

		public ProductCollection products { get; } = new ProductCollection();

		public StandInStore(IStoreListener listener, List<ProductDefinition> definitions)
		{
			this.listener = listener;
			products.all = definitions.ConvertAll(Priced).ToArray();
		}

		/// A product missing from the catalogue is unavailable.
		Product Priced(ProductDefinition definition)
		{
			catalogue.TryGetValue(definition.id, out var entry);
			return new Product
			{
				definition = definition,
				availableToPurchase = entry != null,
				metadata = new ProductMetadata
				{
					localizedPrice = entry?.price ?? 0,
					localizedPriceString = entry?.price.ToString("0.00", CultureInfo.InvariantCulture) + " " + entry?.currency,
					localizedTitle = definition.id,
					localizedDescription = string.Empty,
					isoCurrencyCode = entry?.currency
				}
			};
		}

		public T GetExtension<T>() where T : IStoreExtension => (T)(IStoreExtension)this;

		public void RegisterPurchaseDeferredListener(Action<Product> callback)
		{
			// No purchase is ever deferred here (there is no parental approval), so the callback is never due.
		}

		/// Paying: ProcessPurchase with a receipt and transaction id; else OnPurchaseFailed(UserCancelled).
		public void InitiatePurchase(Product product)
		{
			if (!StoreStandIn.Paying)
			{
				listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
				return;
			}
			product.transactionID = Guid.NewGuid().ToString("N");
			product.receipt = System.Text.Json.JsonSerializer.Serialize(new { Store = "fake", TransactionID = product.transactionID, Payload = string.Empty });
			// The PurchaseProcessingResult is ignored, so returning Pending keeps nothing open.
			// Unity IAP holds a pending purchase until it is confirmed and hands it back at the
			// next initialization. Here the whole purchase also completes before InitiatePurchase
			// returns.
			listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
		}
	}

	[Serializable]
	public class UnifiedReceipt
	{
		public string Payload;
	}

	[Serializable]
	public class UnityChannelPurchaseReceipt
	{
		public string storeSpecificId, transactionId, orderQueryToken;
	}
}

namespace UnityEngine.Purchasing.Extension
{
	public interface IStoreExtension { }
	public interface IStoreConfiguration { }
}

namespace UnityEngine.Purchasing.Security
{
	public interface IPurchaseReceipt { }
	public class GooglePlayReceipt : IPurchaseReceipt { }
	public class UnityChannelReceipt : IPurchaseReceipt { }
	public class AppleInAppPurchaseReceipt : IPurchaseReceipt { }

	public class IAPSecurityException : Exception
	{
		public IAPSecurityException(string message) : base(message) { }
	}

	/// Checks receipts against the store keys; no key is held here, so every receipt is refused.
	public class CrossPlatformValidator
	{
		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }

		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			throw new IAPSecurityException("No store key is held, so the receipt cannot be validated");
		}
	}

	/// Generated key holders: they hold no key.
	public static class GooglePlayTangle
	{
		public static byte[] Data() => Array.Empty<byte>();
	}

	public static class AppleTangle
	{
		public static byte[] Data() => Array.Empty<byte>();
	}
}
