/*
 * Runs a single tooltip popup. Show places it 60 units above a given position, fills and resizes
 * it, then keeps it horizontally inside its parent. Update schedules a hide 0.2 seconds after any
 * mouse release, and a Show call during that delay cancels the pending hide, so the popup stays
 * open.
 */
using System.Collections;
using Datas;
using UnityEngine;
using UnityEngine.UI;

public class SimpleInfoPopup : SceneSingleton<SimpleInfoPopup>
{
    public Image iconImage;
    public Text titleText;
    public Text descriptionText;
    private Coroutine hideCoroutine;

    private Vector2 defaultSize;

    private void Awake()
    {
        // Remembers the prefab's size so that a width of 0 can restore it after a custom-width
        // call.
        defaultSize = ((RectTransform)transform).sizeDelta;
    }

	public void Show(Vector2 position, Sprite icon, string title, string description, Color titleColor, float width=0)
	{       
        position.y += 60;

        transform.position = position;
		iconImage.gameObject.SetActive(icon != null);
		iconImage.sprite = icon;
		titleText.text = title;
		titleText.color = titleColor;
        titleText.gameObject.SetActive(titleText.text != string.Empty);
        descriptionText.text = description;
		gameObject.SetActive(true);

		if (hideCoroutine != null)
		{
			StopCoroutine(hideCoroutine);
			hideCoroutine = null;
		}

        if(width == 0)
        {
            ((RectTransform)transform).sizeDelta = defaultSize;
        }
        else
        {
            ((RectTransform)transform).sizeDelta = new Vector2(width, defaultSize.y);;
        }

		var rt = ((RectTransform)transform);
		var parentRt = ((RectTransform)transform.parent);
		// Clamps anchoredPosition.x to keep a 5-unit margin on both sides of the parent. For
		// example, with parent width 800 and popup width 400 at x 500, the right edge 900 exceeds
		// 795, so x becomes 395.
		if (rt.anchoredPosition.x < 5)
		{
			rt.anchoredPosition = new Vector2(5, ((RectTransform)transform).anchoredPosition.y);
		}
		if (rt.anchoredPosition.x + rt.sizeDelta.x > parentRt.sizeDelta.x - 5)
		{
			rt.anchoredPosition = new Vector2(parentRt.sizeDelta.x - rt.sizeDelta.x - 5, ((RectTransform)transform).anchoredPosition.y);
		}
	}

    public void ShowTextOnly(Vector2 position, string description)
    {
        Show(position, null, string.Empty, description, Color.white, 400);
    }

    public void Hide()
    {
        gameObject.SetActive(false);

        // Clearing the handle lets the next mouse release schedule a new hide.
        hideCoroutine = null;
    }

    private IEnumerator StartHide()
    {
        yield return new WaitForSeconds(0.2f);

        Hide();
    }

    void Update()
    {
        if (Input.GetMouseButtonUp(0))
        {
            if (hideCoroutine == null)
            {
                hideCoroutine = StartCoroutine(StartHide());
            }
        }
    }
}
