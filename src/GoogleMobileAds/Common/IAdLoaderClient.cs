/*
 * Ad-loader backends take a request through LoadAd and report back only through events: a failure,
 * or a loaded custom native template ad.
 */
using System;

using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
    // IAdLoaderClient is a client interface for loading various ad formats. Each ad format provides its own implementation.
    internal interface IAdLoaderClient
    {

        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        event EventHandler<CustomNativeEventArgs> OnCustomNativeTemplateAdLoaded;

        void LoadAd(AdRequest request);
    }
}
