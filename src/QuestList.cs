/*
 * Hosts the daily and weekly quest tabs and plays a UI sound whenever a tab turns on. It shows
 * reset-time help for whichever tab is active. Each enable sets the treasure bar mode, runs
 * reset-time checks and counts one toward the daily login quest.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QuestList : MonoBehaviour
{
    public List<UITab> tabs;



    #region MONO
    private void Start()
    {
        foreach (var tab in this.tabs)
        {
            tab.onValueChanged.AddListener(this.OnToggleStateChanged);
        }

        // Called once by hand so the sound also plays when the panel first starts.
        OnToggleStateChanged(true);
    }

    private void OnToggleStateChanged(bool state)
    {
        if (state)
        {
            SceneSingleton<ResourceManager>.Instance.PlayUISound("OpenSubPanel", 1f);
        }
    }
    #endregion MONO

    public void TouchedHelp(Transform target)
    {
        // tabs[0] carries the daily help text and tabs[1] the weekly; if neither is on, nothing is
        // shown.
        if (tabs[0].isOn)
        {
            SceneSingleton<SimpleInfoPopup>.Instance.ShowTextOnly(target.position, Localization.Format("일일퀘스트는 매일 자정에\n초기화 됩니다"));
        }
        else if (tabs[1].isOn)
        {
            SceneSingleton<SimpleInfoPopup>.Instance.ShowTextOnly(target.position, Localization.Format("주간퀘스트는 매주 일요일에\n초기화 됩니다"));
        }
    }

    private void OnEnable()
    {
        SceneSingleton<TreasureBar>.Instance.ReplaceVisibleType(TreasureBar.VisibleType.UpGrade);

        // Reset checks run before the login count is added, so the count is applied to state after
        // any reset.
        Datas.Player.main.CheckForResetTimeContents();

        Datas.Player.main.AddQuestValue("QuestDayLogin", 1);

        this.UpdateUI();
    }

    private void OnDisable()
    {
    }


    #region BUILTIN
    private void UpdateUI()
	{


    }
	#endregion BUILTIN



}
