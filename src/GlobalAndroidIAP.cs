/*
 * Handles in-app product lookups and transaction updates for Android. Product requests are queued
 * and served one at a time. Each request is answered from a 15-minute cache when every id is
 * fresh; otherwise it is sent to IAB, whose reply arrives in ProductInfo and answers the head of
 * the queue. TransactionUpdate parses comma-separated updates, applies purchases or restores to
 * GameData, keeps deferred products in a list that is null when empty, and reports each state to
 * observers and analytics. Receipt refresh handlers wait in an event until refresh is enabled.
 */
using GooglePlayGames.BasicApi;
using GooglePlayGames;
using MiniJSON;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

public partial class Global : MonoBehaviour
{
    #region Cached StoreProducts
    public delegate void StoreProductHandler(Dictionary<string, StoreProduct> products);

    /// <summary>
    /// One pending product lookup. Its timeout is one minute after it was queued, and it is only
    /// checked when a new request arrives.
    /// </summary>
    class ProductRequest
    {
        public DateTime timeout;
        public string[] productIds;
        public StoreProductHandler handler;
    };
    /// <summary>
    /// The head of the queue is the request in flight; it is dequeued only once it has been
    /// answered or flushed.
    /// </summary>
    static Queue<ProductRequest> productRequestQueue = new Queue<ProductRequest>();
    /// <summary>
    /// Shared by every request. Entries are overwritten by newer replies and never removed; once
    /// validTil has passed they are simply ignored.
    /// </summary>
    static Dictionary<string, StoreProduct> cachedStoreProducts = new Dictionary<string, StoreProduct>();

    public static StoreProduct GetCachedProductInfo(string productId, DateTime validAtTime)
    {
        if (!cachedStoreProducts.ContainsKey(productId))
            return null;

        StoreProduct p = cachedStoreProducts[productId];
        // An entry whose validTil equals validAtTime still counts as valid; only strictly earlier
        // times are treated as expired.
        if (p.validTil.CompareTo(validAtTime) < 0)
            // Expired
            return null;

        return p;
    }

    /// <summary>
    /// All-or-nothing: returns null if any id is missing or stale, so a partial hit still sends the
    /// full list to the store. An empty id array yields an empty dictionary, not null.
    /// </summary>
    static Dictionary<string, StoreProduct> GetCachedProductInfos(string[] product_ids)
    {
        var found = new Dictionary<string, StoreProduct>(product_ids.Length);
        var curTime = DateTime.UtcNow;

        foreach (var id in product_ids)
        {
            if (!cachedStoreProducts.ContainsKey(id))
                return null;

            var p = cachedStoreProducts[id];
            if (p.validTil.CompareTo(curTime) < 0)
                 // Expired
                return null;

            found[id] = p;
        }

        return found;
    }
    #endregion

    /// <summary>
    /// Called with the store reply as a JSON array, which is taken to answer the head request. A
    /// reply that arrives while the queue is empty, for example after a timeout flush, is dropped.
    /// </summary>
    public void ProductInfo(string productsString)
    {
        if (productRequestQueue.Count == 0)
            return;

        var productObjects = Json.Deserialize(productsString) as List<object>;
        // If the reply does not deserialize to a list, productObjects is null and this line
        // throws.
        var products = new Dictionary<string, StoreProduct>(productObjects.Count);
        // Every product in one reply shares a single expiry 15 minutes after arrival; a reply
        // received at minute 0 is served from the cache through minute 15.
        var validTil = DateTime.UtcNow.AddMinutes(15);

        for (int i = 0; i < productObjects.Count; ++i)
        {
            var o = productObjects[i] as Dictionary<string, object>;
            var p = new StoreProduct();

            p.productIdentifier = o["productId"] as string;
            p.localizedTitle = o["title"] as string;
            p.localizedDescription = o["description"] as string;
            p.price = o["price"] as string;
            p.priceCurrencyCode = o["price_currency_code"] as string;
            p.priceAmountMicros = Convert.ToInt64(o["price_amount_micros"]);
            p.validTil = validTil;

            // Only ids returned by the store appear here; a requested id the store omits is simply
            // absent from the handler's dictionary.
            products[p.productIdentifier] = p;
            cachedStoreProducts[p.productIdentifier] = p;
        }

        // The answered head is removed before its handler is called, and the next queued request,
        // if any, is issued afterwards.
        var r = productRequestQueue.Dequeue();
        r.handler(products);

        if (productRequestQueue.Count > 0)
            IssueNextProductRequest();
    }

