namespace GoogleMobileAds.Api
{
    // ICustomInAppPurchase is equivalent to the GADCustomInAppPurchase interface.
    // While GADResultHandler (a pure virtual class) can be used in C#, we do not currently support
    // a robust implementation. This interface can be implemented to mimic the SDK's iOS interface.
    public interface ICustomInAppPurchase
    {
        // Gets the Product ID.
        string ProductId { get; }

        // Call to indicate that your app has dealt with the purchase and the Google Mobile Ads SDK can
        // finish resolving its state.
        void RecordResolution(PurchaseResolutionType resolution);
    }
}
