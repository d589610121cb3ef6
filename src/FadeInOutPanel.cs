using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 화면 전체 페이드 인/아웃 패널
/// </summary>
public class FadeInOutPanel : MonoBehaviour
{
    public Image fadeImage;
    public float seconds = 0.5f;

    System.Action FadeEndEvent = () => { };

    /// <summary>
    /// 페이드인 준비 (검은 화면)
    /// </summary>
    public void FadeInReady()
    {
        StopAllCoroutines();
        gameObject.SetActive(true);
        fadeImage.color = new Color(0, 0, 0, 1);
    }

    /// <summary>
    /// 검은 화면에서 밝아진다
    /// </summary>
    public void FadeIn(System.Action fadeEndEvent = null)
    {
        StartFade(fadeEndEvent, 0f);
    }

    /// <summary>
    /// 검은 화면으로 어두워진다
    /// </summary>
    public void FadeOut(System.Action fadeEndEvent = null)
    {
        StartFade(fadeEndEvent, 1f);
    }

    void StartFade(System.Action fadeEndEvent, float targetAlpha)
    {
        StopAllCoroutines();
        gameObject.SetActive(true);
        FadeEndEvent = fadeEndEvent;
        StartCoroutine(StartFadeAlpha(targetAlpha));
    }

    IEnumerator StartFadeAlpha(float targetAlpha)
    {
        float fadeAlpha = fadeImage.color.a;
        float alphaPlus = 1f / seconds;
        while (fadeAlpha != targetAlpha)
        {
            yield return null;
            fadeAlpha = Mathf.MoveTowards(fadeAlpha, targetAlpha, alphaPlus * Time.unscaledDeltaTime);
            fadeImage.color = new Color(0, 0, 0, fadeAlpha);
        }

        // 밝아지면 터치를 막지 않도록 숨긴다
        if (targetAlpha == 0f)
        {
            gameObject.SetActive(false);
        }

        if (FadeEndEvent != null)
        {
            FadeEndEvent();
        }
    }
}
