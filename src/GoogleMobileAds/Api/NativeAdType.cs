/*
 * Native ad formats; a custom template is the only one listed.
 */
namespace GoogleMobileAds.Api
{
    // Native ad formats enum. This is equivalent to the GADNativeAdType.
    public enum NativeAdType
    {
        CustomTemplate,
    }
}
