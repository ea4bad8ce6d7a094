// Stand-in for Unity IAP (UnityEngine.Purchasing): not Unity API; the stand-in store behind UnityPurchasing. Purchases answer unpaid unless a test approves them.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public static class StandInStore
    {
        static int approvals;
        static int transactions;

        /// <summary>Product ids of every purchase started, in order.</summary>
        public static readonly List<string> PurchaseAttempts = new List<string>();

        /// <summary>Tests only: the next <paramref name="count"/> purchases are paid.</summary>
        public static void ApproveNextPurchases(int count = 1)
        {
            approvals += count;
        }

        public static void Reset()
        {
            approvals = 0;
            transactions = 0;
            PurchaseAttempts.Clear();
        }

        static ProductMetadata MetadataFor(string id)
        {
            // Every id gets this same price and an empty description; in Unity IAP these come from
            // the store's listing for that product.
            return new ProductMetadata("$0.01", string.Empty);
        }

        internal class Controller : IStoreController, IExtensionProvider
        {
            readonly IStoreListener listener;
            readonly HashSet<Product> pending = new HashSet<Product>();

            public ProductCollection products { get; private set; }

            public Controller(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
            {
                this.listener = listener;
                List<Product> list = new List<Product>();
                foreach (ProductDefinition d in definitions)
                    list.Add(new Product(d, MetadataFor(d.id)));
                products = new ProductCollection(list);
            }

            public void InitiatePurchase(Product product)
            {
                if (product != null)
                    PurchaseAttempts.Add(product.definition.id);

                if (product == null || !product.availableToPurchase)
                {
                    EngineLoop.Post(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable));
                    return;
                }
                if (pending.Contains(product))
                {
                    EngineLoop.Post(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending));
                    return;
                }
                // With no approval left, the purchase fails as PaymentDeclined, where a real store
                // would ask the player to pay.
                if (approvals <= 0)
                {
                    EngineLoop.Post(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
                    return;
                }

                approvals--;
                transactions++;
                product.transactionID = "standin-" + transactions;
                // The payload names the product, as a store's signed purchase data does.
                product.receipt = "{\"Store\":\"StandInStore\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"{\\\"productId\\\":\\\"" + product.definition.id + "\\\"}\"}";
                EngineLoop.Post(() =>
                {
                    if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending)
                        pending.Add(product);
                });
            }

            public void ConfirmPendingPurchase(Product product)
            {
                pending.Remove(product);
            }
        }
    }
}
