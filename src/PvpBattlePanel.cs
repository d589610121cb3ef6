/*
 * Drives the PvP battle screen for the single rank type set in rankType. While enabled it listens
 * to player events, loads the cached season info and the player's rank for that type, and redraws
 * the player card, the title, the reward text and the battle button. Pressing battle asks the
 * server for a match, starts a PvP or Sky stage and spends one level of the battle-time upgrade,
 * which serves as the entry charge. When a stage of the same rank type ends, the victory and
 * defeat handlers upload the result and advance quests. A coroutine ticks every half second to
 * refresh the button and the season countdown.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class PvpBattlePanel : MonoBehaviour
{
    public Text timeText;
    
    public Text title;
    public Text battleChargeTime;
    public Text battleButtonText;
    public Button battleButtonButton;
    public Image battleButtonButtonDim;
    
    public PvpPlayerPanel pvpPlayerPanel;
    
    public Button previousRankListButton;
    public Button rankListButton;
    public Button rewardListButton;
    public Button selectHeroButton;
    public Image selectHeroButtonDim;

    public GameObject help;

    public Text rewardText;

    /// <summary>
    /// The player's own rank entry for rankType. It is replaced from DataManager.ranks in
    /// UpdateRankDatas and UpdateUI, or by a blank Rank when no season info is loaded.
    /// </summary>
    Datas.Rank rank;
    /// <summary>
    /// Season info for rankType. It stays null until UpdateRankDatas finds it in
    /// DataManager.rankInfos, and null is read everywhere as "no season loaded yet": the timer
    /// shows a connecting label and the buttons are disabled.
    /// </summary>
    Datas.RankInfo rankInfo;

    /// <summary>
    /// Picks which season this panel shows. It is also the key for the stored equip state index and
    /// part of the battle-time upgrade code.
    /// </summary>
    public Datas.RankInfo.Type rankType;

    /// <summary>
    /// OnEnable wires indexes 0, 1 and 2 by hand, so at least three toggles are expected. The
    /// selected index is stored on the player for each rank type.
    /// </summary>
    public List<Toggle> equipStateToggles;

    public Image backgroundImage;
    public Sprite battleBackSprite;
    public Sprite engelBackSprite;
    public Sprite devilBackSprite;
    
    /// <summary>
    /// Stores the chosen equip state under the rank type's name, then rebuilds the player's rank so
    /// its heroes and stats reflect that state before redrawing. It does nothing while no rank is
    /// loaded.
    /// </summary>
    void OnToggle(int index)
    {
        if(rank != null)
        {
            Datas.Player.main.equipPvpStateIndexes[rank.type.ToString()] = index;
            rank.VerifyAndRebuidPlayerRank();
            UpdateUI();
        }
    }
    
    /// <summary>
    /// A toggle group fires onValueChanged for the toggle turning off as well as the one turning
    /// on. Only the true call is forwarded, so each switch is handled once.
    /// </summary>
    public void OnEquipStateChanged0(bool state)
    {
        if(state)
        {
            OnToggle(0);
        }
    }
    
    public void OnEquipStateChanged1(bool state)
    {
        if(state)
        {
            OnToggle(1);
        }
    }
    
    public void OnEquipStateChanged2(bool state)
    {
        if(state)
        {
            OnToggle(2);
        }
    }
    
    /// <summary>
    /// Beginner seasons use the Infinity battle-time upgrade, so both types draw on one pool of
    /// entry charges. Every other type uses "PvpBattleTime" plus its own type name, e.g.
    /// "PvpBattleTimeSky".
    /// </summary>
    public Datas.UpgradeBase GetBattleTimeUpgradeBase()
    {
        if(rankType == Datas.RankInfo.Type.Beginner)
        {
            return Datas.UpgradeBase.GetBase("PvpBattleTime" + Datas.RankInfo.Type.Infinity);
        }
        else
        {
            return Datas.UpgradeBase.GetBase("PvpBattleTime" + rankType);
        }
    }

	public void OnEnable ()
    {
        // These four subscriptions are made even when not logged in and are always removed in
        // OnDisable. The toggle listeners, the data load and the ticker only start after login.
        Datas.Player.UpdatedUpgardeLevelEvent += UpdatedUpgardeLevelEvent;
        Datas.Player.UpdatedRankEvent += UpdatedRankEvent;

        Datas.Player.VictoryStageEvent += VictoryStageEvent;
        Datas.Player.DefeatStageEvent += DefeatStageEvent;

        if(AccountManager.Instance.isLogin)
        {
            equipStateToggles[0].onValueChanged.AddListener(OnEquipStateChanged0);
            equipStateToggles[1].onValueChanged.AddListener(OnEquipStateChanged1);
            equipStateToggles[2].onValueChanged.AddListener(OnEquipStateChanged2);

            // Listeners are already attached, so setting isOn below can call OnToggle, which only
            // acts once rank has been loaded.
            int index = Datas.Player.main.GetPvpEquipStateIndex(rankType.ToString());
            for(int i=0; i<equipStateToggles.Count; ++i)
            {
                equipStateToggles[i].isOn = (i == index);
            }

            UpdateUI();


            // Season infos are fetched again when none are held or the cached copy is more than
            // ten minutes old. Otherwise the cached data is applied at once.
            if(rankInfo == null || Datas.DataManager.Instance.rankInfosUpdateDateTime.AddMinutes(10) < DateTime.UtcNow)
            {
                Datas.DataManager.Instance.UpdateRankInfos();
            }
            else
            {
                UpdateRankDatas();
            }
            StartCoroutine(StartTimeChecker());
        }
    }

    public void OnDisable()
    {
        // Clears the runtime listeners added in OnEnable, so that enabling the panel again does
        // not attach them twice.
        foreach(Toggle t in equipStateToggles)
        {
            t.onValueChanged.RemoveAllListeners();
        }
        Datas.Player.UpdatedUpgardeLevelEvent -= UpdatedUpgardeLevelEvent;
        Datas.Player.UpdatedRankEvent -= UpdatedRankEvent;

        Datas.Player.VictoryStageEvent -= VictoryStageEvent;
        Datas.Player.DefeatStageEvent -= DefeatStageEvent;

        // Closes any rank or reward list opened from this panel so it does not stay on screen
        // after the panel is hidden.
        SceneSingleton<PvpRankList>.Instance.Hide();
        SceneSingleton<PvpRewardList>.Instance.Hide();
    }
    
    /// <summary>
    /// Both PvP and Sky stages count. Only a stage whose player rank matches this panel's rankType
    /// reports a result, so panels for different types can listen at the same time without double
    /// uploads.
    /// </summary>
    void VictoryStageEvent(Datas.Stage stage)
    {
        if(stage.stageType == Datas.Stage.StageType.PvP
           || stage.stageType == Datas.Stage.StageType.Sky)
        {
            if(stage.playerRank.type == rankType)
            {
                CompletePvP(true);
            }
        }
    }
    
    void DefeatStageEvent(Datas.Stage stage)
    {
        if(stage.stageType == Datas.Stage.StageType.PvP
           || stage.stageType == Datas.Stage.StageType.Sky)
        {
            if(stage.playerRank.type == rankType)
            {
                CompletePvP(false);
            }
        }
    }

    /// <summary>
    /// Refreshes the button only when the changed upgrade is this panel's battle-time charge.
    /// </summary>
    void UpdatedUpgardeLevelEvent(string code, double value)
    {
        if(code == GetBattleTimeUpgradeBase().code)
        {
            UpdateButton();
        }
    }

    void UpdatedRankEvent()
    {
        UpdateRankDatas();
    }

    /// <summary>
    /// Pulls the latest season info and player rank for rankType from DataManager and rebuilds the
    /// rank. If the player has heroes selected but the rank has not yet come from the server, it is
    /// uploaded with "create". That happens only when the season has no stage limit or the player's
    /// top cleared stage is below it, e.g. limitStage 500 with topClearStage 320 uploads, 500 does
    /// not. Ends with UpdateUI whether or not anything was found.
    /// </summary>
    void UpdateRankDatas()
    {
        if(Datas.DataManager.Instance.rankInfos.ContainsKey(rankType))
        {
            rankInfo = Datas.DataManager.Instance.rankInfos[rankType];
        }

        if(Datas.DataManager.Instance.ranks.ContainsKey(rankType))
        {
            rank = Datas.DataManager.Instance.ranks[rankType];
            rank.VerifyAndRebuidPlayerRank();

            if(rank.heroList.Count > 0)
            {
                if(rank.isServerData == false)
                {
                    if(rankInfo.limitStage == 0
                       || Datas.Player.main.topClearStage < rankInfo.limitStage)
                    {
                        Datas.DataManager.Instance.UploadRank(rank, "create");
                    }
                }
            }
        }
        UpdateUI();
    }

    /// <summary>
    /// With season info, reads rank fresh from DataManager and shows it together with the rank
    /// rate. It then picks the background, title, reward text and help icon for each type. Without
    /// season info, it hides the season items and shows the type name and a new Rank that carries
    /// only the player's name. Always finishes with UpdateButton.
    /// </summary>
    public void UpdateUI()
    {
        if(rankInfo != null)
        {
            rank = Datas.DataManager.Instance.ranks[rankType];
            pvpPlayerPanel.UpdateUI(rank, true);
            
            if(rankInfo.type == Datas.RankInfo.Type.Infinity)
            {
                backgroundImage.sprite = battleBackSprite;
                this.title.text = rankInfo.GetTitle();
                rewardText.text = Localization.Format("승리 시 보상 상자를 얻을 수 있습니다. (3, 5승 시 추가 보상)");
                help.gameObject.SetActive(false);
            }
            else if(rankInfo.type == Datas.RankInfo.Type.Beginner)
            {
                backgroundImage.sprite = battleBackSprite;
                this.title.text = rankInfo.GetTitle();
                rewardText.text = Localization.Format("승리 시 보상 상자를 얻을 수 있습니다. (3, 5승 시 추가 보상)");
                help.gameObject.SetActive(true);
            }
            else if(rankInfo.type == Datas.RankInfo.Type.Sky)
            {
                // Sky backgrounds alternate by floor: odd floors (1, 3, 5…) use devilBackSprite,
                // even floors use engelBackSprite.
                backgroundImage.sprite = rank.floor % 2 == 1 ? devilBackSprite : engelBackSprite;//선공,후공
                //PVP 천공대전
                this.title.text = rankInfo.GetTitle() + " " + Localization.Format("{0}층", rank.floor);
                rewardText.text = Localization.Format("층을 돌파할 때마다 보상 상자를 얻을 수 있습니다.");
                help.gameObject.SetActive(true);
            }
            backgroundImage.gameObject.SetActive(true);
            
            // A previous season exists only from season 2 on. With num 1, num-1 is 0 and the
            // button hides.
            previousRankListButton.gameObject.SetActive(rankInfo.num-1 > 0);
        }
        else
        {
            backgroundImage.gameObject.SetActive(false);
            rewardText.text = string.Empty;
            help.gameObject.SetActive(false);

            this.title.text = Datas.RankInfo.GetName(rankType);
            this.timeText.text = string.Empty;

            // A new Rank is made on each call, so the player card shows the player's name on an
            // otherwise default rank.
            rank = new Datas.Rank();
            rank.userName = Datas.Player.main.userName;
            pvpPlayerPanel.UpdateUI(rank);
        }
        UpdateButton();
    }

    /// <summary>
    /// Opens the list for season num-1, under the same condition that shows the button.
    /// </summary>
    public void TouchedPreviousRankListButton()
    {
        if(rankInfo != null && rankInfo.num-1 > 0)
        {
            SceneSingleton<PvpRankList>.Instance.Show(rankInfo.type, rankInfo.num-1, Localization.Format("이전 시즌 순위"));
        }
    }

    /// <summary>
    /// Before the season's start time, the current list is refused with a message instead of being
    /// opened.
    /// </summary>
    public void TouchedRankListButton()
    {
        if(rankInfo.startTime > MFHttpManager.ServerNow)
        {
            MFMsgBox.Show(Localization.Format("시즌이 아직 열리지 않았습니다."), string.Empty);
            return;
        }

        if(rankInfo != null)
        {
            SceneSingleton<PvpRankList>.Instance.Show(rankInfo.type, rankInfo.num, Localization.Format("{0} 현재 순위", Datas.RankInfo.GetName(rankType)));
        }
    }

    public void TouchedRewardListButton()
    {
        if(rankInfo != null)
        {
            SceneSingleton<PvpRewardList>.Instance.Show(rankInfo.type, rankInfo.num, Localization.Format("{0} 보상", rankInfo.GetTitle()));
        }
    }

    /// <summary>
    /// When hero selection closes, the rank is rebuilt from the new hero list and the panel
    /// redrawn.
    /// </summary>
    public void TouchedSelectButton()
    {
        HeroSelectionPanel.Instance.Show(rankType, () =>
        {
            rank.VerifyAndRebuidPlayerRank();
            UpdateUI();
        });
    }

    /// <summary>
    /// Players who have not entered a name are asked for one first. Confirming marks
    /// isUserNameInput as 1 and goes straight on into the battle.
    /// </summary>
    public void TouchedBattleButton()
    {
        if(Datas.Player.main.isUserNameInput == 0)
        {
            NameInputPanel.Show(() =>
            {
                Datas.Player.main.isUserNameInput = 1;
                EnterBattle();
            });
        }
        else
        {
            EnterBattle();
        }
    }

    /// <summary>
    /// Checks locally in this order: the season has ended, no heroes are chosen, and for Sky the
    /// equipment bag has at least one free slot. It then sends type, num and point to
    /// find_pvp_rank_v6.php. On success, rankOrder from the response updates rank.rank. Non-Sky
    /// types get an enemyRank for a PvP stage, while Sky builds its stage from the player's rank
    /// and stoneCount alone.
    /// </summary>
    public void EnterBattle()
    {
        if(rankInfo.IsEnd() == true)
        {
            MFMsgBox.Show(Localization.Format("시즌이 종료 되었습니다\n다음 시즌을 기다려 주세요."), string.Empty);
            return;
        }

        if(rank.heroList.Count == 0)
        {
            MFMsgBox.Show(Localization.Format("PVP에 출전할 용사를 선택해 주세요."), string.Empty);
            return;
        }

        if(rank.type == Datas.RankInfo.Type.Sky)
        {
            if(Datas.Player.main.IsEquipSpace(1) == false)
            {
                //장비가방이 가득 찼습니다. 필요없는 장비를 분해해주세요
                MFMsgBox.Show(Localization.Format("장비가방이 가득 찼습니다. 필요없는 장비를 분해해주세요"), string.Empty);
                return;
            }
        }

        // Stays disabled until the callback's UpdateButton, so the battle button cannot send a
        // second request while one is pending.
        battleButtonButton.interactable = false;
        PrefabSingleton<LoadingPanel>.Instance.StartProcess();

        MFHttpManager.Instance.
                Request(GameManager.GetServerUrl() +
                        "find_pvp_rank_v6.php", new Dictionary<string, object>(){
                                                        {"type", rank.type},
                                                        {"num", rank.num},
                                                        {"point", rank.point}},
                delegate(NetworkData networkData)
        {
            if(networkData.errorCode == NetworkData.ErrorCode.Success)
            {
                rank.rank = Convert.ToInt32(networkData.items["rankOrder"]);
                int diaCount = Convert.ToInt32(networkData.items["diaCount"]);
                int stoneCount = Convert.ToInt32(networkData.items["stoneCount"]);
                if(rank.type != Datas.RankInfo.Type.Sky)
                {
                    // The response's enemyRank entry is cast straight to a Rank and set up with
                    // InitFromServer before the stage is built.
                    Datas.Rank enemyRank = (Datas.Rank)networkData.items["enemyRank"];
                    enemyRank.InitFromServer();

                    SceneSingleton<BattleField>.Instance.StartStage(Datas.Stage.CreatePvpStage(rank, enemyRank, diaCount, stoneCount));
                }
                else
                {
                    SceneSingleton<BattleField>.Instance.StartStage(Datas.Stage.CreateSkyStage(rank, stoneCount));
                }

                // Called with -1 only after a successful match, so a failed request costs no
                // charge. The level is the count shown on the button as current/max.
                GetBattleTimeUpgradeBase().LevelUp(-1, true);//forceLevelUp
            }
            else if((int)networkData.errorCode == 101)
            {
                //죄송합니다ㅠ 서버 점검중입니다. 안정적인 서비스를 위해 최선을 다하겠습니다.
                MFMsgBox.Show(Localization.Format("죄송합니다ㅠ\n서버 점검중입니다\n안정적인 서비스를 위해 최선을 다하겠습니다."), string.Empty);
            }
            else if((int)networkData.errorCode == 102)
            {
                MFMsgBox.Show(Localization.Format("시즌이 종료 되었습니다\n다음 시즌을 기다려 주세요."), string.Empty);
            }
            else if((int)networkData.errorCode == 103)
            {
                MFMsgBox.Show(Localization.Format("새로운 시즌에 도전할 용사를 모집중입니다.\n잠시 후 다시 시도해주세요\n"), string.Empty);
            }
            else if((int)networkData.errorCode == 104 || (int)networkData.errorCode == 105)
            {
                MFMsgBox.Show(Localization.Format("입장이 불가능한 대전입니다."), string.Empty);
            }
            else if((int)networkData.errorCode == 110)
            {
                MFMsgBox.Show(Localization.Format("하루 입장제한 횟수에 도달하였습니다. 대전은 24시간 기준 132회까지 입장할 수 있습니다."), string.Empty);
            }
            else
            {
                // Any code other than success, 101 to 105 and 110 falls back to the generic
                // network popup.
                GameManager.Instance.ShowNetworkPopup();
            }
            
            // Runs for every outcome. It closes the loading overlay and restores the button, which
            // stays disabled if no charges remain or the season has ended.
            PrefabSingleton<LoadingPanel>.Instance.EndProcess();
            UpdateButton();
        });
    }

    /// <summary>
    /// With no season info or an ended season, the battle button is disabled and shows the
    /// season-over label. Otherwise the charge timer shows MAX at max level, or else the time to
    /// the next charge. The label reads "title (current/max)", e.g. 3 of 5 charges gives "(3/5)",
    /// and 0 charges disables the button. The dim images follow interactable. The rank lists and
    /// hero selection are usable only while a season is running.
    /// </summary>
    public void UpdateButton()
    {
        if(rankInfo == null || rankInfo.IsEnd() == true)
        {
            battleButtonButton.interactable = false;
            battleButtonText.text = Localization.Format("시즌종료");
        }
        else
        {
            Datas.UpgradeBase upgradeBase = GetBattleTimeUpgradeBase();
            if(upgradeBase.isMaxLevel())
            {
                battleChargeTime.text = "MAX";
            }
            else
            {
                battleChargeTime.text = upgradeBase.GetProgressTime();
            }

            string buttonTitle = string.Empty;
            if(rankType == Datas.RankInfo.Type.Sky)
            {
                buttonTitle = Localization.Format("입장");
            }
            else
            {
                buttonTitle = Localization.Format("대전");
            }
            battleButtonText.text = string.Format("{0} ({1}/{2})", buttonTitle, upgradeBase.currentLevel, upgradeBase.maxLevel);

            if(upgradeBase.currentLevel == 0)
            {
                battleButtonButton.interactable = false;
            }
            else
            {
                battleButtonButton.interactable = true;
            }
        }
        battleButtonButtonDim.enabled = !battleButtonButton.interactable;

        bool active = rankInfo != null && rankInfo.IsEnd() == false;
        rankListButton.interactable = active;
        previousRankListButton.interactable = active;
        selectHeroButton.interactable = active;
        selectHeroButtonDim.enabled = !selectHeroButton.interactable;
    }

    /// <summary>
    /// Runs every 0.5 s until the coroutine is stopped. Toggling the text's active state on each
    /// tick makes it blink at half-second steps. This is used for waiting-for-start, tallying and
    /// "ending soon". A normal countdown keeps the text shown.
    /// </summary>
    IEnumerator StartTimeChecker()
    {
        while(true)
        {
            UpdateButton();

            if(rankInfo == null)
            {
                timeText.text = Localization.Format("접속중");
            }
            else if(rankInfo.IsEnd() == true)
            {
                //준비중
                if(rankInfo.startTime > MFHttpManager.ServerNow)
                {
                    TimeSpan gap = rankInfo.startTime - MFHttpManager.ServerNow;

                    // Uses whole TotalHours, so a start 30 h 15 m away shows 30 hours and 15
                    // minutes instead of days. A gap under one hour shows minutes, and under one
                    // minute shows "starting soon".
                    if((int)gap.TotalHours > 0)
                    {
                        if(gap.Minutes > 0)
                        {
                            timeText.text = Localization.Format("시즌을 준비중입니다. {0}시간 {1}분 후 시작", (int)gap.TotalHours, gap.Minutes);
                        }
                        else
                        {
                            timeText.text = Localization.Format("시즌을 준비중입니다. {0}시간 후 시작", (int)gap.TotalHours);
                        }
                    }
                    else if(gap.Minutes > 0)
                    {
                        timeText.text = Localization.Format("시즌을 준비중입니다. {0}분 후 시작", gap.Minutes);
                    }
                    else
                    {
                        timeText.text = Localization.Format("시즌을 준비중입니다. 곧 시즌이 시작됩니다");
                    }

                    timeText.gameObject.SetActive(!timeText.gameObject.activeSelf);
                }

                //기다림
                if(rankInfo.endTime <= MFHttpManager.ServerNow)
                {
                    timeText.text = Localization.Format("시즌이 종료되었습니다. 순위를 집계 중입니다.");

                    timeText.gameObject.SetActive(!timeText.gameObject.activeSelf);
                    if(Datas.DataManager.Instance.rankInfosUpdateDateTime.AddMinutes(5) < DateTime.UtcNow)
                    {
                        Datas.DataManager.Instance.UpdateRankInfos();
                    }
                }
            }
            else
            {
                // Shows the two largest units of the remaining time. The lower unit is dropped
                // when it is zero, e.g. 1 day 0 h 40 m shows only "1 day", and 0 days 2 h 15 m
                // shows "2 h 15 m".
                TimeSpan gap = rankInfo.endTime - MFHttpManager.ServerNow;
             
                if(gap.Days > 0)
                {
                    timeText.gameObject.SetActive(true);
                    if(gap.Hours > 0)
                    {
                        timeText.text = Localization.Format("{0}일 {1}시간 후 종료", gap.Days, gap.Hours);
                    }
                    else
                    {
                        timeText.text = Localization.Format("{0}일 후 종료", gap.Days);
                    }
                }
                else if(gap.Hours > 0)
                {
                    timeText.gameObject.SetActive(true);
                    if(gap.Minutes > 0)
                    {
                        timeText.text = Localization.Format("{0}시간 {1}분 후 종료", gap.Hours, gap.Minutes);
                    }
                    else
                    {
                        timeText.text = Localization.Format("{0}시간 후 종료", gap.Hours);
                    }
                }
                else if(gap.Minutes > 0)
                {
                    timeText.gameObject.SetActive(true);
                    timeText.text = Localization.Format("{0}분 후 종료", gap.Minutes);
                }
                else
                {
                    timeText.text = Localization.Format("곧 시즌이 종료됩니다");
                    timeText.gameObject.SetActive(!timeText.gameObject.activeSelf);
                }
            }
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Takes the battle's result point for a win or loss and uploads the rank with "win" or "lose".
    /// On errorCode 0 for non-Sky types, a win updates the streak leaderboard with winStreak and
    /// the daily streak quest. An Infinity rank in the top 100 logs each hero's code with +1 or -1.
    /// The daily PvP quest counts only when one side was wiped out or stageInfo.currentTime is 0.
    /// Code 101 means the season ended and the result was voided. Any other error offers a retry
    /// that calls CompletePvP again with the same outcome, reading the result point again from the
    /// current stageInfo.
    /// </summary>
    void CompletePvP(bool isWin)
    {
        decimal resultPoint = SceneSingleton<BattleField>.Instance.stageInfo.GetResultPoint(isWin);
        PrefabSingleton<LoadingPanel>.Instance.StartProcess();
        Datas.DataManager.Instance.UploadRank(rank, isWin ? "win" : "lose", resultPoint,
                                              (errorCode) =>
        {
            if(errorCode == 0)
            {
                if(rankType != Datas.RankInfo.Type.Sky)
                {
                    if(isWin)
                    {
                        SceneSingleton<WorldManager>.Instance.UpdatePvpStreakLeaderboard(rank.winStreak);
                        Datas.Player.main.AddQuestValue("QuestDayPvPStreak", 1);
                    }
                    
                    if(rank.type == Datas.RankInfo.Type.Infinity && rank.rank <= 100)
                    {
                        foreach(Datas.Creature creature in rank.heroList)
                        {
                            GameManager.Instance.LogEvent("PvPRatio",
                                                          creature.creatureBase.code,
                                                          isWin ? "Win" : "Lose",
                                                          isWin ? 1 : -1);
                        }
                    }
                    
                    if(SceneSingleton<BattleField>.Instance.GetAllLiveAllyCount() == 0
                       || SceneSingleton<BattleField>.Instance.GetAllLiveEnemyCount() == 0
                       || (float)SceneSingleton<BattleField>.Instance.stageInfo.currentTime == 0f)
                    {
                        Datas.Player.main.AddQuestValue("QuestDayPvP", 1);
                    }
                }
            }
            else if(errorCode == 101)
            {
                MFMsgBox.Show(Localization.Format("시즌이 종료되어 대전이 무효처리 되었습니다."), string.Empty);
            }
            else
            {
                MFMsgBox.Show(Localization.Format("서버와의 연결이 끊겼습니다.\n네트웍 연결상태를 확인하신 후 다시 시도해 주세요.\n(연결이 안될 경우 데이터가 유실될 수 있습니다)"),
                              string.Empty,
                              (isOk) =>
                {
                    CompletePvP(isWin);
                }, Localization.Format("재시도"));
            }

            PrefabSingleton<LoadingPanel>.Instance.EndProcess();
        });
    }

    /// <summary>
    /// Help text exists only for Beginner, which shows its limitStage, and for Sky. For Infinity,
    /// UpdateUI hides the help icon.
    /// </summary>
    public void TouchedHelpButton()
    {
        if(rankInfo.type == Datas.RankInfo.Type.Beginner)
        {
            SceneSingleton<SimpleInfoPopup>.Instance.ShowTextOnly(help.transform.position,
                                                                  Localization.Format("원정대의 최고 돌파 스테이지가 {0}미만 일 때 입장이 가능한 초급자용 대전입니다.\n(루키대전은 무한대전과 대전 가능 횟수를 공유하므로 하나의 대전에 집중해서 포인트를 쌓고 보상받으세요!)", rankInfo.limitStage));
        }
        else if(rankInfo.type == Datas.RankInfo.Type.Sky)
        {
            SceneSingleton<SimpleInfoPopup>.Instance.ShowTextOnly(help.transform.position,
                                                            Localization.Format("층을 돌파할 때마다 천공의돌이 들어있는 보상상자와 시즌점수를 얻을 수 있습니다. 시즌점수는 돌파 시간, 골드획득속성에 영향을 받습니다.\n시즌이 종료되면 점수는 초기화 되며 다시 1층부터 시작합니다.\n층이 높아 질수록 적은 더욱 강력해지며 더 많은 용사들의 입장이 제한됩니다."));
        }
    }
}
