using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public static class CurrencyConverter
{
    public static readonly string[] koreanCurrencyList
        = new string[]{ "만", "억", "조", "경", "해", "자", "양", "구", "간", "정", "재", "극" };
    public static readonly string[] japanCurrencyList
        = new string[] { "万", "億", "兆", "京", "垓", "秭", "穣", "溝", "澗", "正", "載", "極" };

    static int GetZeroGroupCount(this double value, int zeroCount)
    {
        //지수표기 사용 안함
        string digits = value.ToString("0.") ;
        int length = digits.Length;

        //zeroCount 자리 마다 그룹 개수 증가
        return (length-1) / zeroCount;
    }

    static double ToExtensionCurrency(this double value, int zeroCount, int zeroGroupCount , bool returnRealValue = true)
    {
        double unit = System.Math.Pow(10, zeroCount * zeroGroupCount);
        double unitCount = value / unit;
        if (unitCount >= 100.0f || zeroGroupCount < 1)
            unitCount = System.Math.Round(unitCount);
        else
            unitCount = System.Math.Round(unitCount, 1);

        if (returnRealValue)
            return unitCount * unit;
        else
            return unitCount;
    }

    public static double ToExtensionCurrency(this double value, int zeroCount = 4)
    {
        int zeroGroupCount = value.GetZeroGroupCount(zeroCount);
        return value.ToExtensionCurrency(zeroCount, zeroGroupCount);
    }

    //메인 - 이팩트
    public static string ToExtensionCurrencyString(this double value)
    {
        //나라별 표시 개수 다름.
        switch (Singleton<Localization>.Instance.systemLanguage)
        {
            case SystemLanguage.Korean:
                return value.ToCurrencyString(koreanCurrencyList);
            case SystemLanguage.Japanese:
                return value.ToCurrencyString(japanCurrencyList);
            default:
                return value.ToCommonCurrencyString();
        }
    }

    public static string ToCommonCurrencyString(this double value)
    {
        int zeroGroupCount = value.GetZeroGroupCount(3);
        double view = value.ToExtensionCurrency(3, zeroGroupCount, false);
        string currency;

        //Z 를 넘으면 소문자 a b c ...
        if(zeroGroupCount > 26)
        {
            currency = string.Format("{0}{1}", view, (char)('a' + (zeroGroupCount - 27)));
        }
        else if(zeroGroupCount > 0)
        {
            currency = string.Format("{0}{1}", view, (char)('A' + (zeroGroupCount - 1)));
        }
        else
        {
            currency = view.ToString();
        }

        return currency;
    }

    public static string ToCurrencyString(this double value, string[] currencyList)
    {
        //5,6,7 자리 가운데거 5만 7.84만 으로 바뀌고 앞에 다른 단위로 넘어감
        int zeroGroupCount = value.GetZeroGroupCount(4);
        double view = value.ToExtensionCurrency(4, zeroGroupCount, false);
        string currency;

        //단위 목록보다 큰 것은 영어로 표시 A B 대문자
        if (zeroGroupCount > currencyList.Length)
        {
            currency = string.Format("{0}{1}", view, (char)('A' + (zeroGroupCount - (1 + currencyList.Length))));
        }
        else if(zeroGroupCount > 0)
        {
            currency = string.Format("{0}{1}", view, currencyList[zeroGroupCount - 1]);
        }
        else
        {
            currency = view.ToString();
        }

        return currency;
    }

    public static string ToExtensionCurrencyString(this ObscuredDouble value)
    {
        return ((double)value).ToExtensionCurrencyString();
    }

    //변동폭이 무조건 크고 큰 숫자는 더이상 의미 없지만 보기 Cool 하니까..
    public static string ToCurrency(this double value)
    {
        return value.ToString("#,##0");
    }

    //변동폭이 무조건 크고 큰 숫자는 더이상 의미 없지만 보기 Cool 하니까..
    public static string ToCurrency(this ObscuredDouble value)
    {
        return ((double)value).ToCurrency();
    }

    public static string ToCurrency(this long value)
    {
        return value.ToString("#,##0");
    }
}
