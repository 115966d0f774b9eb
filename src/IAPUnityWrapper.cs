using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Purchasing.Security;
using UnityEngine.Store;
using Debug = UnityEngine.Debug;
using Config = Mimenia.SDK.Config;

using Mimenia.SDK;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using JetBrains.Annotations;

public class IAPUnityWrapper : IAPWrapper, IStoreListener
{
    /// <summary>
    /// Static, so once any instance has initialized, Buy on every instance goes straight to the
    /// purchase.
    /// </summary>
    static IStoreController m_Controller;
    IAppleExtensions m_AppleExtensions;
    IMoolahExtension m_MoolahExtensions;
    ISamsungAppsExtensions m_SamsungExtensions;
    IMicrosoftExtensions m_MicrosoftExtensions;
    IUnityChannelExtensions m_UnityChannelExtensions;
    
    // A Unity Channel user object is obtained after OnLoginSucceed
    // A reusable login status handler.
    UnityChannelLoginHandler unityChannelLoginHandler;
    
    // The local receipt validator
    private CrossPlatformValidator validator;
    
    bool m_IsGooglePlayStoreSelected;
    bool m_IsUnityChannelSelected;
    bool m_FetchReceiptPayloadOnPurchase;

    private string buyItem = string.Empty;

    /// <summary>
    /// Adapts ILoginListener callbacks to assignable delegates; any callback left unassigned is
    /// ignored.
    /// </summary>
    class UnityChannelLoginHandler : ILoginListener
    {
        public System.Action initializeSucceededAction;
        
        public System.Action<string> initializeFailedAction;
        
        public System.Action<UserInfo> loginSucceededAction;
        
        public System.Action<string> loginFailedAction;
        
        public void OnInitialized()
        {
            initializeSucceededAction?.Invoke();
        }

        public void OnInitializeFailed(string message)
        {
            initializeFailedAction?.Invoke(message);
        }

        public void OnLogin(UserInfo userInfo)
        {
            loginSucceededAction?.Invoke(userInfo);
        }

        public void OnLoginFailed(string message)
        {
            loginFailedAction?.Invoke(message);
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        m_Controller = controller;
        m_AppleExtensions = extensions.GetExtension<IAppleExtensions>();
        m_SamsungExtensions = extensions.GetExtension<ISamsungAppsExtensions>();
        m_MoolahExtensions = extensions.GetExtension<IMoolahExtension>();
        m_MicrosoftExtensions = extensions.GetExtension<IMicrosoftExtensions>();
        m_UnityChannelExtensions = extensions.GetExtension<IUnityChannelExtensions>();
        
        m_AppleExtensions.RegisterPurchaseDeferredListener(OnDeferred);
        
        foreach (var product in m_Controller.products.all)
        {
            var bundle = BankBundles.getBySKU(product.definition.id);
            if (product.availableToPurchase && bundle != null)
            {
                // A price at or below 0.1, or an empty price string, is not taken. The bundle
                // keeps its own fallback price text and stays purchasable.
                if (product.metadata.localizedPrice > 0.1m &&
                    !string.IsNullOrEmpty(product.metadata.localizedPriceString))
                {
                    bundle.price = product.metadata.localizedPriceString;
                    bundle.currency = product.metadata.isoCurrencyCode;
                }
                else
                {
                    Debug.LogError("Strange price for " + string.Join(" - ",
                        product.receipt,
                        product.metadata.localizedTitle,
                        product.metadata.localizedDescription,
                        product.metadata.isoCurrencyCode,
                        product.metadata.localizedPrice.ToString(),
                        product.metadata.localizedPriceString));
                }
            }
            else
            {
                // Products the store reports as unavailable are hidden from sale. Store products
                // with no matching bundle are only logged.
                if (bundle != null)
                    bundle.canPurchase = false;
                else
                    Debug.LogError("Unknown bundle [" + product.definition.id + "]");
            }
        }

        // Replays a Buy that arrived before initialization finished.
        if (!string.IsNullOrEmpty(buyItem))
            Buy(buyItem);
    }

