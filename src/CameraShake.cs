using System.Collections;
using UnityEngine;

/// <summary>
/// 카메라 흔들기
/// </summary>
public class CameraShake : MonoBehaviour
{
    Vector3 shakeOffset;

    /// <summary>
    /// amount 만큼 duration 초 동안 흔든다
    /// </summary>
    public void ShakeCamera(float amount, float duration)
    {
        StopAllCoroutines();
        StartCoroutine(StartShake(amount, duration));
    }

    IEnumerator StartShake(float amount, float duration)
    {
        float remainTime = duration;
        while (remainTime > 0f)
        {
            transform.position -= shakeOffset;
            shakeOffset = Random.insideUnitCircle * amount * (remainTime / duration);
            transform.position += shakeOffset;

            yield return null;
            remainTime -= Time.deltaTime;
        }

        transform.position -= shakeOffset;
        shakeOffset = Vector3.zero;
    }
}
