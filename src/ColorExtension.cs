using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public static class ColorExtension
{
    public static string ConvertToHex(this Color color)
    {
        return string.Format("#{0:X2}{1:X2}{2:X2}", (int)(color.r * 255f), (int)(color.g * 255f), (int)(color.b * 255f));
    }

    public static string ConvertColorText(this string text, string hex)
    {
        return string.Format("<color={0}>{1}</color>", hex, text);
    }
    public static string ConvertColorText(this string text, Color color)
    {
        return text.ConvertColorText(color.ConvertToHex());
    }

    public static string ConvertColorText(this ObscuredString text, Color color)
    {
        return ((string)text).ConvertColorText(color);
    }
}
