// Stand-in for Unity IAP (UnityEngine.Purchasing): there is no store, so every purchase ends unpaid; only a test may report one paid.
using System;
using System.Collections.Generic;

// StandInReportPaid is internal: only the tests may report a purchase paid, never a command typed to the player.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Game.Tests")]

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public interface IPurchasingModule { }
    public interface IStoreExtension { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule s_Instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return s_Instance; }
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        internal ProductDefinition(string id) { this.id = id; }
    }

    // No store answers, so there is no price: its text is empty.
    public class ProductMetadata
    {
        public string localizedPriceString { get { return string.Empty; } }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; internal set; }
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata();
            availableToPurchase = true;
        }
    }

    public class ProductCollection
    {
        readonly Product[] m_All;
        internal ProductCollection(Product[] all) { m_All = all; }
        public Product WithID(string id) { return Array.Find(m_All, p => p.definition.id == id); }
    }

    public class ConfigurationBuilder
    {
        readonly HashSet<ProductDefinition> m_Products = new HashSet<ProductDefinition>();
        ConfigurationBuilder() { }
        /// <summary>
        /// Both module arguments are ignored here; Unity IAP uses the modules to choose the store
        /// it talks to.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }
        public HashSet<ProductDefinition> products { get { return m_Products; } }
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            m_Products.RemoveWhere(p => p.id == id);
            // The ProductType argument is dropped, so a definition here holds only its id; Unity
            // IAP keeps the type in ProductDefinition.type.
            m_Products.Add(new ProductDefinition(id));
            return this;
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public static class UnityPurchasing
    {
        class StoreController : IStoreController, IExtensionProvider
        {
            internal IStoreListener listener;
            internal ProductCollection collection;
            // Paid purchases the listener answered Pending to (the game confirms none).
            internal readonly List<Product> pending = new List<Product>();

            public ProductCollection products { get { return collection; } }
            public void InitiatePurchase(string productId) { InitiatePurchase(collection.WithID(productId)); }
            public void InitiatePurchase(Product product)
            {
                if (product == null || !product.availableToPurchase)
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                else if (pending.Contains(product))
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending);
                else
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);   // no billing service
            }
            /// <summary>
            /// Every extension comes back as default, which is null for an interface type; Unity
            /// IAP returns the active store's extension object.
            /// </summary>
            public T GetExtension<T>() where T : IStoreExtension { return default(T); }
        }

        static StoreController s_Store;

        // The products are "fetched" at once: the listener hears OnInitialized (or NoProductsAvailable) before this returns.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (listener == null) throw new ArgumentNullException("listener");
            List<Product> list = new List<Product>();
            foreach (ProductDefinition d in builder.products) list.Add(new Product(d));
            if (list.Count == 0) { listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable); return; }
            s_Store = new StoreController { listener = listener, collection = new ProductCollection(list.ToArray()) };
            listener.OnInitialized(s_Store, s_Store);
        }

        // Stand-in only, for tests (internal, see InternalsVisibleTo above): the store reports a paid purchase of that product to the last initialized listener.
        // Returns the listener's answer; throws when nothing is initialized or the product is unknown.
        internal static PurchaseProcessingResult StandInReportPaid(string productId)
        {
            if (s_Store == null) throw new InvalidOperationException("UnityPurchasing.Initialize has not been called");
            Product product = s_Store.collection.WithID(productId);
            if (product == null) throw new ArgumentException("unknown product " + productId);
            PurchaseProcessingResult result = s_Store.listener.ProcessPurchase(new PurchaseEventArgs(product));
            if (result == PurchaseProcessingResult.Pending && !s_Store.pending.Contains(product)) s_Store.pending.Add(product);
            return result;
        }
    }
}
