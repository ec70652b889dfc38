// Stand-in for Unity IAP (UnityEngine.Purchasing), a billing store: it reads the product catalog and answers every
// purchase unpaid, unless a test's own call makes it pay; and its IAP button, which buys through that store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine.Purchasing
{
    public enum FakeStoreUIMode { Default, StandardUser, DeveloperUser }
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ProductUnavailable, PaymentDeclined }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable }

    /// <summary> Whether purchases are paid; only a test's own call sets it. </summary>
    public static class Store
    {
        public static bool Pays;
    }

    public class StandardPurchasingModule
    {
        public FakeStoreUIMode useFakeStoreUIMode;
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ProductDefinition
    {
        public string id;
        public ProductType type;
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
    }

    public class Product
    {
        public ProductDefinition definition;
        public Product(ProductDefinition definition) { this.definition = definition; }
    }

    public class ConfigurationBuilder
    {
        internal List<Product> products = new List<Product>();
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();
        public void AddProduct(string id, ProductType type) => products.Add(new Product(new ProductDefinition(id, type)));
    }

    /// <summary> The catalog in the Resources text asset IAPProductCatalog: {"products":[{"id":"...","type":1}]}. </summary>
    public class ProductCatalog
    {
        public List<ProductDefinition> allProducts { get; set; } = new List<ProductDefinition>();

        public static ProductCatalog LoadDefaultCatalog()
        {
            var doc = JsonDocument.Parse(Resources.Load<TextAsset>("IAPProductCatalog").text);
            return new ProductCatalog
            {
                allProducts = doc.RootElement.GetProperty("products").EnumerateArray()
                    .Select(p => new ProductDefinition(p.GetProperty("id").GetString(), (ProductType)p.GetProperty("type").GetInt32())).ToList()
            };
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct;
        public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
    }

    public interface IExtensionProvider { }

    public interface IStoreController
    {
        void InitiatePurchase(string productId);
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    /// <summary> The store: holds the configured products and answers purchases. </summary>
    class StoreController : IStoreController, IExtensionProvider
    {
        readonly IStoreListener listener;
        readonly List<Product> products;
        public StoreController(IStoreListener listener, List<Product> products) { this.listener = listener; this.products = products; }

        /// <summary>
        /// The listener is answered synchronously and no purchase dialog is shown, unlike Unity
        /// IAP, where the result arrives later from the store.
        /// </summary>
        public void InitiatePurchase(string productId)
        {
            var product = products.Find(p => p.definition.id == productId);
            if (product == null) listener.OnPurchaseFailed(new Product(new ProductDefinition(productId, ProductType.Consumable)), PurchaseFailureReason.ProductUnavailable);
            else if (Store.Pays) listener.ProcessPurchase(new PurchaseEventArgs(product));
            else listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // OnInitialized is called at once, inside this call, with one object as both
            // controller and extensions; Unity IAP initializes asynchronously and calls back
            // later.
            var store = new StoreController(listener, builder.products);
            listener.OnInitialized(store, store);
        }
    }

    /// <summary> The IAP button on a Button: a click buys its product through a store of its own, set up from the catalog,
    /// and a paid purchase hands the product to onPurchaseComplete. </summary>
    public class IAPButton : MonoBehaviour, IStoreListener
    {
        [Serializable]
        public class OnPurchaseCompletedEvent : UnityEvent<Product> { }

        public string productId;
        public OnPurchaseCompletedEvent onPurchaseComplete = new OnPurchaseCompletedEvent();
        IStoreController controller;

        /// <summary>
        /// Each button sets up a store of its own here, whereas Unity's codeless IAPButton shares
        /// one store listener across all buttons.
        /// </summary>
        protected void Start()
        {
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (var product in ProductCatalog.LoadDefaultCatalog().allProducts) builder.AddProduct(product.id, product.type);
            UnityPurchasing.Initialize(this, builder);
            GetComponent<UI.Button>().onClick.AddListener(() => controller.InitiatePurchase(productId));
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions) => this.controller = controller;
        public void OnInitializeFailed(InitializationFailureReason error) { }
        /// <summary>
        /// Failures are dropped in this stub; Unity's IAPButton raises its onPurchaseFailed event.
        /// </summary>
        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason) { }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            onPurchaseComplete.Invoke(e.purchasedProduct);
            return PurchaseProcessingResult.Complete;
        }
    }
}
