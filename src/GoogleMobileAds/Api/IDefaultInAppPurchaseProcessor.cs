namespace GoogleMobileAds.Api
{
    // IDefaultInAppPurchaseProcessor is equivalent to the
    // GADDefaultInAppPurchaseProcessor interface. The class must implement the following functions.
    // AndroidPublicKey - sets the Android's public key via the callback by overriding the property.
    public interface IDefaultInAppPurchaseProcessor
    {
        // Call to process in app purchase on android before providing the feature and calling
        // result handler to finish the purchase on Android.
        void ProcessCompletedInAppPurchase(IInAppPurchaseResult result);

        // Call to validate the purchase result on Android.
        bool IsValidPurchase(string sku);

#if UNITY_ANDROID
        // Call to set the android's public key.
        string AndroidPublicKey { get; }
#endif
    }
}
