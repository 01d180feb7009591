/*
 * Adds in-app purchasing to the network game layer through Unity IAP, with the game server issuing
 * a receipt key before each store purchase and validating the store receipt afterwards.
 * RetrieveUserData first fetches the server's product list, which seeds the biller's consumable
 * catalogue; once the store initialises, the nested listener fills in localized prices and replays
 * any purchase whose keys survived in PMPlayerPrefs. A purchase flows Purchase, then the store,
 * then ProcessPurchase or CancelPurchase, reporting through the static callbacks. The static flags
 * are shared between these coroutines and the listener, and canTick stays false while a purchase
 * is in flight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

public class PMNetworkIAP : PMNetworkGame
{
    /// <summary>
    /// Becomes true only when the store calls OnInitialized; Purchase and CanShop are gated on it.
    /// </summary>
    private static bool readyToPurchase = false;
    /// <summary>
    /// Set while UnityPurchasing.Initialize is outstanding; Purchase and InitBiller poll it every
    /// frame until the listener clears it on success or failure.
    /// </summary>
    private static bool billerInitialising = false;

    /// <summary>
    /// Server reply to the purchase-start request; only purchase.receipt_key is read in this class.
    /// </summary>
    public class PurchaseData
    {
        public class PurchaseContent
        {
            public string receipt_key;
            public string bonus_percentage;
            public string base_coins;
            public string bonus_coins;
            public string total_coins;

        }
        public PurchaseContent purchase;
    }

    public class ProductListResponse
    {
        /// <summary>
        /// Name is the store product id used both to register products and to match store metadata;
        /// Description, Price and available are overwritten by UpdateProductInfo, with Price
        /// showing "0.00" until then.
        /// </summary>
        public class ProductInfo
        {
            public string Name;
            public string Coins;
            public string Red_Gems;
            public string Description;
            public string Price = "0.00";
            public bool available = true;
        }

        /// <summary>
        /// Only the values are used here; products are identified by Value.Name, not by the
        /// dictionary key.
        /// </summary>
        public Dictionary<string, ProductInfo> product_list;

        public string currency;

    }

    /// <summary>
    /// Created by InitBiller, so it is null until the biller has been started once.
    /// </summary>
    public static IAPListener shopListener;
    public static Dictionary<string, ProductListResponse.ProductInfo> productList = new Dictionary<string, ProductListResponse.ProductInfo>();
    public static float playerCurrencyConversion = 1.0f;
    /// <summary>
    /// Overwritten with the currency code of the last available product that UpdateProductInfo
    /// matches.
    /// </summary>
    public static string playerCurrency = "USD";
    /// <summary>
    /// Arguments are the receipt key and the server reply; onPurchaseFailed gets the receipt key,
    /// or null before one exists, and a reason string.
    /// </summary>
    public static Action<string,httpGenericData> onPurchaseSuccessful;
    public static Action<string, string> onPurchaseFailed;
    /// <summary>
    /// Raised after prices are refreshed, and also by InitBiller when a second start is requested
    /// during initialisation.
    /// </summary>
    public static Action onProductsUpdated;

    // --------------------------------------------------------------------------------
    // IAPListener helper script
    // --------------------------------------------------------------------------------
    public class IAPListener : MonoBehaviour, IStoreListener
    {
        /// <summary>
        /// Needed by Purchase to start a transaction, by ProcessPurchase to confirm it, and by the
        /// price lookups.
        /// </summary>
        public IStoreController _controller;
        public IExtensionProvider _extensions;

        /// <summary>
        /// Flags are updated before the product refresh so later code sees the biller as ready; the
        /// cast reaches the outer class's private coroutines and requires the core instance to be a
        /// PMNetworkIAP.
        /// </summary>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            billerInitialising = false;
            readyToPurchase = true;
            _controller = controller;
            _extensions = extensions;

            UpdateProductInfo();

            PMNetworkCore.instance.StartCoroutine((PMNetworkCore.instance as PMNetworkIAP).CheckPendingPurchases());
        }

        /// <summary>
        /// Clearing both flags releases InitBiller's and Purchase's wait loops; Purchase then
        /// reports BILLER NOT READY.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason reason)
        {
            billerInitialising = false;
            readyToPurchase = false;
        }

        /// <summary>
        /// Returning Pending leaves the store transaction unconfirmed until the server accepts the
        /// receipt and ProcessPurchase calls ConfirmPendingPurchase.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs data)
        {
            PMNetworkCore.instance.StartCoroutine((PMNetworkCore.instance as PMNetworkIAP).ProcessPurchase(data.purchasedProduct.definition.id, data.purchasedProduct.receipt));

            return PurchaseProcessingResult.Pending;
        }

        public void OnPurchaseFailed(Product p, PurchaseFailureReason reason)
        {
            // The reason, prefixed "FAIL: ", is sent to the server as the cancel reason and passed
            // on to onPurchaseFailed.
            PMNetworkCore.instance.StartCoroutine((PMNetworkCore.instance as PMNetworkIAP).CancelPurchase(p.definition.id, "FAIL: " + reason));
        }

    }

    // --------------------------------------------------------------------------------
    // VAUGE METHODS
    // --------------------------------------------------------------------------------
    protected override System.Collections.IEnumerator RetrieveUserData()
    {
        // The product list must load first so InitBiller can register the products.
        yield return base.StartCoroutine(RetrieveProductList());

        yield return base.StartCoroutine(base.RetrieveUserData());
    }

    public static bool CanShop()
    {
        return readyToPurchase;
    }

    // --------------------------------------------------------------------------------
    // IAP STUFF
    // --------------------------------------------------------------------------------
    private string PendingPurchaseKey(string pID)
    {
        // Holds the store receipt once received; for id "gems" the key is "PENDING-gems".
        return "PENDING-" + pID;
    }

    private string PendingReceiptKey(string pID)
    {
        // Holds the server receipt key; for id "gems" the key is "PENDING-KEY-gems".
        return "PENDING-KEY-" + pID;
    }

    public System.Collections.IEnumerator Purchase(string pID)
    {
        // Waits one frame at a time for an initialisation already running.
        while (billerInitialising)
        {
            yield return 0;
        }

        if (!readyToPurchase)
        {
            Debug.LogError("Biller not ready to process purchases");
            if (onPurchaseFailed != null)
            {
                onPurchaseFailed(null, "BILLER NOT READY");
            }
            yield break;
        }
        else if (!PMPlayerPrefs.HasKey(PendingPurchaseKey(pID)))
        {
            // Reached only when no receipt is stored for this product, so a second purchase of it
            // is refused until the first resolves; canTick stays false until ProcessPurchase or
            // CancelPurchase finishes.
            canTick = false;

            WWWForm form = new WWWForm();
            form.AddField("purchase_type", pID);

            PurchaseData result = null;
            yield return StartCoroutine(TalkToServer<PurchaseData>(GetPurchaseURL(), form, null,
                (value) => result = value));

            if (result != null)
            {
                // Saved and flushed before the store flow starts so the key can be found later,
                // even after a restart; it also goes to the store as the purchase payload.
                PMPlayerPrefs.SetString(PendingReceiptKey(pID), result.purchase.receipt_key);
                PMPlayerPrefs.Save();

                // The outcome arrives asynchronously through the listener's ProcessPurchase or
                // OnPurchaseFailed.
                shopListener._controller.InitiatePurchase(pID, result.purchase.receipt_key);
            }
            else
            {
                canTick = true;
                if (onPurchaseFailed != null)
                {
                    onPurchaseFailed(null, "PURCHASE KEY RETRIEVAL FAILED");
                }
            }
        }
        else
        {
            if (onPurchaseFailed != null)
            {
                onPurchaseFailed(null, "PURCHASE ALREADY PENDING");
            }
        }
    }

    private string RetrieveReceipt(string pID)
    {
        string receipt = null;
        return receipt;
    }

    /// <summary>
    /// Relative server paths handed to TalkToServer.
    /// </summary>
    private string GetPurchaseURL()
    {
        return "a/add_purchase_google.php";
    }

    private string GetReceiptURL()
    {
        return "a/add_purchase_google_receipt.php";
    }

    private string GetCancelURL()
    {
        return "a/add_purchase_google_cancel.php";
    }

    private string GetProductListURL()
    {
        return "a/get_purchase_google_list.php";
    }

    private IEnumerator ProcessPurchase(string pID, string receipt = null, string tID = null)
    {
        string key = PendingPurchaseKey(pID);
        string rKey = PendingReceiptKey(pID);

        // Without a receipt both pending keys are dropped and the purchase is reported as failed.
        if (receipt == null)
        {
            receipt = RetrieveReceipt(pID);

            if (receipt == null)
            {
                PMPlayerPrefs.DeleteKey(rKey);
                PMPlayerPrefs.DeleteKey(key);
                PMPlayerPrefs.Save();

                if (onPurchaseFailed != null)
                {
                    onPurchaseFailed(null, "NO RECEIPT FOUND");
                }
                yield break;
            }
        }

        // The receipt is persisted before contacting the server so CheckPendingPurchases can
        // resend it on the next start if the request fails.
        PMPlayerPrefs.SetString(key, receipt);
        PMPlayerPrefs.Save();

        WWWForm form = new WWWForm();

        httpGenericData receiptresult = null;
        string receiptKey = PMPlayerPrefs.GetString(rKey);

        form.AddField("receipt_key", receiptKey);
        form.AddField("receipt", receipt);

        yield return StartCoroutine(TalkToServer<httpGenericData>(GetReceiptURL(), form, null,
            (value) => receiptresult = value));

        if (receiptresult != null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("Delete pending purchase");
            }

            // Keys are cleared only after the server accepts the receipt; confirming afterwards
            // lets the store finish the consumable.
            PMPlayerPrefs.DeleteKey(key);
            PMPlayerPrefs.DeleteKey(rKey);
            PMPlayerPrefs.Save();

            shopListener._controller.ConfirmPendingPurchase(
                shopListener._controller.products.WithID(pID));

            if (onPurchaseSuccessful != null)
            {
                onPurchaseSuccessful(receiptKey, receiptresult);
            }

        }
        else
        {
            // Keys stay in place and the store transaction stays pending, so the next
            // initialisation retries it.
            if (onPurchaseFailed != null)
            {
                onPurchaseFailed(receiptKey, "ERROR TALKING TO SERVER");
            }
        }

        // Restored on both outcomes.
        canTick = true;
    }

    private IEnumerator CancelPurchase(string pID, string errorMsg, bool deleteKeys=true)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("Cancel purchase: " + errorMsg);
        }

        string key = PendingPurchaseKey(pID);
        string rKey = PendingReceiptKey(pID);

        // dont delete the keys here incase we go offline or the such (we recheck for pending transactions on start)

        string receiptKey = PMPlayerPrefs.GetString(rKey);

        WWWForm form = new WWWForm();
        form.AddField("receipt_key", receiptKey);
        // Sends "NULL REASON" when no message was supplied.
        form.AddField("reason", (errorMsg != null) ? errorMsg : "NULL REASON");

        httpGenericData receiptresult = null;
        yield return StartCoroutine(TalkToServer<httpGenericData>(GetCancelURL(), form, null,
            (value) => receiptresult = value));

        if (receiptresult != null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("CANCELED PURCHASE");
            }

            // Keys are removed only once the server acknowledges the cancel; on a failed request
            // they remain.
            if (deleteKeys)
            {
                PMPlayerPrefs.DeleteKey(rKey);
                PMPlayerPrefs.DeleteKey(key);
                PMPlayerPrefs.Save();
            }
            
            // Shows a busy cursor for five seconds before the failure is reported.
            var cursor = PMComponent.GetInstance<PMBusyCursor>(true, true);
            cursor.Busy();

            yield return new WaitForSeconds(5.0f);

            cursor.Done();

            if (onPurchaseFailed != null)
            {
                onPurchaseFailed(receiptKey, errorMsg);
            }
        }
        else
        {
            if (onPurchaseFailed != null)
            {
                onPurchaseFailed(receiptKey, "ERROR TALKING TO SERVER");
            }
        }

        canTick = true;
    }

    private IEnumerator CheckPendingPurchases()
    {
        // Runs from OnInitialized, after RetrieveProductList has filled productList.
        foreach (KeyValuePair<string, ProductListResponse.ProductInfo> item in productList)
        {
            string pID = item.Value.Name;

            string key = PendingPurchaseKey(pID);
            string rKey = PendingReceiptKey(pID);

            // Both keys are required, so a product holding only a receipt key, as after a store
            // failure whose cancel did not reach the server, is not replayed here.
            if (PMPlayerPrefs.HasKey(key) && PMPlayerPrefs.HasKey(rKey))
            {
                // Replays server validation with the stored receipt; products are handled one
                // after another.
                yield return StartCoroutine(ProcessPurchase(pID, PMPlayerPrefs.GetString(key)));
            }
        }

        yield break;
    }

    /* -----------------------------------
     * INIT STUFF
     * -----------------------------------
     */
    private static void UpdateProductInfo()
    {
        // A product is marked available only if the store lists the same id and reports it
        // purchasable; otherwise its earlier description and price remain.
        foreach (KeyValuePair<string, ProductListResponse.ProductInfo> item in productList)
        {
            bool available = false;
            foreach (Product p in shopListener._controller.products.all)
            {
                if (item.Value.Name == p.definition.id)
                {
                    if (p.availableToPurchase)
                    {
                        item.Value.Description = p.metadata.localizedDescription;
                        item.Value.Price = p.metadata.localizedPriceString;
                        playerCurrency = p.metadata.isoCurrencyCode;

                        available = true;
                        break;
                    }
                }
            }

            item.Value.available = available;
        }

        if (onProductsUpdated != null)
        {
            onProductsUpdated();
        }
    }

    /// <summary>
    /// Each step returns null instead of throwing, so callers get null before the biller is ready
    /// or for an unknown id.
    /// </summary>
    public static string GetProductPrice(string pID)
    {
        if (shopListener == null)
        {
            return null;
        }

        if (shopListener._controller == null)
        {
            return null;
        }

        if (shopListener._controller.products == null)
        {
            return null;
        }

        Product p = shopListener._controller.products.WithID(pID);

        if (p == null)
        {
            return null;
        }

        if (p.metadata == null)
        {
            return null;
        }

        return p.metadata.localizedPriceString;
    }

    public static string GetProductDescription(string pID)
    {
        Product p = shopListener._controller.products.WithID(pID);
        return (p != null) ? (p.metadata.localizedDescription) : null;
    }

    public IEnumerator RetrieveProductList()
    {
        // Cleared first, so a failed fetch leaves the list empty.
        productList.Clear();

        ProductListResponse list = null;
        yield return StartCoroutine(TalkToServer<ProductListResponse>(GetProductListURL(), null, null,
            (value) => list = value));

        if (list != null && list.product_list != null)
        {
            // productList is replaced with the server's dictionary; a response with no
            // product_list leaves it empty.
            productList = list.product_list;
        }

        // The first call starts the biller; later calls only refresh prices from the existing
        // controller.
        if (!readyToPurchase)
        {
            yield return StartCoroutine(InitBiller());
        }
        else
        {
            UpdateProductInfo();
        }
    }

    private IEnumerator InitBiller()
    {
        // A second call during initialisation raises onProductsUpdated and returns at once,
        // without waiting for the store.
        if (billerInitialising)
        {
            if (onProductsUpdated != null)
            {
                onProductsUpdated();
            }
        }
        else
        {
            billerInitialising = true;

            // The listener lives on a GameObject kept across scene loads so store callbacks still
            // have a receiver.
            GameObject go = new GameObject("IAPListener");
            shopListener = go.AddComponent<IAPListener>();
            UnityEngine.Object.DontDestroyOnLoad(go);

            var module = StandardPurchasingModule.Instance();

            ConfigurationBuilder builder = ConfigurationBuilder.Instance(module);

            foreach (KeyValuePair<string, ProductListResponse.ProductInfo> item in productList)
            {
                // Every server product is registered as consumable under its Name.
                builder.AddProduct(item.Value.Name, ProductType.Consumable);
            }

            UnityPurchasing.Initialize(shopListener, builder);

            // Waits until the listener clears the flag on success or failure.
            while (billerInitialising)
            {
                yield return 0;
            }
        }
    }
}
