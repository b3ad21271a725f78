// Stand-in for Unity IAP's store (UnityEngine.Purchasing), a plain billing stand-in: the products are those the game
// configured with ConfigurationBuilder.AddProduct; Initialize answers OnInitialized with them; every purchase answers
// OnPurchaseFailed (unpaid), unless a test's own call set StandInStore.NextPurchaseSucceeds, in which case that one
// purchase gets a receipt in Unity's unified form and goes to ProcessPurchase. Restoring finds nothing.
// No store key can be had, so the receipt's signature is no store's signature: it is the SHA-256 digest of the purchase
// data, which lets the server stand-in check that the proof is this purchase's (its order and product).
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined,
        Unknown
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }

        internal PurchaseEventArgs(Product product)
        {
            purchasedProduct = product;
        }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreExtension { }
    public interface IStoreConfiguration { }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IAppleConfiguration : IStoreConfiguration { }

    public interface IGooglePlayConfiguration : IStoreConfiguration
    {
        void SetPublicKey(string key);
    }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.Add(new ProductDefinition(id, id, type));
            return this;
        }

        public T Configure<T>() where T : IStoreConfiguration
        {
            return (T)(object)new StandInStore();
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StandInStore(listener, builder.Products.ConvertAll(d => new Product(d)).ToArray());
            listener.OnInitialized(store, store);
        }
    }

    public class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions, IAppleConfiguration, IGooglePlayConfiguration
    {
        // Set by a test's own call only: the next purchase is paid.
        public static bool NextPurchaseSucceeds;

        private readonly IStoreListener listener;

        public ProductCollection products { get; }

        internal StandInStore()
        {
        }

        internal StandInStore(IStoreListener listener, Product[] products)
        {
            this.listener = listener;
            this.products = new ProductCollection(products);
        }

        public void InitiatePurchase(Product product)
        {
            if (!NextPurchaseSucceeds)
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            NextPurchaseSucceeds = false;
            product.transactionID = Guid.NewGuid().ToString("N");
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(new { orderId = product.transactionID, productId = product.definition.storeSpecificId });
            string signature = Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(json)));
            string payload = Newtonsoft.Json.JsonConvert.SerializeObject(new { json, signature });
            product.receipt = Newtonsoft.Json.JsonConvert.SerializeObject(new { Store = "StandInStore", TransactionID = product.transactionID, Payload = payload });
            listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        public void ConfirmPendingPurchase(Product product)
        {
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return (T)(object)this;
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            callback(true);
        }

        public void SetPublicKey(string key)
        {
        }
    }
}
