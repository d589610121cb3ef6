/*
 * Sets up Unity IAP with the real-money entries of the upgrade table, buys products, and grants
 * rewards once the game server accepts each receipt. InitializePurchasing builds the catalog and
 * the store answers through OnInitialized or OnInitializeFailed, which raise
 * PurchaseInitCompletedEvent. BuyProductID starts a purchase, and the store calls back into
 * ProcessPurchase or OnPurchaseFailed. ProcessPurchase hands the product to RequestPurchase, which
 * posts it to the server. On success, PurchaseCompleted picks the rewards by the product code's
 * prefix. The store handles are static and must be set before price lookups, buys or restores do
 * anything.
 */
using System.Collections.Generic;

using UnityEngine;

using UnityEngine.UI;

using System;


using UnityEngine.Purchasing;

using Datas;



public class PurchaseManager : Singleton<PurchaseManager>, IStoreListener

{

    /// <summary>
    /// Holds the reason from the latest failed initialization. It is set only in OnInitializeFailed
    /// and is not cleared by a later success.
    /// </summary>
    public InitializationFailureReason initializationFailureReason { get; private set; }



    /// <summary>
    /// Raised with true when the store is ready, or already was, and with false on failure.
    /// Starting as an empty delegate lets it be invoked with no subscribers.
    /// </summary>
    static public Action<bool> PurchaseInitCompletedEvent = delegate (bool a) { };



    /// <summary>
    /// Static, so the handles are shared by all instances. IsInitialized needs both handles to be
    /// set, and only OnInitialized sets them.
    /// </summary>
    private static IStoreController m_StoreController;

    private static IExtensionProvider m_StoreExtensionProvider;



    /// <summary>
    /// Stops a second initialization from starting while one is pending. Both store callbacks clear
    /// it.
    /// </summary>
    bool isInitializing;





    void Start()

    {

    }



    /// <summary>
    /// Keeps the text after the last dot, e.g. "a.b.dia100" gives "dia100". With no dot,
    /// LastIndexOf returns -1, so the whole id comes back.
    /// </summary>
    static string GetProductCodeName(string id)

    {

        return id.Substring(id.LastIndexOf('.') + 1);

    }





    /// <summary>
    /// Returns the code unchanged. AddProduct and every WithID lookup pass through it, so the
    /// catalog and the queries use the same ids.
    /// </summary>
    static string GetStoreId(string id)

    {

        return id;

    }



    public void InitializePurchasing()

    {

        // A repeated call after success fires the completion event right away and does not rebuild
        // the store.
        if (IsInitialized())

        {

            PurchaseInitCompletedEvent(true);

            return;

        }



        if (isInitializing)

        {

            return;

        }



        isInitializing = true;



        if (!AccountManager.Instance.isLogin)

        {

            return;

        }



        // Each upgrade row priced in real money is registered as a consumable, so the store
        // catalog is the Money-typed rows of the upgrade table.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());



        foreach (Datas.UpgradeBase item in DataManager.Instance.upgradeBases.Values)

        {

            if (item.jewelType == Jewel.Type.Money)

            {

                builder.AddProduct(GetStoreId(item.code), ProductType.Consumable);

            }

        }



        // Asynchronous: the outcome arrives later through OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);

    }



    public bool IsInitialized()

