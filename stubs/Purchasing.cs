// Stand-in for Unity IAP (UnityEngine.Purchasing), a billing service. The store answers unpaid:
// every purchase fails and no product has a receipt, unless a test's own call sets TestApproves.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    public enum ProductType { NonConsumable }
    public enum PurchaseProcessingResult { Complete }
    public enum PurchaseFailureReason { PaymentDeclined }
    public enum InitializationFailureReason { PurchasingUnavailable }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public ProductType type { get; internal set; }
        public override string ToString() { return id + " (" + type + ")"; }
    }

    public class ProductMetadata
    {
        /// <summary>
        /// Every product reports this fixed price, price text and currency, whereas Unity IAP
        /// reports each product's own price from the store.
        /// </summary>
        public decimal localizedPrice { get { return 0.99m; } }
        public string localizedPriceString { get { return "$0.99"; } }
        public string isoCurrencyCode { get { return "USD"; } }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        /// <summary>
        /// Always true here, while in Unity IAP it depends on what the store answers for the
        /// product.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        public string receipt { get; internal set; }
        public bool hasReceipt { get { return receipt != null; } }
    }

    public class ProductCollection
    {
        internal readonly List<Product> list = new List<Product>();
        public Product[] all { get { return list.ToArray(); } }
        public Product WithID(string id) { return list.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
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

    public interface IStoreExtension { }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly ProductCollection products = new ProductCollection();
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.list.Add(new Product { definition = new ProductDefinition { id = id, type = type } });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Only a test sets this: then purchases succeed with a Google Play receipt.</summary>
        public static bool TestApproves;
        static readonly Dictionary<string, string> _receipts = new Dictionary<string, string>();

        /// <summary>The store answers on the next frame, with the receipts of what was bought.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            Store store = new Store { listener = listener, products = builder.products };
            foreach (Product p in store.products.list) p.receipt = _receipts.GetValueOrDefault(p.definition.id);
            // Initialization always succeeds here, so OnInitializeFailed is never called, while
            // Unity IAP can report a failure.
            new GameObject("UnityPurchasing").AddComponent<Initializer>().store = store;
        }

        class Initializer : MonoBehaviour
        {
            internal Store store;
            void Start()
            {
                store.listener.OnInitialized(store, store);
                Destroy(gameObject);
            }
        }

        class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            internal IStoreListener listener;
            public ProductCollection products { get; internal set; }
            public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }

            public void InitiatePurchase(Product product)
            {
                Debug.Log("[store] purchase of " + product.definition.id + (TestApproves ? " approved" : " not paid"));
                if (!TestApproves)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                string json = JsonSerializer.Serialize(new Dictionary<string, string> { { "productId", product.definition.id }, { "orderId", Guid.NewGuid().ToString() } });
                string payload = JsonSerializer.Serialize(new Dictionary<string, string> { { "json", json }, { "signature", Convert.ToBase64String(Guid.NewGuid().ToByteArray()) } });
                product.receipt = _receipts[product.definition.id] = JsonSerializer.Serialize(new Dictionary<string, string> { { "Store", "GooglePlay" }, { "Payload", payload } });
                // ProcessPurchase runs inside InitiatePurchase and its result is not read, whereas
                // in Unity IAP the outcome of a purchase arrives later.
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            }

            public void RestoreTransactions(Action<bool> callback)
            {
                foreach (Product p in products.list.Where(p => p.hasReceipt))
                    listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = p });
                // The callback always gets true here.
                callback(true);
            }
        }
    }
}
