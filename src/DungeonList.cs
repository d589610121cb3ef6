/*
 * Handles the dungeon list's tabs: a tab plays a sound when it turns on, and the help button shows
 * the text for the selected tab. Enabling the panel switches the treasure bar to its upgrade view.
 */
using System.Collections.Generic;
using Datas;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DungeonList : MonoBehaviour
{
    public List<UITab> tabs;
    
    void Start()
    {
        foreach (var tab in tabs)
        {
            tab.onValueChanged.AddListener(OnToggleStateChanged);
        }

        // This direct call plays the sound once when the list first starts.
        OnToggleStateChanged(true);
    }

    public void TouchedHelp(Transform target)
    {
        // Tabs are checked in order and the first tab that is on picks the text; the first tab's
        // text includes the title of grade 4.
        if (tabs[0].isOn)
        {
            SceneSingleton<SimpleInfoPopup>.Instance.ShowTextOnly(target.position, 
                Localization.Format("숨겨진 던전의 재료는 원정에서 만나는 보스를 잡으면 얻을 수 있습니다. {0} 이상의 숨겨진 던전에서는 낮은 확률로 월드보스 차원문을 발견할 수 있습니다. 다른 유저들과 함께 보스를 처치하면 보상을 얻을 수 있습니다."
                    , EquipBase.GetGradeTitle(4)));
        }
        else if (tabs[1].isOn)
        {
            SceneSingleton<SimpleInfoPopup>.Instance.ShowTextOnly(target.position,
                Localization.Format("요일던전은 하루에 1번만 \n무료로 진행 가능합니다"));
        }
        else if (tabs[2].isOn)
        {
            SceneSingleton<SimpleInfoPopup>.Instance.ShowTextOnly(target.position,
                Localization.Format("재료를 합성하여 상위재료를 만들거나\n최상급 재료를 재합성 수 있습니다"));
        }
    }
    
    void OnToggleStateChanged(bool state)
    {
        // Toggles also fire when they turn off, so this check limits the sound to changes to on.
        if (state == true)
        {
            SceneSingleton<ResourceManager>.Instance.PlayUISound("OpenSubPanel");
        }
    }
    
    void OnEnable()
    {
        SceneSingleton<TreasureBar>.Instance.ReplaceVisibleType(TreasureBar.VisibleType.UpGrade);
        UpdateUI();
    }
    
    void UpdateUI()
    {
    }
}
