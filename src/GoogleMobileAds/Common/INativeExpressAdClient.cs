/*
 * Platform backends for a native express ad view implement this. The view is created with an ad
 * unit ID, size and position, then ads are loaded into it, and it can be shown, hidden and finally
 * destroyed. Outcomes arrive through the five events, since every method returns void.
 */
using System;

using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
    // INativeExpressAdClient defines the API for a Native Express AdView. This object is reponsible for client calls to create and destory the AdView, load
    // native express ads, and perform other functions related to AdView.
    internal interface INativeExpressAdClient
    {
        // Gets and sets the NativeExpressAdView events that can be hooked into.
        event System.EventHandler<EventArgs> OnAdLoaded;
        /// <summary>
        /// The failure event is the only one with details, in AdFailedToLoadEventArgs; the others
        /// use plain EventArgs.
        /// </summary>
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        event System.EventHandler<EventArgs> OnAdOpening;
        event System.EventHandler<EventArgs> OnAdClosed;
        event System.EventHandler<EventArgs> OnAdLeavingApplication;

        // Creates a platform-specific AdNativeExpressAdView object.
        void CreateNativeExpressAdView(string adUnitId, AdSize adSize, AdPosition position);

        // Loads a new native express ad.
        void LoadAd(AdRequest request);

        // Shows the created AdNativeExpressAdView adObject as defined in the CreateAdNativeExpressAdView call.
        void ShowNativeExpressAdView();

        // Hides a created NativeExpressAdView instance.
        void HideNativeExpressAdView();

        // Destroys the created adObject instance.
        void DestroyNativeExpressAdView();
    }
}
