/*
 * Fills a dungeon details panel from a Stage, then keeps its kill counts and revive button current
 * while it is visible. Show stores the stage, picks a world-boss or regular layout, prices and
 * wires the revive button, and calls UpdateUI. UpdateUI fills the title, hero slots and reward,
 * then refreshes counts and buttons. The static Player events are subscribed only between OnEnable
 * and OnDisable, so the handlers run only while the panel is shown. TouchedCloseButton leaves
 * through BattleField, either directly once the stage has ended or after a confirmation that first
 * records a defeat.
 */
using System;
using System.Collections.Generic;
using Datas;
using GameDataEditor;
using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween;

public class DungeonDetailPanel : SceneSingleton<DungeonDetailPanel>
{
	public List<SimpleHeroItem> heroItems;
	
	public Text title;
    public Text monsterKillText;
    public Text monsterRemainText;
    public Text rewardText;
    public BuyButton retryButton;
    public Button closeButton;

    public GameObject monsterPanel;

    public UnityEngine.UI.GridLayoutGroup allyLayoutGroup;
    public Text descriptionText;

    Stage stage;
    static Action<bool> afterCallback;

    public void Show(Stage stage)
    {
        // The stage must be stored before SetActive below, because enabling subscribes handlers
        // that read it.
        this.stage = stage;

        if (stage.stageType != Stage.StageType.WorldBoss)
        {
            allyLayoutGroup.childAlignment = TextAnchor.UpperLeft;
            allyLayoutGroup.constraintCount = 1;
            monsterPanel.SetActive(true);
            descriptionText.text = Localization.Format("던전과 PvP에서는 원정에서 올린 스텟 능력치는 적용되지 않습니다");
        }
        else
        {
            allyLayoutGroup.childAlignment = TextAnchor.UpperCenter;
            allyLayoutGroup.constraintCount = 2;
            monsterPanel.SetActive(false);
            descriptionText.text = Localization.Format("월드보스의 강인함은 용사의 강화레벨과 도전자의 처치 횟수에 영향을 받습니다.");
        }

		gameObject.SetActive(true);
        // The upgrade key is built from the grade, so grade 3 looks up RetryDungeon3;
        // individualLevel is zeroed on the returned object before it prices the button.
        var retryUpgradeBase = (UpgradeBase)UpgradeBase.GetBase(string.Format("RetryDungeon{0}", stage.grade)).DeepCopy();
        retryUpgradeBase.individualLevel = 0;
        retryButton.Init(retryUpgradeBase, () =>
                         {
                             // Only an accepted confirmation revives every hero, hides the button,
                             // clears the result notice and restarts the stage music.
                             retryButton.ConfirmQuestionWithAfterAction(Localization.Format("모든 용사를 즉시 부활하시겠습니까?"),()=>{
                                 SceneSingleton<BattleField>.Instance.ResurrectAllHero();
                                 retryButton.gameObject.SetActive(false);
                                 SceneSingleton<TopPanel>.Instance.HideResultNotice();
                                 SceneSingleton<ResourceManager>.Instance.StartMusic(SceneSingleton<BattleField>.Instance.stageInfo);
                             },null,false);
                         });

        UpdateUI();
	}

	public void Hide()
	{
        gameObject.SetActive(false);
	}

    void OnEnable()
    {
        Player.DieOrLiveCreatureEvent += DieOrLiveCreatureEvent;
        Player.ArrivedStageEvent += ArrivedStageEvent;
        Player.VictoryStageEvent += VictoryStageEvent;
        Player.DefeatStageEvent += DefeatStageEvent;
    }

    void OnDisable()
    {
        Player.DieOrLiveCreatureEvent -= DieOrLiveCreatureEvent;
        Player.ArrivedStageEvent -= ArrivedStageEvent;
        Player.VictoryStageEvent -= VictoryStageEvent;
        Player.DefeatStageEvent -= DefeatStageEvent;
    }

    void VictoryStageEvent(Stage stage)
    {
        UpdateButtons();
    }

    void DefeatStageEvent(Stage stage)
    {
        UpdateButtons();
    }

    void DieOrLiveCreatureEvent(CreatureSprite creatureSprite)
    {
        UpdateKillUI();
    }

