using UnityEngine;
using UnityEngine.UI;

// 차원의 습격 상세 정보 패널.
public class WorldBossDetailPanel : SceneSingleton<WorldBossDetailPanel>
{
    // 차원의 습격 이름 텍스트.
    public Text title;

    // 차원의 습격 시간 텍스트.
    public Text timeText;

    // 발견자 텍스트.
    public Text finderText;

    // 플레이어 이름 텍스트.
    public Text userNameText;

    // 차원의 습격 포인트 텍스트.
    public Text pointText;

    // 차원의 습격 진행도 텍스트.
    public Text progressText;

    // 대전버튼 이름 텍스트.
    public Text battleButtonText;

    // 대전 버튼.
    public BuyButton battleButton;

    // 순위 보기 버튼.
    public Button rankListButton;

    // 참여시 보상 아이콘.
    public Image challengeRewardIcon;

    // 참여시 보상 텍스트.
    public Text challengeRewardText;

    // 섬멸시 보상 아이콘.
    public Image completionRewardIcon;

    // 섬멸시 보상 텍스트.
    public Text completionRewardText;

    // 획득 버튼.
    public Button rewardButton;

    // 획득 버튼 텍스트.
    public Text rewardButtonText;

    // 결과 패널.
    public WorldBossResultPanel resultPanel;

    // 차원의 습격 정보.
    private Datas.WorldBossInfo worldBossInfo;

    // 패널 표시.
    public void Show(Datas.WorldBossInfo worldBossInfo)
    {
        this.worldBossInfo = worldBossInfo;

        gameObject.SetActive(true);

        ResourceManager.Instance.PlayUISound("OpenPanel");
    }

    // 패널 숨김.
    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Awake()
    {
    }

    // 켜졌을때.
    public void OnEnable()
    {
        Datas.Player.UpdatedWorldBossEvent += UpdatedWorldBossEvent;
        Datas.Player.VictoryStageEvent += VictoryStageEvent;
        Datas.Player.DefeatStageEvent += DefeatStageEvent;
        Datas.UpgradeBase upgradeBase = Datas.UpgradeBase.GetBase("PvpBattleTimeWorldBoss" + worldBossInfo.equipGrade);
        battleButton.Init(upgradeBase, () =>
        {
            battleButton.ShowConfirmMsgBox(Localization.Format("입장하시겠습니까?"), isOk =>
            {
                if (isOk == true)
                    EnterBattle(enterOk =>
                    {
                        if (enterOk == true)
                        {
                            battleButton.ConfirmIfCan();
                        }
                    });
            });
        });

        if (AccountManager.Instance.isLogin == true)
        {
            UpdateUI();
            PrefabSingleton<LoadingPanel>.Instance.StartProcess();
            Datas.DataManager.Instance.UpdateWorldBossDatas(1, errorCode =>
               {
                   PrefabSingleton<LoadingPanel>.Instance.EndProcess();
               });
            StartCoroutine(StartUpdateWorldBoss());
            StartCoroutine(StartTimeChecker());
        }
    }

    // 30초마다 결과 갱신.
    private System.Collections.IEnumerator StartUpdateWorldBoss()
    {
        while (true)
        {
            yield return new WaitForSeconds(30.0f);
            if (worldBossInfo.IsEndDelayTime() == true)
            {
                Datas.DataManager.Instance.UpdateWorldBossDatas(1);
            }
        }
    }

    // 꺼졌을때.
    public void OnDisable()
    {
        Datas.Player.UpdatedWorldBossEvent -= UpdatedWorldBossEvent;
        Datas.Player.VictoryStageEvent -= VictoryStageEvent;
        Datas.Player.DefeatStageEvent -= DefeatStageEvent;
    }

    // 승리 이벤트.
    private void VictoryStageEvent(Datas.Stage stage)
    {
        if (stage.stageType == Datas.Stage.StageType.WorldBoss)
        {
            Complete(stage.GetResultPoint());
        }
    }

    // 패배 이벤트.
    private void DefeatStageEvent(Datas.Stage stage)
    {
        if (stage.stageType == Datas.Stage.StageType.WorldBoss)
        {
            Complete(stage.GetResultPoint(false));
        }
    }

    // 차원의 습격 갱신 이벤트.
    private void UpdatedWorldBossEvent()
    {
        // 차원의 습격 갱신.
        UpdateRankDatas();

        // 정보 갱신.
        UpdateUI();
    }