    static void IssueNextProductRequest()
    {
        // Peek rather than Dequeue keeps the request at the head while IAB is working on it, so
        // ProductInfo can find it.
        var r = productRequestQueue.Peek();
        
        // Check if we already have a recent cached product info
        var cachedProducts = GetCachedProductInfos(r.productIds);
        if (cachedProducts != null)
        {
            // Cache hits are answered synchronously. Recursion then walks the queue until a
            // request needs the store or the queue is empty.
            r.handler(cachedProducts);
            productRequestQueue.Dequeue();

            if (productRequestQueue.Count > 0)
                IssueNextProductRequest();
        }
        else
        {
            IAB.ProductsRequest(r.productIds);
        }
    }

    public static void GetStoreProducts(string[] product_ids, StoreProductHandler handler)
    {
        // If the head has passed its one-minute timeout, every queued request is flushed with an
        // empty dictionary before the new request is added, so the new one is not affected.
        if (productRequestQueue.Count > 0 && productRequestQueue.Peek().timeout.CompareTo(DateTime.UtcNow) <= 0)
        {
            // Queue timed out
            while (productRequestQueue.Count > 0)
                productRequestQueue.Dequeue().handler(new Dictionary<string, StoreProduct>());
        }

        var r = new ProductRequest();
        r.timeout = DateTime.UtcNow.AddMinutes(1);
        r.productIds = product_ids;
        r.handler = handler;
        productRequestQueue.Enqueue(r);

        // Only a request that finds the queue empty starts a lookup; later ones wait for
        // ProductInfo or the cache path to reach them.
        if (productRequestQueue.Count == 1)
            IssueNextProductRequest();
    }
    #region Deferred transactions
    /// <summary>
    /// Null whenever no product is deferred; the helpers below create and drop the list to keep it
    /// that way.
    /// </summary>
    static List<string> deferredTransactions = null;
    #endregion
    #region StoreKit

    /// <summary>
    /// TransactionUpdate casts the parsed integer straight to this enum, so the native numbers
    /// follow declaration order from Purchasing as 0 to Canceled as 5.
    /// </summary>
    public enum SKPaymentTransactionState
    {
        Purchasing,
        Purchased,
        Failed,
        Restored,
        Deferred,
        Canceled
    }

    #region Transactions

    public static bool IsAnyTransactionDeferred()
    {
        return deferredTransactions != null && deferredTransactions.Count > 0;
    }

    public static bool IsTransactionDeferred(string product)
    {
        return deferredTransactions != null && deferredTransactions.Contains(product);
    }

    static void AddDeferredTransaction(string product)
    {
        if (deferredTransactions == null)
            deferredTransactions = new List<string>(1);

        // Each product appears at most once, so a repeated Deferred update adds no duplicate.
        if (!deferredTransactions.Contains(product))
            deferredTransactions.Add(product);
    }

    static void RemoveDeferredTransaction(string product)
    {
        if (deferredTransactions == null || !deferredTransactions.Contains(product))
            return;

        deferredTransactions.Remove(product);
        // The list is reset to null when emptied, so IsAnyTransactionDeferred and
        // IsTransactionDeferred only need their null check.
        if (deferredTransactions.Count == 0)
            deferredTransactions = null;
    }

    public static void RequestProductPayment(string productStr)
    {
        IAB.RequestProductPayment(productStr);
    }
    #endregion

    #region Callbacks

