using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AutoDestroy : MonoBehaviour
{
    public float delaySeconds;
    public bool isAPS;

    void OnEnable()
    {
        StartCoroutine(StartDelay(delaySeconds));
    }

    IEnumerator StartDelay(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        if(isAPS)
        {
            gameObject.DestroyAPS(false);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
