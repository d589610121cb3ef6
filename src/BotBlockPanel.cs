/*
 * Runs a drag-to-match check whose chance of appearing builds up through AddBotBlockRate.
 * CheckAndShow rolls against the stored rate, then either instantiates the panel prefab or runs
 * the callback at once; in both cases it resets the rate to 0. The panel randomises its two images
 * and places the draggable source in the upper half and the target in the lower half. It then
 * hands BotBlockSource a completion callback, which grants one diamond, runs the stored callback,
 * and destroys the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// 봇 배제 패널
/// </summary>
public class BotBlockPanel : MonoBehaviour
{
    #region Property
    /// <summary>
    /// Set when the prefab is instantiated and cleared on completion, so at most one panel exists
    /// at a time.
    /// </summary>
    public static BotBlockPanel botBlockPanel { get; private set; }
    #endregion


    #region global variable
    /// <summary>
    /// The accumulated show probability, clamped to the range 0 to 1.
    /// </summary>
    private static readonly string BotBlockRateKey = "BotBlockRateKey";

    public Image sourceImage;               //움직여질 이미지
    public Image targetImage;               //정답영역

    public _2dxFX_ColorChange sourceColorFxs;
    public _2dxFX_ColorChange targetColorFxs;

    public BotBlockSource botBlockSource;

    /// <summary>
    /// Set to null once granted, so the reward is paid at most once.
    /// </summary>
    Datas.Jewel rewardJewel;
    /// <summary>
    /// Counts every press of the left mouse button while the panel exists, anywhere on screen.
    /// </summary>
    float tryCount;
    /// <summary>
    /// Length in seconds of the most recent press; it is reset at each new press.
    /// </summary>
    float moveTime;

    bool isMouseDown;                       //마우스를 누른 상태인지?
    #endregion

    //콜백 변수
    private static Action CompletedAction;


    #region static method
    /// <summary>
    /// 봇차단 패널 불러오기
    /// </summary>
    public static void Show()
    {
        // When a panel already exists, nothing is created.
        if (botBlockPanel == null)
        {
            GameObject obj = Instantiate(Resources.Load<GameObject>("Prefabs/UI/BotBlockPanel"));
            botBlockPanel = obj.GetComponent<BotBlockPanel>();
        }

    }

    /// <summary>
    /// 봇블록 비율을 조절한다. 0.5를 전달하면 누적 50% 증가
    /// </summary>
    public static void AddBotBlockRate(float rate)
    {
        // Accumulates and clamps the rate; adding 0.5 three times stores 1.
        var value = ObscuredPrefs.GetFloat(BotBlockRateKey, 0) + rate;

        if (value > 1)
            value = 1;
        if (value < 0)
            value = 0;

        ObscuredPrefs.SetFloat(BotBlockRateKey, value);
    }

    /// <summary>
    /// 확률에 따라 봇차단을 실행하고 완료되면 콜백함수 실행
    /// </summary>
    public static void CheckAndShow(Action completedAction = null)
    {
        // Stored before the roll so that the panel's completion can call it later.
        CompletedAction = completedAction;

        // A stored rate of 0 never shows the panel.
        if (UnityEngine.Random.value < ObscuredPrefs.GetFloat(BotBlockRateKey, 0))
        {
            Show();
        }
        else
        {
            if (CompletedAction != null)
            {
                CompletedAction();
                CompletedAction = null;
            }
        }

        // The rate is reset after every check, whether the panel was shown or not.
        ObscuredPrefs.SetFloat(BotBlockRateKey, 0);
    }
    #endregion

    #region Method
    public void RedrawImages()
    {
        // Each image gets a random scale of 0.8 to 1 per axis and is tilted by LookAt toward a
        // point 5 units ahead, offset up to 3 units in x and y, and then spun. The source can turn
        // anywhere in 0 to 360°, the target only within ±25°.
        sourceImage.transform.localScale = new Vector3(UnityEngine.Random.Range(0.8f, 1), UnityEngine.Random.Range(0.8f, 1), 1);
        var sourceLookPosition = sourceImage.transform.position;
        sourceLookPosition.z += 5;
        sourceLookPosition.x += UnityEngine.Random.Range(-3f, 3f);
        sourceLookPosition.y += UnityEngine.Random.Range(-3f, 3f);
        sourceImage.transform.LookAt(sourceLookPosition);
        sourceImage.transform.Rotate(new Vector3(0.0f, 0.0f, UnityEngine.Random.Range(0f, 360f)));

        targetImage.transform.localScale = new Vector3(UnityEngine.Random.Range(0.8f, 1), UnityEngine.Random.Range(0.8f, 1), 1);
        var targetLookPosition = targetImage.transform.position;
        targetLookPosition.z += 5;
        targetLookPosition.x += UnityEngine.Random.Range(-3f, 3f);
        targetLookPosition.y += UnityEngine.Random.Range(-3f, 3f);
        targetImage.transform.LookAt(targetLookPosition);
        targetImage.transform.Rotate(new Vector3(0.0f, 0.0f, UnityEngine.Random.Range(-25f, 25f)));

        // The integer overload returns a hue shift from 0 to 359.
        sourceColorFxs._HueShift = UnityEngine.Random.Range(0, 360);
        sourceColorFxs._Saturation = UnityEngine.Random.Range(-2f, 2f);
        targetColorFxs._HueShift = UnityEngine.Random.Range(0, 360);
        targetColorFxs._Saturation = UnityEngine.Random.Range(-2f, 2f);
    }

    void OnEnable()
    {
        RedrawImages();
    }

    // Use this for initialization
    void Start ()
    {
        // The reward is one diamond. The images stay hidden until StartInit positions them.
        rewardJewel = new Datas.Jewel(Datas.Jewel.Type.Diamond, 1, "BotBlock");

        sourceImage.gameObject.SetActive(false);
        targetImage.gameObject.SetActive(false);

        StartCoroutine(StartInit());
    }
	
	// Update is called once per frame
	void Update ()
    {
        // moveTime grows only while the button is held.
        if( isMouseDown == true)
        {
            moveTime += Time.deltaTime;
        }
        
		if(Input.GetMouseButtonDown(0))
        {
            isMouseDown = true;
            moveTime = 0;
            tryCount++;

        }

        if(Input.GetMouseButtonUp(0))
        {
            isMouseDown = false;
            moveTime += Time.deltaTime;
        }

    }

    

    #endregion


    #region coroutine
    //초기화
    public IEnumerator StartInit()
    {
        // Waits until the end of the frame before reading the parent rect's size.
        yield return new WaitForEndOfFrame();
        sourceImage.gameObject.SetActive(true);
        targetImage.gameObject.SetActive(true);

        RectTransform areaRectTransform = (RectTransform)sourceImage.rectTransform.parent;
        Vector2 areaSize = new Vector2(Mathf.Abs(areaRectTransform.rect.size.x), Mathf.Abs(areaRectTransform.rect.size.y));

        // The source is placed between half the area height plus its own height and the top; the
        // target between 0 and half the height minus its own height. For an area 600 high with
        // images 100 high, that is y 400–600 for the source and 0–200 for the target.
        sourceImage.rectTransform.anchoredPosition = new Vector2(UnityEngine.Random.Range(0,areaSize.x), UnityEngine.Random.Range(areaSize.y / 2 + sourceImage.rectTransform.sizeDelta.y,areaSize.y));
        targetImage.rectTransform.anchoredPosition = new Vector2(UnityEngine.Random.Range(0,areaSize.x), UnityEngine.Random.Range(0,areaSize.y / 2 - targetImage.rectTransform.sizeDelta.y));
        // BotBlockSource calls this when a drag ends with the two rects overlapping.
        botBlockSource.Tracking(areaSize, targetImage.rectTransform, () =>
        {
            // 보상획득
            if (rewardJewel != null)
            {
                ObscuredPrefs.SetFloat(BotBlockRateKey, 0);

                // The log is suffixed with the try count and the last press time rounded to two
                // decimals; for example, 2 tries and 1.234 s give "_c2_1.23".
                Datas.Player.main.AddJewel(rewardJewel.count, rewardJewel.type, rewardJewel.code, rewardJewel.log + string.Format("_c{0}_{1}", tryCount, Mathf.Round(moveTime * 100) / 100f), true);

                rewardJewel = null;
            }

            if (CompletedAction != null)
            {
                CompletedAction();
                CompletedAction = null;
            }

            // Cleared so that the next Show instantiates a fresh panel.
            botBlockPanel = null;

            Destroy(this.gameObject);
        });
    }
    #endregion
}