    /// <summary>
    /// Expects "productId,state", or for Purchased and Restored "productId,state,orderId"; for
    /// example "gems,1,A1" is a purchase whose transaction identifier is A1. Missing fields throw
    /// IndexOutOfRangeException, and a non-numeric state throws FormatException.
    /// </summary>
    public void TransactionUpdate(string transaction)
    {
        string[] tComponents = transaction.Split(',');

        string productIdentifier = tComponents[0];
        SKPaymentTransactionState state = (SKPaymentTransactionState)int.Parse(tComponents[1]);

        // Transaction identifier for android is the order id from saved purchase data.
        string transactionIdentifier = null;
        if (state == SKPaymentTransactionState.Purchased || state == SKPaymentTransactionState.Restored)
            transactionIdentifier = tComponents[2];


        if (state == SKPaymentTransactionState.Purchased || state == SKPaymentTransactionState.Restored)
        {
            // The second argument is true only for a fresh purchase. When valid, the state is
            // applied. When not valid, observers see Failed, analytics records the state with an
            // _Invalid suffix, and nothing is granted.
            ValidatePurchase(productIdentifier, state == SKPaymentTransactionState.Purchased, (valid) =>
            {
                if (valid)
                    OnTransactionStateHandled(productIdentifier, state, transactionIdentifier);

                if (!valid)
                {
                    SendTransactionUpdateEvent(productIdentifier, SKPaymentTransactionState.Failed);

                    var stateStr = (state == SKPaymentTransactionState.Purchased) ? "Purchased" : "Restored";
                    Analytics.IAPEvent(stateStr + "_Invalid", productIdentifier);
                }
            });
        }
        else
        {
            OnTransactionStateHandled(productIdentifier, state, transactionIdentifier);
        }
    }

    public delegate void TransactionUpdateHandler(string productIdentifier, SKPaymentTransactionState state);
    public static event TransactionUpdateHandler TransactionUpdateEvent;
    public static void SendTransactionUpdateEvent(string productIdentifier, SKPaymentTransactionState state)
    {
        if (TransactionUpdateEvent != null)
            TransactionUpdateEvent(productIdentifier, state);
    }

    /// <summary>
    /// The state's effect is applied before observers are notified, so TransactionUpdateEvent
    /// listeners already see GameData updated. Purchased grants one unit of a consumable or unlocks
    /// a non-consumable, and Restored always unlocks. Purchased, Restored and Failed clear a
    /// deferred entry, and Deferred adds one. Every state reaches observers, but Purchasing is not
    /// sent to analytics.
    /// </summary>
    static void OnTransactionStateHandled(string productIdentifier, SKPaymentTransactionState state, string transactionIdentifier)
    {
        if (state == SKPaymentTransactionState.Purchased)
        {
            // Apply purchases. We expect that if there are any pending transactions when the app launches, we may not 
            // be able to work with the leaderboards correctly due to not being signed in.
            if (GameData.IsConsumable(productIdentifier))
            {
                // Add consumable directly
                GameData.ApplyConsumable(productIdentifier, 1);
            }
            else
            {
                GameData.ApplyNonConsumable(productIdentifier);
            }

            RemoveDeferredTransaction(productIdentifier);

        }
        else if (state == SKPaymentTransactionState.Restored)
        {
            GameData.ApplyNonConsumable(productIdentifier);
            RemoveDeferredTransaction(productIdentifier);
        }
        else if (state == SKPaymentTransactionState.Failed)
        {
            RemoveDeferredTransaction(productIdentifier);
        }
        else if (state == SKPaymentTransactionState.Deferred)
        {
            AddDeferredTransaction(productIdentifier);
        }

        // Make sure observers know
        SendTransactionUpdateEvent(productIdentifier, state);

        // Send general analytic
        if (state != SKPaymentTransactionState.Purchasing)
            Analytics.IAPEvent(state.ToString(), productIdentifier);
    }
    #endregion
    #region Receipt Validation

    /// <summary>
    /// Calls back synchronously with true, so TransactionUpdate applies the state before it
    /// returns.
    /// </summary>
    static void ValidatePurchase(string productIdentifier, bool report, OperationResultHandler resultHandler)
    {
        resultHandler(true);
    }

    // Whether a purchase for a particular product has been transacted.
    static bool IsValidPurchase(IAP.AppReceipt appReceipt, string productIdentifier)
    {
        // Matching uses Equals on product_id; a null receipt, or one with no matching entry, gives
        // false.
        if (appReceipt == null)
            return false;

        foreach (var purchase in appReceipt.in_app)
        {
            if (purchase.product_id.Equals(productIdentifier))
                return true;
        }
        return false;
    }

    #endregion
    #region App Receipt

    public delegate void OperationResultHandler(bool result);
    public delegate void AppReceiptHandler(IAP.AppReceipt appReceipt);

