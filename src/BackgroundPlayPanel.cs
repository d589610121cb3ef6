/*
 * Simulates the stages the battle party would have fought between pauseTime and the current server
 * time, grants their rewards directly to the player, and shows the results as a log in this panel.
 * Show opens the panel and calls Init, which runs CheckBackgroundPlay and then scrolls to the top.
 * The simulation works one stage per loop pass. Each pass estimates a battle length, advances a
 * virtual clock by it, and stops once that clock reaches server time or after 300 stages. Failure
 * state (blockCount and blockStageMax) is kept in ObscuredPrefs between runs. At the end, the
 * player is moved to the stage the simulation reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// 백그라운드 실행 패널
/// </summary>
public class BackgroundPlayPanel : SingleInstanceUI<BackgroundPlayPanel>
{
    /// <summary>
    /// Reset to the top after the log has been written, so the first chunk is the one in view.
    /// </summary>
    public ScrollRect scrollRect;
    /// <summary>
    /// Each element receives one log chunk in order. Chunks beyond the number of elements are not
    /// shown, and unused elements are cleared.
    /// </summary>
    public List<Text> logTexts = new List<Text>();

    /// <summary>
    /// Entry point: opens the panel, plays the open sound, then runs the whole simulation
    /// synchronously through Init.
    /// </summary>
    public void Show(Transform parent, System.DateTime pauseTime)
    {
        base.Show(parent);
        SceneSingleton<ResourceManager>.Instance.PlayUISound("OpenPanel");

        Init(pauseTime);
    }

    public override void Hide()
    {
        base.Hide();
    }

    /// <summary>
    /// The simulation and the text assignment finish before the object is activated, and the scroll
    /// position is set last; 1f means the top.
    /// </summary>
    private void Init(System.DateTime pauseTime)
    {
        CheckBackgroundPlay(pauseTime);
        gameObject.SetActive(true);
        scrollRect.verticalNormalizedPosition = 1f;
    }
    /// <summary>
    /// The loop variables carry over between stages: currentStage, blockCount, and the virtual
    /// clock currentDateTime. rewardStageTotal and currentLogStageTotal count the simulated stages,
    /// both won and lost.
    /// </summary>
    private void CheckBackgroundPlay(System.DateTime pauseTime)
    {
        var logs = new List<string>();
        var heroes = Datas.Player.main.GetHeroes(Datas.Creature.Type.Battle);
        var backgroundHeroes = new List<Datas.Creature>();
        foreach (var hero in heroes)
        {
            // The Idle/Dead status set in the loop is written to the objects returned by DeepCopy.
            // The reward find rates are also computed from this list.
            var tempHero = (Datas.Creature)hero.DeepCopy();
            tempHero.SetFellowshipMode(true);
            tempHero.status = Datas.Creature.Status.Idle;
            backgroundHeroes.Add(tempHero);
        }

        // The ticks are reinterpreted as UTC whatever pauseTime.Kind was. The value is compared to
        // MFHttpManager.ServerNow and converted ToLocalTime for log timestamps.
        var currentDateTime = new DateTime(pauseTime.Ticks, DateTimeKind.Utc);
        int currentStage = Datas.Player.main.stage;

        int rewardStageTotal = 0;
        int currentLogStageTotal = 0;

        int blockStageMax = 0;
        int blockCount = 0;
        var sbLog = new StringBuilder();
        var stageWarp = Datas.UpgradeBase.GetBase("StageWarp");
        var treasures = new List<Datas.Treasure>();

        // Saved failures apply only when the stored stage equals the current stage; otherwise
        // blockCount and blockStageMax start at 0.
        if(ObscuredPrefs.GetInt("BgLastBlockStageMax", 0) == currentStage)
        {
            blockStageMax = ObscuredPrefs.GetInt("BgLastBlockStageMax", 0);
            blockCount = ObscuredPrefs.GetInt("BgLastBlockCount", 0);
        }

        // Divisor for battle time. It is 1 plus a whole number; for example, a value of 1.6 gives
        // Round(1.55) = 2, so the divisor is 3 and battles take a third as long.
        var backFellowSpeed = 1 + (float)System.Math.Round(Datas.UpgradeBase.GetBase("BackFellow").GetValue() - 0.05f);


        // Indexed by equipment grade cast to int, so grades 0 to 6 can be looked up. Only indices
        // 2 to 4 are ever set, from the autoDisEquip2..4 special abilities.
        bool[] isAutoDisEquips = new bool[7];     
        for (int i = 2; i <= 4; i++)
        {
            var key = string.Format("autoDisEquip{0}", i);
            var value = SceneSingleton<BattleField>.Instance.GetSpecialAbility(key);
            if (value > 0)
            {
                isAutoDisEquips[i] = true;
            }
        }

        Datas.Player.main.VerifyAction(() =>
        {
            // Exits only when the virtual clock reaches server time or when more than 300 stages
            // have been simulated.
            while (true)
            {
                var stage = Datas.Player.main.GetStage(currentStage);
                Datas.Creature enemy = null;

                // 보스 명단이 있을 경우 보스 생성
                if (stage.bossCodes.Count > 0)
                {
                    // 보스 명단을 기지고 있을 경우
                    // 왕국 가상의 몬스터 생성 (첫번째 보스)
                    enemy = stage.CreateBosses().First();
                    enemy.CalPoints();
                }
                else
                {
                    // 하인 생성
                    enemy = stage.CreateServant();
                    enemy.CalPoints();
                    // After CalPoints, a servant's offence is multiplied by 4 and its defence by
                    // 3, so non-boss stages use the scaled servant as the opponent.
                    enemy.offensivePoint *= 4;                    
                    enemy.defencePoint *= 3;
                }

                double bgPartyOffensive = 0;
                double bgPartySpeed = 0;
                int liveCount = 0;

                // Each recorded failure lowers the survival threshold by 0.1, down to a floor of
                // 0.1. With blockCount 3 the threshold is 0.7, so a hero survives if its defence
                // is at least 0.7 times the enemy's offence.
                double killDebuff = 1 - blockCount * 0.1f;
                if (killDebuff < 0.1f) killDebuff = 0.1f;

                //용사 공격력/스피드 계산
                foreach (var hero in backgroundHeroes)
                {
                    double heroPower = 1;
                    if (enemy.offensivePoint != 0)
                    {
                        // The hero's defence divided by the enemy's offence; it stays 1 when the
                        // enemy has no offence.
                        heroPower = (double)hero.defencePoint / enemy.offensivePoint;
                    }
                    if (heroPower >= killDebuff)
                    {
                        bgPartyOffensive += hero.offensivePoint;
                        bgPartySpeed += hero.calAbility.moveSpd;
                        liveCount++;
                        hero.status = Datas.Creature.Status.Idle;
                    }
                    else
                    {
                        hero.status = Datas.Creature.Status.Dead;
                    }
                }

                // Offence and speed are averaged over the living heroes only. With none alive,
                // both are set to 1 to avoid dividing by zero.
                if (liveCount > 0)
                {
                    bgPartyOffensive /= liveCount;
                    bgPartySpeed /= liveCount;
                }
                else
                {
                    bgPartyOffensive = 1;
                    bgPartySpeed = 1;
                }

                //공격력과 방어력 차이를 곱하여 전투시간 계산
                double bgTotalPower = 1;
                if (enemy.defencePoint != 0)
                {
                    // The ratio of average party offence to enemy defence; it stays 1 when the
                    // enemy has no defence.
                    bgTotalPower = bgPartyOffensive / enemy.defencePoint;
                }

                // Battle time is 30 + 180/power + 60/speed seconds. For example, power 2 and speed
                // 3 give 30 + 90 + 20 = 140 s. A power of 0 gives Infinity, which the 270 cap
                // below reduces.
                double backGroundBattleTime = 30;
                 
                backGroundBattleTime += 180f / bgTotalPower;
                backGroundBattleTime += 60f / bgPartySpeed;                


                if (backGroundBattleTime > 270)
                    backGroundBattleTime = 270;

                // This is added after the cap, so it can exceed 270. The 150th stage adds (150 -
                // 100) * 0.5 = 25 s before the division by backFellowSpeed.
                if (rewardStageTotal > 100)
                    backGroundBattleTime += (rewardStageTotal - 100) * 0.5f; //100 스테이지 이후에는 증가폭을 0.5로 줄여 루핑에 의한 렉을 방지

                backGroundBattleTime /= backFellowSpeed;

                currentDateTime = currentDateTime.AddSeconds(backGroundBattleTime);

                // Checked before any reward is granted, so a stage whose battle would end after
                // server time yields nothing.
                if (currentDateTime >= MFHttpManager.ServerNow)
                {
                    break;
                }

                // The list is reused on every pass, so only this stage's rewards are applied
                // below.
                treasures.Clear();

                // 골드는 못 피한다
                var gold = Datas.UpgradeBase.GetBase("MonsterGoldDrop").GetValue(enemy.level);
                // Gold is added on every pass, failed ones included: the MonsterGoldDrop value at
                // the enemy's level times a random factor between 9 and 11.
                treasures.Add(new Datas.Jewel(Datas.Jewel.Type.Gold, gold * UnityEngine.Random.Range(9f, 11f), string.Empty));

                bool blockFail = false;

                // The minimum party power needed to clear the stage: 0.15 minus 0.01 per failure,
                // down to a floor of 0.01. With blockCount 5 it is 0.10.
                float adjustBlockChance = 0.15f - blockCount * 0.01f;
                if (adjustBlockChance < 0.01f) adjustBlockChance = 0.01f;

                // A clear needs at least one living hero and enough power. It resets the failure
                // streak.
                if (liveCount > 0 && bgTotalPower >= adjustBlockChance)
                {                  
                    blockCount = 0;
                    // 최고 클리어 스테이지를 넘지 않는다
                    if (currentStage <= Datas.Player.main.topClearStage)
                    {
                        // Stage rewards and quest progress apply only up to topClearStage; beyond
                        // that, a clear gives gold only.
                        treasures.AddRange(SceneSingleton<BattleField>.Instance.GetRewards(stage));
                        stage.RewardStage();

                        // 보스 명단을 기지고 있을 경우
                        if (stage.bossCodes.Count > 0)
                        {
                            // 왕국 보스 처치 퀘스트
                            Datas.Player.main.AddQuestValue("QuestDayKillBoss");
                        }
                    }

                    // 다음 스테이지로
                    currentStage++;

                    var nextStage = Datas.Player.main.GetStage(currentStage);
                    // Stage warp: a Fellowship-type next stage whose level is within the StageWarp
                    // value may be rewarded and skipped. The skipped stage gets no treasures or
                    // log line.
                    if (nextStage.stageType == Datas.Stage.StageType.Fellowship && nextStage.level <= stageWarp.GetValue() &&
                        UnityEngine.Random.value < stageWarp.GetCustomValue())
                    {
                        nextStage.RewardStage();

                        currentStage++;
                        nextStage = Datas.Player.main.GetStage(currentStage);
                    }

                    // The simulation never moves more than one stage past topClearStage.
                    if (currentStage > Datas.Player.main.topClearStage + 1)
                    {
                        currentStage = Datas.Player.main.topClearStage + 1;
                    }
                }
                else
                {                
                    // The same stage is retried on the next pass. The larger blockCount lowers
                    // both thresholds above, and blockStageMax records this stage's level.
                    blockCount++;
                    blockFail = true;
                    blockStageMax = stage.level;
                }

                foreach (var treasure in treasures)
                {
                    string title = string.Empty;

                    if (treasure is Datas.Jewel)
                    {
                        var jewel = (Datas.Jewel)treasure;
                        // Every jewel type is scaled by 1 plus the party's gold find.
                        var jewelCount = jewel.count * (1 + SceneSingleton<BattleField>.Instance.GetBattleGoldFind(backgroundHeroes));
                        Datas.Player.main.AddJewel(jewelCount, jewel.type, jewel.code, jewel.log);
                        title = treasure.GetColorTitle();
                    }
                    else if (treasure is Datas.Material)
                    {
                        var material = (Datas.Material)treasure;
                        // The material grade is rolled using the party's material find, and one
                        // unit is added.
                        material.DiceRandomGrade(SceneSingleton<BattleField>.Instance.GetBattleMaterialFind(backgroundHeroes));
                        Datas.Player.main.AddMaterial(material.GetFullCode(), 1, material.log);
                        title = treasure.GetColorTitle();
                    }
                    else if (treasure is Datas.EquipDice)
                    {
                        var equipDice = (Datas.EquipDice)treasure;
                        equipDice.DiceRandomGrade(SceneSingleton<BattleField>.Instance.GetBattleEquipFind(backgroundHeroes));

                        var equipBase = equipDice.GetEquipBase();
                        if (equipBase != null)
                        {
                            // Equipment whose grade has auto-disassembly enabled is disassembled
                            // instead of added. Its log line is written here, and title stays
                            // empty, so no stage line follows.
                            if (isAutoDisEquips[(int)equipBase.grade])
                            {
                                Datas.Player.main.DisassemblyEquip(new Datas.Equip(equipBase, 0, currentStage, equipDice.log), 2f);

                                var logEquipBase = Localization.Format("장비가 자동분해되었습니다", Datas.EquipBase.GetGradeTitle((int)equipBase.grade)) + "\n";
                                sbLog.Append(logEquipBase.ConvertColorText(SceneSingleton<ResourceManager>.Instance.gradeColors[(int)equipBase.grade]));
                            }
                            else
                            {
                                title = string.Format(Localization.Format("{0} 장비"), Datas.EquipBase.GetGradeTitle((int)equipBase.grade));
                                title = title.ConvertColorText(SceneSingleton<ResourceManager>.Instance.gradeColors[(int)equipBase.grade]);

                                // When the equipment bag is full, a failure line is written and
                                // the title is cleared, so the item produces no stage line.
                                if (Datas.Player.main.IsEquipSpace())
                                {
                                    Datas.Player.main.AddEquip(new Datas.Equip(equipBase, 0, currentStage, equipDice.log));
                                }
                                else
                                {
                                    var logAddEquipBase = Localization.Format("장비가방이 가득찼습니다. 획득 실패.").ConvertColorText("#FF4444") + "\n";
                                    sbLog.Append(logAddEquipBase);

                                    title = string.Empty;
                                }
                            }
                        }
                    }

                    // 화면에 출력되는 로그
                    string tailTitle = string.Empty;
                    // A failed pass is tagged with the 실패 key. A clear is tagged 완료 when the stage
                    // level is beyond topClearStage, and 돌파 otherwise.
                    if(blockFail == true)
                    {
                        tailTitle = Localization.Format("실패").ConvertColorText("#FF4444");
                    }
                    else
                    {
                        if(stage.level > Datas.Player.main.topClearStage)
                            tailTitle = Localization.Format("완료").ConvertColorText("#DDDDDD");
                        else
                            tailTitle = Localization.Format("돌파").ConvertColorText("#DDDDDD");
                    }

                    // Only treasures with a title produce a stage line, timestamped with the local
                    // time in H:mm.
                    if (title.Length > 0)
                    {
                        sbLog.Append(Localization.Format("STAGE {0} {1} - {2} 획득 <size=20>({3:H:mm})</size>", stage.level, tailTitle, title, currentDateTime.ToLocalTime()));
                        sbLog.Append("\n");
                    }
                }

                // Counts every simulated pass, failures included. The same value is sent in the
                // closing analytics event.
                rewardStageTotal++;           

                if (rewardStageTotal > 300)
                {
                    // 너무 로그가 쌓이므로 일단 중지
                    break;
                }

                currentLogStageTotal++;

                // The counter reaches 61 before it flushes, so each chunk covers 61 stages. The
                // last character (the trailing newline) is dropped, the chunk is stored, and the
                // builder is emptied.
                if (currentLogStageTotal > 60)
                {
                    currentLogStageTotal = 0;
                    sbLog.Remove(sbLog.Length - 1, 1);
                    logs.Add(sbLog.ToString());
                    sbLog.Remove(0, sbLog.Length);
                }
            }

        });

        // Failure state is persisted only when the run ended on a failure streak; otherwise both
        // keys are reset to 0.
        if (blockCount > 0)
        {
            ObscuredPrefs.SetInt("BgLastBlockStageMax", blockStageMax);
            ObscuredPrefs.SetInt("BgLastBlockCount", blockCount);
        }
        else
        {
            ObscuredPrefs.SetInt("BgLastBlockStageMax", 0);
            ObscuredPrefs.SetInt("BgLastBlockCount", 0);
        }

        // Adds a closing line: either the highest stage has been reached, or, if any failure was
        // recorded or restored, a hint to raise the heroes' stats.
        if(currentStage > Datas.Player.main.topClearStage)
        {
            sbLog.Append("\n");
            sbLog.Append(Localization.Format("돌파 가능한 최고 스테이지에 도달하였습니다."));
            sbLog.Append("\n");
        }
        else
        {
            if (blockStageMax > 0)
            {
                sbLog.Append("\n");
                sbLog.Append(Localization.Format("용사들이 스테이지 돌파를 어려워하고 있습니다.\n획득한 골드로 용사들의 스텟을 올려 주세요!").ConvertColorText("#FF4444"));
                sbLog.Append("\n");
            }
        }

        // The remaining text always becomes the final chunk, even when it is short.
        logs.Add(sbLog.ToString());

        SceneSingleton<TreasureBar>.Instance.UpdateAll();

        // 보스전 중에는 동료가 없어야 한다
        if (SceneSingleton<BattleField>.Instance.stageInfo.IsFellowshipStage())
        {
            SceneSingleton<BattleField>.Instance.StartStage(Datas.Player.main.GetStage(currentStage));
        }
        else
        {
            Datas.Player.main.MoveStage(currentStage);
        }

        // Chunks fill logTexts in order, and the remaining text fields are emptied.
        for( int i = 0; i < logTexts.Count;i++)
        {
            if( i < logs.Count)
            {
                logTexts[i].text = logs[i];
            }
            else
            {
                logTexts[i].text = string.Empty;
            }
        }

        //로그
        Singleton<GameManager>.Instance.LogEvent("BackFellow", ((int)(MFHttpManager.ServerNow - pauseTime).TotalHours).ToString(), rewardStageTotal.ToString(), rewardStageTotal);
    }
}
