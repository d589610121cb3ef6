/*
 * Pooled pop-up label that appears after an optional delay, plays its Show animation and returns
 * to the pool after two seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class NotificationPanel : MonoBehaviour
{
	public static NotificationPanel Create(string text, UnityEngine.Vector3 position, float delay = 0f)
	{
		GameObject obj = PoolingSystem.Instance.InstantiateAPS("NotificationPanel", false);
		NotificationPanel panel = obj.GetComponent<NotificationPanel>();
		panel.titleText.text = text;
		panel.delay = delay;
		// Parented under the root "/Canvas" without keeping world position, then placed at the
		// given world position.
		obj.transform.SetParent(UnityEngine.GameObject.Find("/Canvas").transform, false);
		obj.transform.position = position;
		// Activated before StartCoroutine, since a coroutine can't start on an inactive object.
		obj.SetActive(true);
		panel.StartCoroutine(panel.FinishAnimation());
		return panel;
	}

	private void OnDisable()
	{
		// Returns the panel to the pool if it is disabled before the coroutine ends.
		base.gameObject.DestroyAPS(false);
	}

	public IEnumerator FinishAnimation()
	{
		// Background stays hidden for the delay, so the text shows first.
		this.background.gameObject.SetActive(false);
		yield return new WaitForSeconds(this.delay);
		this.background.gameObject.SetActive(true);
		this.animator.SetTrigger("Show");
		yield return new WaitForSeconds(2f);
		this.gameObject.DestroyAPS(false);
		yield break;
	}

	public Animator animator;

	public UnityEngine.Transform background;

	public Text titleText;

	public float delay;
}
