/*
 * Counts overlapping loading operations and keeps a blocking overlay up until every StartProcess
 * is matched by an EndProcess. Only the first start resets the overlay and starts the animation
 * coroutine. Deactivating the object stops that coroutine, and EndImmediately forces the count to
 * zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoadingPanel : PrefabSingleton<LoadingPanel>
{
    int processCount;
    Image dimImage;
    RectTransform animationBg;
    Image loading1Image;
    Image loading2Image;
    Image loading3Image;
    Image loading4Image;
    Coroutine animationCoroutine;

    void Awake()
    {
        dimImage = transform.Find("DimPanel").GetComponent<Image>();
        animationBg = (RectTransform)transform.Find("AnimationBg");
        loading1Image = ((RectTransform)animationBg.Find("Image1")).GetComponent<Image>();
        loading2Image = ((RectTransform)animationBg.Find("Image2")).GetComponent<Image>();
        loading3Image = ((RectTransform)animationBg.Find("Image3")).GetComponent<Image>();
        loading4Image = ((RectTransform)animationBg.Find("Image4")).GetComponent<Image>();
    }

    void OnEnable()
    {
    }

    public void StartProcess()
    {
        gameObject.SetActive(true);
        processCount++;

        // Later nested starts only raise the count, so the running animation is not restarted.
        if (processCount == 1)
        {
            dimImage.color = Color.clear;
            animationBg.gameObject.SetActive(false);

            StartCoroutine(StartAnimation());
        }
    }

    public void EndProcess()
    {
        processCount--;

        // Uses <= so an extra EndProcess resets the count to zero through EndImmediately instead
        // of leaving it negative.
        if (processCount <= 0)
        {
            EndImmediately();
        }
    }

    public void EndImmediately()
    {
        processCount = 0;
        gameObject.SetActive(false);
    }

    IEnumerator StartAnimation()
    {
        // For the first 15 frames the dim stays clear, so an operation ending within that time
        // shows nothing. The dim then fades over 15 frames to an alpha of 14 × 0.02 = 0.28.
        for (int ii = 0; ii < 15; ii++)
            yield return 0;

        for (int ii = 0; ii < 15; ii++)
        {
            yield return 0;
            dimImage.color = new Color(0,0,0,ii*0.02f);
        }

        animationBg.gameObject.SetActive(true);

        // Shows one of the four images at a time, advancing every 8 frames, until the object is
        // deactivated.
        for (int count = 0; true; count++)
        {
            loading1Image.enabled = (count % 4 == 0);
            loading2Image.enabled = (count % 4 == 1);
            loading3Image.enabled = (count % 4 == 2);
            loading4Image.enabled = (count % 4 == 3);

            for (int ii = 0; ii < 8; ii++)
                yield return 0;
        }
    }
}
