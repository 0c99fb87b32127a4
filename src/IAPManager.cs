/*
 * Wraps Unity IAP for four products: two non-consumables (no ads, all premium) and two consumable
 * diamond packs. A lazily created singleton registers the products in Init. The store answers
 * through the IStoreListener callbacks, and OnInitialized keeps the controller and extension
 * provider in static fields that every other call checks first. Buy methods only start a purchase.
 * The effect is applied in ProcessPurchase, which updates LocalPlayerProfile and
 * LeaderboardFunction, then runs and clears the one-shot callback saved by BuyNoAds or BuyPremium.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

public class IAPManager : IStoreListener
{
    private static IAPManager _instance;

    /// <summary>
    /// These ids must match both the store setup and the ordinal, case-sensitive comparisons in
    /// ProcessPurchase.
    /// </summary>
    public static string PRODUCT_NO_ADS = "com.bratedor.dancingtiles.no_ads";
    public static string PRODUCT_PREMIUM = "com.bratedor.dancingtiles.all_premium";
    public static string PRODUCT_DIAMOND_200 = "com.bratedor.dancingtiles.diamond_200";
    public static string PRODUCT_DIAMOND_400 = "com.bratedor.dancingtiles.diamond_400";



    /// <summary>
    /// Static and set only by OnInitialized; both stay null until the store reports success.
    /// </summary>
    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    /// <summary>
    /// One pending callback per product; calling BuyNoAds or BuyPremium again before completion
    /// replaces the earlier callback.
    /// </summary>
    private System.Action m_BuyNoAds_Callback;
    private System.Action m_BuyPremium_Callback;

    private IAPManager()
    {
    }

    /// <summary>
    /// The constructor is private, so this getter is the only way to obtain the instance, created
    /// on first access.
    /// </summary>
    public static IAPManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new IAPManager();
            }
            return _instance;
        }
    }

    public void Init()
    {
        // Once the controller exists, repeated Init calls register nothing again.
        if (m_StoreController == null)
            this.InitializePurchasing();
    }

    private void InitializePurchasing()
    {
        if (IsInitialized())
        {
            return;
        }

        // NonConsumable products are owned once and can be restored; Consumable ones can be bought
        // again and again, each purchase granting diamonds anew.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        builder.AddProduct(PRODUCT_NO_ADS, ProductType.NonConsumable);
        builder.AddProduct(PRODUCT_PREMIUM, ProductType.NonConsumable);
        builder.AddProduct(PRODUCT_DIAMOND_200, ProductType.Consumable);
        builder.AddProduct(PRODUCT_DIAMOND_400, ProductType.Consumable);

        // Initialization is asynchronous: the result arrives later through OnInitialized or
        // OnInitializeFailed on this listener.
        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// Returns the label Buy until the store has initialized; after that it returns the store's
    /// localized price string for the product.
    /// </summary>
    public string GetPriceAsText(string productId)
    {
        string szPriceText = "Buy";

        if (IsInitialized())
        {
            var product = m_StoreController.products.WithID(productId);
            szPriceText = product.metadata.localizedPriceString;
        }

        return szPriceText;
    }

    public void BuyNoAds(System.Action pCallback = null)
    {
        // The callback is stored before the purchase starts because ProcessPurchase runs it later,
        // not this method.
        m_BuyNoAds_Callback = pCallback;
        BuyProductID(PRODUCT_NO_ADS);
    }

    public void BuyPremium(System.Action pCallback = null)
    {
        m_BuyPremium_Callback = pCallback;
        BuyProductID(PRODUCT_PREMIUM);
    }

    public void BuyDiamond200()
    {
        BuyProductID(PRODUCT_DIAMOND_200);
    }

    public void BuyDiamond400()
    {
        BuyProductID(PRODUCT_DIAMOND_400);
    }

    /// <summary>
    /// Every failure path only logs; nothing is thrown, and a saved no-ads or premium callback
    /// stays pending.
    /// </summary>
    void BuyProductID(string productId)
    {
        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productId);

            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }

    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // Only Apple platforms get an explicit restore. The result callback only logs, because
        // restored purchases arrive through ProcessPurchase.
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");

            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            apple.RestoreTransactions((result) => {
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        else
        {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");

        // Both fields are set together, and IsInitialized needs both to be non-null.
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Leaves the fields null, so later price queries show Buy and buy or restore calls only
        // log a failure.
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }


    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // No ads and premium update the local profile and LeaderboardFunction, then invoke and
        // clear their callback so it runs once. Diamond packs add 200 or 400 to the profile.
        if (String.Equals(args.purchasedProduct.definition.id, PRODUCT_NO_ADS, StringComparison.Ordinal))
        {
            Debug.Log("DancingTiles IAP Purchased: NO_ADS");
            LocalPlayerProfile.Instance.RemoveAds();
            LeaderboardFunction.RemoveAds();

            if (m_BuyNoAds_Callback != null)
                m_BuyNoAds_Callback();
            m_BuyNoAds_Callback = null;
        }
        else if (String.Equals(args.purchasedProduct.definition.id, PRODUCT_PREMIUM, StringComparison.Ordinal))
        {
            Debug.Log("DancingTiles IAP Purchased: PREMIUM");
            LocalPlayerProfile.Instance.GetPremium();
            LeaderboardFunction.GetPremium();
            if (m_BuyPremium_Callback != null)
                m_BuyPremium_Callback();
            m_BuyPremium_Callback = null;
        }
        else if (String.Equals(args.purchasedProduct.definition.id, PRODUCT_DIAMOND_200, StringComparison.Ordinal))
        {
            Debug.Log("DancingTiles IAP Purchased: DIAMOND_200");
            LocalPlayerProfile.Instance.AddDiamond(200);
        }
        else if (String.Equals(args.purchasedProduct.definition.id, PRODUCT_DIAMOND_400, StringComparison.Ordinal))
        {
            Debug.Log("DancingTiles IAP Purchased: DIAMOND_400");
            LocalPlayerProfile.Instance.AddDiamond(400);
        }
        else
        {
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }

        // Returned for every id, including unrecognized ones, so the store finishes each
        // transaction at once rather than leaving it pending.
        return PurchaseProcessingResult.Complete;
    }


    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // Only logs the store-specific id and reason; a pending callback is kept and runs if a
        // later purchase of that product succeeds.
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
                                 product.definition.storeSpecificId, failureReason));
    }
}