    // 차원의 습격 갱신.
    private void UpdateRankDatas()
    {
        // 차원의 습격 정보 갯수만큼 반복.
        foreach (Datas.WorldBossInfo worldBossInfo in Datas.DataManager.Instance.worldBossInfos)
        {
            // 같을 경우...
            if (worldBossInfo.id == this.worldBossInfo.id)
            {
                // 교체.
                this.worldBossInfo = worldBossInfo;
                break;
            }
        }
    }

    // 정보 갱신.
    public void UpdateUI()
    {
        title.text = worldBossInfo.MakeStage().GetFullTitle();
        timeText.text = worldBossInfo.GetRemainTimeText();
        finderText.text = worldBossInfo.GetFinderText();
        userNameText.text = Datas.Player.main.userName;

        // 포인트 정보.
        {
            string text = string.Empty;

            // 발견자 포인트.
            {
                string finderLine = Localization.Format("발견자") + string.Format(" {0}P", (1000m * worldBossInfo.pointRate)) + "\n";

                if (worldBossInfo.IsFinder() == false)
                    finderLine = finderLine.ConvertColorText(Color.gray);

                text += finderLine;
            }

            // 입장 포인트.
            text += Localization.Format("입장") + string.Format(" {0} x {1}P", worldBossInfo.worldBossRank.battle, 10m * worldBossInfo.pointRate) + "\n";

            // 처치 포인트.
            text += Localization.Format("처치") + string.Format(" {0} x {1}P", worldBossInfo.worldBossRank.killRate, 10m * worldBossInfo.pointRate) + "\n";

            // 총점.
            text += string.Format("[{0} {1}P]", Localization.Format("총점"), worldBossInfo.worldBossRank.point);

            pointText.text = text;
        }

        // 진행도 정보.
        progressText.text = worldBossInfo.GetProgressText();

        // 참여 보상.
        {
            Datas.Jewel jewel = worldBossInfo.GetJewel();

            string text = string.Empty;
            string masterText = Localization.Format("섬멸") + " x 1.5";
            if (worldBossInfo.isCompleted == false)
                masterText = masterText.ConvertColorText(Color.gray);

            text += jewel.GetName() + "\n";
            text += worldBossInfo.jewelRate + string.Format(" x {0}P", worldBossInfo.worldBossRank.point) + "\n";
            text += "= " + Localization.Format("{0}개", jewel.count) + "\n";
            text += masterText;

            challengeRewardText.color = jewel.GetColor();
            challengeRewardIcon.sprite = jewel.GetIconSprite();
            challengeRewardText.text = text;
        }
        // 섬멸시 보상.
        {
            Datas.EquipDice equipDice = worldBossInfo.GetEquipDice();
            Datas.EquipBase equipBase = equipDice.GetEquipBase();
            Datas.Equip equip = new Datas.Equip(equipBase, 0, equipDice.stage, (string)equipDice.log);

            completionRewardText.color = equipDice.GetColor();
            completionRewardText.text = equipDice.GetTitle() + "\n"
                + Localization.Format("품질") + " " + equip.GetDisplayHiddenLv() + "\n"
                + Localization.Format("{0}명", 1);
            completionRewardIcon.sprite = equipDice.GetIconSprite();
        }

        // 종료일 경우...
        if (worldBossInfo.IsEnd() == true)
        {
            battleButton.gameObject.SetActive(false);
            rewardButton.gameObject.SetActive(true);
            rewardButtonText.text = Localization.Format("보상받기");

            // 종료 후 대기 시간일 경우...
            if (worldBossInfo.IsEndDelayTime() == true)
            {
                // 비활성화.
                rewardButton.interactable = false;
                rankListButton.gameObject.SetActive(false);
            }
            else
            {
                // 보상을 받을 수 있을 경우...
                if (worldBossInfo.IsNeedReward() == true)
                {
                    // 활성화.
                    rewardButton.interactable = true;
                }
                else
                {
                    if (worldBossInfo.IsRewarded() == true)
                        rewardButtonText.text = Localization.Format("보상완료");
                    else
                        rewardButtonText.text = Localization.Format("닫힘");
                    // 비활성화.
                    rewardButton.interactable = false;
                }
                rankListButton.gameObject.SetActive(true);
            }

            // 버튼 텍스트.
            battleButtonText.text = string.Empty;
        }
        else
        {
            battleButton.gameObject.SetActive(true);
            rewardButton.gameObject.SetActive(false);
            rankListButton.gameObject.SetActive(true);
            battleButtonText.text = Localization.Format("입장");
        }

        UpdateQuick();
    }

    // 간단 정보 갱신.
    private void UpdateQuick()
    {
        timeText.text = worldBossInfo.GetRemainTimeText();
    }

