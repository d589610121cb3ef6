// Stands in for the Google Analytics V4 plug-in: the component on the "Prefabs/GAv4" prefab. It sends nothing;
// each hit is written to the log as one line.
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    public static GoogleAnalyticsV4 instance;

    public string bundleVersion;
    public string bundleIdentifier;

    void Awake()
    {
        instance = this;
    }

    public void StartSession()
    {
        Debug.Log("GA StartSession " + bundleIdentifier + " " + bundleVersion);
    }

    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
        Debug.Log("GA Event " + eventCategory + " / " + eventAction + " / " + eventLabel + " / " + value);
    }

    public void LogException(string exceptionDescription, bool isFatal)
    {
        Debug.Log("GA Exception " + exceptionDescription + (isFatal ? " (fatal)" : string.Empty));
    }

    public void LogItem(string transID, string name, string sku, string category, double price, long quantity, string currencyCode)
    {
        Debug.Log("GA Item " + transID + " " + name + " " + sku + " " + category + " " + price + " x" + quantity + " " + currencyCode);
    }

    public void LogScreen(string title)
    {
        Debug.Log("GA Screen " + title);
    }
}
