using System;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Singleton that registers the products, starts Unity IAP and forwards store results as static
/// events.
/// </summary>
public class IAPManager : MonoBehaviour, IStoreListener
{
    public delegate void IAPProductAction(string productId);
    public delegate void IAPSimpleAction();

    static IAPManager _instance;

    public static IAPManager Instance
    {
        get { return _instance; }
    }

    public static event IAPSimpleAction OnIAPReady;
    public static event IAPSimpleAction OnIAPInitializeFailed;
    public static event IAPProductAction OnProductPurchased;
    public static event IAPProductAction OnProductPurchasedFailed;
    public static event IAPSimpleAction OnPurchaseRestored;
    public static event IAPSimpleAction OnPurchaseRestoreFailed;




    [Header("Settings")]
    public bool showDebugLogs;

    ConfigurationBuilder _builder;
    /// <summary>
    /// These are static, so they outlive this component. A later instance sees them set and skips
    /// initialization.
    /// </summary>
    static IStoreController m_StoreController;
    static IExtensionProvider m_StoreExtensionProvider;

    // ================================================= start...

    void Start()
    {
        // Only the first instance to reach Start becomes Instance and initializes. Until then
        // Instance is null.
        if (_instance == null)
        {
            _instance = this;
            Init();
        }
    }

    void Init()
    {
        if (m_StoreController == null)
        {
            InitializePurchasing();
        }
    }

    void InitializePurchasing()
    {
        if (IsInitialized())
        {
            return;
        }

        _builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        AddConsumableProduct("SmallCoinPack", "com.dalvelor.iSlashDojo.s_coin", "com.dalvelor.islashdojo.s_coin");
        AddConsumableProduct("MediumCoinPack", "com.dalvelor.iSlashDojo.m_coin", "com.dalvelor.islashdojo.m_coin");
        AddConsumableProduct("LargeCoinPack", "com.dalvelor.iSlashDojo.l_coin", "com.dalvelor.islashdojo.l_coin");
        AddConsumableProduct("ExtraLargeCoinPack", "com.dalvelor.iSlashDojo.xl_coin", "com.dalvelor.islashdojo.xl_coin");
        AddNonConsumableProduct("RemoveAds", "com.dalvelor.iSlashDojo.noAds", "com.dalvelor.islashdojo.noads");


        UnityPurchasing.Initialize(this, _builder);
    }

    void AddConsumableProduct(string productId, string appleProductId, string googleProductId)
    {
        // Callers use the generic id, such as "SmallCoinPack", and the store receives the matching
        // Apple or Google id.
        _builder.AddProduct(productId, ProductType.Consumable, new IDs { { appleProductId, AppleAppStore.Name }, { googleProductId, GooglePlay.Name }, });
    }

    void AddNonConsumableProduct(string productId, string appleProductId, string googleProductId)
    {
        _builder.AddProduct(productId, ProductType.NonConsumable, new IDs { { appleProductId, AppleAppStore.Name }, { googleProductId, GooglePlay.Name }, });
    }

    public bool IsInitialized()
    {
        // Both are assigned only in OnInitialized. Until then every purchase call logs and returns
        // without doing anything.
        return (m_StoreController != null && m_StoreExtensionProvider != null);
    }

    #region PurchaseStuffs ...

    public Product GetProduct(string productId)
    {
        if (IsInitialized())
        {
            return m_StoreController.products.WithID(productId);
        }
        else
        {
            if(showDebugLogs) Debug.Log("BuyProductID FAIL. Not initialized.");
            // Callers must handle null here. WithID can also return null for an id that was not
            // registered above.
            return null;
        }
    }

    public void MakeIAP(string productId)
    {
        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productId);

            if (product != null && product.availableToPurchase)
            {
                if(showDebugLogs) Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));

                // Locked before the request so the user cannot start a second purchase while this
                // one is pending.
                OnScreenLock();

                // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                if(showDebugLogs) Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            if(showDebugLogs) Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }

    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            if(showDebugLogs) Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // RestorePurchases forces a currently signed-in Apple ID to be signed out (on a device level).
        // If a user is signed out as part of this, they may be asked to authenticate at startup.
        // For this reason, RestorePurchases() should only be bound to a user-initiated action, not run automatically.
        // This is an iOS / macOS only function.
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            if(showDebugLogs) Debug.Log("RestorePurchases started ...");

            // Fetch the Apple store-specific subsystem.
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            apple.RestoreTransactions((result) => 
            {
                if(showDebugLogs) Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");

                // Raised whatever the result flag is, including when nothing was restored.
                if(OnPurchaseRestored != null) OnPurchaseRestored();
            });
        }
        else
        {
            if(showDebugLogs) Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            // Every platform except iPhone and macOS reports a restore failure right away.
            if(OnPurchaseRestoreFailed != null) OnPurchaseRestoreFailed();
        }
    }

    #endregion







    void OnScreenLock()
    {
        EventManager.ScreenLock();
    }

    void OnScreenUnlock()
    {
        EventManager.ScreenUnlock();
    }

    // ================================================= IStore callback methods...

    // IStoreListener
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        if(showDebugLogs) Debug.Log("OnInitialized: PASS");

        // Purchasing has succeeded initializing. Collect our Purchasing references.
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

        if(OnIAPReady != null) OnIAPReady();
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
        if(showDebugLogs) Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        // Initialization is not retried here. Start also skips Init once an instance is set.
        if(OnIAPInitializeFailed != null) OnIAPInitializeFailed();
    }

    // IStoreListener
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        if(showDebugLogs) Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));

        // The screen lock taken in MakeIAP is released here or in OnPurchaseFailed, whichever the
        // store calls back. Purchases delivered by a restore also pass through here.
        OnScreenUnlock();

        if(OnProductPurchased != null) OnProductPurchased(args.purchasedProduct.definition.id);

        // Indicate we have handled this purchase, we will not be informed again.
        return PurchaseProcessingResult.Complete;
    }

    // IStoreListener
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        if(showDebugLogs) Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));

        OnScreenUnlock();

        // Subscribers receive the generic id, while the log above shows the store-specific id.
        if(OnProductPurchasedFailed != null) OnProductPurchasedFailed(product.definition.id);
    }

    void OnDestroy()
    {
        // Only the current singleton clears the reference, so destroying a duplicate leaves
        // Instance intact.
        if (_instance == this)
        {
            _instance = null;
        }
    }
}
