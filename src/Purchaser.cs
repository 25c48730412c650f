/*
 * Runs in-app purchases through Unity IAP for two researcher packs and a no-ads unlock. Start
 * connects to the store once, because the controller references are static and shared by every
 * Purchaser. It then fills the button labels with store prices after a short delay. Buy requests
 * go to the store controller, and the store answers through the IStoreListener callbacks;
 * ProcessPurchase grants researchers or the no-ads flag through LevelManager and saves the game.
 * UnRegister clears the static references so that the next Start reconnects.
 */
using MoreMountains.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class Purchaser : MonoBehaviour, IStoreListener
{
    public GameObject purchaseCanvas;
    public Text rewardText;

    public GameObject msgPanel;
    public Text msgText;

    public GameObject NoAdsOptions;

    /// <summary>
    /// Static, so it outlives this component and a later scene's Purchaser reuses the same
    /// connection. It is set only in OnInitialized and cleared only in UnRegister.
    /// </summary>
    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    // General product identifiers for the consumable and non-consumable products.
    // Use these handles in the code to reference which product to purchase. Also use these values 
    // when defining the Product Identifiers on the store.
    public const string kProductID1000researchers = "1000researchers";
    /// <summary>
    /// These ids must match both the store's product ids and the cases in ProcessPurchase. The two
    /// researcher packs are consumable; no_ads is non-consumable.
    /// </summary>
    public const string kProductID4000researchers = "4000researchers";
    public const string kProductIDNoAds = "no_ads";

    public GameObject restoreButton;

    /// <summary>
    /// Expected order is 1000 researchers, 4000 researchers, then no-ads. GetPriceInfo writes
    /// indices 0 to 2, so the array needs at least three entries.
    /// </summary>
    public Text[] purchaseButtonsText;

    void Start()
    {
        // If we haven't set up the Unity Purchasing reference
        if (m_StoreController == null)
        {
            // Begin to configure our connection to Purchasing
            InitializePurchasing();
        }

        // Initialization is asynchronous, so prices are read 1.5 seconds later. If the store has
        // not answered by then, GetPriceInfo only logs, and the labels are filled later when
        // ShowPurchasingCanvas asks again.
        StartCoroutine(GetPriceInfoAfter(1.5f));


        // Hides the no-ads offer at once when the flag is already saved, without waiting for the
        // store.
        if (LevelManager.Instance.NoAds)
        {
            NoAdsOptions.SetActive(false);
        }
    }

    IEnumerator GetPriceInfoAfter(float time){
        yield return new WaitForSeconds(time);
        GetPriceInfo();
    }

    /// <summary>
    /// Public so it can be called again; it returns early once both references exist.
    /// </summary>
    public void InitializePurchasing()
    {
        // If we have already connected to Purchasing ...
        if (IsInitialized())
        {
            // ... we are done here.
            print("Purchaser already initialized");
            return;
        }

        // Create a builder, first passing in a suite of Unity provided stores.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Add a product to sell / restore by way of its identifier.
        builder.AddProduct(kProductID1000researchers, ProductType.Consumable);
        // Continue adding the second consumable product.
        builder.AddProduct(kProductID4000researchers, ProductType.Consumable);
        // And finish adding the non-consumable product.
        builder.AddProduct(kProductIDNoAds, ProductType.NonConsumable);

        // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
        // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    private void GetPriceInfo()
    {
        if (!IsInitialized())
        {
            print("purchaser not initialized");
            return;
        }

        // A null product or a short label array throws inside this block. The catch only logs it,
        // so any labels after the failing one keep their old text.
        try{
            // Iterate through all the products identifiers, getting their price information.
            var researchers1000Product = m_StoreController.products.WithID(kProductID1000researchers);
            var researchers4000Product = m_StoreController.products.WithID(kProductID4000researchers);
            var noAdsProduct = m_StoreController.products.WithID(kProductIDNoAds);

            // Each label is the store's localized description, a line break, then the localized
            // price.
            purchaseButtonsText[0].text = string.Format("{0} \n\r{1}", researchers1000Product.metadata.localizedDescription, researchers1000Product.metadata.localizedPriceString);
            purchaseButtonsText[1].text =
                string.Format("{0} \n\r{1}", researchers4000Product.metadata.localizedDescription, researchers4000Product.metadata.localizedPriceString);
            purchaseButtonsText[2].text =
                string.Format("{0} \n\r{1}", noAdsProduct.metadata.localizedDescription, noAdsProduct.metadata.localizedPriceString);
            
            // A receipt on the non-consumable means the unlock is already owned. The saved flag is
            // set and saved only while it is still false, so this does not save on every visit.
            if(noAdsProduct.hasReceipt && !LevelManager.Instance.NoAds)
            {
                NoAdsOptions.SetActive(false);
                LevelManager.Instance.NoAds = true;
                LevelManager.Instance.SaveGame();
            }
        }
        catch(Exception e){
            print(e.Message);
        }
    }

    /// <summary>
    /// Both references come from the same OnInitialized call, so they are set or cleared together.
    /// </summary>
    private bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }


    /// <summary>
    /// The outcome arrives later in ProcessPurchase or OnPurchaseFailed, not as a return value.
    /// </summary>
    public void BuyProductID(string productId)
    {
        if (GameManager.IsAmazonBuild && productId == Purchaser.kProductIDNoAds)
        {
            productId = Purchaser.kProductIDNoAds;
        }
        // If Purchasing has been initialized ...
        if (IsInitialized())
        {
            // ... look up the Product reference with the general product identifier and the Purchasing 
            // system's products collection.
            var product = m_StoreController.products.WithID(productId);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if (product != null && product.availableToPurchase)
            {
                print(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));// ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
                m_StoreController.InitiatePurchase(product);
            }
            // Otherwise ...
            else
            {
                // ... report the product look-up failure situation  
                print("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");

                // An unknown id, or a product this store does not offer, shows the message panel
                // instead of starting a purchase.
                msgText.text = "Product unavailable";
                msgPanel.SetActive(true);
            }
        }
        // Otherwise ...
        else
        {
            // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
            // retrying initiailization.
            print("BuyProductID FAIL. Not initialized.");

            // Reached when the store never finished initializing or UnRegister cleared the
            // references.
            msgText.text = "Unable to connect to the store";
            msgPanel.SetActive(true);
        }
    }

    /// <summary>
    /// Restoring runs only on Apple platforms; on other platforms this method only logs. Restored
    /// products arrive through ProcessPurchase like new ones.
    /// </summary>
    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized())
        {
            // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
            print("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            // ... begin restoring purchases
            print("RestorePurchases started ...");

            // Fetch the Apple store-specific subsystem.
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            apple.RestoreTransactions((result) => {
                // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                // no purchases are available to be restored.
                print("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        // Otherwise ...
        else
        {
            // We are not running on an Apple device. No work is necessary to restore purchases.
            print("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }

    }

    /// <summary>
    /// Refreshes prices each time the canvas opens, so prices that arrive after a late
    /// initialization still appear.
    /// </summary>
    public void ShowPurchasingCanvas(){

        GetPriceInfo();
        purchaseCanvas.SetActive(true);

    }

    public void ClosePurchasingCanvas(){
        // This guard lets ProcessPurchase call the method even when no canvas is assigned.
        if(purchaseCanvas == null){
            return;
        }
        purchaseCanvas.SetActive(false);
    }

    public void CloseMsgPanel()
    {
        msgPanel.SetActive(false);
    }
    //  
    // --- IStoreListener
    //

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        print("OnInitialized: PASS");

        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;
    }

    /// <summary>
    /// Leaves the static references null, so IsInitialized stays false and buy attempts show the
    /// store error.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
        print("OnInitializeFailed InitializationFailureReason:" + error);
    }


    /// <summary>
    /// Maps the store's product id to a reward: 1000 or 4000 researchers, or the no-ads flag. Every
    /// branch, including an unrecognized id, returns Complete, so the store treats the purchase as
    /// delivered and will not send it again.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // A product has been purchased by this user.
        string productId = args.purchasedProduct.definition.id;
        int researcherCount = 0;
        bool noAds = false;
        // Unmatched ids leave researcherCount at 0 and noAds false, which leads to the failure
        // branch below.
        switch(productId)
        {
            case Purchaser.kProductID1000researchers:
                researcherCount = 1000;
                break;
            case Purchaser.kProductID4000researchers:
                researcherCount = 4000;
                break;
            case Purchaser.kProductIDNoAds:
                noAds = true;
                break;
        }

        if(researcherCount > 0){
            // Example: buying the 4000 pack calls AddResearcher(4000), then SaveGame stores it
            // before the purchase is reported Complete and the canvas closes.
            LevelManager.Instance.AddResearcher(researcherCount);
            LevelManager.Instance.SaveGame();
            
            print(string.Format("ProcessPurchase: PASS. Product: '{0}'", productId));
            ClosePurchasingCanvas();
        }else if(noAds){
            print(string.Format("ProcessPurchase: PASS. Product: '{0}'", productId));
            // Removes the banner, sets and saves the flag, then hides the no-ads option so it
            // cannot be bought twice from this screen.
            AdManager.Instance.DestroyBanner();

            LevelManager.Instance.NoAds = true;
            LevelManager.Instance.SaveGame();
            NoAdsOptions.SetActive(false);
        }else {
            // Or ... an unknown product has been purchased by this user. Fill in additional products here....
            print(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }

        // Return a flag indicating whether this product has completely been received, or if the application needs 
        // to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
        // saving purchased products to the cloud, and when that save is delayed. 
        return PurchaseProcessingResult.Complete;
    }


    /// <summary>
    /// Nothing is granted and no message is shown to the player; the only result is a log line with
    /// the store-specific id.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
        // this reason with the user to guide their troubleshooting actions.
        print(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    }

    /// <summary>
    /// Clears the store references so that the listener is unregistered
    /// </summary>
    public void UnRegister(){
        // After this, IsInitialized is false for every Purchaser until Start or
        // InitializePurchasing connects again.
        m_StoreController = null;
        m_StoreExtensionProvider = null;

        
    }
}
