/*
 * Keeps a static code-to-text table that Get and Format read throughout the game. Awake records
 * the device language and its code, then seeds a few built-in strings in Korean or English.
 * SetLocalizations later replaces the whole table and sets isInit. Font switching picks a font and
 * line spacing from the language and applies them to every Text under the scene's canvases, and
 * also to the UI prefabs after SetLocalizations; it reruns on every scene load.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using global::System.Text;
using UnityEngine.UI;

using MiniJSON;
using UnityEngine.SceneManagement;

public class Localization : Singleton<Localization>
{
    /// <summary>
    /// Static, so the table is shared by all callers; the keys are the source strings passed to Get
    /// and Format.
    /// </summary>
    static Dictionary<string, string> localizations = new Dictionary<string, string>();

    /// <summary>
    /// Becomes true only after SetLocalizations runs, not after the built-in strings are seeded.
    /// </summary>
    public static bool isInit { get; private set; }

    public SystemLanguage systemLanguage { get; private set; }
    public string localCode { get; private set; }

    void Awake()
    {
        InitLanguage(Application.systemLanguage);
    }

    /// <summary>
    /// Adds or overwrites keys without clearing the table. For Korean, each key maps to itself;
    /// every other language gets English text.
    /// </summary>
    public void InitLanguage(SystemLanguage language)
    {
        systemLanguage = language;
        localCode = Get2LetterISOCodeFromSystemLanguage(language);

        if (systemLanguage == SystemLanguage.Korean)
        {
            localizations["네트웍 오류가 발생하였습니다.\n네트웍 연결상태를 확인하신 후 다시 시도해 주세요."] = "네트웍 오류가 발생하였습니다.\n네트웍 연결상태를 확인하신 후 다시 시도해 주세요.";
            localizations["확인"] = "확인";
            localizations["취소"] = "취소";
            localizations["닫기"] = "닫기";
            localizations["재시도"] = "재시도";
            localizations["연결테스트"] = "연결테스트";
            localizations["오류신고"] = "오류신고";
            localizations["비정상적인 플레이나 프로그램이 감지되었습니다"] = "비정상적인 플레이나 프로그램이 감지되었습니다";
        }
        else
        {
            localizations["네트웍 오류가 발생하였습니다.\n네트웍 연결상태를 확인하신 후 다시 시도해 주세요."] = "A network error has occurred.\nPlease check your network connection and try again.";
            localizations["확인"] = "OK";
            localizations["취소"] = "Cancel";
            localizations["닫기"] = "Close";
            localizations["재시도"] = "Retry";
            localizations["연결테스트"] = "Network Check";
            localizations["오류신고"] = "Error Report";
            localizations["비정상적인 플레이나 프로그램이 감지되었습니다"] = "Detected cheating or unacceptable programs";
        }
    }

    /// <summary>
    /// Clears the table first, so the built-in strings are lost unless the list supplies them
    /// again. Each entry must have a "code", or KeyNotFoundException is thrown. A missing "text"
    /// stores an empty string, and a duplicate code keeps the last text. Fonts are then reapplied,
    /// prefabs included.
    /// </summary>
    public static void SetLocalizations(Dictionary<string, object>[] localizationList)
    {
        localizations.Clear();
        foreach (var dictionary in localizationList)
        {
            string key = dictionary["code"].ToString();
            object text = string.Empty;
            if (dictionary.TryGetValue("text", out text))
            {
                localizations[key] = text.ToString();
            }
            else
            {
                localizations[key] = string.Empty;
            }
        }

        ChangeFontUI(true);

        isInit = true;
    }

    /// <summary>
    /// A found key returns its stored text, even an empty one. A missing key returns defaultString
    /// without logging, or else logs an error and returns the code itself. For example, Get("닫기")
    /// in English after Awake returns "Close".
    /// </summary>
    public static string Get(string code, string defaultString = null)
    {
        string result = null;
        if (localizations.TryGetValue(code, out result))
        {
            return result;
        }
        else
        {
            if (defaultString != null)
            {
                return defaultString;
            }
            Debug.LogError("Not Found code(" + code + ")");
            return code;
        }
    }
    /// <summary>
    /// With no args, this is a plain Get. If string.Format throws, for example on "{1}" with one
    /// argument, the error is logged and the raw code is returned instead of the translated text.
    /// </summary>
    public static string Format(string code, params object[] args)
    {
        try
        {
            if (args.Length == 0)
            {
                return Get(code);
            }
            return string.Format(Get(code), args);
        }
        catch
        {
            Debug.LogError("Localizing Error(" + code + ")");
        }
        return code;
    }

    /// <summary>
    /// Inactive children are included. The dynamic font is used for text of size 30 or more,
    /// best-fit, non-normal style or a &lt;size tag. For example, bold 24 uses the dynamic font,
    /// while plain 24 with no tag uses the regular one. Line spacing is set on all texts.
    /// </summary>
    static void ChangeText(GameObject[] uiObjects, Font nextFont, Font nextFontDynamic, float lineSpacing)
    {
        foreach (GameObject uiObject in uiObjects)
        {
            var components = uiObject.transform.GetComponentsInChildren<Text>(true);
            foreach (var text in components)
            {
                if (text.fontSize >= 30 || text.resizeTextForBestFit || text.fontStyle != FontStyle.Normal || text.text.IndexOf("<size") >= 0)
                {
                    text.font = nextFontDynamic;
                }
                else
                {
                    text.font = nextFont;
                }
                text.lineSpacing = lineSpacing;
            }
        }
    }

    /// <summary>
    /// Japanese uses its own font at spacing 1; the Chinese variants and Portuguese use other fonts
    /// at 0.7; every other language uses the default at 1.
    /// </summary>
    public static void ChangeFontUI(bool withPrefabs = false)
    {
        if (Singleton<Localization>.Instance.systemLanguage == SystemLanguage.Japanese)
        {
            //일본어는 별도 폰트 적용
            ChangeFontUI("SpoqaHanSansJPBold", 1f, withPrefabs);
        }
        else if (Singleton<Localization>.Instance.systemLanguage == SystemLanguage.Chinese || Singleton<Localization>.Instance.systemLanguage == SystemLanguage.ChineseSimplified || Singleton<Localization>.Instance.systemLanguage == SystemLanguage.ChineseTraditional)
        {
            //중국어 Noto Sans로 폰트 적용
            ChangeFontUI("NotoSansCJKsc-Bold", 0.7f, withPrefabs);
        }
        else if (Singleton<Localization>.Instance.systemLanguage == SystemLanguage.Portuguese)
        {
            //포루투칼어 Noto Sans로 폰트 적용
            ChangeFontUI("NotoSans-Bold", 0.7f, withPrefabs);
        }
        else
        {
            ChangeFontUI("SpoqaHanSansBold", 1f, withPrefabs);
        }
    }

    /// <summary>
    /// Loads "Font/&lt;name&gt;" and "Font/&lt;name&gt;_Dynamic", and uses the dynamic font for
    /// both cases if the regular one is missing. FindObjectsOfType returns only active canvases.
    /// The prefab pass changes the loaded prefab assets, so objects created from them later get the
    /// new font.
    /// </summary>
    public static void ChangeFontUI(string fontName = "SpoqaHanSansBold", float lineSpacing = 1.0f, bool withPrefabs = false)
    {
        Font nextFont = Resources.Load<Font>("Font/" + fontName);
        Font nextFontDynamic = Resources.Load<Font>("Font/" + fontName + "_Dynamic");

        if (nextFont == null)
        {
            nextFont = nextFontDynamic;
        }

        var canvases = FindObjectsOfType<Canvas>();
        ChangeText(Array.ConvertAll(canvases, item => item.gameObject), nextFont, nextFontDynamic, lineSpacing);
        if (withPrefabs)
        {
            GameObject[] uiObjects = Resources.LoadAll<GameObject>("Prefabs/UI");
            ChangeText(uiObjects, nextFont, nextFontDynamic, lineSpacing);
        }
    }

    void OnEnable()
    {
        SceneManager.sceneLoaded += OnLevelFinishedLoading;
    }

    void OnDisable()
    {
        SceneManager.sceneLoaded -= OnLevelFinishedLoading;
    }

    /// <summary>
    /// Reapplies fonts to the new scene's canvases only; the prefab pass is left to
    /// SetLocalizations.
    /// </summary>
    void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
    {
        ChangeFontUI(false);
    }

    /// <summary>
    /// Any language not listed falls back to "en". Generic Chinese maps to "zh-Hans", and Hebrew
    /// and Indonesian use "iw" and "in". The result becomes localCode, which ShowTestWebPage sends.
    /// </summary>
    public static string Get2LetterISOCodeFromSystemLanguage(SystemLanguage lang)
    {
        string code = "en";
        switch (lang)
        {
            case SystemLanguage.Afrikaans: code = "af"; break;
            case SystemLanguage.Arabic: code = "ar"; break;
            case SystemLanguage.Basque: code = "eu"; break;
            case SystemLanguage.Belarusian: code = "be"; break;
            case SystemLanguage.Bulgarian: code = "bg"; break;
            case SystemLanguage.Catalan: code = "ca"; break;
            case SystemLanguage.Chinese: code = "zh-Hans"; break;
            case SystemLanguage.ChineseSimplified: code = "zh-Hans"; break;
            case SystemLanguage.ChineseTraditional: code = "zh-Hant"; break;
            case SystemLanguage.Czech: code = "cs"; break;
            case SystemLanguage.Danish: code = "da"; break;
            case SystemLanguage.Dutch: code = "nl"; break;
            case SystemLanguage.English: code = "en"; break;
            case SystemLanguage.Estonian: code = "et"; break;
            case SystemLanguage.Faroese: code = "fo"; break;
            case SystemLanguage.Finnish: code = "fi"; break;
            case SystemLanguage.French: code = "fr"; break;
            case SystemLanguage.German: code = "de"; break;
            case SystemLanguage.Greek: code = "el"; break;
            case SystemLanguage.Hebrew: code = "iw"; break;
            case SystemLanguage.Hungarian: code = "hu"; break;
            case SystemLanguage.Icelandic: code = "is"; break;
            case SystemLanguage.Indonesian: code = "in"; break;
            case SystemLanguage.Italian: code = "it"; break;
            case SystemLanguage.Japanese: code = "ja"; break;
            case SystemLanguage.Korean: code = "ko"; break;
            case SystemLanguage.Latvian: code = "lv"; break;
            case SystemLanguage.Lithuanian: code = "lt"; break;
            case SystemLanguage.Norwegian: code = "no"; break;
            case SystemLanguage.Polish: code = "pl"; break;
            case SystemLanguage.Portuguese: code = "pt"; break;
            case SystemLanguage.Romanian: code = "ro"; break;
            case SystemLanguage.Russian: code = "ru"; break;
            case SystemLanguage.SerboCroatian: code = "sh"; break;
            case SystemLanguage.Slovak: code = "sk"; break;
            case SystemLanguage.Slovenian: code = "sl"; break;
            case SystemLanguage.Spanish: code = "es"; break;
            case SystemLanguage.Swedish: code = "sv"; break;
            case SystemLanguage.Thai: code = "th"; break;
            case SystemLanguage.Turkish: code = "tr"; break;
            case SystemLanguage.Ukrainian: code = "uk"; break;
            case SystemLanguage.Unknown: code = "en"; break;
            case SystemLanguage.Vietnamese: code = "vi"; break;
        }
        return code;
    }
}
