// Stand-in for Unity IAP: the store lists the server settings' TBC products that the builder names, and
// declines every payment unless a test sets StandardPurchasingModule.AcceptPayments.
using System;
using System.Collections.Generic;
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
        /// <summary>
        /// Counts an empty receipt as present, unlike Unity IAP, whose hasReceipt is false for a
        /// null or empty receipt.
        /// </summary>
        public bool hasReceipt => receipt != null;
    }

    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PaymentDeclined, ProductUnavailable }
    public enum PurchaseProcessingResult { Complete, Pending }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) => purchasedProduct = product;
        public Product purchasedProduct { get; }
    }

    public interface IPurchasingModule { }
    public interface IExtensionProvider { }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        /// <summary>Set by tests only: when false (default) every purchase is declined.</summary>
        public static bool AcceptPayments;

        /// <summary>
        /// Returns a new module on each call, while Unity IAP's Instance() hands back one shared
        /// module.
        /// </summary>
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<string> ids = new List<string>();

        /// <summary>
        /// The modules are ignored; products come from the server settings' tbcProducts rather than
        /// from a store.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            ids.Add(id);
            return this;
        }
    }

    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();
        public Product WithID(string id) => all.Find(p => p.definition.id == id);
    }

    public static class UnityPurchasing
    {
        /// <summary>Answers at once: OnInitialized with the products the store lists, or OnInitializeFailed when it lists none.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(listener);
            foreach (JsonData p in BackendServer.List("tbcProducts"))
            {
                string id = p["productId"].ToString(), description = p["description"].ToString();
                if (!builder.ids.Contains(id)) continue;
                store.products.all.Add(new Product
                {
                    definition = new ProductDefinition { id = id },
                    metadata = new ProductMetadata { localizedTitle = description, localizedDescription = description, localizedPriceString = p["price"].ToString() },
                });
            }
            if (store.products.all.Count == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
            else listener.OnInitialized(store, store);
        }

        class Store : IStoreController, IExtensionProvider
        {
            readonly IStoreListener listener;
            internal Store(IStoreListener listener) => this.listener = listener;
            public ProductCollection products { get; } = new ProductCollection();

            /// <summary>Answers at once: ProcessPurchase with a receipt for Backend.TBC.ChargeTBC, or OnPurchaseFailed.</summary>
            public void InitiatePurchase(string productId)
            {
                var product = products.WithID(productId);
                if (product == null)
                {
                    Debug.Log("IAP: unknown product " + productId);
                    listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                if (!StandardPurchasingModule.AcceptPayments)
                {
                    Debug.Log("IAP: payment declined for " + productId);
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.transactionID = Guid.NewGuid().ToString("N");
                var receipt = new JsonData();
                receipt["productId"] = productId;
                receipt["transactionId"] = product.transactionID;
                // Holds only productId and transactionId, not the Store, TransactionID and Payload
                // fields of a Unity IAP receipt.
                product.receipt = receipt.ToJson();
                Debug.Log("IAP: purchased " + productId);
                // The returned result is dropped, so Pending does not keep the purchase open as
                // Unity IAP does.
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
        }
    }
}