    void ArrivedStageEvent(Stage stage)
    {
        UpdateKillUI();
    }

    void UpdateUI()
    {
        title.text = stage.GetFullTitle();

        List<Creature> heroList = null;

        // A stage with a playerRank shows that rank's heroes instead of the player's battle
        // heroes.
        if (stage.playerRank != null)
        {
            heroList = stage.playerRank.heroList;
        }
        else
        {
            heroList = Player.main.GetHeroes(Creature.Type.Battle);
        }

        // Slots past the hero count are hidden: with 5 slots and 3 heroes, slots 3 and 4 are
        // turned off. Heroes beyond the slot count are not shown.
        for (int i = 0; i < heroItems.Count; i++)
        {
            if (i < heroList.Count)
            {
                heroItems[i].gameObject.SetActive(true);
                heroItems[i].Init(heroList[i]);
            }
            else
            {
                heroItems[i].gameObject.SetActive(false);
            }
        }

        // Reward text appears only for exactly one treasure; zero or several leave it blank.
        if (stage.rewardTreasures.Count==1)
        {
            var rewardTreasure = stage.GetFirstTreasure();
            rewardText.text = Localization.Format("완료 보상") + "\n" + rewardTreasure.GetColorTitle();
        }
        else
        {
            rewardText.text = string.Empty;
        }

        UpdateKillUI();
        UpdateButtons();
    }

    void UpdateKillUI()
    {
        int allEnemy = SceneSingleton<BattleField>.Instance.GetAllEnemyCount();
        int liveEnemy = SceneSingleton<BattleField>.Instance.GetAllLiveEnemyCount();

        // Kills are derived as total minus living, so 12 enemies with 4 alive shows 8 killed.
        monsterKillText.text = Localization.Format("{0}마리 처치", allEnemy - liveEnemy);
        monsterRemainText.text = Localization.Format("남은 몬스터 {0}", liveEnemy);
    }

    void UpdateButtons()
    {
        // Revive is offered only outside world boss stages and only once no ally is alive.
        if (stage.stageType != Stage.StageType.WorldBoss && SceneSingleton<BattleField>.Instance.GetAllLiveAllyCount() == 0)
        {
            // A limitTime of 0 means there is no time limit; otherwise some time must remain. When
            // every ally is dead but time has run out, the button keeps whatever state it already
            // had.
            if ((float)SceneSingleton<BattleField>.Instance.stageInfo.limitTime == 0 || (float)SceneSingleton<BattleField>.Instance.stageInfo.currentTime > 0)
            {
                retryButton.gameObject.SetActive(true);
            }
        }
        else
        {
            retryButton.gameObject.SetActive(false);
        }
    }

	public void TouchedCloseButton()
	{
        // An ended stage cannot be left while a reward box is still unopened; the player is told
        // to open it instead.
        if (stage.isEndStage)
        {

            if (SceneSingleton<BattleField>.Instance.IsExistRewardBox())
            {
                MFMsgBox.Show(Localization.Format("보상상자를 터치해서 열어보세요!"), string.Empty);
            }
            else
            {
                // Only a fully cleared stage tries an ad; when ShowAdmob returns false,
                // BotBlockPanel.CheckAndShow runs instead.
                if( SceneSingleton<BattleField>.Instance.GetAllLiveEnemyCount() == 0 )
                {
                    if (!Singleton<GameManager>.Instance.ShowAdmob(true,2))
                    {
                        BotBlockPanel.CheckAndShow();
                    }
                }

                SceneSingleton<BattleField>.Instance.StartFellowshipStage();
            }
        }
        else
        {
            // Leaving an unfinished dungeon records a defeat before returning to the fellowship
            // stage; cancelling does nothing.
            MFMsgBox.ShowOkCancel(Localization.Format("던전 진행을 중단하고 원정으로 돌아가시겠습니까?"), string.Empty, (bool isOk) =>
            {
                if (isOk)
                {
                    SceneSingleton<BattleField>.Instance.DefeatStage();
                    SceneSingleton<BattleField>.Instance.StartFellowshipStage();
                }
            });
        }	
	}

}
