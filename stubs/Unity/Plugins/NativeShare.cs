// Stands in for the NativeShare plug-in (the phone's share sheet): there is no share sheet here, so sharing is logged.
using UnityEngine;

public class NativeShare
{
    public void ShareText(string text, string subject)
    {
        Debug.Log("NativeShare: " + subject + " " + text);
    }
}
