// Stand-in for Unibill.PurchaseType (Unibill billing): whether a product can be bought once or again and again.
namespace Unibill
{
    public enum PurchaseType
    {
        Consumable,
        NonConsumable
    }
}
