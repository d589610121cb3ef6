using System;
using System.Text;

/// <summary>
/// 문자열 확장
/// </summary>
public static class StringExtension
{
    /// <summary>
    /// URL 인코딩 (공백은 %20)
    /// </summary>
    public static string EscapeURL(this string text)
    {
        return Uri.EscapeDataString(text);
    }

    /// <summary>
    /// 문자열을 열거형으로
    /// </summary>
    public static T ToEnum<T>(this string text)
    {
        return (T)Enum.Parse(typeof(T), text);
    }

    /// <summary>
    /// 길이 (한글 등 넓은 문자는 2)
    /// </summary>
    public static int LenghtToWide(this string text)
    {
        int length = 0;
        foreach (char c in text)
        {
            length += (c < 0x80) ? 1 : 2;
        }
        return length;
    }

    /// <summary>
    /// 문자나 숫자로만 되어 있는지 (특수문자, 공백 불가)
    /// </summary>
    public static bool IsLangOrDigit(this string text)
    {
        foreach (char c in text)
        {
            if (!char.IsLetterOrDigit(c))
            {
                return false;
            }
        }
        return true;
    }
}
