// Stand-in for Unity IAP (UnityEngine.Purchasing): ConfigurationBuilder, StandardPurchasingModule,
// UnityPurchasing, the store listener and controller, products and the Apple restore extension.
// No store is reached. Initialize answers at once: OnInitialized, with every product added available.
// Billing answers every purchase unpaid: InitiatePurchase calls the listener's OnPurchaseFailed
// (PaymentDeclined) at once. Only a test's own call StandInStore.MarkNextPurchasePaid() makes the
// next InitiatePurchase call ProcessPurchase instead. RestoreTransactions hands back, through
// ProcessPurchase, the non-consumable products bought (paid) since the last FrameLoop.Reset, then
// answers true. FrameLoop.Reset forgets the mark and the purchases.
// A product's store-specific id is its Apple id on iPhone/macOS, its Google Play id on Android, and
// its own id elsewhere. Its localized price is empty (no store gives one).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    // Test hook for billing.
    public static class StandInStore
    {
        static bool s_NextPaid;
        internal static readonly List<string> s_PaidNonConsumables = new List<string>();

        static StandInStore()
        {
            FrameLoop.AfterReset += () =>
            {
                s_NextPaid = false;
                s_PaidNonConsumables.Clear();
            };
        }

        // The next purchase started is paid (once).
        public static void MarkNextPurchasePaid()
        {
            s_NextPaid = true;
        }

        internal static bool TakePaid()
        {
            bool paid = s_NextPaid;
            s_NextPaid = false;
            return paid;
        }
    }

    public enum ProductType
    {
        Consumable = 0,
        NonConsumable = 1,
    }

    public enum PurchaseProcessingResult
    {
        Complete = 0,
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined = 5,
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable = 0,
    }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule s_Instance = new StandardPurchasingModule();

        StandardPurchasingModule() { }

        public static StandardPurchasingModule Instance()
        {
            return s_Instance;
        }
    }

    public static class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    // A product's ids per store.
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> m_Ids = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores) m_Ids[store] = id;
        }

        internal string ForStore(string store, string fallback)
        {
            string id;
            return m_Ids.TryGetValue(store, out id) ? id : fallback;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return m_Ids.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<Product> m_Products = new List<Product>();

        ConfigurationBuilder() { }

        /// <summary>
        /// Both module arguments are ignored here, and every builder starts empty; in Unity IAP the
        /// module decides which stores the builder sets up.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string store = Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer
                ? AppleAppStore.Name
                : Application.platform == RuntimePlatform.Android ? GooglePlay.Name : null;
            string storeSpecificId = store != null && storeIDs != null ? storeIDs.ForStore(store, id) : id;
            m_Products.RemoveAll(p => p.definition.id == id);
            m_Products.Add(new Product(new ProductDefinition(id, storeSpecificId, type)));
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        internal ProductType type { get; private set; }

        internal ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get { return string.Empty; } }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get { return true; } }

        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata();
        }
    }

    public class ProductCollection
    {
        readonly List<Product> m_Products;

        internal ProductCollection(List<Product> products)
        {
            m_Products = products;
        }

        public Product WithID(string id)
        {
            return m_Products.Find(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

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
    }

    public interface IStoreExtension { }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StandInController store = new StandInController(listener, new List<Product>(builder.m_Products));
            listener.OnInitialized(store, store);
        }
    }

    // The store the listener talks to: controller and extensions in one.
    class StandInController : IStoreController, IExtensionProvider, IAppleExtensions
    {
        readonly IStoreListener m_Listener;
        readonly ProductCollection m_Products;
        readonly List<Product> m_List;

        public StandInController(IStoreListener listener, List<Product> products)
        {
            m_Listener = listener;
            m_List = products;
            m_Products = new ProductCollection(products);
        }

        public ProductCollection products { get { return m_Products; } }

        public void InitiatePurchase(Product product)
        {
            if (!StandInStore.TakePaid())
            {
                m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            if (product.definition.type == ProductType.NonConsumable && !StandInStore.s_PaidNonConsumables.Contains(product.definition.id))
                StandInStore.s_PaidNonConsumables.Add(product.definition.id);
            // The result ProcessPurchase returns is dropped here, so nothing stays pending; in
            // Unity IAP a purchase the listener does not report complete is handed to it again
            // later.
            m_Listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return this is T ? (T)(object)this : default(T);
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            foreach (Product p in m_List)
                if (StandInStore.s_PaidNonConsumables.Contains(p.definition.id))
                    m_Listener.ProcessPurchase(new PurchaseEventArgs(p));
            callback(true);
        }
    }
}
