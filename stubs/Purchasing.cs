// Stand-in for Unity IAP (UnityEngine.Purchasing), a billing store: it reads the product catalog and answers every
// purchase unpaid, unless a test's own call makes it pay.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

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
        /// <summary> The store's controller, for the host: what the store's buy button calls. </summary>
        public static IStoreController Controller;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StoreController(listener, builder.products);
            Controller = store;
            listener.OnInitialized(store, store);
        }
    }
}
