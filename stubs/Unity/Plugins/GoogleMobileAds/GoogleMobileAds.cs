// Stands in for the Google Mobile Ads plug-in (GoogleMobileAds.Api): requests are built and an interstitial can be
// asked to load, but no ad ever loads (IsLoaded stays false). Also the types the plug-in files in src/GoogleMobileAds name.
using System;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public Builder AddTestDevice(string deviceId) { return this; }

            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdSize
    {
        public int Width { get; private set; }
        public int Height { get; private set; }

        public AdSize(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }

    public enum AdPosition { Top, Bottom, TopLeft, TopRight, BottomLeft, BottomRight, Center }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class CustomNativeEventArgs : EventArgs
    {
    }

    public class InterstitialAd
    {
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;

        public InterstitialAd(string adUnitId) { }

        /// <summary>No ad network here: the request never fills.</summary>
        public void LoadAd(AdRequest request) { }

        public bool IsLoaded() { return false; }

        public void Show() { }

        public void Destroy() { }
    }
}
