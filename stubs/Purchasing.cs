// Stand-in for Unity IAP (UnityEngine.Purchasing): a billing store that reads the product catalog and answers
// purchases unpaid unless a test's own call makes it pay.
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine.Purchasing
{
    public enum FakeStoreUIMode { Default, StandardUser, DeveloperUser }

    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
        UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown
    }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    /// <summary>Whether purchases are paid; only a test's own call sets it.</summary>
    public static class Store
    {
        public static bool Pays;
    }

    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        public FakeStoreUIMode useFakeStoreUIMode;

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }
    }

    public class ProductDefinition
    {
        public string id { get; }
        public ProductType type { get; }

        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; }

        public Product(ProductDefinition definition)
        {
            this.definition = definition;
        }
    }

    public class ConfigurationBuilder
    {
        public StandardPurchasingModule Module { get; }
        public List<ProductDefinition> Products { get; } = new List<ProductDefinition>();

        private ConfigurationBuilder(StandardPurchasingModule module)
        {
            Module = module;
        }

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder(module);
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public class ProductCatalogItem
    {
        public string id;
        public ProductType type;
    }

    /// <summary>
    /// The catalog in the Resources text asset IAPProductCatalog:
    /// {"products":[{"id":"...","type":"NonConsumable"}]}.
    /// </summary>
    public class ProductCatalog
    {
        public List<ProductCatalogItem> products = new List<ProductCatalogItem>();

        public ICollection<ProductCatalogItem> allProducts
        {
            get { return products; }
        }

        public static ProductCatalog LoadDefaultCatalog()
        {
            var asset = Resources.Load<TextAsset>("IAPProductCatalog");
            if (asset == null)
            {
                return new ProductCatalog();
            }
            var options = new JsonSerializerOptions { IncludeFields = true };
            options.Converters.Add(new JsonStringEnumConverter());
            return JsonSerializer.Deserialize<ProductCatalog>(asset.text, options) ?? new ProductCatalog();
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }

        public PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }
    }

    public interface IExtensionProvider
    {
    }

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

    /// <summary>The store's controller: holds the configured products and answers purchases.</summary>
    public class StoreController : IStoreController
    {
        private readonly IStoreListener listener;

        public List<Product> Products { get; } = new List<Product>();

        public StoreController(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
        {
            this.listener = listener;
            foreach (var definition in definitions)
            {
                Products.Add(new Product(definition));
            }
        }

        public void InitiatePurchase(string productId)
        {
            var product = Products.Find(p => p.definition.id == productId);
            if (product == null)
            {
                listener.OnPurchaseFailed(new Product(new ProductDefinition(productId, ProductType.Consumable)), PurchaseFailureReason.ProductUnavailable);
            }
            else if (Store.Pays)
            {
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
            else
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
            }
        }
    }

    public class StoreExtensions : IExtensionProvider
    {
    }

    public static class UnityPurchasing
    {
        /// <summary>The controller of the last Initialize, for the host.</summary>
        public static IStoreController Controller;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var controller = new StoreController(listener, builder.Products);
            Controller = controller;
            listener.OnInitialized(controller, new StoreExtensions());
        }
    }
}
