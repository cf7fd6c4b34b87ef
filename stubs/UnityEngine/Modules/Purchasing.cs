// Stands in for Unity IAP (UnityEngine.Purchasing). There is no store here: initialization succeeds with the asked
// products (no price), and every purchase fails with PurchasingUnavailable - nobody can pay - unless a test sets
// UnityPurchasing.TestApprovePurchase, which then decides the receipt of a purchase. Callbacks come at the start of
// the next frame, as a store answers asynchronously.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable = 0, NonConsumable = 1, Subscription = 2 }
    public enum PurchaseProcessingResult { Complete = 0, Pending = 1 }
    public enum InitializationFailureReason { PurchasingUnavailable = 0, NoProductsAvailable = 1, AppNotKnown = 2 }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum AndroidStore { GooglePlay, AmazonAppStore, CloudMoolah, SamsungApps, XiaomiMiPay, UDP, NotSpecified }
    public enum AppStore { NotSpecified, GooglePlay, AmazonAppStore, CloudMoolah, SamsungApps, XiaomiMiPay, UDP, MacAppStore, AppleAppStore, WinRT, FacebookStore, fake }

    public class ProductDefinition : IEquatable<ProductDefinition>
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type) : this(id, storeSpecificId, type, true) { }
        public ProductDefinition(string id, string storeSpecificId, ProductType type, bool enabled) { this.id = id; this.storeSpecificId = storeSpecificId ?? id; this.type = type; this.enabled = enabled; }
        public ProductDefinition(string id, ProductType type) : this(id, null, type) { }
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
        public bool enabled { get; private set; }
        public bool Equals(ProductDefinition other) { return other != null && id == other.id; }
        public override bool Equals(object obj) { return Equals(obj as ProductDefinition); }
        public override int GetHashCode() { return id?.GetHashCode() ?? 0; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString; localizedTitle = title; localizedDescription = description; isoCurrencyCode = currencyCode; this.localizedPrice = localizedPrice;
        }
        public ProductMetadata() : this("", "", "", "", 0m) { }
        public string localizedPriceString { get; internal set; }
        public string localizedTitle { get; internal set; }
        public string localizedDescription { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition) { this.definition = definition; metadata = new ProductMetadata(); availableToPurchase = true; }
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
    }

    public class ProductCollection
    {
        readonly List<Product> m_Products = new List<Product>();
        internal void Add(Product p) { if (WithID(p.definition.id) == null) m_Products.Add(p); }
        public Product[] all { get { return m_Products.ToArray(); } }
        public HashSet<Product> set { get { return new HashSet<Product>(m_Products); } }
        public Product WithID(string id) { return m_Products.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; private set; }
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product, string payload);
        void InitiatePurchase(string productId, string payload);
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
        void FetchAdditionalProducts(HashSet<ProductDefinition> products, Action successCallback, Action<InitializationFailureReason> failCallback);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreExtension { }
    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }
    public interface IAppleExtensions : IStoreExtension
    {
        void RefreshAppReceipt(Action<string> successCallback, Action errorCallback);
        void RestoreTransactions(Action<bool> callback);
        void SetApplicationUsername(string applicationUsername);
    }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule s_Instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return s_Instance; }
        /// <summary>
        /// The store argument is ignored and the one shared instance is returned; Unity uses it to
        /// choose the Android store.
        /// </summary>
        public static StandardPurchasingModule Instance(AppStore androidStore) { return s_Instance; }
        /// <summary>
        /// Always NotSpecified here, whatever was asked of Instance.
        /// </summary>
        public AndroidStore androidStore { get { return AndroidStore.NotSpecified; } }
    }

    public class ConfigurationBuilder
    {
        readonly HashSet<ProductDefinition> m_Products = new HashSet<ProductDefinition>();
        ConfigurationBuilder() { }
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }
        public HashSet<ProductDefinition> products { get { return m_Products; } }
        public ConfigurationBuilder AddProduct(string id, ProductType type) { m_Products.Add(new ProductDefinition(id, type)); return this; }
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs) { m_Products.Add(new ProductDefinition(id, storeIDs?.FirstOrDefault().Value ?? id, type)); return this; }
        /// <summary>
        /// Returns null whatever T is, so a caller that configures a store extension gets nothing
        /// to set; Unity returns the store's configuration object of that type.
        /// </summary>
        public T Configure<T>() where T : class { return null; }
    }

    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> m_Dic = new Dictionary<string, string>();
        public void Add(string id, params string[] stores) { foreach (var s in stores) m_Dic[s] = id; }
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return m_Dic.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return m_Dic.GetEnumerator(); }
    }

    public static class UnityPurchasing
    {
        /// <summary>Test hook: given the product being bought, returns the store receipt of a successful purchase,
        /// or null for a failed one. Unset (the default), every purchase fails: nobody can pay here.</summary>
        public static Func<Product, string> TestApprovePurchase;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var controller = new Store(listener);
            foreach (var d in builder.products) controller.m_Products.Add(new Product(d));
            UnityPlayerLoop.Post(() => listener.OnInitialized(controller, controller));
        }

        sealed class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener m_Listener;
            internal readonly ProductCollection m_Products = new ProductCollection();
            readonly HashSet<Product> m_Pending = new HashSet<Product>();
            int m_NextTransaction;
            internal Store(IStoreListener listener) { m_Listener = listener; }

            public ProductCollection products { get { return m_Products; } }
            public void InitiatePurchase(Product product) { InitiatePurchase(product, ""); }
            public void InitiatePurchase(string productId) { InitiatePurchase(productId, ""); }
            public void InitiatePurchase(string productId, string payload) { InitiatePurchase(m_Products.WithID(productId), payload); }
            public void InitiatePurchase(Product product, string payload)
            {
                if (product == null) { Debug.LogError("Unable to purchase unknown product"); return; }
                if (m_Pending.Contains(product)) { UnityPlayerLoop.Post(() => m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending)); return; }
                var receipt = TestApprovePurchase?.Invoke(product);
                if (receipt == null) { UnityPlayerLoop.Post(() => m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable)); return; }
                product.receipt = receipt;
                product.transactionID = "test-" + (++m_NextTransaction);
                UnityPlayerLoop.Post(() =>
                {
                    if (m_Listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending) m_Pending.Add(product);
                });
            }
            public void FetchAdditionalProducts(HashSet<ProductDefinition> additional, Action successCallback, Action<InitializationFailureReason> failCallback)
            {
                foreach (var d in additional) m_Products.Add(new Product(d));
                // Success is always posted and failCallback is never called, unlike Unity, which
                // asks the store for the new products and can fail.
                UnityPlayerLoop.Post(() => successCallback?.Invoke());
            }
            /// <summary>
            /// Only drops the pending mark, so a later purchase of the product no longer fails with
            /// ExistingPurchasePending; Unity also finishes the transaction with the store.
            /// </summary>
            public void ConfirmPendingPurchase(Product product) { m_Pending.Remove(product); }
            public T GetExtension<T>() where T : IStoreExtension { return this is T t ? t : default(T); }
            /// <summary>
            /// Always posts errorCallback; Unity asks the App Store for a fresh receipt.
            /// </summary>
            public void RefreshAppReceipt(Action<string> successCallback, Action errorCallback) { UnityPlayerLoop.Post(() => errorCallback?.Invoke()); }
            /// <summary>
            /// Always reports false and restores nothing; Unity asks the App Store to replay past
            /// transactions.
            /// </summary>
            public void RestoreTransactions(Action<bool> callback) { UnityPlayerLoop.Post(() => callback?.Invoke(false)); }
            /// <summary>
            /// Ignored here; Unity passes it to the App Store with each purchase.
            /// </summary>
            public void SetApplicationUsername(string applicationUsername) { }
        }
    }
}

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception { public IAPSecurityException() { } public IAPSecurityException(string message) : base(message) { } }
    public class StoreNotSupportedException : IAPSecurityException { public StoreNotSupportedException(string message) : base(message) { } }
}
