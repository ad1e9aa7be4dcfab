// Stand-in for Unibill's entry point (global class Unibiller) and its global types PurchasableItem
// and UnibillState, as the game's scripts call them. No store is reachable here: the biller is
// ready after Initialise, every purchase fails (onPurchaseFailed, BILLING_UNAVAILABLE) and a
// restore restores nothing. Only a test's own code can make it answer paid, by setting
// Unibiller.TestAnswerPaid = true: then a purchase completes with a Google Play style receipt.
// Events are raised at once, before the call returns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Unibill;
using Unibill.Impl;
using UnityEngine;

public enum UnibillState { SUCCESS, SUCCESS_WITH_ERRORS }

/// <summary>An item of the store. The stand-in knows no prices: 0, in USD.</summary>
public class PurchasableItem
{
    public PurchasableItem(string id, PurchaseType purchaseType = PurchaseType.NonConsumable)
    {
        Id = id;
        name = id;
        description = id;
        PurchaseType = purchaseType;
    }

    public string Id { get; private set; }
    public string name { get; private set; }
    public string description { get; private set; }
    public PurchaseType PurchaseType { get; private set; }
    public decimal priceInLocalCurrency { get { return 0m; } }
    public string isoCurrencySymbol { get { return "USD"; } }
    public string localizedPriceString { get { return "$0.00"; } }
}

public static class Unibiller
{
    /// <summary>
    /// Test hook, read at each purchase: when true the purchase completes as paid. Nothing but a
    /// test's own code sets it.
    /// </summary>
    public static bool TestAnswerPaid;

    public static event Action<UnibillState> onBillerReady;
    public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
    public static event Action<PurchaseFailedEvent> onPurchaseFailed;
    public static event Action<bool> onTransactionsRestored;

    static readonly Dictionary<string, PurchasableItem> items = new Dictionary<string, PurchasableItem>();
    static bool ready;

    /// <summary>Makes the biller ready (onBillerReady SUCCESS); the given items join the catalogue.</summary>
    public static void Initialise(IList<PurchasableItem> runtimeItems)
    {
        if (runtimeItems != null)
            foreach (PurchasableItem item in runtimeItems) items[item.Id] = item;
        ready = true;
        Debug.Log("Unibill: ready (no store here: purchases answer unpaid)");
        if (onBillerReady != null) onBillerReady(UnibillState.SUCCESS);
    }

    /// <summary>The item with that id; an id not yet known is added to the catalogue.</summary>
    public static PurchasableItem GetPurchasableItemById(string id)
    {
        PurchasableItem item;
        if (!items.TryGetValue(id, out item))
        {
            item = new PurchasableItem(id);
            items[id] = item;
        }
        return item;
    }

    public static void initiatePurchase(PurchasableItem purchasableItem, string developerPayload = "")
    {
        if (!ready || !TestAnswerPaid)
        {
            var reason = ready ? PurchaseFailureReason.BILLING_UNAVAILABLE : PurchaseFailureReason.BILLER_NOT_READY;
            string message = ready ? "no store is reachable here" : "Unibiller.Initialise has not been called";
            Debug.Log("Unibill: purchase of " + purchasableItem.Id + " failed: " + reason + " (" + message + ")");
            if (onPurchaseFailed != null) onPurchaseFailed(new PurchaseFailedEvent(purchasableItem, reason));
            return;
        }

        long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        string transactionId = "TEST." + now.ToString(CultureInfo.InvariantCulture);
        var order = new Hashtable
        {
            { "orderId", transactionId },
            { "productId", purchasableItem.Id },
            { "purchaseTime", now },
            { "purchaseState", 0 },
            { "purchaseToken", "test-token-" + now.ToString(CultureInfo.InvariantCulture) },
            { "developerPayload", developerPayload ?? "" }
        };
        string receipt = MiniJSON.jsonEncode(new Hashtable { { "json", MiniJSON.jsonEncode(order) }, { "signature", "TEST-SIGNATURE" } });
        Debug.Log("Unibill: purchase of " + purchasableItem.Id + " answered paid by the test hook");
        if (onPurchaseCompleteEvent != null) onPurchaseCompleteEvent(new PurchaseEvent(purchasableItem, receipt, transactionId));
    }

    /// <summary>Restores nothing: onTransactionsRestored(true) once ready, (false) before.</summary>
    public static void restoreTransactions()
    {
        Debug.Log("Unibill: restore " + (ready ? "done, nothing to restore" : "failed, not initialised"));
        if (onTransactionsRestored != null) onTransactionsRestored(ready);
    }
}
