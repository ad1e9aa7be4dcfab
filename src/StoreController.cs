using UnityEngine;
using Unibill;
using Unibill.Impl;
using System;
using System.Collections;
using LitJson;

public class StoreController : MonoBehaviour
{
    public const string PREMIUM_ID = "com.bradavio.tegmovil.tegpremium_new";
    public const string PREMIUM_ID_OLD = "com.bradavio.tegmovil.tegpremium";

    public const string SUBSCRIPTION_MENSUAL_ID = "com.bradavio.tegmovil.suscripcionareavipjdsteg";
    public const string SUBSCRIPTION_TRIMESTRIAL_ID = "com.bradavio.tegmovil.suscripcionareavipjdsteg_trimestral";
    public const string SUBSCRIPTION_ANNUAL_ID = "com.bradavio.tegmovil.suscripcionareavipjdsteg_anual";

    public const string PACKAGE = "com.bradavio.tegmovil";

    public const string PREMIUM = "Premium";
    public const string SUBSCRIPTION_MENSUAL = "Subscripcion_mensual";
    public const string SUBSCRIPTION_TRIMESTRAL = "Subscripcion_trimestral";
    public const string SUBSCRIPTION_ANNUAL = "Subscripcion_anual";

    public GameObject paymentMethods;

    public bool showSuccessPopup;

    private Action<bool> successCallback;
    private Action<PurchaseFailedEvent> failCallback;

    public string itemSelected;

    public static StoreController instance;

    public static StoreController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(StoreController)) as StoreController;
            }

            return instance;
        }
    }

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this);
        }
        else if (instance != this)
        {
            GameObject.Destroy(gameObject);
        }
    }

    void Start()
    {
        Unibiller.onPurchaseCompleteEvent += onPurchased;
        Unibiller.onPurchaseFailed += onFail;
        Unibiller.onTransactionsRestored += onTransactionsRestored;
        showSuccessPopup = false;

        Unibiller.restoreTransactions();
    }

    public string getLocalizedPriceString(string id)
    {
#if UNITY_ANDROID
        return Unibiller.GetPurchasableItemById(id).localizedPriceString;
#else
        return "test";
#endif
    }

    void OnDestroy()
    {
        Unibiller.onPurchaseCompleteEvent -= onPurchased;
        Unibiller.onPurchaseFailed -= onFail;
        Unibiller.onTransactionsRestored -= onTransactionsRestored;
    }

    private void onTransactionsRestored(bool success)
    {
        Debug.Log("BILLY RESTORED TRANSACTIONS " + success);
        if (MainMenuViewController.Instance != null)
        {
            MainMenuViewController.Instance.RefreshPremiumUI();
        }
    }

    public void Show(string item, Action<bool> successCallback, Action<PurchaseFailedEvent> failCallback)
    {
        if(item == "premium") {
            itemSelected = PREMIUM_ID;
        } else if(item == "subscription_mensual") {
            itemSelected = SUBSCRIPTION_MENSUAL_ID;
        } else if(item == "subscription_trimestrial") {
            itemSelected = SUBSCRIPTION_TRIMESTRIAL_ID;
        } else if(item == "subscription_annual") {
            itemSelected = SUBSCRIPTION_ANNUAL_ID;
        }
        this.successCallback = successCallback;
        this.failCallback = failCallback;
        showSuccessPopup = true;
        purchaseItemByStore();
    }

    public void purchaseItemByCarrier()
    {
        Application.OpenURL("http://www.store.example/personal");
    }

	public void purchaseItemByStore()
	{
        Debug.Log("Trying to buy " + itemSelected);

        GoogleAnalytics.Client.CreateHit(GoogleAnalyticsHitType.EVENT);
        GoogleAnalytics.Client.SetEventCategory("Shopping");
        GoogleAnalytics.Client.SetEventAction("Click");
        GoogleAnalytics.Client.SetEventLabel(GetSimplifiedId(itemSelected));
        GoogleAnalytics.Client.SetUserId("");
        GoogleAnalytics.Client.Send();
        PurchasableItem item = Unibiller.GetPurchasableItemById(itemSelected);
        Widow.Analytics.Analytics.PurchaseStart(
                new Widow.Analytics.AnalyticsBuilder()
                .Add(Widow.Analytics.DataType.ItemName, item.name)
                .Add(Widow.Analytics.DataType.ItemID, item.Id)
                .Add(Widow.Analytics.DataType.Currency, item.isoCurrencySymbol)
                .Add(Widow.Analytics.DataType.ItemAmount, (float)item.priceInLocalCurrency)
        );
        Unibiller.initiatePurchase(item, "");
    }

