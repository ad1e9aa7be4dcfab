// Stand-in for Unibill's purchase result types (namespace Unibill): PurchaseEvent,
// PurchaseFailedEvent and PurchaseFailureReason, as the game's scripts read them.
namespace Unibill
{
    public enum PurchaseFailureReason { ITEM_ALREADY_OWNED, BILLING_UNAVAILABLE, BILLER_NOT_READY }

    public class PurchaseEvent
    {
        public PurchaseEvent(PurchasableItem purchasedItem, string receipt, string transactionId)
        {
            PurchasedItem = purchasedItem;
            Receipt = receipt;
            TransactionId = transactionId;
        }

        public PurchasableItem PurchasedItem { get; private set; }
        public string Receipt { get; private set; }
        public string TransactionId { get; private set; }
    }

    public class PurchaseFailedEvent
    {
        public PurchaseFailedEvent(PurchasableItem purchasedItem, PurchaseFailureReason reason)
        {
            PurchasedItem = purchasedItem;
            Reason = reason;
        }

        public PurchasableItem PurchasedItem { get; private set; }
        public PurchaseFailureReason Reason { get; private set; }
    }
}
