// Stand-in for Unibill's Unibill.Impl namespace: the PurchaseType of a PurchasableItem.
namespace Unibill.Impl
{
    public enum PurchaseType { NonConsumable }
}
