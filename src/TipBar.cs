/*
 * Ticker that loops random tips across a box. Each cycle waits 3 seconds and places the text at
 * the box's right edge. The text then scrolls quickly to near the left, holds there for 5 seconds,
 * and scrolls slowly until it has fully left the box before the next cycle starts.
 */
using System.Collections;
using Datas;
using UnityEngine;
using UnityEngine.UI;

public class TipBar : MonoBehaviour {
	public Text tipText;
    private RectTransform boxRectTransform;
    private RectTransform tipTextRectTransform;

    private void Awake() {
        this.boxRectTransform = (RectTransform) this.transform;
        this.tipTextRectTransform = (RectTransform) this.tipText.transform;
        this.tipText.text = string.Empty;
    }

    private void OnEnable() {
        // Started by name. Unity stops it when the object is disabled, and OnEnable restarts it
        // from the beginning.
        this.StartCoroutine("StartScroll");
    }

    private IEnumerator StartScroll() {
        while (true) {
            yield return new WaitForSeconds(3.0f);
            ((RectTransform) this.tipText.transform).anchoredPosition = new Vector2(this.boxRectTransform.sizeDelta.x, 0f);
            // Each cycle first parks the text at the box's right edge, e.g. x = 600 for a 600-wide
            // box, and then swaps in a random tip.
            this.tipText.text = TipBase.GetRandomTip();
            yield return new WaitForSeconds(0.1f);

            // 일정 영역 안에 들어올때까지는 천천히 가고
            float frame = 30f;
            // At 30 ticks per second the fast step is a tenth of the box width, e.g. 60 for a
            // 600-wide box, so the text crosses in about a third of a second.
            float step = this.boxRectTransform.sizeDelta.x / (frame/3);

            while (true) {
                yield return new WaitForSeconds(1 / frame);
                this.tipTextRectTransform.anchoredPosition = new Vector2(this.tipTextRectTransform.anchoredPosition.x - step, 0f);
                if (this.tipTextRectTransform.anchoredPosition.x <= 10f) {
                    // Clamped to 10 so the text always rests at the same spot however far the last
                    // step overshot.
                    this.tipTextRectTransform.anchoredPosition = new Vector2(10, 0f);
                    yield return new WaitForSeconds(5.0f);
                    break;
                }
            }

            // 다시 가기 시작
            step = this.boxRectTransform.sizeDelta.x / (frame*3);
            // The slow step is width/90, e.g. about 6.7 for a 600-wide box. Scrolling ends once x
            // is at or below minus the text's own width.
            while (true) {
                yield return new WaitForSeconds(1 / frame);
                this.tipTextRectTransform.anchoredPosition = new Vector2(this.tipTextRectTransform.anchoredPosition.x - step, 0f);
                if (this.tipTextRectTransform.anchoredPosition.x <= -this.tipTextRectTransform.sizeDelta.x) {
                    break;
                }
            }
        }
    }
}
