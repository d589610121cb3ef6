/*
 * Floating text taken from the pool. Create sets its text, color and delay, places it under a
 * parent, activates it and runs FinishAnimation, which hides the text for the delay, plays the
 * rise animation and returns the object to the pool. CreateTreasureUp formats a jewel amount and
 * colors it by jewel type before calling Create.
 */
using System.Collections;
using Datas;
using UnityEngine;
using UnityEngine.UI;

public class TextUp : MonoBehaviour {
    public Animator animator;
	public Text valueText;
    public float delay;

    public static TextUp CreateTreasureUp(Jewel.Type treasureType, double value, Transform parent, Vector3 position) {
        string valueString = Player.main.GetJewelString(treasureType, value);
        // Only positive values get a plus sign; zero and negative values show as formatted.
        if (value > 0) {
            valueString = "+" + valueString;
        }
        return Create(valueString, ResourceManager.Instance.GetJewelColor(treasureType), parent, position);
    }

    public static TextUp Create (string text, Color color, Transform parent, Vector3 position, float delay = 0f) {
        GameObject gameObjectItem = PoolingSystem.Instance.InstantiateAPS("TextUp");
        TextUp textUp = gameObjectItem.GetComponent<TextUp>();

        textUp.valueText.text = text;
        textUp.valueText.color = color;
        textUp.delay = delay;

        // The object is parented without keeping its world position, and then the world position
        // is set, so the text lands exactly at position.
        gameObjectItem.transform.SetParent(parent, false);
        gameObjectItem.transform.position = position;

        gameObjectItem.SetActive(true);
        // Started after activation because Unity cannot run a coroutine on an inactive object.
        textUp.StartCoroutine(textUp.FinishAnimation());

        return textUp;
    }

    void OnDisable () {
        gameObject.DestroyAPS();
    }

    public IEnumerator FinishAnimation() {
        // The text stays hidden for delay seconds, then the Up trigger fires, and the object
        // returns to the pool one second later.
        this.valueText.enabled = false;

        yield return new WaitForSeconds(delay);
        this.valueText.enabled = true;

        this.animator.SetTrigger("Up");
        yield return new WaitForSeconds(1f);

        gameObject.DestroyAPS();
    }
}
