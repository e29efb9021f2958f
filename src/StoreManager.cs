/*
 * Wraps Unity IAP for the game. Products are registered and the store started once through Create,
 * and purchases are applied to GameData and announced through TransactionUpdateEvent. Store ids
 * may carry identifierSuffix, which is appended when talking to the store and stripped from every
 * id the game sees. Product info is cached for 15 minutes after each Refresh, and GetStoreProducts
 * queues callers so that only the head request is served or refetched at a time.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using Test;

public class StoreManager : MonoBehaviour, IStoreListener
{
    public enum SKPaymentTransactionState
    {
        Purchasing,
        Purchased,
        Failed,
        Deferred,
        Canceled,
        None
    }

    /// <summary>
    /// A pending GetStoreProducts call; timeout is set one minute after it was queued.
    /// </summary>
    private class ProductRequest
    {
        public DateTime timeout;
        public string[] productIds;
        public StoreManager.StoreProductHandler handler;
    }

    public delegate void OperationResultHandler(bool result);

    public delegate void TransactionUpdateHandler(string productIdentifier, StoreManager.SKPaymentTransactionState state);

    public delegate void StoreProductHandler(Dictionary<string, StoreProduct> products);

    /// <summary>
    /// When non-empty, this is appended to every id sent to the store and stripped from ids coming
    /// back. With suffix "_hd", "gems" is registered as "gems_hd".
    /// </summary>
    public static string identifierSuffix = null;
    public static StoreManager instance;
    private IStoreController controller;
    private IExtensionProvider extensions;

    /// <summary>
    /// Holds the unsuffixed ids given to Create, later used by RequestProducts to refetch.
    /// </summary>
    private static HashSet<ProductDefinition> productDefinitions = new HashSet<ProductDefinition>();
    private static Queue<ProductRequest> productRequestQueue = new Queue<ProductRequest>();
    /// <summary>
    /// Keyed by the unsuffixed id and filled only by Refresh.
    /// </summary>
    private static Dictionary<string, StoreProduct> cachedStoreProducts = new Dictionary<string, StoreProduct>();

    /// <summary>
    /// Does nothing if an instance already exists. Otherwise it attaches the component to Global's
    /// game object, so Global.instance must exist. Each id is recorded unsuffixed and registered
    /// with the store suffixed, and the listener callbacks start after Initialize.
    /// </summary>
    public static void Create(Func<string[]> GetNonConsumableProductIds = null, Func<string[]> GetConsumableProductIds = null)
    {
        if (StoreManager.instance != null)
            return;
        StoreManager.instance = Global.instance.gameObject.AddComponent<StoreManager>();
        ConfigurationBuilder configurationBuilder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        bool flag = !string.IsNullOrEmpty(StoreManager.identifierSuffix);
        if (GetNonConsumableProductIds != null)
        {
            string[] productIds = GetNonConsumableProductIds();
            for (int index = 0; index < productIds.Length; ++index)
            {
                StoreManager.productDefinitions.Add(new ProductDefinition(productIds[index], ProductType.NonConsumable));
                configurationBuilder.AddProduct(productIds[index] + (!flag ? string.Empty : StoreManager.identifierSuffix), ProductType.NonConsumable);
            }
        }
        if (GetConsumableProductIds != null)
        {
            string[] productIds = GetConsumableProductIds();
            for (int index = 0; index < productIds.Length; ++index)
            {
                StoreManager.productDefinitions.Add(new ProductDefinition(productIds[index], ProductType.Consumable));
                configurationBuilder.AddProduct(productIds[index] + (!flag ? string.Empty : StoreManager.identifierSuffix), ProductType.Consumable);
            }
        }
        UnityPurchasing.Initialize(StoreManager.instance, configurationBuilder);
    }

    public static event StoreManager.TransactionUpdateHandler TransactionUpdateEvent;

    /// <summary>
    /// True only after OnInitialized has stored the controller.
    /// </summary>
    private bool isInitalised
    {
        get
        {
            return this.controller != null;
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Debug.Log("mira--StoreManager--RequestProductPayment购买产品ID:");
        bool flag = !string.IsNullOrEmpty(StoreManager.identifierSuffix);
        string productIdentifier = e.purchasedProduct.definition.id;
        // EndsWith is checked first, so ids without the suffix pass through unchanged.
        if (flag && DraranorString.EndsWith(productIdentifier, StoreManager.identifierSuffix))
            productIdentifier = productIdentifier.Substring(0, productIdentifier.Length - StoreManager.identifierSuffix.Length);
        ProductType type = e.purchasedProduct.definition.type;
        Debug.Log("mira--StoreManager--ProcessPurchase==" + type);
        // A consumable that GameData refuses is retried every realtime second. Pending is returned
        // so the store keeps the transaction unconfirmed.
        if (type == ProductType.Consumable)
        {
            if (!GameData.ApplyConsumable(productIdentifier))
            {
                Global.After(new WaitForSecondsRealtime(1f), () =>
                {
                    // A nested call that fails again schedules its own retry and returns Pending.
                    // Each failed attempt therefore raises Deferred once, and only a successful
                    // attempt confirms the purchase with the store.
                    PurchaseProcessingResult result = this.ProcessPurchase(e);
                    Debug.Log("mira--ShopManager--ProcessPurchase11==" + result);
                    if (result == PurchaseProcessingResult.Complete)
                    {
                        this.controller.ConfirmPendingPurchase(e.purchasedProduct);
                        return;
                    }
                    if (StoreManager.TransactionUpdateEvent == null)
                        return;
                    StoreManager.TransactionUpdateEvent(productIdentifier, StoreManager.SKPaymentTransactionState.Deferred);
                });
                Debug.Log("mira--ShopManager--ProcessPurchase12==" + PurchaseProcessingResult.Pending);
                return PurchaseProcessingResult.Pending;
            }
        }
        else
        {
            Debug.Log("mira--ShopManager--ProcessPurchase13==" + type + "产品ID:" + productIdentifier);
            // Product types other than the two handled here are left Pending and never reach the
            // analytics, event or save below.
            if (type != ProductType.NonConsumable)
                return PurchaseProcessingResult.Pending;
            GameData.ApplyNonConsumable(productIdentifier);
        }
        // Reached only after the grant succeeded. The game data is saved before Complete tells the
        // store it may finalise.
        Analytics.IAPEvent(StoreManager.SKPaymentTransactionState.Purchased.ToString(), productIdentifier);
        Analytics.Transaction(productIdentifier, e.purchasedProduct.metadata.localizedPrice, e.purchasedProduct.metadata.isoCurrencyCode, e.purchasedProduct.receipt);
        if (StoreManager.TransactionUpdateEvent != null)
            StoreManager.TransactionUpdateEvent(productIdentifier, StoreManager.SKPaymentTransactionState.Purchased);
        Debug.Log("mira--ShopManager--ProcessPurchase3==" + type);
        GameData.Save(false);
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failReason)
    {
        bool flag = !string.IsNullOrEmpty(StoreManager.identifierSuffix);
        string str = product.definition.id;
        if (flag && DraranorString.EndsWith(str, StoreManager.identifierSuffix))
            str = str.Substring(0, str.Length - StoreManager.identifierSuffix.Length);
        StoreManager.SKPaymentTransactionState state = StoreManager.SKPaymentTransactionState.Failed;
        // Only a user cancellation maps to Canceled; every other reason is reported as Failed.
        if (failReason == PurchaseFailureReason.UserCancelled)
            state = StoreManager.SKPaymentTransactionState.Canceled;
        Analytics.IAPEvent(state.ToString(), str);
        if (StoreManager.TransactionUpdateEvent == null)
            return;
        StoreManager.TransactionUpdateEvent(str, state);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        this.extensions = extensions;
        this.controller = controller;
        // Fills the cache immediately so queued GetStoreProducts requests can be served once the
        // store is ready.
        this.Refresh();
    }

    /// <summary>
    /// Unlike GetCachedProductInfos, this returns an entry for every id and maps uncached ids to
    /// null, with no expiry check.
    /// </summary>
    private Dictionary<string, StoreProduct> GetProducts(string[] productIds)
    {
        Dictionary<string, StoreProduct> dictionary = new Dictionary<string, StoreProduct>();
        foreach (string key in productIds)
        {
            if (StoreManager.cachedStoreProducts.ContainsKey(key))
                dictionary[key] = StoreManager.cachedStoreProducts[key];
            else
                dictionary[key] = null;
        }
        return dictionary;
    }

    /// <summary>
    /// Intentionally empty in the shown code; this class does no receipt refresh work here.
    /// </summary>
    public static void EnableAppReceiptRefresh()
    {
    }

    private void Refresh()
    {
        // Ownership of non-consumables is reapplied from receipts here, so a refresh also restores
        // them locally.
        foreach (Product product in this.controller.products.all)
        {
            StoreProduct storeProduct = new StoreProduct();
            string key = product.definition.id;
            bool flag = !string.IsNullOrEmpty(StoreManager.identifierSuffix);
            if (flag && DraranorString.EndsWith(key, StoreManager.identifierSuffix))
                key = key.Substring(0, key.Length - StoreManager.identifierSuffix.Length);
            if (product.hasReceipt && product.definition.type == ProductType.NonConsumable)
                GameData.ApplyNonConsumable(key);
            storeProduct.productIdentifier = key;
            storeProduct.localizedTitle = product.metadata.localizedTitle;
            storeProduct.localizedDescription = product.metadata.localizedDescription;
            storeProduct.localizedPrice = product.metadata.localizedPrice;
            storeProduct.price = product.metadata.localizedPriceString;
            storeProduct.priceCurrencyCode = product.metadata.isoCurrencyCode;
            StoreManager.cachedStoreProducts[key] = storeProduct;
            // The object is already in the cache by reference, so this expiry still applies to the
            // cached entry.
            storeProduct.validTil = DateTime.UtcNow.AddMinutes(15.0);
        }
        // A successful refetch also ends here, which lets the head request be retried against the
        // fresh cache.
        if (StoreManager.productRequestQueue.Count <= 0)
            return;
        StoreManager.IssueNextProductRequest();
    }

    private void RequestProducts()
    {
        if (!this.isInitalised)
            return;
        // The failure callback does nothing, so a failed fetch leaves the queue waiting until a
        // later request or a timeout flush.
        this.controller.FetchAdditionalProducts(StoreManager.productDefinitions, this.Refresh, reason => { });
    }

    private void Awake()
    {
    }

    /// <summary>
    /// Returns null when the id was never cached or its validTil is earlier than validAtTime.
    /// </summary>
    public static StoreProduct GetCachedProductInfo(string productId, DateTime validAtTime)
    {
        if (!StoreManager.cachedStoreProducts.ContainsKey(productId))
            return null;
        StoreProduct storeProduct = StoreManager.cachedStoreProducts[productId];
        if (storeProduct.validTil.CompareTo(validAtTime) < 0)
            return null;
        return storeProduct;
    }

    /// <summary>
    /// All-or-nothing: one missing or expired id makes the whole result null, which forces a
    /// refetch. An empty id array yields an empty dictionary.
    /// </summary>
    private static Dictionary<string, StoreProduct> GetCachedProductInfos(string[] product_ids)
    {
        Dictionary<string, StoreProduct> products = new Dictionary<string, StoreProduct>(product_ids.Length);
        DateTime utcNow = DateTime.UtcNow;
        foreach (string key in product_ids)
        {
            if (!StoreManager.cachedStoreProducts.ContainsKey(key))
                return null;
            StoreProduct storeProduct = StoreManager.cachedStoreProducts[key];
            if (storeProduct.validTil.CompareTo(utcNow) < 0)
                return null;
            products[key] = storeProduct;
        }
        return products;
    }

    /// <summary>
    /// Requires a non-empty queue. A fully cached head request is answered, dequeued, and the next
    /// one tried at once. Otherwise a fetch is started and the request stays at the head until
    /// Refresh calls this again. If the store is not yet initialised, RequestProducts does nothing
    /// and the wait lasts until OnInitialized.
    /// </summary>
    private static void IssueNextProductRequest()
    {
       StoreManager.ProductRequest request = StoreManager.productRequestQueue.Peek();
        Dictionary<string, StoreProduct> cachedProductInfos = StoreManager.GetCachedProductInfos(request.productIds);
        if (cachedProductInfos != null)
        {
            request.handler(cachedProductInfos);
            StoreManager.productRequestQueue.Dequeue();
            if (StoreManager.productRequestQueue.Count <= 0)
                return;
            StoreManager.IssueNextProductRequest();
        }
        else
            StoreManager.instance.RequestProducts();
    }

    public static void GetStoreProducts(string[] product_ids, StoreManager.StoreProductHandler handler)
    {
        // If the head request is older than a minute, every queued caller is answered with an
        // empty dictionary before the new request is added.
        if (StoreManager.productRequestQueue.Count > 0 && StoreManager.productRequestQueue.Peek().timeout.CompareTo(DateTime.UtcNow) <= 0)
        {
            while (StoreManager.productRequestQueue.Count > 0)
                StoreManager.productRequestQueue.Dequeue().handler(new Dictionary<string, StoreProduct>());
        }
        StoreManager.productRequestQueue.Enqueue(new StoreManager.ProductRequest()
        {
            handler = handler,
            productIds = product_ids,
            timeout = DateTime.UtcNow.AddMinutes(1.0)
        });
        // Only a request that lands in an empty queue starts processing. Later ones are reached
        // through the head's recursion or Refresh.
        if (StoreManager.productRequestQueue.Count != 1)
            return;
        StoreManager.IssueNextProductRequest();
    }

    public static bool IsAnyTransactionDeferred()
    {
        return false;
    }

    public static bool IsTransactionDeferred(string product)
    {
        return false;
    }

    /// <summary>
    /// Returns false on both paths; the purchase outcome arrives only through
    /// TransactionUpdateEvent. The store purchase is started only after the rewarded video reports
    /// it finished, using the suffixed id.
    /// </summary>
    public static bool RequestProductPayment(string productId)
    {
        Debug.Log("mira--StoreManager--购买产品ID:" + productId);
        // Reads StoreManager.instance without a null check, so Create must have run.
        if (!StoreManager.instance.isInitalised)
            return false;
        AdMediation.ShowRewardedVideo(delegate (bool isFinish)
        {
            if (!isFinish)
                return;
            Debug.Log("mira--StoreManager--购买产品成功回调ID:" + productId);
            Analytics.IAPEvent(StoreManager.SKPaymentTransactionState.Purchasing.ToString(), productId);
            string productId1 = productId;
            if (!string.IsNullOrEmpty(StoreManager.identifierSuffix))
                productId1 = productId + StoreManager.identifierSuffix;
            Debug.Log("mira--StoreManager--购买产品成功回调最终ID:" + productId1);
            StoreManager.instance.controller.InitiatePurchase(productId1);
        });
        return false;
    }

    public static void RestorePurchases(StoreManager.OperationResultHandler resultHandler)
    {
        // Extensions are set only in OnInitialized, so restoring before initialisation reports
        // false at once.
        if (StoreManager.instance.extensions == null)
        {
            resultHandler(false);
        }
        else
        {
            // Uses the Apple store extension and forwards its success flag to the caller.
            StoreManager.instance.extensions.GetExtension<IAppleExtensions>().RestoreTransactions(ok => resultHandler(ok));
        }
    }

    /// <summary>
    /// Android only: builds the toast on the activity's UI thread via runOnUiThread, using the
    /// application context and the short duration.
    /// </summary>
    private static void toastText(object str)
    {
        AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaClass toast = new AndroidJavaClass("android.widget.Toast");
        AndroidJavaObject context = activity.Call<AndroidJavaObject>("getApplicationContext");
        activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
        {
            AndroidJavaObject text = new AndroidJavaObject("java.lang.String", str.ToString());
            toast.CallStatic<AndroidJavaObject>("makeText", context, text, toast.GetStatic<int>("LENGTH_SHORT")).Call("show");
        }));
    }
}
