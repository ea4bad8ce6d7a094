using System;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The store: the session's IAP catalogue (IAPData by pack type), the Unity IAP listener, and the
/// purchases that the store has charged but the server has not yet credited (PendingTransactions).
/// A charged purchase goes to the server as process_payment and is confirmed to the store once the
/// server answers PROCESSED_PAYMENT.
/// </summary>
public class IAPManager : MonoBehaviour, IStoreListener
{
    public Dictionary<IAPData.PackType, IAPData> IAPData = new Dictionary<IAPData.PackType, IAPData>();

    /// <summary>
    /// Oldest first; the server credits payments in the order they were sent.
    /// </summary>
    public List<Product> PendingTransactions = new List<Product>();

    private IStoreController storeController;
    private IExtensionProvider storeExtensions;

    public bool IsInitialized()
    {
        return storeController != null && storeExtensions != null;
    }

    /// <summary>
    /// Reads the session's "iap" array of packs and offers every package's StoreKey to the store as
    /// a consumable. The store is initialized only once; later sessions only refresh the catalogue.
    /// </summary>
    public void InitializeWith(JSONNode iap)
    {
        Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.PROCESSED_PAYMENT, PaymentProcessed);
        Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.PROCESSED_PAYMENT, PaymentProcessed);

        IAPData.Clear();
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (JSONNode pack in iap.AsArray)
        {
            IAPData data = new IAPData(pack, this);
            IAPData[data.Type] = data;
            foreach (IAPPackage package in data.packages)
            {
                builder.AddProduct(package.StoreKey, ProductType.Consumable);
            }
        }

        if (IsInitialized())
        {
            return;
        }

        Logger.Info("IAP: initializing store with " + builder.products.Count + " products");
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Null while the store is not initialized or does not know the product.
    /// </summary>
    public Product GetProduct(string productId)
    {
        if (!IsInitialized())
        {
            return null;
        }
        return storeController.products.WithID(productId);
    }

    public void BuyProductID(string productId)
    {
        if (!IsInitialized())
        {
            Logger.Warn("BuyProductID FAIL. Not initialized.");
            ShowFailure("Purchasing failed to initialize");
            return;
        }

        Product product = storeController.products.WithID(productId);
        if (product != null && product.availableToPurchase)
        {
            Logger.Info("Purchasing product: " + product.definition.id);
            storeController.InitiatePurchase(product);
        }
        else
        {
            Logger.Warn("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase: " + productId);
            ShowFailure("This item is not available right now, please try again later.");
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Logger.Info("IAP: OnInitialized: PASS");
        storeController = controller;
        storeExtensions = extensions;
    }

    /// <summary>
    /// The store stays uninitialized, so callers show "Purchasing failed to initialize".
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Logger.Warn("IAP: OnInitializeFailed InitializationFailureReason:" + error);
    }

    /// <summary>
    /// The store has charged the player: the receipt goes to the server, and the purchase stays
    /// pending with the store until the server has credited it.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        Product product = args.purchasedProduct;
        Logger.Info("IAP: ProcessPurchase: PASS. Product: " + product.definition.id);
        PendingTransactions.Add(product);
        Singleton<ApplicationManager>.Instance.API.PROCESS_PAYMENT(product.receipt);
        return PurchaseProcessingResult.Pending;
    }

    /// <summary>
    /// A player's own cancel is only logged; any other failure is shown.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Logger.Warn(string.Format("IAP: OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product != null ? product.definition.id : string.Empty, failureReason));
        if (failureReason != PurchaseFailureReason.UserCancelled)
        {
            ShowFailure("Purchase failed, please try again later.");
        }
    }

    /// <summary>
    /// The server has credited the oldest pending purchase; the store may now close it.
    /// </summary>
    private void PaymentProcessed(object o, EventArgs i)
    {
        if (PendingTransactions.Count == 0)
        {
            Logger.Warn("IAP: payment processed with no pending transaction");
            return;
        }

        Product product = PendingTransactions[0];
        PendingTransactions.RemoveAt(0);
        Logger.Info("IAP: payment processed for " + product.definition.id);
        storeController.ConfirmPendingPurchase(product);
    }

    private void ShowFailure(string title)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["title"] = title;
        Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.ONE_BUTTON, data);
    }
}
