/*
 * Runs the main game scene. It starts the battle, then keeps coroutines running in parallel that
 * refresh server data, hand out push-notification rewards, score touches for bot-like patterns and
 * advance time-based progress. The shared pauseStatus flag gates all of them. It starts true and
 * is cleared once StartGame has begun the battle. It is set again when the app pauses or quits,
 * and on resume it is cleared only after the server time update succeeds. Touch input from Update
 * feeds the two InvalidTouch counters that DetectInvalidTouches reads and clears. The class also
 * reports leaderboard scores and achievements, and resets the game or sends the player back to the
 * intro scene for hero scrolls.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Datas;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class WorldManager : SceneSingleton<WorldManager>
{
    public FadeInOutPanel fadeInOutPanel;
    public BattleField battleField;

    public enum Layer
    {
        Creature = 8,
        Wall = 9,
    }

    public enum ZDepth
    {
        Effect = -1,
        UnitUI = 0,
        Creature = 1,
        Background = 2
    }





    /// <summary>
    /// The press position and the UI object selected at press time are kept from the mouse-down
    /// frame. The mouse-up frame uses them to measure drag distance and to tell whether a UI press
    /// took the touch.
    /// </summary>
    private Vector3 mouseDownPosition;
    private GameObject mouseDownObject;

    /// <summary>
    /// While this is true, every timed coroutine skips its tick. TimeAdder also leaves
    /// previousDateTime untouched, so the whole paused span is added as one gap on the first tick
    /// after resume.
    /// </summary>
    public bool pauseStatus;
    public bool needPauseProcess;
    public bool activePotionEvent;


    /// <summary>
    /// The bot counter gets an invalid mark for every release at exactly the press position and a
    /// valid mark otherwise. The point counter gets an invalid mark for touches on blocking panels
    /// or empty world space, and a valid mark for touches on UI or on world colliders.
    /// </summary>
    public InvalidTouch invalidBotTouch = new InvalidTouch("InvalidBotTouch");
    public InvalidTouch invalidPointTouch = new InvalidTouch("InvalidPointTouch");

    public void Awake()
    {
        // Starts paused so the coroutines launched in Start stay idle until StartGame clears the
        // flag.
        pauseStatus = true;
        if (Singleton<AccountManager>.Instance.isLogin == false)
        {
            // Without a login the scene cannot run, so control goes straight back to the intro
            // scene.
            GotoIntro();
        }
    }

    public void Start()
    {
        // 코루틴 병렬로 진행
        this.fadeInOutPanel.FadeInReady();
        // These five coroutines run side by side for the life of the scene; only StartGame
        // finishes, and the other four loop forever.
        StartCoroutine(StartGame());
        StartCoroutine(StartDequeueNotification());
        StartCoroutine(StartUpdateDatas());
        StartCoroutine(DetectInvalidTouches());
        StartCoroutine(TimeAdder());
    }

    private string MakeScoreId(string id)
    {
        return id;
    }
    /// <summary>
    /// Each report in this group returns at once unless the account is logged in to the social
    /// platform, and the success result passed to the callback is not used.
    /// </summary>
    public void UpdateTopStageLeaderboard()
    {
        if (Singleton<AccountManager>.Instance.IsSocialLogin() == false) {
            return;
        }

        Social.ReportScore(Player.main.topClearStage, MakeScoreId("LEADERBOARD_ID_TOP_STAGE"), (bool success) => 
        {
        });
    }

    public void UpdateStackStageLeaderboard()
    {
        if(Singleton<AccountManager>.Instance.IsSocialLogin() == false) {
            return;
        }

        Social.ReportScore(Player.main.stackedStageCount, MakeScoreId("LEADERBOARD_ID_STACKED_STAGE"), (bool success) => {
        });
    }

    public void UpdatePvpStreakLeaderboard(int winStreak)
    {
        if (Singleton<AccountManager>.Instance.IsSocialLogin() == false) {
            return;
        }

        Social.ReportScore(winStreak, MakeScoreId("LEADERBOARD_ID_PVP_STREAK"), (bool success) => {
        });
    }

    public void UpdateTopStageArchivement()
    {
        if (Singleton<AccountManager>.Instance.IsSocialLogin() == false) {
            return;
        }

        // Reports 100 percent progress whenever the check passes, so every later call past the
        // threshold reports the same progress again.
        if (Player.main.topClearStage >= 1000)
        {
            Social.ReportProgress(MakeScoreId("ACHIEVEMENT_ID_TOP_STAGE"), 100d, (bool success) => {
            });
        }
    }
    public void UpdateFellowshipCountArchivement()
    {
        if (Singleton<AccountManager>.Instance.IsSocialLogin() == false) {
            return;
        }

        if (Player.main.fellowshipCount >= 100)
        {
            Social.ReportProgress(MakeScoreId("ACHIEVEMENT_ID_FELLOWSHIP_COUNT"), 100d, (bool success) => {
            });
        }
    }
    public void UpdateHeroLevelArchivement()
    {
        if (Singleton<AccountManager>.Instance.IsSocialLogin() == false) {
            return;
        }

        // Scans for the single highest hero level; with no heroes it stays 0 and nothing is
        // reported.
        int maxHeroLevel = 0;
        foreach (Creature hero in Player.main.heroes)
        {
            if (hero.level > maxHeroLevel)
            {
                maxHeroLevel = hero.level;
            }
        }

        if (maxHeroLevel >= 1000)
        {
            Social.ReportProgress(MakeScoreId("ACHIEVEMENT_ID_HERO_LEVEL"), 100d, (bool success) => {
            });
        }
    }

    public void UpdateHeroGradeCountArchivement()
    {
        if (Singleton<AccountManager>.Instance.IsSocialLogin() == false) {
            return;
        }

        // Counts heroes of grade 6 or above, and at least four are needed.
        int count = 0;
        foreach (Creature hero in Player.main.heroes)
        {
            if (hero.grade >= 6)
            {
                count++;
            }
        }

        if (count >= 4)
        {
            Social.ReportProgress(MakeScoreId("ACHIEVEMENT_ID_HERO_GRADE_COUNT"), 100d, (bool success) => {
            });
        }
    }

    public void UpdateEquipGradeCountArchivement() {
        if(Singleton<AccountManager>.Instance.IsSocialLogin() == false) {
            return;
        }

        // Equipment follows the same pattern: at least ten pieces of grade 6 or above are needed.
        int count = 0;
        foreach(Equip equip in Player.main.equips) {
            if(equip.equipBase.grade >= 6) {
                count++;
            }
        }

        if(count >= 10) {
            Social.ReportProgress(MakeScoreId("ACHIEVEMENT_ID_EQUIP_GRADE_COUNT"), 100d, (bool success) => {
            });
        }
    }

    public void ResetGame()
    {
        // Time is paused and the loading panel is shown for the server round trip; EndProcess
        // below runs whether or not the request succeeds, and a failed reset resumes time.
        GameManager.TimePause();
        PrefabSingleton<LoadingPanel>.Instance.StartProcess();
        Singleton<MFHttpManager>.Instance.Request(GameManager.GetServerUrl() + "reset_game.php", new Dictionary<string, object>(), (networkData) =>
        {
            if (networkData.errorCode == NetworkData.ErrorCode.Success)
            {
                // Deleting every obscured pref (and saving no more, as the quit would save again) removes
                // local progress, so the player must restart; the message box callback quits the app whichever button is pressed.
                Singleton<DataManager>.Instance.DectectHack();

                MFMsgBox.Show(Localization.Format("게임을 재시작해 주세요."), string.Empty, (isOK) =>
                {
                    Application.Quit();
                });
            }
            else
            {
                GameManager.TimeResume();
            }
            PrefabSingleton<LoadingPanel>.Instance.EndProcess();
        }, false, MFHttpManager.CachePolicy.None);
    }

    public void GotoIntro()
    {
        // Clears loaded data and pending player actions before IntroScene loads.
        Singleton<DataManager>.Instance.Reset();
        Player.main.ResetActions();
        SceneManager.LoadScene("IntroScene");
    }

    public double GetOriReturnRewardCount(int stage = 0)
    {
        // A stage of zero or less means the current stage.
        if (stage <= 0) stage = Player.main.stage;

        int startStage = 50;// 50층까지는 기본값
        double rewardCount = 100;
        double plusCount = 1;
        // Each stage from 50 up to the one before the target adds i divided by a band divisor to
        // the increment: 1300, then 1000, then 700, and 400 from stage 1500. The running increment
        // is then added to the total, so rewards grow roughly quadratically. For stage 52, i=50
        // gives an increment of 1.0385 and a total of 101.04. Then i=51 gives 1.0777 and 102.12,
        // which floors to 102. Any stage up to 50 returns 100.
        for (int i = startStage; i < stage; i++)
        {
            if (i < 500)    // 250.0~384.6
                plusCount += i / 1300.0;
			else if (i < 1000)  // 500.5~500
				plusCount += i / 1000.0;
			else if (i < 1500)  // 714.3~642.9
				plusCount += i / 700.0;
			else    // 1000~750
                plusCount += i / 400.0;
			rewardCount += plusCount;
        }
        return Math.Floor(rewardCount);
    }

    public double GetReturnRewardCount(int stage = 0,int multiple = 1)
    {
        if (stage <= 0) stage = Player.main.stage;
        // The ReturnBonus value minus 0.1 is the extra fraction. A value of 0.1 keeps the base
        // count, and 0.3 adds 20 percent, so a base of 102 becomes Math.Round(122.4) = 122. That
        // is then multiplied by multiple, so 2 gives 244.
        var rewardCount = Math.Round(GetOriReturnRewardCount(stage) * (1.0 + (UpgradeBase.GetBase("ReturnBonus").GetValue() - 0.1f)));
        return rewardCount * multiple;
    }

    public void ReturnGame(int multiple = 1)
    {
        // The reward is computed from the current stage before anything is reset.
        var rewardCount = GetReturnRewardCount(Player.main.stage, multiple);
        Singleton<GameManager>.Instance.LogEvent("Game", "Return", "Stage", Player.main.stage);
        // The elapsed time is cast to long before the division, so minutes are truncated whole
        // minutes: 125.9 seconds gives 125 / 60 = 2.
        Analytics.CustomEvent("Return", new Dictionary<string, object>
                    {
                        {"stage", (long)Player.main.stage},
                        {"gold", (double)Player.main.gold},
                        {"diamond", (long)Player.main.diamond},
                        {"heroScroll", (long)Player.main.heroScroll},
                        {"minutes", (long)Player.main.virtualElapsedTime / 60 },
                    });
        Player.main.AddJewel(rewardCount, Jewel.Type.HeroScroll, string.Empty, "Return_" + Player.main.stage, true);
        Player.main.AddQuestValue("QuestDayReturn", 1);
        Player.main.AddQuestValue("QuestWeekReturn", 1);

        // 돌아갈때 애니메이션이 없으니 그냥 지우고 넘어가자.
        SceneSingleton<BattleField>.Instance.RemoveDrop(false);
        SceneSingleton<BattleField>.Instance.gameObject.SetActive(false);

        // ReturnAndSave runs before GotoIntro clears the in-memory data and leaves the scene.
        Singleton<DataManager>.Instance.ReturnAndSave();
        GotoIntro();
    }

    private IEnumerator StartGame()
    {
        Debug.Log("StartGame");
        Singleton<PurchaseManager>.Instance.InitializePurchasing();

        // Waits 0.2 seconds after starting purchase initialization before the battle begins.
        yield return new WaitForSeconds(0.2f);

        this.battleField.StartBattle();

        // Clearing pauseStatus here lets the looping coroutines do their work; until now they
        // skipped every tick.
        this.needPauseProcess = true;
        this.pauseStatus = false;

        PrefabSingleton<LoadingPanel>.Instance.EndProcess();
        // Mute settings are read from saved prefs and applied only once the fade-in completes.
        this.fadeInOutPanel.FadeIn(() =>
        {
            SceneSingleton<ResourceManager>.Instance.MuteMusic(ObscuredPrefs.GetBool("MuteMusic"));
            SceneSingleton<ResourceManager>.Instance.MuteSound(ObscuredPrefs.GetBool("MuteSound"));
        });

        SceneSingleton<WorldManager>.Instance.UpdateFellowshipCountArchivement();

        NextUpdateQuestion.CheckShow();

        Singleton<DataManager>.Instance.UpdateMailDatas();

        Singleton<DataManager>.Instance.UpdateWorldBossDatas();

        // A paid build grants the no-ads upgrade through the normal purchase-completed path, but
        // only while that upgrade is not at max level.
        if (Singleton<GameManager>.Instance.buildInfo.isPaid)
        {
            var noAdsUpgrade = UpgradeBase.GetBase("com.raldara.infinity.noads");
            if (!noAdsUpgrade.isMaxLevel(-1))
            {
                Singleton<PurchaseManager>.Instance.PurchaseCompleted(noAdsUpgrade.code, true);
            }
        }
    }



    private IEnumerator StartUpdateDatas()
    {
        while (true)
        {
            // 받은선물도 뿌리면서 카운트 갱신 되도록 처리
            yield return new WaitForSeconds(60);

            if (Singleton<AccountManager>.Instance.isLogin == false) continue;
            if (pauseStatus) continue;

            Singleton<DataManager>.Instance.UpdateWorldBossDatas(10);
            Singleton<DataManager>.Instance.UpdateMailDatas(60);
        }
    }

    private IEnumerator StartDequeueNotification()
    {
        while (true)
        {
            // At most one notification is handled per second, and only while logged in and
            // unpaused, so others wait in the queue.
            yield return new WaitForSeconds(1);

            if (Singleton<AccountManager>.Instance.isLogin == false) continue;
            if (pauseStatus) continue;

            if (GameManager.notifications.Count == 0) continue;

            var notification = GameManager.notifications.Dequeue();
            var message = notification.payload.body;
            Dictionary<string, object> additionalData = notification.payload.additionalData;
            // A notification without additional data is dropped with no mail refresh, because
            // continue skips the refresh at the end of the loop.
            if (additionalData == null)
            {
                Debug.Log(("[ReceviedNotification] Additional Data == null"));
                continue;
            }

            Debug.Log("[ReceviedNotification] message " + message);
            if (additionalData.ContainsKey("Key"))
            {
                var key = (string)additionalData["Key"];
                // The key stops the same reward from being granted twice; it is recorded only when
                // the message box closes, whichever button is pressed, and a box of a key already
                // recorded by then grants nothing.
                if (Player.main.notiRewardedKeys.Contains(key) == false)
                {
                    // Text from the first '(' onward is cut, so "Gift (x100)" becomes "Gift ". A
                    // '(' at position 0 leaves the message whole.
                    int index = message.IndexOf('(');
                    if (index > 0)
                    {
                        message = message.Substring(0, index);
                    }
                    MFMsgBox.Show(message, string.Empty, (isOk) =>
                    {
                        if (Player.main.notiRewardedKeys.Contains(key))
                        {
                            return;
                        }
                        Player.main.notiRewardedKeys.Add(key);
                        Singleton<GameManager>.Instance.LogEvent("NotiReward", key);

                        // Every Jewel type whose name appears as a key in the data is granted.
                        // Each value must be a string holding an integer, so "HeroScroll": "30"
                        // adds 30 hero scrolls.
                        foreach (Jewel.Type type in Enum.GetValues(typeof(Jewel.Type)))
                        {
                            if (additionalData.ContainsKey(type.ToString()))
                            {
                                var value = additionalData[type.ToString()];
                                int count = int.Parse((string)value);
                                Player.main.AddJewel(count, type, string.Empty, "Noti_" + key, true);
                            }
                        }
                    });
                }
            }

            // Mail is refreshed after every notification that has additional data, whether it was
            // rewarded or not.
            Singleton<DataManager>.Instance.UpdateMailDatas();
        }
    }
    private IEnumerator DetectInvalidTouches()
    {
        // Random.Range with int arguments excludes the upper bound, so checks come every 40 to 79
        // minutes; debug builds check every minute.
        float seconds = UnityEngine.Random.Range(40, 80) * 60;
        if (GameManager.isDebug)
        {
            seconds = 60;
        }

        while (true)
        {
            yield return new WaitForSeconds(seconds);
            // 배경을 터치하면 SinglePointTouch검사 되므로 이를 유저 검사의 기본값으로 두자
            long total = invalidPointTouch.GetTotalCount();
            float invalidPointValue = this.invalidPointTouch.LogAndClear(5, 0.5f);
            float invalidBotValue = this.invalidBotTouch.LogAndClear(5, 0.8f);
            // Each interval adds 0.01 to the block rate per touch counted on the point counter,
            // capped at 0.3: 20 touches add 0.2, and 50 or more add 0.3.
            float normalRate = 0.01f * total;
            if (normalRate > 0.3f)
            {
                normalRate = 0.3f;
            }
            BotBlockPanel.AddBotBlockRate(normalRate);

            // A value above the threshold passed to its LogAndClear call raises the player's
            // counter and adds a full 1 to the block rate, on top of the base rate above.
            if (invalidPointValue > 0.5f)
            {
                Player.main.invalidPoint++;
                BotBlockPanel.AddBotBlockRate(1);
            }
            if (invalidBotValue > 0.8f)
            {
                Player.main.invalidBot++;
                BotBlockPanel.AddBotBlockRate(1);
            }

            // Counts every completed check, whether or not anything was flagged.
            Player.main.invalidCheck++;
        }
    }

    public bool CheckExistPopup()
    {
        // Any active object tagged PopupStack counts as an open popup.
        if (GameObject.FindGameObjectWithTag("PopupStack") != null)
        {
            return true;
        }
        return false;
    }

    private IEnumerator TimeAdder()
    {
        while (true)
        {
            yield return new WaitForSeconds(1);

            if (false == Singleton<AccountManager>.Instance.isLogin)
            {
                continue;
            }
            if (pauseStatus)
            {
                continue;
            }

            // The gap is measured on the server clock from the last stored time. A normal tick
            // adds about one second, while the first tick after a pause adds all the time away.
            Player.main.VerifyAction(() =>
            {
                double additionalSeconds = (MFHttpManager.ServerNow - Player.main.previousDateTime).TotalSeconds;
                if (additionalSeconds > 0)
                {
                    foreach (var progressBase in Singleton<DataManager>.Instance.upgradeProgressBases.Values)
                    {
                        progressBase.AddProgress(additionalSeconds);
                    }

                    // Gaps over five minutes also show the background-play panel, passing it the
                    // time at which the gap began.
                    if (additionalSeconds > 300)
                    {
                        SingleInstanceUI<BackgroundPlayPanel>.Instance.Show(SceneSingleton<UIOver>.Instance.popupContainer, Player.main.previousDateTime);
                    }
                }
                else if (additionalSeconds < -60)
                {
                    // 너무 심각하니 체크로그만 남겨 놓고 치팅으로 체크
                    Singleton<GameManager>.Instance.LogEvent("DebugLog", "BackgroundError", string.Concat("Now(", MFHttpManager.isTrustServerNow, "):", MFHttpManager.ServerNow.ToString(), " - Pre:", Player.main.previousDateTime.ToString()), (long)additionalSeconds);
                    // A clock that went back more than 60 seconds is reported with weight 10 and
                    // code S6. Going back 30 to 60 seconds is reported with weight 1 and code S3.
                    // Gaps from -30 to 0 are ignored. The first argument tells whether
                    // detectedHack has reached 100.
                    Singleton<GameManager>.Instance.DetectedHack(Player.main.detectedHack >= 100, 10, "S6");
                }
                else if (additionalSeconds < -30)
                {
                    Singleton<GameManager>.Instance.DetectedHack(Player.main.detectedHack >= 100, 1, "S3");
                }

                // The potion timer counts down one second per tick but is frozen while a potion
                // event is active; when it reaches zero, both rates go back to 1.0.
                if (Player.main.superPotionRemainTime > 0)
                {
                    if (Singleton<DataManager>.Instance.isActivePotionEvent == false)
                    {
                        Player.main.superPotionRemainTime -= 1;
                    }

                    if (Player.main.superPotionRemainTime <= 0)
                    {
                        Player.main.superPotionRemainTime = 0;
                        Player.main.speedUpRate = 1.0f;
                        Player.main.powerUpRate = 1.0f;
                    }
                }

                // Now is stored as the reference in every branch, including the backwards ones, so
                // one jump is never counted again on later ticks.
                Player.main.previousDateTime = MFHttpManager.ServerNow;
            });
        }
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            mouseDownPosition = Input.mousePosition;
            // The UI object selected at press time decides how this touch is scored and whether
            // the release may reach world objects.
            mouseDownObject = EventSystem.current.currentSelectedGameObject;
            if (mouseDownObject != null)
            {
                if (mouseDownObject.tag != "InteractionBlock") // 블락이 있으면 선택은 되겠지만 블락패널을 유효터치로 체크하고 싶지는 않다.
                {
                    this.invalidPointTouch.DetectValid();
                    var button = mouseDownObject.GetComponent<Button>();
                    if (button != null)
                    {
                        if (button.interactable == true)
                        {
                            SceneSingleton<ResourceManager>.Instance.PlayTouchSound();
                        }
                        else
                        {
                            mouseDownObject = null;// 버튼이면 뗄때는 패스하자
                        }
                    }
                }
                else
                {
                    // A press on an InteractionBlock panel counts as an invalid point touch;
                    // clearing the object lets the release path treat it as no UI press.
                    mouseDownObject = null;
                    this.invalidPointTouch.DetectInvalid(Input.mousePosition);
                }
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            // Distance in screen pixels between press and release.
            float delta = Vector3.Distance(Input.mousePosition, this.mouseDownPosition);
            // A release on exactly the press pixel is a bot-like touch, and any movement at all
            // counts as valid.
            if (delta == 0)
            {
                this.invalidBotTouch.DetectInvalid(Input.mousePosition);
            }
            else
            {
                this.invalidBotTouch.DetectValid();
            }

            if (this.mouseDownObject == null)   // 버튼이 눌려지지 않아야 터치가 유효하다.
            {
                if (EventSystem.current.currentSelectedGameObject == null)  // UI이벤트도 발생하지 않았아야 하고
                {
                    // Under 20 pixels counts as a tap; longer drags trigger no world interaction.
                    if (delta < 20)
                    {
                        Ray clickRay = Camera.main.ScreenPointToRay(Input.mousePosition);


                        // Collects every 2D collider along the ray, not just the nearest, so an
                        // object under another can still take the tap.
                        RaycastHit2D[] hit = Physics2D.GetRayIntersectionAll(clickRay, Mathf.Infinity);


                        if (hit.Length > 0)
                        {
                            this.invalidPointTouch.DetectValid();
                            // Hits are walked in the order returned, and the first
                            // InteractionObject whose OnTouched returns true ends the frame. The
                            // early return skips the reset below, but mouseDownObject is already
                            // null on this path.
                            for (int i = 0; i < hit.Length; i++)
                            {
                                if (hit[i].collider != null)
                                {
                                    if (hit[i].transform.gameObject.tag == "InteractionObject")
                                    {
                                        var interactionObject = hit[i].transform.gameObject.GetComponent<ITouched>();
                                        if (interactionObject != null && interactionObject.OnTouched())
                                        {
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A tap on empty world space counts as an invalid point touch.
                            this.invalidPointTouch.DetectInvalid(Input.mousePosition);
                        }
                    }
                }
            }

            mouseDownObject = null;
        }
    }

    public void AddSuperPotion(float time, bool isSuper)
    {
        // Time adds to what remains, but the rates are replaced. So a normal potion taken during a
        // super one keeps the combined time and lowers speed to 1.5.
        Player.main.VerifyAction(() =>
        {
            Player.main.superPotionRemainTime += time;
            Player.main.powerUpRate = GetPotionPower(isSuper);
            Player.main.speedUpRate = GetPotionSpeed(isSuper);
        });
        SceneSingleton<ResourceManager>.Instance.PlayUISound("UsePotion");
    }
    public float GetPotionPower(bool isSuper)
    {
        return isSuper ? 3.0f : 3.0f;
    }
    public float GetPotionSpeed(bool isSuper)
    {
        return isSuper ? 2.0f : 1.5f;
    }
    public bool IsActivePotion(bool isSuper)
    {
        // Both kinds give the same power, so the speed rate alone tells which kind is active.
        return Player.main.superPotionRemainTime > 0 && Player.main.speedUpRate == GetPotionSpeed(isSuper);
    }

    private void CheckPauseTime()
    {
        // The flag stays set and time stays paused until the server time update answers.
        this.pauseStatus = true;
        GameManager.TimePause();
        PrefabSingleton<LoadingPanel>.Instance.StartProcess();
        Singleton<DataManager>.Instance.UpdateTime((errorCode) =>
        {
            // Only a success clears the pause. On failure, the retry popup calls this method
            // again, so the coroutines stay idle until an attempt succeeds.
            if (errorCode == (int)NetworkData.ErrorCode.Success)
            {
                this.needPauseProcess = true;
                this.pauseStatus = false;
            }
            else
            {
                Singleton<GameManager>.Instance.ShowNetworkRetryPopup(() =>
                {
                    CheckPauseTime();
                });
            }
            // Time resume and panel closing run after every answer, success or failure.
            GameManager.TimeResume();
            PrefabSingleton<LoadingPanel>.Instance.EndProcess();
        });
    }

    private void OnApplicationPause(bool pause)
    {
        Debug.Log("OnApplicationPause:" + pause);
        if (pause == true)
        {
            // Pausing halts every coroutine and, when logged in, saves to the server.
            this.pauseStatus = true;
            if (Singleton<AccountManager>.Instance.isLogin == true)
            {
                Singleton<DataManager>.Instance.SaveWithServer();
            }
        }
        else
        {
            if (Singleton<AccountManager>.Instance.isLogin == true)
            {
                // On resume, the server time is refreshed before the coroutines continue, and mail
                // and world boss data are requested.
                CheckPauseTime();
                Singleton<DataManager>.Instance.UpdateMailDatas(5);
                Singleton<DataManager>.Instance.UpdateWorldBossDatas(10);
            }
            else
            {
                // Without a login the scene stays paused.
                this.pauseStatus = true;
            }
        }
    }

    private void OnApplicationQuit()
    {
        // Quitting takes the same path as pausing, so a logged-in quit also saves to the server.
        this.OnApplicationPause(true);
    }
}
