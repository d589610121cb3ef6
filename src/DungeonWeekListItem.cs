/*
 * A pooled row for one day of the week dungeon. It shows the reward icon, how many times that day
 * was completed, the reward range and one enter button per stage. Awake builds day names and finds
 * a free button inside each paid button, wiring it to the stage at the same index, so stages[i]
 * pairs with paidEnterButtons[i]. Only the row whose day matches the player's selected day gets
 * enter buttons. Other rows show a change button whose press runs the callback given to Create.
 */
using UnityEngine;
using UnityEngine.UI;
using Datas;
using System.Collections.Generic;
using System;

public class DungeonWeekListItem : MonoBehaviour
{
    public Text dayOfWeekText;
    public Text title;
    public Text description;
    public Image iconImage;
    public Image iconFrame;
    public GameObject selectGameObject;
    public GameObject enterButtonsGameObject;

    private List<Stage> stages;
    private DayOfWeek dayOfWeek;
    private Action touchedChangeButtonAction;

    public List<BuyButton> paidEnterButtons;
    private List<Button> freeEnterButtons = new List<Button>();
    private List<Text> freeEnterTexts = new List<Text>();

    public Button selectButton;
    public Button changeButton;

    Dictionary<DayOfWeek, string> weekDayNames = new Dictionary<DayOfWeek, string>();

    public static DungeonWeekListItem Create(List<Stage> stages, DayOfWeek dayOfWeek, Action touchedChangeButtonAction, Transform parent)
    {
        var go = PoolingSystem.Instance.InstantiateAPS("DungeonWeekListItem");
        var item = go.GetComponent<DungeonWeekListItem>();
        item.stages = stages;
        item.dayOfWeek = dayOfWeek;
        item.touchedChangeButtonAction = touchedChangeButtonAction;
        go.transform.SetParent(parent, false);
        go.SetActive(true);
        return item;
    }

    void Awake()
    {
        weekDayNames.Clear();
        weekDayNames[DayOfWeek.Monday] = Localization.Format("월요일");
        weekDayNames[DayOfWeek.Tuesday] = Localization.Format("화요일");
        weekDayNames[DayOfWeek.Wednesday] = Localization.Format("수요일");
        weekDayNames[DayOfWeek.Thursday] = Localization.Format("목요일");
        weekDayNames[DayOfWeek.Friday] = Localization.Format("금요일");
        weekDayNames[DayOfWeek.Saturday] = Localization.Format("토요일");
        weekDayNames[DayOfWeek.Sunday] = Localization.Format("일요일");
        
        for (int i = 0; i < paidEnterButtons.Count; i++)
        {
            var paidEnterButton = paidEnterButtons[i];
            var freeEnterButton = paidEnterButton.transform.Find("FreeButton").GetComponent<Button>();
            freeEnterButtons.Add(freeEnterButton);

            // Copies the index so each listener enters its own stage.
            int stageIndex = i;
            freeEnterButton.onClick.AddListener(() => {
                EnterDungeon(stageIndex);
            });
            freeEnterTexts.Add(paidEnterButton.transform.Find("FreeButton/Description").GetComponent<Text>());
        }
    }

    void OnEnable()
    {
        ShowEnterButtons(false);
        UpdateUI();
    }

    void OnDisable()
    {

    }

    void EnterDungeon(int stageIndex)
    {
        SceneSingleton<BattleField>.Instance.StartStage(stages[stageIndex]);
    }

