/*
 * Outcomes of an in-app purchase; Failure is first, so it is the default value zero.
 */
namespace GoogleMobileAds.Api
{
    // PurchaseResolutionType describes the resolution of an in app purchase as communicated by the
    // ResultHandlerInternal callback. This is equivalent to the
    // GADPurchaseResolutionType enum.
    public enum PurchaseResolutionType
    {
        Failure,
        Success,
        Cancelled,
        InvalidProduct,
    }
}
