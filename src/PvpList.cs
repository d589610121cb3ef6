/*
 * Plays the sub-panel sound whenever one of its tabs turns on, and once at Start. On enable it
 * switches the treasure bar to its upgrade view.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PvpList : MonoBehaviour
{
    public List<UITab> tabs;
        
	void Start ()
    {
        foreach(UITab tab in tabs)
        {
            tab.onValueChanged.AddListener(OnToggleStateChanged);
        }
        OnToggleStateChanged(true);
    }

    void OnToggleStateChanged(bool state)
    {
        if(state)
        {
            ResourceManager.Instance.PlayUISound("OpenSubPanel");
        }
    }

    void OnEnable()
    {
        TreasureBar.Instance.ReplaceVisibleType(TreasureBar.VisibleType.UpGrade);
        UpdateUI();
    }

    void UpdateUI()
    {
    }
}
