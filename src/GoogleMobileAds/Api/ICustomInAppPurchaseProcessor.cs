namespace GoogleMobileAds.Api
{
    // ICustomInAppPurchaseProcessor is equivalent to the
    // GADCustomInAppPurchaseProcessor interface.
    public interface ICustomInAppPurchaseProcessor
    {
        // Call to process the purchase. ResultHandler object can be persisted to record resolution
        // of the purchase.
        void ProcessInAppPurchase(ICustomInAppPurchase purchase);
    }
}
