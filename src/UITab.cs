using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 탭 (켜지면 targetContent 를 보이고 꺼지면 숨긴다)
/// </summary>
public class UITab : Toggle
{
    /// <summary>
    /// 탭의 내용
    /// </summary>
    public GameObject targetContent;

    void Awake()
    {
        onValueChanged.AddListener(OnValueChanged);
    }

    void OnValueChanged(bool isOn)
    {
        if (targetContent != null)
        {
            targetContent.SetActive(isOn);
        }
    }

    /// <summary>
    /// 탭 선택
    /// </summary>
    public void Activate()
    {
        isOn = true;
        OnValueChanged(true);
    }
}