    /// <summary>
    /// Before the store is initialized, the request is stored and Start is called; OnInitialized
    /// replays it. Only the latest bundle is kept, so a second Buy made before then replaces the
    /// first.
    /// </summary>
    public override void Buy(string pBundle)
    {
        // If Purchasing has not yet been set up ...
        if (m_Controller == null)
        {
            buyItem = pBundle;
            Start();
            return;
        }
        // Cleared before purchasing so a later OnInitialized does not replay this request.
        buyItem = string.Empty;

        foreach(var i in m_Controller.products.all)
        {
            if (i.definition.id == pBundle)
            {
                m_Controller.InitiatePurchase(i);
                return;
            }
        }

        Debug.LogError("Unknown bundle " + pBundle);
    }

    /// <summary>
    /// Content is granted as soon as local checks pass. The server check in RegisterPurchase runs
    /// asynchronously afterwards and only updates the lifetime value and the purchase status.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        if (m_IsUnityChannelSelected)
        {
            var unifiedReceipt = JsonUtility.FromJson<UnifiedReceipt>(e.purchasedProduct.receipt);
            if (unifiedReceipt != null && !string.IsNullOrEmpty(unifiedReceipt.Payload))
            {
                var unityChannelReceipt = JsonUtility.FromJson<UnityChannelPurchaseReceipt>(unifiedReceipt.Payload);
                Debug.LogFormat("UnityChannel receipt: storeSpecificId = {0}, transactionId = {1}, orderQueryToken = {2}", 
                    unityChannelReceipt.storeSpecificId, 
                    unityChannelReceipt.transactionId, 
                    unityChannelReceipt.orderQueryToken);
            }
        }
        // Local validation is available for GooglePlay and UnityChannel stores
        if (m_IsGooglePlayStoreSelected ||
            (m_IsUnityChannelSelected && m_FetchReceiptPayloadOnPurchase) ||
            Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer ||
            Application.platform == RuntimePlatform.tvOS)
        {
            try {
                // On Google Play, result has a single product ID.
                // On Apple stores, receipts contain multiple products.
                var result = validator.Validate(e.purchasedProduct.receipt);
                foreach (var productReceipt in result) {
                    GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
                    UnityChannelReceipt unityChannel = productReceipt as UnityChannelReceipt;
                    AppleInAppPurchaseReceipt apple = productReceipt as AppleInAppPurchaseReceipt;
                }
            } catch (IAPSecurityException ex) {
                Debug.Log("Invalid receipt, not unlocking content. " + ex);
                // Complete closes the store transaction, so a receipt rejected here is consumed
                // without granting anything and is not delivered again.
                return PurchaseProcessingResult.Complete;
            }
        }

        PlayerItems.Purchase(e.purchasedProduct.definition.id);

        Player.Current.LifeTimeValue.RegisterPurchase(
            new PlayerValue.PurchaseData(
                e.purchasedProduct.receipt, 
                e.purchasedProduct.transactionID, 
                e.purchasedProduct.definition.id, 
                e.purchasedProduct.metadata.isoCurrencyCode, 
                (float) e.purchasedProduct.metadata.localizedPrice));

        // You should indicate you have recorded the transaction be returning Complete.
        // You can also return Pending to keep the transaction open; e.g. if your game
        // needs to grant the player a new inventory item from a server before concluding
        // the transaction.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product item, PurchaseFailureReason r)
    {
    }
    
    /// <summary>
    /// No retry is made here. m_Controller stays null, so each later Buy calls Start again.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("Billing failed to initialize!");
        switch (error)
        {
            case InitializationFailureReason.AppNotKnown:
                Debug.LogError("Is your App correctly uploaded on the relevant publisher console?");
                break;
            case InitializationFailureReason.PurchasingUnavailable:
                Debug.Log("Billing disabled!");
                break;
            case InitializationFailureReason.NoProductsAvailable:
                Debug.Log("No products available for purchase!");
                break;
        }
    }
    