    /// <summary>
    /// Set by LoadAppReceipt when a receipt file loads, and also set at startup in Awake.
    /// </summary>
    public static bool validAppReceiptFound { get; private set; }

    // Called by plugin when SKReceiptRefreshRequest finished.
    void OnReceiptRefreshed(string result)
    {
        // With no handlers waiting, the refresh result is ignored.
        if (onReceiptRefreshed == null)
            return;

        // The waiting handlers are detached before being called, so each registration is answered
        // at most once, and a handler that registers again joins a fresh list.
        var h = onReceiptRefreshed;
        onReceiptRefreshed = null;

        bool success = result.Equals("true");
        // Only the exact string "true" counts as success; then the combined handlers receive the
        // loaded receipt or null. Any other result gives them null directly.
        if (success)
            LoadAppReceipt(h);
        else
            h(null);
    }

    #endregion
    #region Receipt refresh handling

    // On iOS this queues the validation handler to be executed when the receipt
    // refresh has finished and ensures receipt refreshing is enabled.
    //
    // On Android this merely ensures that receipt refresh is enabled.
    public static void EnableAppReceiptRefresh()
    {
        // Nothing to do if already enabled
        if (appReceiptRefreshEnabled)
            return;

        // The flag is set before the handler check, so later RefreshReceipt calls answer at once
        // even if nobody is waiting now.
        appReceiptRefreshEnabled = true;

        // If not handlers are waiting, just return
        if (onReceiptRefreshed == null)
            return;

        // Simulate a prior refresh result since the below
        // call will be queued until refresh is done or
        // called once in-vain to reload on Android.
        Debug.Log("#### Refreshing App Receipt");
        // Handlers queued before enabling are answered as a failed refresh, so each receives null;
        // this needs instance to be set.
        instance.OnReceiptRefreshed("false");
    }

    static event AppReceiptHandler onReceiptRefreshed;

    /// <summary>
    /// The handler is always subscribed. Before refresh is enabled it only waits; afterwards it is
    /// also called at once with null and stays subscribed, so a later OnReceiptRefreshed calls it
    /// again.
    /// </summary>
    public static void RefreshReceipt(AppReceiptHandler handler)
    {
        onReceiptRefreshed += handler;

        if (!appReceiptRefreshEnabled)
            return;

        Debug.Log("#### Refreshing App Receipt");
        handler(null);
    }
    #endregion
    #region App Receipt Loading

    // If no valid receipt is found this method will call back null
    public static void LoadAppReceipt(AppReceiptHandler handler)
    {
        // The path comes from the native iOS entry point; a null path and a receipt that loads as
        // null both end in handler(null).
        string receiptPath = GetAppStoreReceiptPath();
        if (receiptPath != null)
        {
            IAP.AppReceipt appReceipt = IAP.LoadReceiptFile(receiptPath);
            if (appReceipt != null)
            {
                validAppReceiptFound = true;
                handler(appReceipt);
                return;
            }
        }
        handler(null);
    }
    #endregion
    #region Applying purchases

    // WARNING: This should only be called if the app receipt has successfully loaded and been verified
    static void ApplyNonConsumablePurchases(IAP.AppReceipt appReceipt)
    {
        // Each product_id in the receipt's in_app list is unlocked as a non-consumable; a null
        // receipt or a null list applies nothing.
        if (appReceipt == null || appReceipt.in_app == null) return;

        foreach (IAP.InAppPurchaseReceipt inAppReceipt in appReceipt.in_app)
            GameData.ApplyNonConsumable(inAppReceipt.product_id);
    }
    #endregion

    #region Restoring Purchases

    public static void RestorePurchases(OperationResultHandler resultHandler)
    {
        resultHandler(true);
    }

    // For Android
    public static void ApplyPurchase(string productId, string purchaseToken)
    {
        // A consumable is granted one unit first and then consumed through IAB with its purchase
        // token. A non-consumable is unlocked and not consumed.
        if (GameData.IsConsumable(productId)) /* consumable */
        {
            GameData.ApplyConsumable(productId, 1);

            IAB.ConsumePurchase(purchaseToken);

            return;
        }

        // Else it's a non consumable
        GameData.ApplyNonConsumable(productId);
    }
    #endregion
    #endregion

}