    public void UpdateButtons()
    {
        // Only the selected day's row configures its enter buttons.
        if (dayOfWeek == Player.main.weekDungeonSelectedDayOfWeek)
        {
            for (int i = 0; i < stages.Count; i++)
            {
                var stage = stages[i];
                var paidButton = paidEnterButtons[i];

                int stageIndex = i;
                // Set when the stage level is above 10 and any battle hero is below four times
                // that level. For stage level 12 the threshold is 48, so a level-40 hero shows
                // "+48" as recommended.
                bool isPowerful = false; 
                if ((int) stage.level > 10)
                {
                    foreach (var hero in Player.main.GetHeroes(Creature.Type.Battle))
                    {
                        if ((int) hero.level < (int) stage.level * 4)
                            isPowerful = true;
                    }
                }
                
                if(isPowerful)
                    freeEnterTexts[i].text = Localization.Format("용사+{0}권장", (int)stage.level * 4);
                else
                    freeEnterTexts[i].text = Localization.Format("입장");

                // Entry is free for the stage matching weekDungeonTry, or for any stage when no
                // rewards are recorded. Otherwise the paid button is shown.
                if ((int) Player.main.weekDungeonTry == i || Player.main.weekDungeonRewards.Count == 0)
                {
                    freeEnterButtons[i].gameObject.SetActive(true);
                }
                else
                {
                    // Price comes from the EnterWeek upgrade for this grade, with its level set to
                    // rewards recorded minus one.
                    var upgrade = (UpgradeBase)UpgradeBase.GetBase(string.Format("EnterWeek{0}", stage.grade)).DeepCopy();
                    upgrade.individualLevel = Player.main.weekDungeonRewards.Count -1;
                    // A day other than the local weekday of weekDungeonDateTime costs 1.3 times
                    // more, rounded: a seed of 100 becomes 130.
                    if(dayOfWeek != Player.main.weekDungeonDateTime.ToLocalTime().DayOfWeek)
                        upgrade.priceSeed = System.Math.Round(upgrade.priceSeed * 1.3f);
                    freeEnterButtons[i].gameObject.SetActive(false);
                    paidButton.Init(upgrade, () =>
                    {
                        // The confirmation gains a warning when a try is already set. Both paths
                        // then record this stage as the try and enter it.
                        if ((int) Player.main.weekDungeonTry != -1)
                        {
                            paidButton.ConfirmQuestionWithAfterAction(Localization.Format("{0} 난이도 요일던전을 다시 진행하시겠습니까?", stage.GetDifficultString()) + "\n" + Localization.Format("(주의! 현재 진행중인 난이도가 닫히게 됩니다.)"), () =>
                            {
                                Player.main.weekDungeonTry = stageIndex;
                                EnterDungeon(stageIndex);
                            });
                        }
                        else
                        {
                            paidButton.ConfirmQuestionWithAfterAction(Localization.Format("{0} 난이도 요일던전을 다시 진행하시겠습니까?", stage.GetDifficultString()), () =>
                            {
                                Player.main.weekDungeonTry = stageIndex;
                                EnterDungeon(stageIndex);
                            });
                        }
                    });
                }
            }
            changeButton.gameObject.SetActive(false);
            selectButton.gameObject.SetActive(true);
        }
        else
        {
            changeButton.gameObject.SetActive(true);
            selectButton.gameObject.SetActive(false);

            // Changing days is allowed only after at least one reward and while no try is set.
            if (Player.main.weekDungeonRewards.Count > 0 && (int) Player.main.weekDungeonTry == -1)
                changeButton.interactable = true;
            else
                changeButton.interactable = false;
        }
    }

    public void UpdateUI()
    {
        if (stages == null)
            return;
        
        // The cast requires the first reward of stage 0 to be a Jewel.
        var jewel = ((Jewel) stages[0].GetFirstTreasure());
        iconImage.sprite = SceneSingleton<ResourceManager>.Instance.menuIcons.GetSprite(stages[0].stageType + "_" + jewel.type);
        iconFrame.color = jewel.GetColor();

        var weekDayName = weekDayNames[dayOfWeek];
        dayOfWeekText.text = weekDayName;
        
        int cnt = 0;
        // Counts recorded rewards for this row's day.
        foreach (var rewardDay in Player.main.weekDungeonRewards)
        {
            if (rewardDay == dayOfWeek)
                cnt++;
        }
        if (cnt > 0)
            dayOfWeekText.text = dayOfWeekText.text + " " +  Localization.Format("({0}회 진행 완료)", cnt);

        if (dayOfWeek == Player.main.weekDungeonSelectedDayOfWeek)
        {
            selectGameObject.SetActive(true);
        }
        else
        {
            selectGameObject.SetActive(false);
        }
        
        title.text = stages[0].GetTitle();
        var treasure = stages[0].GetFirstTreasure();
        // The range runs from the first stage's reward count to the last stage's.
        description.text = Localization.Format("보상 : {0} {1}~{2}개", treasure.GetName(), treasure.count, stages[stages.Count-1].GetFirstTreasure().count);
        description.color = treasure.GetColor();

        UpdateButtons();
    }

    public void ShowEnterButtons(bool show)
    {
        enterButtonsGameObject.SetActive(show);
        selectButton.gameObject.SetActive(!show);
    }

    public void TouchedSelectButton()
    {
        if (dayOfWeek == Player.main.weekDungeonSelectedDayOfWeek)
        {
            // When the first paid button component is disabled, a no-retries message is shown
            // instead of the enter buttons.
            if (paidEnterButtons[0].enabled == false)
            {
                MFMsgBox.Show(Localization.Format("금일 재입장 가능 횟수를 모두 사용하였습니다.\n내일 다시 진행해 주세요!"));
                return;
            }
            ShowEnterButtons(true);
            return;
        }
        // A row for another day asks the owning list to select it.
        touchedChangeButtonAction();
    }

    public void TouchedCloseButton()
    {
        ShowEnterButtons(false);
    }
}
