// Stand-in for Unibill.PurchasableItem (Unibill billing): a product with no store price, as no store is reached.
namespace Unibill
{
    public class PurchasableItem
    {
        public string Id { get; private set; }
        public string localizedPriceString { get; private set; }
        public string isoCurrencySymbol { get; private set; }
        public decimal priceInLocalCurrency { get; private set; }

        internal PurchasableItem(string pId)
        {
            Id = pId;
        }
    }
}
