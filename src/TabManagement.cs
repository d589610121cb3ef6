/*
 * Resets the tab list on every enable and disable, so the first tab is on after opening and every
 * tab is off after closing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TabManagement : MonoBehaviour
{
    /// <summary>
    /// 탭 관리해줌
    /// </summary>
    public List<UITab> mainTabs = new List<UITab>();

    void Awake()
    {
    }

    private void OnEnable()
    {
        for (int i = 0; i < mainTabs.Count; ++i)
            mainTabs[i].isOn = (i == 0);
            
        // This reads the first entry directly, so the list must hold at least one tab.
        mainTabs[0].targetContent.SetActive(true);
    }

    private void OnDisable()
    {
        for (int i = 0; i < mainTabs.Count; ++i)
            mainTabs[i].isOn = false;
        mainTabs[0].targetContent.SetActive(false);
    }
}
