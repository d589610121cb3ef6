/*
 * Platform banner backends implement this so the AdView code stays platform-neutral. Following the
 * comments below, a banner is created first, then loaded, shown or hidden, and destroyed last.
 * Load results and user interaction come back through the five events rather than through return
 * values.
 */
using System;

using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
    // IBannerClient is a client interface for creating, destroying and performing other
    // functionality on a banner view. Different platforms will provide a platform-specific instance
    // of this interface which will be used by the AdView object to make calls through.
    internal interface IBannerClient
    {
        // Gets and sets the BannerView events that can be hooked into.
        event EventHandler<EventArgs> OnAdLoaded;
        /// <summary>
        /// Only failures carry details, in AdFailedToLoadEventArgs; the other events send plain
        /// EventArgs.
        /// </summary>
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        event EventHandler<EventArgs> OnAdOpening;
        event EventHandler<EventArgs> OnAdClosed;
        event EventHandler<EventArgs> OnAdLeavingApplication;

        // Creates a platform-specific BannerView object.
        void CreateBannerView(string adUnitId, AdSize adSize, AdPosition position);

        // Loads a new ad on the BannerView.
        void LoadAd(AdRequest request);

        // Shows the created BannerView adObject as defined.
        void ShowBannerView();

        // Hides the created BannerView.
        void HideBannerView();

        // Destroys the created BannerView.
        void DestroyBannerView();
    }
}
