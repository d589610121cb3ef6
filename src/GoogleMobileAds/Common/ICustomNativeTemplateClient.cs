using System.Collections.Generic;

namespace GoogleMobileAds.Common
{
    // ICustomNativeTemplateClient defines the API for custom native ad formats.
    //
    // Ad formats not defined directly by the SDK are known as custom native formats.  Ad formats are
    // defined in the AdMob front-end and assets in these ad formats can be accessed using this
    // interface.
    internal interface ICustomNativeTemplateClient
    {
        // Gets the ad's template ID.  This distinguishes it from other custom native ad formats.
        string GetTemplateId();

        // Gets the ad's image associated with the key as a byte array.
        byte[] GetImageByteArray(string key);

        // Gets a list of all the ad's available assets.
        List<string> GetAvailableAssetNames();

        // Gets the ad's text associated with the key.
        string GetText(string key);

        // Performs a click on an ad asset.
        void PerformClick(string assetName);

        // Record that an impression has occurred on the ad.
        void RecordImpression();
    }
}
