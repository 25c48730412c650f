// Stand-in for Unity's in-app purchasing and its stores (not the service): it initializes on a
// later frame with the products the game adds, and answers every purchase unpaid. Only a test's
// own call to StoreController.Pay makes a purchase go through.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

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

        void InitiatePurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);

        void OnInitializeFailed(InitializationFailureReason error);

        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);

        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public string storeSpecificId => id;
    }

    public class ProductMetadata
    {
        public string localizedDescription { get; internal set; }
        public string localizedPriceString { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; } = new ProductDefinition();
        public ProductMetadata metadata { get; } = new ProductMetadata();
        /// <summary>
        /// Every product is always available in this stub; Unity reports what the store says about
        /// each product.
        /// </summary>
        public bool availableToPurchase => true;
        public bool hasReceipt { get; internal set; }
        internal ProductType Type;
    }

    public class ProductCollection
    {
        public Product[] all { get; internal set; }

        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<Product> Products = new List<Product>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            var product = new Product { Type = type };
            product.definition.id = id;
            product.metadata.localizedDescription = id;
            // Description and price are fixed here to the id and "$0.00", while Unity fills this
            // metadata from the store.
            product.metadata.localizedPriceString = "$0.00";
            Products.Add(product);
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StoreController(listener, builder.Products.ToArray());
            Engine.Later(() => listener.OnInitialized(store, store));
        }
    }

    public class StoreController : IStoreController, IExtensionProvider
    {
        private static StoreController _last;
        private readonly IStoreListener _listener;

        internal StoreController(IStoreListener listener, Product[] products)
        {
            _listener = listener;
            this.products = new ProductCollection { all = products };
            _last = this;
        }

        public ProductCollection products { get; }

        public void InitiatePurchase(Product product)
        {
            Engine.Later(() => _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
        }

        public T GetExtension<T>() where T : IStoreExtension => default;

        /// <summary>
        /// For tests only: the last store opened takes payment for the product.
        /// </summary>
        public static void Pay(string productId)
        {
            var product = _last.products.WithID(productId);
            product.hasReceipt = product.Type == ProductType.NonConsumable;
            _last._listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
        }
    }
}
