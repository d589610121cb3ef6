/*
 * Runs one battle at a time. InitStage lays out the ground, camera, heroes, enemies, bosses and
 * random treasure boxes for a Stage. After that, the Player death event, the per-frame timer in
 * Update and the reward-box callback drive the stage to VictoryStage or DefeatStage. Both endings
 * set stageInfo.isEndStage, which stops the timer, camera following and further outcome checks
 * until the next InitStage or ResurrectAllHero clears it. Fellowship stages chain themselves: a
 * win moves on through NextStage and a loss drops back one stage, each through a two-second
 * delayed coroutine that fades out and calls InitStage again. The sprite lists filled by
 * PlaceCreatureInWorld are the shared state read by the counting, search, camera and team-stat
 * methods.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using Datas;
using CodeStage.AntiCheat.ObscuredTypes;

public class BattleField : SceneSingleton<BattleField>
{
    public enum Direction { Left, None, Right }

    //-----스테이지 배경 관련 -----
    public Background background;
    /// <summary>
    /// Parents for ally and enemy sprites; PlaceCreatureInWorld picks one by the creature's side
    /// and also adds the sprite to the matching side list.
    /// </summary>
    public Transform leftSideTransform;
    public Transform rightSideTransform;
    /// <summary>
    /// Holds pooled effect objects; InitStage destroys every child when there are more than 30, and
    /// otherwise only the active ones.
    /// </summary>
    public Transform effectTransform;
    /// <summary>
    /// Active children here are swept into the bag or destroyed by RemoveDrop at the start of every
    /// InitStage.
    /// </summary>
    public Transform dropTransform;

    /// <summary>
    /// backgroundFade dims the scene while any skill cast is running (StartCast/EndCast).
    /// foregroundFade covers stage changes: it fades out before a delayed InitStage and fades back
    /// in at the end of it.
    /// </summary>
    public FadeControl backgroundFade;
    public FadeControl foregroundFade;
    /// <summary>
    /// Size of the whole field in local units; InitStage sets it to 12.5 wide for world boss stages
    /// and five tiles wide (37.5) otherwise, and it bounds placement, camera travel and
    /// GetGroundRect.
    /// </summary>
    public Vector2 groundFullSize;
    public Vector2 cameraSize;
    /// <summary>
    /// One ground tile, 7.5 by 1.4, set in Start; it is used for the field padding, the camera cap
    /// and the radius of the camera search area.
    /// </summary>
    public Vector2 groundOneSize;

    float cameraDampTime = 0.15f;
    /// <summary>
    /// SmoothDamp reads and updates this velocity every frame, so it has to live in a field rather
    /// than a local.
    /// </summary>
    Vector3 cameraVelocity = Vector3.zero;
    /// <summary>
    /// Resting camera position computed by InitCamera; the camera snaps here at each InitStage and
    /// never follows to the left of its x.
    /// </summary>
    Vector3 defaultCameraPosition = Vector3.zero;
    /// <summary>
    /// Sprites that are casting right now; only the change from empty to one entry, and from one
    /// entry back to empty, toggles the dimming and slowdown.
    /// </summary>
    List<CreatureSprite> castSprites = new List<CreatureSprite>();
    CameraShake cameraShake;
    /// <summary>
    /// Stage in play; Update skips its timer while this is still null before the first stage.
    /// </summary>
    public Stage stageInfo;

    /// <summary>
    /// 1 in normal play and 0.05 while any cast is active; InitStage resets it to 1.
    /// </summary>
    public float objectSpeed = 1f;
    /// <summary>
    /// Default hero list for the team-stat and find-rate sums; it is refilled by InitStage.
    /// </summary>
    public List<Creature> battleHeroes = new List<Creature>();
    public List<CreatureSprite> leftSideSprites = new List<CreatureSprite>();
    public List<CreatureSprite> rightSideSprites = new List<CreatureSprite>();
    public List<CreatureSprite> allSprites = new List<CreatureSprite>();
    /// <summary>
    /// Bosses placed by InitStage, plus every PvP enemy; IsKingBoss checks against this list.
    /// </summary>
    public List<CreatureSprite> bossSprites = new List<CreatureSprite>();
    /// <summary>
    /// Sum of the passive abilities of open equipment, rebuilt from scratch by
    /// CalculatePassiveAbility.
    /// </summary>
    public Ability passiveAbility = new Ability();

    /// <summary>
    /// Reward box from the last victory; IsExistRewardBox reports it until it is fully opened, and
    /// InitStage clears it.
    /// </summary>
    TreasureBox bossTreasureBox;
    /// <summary>
    /// Handle of the pending delayed stage change, so that InitStage can cancel it if a stage
    /// starts by another route first.
    /// </summary>
    Coroutine StartStageWithDelayCoroutine;
    //-----함수 -----
    void Awake()
    {
        // Cached once so that ShakeCamera can pass the same value as both arguments of
        // CameraShake.ShakeCamera without looking it up each time.
        cameraShake = Camera.main.GetComponent<CameraShake>();
    }

    // Use this for initialization
    void Start()
    {
        // Visible world size of the orthographic camera; for example, orthographicSize 5 at aspect
        // 16:9 gives about 17.78 by 10.
        this.cameraSize = new Vector2(2f * Camera.main.orthographicSize * Camera.main.aspect, 2f * Camera.main.orthographicSize);
        this.groundOneSize = new Vector2(7.5f, 1.4f);
        // The field starts as one tile until InitStage widens it for the actual stage type.
        this.groundFullSize = new Vector2(this.groundOneSize.x, this.groundOneSize.y);
    }

    void OnEnable()
    {
        // These Player events are static, so OnDisable removes exactly the same four handlers to
        // keep a disabled field from receiving them.
        Player.DieOrLiveCreatureEvent += DieOrLiveCreatureEvent;
        Player.AddedEquipEvent += AddedEquipEvent;
        Player.RemovedEquipEvent += RemovedEquipEvent;
        Player.UpdatedEquipEvent += UpdatedEquipEvent;
    }

    void OnDisable()
    {
        Player.DieOrLiveCreatureEvent -= DieOrLiveCreatureEvent;
        Player.AddedEquipEvent -= AddedEquipEvent;
        Player.RemovedEquipEvent -= RemovedEquipEvent;
        Player.UpdatedEquipEvent -= UpdatedEquipEvent;
    }

    void AddedEquipEvent(Equip equip)
    {
        // Only equipment with at least one passive slot changes passiveAbility, so other equipment
        // changes skip the rebuild.
        if ((int)equip.equipBase.passive > 0)
            CalculatePassiveAbility();
    }

    void RemovedEquipEvent(Equip equip)
    {
        if ((int)equip.equipBase.passive > 0)
            CalculatePassiveAbility();
    }

    void UpdatedEquipEvent(Equip equip)
    {
        if ((int)equip.equipBase.passive > 0)
            CalculatePassiveAbility();
    }

    public Rect GetGroundRect()
    {
        // The rect starts at the field's x and is centred vertically on its y: with height 1.4,
        // yMin is y − 0.7 and yMax is y + 0.7.
        return new Rect(this.transform.position.x, this.transform.position.y - this.groundFullSize.y / 2f, this.groundFullSize.x, this.groundFullSize.y);
    }

    /// <summary>
    /// Spawns pickups for one treasure: gold is split into divCount equal pieces scaled by the team
    /// gold find, other jewels into whole pieces, materials drop as a single piece, and equipment
    /// dice become one equipment drop.
    /// </summary>
    public void DropTreasure(Treasure treasure, int divCount, Vector2 dropPosition, float floorY, bool isPlaySound)
    {
        // A zero count spawns nothing; a divCount of zero or below is treated as 1.
        if (treasure.count == 0d) return;

        if (divCount <= 0) divCount = 1;

        if (treasure is Jewel)
        {
            var jewel = (Jewel)treasure;
            if (jewel.type == Jewel.Type.Gold)
            {
                // Gold find is a bonus fraction: a count of 100 with gold find 0.5 and divCount 4
                // gives 150, or 37.5 per piece, each spawned 0.05 s after the previous one.
                var drop = jewel.count * (1d + GetBattleGoldFind());
                var dropPerPiece = CurrencyConverter.ToExtensionCurrency(drop / divCount, 4);
                for (int i = 0; i < divCount; i++)
                    TreasureDrop.Create(new Jewel(jewel.type, jewel.code, dropPerPiece, treasure.log), dropPosition, floorY, i * 0.05f, isPlaySound);
            }
            else
            {
                // Non-gold jewels are cut to whole units, so any fractional part of the count is
                // dropped.
                double dropOrigin = (int)jewel.count;
                double drop = dropOrigin / divCount;
                // Pieces are never smaller than one unit; a count of 2 split 5 ways yields two
                // pieces of 1.
                if (drop < 1d) drop = 1d;
                var dropSoundCount = 0;
                // Each step takes the difference of the truncated totals, so the pieces add up to
                // the whole count. For example, 10 split 3 ways gives 10→6.67 (piece 4), 6.67→3.33
                // (piece 3) and 3.33→0 (piece 3), spawned 0.12 s apart.
                while (dropOrigin >= 1d)
                {
                    var before = dropOrigin;
                    dropOrigin -= drop;
                    var newDrop = (int)before - (int)dropOrigin;
                    // The loop stops as soon as a step yields no whole unit.
                    if (newDrop == 0) break;
                    TreasureDrop.Create(new Jewel(jewel.type, jewel.code, newDrop, treasure.log), dropPosition, floorY, dropSoundCount * 0.12f, isPlaySound);
                    dropSoundCount++;
                }
            }
        }
        else if (treasure is Datas.Material)
        {
            // Materials ignore floorY and divCount and land just above the bottom of the ground
            // rect.
            TreasureDrop.Create(treasure, dropPosition, GetGroundRect().yMin + 0.1f, 0f, isPlaySound);
        }
        else if (treasure is EquipDice)
        {
            var equipDice = (EquipDice)treasure;
            var equipBase = equipDice.GetEquipBase();
            // A dice whose GetEquipBase returns null drops nothing.
            if (equipBase != null)
                EquipDrop.Create(new Equip(equipBase, 0, (int)equipDice.stage, treasure.log), dropPosition);
        }
    }

    /// <summary>
    /// Reacts only to deaths while the stage is still running. Allies are counted first, so if both
    /// sides are wiped out at once the result is a defeat.
    /// </summary>
    void DieOrLiveCreatureEvent(CreatureSprite creatureSprite)
    {
        if (!creatureSprite.creature.IsLive() && !stageInfo.isEndStage)
        {
            if (GetAllLiveAllyCount() == 0)
                DefeatStage();
            else if (GetAllLiveEnemyCount() == 0)
                VictoryStage();
        }
    }

    void InitCamera(float cameraBottomGap)
    {
        // Centres the view half a camera width right of the field origin, so the left edge of the
        // view lines up with the field start, and lowers it by the gap plus half the ground height
        // (3 + 0.7 for normal stages).
        this.defaultCameraPosition = new Vector3(this.transform.position.x + this.cameraSize.x / 2f, this.transform.position.y - (cameraBottomGap + this.groundFullSize.y / 2f), Camera.main.transform.position.z);
    }

    public void StartBattle()
    {
        StartFellowshipStage();
    }

    /// <summary>
    /// For Fellowship stages, moves the player's stage and snapshots the team stats into
    /// Player.main; the arrival event is raised for every stage type.
    /// </summary>
    void ArrivedStage(Stage stage)
    {
        if (stage.IsFellowshipStage())
        {
            Player.main.MoveStage((int)stage.level);

            // These sums read battleHeroes and passiveAbility, which InitStage has already filled
            // by the time it calls this method.
            Player.main.goldFind = (ObscuredDouble)BattleField.Instance.GetBattleGoldFind();
            Player.main.equipFind = (ObscuredDouble)BattleField.Instance.GetBattleEquipFind();
            Player.main.materialFind = (ObscuredDouble)BattleField.Instance.GetBattleMaterialFind();
            Player.main.offensive = (ObscuredDouble)BattleField.Instance.GetBattleOffensivePoint();
            Player.main.defence = (ObscuredDouble)BattleField.Instance.GetBattleDefencePoint();
            Player.main.explore = (ObscuredDouble)BattleField.Instance.GetBattleExplorePoint();
        }

        Player.ArrivedStageEvent.Invoke(stage);
    }

    public bool IsExistRewardBox()
    {
        // Only a box that exists and has not finished opening counts.
        if (bossTreasureBox != null && !bossTreasureBox.isOpenCompleted)
            return true;

        return false;
    }

    void Save()
    {
        DataManager.Instance.CheckServerTimeAndSave();
    }

    /// <summary>
    /// 획득 보상 목록
    /// </summary>
    public List<Treasure> GetRewards(Stage stage)
    {
        // A stage with no reward treasures of its own gets no rewards at all, not even the
        // Fellowship gold or materials.
        var rewards = new List<Treasure>();

        if (stage.rewardTreasures.Count > 0)
        {
            if (stage.IsFellowshipStage())
            {
                // Fellowship gold is fifteen times the MonsterGoldDrop value at the stage level.
                var goldDrop = UpgradeBase.GetBase("MonsterGoldDrop").GetValue((int)stage.level);
                goldDrop *= 15d;
                rewards.Add(new Jewel(Jewel.Type.Gold, goldDrop, string.Empty));

                if (stage.bossCodes.Count > 0)
                {
                    // Three boss materials by default, scaled by an active MaterialEvent and
                    // truncated: a value of 2 gives 6 and a value of 1.5 gives 4.
                    var count = 3;
                    if (Datas.DataManager.Instance.mailEvents.TryGetValue("MaterialEvent", out MailData mailData))
                    {
                        count = (int)(count * mailData.rewardValue);
                    }
                    // The material code comes from the first boss code only.
                    var materialCode = Datas.Material.GetCodeFromCreatureCode(stage.bossCodes[0]);
                    for (int i = 0; i < count; ++i)
                        rewards.Add(new Datas.Material(materialCode, 0, (int)stage.level, "Nor_" + this.stageInfo.level));
                }
            }
            // The stage's own reward treasures are appended after the generated ones.
            foreach (var item in stage.rewardTreasures)
                rewards.Add(item);
        }

        return rewards;
    }

    void NextStage()
    {
        // Picks the stage after the player's current stage; StageWarp can skip one Fellowship
        // stage.
        var nextStage = Player.main.GetStage(Player.main.stage + 1);
        {
            var upgrade = UpgradeBase.GetBase("StageWarp");
            // StageWarp's value is the highest level that can be skipped and its custom value is
            // the chance: with a chance of 0.25, one arrival in four is rewarded as cleared and
            // jumped over.
            if (nextStage.stageType == Stage.StageType.Fellowship && nextStage.level <= upgrade.GetValue(-1))
            {
                if (UnityEngine.Random.value < upgrade.GetCustomValue(-1))
                {
                    nextStage.RewardStage();
                    nextStage = Player.main.GetStage(nextStage.level + 1);
                }
            }
        }

        // Starts the next stage after 2 s; InitStage cancels this coroutine if another stage
        // starts first.
        StartStageWithDelayCoroutine = StartCoroutine(StartStageWithDelay(nextStage, 2f));
    }

    /// <summary>
    /// Handles a win: it consumes the stage's entry materials, grants the rewards, may unlock a
    /// world boss, then ends the stage, raises the victory event and saves.
    /// </summary>
    void VictoryStage()
    {
        if (stageInfo.isEndStage)
            return;

        // Only stage types whose enum value is more than one above Fellowship are logged.
        if (stageInfo.stageType > Stage.StageType.Fellowship + 1)
            Singleton<GameManager>.Instance.LogEvent("Victory", stageInfo.stageType.ToString(), stageInfo.grade.ToString(), (int)stageInfo.level);

        // Each code in needMaterialCodes loses needMaterialCount units.
        if (stageInfo.needMaterialCount > 0)
        {
            for (int i = 0; i < stageInfo.needMaterialCodes.Count; i++)
                Player.main.AddMaterial(stageInfo.needMaterialCodes[i], -stageInfo.needMaterialCount, "HiddenD_" + stageInfo.grade);
        }

        var rewards = GetRewards(stageInfo);

        if (rewards.Count > 0)
        {
            // With rewards, marking the stage rewarded and moving on wait until the box's callback
            // runs; without rewards, both happen at once.
            bossTreasureBox = TreasureBox.Create(rewards, new Vector2(Camera.main.transform.position.x, GetGroundRect().yMin + 0.2f), true, false, 4f, () =>
            {
                this.stageInfo.RewardStage();

                if (this.stageInfo.IsFellowshipStage())
                    this.NextStage();
            });
        }
        else
        {
            stageInfo.RewardStage();

            if (stageInfo.IsFellowshipStage())
                this.NextStage();
        }

        // Non-Fellowship stages show a result notice built by GetResultPoint with the win flag
        // set.
        if (!stageInfo.IsFellowshipStage())
        {
            var resultNotices = new List<string>();
            this.stageInfo.GetResultPoint(true, resultNotices);
            SceneSingleton<TopPanel>.Instance.ShowResultNotice(Localization.Format("승리!"), resultNotices);
        }

        // A TreasureDungeon win at grade 4 or above saves to the server first and, in that save's
        // callback, reports the next grade and the display level.
        if (stageInfo.stageType == Stage.StageType.TreasureDungeon && stageInfo.grade >= 4)
        {
            Datas.DataManager.Instance.SaveWithServer(true, () =>
            {
                PrefabSingleton<LoadingPanel>.Instance.StartProcess();
                // The loading panel is ended whatever the response is; the world boss data, the
                // gate and the notices follow only on an OK error code.
                MFHttpManager.Instance.Request(GameManager.GetServerUrl() + "set_world_boss_info.php",
                    new Dictionary<string, object>() {
                        {"grade", (int)this.stageInfo.grade + 1},
                        {"level", BattleField.Instance.stageInfo.GetDisplayLevel()}
                    },
                    delegate (NetworkData networkData)
                    {
                        PrefabSingleton<LoadingPanel>.Instance.EndProcess();
                        if (networkData.errorCode == NetworkData.ErrorCode.OK)
                        {
                            Datas.DataManager.Instance.UpdateWorldBossDatas(0, null);
                            var notificationText = Localization.Format("숨겨진 던전에 새로운 월드보스가 추가되었습니다.").ConvertColorText(Color.red);
                            // The gate appears 2.5 units right of the camera centre at the field's
                            // height; the notice is added now and added again from the gate's
                            // callback.
                            WorldBossGate.Create(new Vector2(UnityEngine.Camera.main.transform.position.x + 2.5f, this.transform.position.y), true, () =>
                            {
                                SceneSingleton<TopPanel>.Instance.AddNotificationText(notificationText);
                            });
                            SceneSingleton<TopPanel>.Instance.AddNotificationText(notificationText);
                        }
                    }, false, MFHttpManager.CachePolicy.None);
            });
        }

        // Set after the rewards are handled, and then guarded at the top of this method, so a
        // second call for the same stage does nothing.
        stageInfo.isEndStage = true;
        Player.VictoryStageEvent.Invoke(stageInfo);
        Save();

    }

    /// <summary>
    /// Handles a loss. Fellowship stages fall back one stage after 2 s; other stages show a defeat
    /// notice; PvP may also drop a diamond. It is also called by Update when the timer runs out.
    /// </summary>
    public void DefeatStage()
    {
        if (stageInfo.isEndStage)
            return;

        if (stageInfo.stageType > Stage.StageType.Fellowship + 1)
            Singleton<GameManager>.Instance.LogEvent("Defeat", stageInfo.stageType.ToString(), stageInfo.grade.ToString(), (int)stageInfo.level);

        if (this.stageInfo.IsFellowshipStage())
        {
            // The previous stage index is computed from Player.main.stage, which ArrivedStage
            // updates for Fellowship stages.
            var prevStage = Player.main.GetStage(Player.main.stage - 1);
            {
                StartStageWithDelayCoroutine = StartCoroutine(StartStageWithDelay(prevStage, 2f));
            }
        }
        else
        {
            var resultNotices = new List<string>();
            this.stageInfo.GetResultPoint(false, resultNotices);
            SceneSingleton<TopPanel>.Instance.ShowResultNotice(Localization.Format("패배"), resultNotices);

            if (this.stageInfo.stageType == Stage.StageType.PvP)
            {
                // Update sets currentTime to 0 before calling this method, so a PvP timeout also
                // meets this condition and drops one diamond.
                if (this.GetAllLiveAllyCount() == 0 || this.stageInfo.currentTime == 0)
                {
                    this.DropTreasure(new Jewel(Jewel.Type.Diamond, 1d, "Pvp_" + this.stageInfo.playerRank.battle), 1, new Vector2(UnityEngine.Camera.main.transform.position.x, this.transform.position.y), GetGroundRect().yMin + 0.2f, true);
                }
            }
        }
        // Ending the stage stops the timer, camera following and further death checks until
        // InitStage or ResurrectAllHero clears it.
        stageInfo.isEndStage = true;
        Player.DefeatStageEvent.Invoke(stageInfo);
        Save();
    }

    public void StartFellowshipStage()
    {
        Stage stage;
        // Starts the player's current stage at once, with no delay or fade-out.
        stage = Player.main.GetStage(Player.main.stage);

        StartStage(stage);
    }

    public void StartStage(Stage stage)
    {
        InitStage(stage);
    }

    /// <summary>
    /// Sends every active drop that implements IDrop to the bag and destroys the other active
    /// children; inactive children are left alone.
    /// </summary>
    public void RemoveDrop(bool isCheckFull)
    {
        foreach (Transform dropObj in this.dropTransform)
        {
            if (dropObj.gameObject.activeSelf)
            {
                var drop = dropObj.GetComponent<IDrop>();
                if (drop != null) drop.OnGotoBag(isCheckFull);
                else dropObj.gameObject.DestroyAPS(false);
            }
        }
    }

    /// <summary>
    /// Waits for the delay, then rebuilds the stage only once the foreground has fully faded out.
    /// </summary>
    IEnumerator StartStageWithDelay(Stage stage, float delay)
    {
        yield return new WaitForSeconds(delay);
        this.foregroundFade.FadeOut(() =>
        {
            InitStage(stage);
        });
    }

    /// <summary>
    /// Rebuilds the field for a stage, in this order: clean up, size the ground and camera, reset
    /// state, place heroes, enemies and bosses, add bonus boxes and panels, raise the arrival
    /// event, then fade in.
    /// </summary>
    private void InitStage(Stage stage)
    {
        // Drops are sent to the bag before anything else is cleared, so nothing on the ground is
        // lost between stages.
        this.RemoveDrop(true);
        this.foregroundFade.StopFade(true);
        this.backgroundFade.StopFade(true);

        // Cancels any delayed stage change still pending, so it cannot start a second rebuild
        // after this one.
        if (StartStageWithDelayCoroutine != null)
        {
            StopCoroutine(StartStageWithDelayCoroutine);
            StartStageWithDelayCoroutine = null;
        }

        // World boss fields are 12.5 wide and keep the camera at ground level; other fields are
        // five tiles (37.5) wide, with the camera lowered by 3.
        if (stage.stageType == Stage.StageType.WorldBoss)
        {
            InitCamera(0);
            this.groundFullSize = new Vector2(12.5f, this.groundOneSize.y);
        }
        else
        {
            InitCamera(3);
            this.groundFullSize = new Vector2(this.groundOneSize.x * 5f, this.groundOneSize.y);
        }

        Camera.main.transform.position = this.defaultCameraPosition;

        this.stageInfo = stage;
        this.stageInfo.isEndStage = false;
        // The timer restarts from limitTime; a limit of 0 leaves the stage untimed, because Update
        // only counts down non-zero times.
        this.stageInfo.currentTime = this.stageInfo.limitTime;

        // Old sprites are deactivated while allSprites still holds them; the lists are cleared
        // afterwards.
        foreach (var creatureSprite in this.allSprites)
            creatureSprite.SetDeactive();

        this.objectSpeed = 1f;
        this.castSprites.Clear();
        this.battleHeroes.Clear();
        this.leftSideSprites.Clear();
        this.rightSideSprites.Clear();
        this.allSprites.Clear();
        this.bossSprites.Clear();
        this.bossTreasureBox = null;

        // Rebuilt before any hero is placed, so the find-rate sums used later in this method and
        // in ArrivedStage include the current equipment.
        CalculatePassiveAbility();

        if (this.effectTransform.childCount > 30)
        {
            foreach (Transform effect in this.effectTransform)
                effect.gameObject.DestroyAPS(true);
        }
        else
        {
            foreach (Transform effect in this.effectTransform)
            {
                if (effect.gameObject.activeSelf)
                    effect.gameObject.DestroyAPS(false);
            }
        }
        WorldCanvas.Instance.ClearPooled();

        // Servant groups are spread between a back and a front margin of one tile each; world boss
        // stages shrink the front margin to 2.
        float paddingBack = this.groundOneSize.x;
        float paddingFront = this.groundOneSize.x;

        if (stageInfo.stageType == Stage.StageType.WorldBoss)
        {
            WorldBossGate.Create(new Vector2(1f, this.transform.position.y + 1f), false, null);
            paddingFront = 2f;
        }

        // PvP and Sky stages field the ranked hero list; all other stages use the player's battle
        // heroes, sorted by Creature.NormalCompare.
        if (stageInfo.stageType == Stage.StageType.PvP || stageInfo.stageType == Stage.StageType.Sky)
        {
            battleHeroes.AddRange(stageInfo.playerRank.heroList);
            foreach (var hero in battleHeroes)
            {
                if (GameManager.isDebug)
                {
                    // In debug builds the buff skill level is level / 300 in integer division, so
                    // a level 950 hero gets 3.
                    hero.skillLevels[hero.buffSkill.code] = (int)hero.level / 300;
                }
                hero.side = Datas.Creature.Side.Left;
                // Heroes spawn in a circle of radius 0.7 shifted 0.7 to the left, so their x lies
                // between −1.4 and 0, just before the field origin.
                var position = UnityEngine.Random.insideUnitCircle * (this.groundFullSize.y / 2f);
                position.x -= groundFullSize.y / 2f;

                this.PlaceCreature(hero, position);
            }
        }
        else
        {
            battleHeroes = Player.main.GetHeroes(Creature.Type.Battle);
            battleHeroes.Sort(Datas.Creature.NormalCompare);
            foreach (var hero in battleHeroes)
            {
                hero.side = Datas.Creature.Side.Left;
                var position = UnityEngine.Random.insideUnitCircle * (this.groundFullSize.y / 2f);
                position.x -= groundFullSize.y / 2f;
                this.PlaceCreature(hero, position);
            }

        }

        if (stageInfo.stageType == Stage.StageType.PvP)
        {
            foreach (var monster in stageInfo.pvpEnemyRank.heroList)
            {
                if (GameManager.isDebug)
                {
                    monster.skillLevels[monster.buffSkill.code] = (int)monster.level / 300;
                }
                monster.side = Datas.Creature.Side.Right;
                var position = UnityEngine.Random.insideUnitCircle * (this.groundFullSize.y / 2f);
                // PvP enemies spawn in the same circle, shifted right by the field width plus 0.7,
                // just past the far end of the field.
                position.x += groundFullSize.x + (groundFullSize.y / 2f);
                var creatureSprite = this.PlaceCreature(monster, position);
                this.bossSprites.Add(creatureSprite);
            }

            // Ten cool-time balls are scattered across the middle of the field: on a 37.5 wide
            // field, x lies in 18.75 ± 15 and y within ±0.7.
            float paddingX = this.groundFullSize.x / 2f - this.groundOneSize.x / 2f;
            for (int i = 0; i < 10; i++)
            {
                var randomPos = new Vector2(UnityEngine.Random.Range(-paddingX, paddingX), UnityEngine.Random.Range(-(this.groundFullSize.y / 2), (this.groundFullSize.y / 2)));
                randomPos.x += (this.groundFullSize.x / 2f);
                CoolTimeBall.Create(this.transform.TransformPoint(randomPos), null);
            }
        }

        // Bosses are created up front; Sky stages place one at the start of each group, and other
        // stages place all of them as the last group.
        List<Creature> bosses = this.stageInfo.CreateBosses();
        for (int groupCount = 0; groupCount < stageInfo.servantGroupCount; groupCount++)
        {
            // Outside Sky stages, the last group is replaced by the bosses placed together at the
            // front margin. A servantGroupCount of 1 therefore places bosses only, and 0 places no
            // enemies at all.
            if (this.stageInfo.stageType != Stage.StageType.Sky && groupCount == this.stageInfo.servantGroupCount - 1)
            {
                foreach (var boss in bosses)
                {
                    var creatureSprite = this.PlaceCreature(boss, new Vector2(this.groundFullSize.x - paddingFront, 0));
                    this.bossSprites.Add(creatureSprite);
                }
                break;
            }

            // Groups grow by 10% of the base density per index: density 5 in group 2 gives 6, and
            // the count is ceil of a random value in 4.8–7.2, so 5 to 8 creatures.
            float density = (float)this.stageInfo.density + ((float)stageInfo.density * (groupCount * 0.1f));
            int creatureCountInGroup = Mathf.CeilToInt(UnityEngine.Random.Range(density * 0.8f, density * 1.2f));
            float posX = this.groundFullSize.x - paddingFront;
            // Groups are spaced evenly between the margins: 4 groups on a 37.5 field with 7.5
            // margins sit at x 7.5, 15, 22.5 and 30. A single group sits at the front margin.
            if (stageInfo.servantGroupCount > 1)
            {
                float padding = (this.groundFullSize.x - (paddingBack + paddingFront)) / (this.stageInfo.servantGroupCount - 1);
                posX = paddingBack + (padding * groupCount);
            }

            for (int subCount = 0; subCount < creatureCountInGroup; subCount++)
            {
                var position = UnityEngine.Random.insideUnitCircle * (this.groundFullSize.y / 2f);
                // Doubling x stretches the spawn circle into an ellipse 2.8 wide and 1.4 tall
                // around the group centre.
                position.x = position.x * 2;
                position.x += posX;

                // Keeps every spawn at least 1 unit inside the far end of the field.
                if (position.x > this.groundFullSize.x - 1f)
                    position.x = this.groundFullSize.x - 1f;

                // In Sky stages the first creature of each group is that group's boss, while
                // bosses remain.
                if (this.stageInfo.stageType == Stage.StageType.Sky && subCount == 0 && groupCount < bosses.Count)
                {
                    var creatureSprite = this.PlaceCreature(bosses[groupCount], position);
                    this.bossSprites.Add(creatureSprite);
                    continue;
                }

                var servant = stageInfo.CreateServant();
                this.PlaceCreature(servant, position);
            }
        }


        if (stage.IsFellowshipStage())
        {
            // Bonus boxes sit a third of the way along the field, at the top of the ground rect.
            var boxBasePos = new Vector2(GetGroundRect().width / 3, GetGroundRect().yMax);
            // Each branch draws a new random number, so the chances are 20% for diamonds (and only
            // when the StoreFreeDiamond upgrade is not in progress and not at max level), 0.8 ×
            // 0.3 = 24% for gold, and 0.8 × 0.7 × 0.1 = 5.6% for equipment pieces.
            if (UnityEngine.Random.value < 0.2f)
            {
                UpgradeBase upgradeFreeDiamond = UpgradeBase.GetBase("StoreFreeDiamond");
                if (!upgradeFreeDiamond.IsProgress() && !upgradeFreeDiamond.isMaxLevel(-1))
                {
                    TreasureBox.Create(new Jewel(Jewel.Type.Diamond, System.Math.Round(upgradeFreeDiamond.GetValue(-1)), "Free_" + upgradeFreeDiamond.currentLevel), boxBasePos, false, true, 0f, () =>
                        {
                            Player.main.AddQuestValue("QuestDayOpenBox");
                        }
                    );
                }
            }
            else if (UnityEngine.Random.value < 0.3f)
            {
                var goldDrop = UpgradeBase.GetBase("MonsterGoldDrop").GetValue((int)Player.main.stage);
                goldDrop *= 15d;
                TreasureBox.Create(new Jewel(Jewel.Type.Gold, goldDrop, string.Empty), boxBasePos, false, false, 0f, () =>
                   {
                       Player.main.AddQuestValue("QuestDayOpenBox");
                   }
                );
            }
            else if (UnityEngine.Random.value < 0.1f)
            {
                var randomGrade = EquipBase.GetRandomGrade(stageInfo.level, BattleField.Instance.GetBattleEquipFind());
                double pieceCount = 0;
                // Pieces are a fifth of the level-up price for the rolled grade when that grade is
                // above 1, with a floor of 3 pieces.
                if (randomGrade > 1)
                {
                    pieceCount = UpgradeBase.GetBase("EquipLevelUp" + randomGrade).GetLvUpPrice(-1, 1) / 5;
                }
                if (pieceCount < 3)
                {
                    pieceCount = 3;
                }
                TreasureBox.Create(new Jewel(Jewel.Type.EquipPiece, pieceCount, "Free_" + randomGrade), boxBasePos, false, false, 0f, () =>
                   {
                       Player.main.AddQuestValue("QuestDayOpenBox");
                   }
                );
            }
        }

        if (stageInfo.IsFellowshipStage())
        {
            DungeonDetailPanel.Instance.Hide();
            PvpDetailPanel.Instance.Hide();
        }
        else if (stageInfo.stageType == Stage.StageType.PvP)
            PvpDetailPanel.Instance.Show(stageInfo);
        else
            DungeonDetailPanel.Instance.Show(stageInfo);

        this.background.UpdateBackground(stageInfo, this.groundFullSize.y);

        // Raised after all placement, so the stats it snapshots come from the new heroes.
        ArrivedStage(stageInfo);

        // Assets left over from the previous stage are released before the fade-in.
        Resources.UnloadUnusedAssets();
        GC.Collect();

        this.foregroundFade.FadeInBlack(null);
    }

    /// <summary>
    /// Readies the creature's state, loads the sprite prefab for its class, parents the sprite by
    /// side and registers it in the side list and in allSprites. The position is in world space.
    /// </summary>
    public CreatureSprite PlaceCreatureInWorld(Creature creature, Vector3 position)
    {
        creature.SetFellowshipMode(stageInfo.IsFellowshipStage());
        creature.CalculateAbility();
        creature.RefreshState();
        // Only creatures outside Fellowship stages start with their cool times filled.
        if (!stageInfo.IsFellowshipStage())
            creature.FillCoolTime();

        CreatureSprite creatureSprite = null;
        // Custom class creatures get a sprite only for the HellGateKeeper code; pets, monsters and
        // everything else load from their own prefab paths.
        if (creature.creatureBase.classType == Datas.CreatureBase.ClassType.Custom)
        {
            if (creature.creatureBase.code == "HellGateKeeper")
                creatureSprite = UnitSprite.InstantiateSprite<HellGateKeeperSprite>("Prefabs/" + (string)creature.creatureBase.code + "/" + (string)creature.creatureBase.code, creature);
        }
        else if (creature.creatureBase.classType == Datas.CreatureBase.ClassType.Pet)
            creatureSprite = UnitSprite.InstantiateSprite<PetSprite>("Prefabs/Pet/" + (string)creature.creatureBase.code, creature);
        else if (creature.creatureBase.classType == Datas.CreatureBase.ClassType.Monster)
            creatureSprite = UnitSprite.InstantiateSprite<CreatureSprite>("Prefabs/Monsters/" + Datas.CreatureBase.GetMonsterSpriteString(creature.creatureBase.code), creature);
        else
            creatureSprite = UnitSprite.InstantiateSprite<CreatureSprite>("Prefabs/Hero/HeroSprite", creature);

        if (creature.side == Creature.Side.Left)
        {
            creatureSprite.transform.SetParent(this.leftSideTransform);
            this.leftSideSprites.Add(creatureSprite);
        }
        else
        {
            creatureSprite.transform.SetParent(this.rightSideTransform);
            this.rightSideSprites.Add(creatureSprite);
        }
        creatureSprite.transform.position = position;
        this.allSprites.Add(creatureSprite);

        return creatureSprite;
    }

    /// <summary>
    /// Converts a position local to the field into world space before placing the creature.
    /// </summary>
    public CreatureSprite PlaceCreature(Creature creature, Vector3 position)
    {
        return PlaceCreatureInWorld(creature, this.transform.TransformPoint(position));
    }

    /// <summary>
    /// Ignores a sprite that is already casting; the first cast dims the background and slows
    /// objects to 1/20 speed.
    /// </summary>
    public void StartCast(CreatureSprite creatureSprite)
    {
        if (castSprites.Contains(creatureSprite) == false)
        {
            if (castSprites.Count == 0)
            {
                this.backgroundFade.FadeOut(null);
                this.objectSpeed = 0.05f;
            }
            castSprites.Add(creatureSprite);
        }
    }

    /// <summary>
    /// Removal runs first, so the fade-in and the speed reset happen whenever the list ends up
    /// empty, even if the sprite was not in it.
    /// </summary>
    public void EndCast(CreatureSprite creatureSprite)
    {
        castSprites.Remove(creatureSprite);
        if (castSprites.Count == 0)
        {
            this.backgroundFade.FadeIn(null);
            this.objectSpeed = 1f;
        }
    }

    public void ShakeCamera(float amount)
    {
        this.cameraShake.ShakeCamera(amount, amount);
    }

    /// <summary>
    /// Follows the frontmost live ally to the right of the default position, capped half a tile
    /// before the field width (33.75 on a 37.5 field). y and z stay at their defaults, and the
    /// camera holds still when no ally is alive.
    /// </summary>
    void UpdateCameraPosition()
    {
        if (stageInfo.isEndStage) return;

        var newCameraPosition = defaultCameraPosition;

        var leftSideCreature = FindFarCreature(Creature.Side.Left);
        if (leftSideCreature != null)
        {
            if (leftSideCreature.transform.position.x > newCameraPosition.x)
                newCameraPosition.x = leftSideCreature.transform.position.x;

            if (newCameraPosition.x > this.groundFullSize.x - this.groundOneSize.x / 2f)
                newCameraPosition.x = this.groundFullSize.x - this.groundOneSize.x / 2f;

            Camera.main.transform.position = Vector3.SmoothDamp(Camera.main.transform.position
                , newCameraPosition, ref this.cameraVelocity, this.cameraDampTime);
        }
    }

    /// <summary>
    /// Lower creatures draw in front: 0.25 above the field gives −250, and adding 2 gives (−248) ×
    /// 20 = −4960. The ×20 leaves room for 19 extra orders between neighbouring rows.
    /// </summary>
    public int GetSortingOrder(float groundY, int addOrderToFront = 0)
    {
        var sortingOrder = -Mathf.RoundToInt((groundY - this.transform.position.y) * 1000);
        return (sortingOrder + addOrderToFront) * 20;
    }

    void LateUpdate()
    {
        // Runs in LateUpdate so that the camera follows positions after creatures have moved this
        // frame.
        UpdateCameraPosition();
    }

    public bool IsInField(Datas.Creature creature)
    {
        foreach (var creatureSprite in this.allSprites)
        {
            if (creatureSprite.creature == creature)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Only stage types whose enum value is at or below WorldBoss have king bosses.
    /// </summary>
    public bool IsKingBoss(CreatureSprite creatureSprite)
    {
        if (this.bossSprites.Count > 0 && this.stageInfo.stageType <= Stage.StageType.WorldBoss)
        {
            foreach (var item in this.bossSprites)
            {
                if (item == creatureSprite)
                    return true;
            }
        }
        return false;
    }

    #region 팀파워 연산

    /// <summary>
    /// Offensive and defence totals include dead heroes; explore and the find rates count live
    /// heroes only.
    /// </summary>
    public double GetBattleOffensivePoint(List<Datas.Creature> heroes = null)
    {
        if (heroes == null) heroes = this.battleHeroes;

        double totalCount = 0;
        foreach (var hero in heroes)
            totalCount += (double)hero.offensivePoint;

        return totalCount;

    }

    public double GetBattleDefencePoint(List<Datas.Creature> heroes = null)
    {
        if (heroes == null) heroes = this.battleHeroes;

        double totalCount = 0;
        foreach (var hero in heroes)
            totalCount += (double)hero.defencePoint;

        return totalCount;
    }


    public double GetBattleExplorePoint(List<Datas.Creature> heroes = null)
    {
        if (heroes == null) heroes = this.battleHeroes;

        double totalCount = 0;
        foreach (var hero in heroes)
        {
            if (hero.IsLive())
                totalCount += (double)hero.explorePoint;
        }

        return totalCount;
    }

    /// <summary>
    /// Each open equipment adds its first `passive` abilities, limited by both ability lists, so
    /// missing entries are skipped; listeners are notified afterwards.
    /// </summary>
    public void CalculatePassiveAbility()
    {
        this.passiveAbility = new Ability();
        foreach (var equip in Player.main.equips)
        {
            if (equip.isOpen)
            {
                for (int abilCount = 0; abilCount < (int)equip.equipBase.passive; abilCount++)
                {
                    if (abilCount < equip.abilityKeys.Count && abilCount < equip.calculatedAbilityValues.Count)
                        this.passiveAbility.Add(equip.abilityKeys[abilCount], equip.calculatedAbilityValues[abilCount]);
                }
            }
        }
        Player.UpdatedPassiveAbility.Invoke();
    }

    /// <summary>
    /// 장비획득 증가확률
    /// </summary>
    public double GetBattleEquipFind(List<Datas.Creature> heroes = null)
    {
        if (heroes == null) heroes = this.battleHeroes;

        var equipUp = 0d;

        foreach (var hero in heroes)
        {
            if (hero.IsLive())
                equipUp += ((double)hero.calAbility.equipFind - 1);
        }

        if (Datas.DataManager.Instance.mailEvents.TryGetValue("EquipEvent", out MailData mailData))
        {
            equipUp += mailData.rewardValue;
        }

        equipUp += passiveAbility.equipFind;

        return equipUp;
    }

    /// <summary>
    /// 골드획득 증가 확률
    /// </summary>
    public double GetBattleGoldFind(List<Datas.Creature> heroes = null)
    {
        if (heroes == null) heroes = this.battleHeroes;

        double goldUp = 0d;

        foreach (var hero in heroes)
        {
            if (hero.IsLive())
                goldUp += ((double)hero.calAbility.goldFind - 1);
        }

        goldUp += passiveAbility.goldFind;

        return goldUp;
    }

    /// <summary>
    /// 재료획득 증가 확률
    /// </summary>
    public double GetBattleMaterialFind(List<Datas.Creature> heroes = null)
    {
        if (heroes == null) heroes = this.battleHeroes;

        double materialUp = 0;

        foreach (var hero in heroes)
        {
            if (hero.IsLive())
                materialUp += ((double)hero.calAbility.materialFind - 1);
        }

        materialUp += passiveAbility.materialFind;

        return materialUp;
    }

    /// <summary>
    /// 전인원 특수어빌
    /// </summary>
    public double GetSpecialAbility(string key, List<Datas.Creature> heroes = null)
    {
        // Sums one special ability over the live heroes plus passiveAbility; a key missing
        // everywhere gives 0.
        if (heroes == null) heroes = this.battleHeroes;

        var totalValue = 0d;
        foreach (var hero in heroes)
        {
            if (hero.IsLive())
            {
                ObscuredDouble value = 0d;
                if (hero.calAbility.specials.TryGetValue(key, out value))
                    totalValue += value;
            }
        }

        ObscuredDouble passiveValue = 0d;
        if (passiveAbility.specials.TryGetValue(key, out passiveValue))
            totalValue += passiveValue;

        return totalValue;
    }

    public double GetAvgLevel()
    {
        double totalLevel = 0d;
        foreach (var creatureSprite in this.leftSideSprites)
            totalLevel += (int)creatureSprite.creature.level;

        // Averages the levels of all left-side sprites, dead ones included; with no sprites the
        // result is NaN.
        return totalLevel / this.leftSideSprites.Count;
    }

    /// <summary>
    /// 현재 필드에 나와있는 살아있는 내편 숫자
    /// </summary>
    public int GetAllLiveAllyCount()
    {
        // Allies are counted from allSprites by side, and enemies from rightSideSprites.
        int totalCount = 0;

        foreach (var creatureSprite in this.allSprites)
        {
            if (creatureSprite.creature.IsLive() && creatureSprite.creature.side == Creature.Side.Left)
                totalCount++;
        }

        return totalCount;
    }

    /// <summary>
    /// 현재 필드에 나와있는 살아있는 적 숫자
    /// </summary>
    public int GetAllLiveEnemyCount()
    {
        int totalCount = 0;

        foreach (var creatureSprite in this.rightSideSprites)
        {
            if (creatureSprite.creature.IsLive() && creatureSprite.creature.side == Creature.Side.Right)
                totalCount++;
        }

        return totalCount;
    }

    /// <summary>
    /// 현재 필드에 나와있는 적 전체 숫자
    /// </summary>
    public int GetAllEnemyCount()
    {
        return rightSideSprites.Count;
    }

    /// <summary>
    /// Clears the stage-end flag so that the timer, camera and death checks resume, then revives
    /// only dead left-side heroes.
    /// </summary>
    public void ResurrectAllHero()
    {
        this.stageInfo.isEndStage = false;
        foreach (var creatureSprite in this.leftSideSprites)
        {
            if (creatureSprite.creature.IsLive() == false)
                creatureSprite.Resurrect(1, Creature.Side.Left);
        }
    }

    /// <summary>
    /// Returns the frontmost live creature of a side: the largest x for allies, the smallest x for
    /// enemies, or null if none is alive.
    /// </summary>
    public CreatureSprite FindFarCreature(Creature.Side side)
    {
        CreatureSprite findCreatureSprite = null;

        if (side == Creature.Side.Left)
        {
            float maxX = float.MinValue;
            foreach (var creatureSprite in this.leftSideSprites)
            {
                if (creatureSprite.creature.side == side && creatureSprite.creature.IsLive())
                {
                    if (maxX < creatureSprite.transform.position.x)
                    {
                        maxX = creatureSprite.transform.position.x;
                        findCreatureSprite = creatureSprite;
                    }
                }
            }
        }
        else
        {
            float minX = float.MaxValue;
            foreach (var creatureSprite in this.rightSideSprites)
            {
                if (creatureSprite.creature.side == side && creatureSprite.creature.IsLive())
                {
                    if (minX > creatureSprite.transform.position.x)
                    {
                        minX = creatureSprite.transform.position.x;
                        findCreatureSprite = creatureSprite;
                    }
                }
            }
        }

        return findCreatureSprite;
    }

    /// <summary>
    /// Collects non-removed sprites of a side in the requested live state within range of center,
    /// and also returns the nearest of them. exceptSprite is excluded.
    /// </summary>
    public List<CreatureSprite> FindCreaturesInArea(Creature.Side side, bool isLive, Vector3 center, float range, CreatureSprite exceptSprite, out CreatureSprite nearCreatureSprite)
    {
        var creatureList = new List<CreatureSprite>();
        var nearClosest = float.MaxValue;

        nearCreatureSprite = null;

        foreach (var creatureSprite in this.allSprites)
        {
            if (creatureSprite != exceptSprite && creatureSprite.creature.side == side && isLive == creatureSprite.creature.IsLive() && creatureSprite.creature.status != Creature.Status.Remove)
            {
                var distance = Vector2.Distance(center, creatureSprite.bodyCollider2D.bounds.center);
                // Measures to the collider's near edge: a centre distance of 1.3 with a 0.8 wide
                // collider counts as 0.9, which is within range 1.
                distance -= creatureSprite.bodyCollider2D.bounds.size.x / 2; //반사이즈 당김
                if (distance <= range)
                {
                    if (distance < nearClosest)
                    {
                        nearClosest = distance;
                        nearCreatureSprite = creatureSprite;
                    }

                    creatureList.Add(creatureSprite);
                }
            }
        }
        return creatureList;
    }

    public List<CreatureSprite> FindCreaturesInArea(Creature.Side side, bool isLive, Vector3 center, float range, CreatureSprite exceptSprite = null)
    {
        CreatureSprite temp;
        return FindCreaturesInArea(side, isLive, center, range, exceptSprite, out temp);
    }

    public List<CreatureSprite> FindCreaturesInCameraArea(Creature.Side side, bool isLive, CreatureSprite exceptSprite = null)
    {
        CreatureSprite temp;
        // Searches half a tile (3.75) around the camera's x at the field's height.
        return FindCreaturesInArea(side, isLive, new Vector2(Camera.main.transform.position.x, this.transform.position.y), this.groundOneSize.x / 2, exceptSprite, out temp);
    }

    void Update()
    {
        if (this.stageInfo != null && this.stageInfo.isEndStage == false)
        {
            // A time of 0 means either no limit or an expired timer, so the countdown only runs
            // while time is left.
            if (this.stageInfo.currentTime != 0)
            {
                this.stageInfo.currentTime -= Time.deltaTime;

                if (this.stageInfo.currentTime < 0)
                {
                    this.stageInfo.currentTime = 0;
                    this.DefeatStage();
                }
            }
        }
    }

    #endregion
}
