/*
 * Drives a full-screen black sprite that fades to opaque or to transparent over the given seconds
 * and then runs a callback. Each new fade stops the running one and continues from the sprite's
 * current alpha, so a fade that starts halfway does not jump. LateUpdate keeps the sprite centred
 * on the main camera.
 */
using UnityEngine;
using System.Collections;
using System;

public class FadeControl : MonoBehaviour {
    
    /// <summary>
    /// Holds the callback of the latest FadeOut or FadeIn; it may be null, which both coroutines
    /// check.
    /// </summary>
    System.Action FadeEndEvent = () => {};
    public float seconds = 0.3f;

    SpriteRenderer spriteRenderer;

    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        transform.localScale = new Vector3((2 * Camera.main.orthographicSize * Camera.main.aspect), 2 * Camera.main.orthographicSize);
        // The sprite is sized to the camera view in world units and then multiplied by
        // pixelsPerUnit, so a one-pixel sprite spans the whole view: an orthographic size of 5 at
        // aspect 16:9 gives 17.78 by 10 units.
        transform.localScale *= spriteRenderer.sprite.pixelsPerUnit;
    }
    
    public void StopFade(bool withDisable)
    {
        // Stops both fade coroutines, since they are the only coroutines this component starts.
        StopAllCoroutines();
        if (withDisable)
            spriteRenderer.enabled = false;
    }

    public void FadeOut(System.Action fadeEndEvent = null)
    {
        StopFade(false);
        FadeEndEvent = fadeEndEvent;
        StartCoroutine("StartFadeOut");
    }

    public void FadeIn(System.Action fadeEndEvent = null)
    {
        StopFade(false);
        FadeEndEvent = fadeEndEvent;
        StartCoroutine("StartFadeIn");
    }

    public void FadeInBlack(System.Action fadeEndEvent = null)
    {
        // Starts from fully opaque black, so the fade-in always runs the whole way.
        spriteRenderer.color = new Color(0, 0, 0, 1);
        FadeIn(fadeEndEvent);
    }

    void LateUpdate()
    {
        // Assigning a Vector2 sets z to 0.
        transform.position = new Vector2(Camera.main.transform.position.x, Camera.main.transform.position.y);
    }

    IEnumerator StartFadeOut()
    {
        spriteRenderer.enabled = true;
        float fadeAlpha = spriteRenderer.color.a;
        float interval = 0.03f;
        // Alpha gained per tick: with seconds at 0.3 and ticks of 0.03 s it is 0.1, so a fade from
        // 0 takes 10 ticks.
        float alphaPlus = 1f / seconds * interval;
        while (true)
        {
            yield return new WaitForSeconds(interval);
            fadeAlpha += alphaPlus;
            if (fadeAlpha < 0)
                fadeAlpha = 0;
            Color color = new Color(0, 0, 0, fadeAlpha);
            spriteRenderer.color = color;
            if (fadeAlpha >= 1f)
                break;
        }

        if (FadeEndEvent != null)
            FadeEndEvent();
    }

    IEnumerator StartFadeIn()
    {
        spriteRenderer.enabled = true;
        float fadeAlpha = spriteRenderer.color.a;
        float interval = 0.03f;
        float alphaPlus = 1f / seconds * interval;
        while (true)
        {
            yield return new WaitForSeconds(interval);
            fadeAlpha -= alphaPlus;
            if (fadeAlpha < 0)
                fadeAlpha = 0;
            Color color = new Color(0, 0, 0, fadeAlpha);
            spriteRenderer.color = color;
            if (fadeAlpha <= 0f)
                break;
        }
        // Disabled once transparent, so the sprite is not drawn at alpha 0.
        spriteRenderer.enabled = false;

        if (FadeEndEvent != null)
            FadeEndEvent();
    }
}
