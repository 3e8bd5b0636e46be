// Stand-in for Unity IAP: the store knows the server's TBC products and declines payment unless a test sets IAPStore.AcceptPayments.
using System;
using BackEnd;
using LitJson;

namespace UnityEngine.Purchasing
{
    public class ProductDefinition
    {
        public string id;
    }

    public class ProductMetadata
    {
        public string localizedTitle, localizedDescription, localizedPriceString;
    }

    public class Product
    {
        public ProductDefinition definition;
        public ProductMetadata metadata;
        public string transactionID, receipt;
        public bool hasReceipt => receipt != null;
    }

    public enum PurchaseFailureReason { PaymentDeclined, ProductUnavailable }

    public static class IAPStore
    {
        /// <summary>Set by tests only: when false (default) every purchase is declined.</summary>
        public static bool AcceptPayments;

        /// <summary>The product with this id (metadata from the server settings' tbcProducts), or null.</summary>
        public static Product WithID(string productId)
        {
            foreach (JsonData p in BackendServer.List("tbcProducts"))
            {
                if (p["productId"].ToString() != productId) continue;
                var description = p["description"].ToString();
                return new Product
                {
                    definition = new ProductDefinition { id = productId },
                    metadata = new ProductMetadata { localizedTitle = description, localizedDescription = description, localizedPriceString = p["price"].ToString() },
                };
            }
            return null;
        }

        /// <summary>Answers at once: onPurchased with a receipt for Backend.TBC.ChargeTBC, or onFailed.</summary>
        public static void InitiatePurchase(string productId, Action<Product> onPurchased, Action<Product, PurchaseFailureReason> onFailed)
        {
            var product = WithID(productId);
            if (product == null)
            {
                Debug.Log("IAP: unknown product " + productId);
                onFailed?.Invoke(null, PurchaseFailureReason.ProductUnavailable);
                return;
            }
            if (!AcceptPayments)
            {
                Debug.Log("IAP: payment declined for " + productId);
                onFailed?.Invoke(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            product.transactionID = Guid.NewGuid().ToString("N");
            var receipt = new JsonData();
            receipt["productId"] = productId;
            receipt["transactionId"] = product.transactionID;
            product.receipt = receipt.ToJson();
            Debug.Log("IAP: purchased " + productId);
            onPurchased?.Invoke(product);
        }
    }
}
