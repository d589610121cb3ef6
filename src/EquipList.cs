/*
 * Drives the equipment panel header. Switching tabs plays a sound and shows the help button only
 * on the first tab. The first tab's label shows the equip count against the maximum. While
 * enabled, the panel refreshes that count on equip added or removed events and switches the
 * treasure bar to its equip view.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class EquipList : MonoBehaviour
{
    public List<UITab> tabs;
    public GameObject help;

    private void Start()
    {
        foreach (UITab tab in tabs)
        {
            tab.onValueChanged.AddListener(OnToggleStateChanged);
        }
        // Runs once at start so the help button matches the tab that is already on.
        OnToggleStateChanged(true);
    }

    /// <summary>
    /// Every tab shares this handler, and only the tab turning on acts, so one switch plays one
    /// sound.
    /// </summary>
    private void OnToggleStateChanged(bool state)
    {
        if(state == true)
        {

            SceneSingleton<ResourceManager>.Instance.PlayUISound("OpenSubPanel");

            if (tabs[0].isOn)
            {
                help.gameObject.SetActive(true);
            }
            else
            {
                help.gameObject.SetActive(false);
            }
        }
    }

    public void TouchedHelp(Transform target)
    {
        // Help text is given only while the first tab is on.
        if( tabs[0].isOn)
        {
            SceneSingleton<SimpleInfoPopup>.Instance.ShowTextOnly(target.position,
                Localization.Format("장비를 최대 레벨로 강화시키면\n승급이 가능합니다"));
        }
    }

    private void OnEnable()
    {
        Datas.Player.AddedEquipEvent += AddedEquipEvent;
        // These subscriptions are paired with the removals in OnDisable, so a disabled panel does
        // not refresh.
        Datas.Player.RemovedEquipEvent += RemovedEquipEvent;

        SceneSingleton<TreasureBar>.Instance.ReplaceVisibleType(TreasureBar.VisibleType.Equip);

        UpdateUI();
    }

    private void OnDisable()
    {
        Datas.Player.AddedEquipEvent -= AddedEquipEvent;
        Datas.Player.RemovedEquipEvent -= RemovedEquipEvent;
    }

    private void RemovedEquipEvent(Datas.Equip equip)
    {
        UpdateUI();
    }

    private void AddedEquipEvent(Datas.Equip equip)
    {
        UpdateUI();
    }

    private void UpdateUI()
    {
        int count = Datas.Player.main.GetEquipCount();
        // The label has two lines, the tab name and then the count over the maximum, for example
        // (12/50).
        tabs[0].GetComponentInChildren<Text>().text = Localization.Format("장비가방\n({0}/{1})", count, Datas.Player.main.GetEquipMaxCount());
    }
}
