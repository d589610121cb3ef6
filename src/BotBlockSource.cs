using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// 드래그 하는 봇 차단 이미지
/// </summary>
public class BotBlockSource : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    #region global variable
    public bool isBeingDragged;
    private Vector2 startPosition;  // 원래 위치    
    private RectTransform targetRectTransform;      // 정답 위치
    private Action CompletedAction;                 // 일치할때 실행될 함수
    private Vector2 areaSize;   // 이동 가능한 영역 사이즈
    #endregion

    #region Method
    // Use this for initialization
    void Start ()
    {
        
	}

    // Update is called once per frame
    void Update()
    {

    }
    #endregion

    #region UI pointer
    public void Tracking(Vector2 areaSize, RectTransform targetRectTransform, Action CompletedAction)
    {
        this.areaSize = areaSize;
        this.targetRectTransform = targetRectTransform;             // 정답 위치의 이미지
        this.CompletedAction = CompletedAction;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (isBeingDragged == false)
        {
            isBeingDragged = true;
        }
        startPosition = this.transform.position;            // 시작 위치 저장
    }

    public void OnDrag(PointerEventData eventData)                          // 마우스 드래그시 실행
    {
        Vector2 mousePosition = Input.mousePosition;

        // 마우스 위치로 이동 후 영역 안으로 제한
        this.transform.position = mousePosition;
        Vector2 cursor = ((RectTransform)transform).anchoredPosition;
        if (cursor.x < 0)
        {
            cursor.x = 0;
        }
        if (cursor.y < 0)
        {
            cursor.y = 0;
        }
        if (cursor.x > areaSize.x)
        {
            cursor.x = areaSize.x;
        }
        if (cursor.y > areaSize.y)
        {
            cursor.y = areaSize.y;
        }
        ((RectTransform)transform).anchoredPosition = cursor;
    }

    // 마우스 드래그 종료시
    public void OnEndDrag(PointerEventData eventData)
    {
        isBeingDragged = false;
        Rect sourceRect = ((RectTransform)transform).rect;
        sourceRect.position += ((RectTransform)transform).anchoredPosition;
        Rect targetRect = targetRectTransform.rect;
        targetRect.position += targetRectTransform.anchoredPosition;
        if (sourceRect.Overlaps(targetRect) == true)
        {
            if (this.CompletedAction != null)
                this.CompletedAction();
        }
        else
        {
            // 원래 위치로       
            this.transform.position = this.startPosition;
        }
    }

    #endregion
}
