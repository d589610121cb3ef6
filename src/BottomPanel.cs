/*
 * Drives the bottom tab bar. It plays a sound when a tab opens, shows requirement messages on the
 * dim buttons over locked menus, and keeps the notification dots in line with player data. While
 * enabled it subscribes to Player's static events and recomputes the dots and dim buttons. On
 * arriving at a stage it shows or hides the panel depending on whether it is a fellowship stage,
 * marks hidden dungeons as found, and sets the panel height.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 하단 분할 UI 패널
/// </summary>
public class BottomPanel : SceneSingleton<BottomPanel>
{
    /// <summary>
    /// Taken from TabManagement in Awake; Start and OpenCristalStore use it.
    /// </summary>
    List<UITab> tabs;
    public GameObject tabButtons;
    public Button dungeonDimButton;
    public Button pvpDimButton;
    public Image questButtonNotiIcon;
    public Image equipButtonNotiIcon;
    public Image dungeonButtonNotiIcon;
    public Image worldBossButtonNotiIcon;
    public CanvasGroup bottomPanelCanvasGroup;
    public CanvasGroup buttonsCanvasGroup;
    /// <summary>
    /// The topClearStage at which the dungeon menu unlocks; it also appears in the lock message.
    /// </summary>
    const int openDungeonStage = 30;

    void Awake()
    {
        // The dots start hidden; OnEnable recomputes them once logged in.
        questButtonNotiIcon.gameObject.SetActive(false);
        equipButtonNotiIcon.gameObject.SetActive(false);
        dungeonButtonNotiIcon.gameObject.SetActive(false);
        worldBossButtonNotiIcon.gameObject.SetActive(false);
        tabs = GetComponent<TabManagement>().mainTabs;

        // The dim buttons sit over locked menus, and clicking one shows its unlock requirement.
        dungeonDimButton.onClick.AddListener(delegate ()
        {
            MFMsgBox.Show(Localization.Format("{0}스테이지 완료 후 입장할 수 있습니다", openDungeonStage));
        });
        pvpDimButton.onClick.AddListener(delegate ()
        {
            MFMsgBox.Show(Localization.Format("마을 귀환 1회 후 사용할 수 있습니다(귀환은 {0}스테이지 이후 가능)", Datas.Player.ReturnMinStage));
        });
    }
    void Start()
    {
        tabButtons.SetActive(true);
        // 패널이 열렸을 때 효과음
        foreach (var tab in tabs)
        {
            // The sound plays only when a tab turns on, not when it turns off.
            tab.onValueChanged.AddListener(OnToggleStateChanged);          
        }
    }

    void OnToggleStateChanged(bool state)
    {
        if (state == true)
        {
            SceneSingleton<ResourceManager>.Instance.PlayUISound("OpenPanel");
        }
    }

    void UpdateQuestButtonNotiIcon()
    {
        var isNeedReward = false;
        // Stops at the first quest with an unclaimed reward.
        foreach (var questCode in Datas.Player.main.questValues.Keys)
        {
            if (Datas.Player.main.IsNeedRewardQuest(questCode))
            {
                isNeedReward = true;
                break;
            }
        }
        questButtonNotiIcon.gameObject.SetActive(isNeedReward);
    }

    void UpdateEquipButtonNotiIcon()
    {
        bool isNotOpen = false;
        // The dot shows while any equipment has not been opened.
        foreach (var equip in Datas.Player.main.equips)
        {
            if (!equip.isOpen)
            {
                isNotOpen = true;
                break;
            }
        }
        equipButtonNotiIcon.gameObject.SetActive(isNotOpen);
    }

    void UpdateDungeonButtonNotiIcon()
    {
        bool isFound = false;
        // The dot shows for any dungeon that has been found but not opened.
        foreach (var item in Datas.Player.main.hiddenDungeons)
        {
            if (item.isFound && !item.isOpen)
            {
                isFound = true;
            }
        }

        dungeonButtonNotiIcon.gameObject.SetActive(isFound);
    }

    void UpdateWorldBossButtonNotiIcon()
    {
        bool isNeedNoti = false;
        // The dot shows while any world boss has not ended or still has a reward to collect.
        foreach (var item in Datas.DataManager.Instance.worldBossInfos)
        {
            if (item.IsEnd() == false || item.IsNeedReward() == true)
            {
                isNeedNoti = true;
            }
        }

        worldBossButtonNotiIcon.gameObject.SetActive(isNeedNoti);
    }

    void OnEnable()
    {
        // Each subscription is removed in OnDisable, so the two lists must stay paired.
        Datas.Player.ArrivedStageEvent += ArrivedStageEvent;
        Datas.Player.UpdatedQuestEvent += UpdatedQuestEvent;
        Datas.Player.AddedEquipEvent += AddedEquipEvent;
        Datas.Player.UpdatedEquipEvent += UpdatedEquipEvent;
        Datas.Player.UpdatedDungeonEvent += UpdatedDungeonEvent;
        Datas.Player.UpdatedWorldBossEvent += UpdatedWorldBossEvent;

        // Player data is read only after login; before that, the dots and dim buttons are left as
        // they are.
        if (Singleton<AccountManager>.Instance.isLogin == true)
        {
            dungeonDimButton.gameObject.SetActive((int)Datas.Player.main.topClearStage < openDungeonStage);

            // The PvP menu stays locked while fellowshipCount is below 2.
            pvpDimButton.gameObject.SetActive(Datas.Player.main.fellowshipCount < 2);

            UpdateQuestButtonNotiIcon();
            UpdateEquipButtonNotiIcon();
            UpdateDungeonButtonNotiIcon();
            UpdateWorldBossButtonNotiIcon();
        }
    }

    void OnDisable()
    {
        Datas.Player.ArrivedStageEvent -= ArrivedStageEvent;
        Datas.Player.UpdatedQuestEvent -= UpdatedQuestEvent;
        Datas.Player.AddedEquipEvent -= AddedEquipEvent;
        Datas.Player.UpdatedEquipEvent -= UpdatedEquipEvent;
        Datas.Player.UpdatedDungeonEvent -= UpdatedDungeonEvent;
        Datas.Player.UpdatedWorldBossEvent -= UpdatedWorldBossEvent;
    }

    void ArrivedStageEvent(Datas.Stage stage)
    {
        // Fires once: after the dim button is hidden, this check no longer passes.
        if (dungeonDimButton.gameObject.activeSelf && (int)Datas.Player.main.topClearStage >= openDungeonStage)
        {
            SceneSingleton<TopPanel>.Instance.AddNotificationText(Localization.Format("'던전' 메뉴가 열렸습니다!"));
            dungeonDimButton.gameObject.SetActive(false);
        }

        // On other stage types, alpha 0 and interactable false hide the panels without
        // deactivating them.
        if (stage.IsFellowshipStage())
        {
            bottomPanelCanvasGroup.alpha = 1;
            bottomPanelCanvasGroup.interactable = true;

            buttonsCanvasGroup.alpha = 1;
            buttonsCanvasGroup.interactable = true;

            // 던전 발견
            bool updatedDungeon = false;
            foreach (var dungeon in Datas.Player.main.hiddenDungeons)
            {
                // Every dungeon whose apearLv is at or below this stage becomes found. A single
                // UpdatedDungeonEvent is raised after the loop for all of them.
                if (dungeon.apearLv <= stage.level && !dungeon.isFound)
                {
                    dungeon.isFound = true;
                    updatedDungeon = true;
                }
            }

            if (updatedDungeon == true)
                Datas.Player.UpdatedDungeonEvent();
        }
        else
        {
            bottomPanelCanvasGroup.alpha = 0;
            bottomPanelCanvasGroup.interactable = false;

            buttonsCanvasGroup.alpha = 0;
            buttonsCanvasGroup.interactable = false;
        }

        // World boss stages use a shorter height, 500, instead of 770.
        if (stage.stageType == Datas.Stage.StageType.WorldBoss)
        {
            this.gameObject.GetComponent<LayoutElement>().preferredHeight = 500;
        }
        else
        {
            this.gameObject.GetComponent<LayoutElement>().preferredHeight = 770;
        }
    }

    void UpdatedQuestEvent(string code)
    {
        // If this quest needs a reward, the dot is shown directly; otherwise all quests are
        // rescanned, since another one may still need a reward.
        if (Datas.Player.main.IsNeedRewardQuest(code))
            questButtonNotiIcon.gameObject.SetActive(true);
        else
            UpdateQuestButtonNotiIcon();
    }

    void AddedEquipEvent(Datas.Equip equip)
    {
        UpdateEquipButtonNotiIcon();
    }

    void UpdatedEquipEvent(Datas.Equip equip)
    {
        UpdateEquipButtonNotiIcon();
    }

    void UpdatedDungeonEvent()
    {
        UpdateDungeonButtonNotiIcon();
    }

    void UpdatedWorldBossEvent()
    {
        UpdateWorldBossButtonNotiIcon();
    }

    public void OpenCristalStore()
    {
        // Activates the tab whose content is the StoreList object, then opens the crystal store
        // inside it.
        foreach (var tab in tabs)
        {
            if (tab.targetContent == SceneSingleton<StoreList>.Instance.gameObject)
            {
                tab.Activate();
                SceneSingleton<StoreList>.Instance.OpenCristalStore();
            }
        }
    }
}