    {

        return m_StoreController != null && m_StoreExtensionProvider != null;

    }



    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)

    {

        Debug.Log("OnInitialized: PASS");



        m_StoreController = controller;

        m_StoreExtensionProvider = extensions;



        isInitializing = false;



        PurchaseInitCompletedEvent(true);

    }





    public void OnInitializeFailed(InitializationFailureReason error)

    {

        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);



        GameManager.Instance.LogEvent("PurchaseError", "Init:" + error.ToString());



        // Clearing the flag lets a later InitializePurchasing call try again.
        isInitializing = false;

        initializationFailureReason = error;



        PurchaseInitCompletedEvent(false);

    }





    public void RestorePurchases()

    {

        if (!IsInitialized())

        {

            Debug.Log("RestorePurchases FAIL. Not initialized.");

            GameManager.Instance.LogEvent("PurchaseError", "Restore:NoInit");

            return;

        }



        // Only Apple platforms get a restore. Restored transactions come back through
        // ProcessPurchase, and the callback result only reports that the request ran.
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)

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







    /// <summary>
    /// Returns "0" when the store isn't ready or the id is not in the catalog.
    /// </summary>
    public string GetProductPriceText(string id)

    {

        if (IsInitialized())

        {

            Product product = m_StoreController.products.WithID(GetStoreId(id));

            if (product != null)

            {

                // 원화 변환시 특정보정치 적용

                if (product.metadata.isoCurrencyCode == "KRW")

                {

                    // For Korean won the localized price is scaled by 1.1 before formatting, e.g.
                    // 1000 becomes 1100. Other currencies use the store's own price string.
                    return "₩" + CurrencyConverter.ToCurrency((double)product.metadata.localizedPrice * 1.1f);



                }

                else

                {

                    return product.metadata.localizedPriceString;

                }

            }

        }



        return "0";

    }



    public void BuyProductID(string id)

    {

        if (IsInitialized())

        {

            Product product = m_StoreController.products.WithID(GetStoreId(id));

            Debug.Log(string.Format("Purchasing Start: '{0}'", id));



            if (product != null && product.availableToPurchase)

            {

                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));



                // Opens a loading state that ProcessPurchase or OnPurchaseFailed closes once the
                // store answers.
                PrefabSingleton<LoadingPanel>.Instance.StartProcess();



                //IAP  구매시작

                m_StoreController.InitiatePurchase(product);

            }

            // Otherwise ...

            else

            {

                // ... report the product look-up failure situation  

                Debug.Log("BuyProductID: (" + id + ") FAIL. Not purchasing product, either is not found or is not available for purchase");



                GameManager.Instance.LogEvent("PurchaseError", "ErrorID");

            }

        }

        // Otherwise ...

        else

        {

            // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or retrying initialization.    



            Debug.Log("BuyProductID FAIL. Not initialized.");



            GameManager.Instance.LogEvent("PurchaseError", "NoInit");

        }

    }





    /// <summary>

    /// IStoreListener

    /// </summary>

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)

    {

        Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));



        // Granting waits for the server round trip in RequestPurchase, but this method returns
        // Complete without waiting for it. The EndProcess below closes the loading state opened in
        // BuyProductID.
        RequestPurchase(args.purchasedProduct);



        PrefabSingleton<LoadingPanel>.Instance.EndProcess();





        return PurchaseProcessingResult.Complete;

    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)

    {

        GameManager.Instance.LogEvent("PurchaseError", failureReason.ToString());

        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));



        // Closes the loading state opened in BuyProductID when the store reports a cancel or an
        // error.
        PrefabSingleton<LoadingPanel>.Instance.EndProcess();

    }



    /// <summary>
    /// Posts the transaction to the server and grants items only when the server answers Success.
    /// showErrorPopup gates the popups for the processed, duplicate and receipt-hash errors, but
    /// not the unknown-error message.
    /// </summary>
    void RequestPurchase(Product product, bool showErrorPopup = true)

    {

        PrefabSingleton<LoadingPanel>.Instance.StartProcess();



        Debug.Log("OnProductPurchased Request start");



        MFHttpManager.Instance.Request(

            GameManager.GetServerUrl() + "buy_diamond.php",

            new Dictionary<string, object>()

            {

                { "orderId", product.transactionID },

                { "SKU", product.definition.id },

                { "receipt", product.receipt },

                { "priceCode", product.metadata.isoCurrencyCode },

                { "price", product.metadata.localizedPrice },

                { "type", product.definition.type },

            },

            (networkData) =>

            {

                if (networkData.errorCode == NetworkData.ErrorCode.Success)

                {

                    PurchaseCompleted(product);

                }

                else if (networkData.errorCode == NetworkData.ErrorCode.NetworkTimeoutPurchaseError || networkData.errorCode == NetworkData.ErrorCode.NetworkErrorPurchaseError)

                {

                    // On a network error the player is offered a retry. Returning here skips
                    // ConfirmPendingPurchase and EndProcess, so the transaction stays pending
                    // until a retry reaches another outcome.
                    GameManager.Instance.ShowNetworkReportAndRetryPopup(product.transactionID + " - " + product.definition.id, () =>

                    {

                        // The retry opens its own loading state inside RequestPurchase. The
                        // EndProcess that follows closes the one opened by this attempt.
                        RequestPurchase(product, showErrorPopup);

                        PrefabSingleton<LoadingPanel>.Instance.EndProcess();

                    });

                    return;

                }

                else if (networkData.errorCode == NetworkData.ErrorCode.NoneTransactionId)

                {

                    if (showErrorPopup)

                    {

                        //이미 처리된 결제 정보입니다. 설정>오류신고 기능으로 문의메일 부탁드립니다.

                        MFMsgBox.Show(Localization.Format("이미 처리된 결제 정보입니다. '설정>오류신고'기능으로 문의메일 부탁드립니다"), string.Empty);

                    }

                }

                else if (networkData.errorCode == NetworkData.ErrorCode.ReceiptHashError)

                {

                    if (showErrorPopup)

                    {

                        GameManager.Instance.DetectedHack(true, 10, "PR");

                    }

                }

                else if (networkData.errorCode == NetworkData.ErrorCode.DuplicateTransactionId)

                {

                    if (showErrorPopup)

                    {

                        MFMsgBox.Show(Localization.Format("이미 지급된 결제 정보입니다. '설정>오류신고'기능으로 문의메일 부탁드립니다"), string.Empty);

                    }

                }

                else

                {

                    MFMsgBox.Show(Localization.Format("알수없는 오류가 발생하였습니다. '설정>오류신고'기능으로 문의메일 부탁드립니다"), string.Empty);

                }



                // Every outcome except the network-retry path confirms the transaction with the
                // store, including the error outcomes that grant nothing.
                m_StoreController.ConfirmPendingPurchase(product);





                PrefabSingleton<LoadingPanel>.Instance.EndProcess();



            }, false, MFHttpManager.CachePolicy.None);



    }



    /// <summary>
    /// Logs the purchased product first when writeLog is set, then grants by the product's
    /// definition id.
    /// </summary>
    void PurchaseCompleted(Product product, bool writeLog = true)

    {

        if (writeLog)

        {

            GameManager.Instance.LogItem(product);

        }

        PurchaseCompleted(product.definition.id, writeLog);

    }

    /// <summary>
    /// Grants rewards by product id. Matching uses the prefix of the code after the last dot, and
    /// the upgrade row is found by its "." + code suffix, so dia100 pairs with a row ending in
    /// .dia100.
    /// </summary>
    public void PurchaseCompleted(string fullCodeString, bool writeLog = true)

    {

        string codeString = GetProductCodeName(fullCodeString);



        UpgradeBase upgradeBase = UpgradeBase.GetBaseEndsWith("." + codeString);

        if (codeString.StartsWith("dia"))

        {

            double value = upgradeBase.GetValue();

            double customValue = upgradeBase.GetCustomValue();

            // The bonus is truncated toward zero. With value 100 and customValue 0.5 this gives
            // 50; a VIP rate of 0.1 adds RoundToInt(10) = 10, so 160 diamonds are granted.
            int standardValue = (int)(value * customValue);



            Player.main.AddJewel(value + standardValue + Mathf.RoundToInt((float)value * Player.main.GetVipRate()), Jewel.Type.Diamond, string.Empty, codeString);





            MailData mailEvent;

            // When a PurchaseEvent mail event is loaded, equipment pieces are added as value times
            // its rewardValue, truncated, e.g. 100 × 0.2 gives 20.
            if (DataManager.Instance.mailEvents.TryGetValue("PurchaseEvent", out mailEvent))

            {

                Player.main.AddJewel((int)(value * mailEvent.rewardValue), Jewel.Type.EquipPiece, string.Empty, codeString);

            }





            //구매가 완료되었습니다.

            //Completed your purchase

            MFMsgBox.Show(Localization.Format("구매가 완료되었습니다."), string.Empty);

            // Each recognised branch levels up the matched upgrade row after granting.
            upgradeBase.LevelUp();

        }

        else if (codeString.StartsWith("skypack"))

        {

            double value = upgradeBase.GetValue();

            double customValue = upgradeBase.GetCustomValue();



            Player.main.AddJewel(value, Jewel.Type.Diamond, string.Empty, codeString);

            Player.main.AddJewel(customValue, Jewel.Type.SkyStone, string.Empty, codeString);



            //구매가 완료되었습니다.

            //Completed your purchase

            MFMsgBox.Show(Localization.Format("구매가 완료되었습니다."), string.Empty);

            upgradeBase.LevelUp();

        }

        else if (codeString.StartsWith("beginnerpack") || codeString.StartsWith("premiumpack") || codeString.StartsWith("masterpack"))

        {

            double value = upgradeBase.GetValue();

            double customValue = upgradeBase.GetCustomValue();



            Player.main.AddJewel(value, Jewel.Type.Diamond, string.Empty, codeString);

            Player.main.AddJewel(customValue, Jewel.Type.HeroBook, string.Empty, codeString);

            Player.main.AddJewel(customValue, Jewel.Type.WpnStone, string.Empty, codeString);



            //구매가 완료되었습니다.

            //Completed your purchase

            MFMsgBox.Show(Localization.Format("구매가 완료되었습니다."), string.Empty);

            upgradeBase.LevelUp();

        }

        else if (codeString.StartsWith("heropack"))

        {

            double value = upgradeBase.GetValue();

            double customValue = upgradeBase.GetCustomValue();



            Player.main.AddJewel(value, Jewel.Type.Diamond, string.Empty, codeString);

            Player.main.AddJewel(customValue, Jewel.Type.HeroBook, string.Empty, codeString);



            //구매가 완료되었습니다.

            //Completed your purchase

            MFMsgBox.Show(Localization.Format("구매가 완료되었습니다."), string.Empty);

            upgradeBase.LevelUp();

        }

        else if (codeString.StartsWith("noads"))

        {

            MFMsgBox.Show(Localization.Format("VIP버전이 적용되었습니다."), string.Empty);



            upgradeBase.LevelUp();

            // Sets a refresh flag on DungeonWeekList after the VIP purchase.
            DungeonWeekList.isNeedAllRefresh = true;

        }

        else if (codeString.StartsWith("dailypack"))

        {

            // Restarts the daily pack from server time with its reward counter reset to zero.
            Player.main.dailyPackStart = MFHttpManager.ServerNow;

            Player.main.dailyPackReward = 0;





            //구매가 완료되었습니다.

            //Completed your purchase

            MFMsgBox.Show(Localization.Format("구매가 완료되었습니다."), string.Empty);

            upgradeBase.LevelUp();

        }

        else

        {

            MFMsgBox.Show(Localization.Format("오류!\n알수없는 상품"), string.Empty);

            // An unrecognised code grants nothing and suppresses the Purchase analytics event
            // below.
            writeLog = false;

        }





        if (writeLog)

        {

            GameManager.Instance.LogEvent("Purchase", codeString);

        }
    }
}