    // 타임 체커 시작.
    private System.Collections.IEnumerator StartTimeChecker()
    {
        while (true)
        {
            UpdateQuick();
            yield return new WaitForSeconds(0.5f);
        }
    }

    // 순위 보기 버튼 터치.
    public void TouchedRankListButton()
    {
        // 순위표 폼을 띄움.
        WorldBossRankList.Instance.Show(worldBossInfo.id, title.text + " " + Localization.Format("처치 순위"));
    }

    // 보상받기 버튼 터치
    public void TouchedRewardButton()
    {
        resultPanel.Show(worldBossInfo);
    }

    // 배틀 진입.
    private void EnterBattle(System.Action<bool> enterResult)
    {
        // 종료된 상태일 경우...
        if (worldBossInfo.IsEnd() == true)
        {
            // 닫혔다는 메시지 출력.
            MFMsgBox.Show(Localization.Format("차원문이 닫혔습니다"));
            UpdateUI();
            return;
        }

        PrefabSingleton<LoadingPanel>.Instance.StartProcess();
        Singleton<MFHttpManager>.Instance.Request(GameManager.GetServerUrl() + "set_world_boss_rank.php", new System.Collections.Generic.Dictionary<string, object>
        {
            {"type", "start"},
            {"infoId", worldBossInfo.id}
        }, networkData =>
        {
            enterResult(networkData.errorCode == NetworkData.ErrorCode.Success);
            if (networkData.errorCode == NetworkData.ErrorCode.Success)
            {
                SceneSingleton<BattleField>.Instance.StartStage(worldBossInfo.MakeStage());
            }
            // 서버 점검중.
            else if ((int)networkData.errorCode == 101)
            {
                MFMsgBox.Show(Localization.Format("죄송합니다ㅠ\n서버 점검중입니다\n안정적인 서비스를 위해 최선을 다하겠습니다."));
            }
            // 종료됨.
            else if ((int)networkData.errorCode == 102)
            {
                MFMsgBox.Show(Localization.Format("차원문이 닫혔습니다"));

                // 다시 요청해서 정보 갱신.
                UpdateDataLoop();
            }
            // 입장 불가능한 차원의 습격.
            else if ((int)networkData.errorCode == 104 || (int)networkData.errorCode == 105)
            {
                MFMsgBox.Show(Localization.Format("입장이 불가능한 차원문 입니다."));
            }
            else
            {
                MFMsgBox.Show(Localization.Format("서버에 접속할 수 없습니다. 네트웍 연결을 확인해 주세요."));
            }
            PrefabSingleton<LoadingPanel>.Instance.EndProcess();
        }, false, MFHttpManager.CachePolicy.None);
    }

    // 데이터 갱신 시도.
    private void UpdateDataLoop()
    {

        PrefabSingleton<LoadingPanel>.Instance.StartProcess();
        Datas.DataManager.Instance.UpdateWorldBossDatas(0, errorCode =>
        {
            if (errorCode != 0)
            {
                GameManager.Instance.ShowNetworkRetryPopup(() =>
                {
                    UpdateDataLoop();
                });
            }

            PrefabSingleton<LoadingPanel>.Instance.EndProcess();
        });
    }

    // 완료 처리.
    private void Complete(decimal killRate)
    {
        PrefabSingleton<LoadingPanel>.Instance.StartProcess();
        Singleton<MFHttpManager>.Instance.Request(GameManager.GetServerUrl() + "set_world_boss_rank.php", new System.Collections.Generic.Dictionary<string, object>
        {
            {"type", "end"},
            {"infoId", worldBossInfo.id},
            {"killRate", killRate}
        }, networkData =>
        {
            if (networkData.errorCode == NetworkData.ErrorCode.Success)
            {
                UpdateDataLoop();
#if UNITY_IOS || UNITY_ANDROID
                GameManager.Instance.LogEvent("WorldBoss", "Complete", "killRate", (long)((int)System.Math.Floor(killRate * 100) / 100));
#endif
            }
            // 제한시간 초과.
            else if ((int)networkData.errorCode == 102)
            {
                UpdateDataLoop();
                MFMsgBox.Show(Localization.Format("차원문이 닫혀 대전이 무효처리 되었습니다."));
            }
            else
            {
                MFMsgBox.Show(Localization.Format("서버와의 연결이 끊겼습니다.\n네트웍 연결상태를 확인하신 후 다시 시도해 주세요.\n(연결이 안될 경우 데이터가 유실될 수 있습니다)"), string.Empty, isOk => Complete(killRate), Localization.Format("재시도"));
            }
            PrefabSingleton<LoadingPanel>.Instance.EndProcess();
        }, false, MFHttpManager.CachePolicy.None);
    }
}