    /// <summary>
    /// Also called directly from Buy, so it can run more than once. Setting Instance here routes
    /// the static IAPWrapper.Purchase to this wrapper.
    /// </summary>
    void Start()
    {
        Instance = this;
        
        // UnityIAP 2.0 automatically fetches product metadata on Google Play Store and Apple App Store 
        // on Unity IAP service initialization.
        // However, the fetching is subject to failure. So you should update your localized prices and
        // product descriptions upon successfully returning from OnInitialized.
        // You should have fall-back prices and handle the case when products were successfully initialized
        // but there were connectivity issues with store's backend preventing localized metadata from being fetched.
        m_IsGooglePlayStoreSelected = Application.platform == RuntimePlatform.Android &&
            StandardPurchasingModule.Instance().appStore == AppStore.GooglePlay;
        m_IsUnityChannelSelected = Application.platform == RuntimePlatform.Android &&
            StandardPurchasingModule.Instance().appStore == AppStore.XiaomiMiPay;

        // Create a builder, first passing in a suite of Unity provided stores.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Google Play receipts are checked against this public key.
        builder.Configure<IGooglePlayConfiguration>().SetPublicKey(Config.BundleManager.publicMarketKey);
        builder.Configure<IUnityChannelConfiguration>().fetchReceiptPayloadOnPurchase = m_FetchReceiptPayloadOnPurchase;
        
        // You can add additionaly products by calling "AddProduct()".
        var products = BankBundles.assets();
        foreach (var i in products)
        {
            // Each product's store-specific id equals its generic id and is registered only under
            // the store for the configured platform.
            switch (Config.CurrentBundle.platform)
            {
                case Config.PlatformType.IOS:
                    builder.AddProduct(i, ProductType.Consumable, new IDs { {i, AppleAppStore.Name}});
                    break;
                case Config.PlatformType.AMAZON:
                    builder.AddProduct(i, ProductType.Consumable, new IDs { {i, AmazonApps.Name}});
                    break;
                case Config.PlatformType.ANDROID:
                    builder.AddProduct(i, ProductType.Consumable, new IDs { {i, GooglePlay.Name}});
                    break;
                case Config.PlatformType.XIAOMI:
                    builder.AddProduct(i, ProductType.Consumable, new IDs { {i, XiaomiMiPay.Name}});
                    break;
                default: // Чтоб по умолчанию был https://docs.unity3d.com/ScriptReference/ProductDefinition-storeSpecificId.html
                    builder.AddProduct(i, ProductType.Consumable, new IDs { {i, GooglePlay.Name}});
                    break;
            }
            
        }
        
        // Since purchase receipt validation isn't currently available for WSA and GooglePlay (native), only perform on Apple and GooglePlay Unified
        validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);

        // Wrapped in a delegate so it can run either at once or from the Unity Channel callback.
        Action initializeUnityIap = () =>
        {
            // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
            // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
            UnityPurchasing.Initialize(this, builder);
        };

        // Whether or not we bind to the UnityChannel store, we must initialize and login
        // UnityChannel SDK before UnityIAP SDK initialization.
        if (m_IsUnityChannelSelected)
        {
            var unityChannelSettings = new AppInfo
            {
                appId = "YOUR_UNITY_CHANNEL_APP_ID",
                appKey = "YOUR_UNITY_CHANNEL_APP_KEY",
                clientId = "YOUR_UNITY_CHANNEL_CLIENT_ID",
                clientKey = "YOUR_UNITY_CHANNEL_CLIENT_KEY",
                
                // Debug mode flag.
                debug = false
            };

            unityChannelLoginHandler = new UnityChannelLoginHandler();
            unityChannelLoginHandler.initializeFailedAction = (string message) => 
                Debug.LogError("Failed to initialize and login to UnityChannel: " + message);
            // After logging in to UnityChannel, initialize UnityIAP SDK.
            unityChannelLoginHandler.initializeSucceededAction = () =>
            {
                // IAP initialization starts inside the Unity Channel initialize callback, and
                // login is requested after it. If Unity Channel fails to initialize, IAP never
                // initializes and a stored Buy stays pending.
                initializeUnityIap();
                StoreService.Login(unityChannelLoginHandler);
            };
            
            // Initialize and login to UnityChannel SDK.
            StoreService.Initialize(unityChannelSettings, unityChannelLoginHandler);
        }
        else
        {
            initializeUnityIap();
        }
    }

    private void OnTransactionsRestored(bool success)
    {

    }
    
    private void OnDeferred(Product item)
    {

    }
}