Hashtable GetActiveItemWithMostRecentExpirationDate(Hashtable json) // returns most recent active item
{

    ArrayList items = json["itemList"] as ArrayList;
    Hashtable mostRecentExpirationItem = null;
    long mostRecentExpirationDate = 0;
    for (int i = 0; i < items.Count; i++)
    {
        Hashtable item = (Hashtable)items[i];
        long expiration = long.Parse(item["expires_date"].ToString());
        if (expiration > DateHelper.DateTimeToUnixTimestamp(DateTime.UtcNow) && expiration > mostRecentExpirationDate)
        {
            mostRecentExpirationDate = expiration;
            mostRecentExpirationItem = item;
        }
    }
    return mostRecentExpirationItem;
}

private void onPurchased(PurchaseEvent e)
    {
        PurchasableItem item = e.PurchasedItem;
        Debug.Log("Purchase OK: " + item.Id);
        Debug.Log("Receipt received, receiptLength=" + e.Receipt.Length);

        if(e.Receipt.Length == 0) {
            Debug.Log("IGNORING PURCHASE BECAUSE RECEIPT IS EMPTY");
            return;
        }

        Hashtable receiptJson = (Hashtable)MiniJsonExtensions.hashtableFromJson(e.Receipt);

        if (item.Id == PREMIUM_ID || item.Id == PREMIUM_ID_OLD) {
            if (PlayerPrefs.HasKey(Premium.STORE_PREMIUM_FLAG)) {
                showSuccessPopup = false;
            }
            PlayerPrefs.SetInt(Premium.STORE_PREMIUM_FLAG, 1);
        }
        else if(item.Id == SUBSCRIPTION_MENSUAL_ID || item.Id == SUBSCRIPTION_TRIMESTRIAL_ID || item.Id == SUBSCRIPTION_ANNUAL_ID) {
            if (Premium.HasSubscription()) {
                showSuccessPopup = false;
            }

            var innerJson = MiniJsonExtensions.hashtableFromJson((string)receiptJson["json"]);
            double purchaseTime = long.Parse(innerJson["purchaseTime"].ToString()) / 1000.0;
            Debug.Log("purchase long.Parse(innerJson[purchaseTime].ToString()): " + long.Parse(innerJson["purchaseTime"].ToString()));
            DateTime date1 = DateHelper.UnixTimeStampToDateTime(purchaseTime);
            DateTime date2 = date1.AddMonths(GetItemMonthDuration(item.Id));
            string token = innerJson["purchaseToken"].ToString();

            PlayerPrefs.SetString(Premium.EXPIRATION_DATE, DateHelper.DateTimeToUnixTimestamp(date2).ToString());
            PlayerPrefs.SetString("PurchaseDate", purchaseTime.ToString());
            PlayerPrefs.SetString("SubscriptionId", item.Id);
            PlayerPrefs.SetString("Token", token);

            if(PlayerPrefs.HasKey("UserDataPrefs")) {
                DorvaVia.Subscription subscription = new DorvaVia.Subscription();
                subscription.userId = Singleton<UserData>.instance.GetUser().id;
                subscription.effectiveDate = date1.ToString();
                subscription.expirationDate = date2.ToString();
                subscription.duration = GetItemMonthDuration(item.Id) != 1 ? GetItemMonthDuration(item.Id) + "MONTHS" : GetItemMonthDuration(item.Id) + "MONTH";
                subscription.subscriptionTypeId = "GooglePlay";
                subscription.recurrent = true;
                subscription.active = true;
                subscription.token = token;
                DorvaVia.ElvitroManager.userServices.CreateSubscription(subscription);

            }
        }
        PlayerPrefs.Save();

        if (showSuccessPopup)
        {
            Debug.LogError("ReceiptJson received");
            string signature = "";
            string receipt = e.Receipt;
            signature = receiptJson["signature"].ToString();
            Debug.LogError("Analytics signature: " + signature);
            receipt = receiptJson["json"].ToString().Replace("\\", "").Replace(" ", "");
            Debug.LogError("Analytics string receipt length: " + receipt.Length);
            SendAnalytics(item, e.TransactionId, receipt, signature);
        }

        if (successCallback != null)
        {
            successCallback(showSuccessPopup);
        }
        else if (MainMenuViewController.Instance != null)
        {
            MainMenuViewController.Instance.RefreshPremiumUI();
        }
    }

    public int GetItemMonthDuration (string itemId) {
        if (itemId == SUBSCRIPTION_MENSUAL_ID) {
            return 1;
        } else if(itemId == SUBSCRIPTION_TRIMESTRIAL_ID) {
            return 3;
        } else if (itemId == SUBSCRIPTION_ANNUAL_ID) {
            return 12;
        }
        return 0;
    }

    private void SendAnalytics(PurchasableItem item, string transactionId, string receipt, string signature)
    {
        AnalyticsManager.instance.SendBusinessEvent(
            item.isoCurrencySymbol,
            (int)(item.priceInLocalCurrency * 100m),
            item.PurchaseType.ToString(),
            item.Id,
            receipt,
            signature
        );
        string paymentMethod = "GooglePlay";
        Widow.Analytics.Analytics.PurchaseSuccess(
                new Widow.Analytics.AnalyticsBuilder()
                .Add(Widow.Analytics.DataType.ItemName, item.name)
                .Add(Widow.Analytics.DataType.ItemID, item.Id)
                .Add(Widow.Analytics.DataType.Currency, item.isoCurrencySymbol)
                .Add(Widow.Analytics.DataType.ItemAmount, (float)item.priceInLocalCurrency)
                .Add(Widow.Analytics.DataType.Game, DorvaVia.BugsBunnyManager.GetGameID())
                .Add(Widow.Analytics.DataType.PaymentMethod, paymentMethod)
                .Add(Widow.Analytics.DataType.Category, "Shopping")
                .Add(Widow.Analytics.DataType.Action, "Compra")
                .Add(Widow.Analytics.DataType.Label, GetSimplifiedId(item.Id))
                .Add(Widow.Analytics.DataType.TransactionId, transactionId)
                .Add(Widow.Analytics.DataType.Affiliation, item.description)
                .Add(Widow.Analytics.DataType.ItemCategory, item.PurchaseType.ToString())

            );
    }

    private string GetSimplifiedId(string itemId) {
        if (itemId == PREMIUM_ID || itemId == PREMIUM_ID_OLD) {
            return PREMIUM;
        } else if (itemId == SUBSCRIPTION_MENSUAL_ID) {
            return SUBSCRIPTION_MENSUAL;
        } else if (itemId == SUBSCRIPTION_TRIMESTRIAL_ID) {
            return SUBSCRIPTION_TRIMESTRAL;
        } else if (itemId == SUBSCRIPTION_ANNUAL_ID) {
            return SUBSCRIPTION_ANNUAL;
        } else {
            return "Error";
        }
    }

    private void PurchaseResultCallback(string message)
    {
        Debug.Log("StoreController: update server premium callback message=" + message);
    }

    private void onFail(PurchaseFailedEvent e)
    {
        Debug.Log("BILLY ON FAIL reason=" + e.Reason);
        if (failCallback != null)
        {
            failCallback(e);
        }
    }
}
