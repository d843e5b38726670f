// Stand-in for Unibiller (Unibill billing): starts with the products it is given, but no store is reached, so nothing is ever paid for.
using System;
using System.Collections.Generic;
using Unibill;

public static class Unibiller
{
    public static event Action<UnibillState> onBillerReady;
    public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
    public static event Action<PurchasableItem> onPurchaseFailed;
    public static event Action<bool> onTransactionsRestored;

    // No store dialog is shown, so no purchase is ever cancelled: handlers are dropped.
    public static event Action<PurchasableItem> onPurchaseCancelled
    {
        add { }
        remove { }
    }

    public static bool Initialised { get; private set; }

    public static PurchasableItem[] AllPurchasableItems { get; private set; } = new PurchasableItem[0];

    public static void Initialise(List<ProductDefinition> products)
    {
        List<PurchasableItem> lItems = new List<PurchasableItem>();
        foreach (ProductDefinition lProduct in products)
        {
            lItems.Add(new PurchasableItem(lProduct.Id));
        }
        AllPurchasableItems = lItems.ToArray();
        Initialised = true;
        if (onBillerReady != null)
        {
            onBillerReady(UnibillState.SUCCESS);
        }
    }

    // A purchase always fails: no store takes the payment.
    public static void initiatePurchase(string productId, string developerPayload)
    {
        if (onPurchaseFailed != null)
        {
            onPurchaseFailed(Find(productId));
        }
    }

    // No store answers, so the restore fails.
    public static void restoreTransactions()
    {
        if (onTransactionsRestored != null)
        {
            onTransactionsRestored(false);
        }
    }

    // For tests only: reports the product as bought, as the store would after a payment.
    public static void CompletePurchaseForTest(string productId, string receipt)
    {
        if (onPurchaseCompleteEvent != null)
        {
            onPurchaseCompleteEvent(new PurchaseEvent(Find(productId) ?? new PurchasableItem(productId), receipt));
        }
    }

    private static PurchasableItem Find(string pProductId)
    {
        return Array.Find(AllPurchasableItems, pItem => pItem.Id == pProductId);
    }
}
