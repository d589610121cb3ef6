/*
 * Acts as the app-wide hub that lives across scenes. Awake loads build info, sets frame and sleep
 * settings, and starts analytics, push notifications, the purchase and localization singletons,
 * the cheat detectors, Google Play Games and two ad networks. Cheat detectors and the check for a
 * hacking app on resume all go through DetectedHack, which weights the player's hack counter,
 * saves to the server and may freeze play behind a report-or-quit dialog. Pausing is
 * reference-counted in timePauseRetainCount, which is shared by ads, hack dialogs and any other
 * caller of TimePause and TimeResume. Analytics calls skip test users, and the back key either
 * closes the top popup or offers to quit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GoogleMobileAds;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;

using BuildInfo = Datas.BuildInfo;
using CodeStage.AntiCheat.ObscuredTypes;

using GoogleMobileAds.Api;

using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.Detectors;

/// <summary>
/// 게임매니저
/// </summary>
public class GameManager : Singleton<GameManager>
{
    /// <summary>
    /// 빌드정보
    /// </summary>
    public BuildInfo buildInfo;

    /// <summary>
    /// 디버깅로그
    /// </summary>
    public static bool isDebug;

    #region 상수
    /// <summary>
    /// 서버주소
    /// </summary>
    static string ServerDomain = Environment.GetEnvironmentVariable("GAME_SERVER") ?? "gameserver.example";
    /// <summary>
    /// JSON주소
    /// </summary>
    static readonly string ServerApiUrl = "/infinity/json/";
    /// <summary>
    /// 게임해킹 패키지명
    /// </summary>
    static readonly string gameHackerPackageName = "org.sbtools.gamehack";
    #endregion


    /// <summary>
    /// 최상단 응답자까지 일시정지
    /// </summary>
    public static ObscuredInt timePauseRetainCount;

    //Admob
    GoogleMobileAds.Api.InterstitialAd interstitial;
    /// <summary>
    /// Counts the ShowAdmob calls that pass the paid and no-ads checks, so an interstitial is shown
    /// only on every showByCount-th call.
    /// </summary>
    int admobShowCount;

    static OneSignal.NotificationOpened HandleNotificationOpenedHandler;

    /// <summary>
    /// HandleNotificationOpened enqueues opened push notifications here, and nothing in this class
    /// dequeues them.
    /// </summary>
    public static Queue<OSNotification> notifications = new Queue<OSNotification>();

    /// <summary>
    /// Starts as an empty lambda so it can be invoked without a null check.
    /// </summary>
    public static System.Action ChangedSettingsEvent = () => { };

    static Action<bool> testServerConnectCallback;
    static Action<bool> ipAddressCheckCallback;

    public static string GetServerUrl()
    {
        return string.Format("http://{0}{1}", ServerDomain, ServerApiUrl);
    }

    /// <summary>
    /// The same host without the API path; ShowTestWebPage adds a query string to it.
    /// </summary>
    public static string GetWebUrl()
    {
        return string.Format("http://{0}", ServerDomain);
    }

    /// <summary>
    /// Prints only when isDebug is set, which happens in debug builds or after a login whose
    /// account has debug == 1.
    /// </summary>
    public static void DebugLog(string log)
    {
        if (isDebug)
        {
            Debug.Log(log);
        }
    }

    /// <summary>
    /// 초기화
    /// </summary>
    void Awake()
    {
        // Keeps this object alive when ResetGame reloads IntroScene, so the ad, analytics and
        // pause state survive scene changes.
        DontDestroyOnLoad(this);

        // Must load first, because analytics setup, the login handler, ShowAdmob and the report
        // e-mail all read buildInfo.
        buildInfo = Datas.DataManager.LoadJson<BuildInfo>("buildInfo", "buildInfo");
        Debug.Log("buildInfo " + buildInfo.packageName + " " + buildInfo.versionName + " " + buildInfo.versionCode + " " + buildInfo.isPaid);

        // vSync is turned off so that the 30 fps targetFrameRate takes effect, since Unity ignores
        // targetFrameRate while vSyncCount is nonzero.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 30;
        Input.multiTouchEnabled = false;

        if (Debug.isDebugBuild)
        {
            isDebug = true;
        }

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        //GoogleAnslytics 적용
        var ga = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/GAv4"));
        // Tags the analytics session with the version and package from the loaded build info.
        GoogleAnalyticsV4 analytics = ga.GetComponent<GoogleAnalyticsV4>();
        analytics.bundleVersion = buildInfo.versionName;
        analytics.bundleIdentifier = buildInfo.packageName;
        analytics.StartSession();

        //OneSignal init
        OneSignal.StartInit("YOUR_ONESIGNAL_APP_ID", "YOUR_GOOGLE_PROJECT_NUMBER").HandleNotificationOpened(HandleNotificationOpened).EndInit();

        Singleton<PurchaseManager>.PrepareInstance();

        // Speed hacks add 10 to the counter and act only once it has reached 100, while memory and
        // prefs tampering add 1000 and act at once.
        SpeedHackDetector.StartDetection(OnSpeedHackDetected);
        ObscuredCheatingDetector.StartDetection(OnCheatingDetected);
        ObscuredPrefs.onAlterationDetected = OnPrefsCheatingDetected;

        InitGooglePlay();
        InitUnityAds();
        LoadAdmob();

        Singleton<Localization>.PrepareInstance();

        Singleton<AccountManager>.PrepareInstance();
        // A debug account turns isDebug on before the Start event is sent, so LogEvent treats it
        // as a test user and skips the event.
        AccountManager.LoginSuccessEvent += (account) =>
        {
            if (account.debug == 1)
            {
                isDebug = true;
            }

            if (buildInfo.isPaid)
            {
                LogEvent("Start", "Paid");
            }
            else
            {
                LogEvent("Start", "Free");
            }
        };
    }

    void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable stops HandleLog being attached twice;
        // the threaded variant also delivers logs from worker threads.
        Application.logMessageReceivedThreaded += HandleLog;
    }

    void OnDisable()
    {
        Application.logMessageReceivedThreaded -= HandleLog;
    }

    /// <summary>
    /// Registered as the notification-opened callback in Awake's push-notification setup.
    /// </summary>
    public static void HandleNotificationOpened(OSNotificationOpenedResult result)
    {
        notifications.Enqueue(result.notification);
    }

    /// <summary>
    /// True for a logged-in account with playerId below 150000 or in debug mode. For example,
    /// playerId 149999 gives true, while 150000 gives false unless isDebug is set. With no account,
    /// only isDebug decides.
    /// </summary>
    public bool isTestUser()
    {
        if (Singleton<AccountManager>.Instance.account != null && Singleton<AccountManager>.Instance.account.playerId < 150000L)
        {
            return true;
        }

        if (isDebug)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only Exception, Error and Assert are forwarded. Exceptions are sent twice: once as an event
    /// and once as an exception with the flag set to true. There is no test-user check here, unlike
    /// LogEvent.
    /// </summary>
    public void HandleLog(string logString, string stackTrace, LogType type)
    {
        if(type == LogType.Exception || type == LogType.Error || type == LogType.Assert)
        {
            GoogleAnalyticsV4.instance.LogEvent(type.ToString(), logString, stackTrace.ToString(), 1);

            if (type == LogType.Exception)
            {
                GoogleAnalyticsV4.instance.LogException(logString, true);
            }
        }
    }

    /// <summary>
    /// Test users are filtered out here so their play does not count in analytics.
    /// </summary>
    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value = 0)
    {
        if (isTestUser())
        {
            return;
        }

        GoogleAnalyticsV4.instance.LogEvent(eventCategory, eventAction, eventLabel, value);
    }

    public void LogEvent(string eventCategory, string eventAction)
    {
        if (isTestUser())
        {
            return;
        }

        GoogleAnalyticsV4.instance.LogEvent(eventCategory, eventAction, string.Empty, 0);
    }

    /// <summary>
    /// Records the purchase as one "InApp" item, with the decimal localized price converted to
    /// double.
    /// </summary>
    public void LogItem(Product product)
    {
        if (isTestUser())
        {
            return;
        }

        GoogleAnalyticsV4.instance.LogItem(product.transactionID, product.metadata.localizedTitle, product.definition.id, "InApp", (double)product.metadata.localizedPrice, 1, product.metadata.isoCurrencyCode);
    }

    /// <summary>
    /// 씬 로딩완료 콜백
    /// </summary>
    /// <param name="level"></param>
    void OnLevelWasLoaded(int level)
    {
        // Build index 0 is logged as IntroScene and 1 as GameScene; any other index logs nothing.
        if (isTestUser())
        {
            return;
        }

        if (level == 0)
        {
            GoogleAnalyticsV4.instance.LogScreen("IntroScene");
        }
        else if (level == 1)
        {
            GoogleAnalyticsV4.instance.LogScreen("GameScene");
        }
    }

    /// <summary>
    /// The client must be initialized with its configuration before Activate; this uses the default
    /// builder configuration.
    /// </summary>
    void InitGooglePlay()
    {
        GooglePlayGames.BasicApi.PlayGamesClientConfiguration config = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder()
        .Build();

        GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
        GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = false;
        // Activate the Google Play Games platform
        GooglePlayGames.PlayGamesPlatform.Activate();
    }

    // Use this for initialization
    void Start()
    {
        // Runs the resume path once at launch, so the hacking-app check happens at startup as well
        // as on every resume.
        SetGamePause(false);
    }

    void OnSpeedHackDetected()
    {
        // isAction is computed before DetectedHack adds the 10. For example, a counter of 90 gives
        // no dialog and becomes 100, and the next detection shows the dialog.
        DetectedHack(Datas.Player.main.detectedHack >= 100, 10, "SH");
    }


    void OnWallHackDetected()
    {
        DetectedHack(true, 10, "WH");
    }

    void OnCheatingDetected()
    {
        DetectedHack(true, 1000, "MC");
    }

    void OnPrefsCheatingDetected()
    {
        DetectedHack(true, 1000, "PC");
    }

    /// <summary>
    /// 게임리셋
    /// </summary>
    public void ResetGame()
    {
        // Pending HTTP requests are cancelled before logout, and only then is the intro scene
        // reloaded.
        Singleton<MFHttpManager>.Instance.CancelAll();
        Singleton<AccountManager>.Instance.Logout();
        SceneManager.LoadScene("IntroScene");
    }

    /// <summary>
    /// 핵 행위 감지
    /// </summary>
    public void DetectedHack(bool isAction, int plus, string log, string notice = null)
    {
        // A null notice falls back to the localized generic cheating message.
        if (notice == null)
        {
            notice = Localization.Format("비정상적인 플레이나 프로그램이 감지되었습니다");
        }

        // Counting, logging and the server save happen only for a logged-in player. The log codes
        // accumulate with ';' separators, for example "SH;MC;", and an empty log still adds to the
        // counter but writes no log entry.
        if (Singleton<AccountManager>.Instance.isLogin)
        {
            LogEvent("Hack", log, Singleton<AccountManager>.Instance.account.playerId.ToString(), 0);

            Datas.Player.main.detectedHack += plus;

            if (log.Length > 0)
            {
                Datas.Player.main.AddLog("Hack", plus, log, true);
                Datas.Player.main.hackLogs += log + ";";
            }

            Singleton<Datas.DataManager>.Instance.SaveWithServer(false);
        }

        // Neither dialog button calls TimeResume, so play stays frozen after this dialog.
        if (isAction)
        {
            TimePause();

            MFMsgBox.Show(notice, string.Empty, (bool isOk) =>
            {
                if (isOk)
                {
                    SendEmailReport(log);
                }
                else
                {
                    QuitApplication();
                }
            }, Localization.Format("오류신고"), Localization.Format("닫기"));
        }
    }

    /// <summary>
    /// 게임종료
    /// </summary>
    public void QuitApplication()
    {
        // Runs the pause path first so the end of the session is logged before the app quits.
        SetGamePause(true);
        UnityEngine.Application.Quit();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        SetGamePause(pauseStatus);
    }

    /// <summary>
    /// Pausing only logs. Resuming checks for gameHackerPackageName and, if that app is installed,
    /// reports "GH" with immediate action.
    /// </summary>
    void SetGamePause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            Debug.Log("endSession");
        }
        else
        {
            if (IsAppInstalled(gameHackerPackageName))
            {
                DetectedHack(true, 10, "GH");
            }
            Debug.Log("startSession");
        }
    }

    /// <summary>
    /// Only the first pause freezes time. For example, two pauses make the count 2, one resume
    /// leaves it at 1 with time still frozen, and the second resume sets timeScale back to 1.
    /// </summary>
    public static void TimePause()
    {
        if (timePauseRetainCount == 0)
        {
            Time.timeScale = 0;
        }
        timePauseRetainCount++;
    }

    public static void TimeResume()
    {
        // Clamping at zero means extra resumes cannot push the count negative and block a later
        // pause from freezing time.
        timePauseRetainCount--;
        if (timePauseRetainCount <= 0)
        {
            timePauseRetainCount = 0;
            Time.timeScale = 1;
        }
    }

    /// <summary>
    /// Drops every outstanding pause at once, whatever the count was.
    /// </summary>
    public static void TimeResumeImmediately()
    {
        timePauseRetainCount = 0;
        Time.timeScale = 1;
    }

    /// <summary>
    /// Initializes only on supported platforms, and the false argument turns test mode off.
    /// </summary>
    public void InitUnityAds()
    {
        string adsKey = "YOUR_UNITY_ADS_GAME_ID";
        if (Advertisement.isSupported)
        {
            Advertisement.Initialize(adsKey, false);
        }
    }

    /// <summary>
    /// Returns false until initialization finishes; otherwise it reports whether the
    /// "rewardedVideo" placement is ready.
    /// </summary>
    public bool IsReadyUnityAds()
    {
        if (!Advertisement.isInitialized)
        {
            return false;
        }
        return Advertisement.IsReady("rewardedVideo");
    }

    /// <summary>
    /// Tries three sources in turn, and each branch runs PreAction exactly once. With Unity Ads,
    /// the reward runs only when the video is Finished, but time resumes even when the video is
    /// skipped or fails. The AdMob branch (skipWithPaid false) rewards as soon as the ad is shown,
    /// without waiting for it to close. If no ad is available, a dialog still grants the reward.
    /// </summary>
    public void ShowUnityAds(Action PreAction, Action PostAction)
    {
        if (!Singleton<AccountManager>.Instance.account.IsNoUnityAds() && IsReadyUnityAds())
        {
            PreAction();
            TimePause();
            ShowOptions showOptions = new ShowOptions();
            showOptions.resultCallback = showResult =>
            {
                if (showResult == ShowResult.Finished)
                {
                    PostAction();
                }
                TimeResume();
            };
            Advertisement.Show("rewardedVideo", showOptions);
        }
        else if (ShowAdmob(false))
        {
            PreAction();
            PostAction();
        }
        else
        {
            PreAction();
            MFMsgBox.Show(Localization.Format("현재 재생 가능한 동영상이 없습니다. 보상은 광고 시청 없이 지급됩니다!"), string.Empty, (bool isOk) =>
            {
                PostAction();
            });
        }
    }

    /// <summary>
    /// Builds a new interstitial on every call; HandleOnAdClosed calls this again so the next ad is
    /// preloaded.
    /// </summary>
    public void LoadAdmob()
    {
        string adUnitId = "YOUR_ADMOB_INTERSTITIAL_UNIT_ID";
        // Create an interstitial.
        interstitial = new InterstitialAd(adUnitId);
        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder()
            .AddTestDevice("SIMULATOR")     // Simulator.
            .AddTestDevice("YOUR_TEST_DEVICE_ID")  // My test device.
            .Build();
        // Load the interstitial with the request.
        interstitial.LoadAd(request);

        interstitial.OnAdLoaded +=  HandleOnAdLoaded;
        interstitial.OnAdFailedToLoad += HandleOnAdFailedToLoad;
        interstitial.OnAdOpening += HandleOnAdOpening;
        interstitial.OnAdClosed += HandleOnAdClosed;
    }

    void HandleOnAdLoaded(object sender, EventArgs args)
    {
        Debug.Log("Admob HandleOnAdLoaded");
    }
    void HandleOnAdOpening(object sender, EventArgs args)
    {
        // Pairs with the TimeResume in HandleOnAdClosed so the game stays frozen while the ad is
        // on screen.
        TimePause();
    }
    void HandleOnAdClosed(object sender, EventArgs args)
    {
        Debug.Log("Admob HandleOnAdClosed");
        // The reference is cleared before reloading so ShowAdmob cannot show a destroyed ad in the
        // meantime.
        interstitial.Destroy();
        interstitial = null;
        TimeResume();
        LoadAdmob();
    }
    void HandleOnAdFailedToLoad(object sender, EventArgs args)
    {
        Debug.Log("Admob HandleOnAdFailedToLoad");
    }

    /// <summary>
    /// With skipWithPaid set, paid builds and players whose money is not zero are skipped. No-ads
    /// accounts are always skipped. For example, with showByCount 3, calls 1 and 2 return false and
    /// call 3 shows the ad if it is loaded. A call that hits the count while the ad is unloaded
    /// loses that turn, and the next try is at 6. A showByCount of 0 throws DivideByZeroException.
    /// </summary>
    public bool ShowAdmob(bool skipWithPaid = true, int showByCount = 1)
    {
        if (skipWithPaid)
        {
            if (buildInfo.isPaid)
            {
                return false;
            }

            if (Datas.Player.main.money != 0)
            {
                return false;
            }
        }

        if (Singleton<AccountManager>.Instance.account.IsNoAdmobAds())
        {
            return false;
        }

        admobShowCount++;
        if (admobShowCount % showByCount == 0)
        {
            if (interstitial != null && interstitial.IsLoaded())
            {
                interstitial.Show();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Asks the Android PackageManager through JNI for a launch intent. A null intent or any thrown
    /// exception counts as not installed.
    /// </summary>
    public bool IsAppInstalled(string bundleID)
    {
        AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject ca = up.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject packageManager = ca.Call<AndroidJavaObject>("getPackageManager");

        Debug.Log(" ********LaunchOtherApp ");

        AndroidJavaObject launchIntent = null;
        //if the app is installed, no errors. Else, doesn't get past next line
        try
        {
            launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", bundleID);
        }
        catch (Exception ex)
        {
            Debug.Log("exception" + ex.Message);
        }

        if (launchIntent == null)
            return false;
        else
            return true;
    }

    public void LinkReview()
    {
        // Opens the store page for this build's package through the market: scheme.
        Application.OpenURL("market://details?id=" + Singleton<GameManager>.Instance.buildInfo.packageName);
    }

    public void ShowTestWebPage()
    {
        // Needs a logged-in account, because playerId is read from AccountManager's account.
        Application.OpenURL(GetWebUrl() + "?" +
            "localCode=" + Singleton<Localization>.Instance.localCode + "&" + 
            "deviceId=" + SystemInfo.deviceUniqueIdentifier + "&" +
            "gameId=" + Singleton<AccountManager>.Instance.account.playerId);
    }

    /// <summary>
    /// 버그리포트 이메일
    /// </summary>
    public void SendEmailReport(string log = "")
    {
        // Subject and body are URL-escaped before being put into the mailto link. The body appends
        // account, device and build details, plus the given log, below a separator. It needs both
        // Player.main and a logged-in account.
        string mail = "support@gamestudio.example"; // 받는 사람 이메일 주소
        string subject = StringExtension.EscapeURL("[" + Localization.Format("무한원정대") + "]" + Localization.Format("건의/오류신고"));
        string body = StringExtension.EscapeURL(Localization.Format("건의/오류 내용을 적어주세요!") + 
            "\r\n\r\n\r\n\r\n-----------------------------------\r\n" +
            "NickName : " + Datas.Player.main.userName + "\r\n" +
            "ID : " + Singleton<AccountManager>.Instance.account.id + "\r\n" +
            "GameID : " + Singleton<AccountManager>.Instance.account.playerId + "\r\n" +
            "SocialID : " + Singleton<AccountManager>.Instance.account.socialId + "\r\n" +
            "DeviceID : " + SystemInfo.deviceUniqueIdentifier + "\r\n" +
            "GameVer : " + Singleton<GameManager>.Instance.buildInfo.versionName + "\r\n" +
            "Package : " + Singleton<GameManager>.Instance.buildInfo.packageName + "\r\n" +
            "Device : " + SystemInfo.deviceModel + "\r\n" +
            "OS : " + SystemInfo.operatingSystem + "\r\n" +
            "Log : " + log +
            "\r\n-----------------------------------\r\n\r\n\r\n"); // 본문 내용
        Application.OpenURL("mailto:" + mail + "?subject=" + subject + "&body=" + body);
    }

    /// <summary>
    /// 네트웍 에러팝업
    /// </summary>
    public void ShowNetworkPopup()
    {
        // The callback ignores which button was pressed.
        MFMsgBox.Show(Localization.Format("네트웍 오류가 발생하였습니다.\n네트웍 연결상태를 확인하신 후 다시 시도해 주세요."), "오류", (bool isOk) => { }, Localization.Format("닫기"));
    }

    /// <summary>
    /// 네트웍 에러 확인팝업
    /// </summary>
    public void ShowNetworkRetryPopup(Action action)
    {
        // The action runs on any button press, and a null action is allowed.
        MFMsgBox.Show(Localization.Format("네트웍 오류가 발생하였습니다.\n네트웍 연결상태를 확인하신 후 다시 시도해 주세요."), "오류", (bool isOk) =>
        {
            if (action != null)
            {
                action();
            }
        }, Localization.Format("재시도"));
    }

    /// <summary>
    /// 네트웍 에러 확인팝업
    /// </summary>
    public void ShowNetworkCheckAndRetryPopup(Action action)
    {
        MFMsgBox.Show(Localization.Format("네트웍 오류가 발생하였습니다.\n네트웍 연결상태를 확인하신 후 다시 시도해 주세요."), "오류", (bool isOk) =>
        {
            // When the callback gets false, the connection-test page opens, and the retry action
            // still runs afterwards.
            if (!isOk)
            {
                ShowTestWebPage();
            }

            if (action != null)
            {
                action();
            }
        }, Localization.Format("재시도"), Localization.Format("연결테스트"));
    }

    /// <summary>
    /// 네트웍 에러 리포트팝업
    /// </summary>
    public void ShowNetworkReportAndRetryPopup(string log, Action action)
    {
        MFMsgBox.Show(Localization.Format("네트웍 오류가 발생하였습니다.\n네트웍 연결상태를 확인하신 후 다시 시도해 주세요."), "오류", (bool isOk) =>
        {
            // When the callback gets false, an error-report e-mail is composed first; the retry
            // action runs in either case.
            if (!isOk)
            {
                Singleton<GameManager>.Instance.SendEmailReport(log);
            }

            if (action != null)
            {
                action();
            }
        }, Localization.Format("재시도"), Localization.Format("오류신고"));
    }

    // Update is called once per frame
    void Update()
    {
        // 把 back 键（对应 PC 的 Escape 键）用于返回，而不是直接退出
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Treats the last element of the returned array as the popup that handles the back
            // key. If that object has no IPressedBackKey component, the key press does nothing.
            GameObject[] popupStacks = GameObject.FindGameObjectsWithTag("PopupStack");
            if (popupStacks.Length > 0)
            {
                IPressedBackKey backKeyHandler = popupStacks[popupStacks.Length - 1].GetComponent<IPressedBackKey>();
                if (backKeyHandler != null)
                {
                    backKeyHandler.OnPressedBackKey();
                }
            }
            else
            {

                // The English text is used when the localization table lacks this key.
                MFMsgBox.ShowOkCancel(Localization.Get("게임을 종료하시겠습니까?", "Do you want to quit the game?") + "\n", string.Empty, (bool isOk) =>
                {
                    if (isOk)
                    {
                        Singleton<GameManager>.Instance.QuitApplication();
                    }
                });
            }
        }
    }
}
