// Stand-in for Unibill.ProductDefinition (Unibill billing): a product id handed to Unibiller.Initialise.
namespace Unibill
{
    public class ProductDefinition
    {
        public readonly string Id;
        public readonly PurchaseType Type;

        public ProductDefinition(string id, PurchaseType type)
        {
            Id = id;
            Type = type;
        }
    }
}
