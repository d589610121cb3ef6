namespace GoogleMobileAds.Api
{
    // IInAppPurchaseResult is equivalent to the GADInAppPurchaseResult interface. The class must
    // implement the following functions:
    // FinishPurchase - Call after finishing all the in app purchase workflows.
    public interface IInAppPurchaseResult
    {
        // Gets the Product ID from the purchase result.
        string ProductId { get; }

        // Call to finish processing the purchase.
        void FinishPurchase();
    }
}
