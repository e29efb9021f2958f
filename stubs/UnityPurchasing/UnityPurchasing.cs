// Stand-in for Unity IAP setup and store (UnityEngine.Purchasing): a store that never charges.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    /// <summary>
    /// A purchasing setup whose store lives in a static field set by Initialize and answers every
    /// call locally.
    /// </summary>
    public interface IPurchasingModule
    {
    }
}

namespace UnityEngine.Purchasing
{
    public interface IStoreExtension
    {
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
        void FetchAdditionalProducts(HashSet<ProductDefinition> additionalProducts, Action successCallback, Action<InitializationFailureReason> failCallback);
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failReason);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        /// <summary>
        /// Both module arguments are ignored; in Unity IAP they choose the store.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            ProductDefinition definition = new ProductDefinition(id, type);
            if (!products.Contains(definition))
                products.Add(definition);
            return this;
        }
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }

        /// <summary>TEST ONLY: completes a purchase of productId as if paid, through the listener's
        /// ProcessPurchase. Nothing in the game or the host calls this; only a test may.</summary>
        public static PurchaseProcessingResult TestCompletePurchase(string productId)
        {
            if (UnityPurchasing.store == null)
                throw new InvalidOperationException("UnityPurchasing.Initialize has not run");
            return UnityPurchasing.store.CompletePurchase(productId);
        }
    }

    public static class UnityPurchasing
    {
        internal static Store store;

        /// <summary>Succeeds at once with the products the builder holds.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            store = new Store(listener, builder.products);
            // The listener is called back before Initialize returns, whereas Unity IAP reports
            // initialization later and asynchronously.
            listener.OnInitialized(store, store);
        }
    }

    /// <summary>The store behind the controller: knows the products, never takes a payment.</summary>
    internal class Store : IStoreController, IExtensionProvider, IAppleExtensions
    {
        readonly IStoreListener listener;
        readonly ProductCollection collection = new ProductCollection();

        internal Store(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
        {
            this.listener = listener;
            foreach (ProductDefinition definition in definitions)
                collection.list.Add(new Product(definition));
        }

        public ProductCollection products
        {
            get { return collection; }
        }

        /// <summary>No payment is ever taken: the purchase fails as declined (unavailable for an unknown id).</summary>
        public void InitiatePurchase(string productId)
        {
            Product product = collection.WithID(productId);
            if (product == null)
                listener.OnPurchaseFailed(new Product(new ProductDefinition(productId, ProductType.Consumable)), PurchaseFailureReason.ProductUnavailable);
            else
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
        }

        /// <summary>
        /// Empty here; in Unity IAP this tells the store that a pending purchase is finished.
        /// </summary>
        public void ConfirmPendingPurchase(Product product)
        {
        }

        /// <summary>
        /// No store is asked: unknown ids are added locally, failCallback is never called, and
        /// success is reported before the method returns.
        /// </summary>
        public void FetchAdditionalProducts(HashSet<ProductDefinition> additionalProducts, Action successCallback, Action<InitializationFailureReason> failCallback)
        {
            foreach (ProductDefinition definition in additionalProducts)
            {
                if (collection.WithID(definition.id) == null)
                    collection.list.Add(new Product(definition));
            }
            successCallback();
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return this is T ? (T)(object)this : default(T);
        }

        /// <summary>Nothing was ever bought, so there is nothing to restore.</summary>
        public void RestoreTransactions(Action<bool> callback)
        {
            callback(false);
        }

        internal PurchaseProcessingResult CompletePurchase(string productId)
        {
            Product product = collection.WithID(productId);
            if (product == null)
                throw new ArgumentException("unknown product " + productId);
            product.receipt = MiniJSON.Json.Serialize(new Dictionary<string, object>
            {
                { "Store", "test" }, { "TransactionID", Guid.NewGuid().ToString("N") }, { "Payload", string.Empty }
            });
            return listener.ProcessPurchase(new PurchaseEventArgs(product));
        }
    }
}
