// Stand-in for Unibill.PurchaseEvent (Unibill billing): a completed purchase, which only Unibiller.CompletePurchaseForTest makes.
namespace Unibill
{
    public class PurchaseEvent
    {
        public PurchasableItem PurchasedItem { get; private set; }
        public string Receipt { get; private set; }

        internal PurchaseEvent(PurchasableItem pItem, string pReceipt)
        {
            PurchasedItem = pItem;
            Receipt = pReceipt;
        }
    }
}
