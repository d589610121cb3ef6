/*
 * Drives the settings panel. Awake chooses which locale-dependent buttons are visible, wires the
 * click handlers and writes the version and player ID into the info text. The sound and music
 * toggles flip flags stored in ObscuredPrefs. UpdateButtons is the one place that reads those
 * flags back, swaps the on/off icons and passes the mute state to ResourceManager. It also enables
 * or dims the localization button from the LocalizationSpt upgrade level, and it runs in Awake, on
 * every OnEnable and after each toggle. Show resets the special-thanks overlay, and Update closes
 * that overlay on the next mouse press.
 */
using UnityEngine;
using Datas;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using MEC;

public class SettingsPanel : SingleInstanceUI<SettingsPanel>
{
    public Text infoText;
    public Button soundButton;
    public Button musicButton;
    public Button achievementButton;
    public Button leaderBoardButton;
    public Button cafeButton;
    public Button facebookButton;
    public Button localizationButton;
    public Button reportButton;
    public Button saveButton;
    public Button reviewButton;
    public Button equipBookButton;
    public Button restoreButton;
    public Button recommenderButton;   
    public Button resetButton;
    public Button specialThanksButton;
    public Text recommenderText;
    public GameObject specialThanksPanel;

    public override void Show(Transform parent)
    {
        base.Show(parent);
        // Closing the special-thanks overlay here means reopening the panel never starts with it
        // still showing from an earlier visit.
        specialThanksPanel.SetActive( false);

        SceneSingleton<ResourceManager>.Instance.PlayUISound("OpenPanel");
    }

    public override void Hide()
    {
        base.Hide();
    }

    public void Awake()
    {
        // Locale "ko" gets the community-cafe link and every other locale gets the social page
        // link, so exactly one of the two buttons is visible.
        if (Singleton<Localization>.Instance.localCode != "ko")
        {
            cafeButton.gameObject.SetActive(false);
            facebookButton.gameObject.SetActive(true);
        }
        else
        {
            cafeButton.gameObject.SetActive(true);
            facebookButton.gameObject.SetActive(false);
        }

        // The localization button is offered only outside ko, zh* and pt* locales (the last two
        // matched by their first two letters), and only once topClearStage reaches 500. For
        // example, locale "en" at stage 499 keeps it hidden, and at stage 500 it is shown.
        if (Singleton<Localization>.Instance.localCode != "ko" && Singleton<Localization>.Instance.localCode.Substring(0, 2) != "zh" && Singleton<Localization>.Instance.localCode.Substring(0, 2) != "pt")
        {
            if (Player.main.topClearStage >= 500)
            {
                localizationButton.gameObject.SetActive(true);
            }
            else
            {
                localizationButton.gameObject.SetActive(false);
            }
        }
        else
        {
            localizationButton.gameObject.SetActive(false);
        }

        facebookButton.onClick.AddListener(delegate()
        {
            Application.OpenURL("https://www.facebook.com/examplegame/");
            Singleton<GameManager>.Instance.LogEvent("Setting", "Facebook");
        }
        );

        cafeButton.onClick.AddListener(delegate ()
        {
            Application.OpenURL("http://cafe.naver.com/examplegame");
            Singleton<GameManager>.Instance.LogEvent("Setting", "Cafe");
        }
        );

        localizationButton.onClick.AddListener(delegate()
        {
            // Levels the LocalizationSpt upgrade before opening its panel. The UpdateButtons call
            // after it re-reads that upgrade, so the button's enabled state and Dim overlay follow
            // the new level.
            Datas.UpgradeBase.GetBase("LocalizationSpt").LevelUp(-1, true);
            LocalizationSptPanel.Show();
            UpdateButtons();

            Singleton<GameManager>.Instance.LogEvent("Setting", "LocalizationSpt");
        }
        );

        specialThanksButton.onClick.AddListener(delegate ()
        {            

            specialThanksPanel.SetActive(true);

            Singleton<GameManager>.Instance.LogEvent("Setting", "SpecialThanks");
        }
        );

        soundButton.onClick.AddListener(delegate()
        {
            // Toggles by reading the stored flag (default false, meaning sound is on) and writing
            // its inverse. Save persists it at once, and UpdateButtons then applies it to
            // ResourceManager, since nothing in this handler mutes audio directly.
            bool muteSound = ObscuredPrefs.GetBool("MuteSound", false);

            ObscuredPrefs.SetBool("MuteSound", !muteSound);
            ObscuredPrefs.Save();
            
            UpdateButtons();

            Singleton<GameManager>.Instance.LogEvent("Setting", "Sound");
        }
        );

        musicButton.onClick.AddListener(delegate()
        {
            bool muteMusic = ObscuredPrefs.GetBool("MuteMusic", false);

            ObscuredPrefs.SetBool("MuteMusic", !muteMusic);
            ObscuredPrefs.Save();
            
            UpdateButtons();

            Singleton<GameManager>.Instance.LogEvent("Setting", "Music");
        }
        );

        achievementButton.onClick.AddListener(delegate()
        {
            // Achievements need an active social login. Without one, a localized message naming
            // the social platform type is shown and no event is logged.
            if (Singleton<AccountManager>.Instance.IsSocialLogin())
            {
                Social.ShowAchievementsUI();

                Singleton<GameManager>.Instance.LogEvent("Setting", "Achievement");
            }
            else
            {
                MFMsgBox.Show(Localization.Format("{0} 로그인이 필요한 기능입니다", AccountManager.SocialTypeName()));
            }         
        }
        );

        leaderBoardButton.onClick.AddListener(delegate()
        {
            if (Singleton<AccountManager>.Instance.IsSocialLogin())
            {
                Social.ShowLeaderboardUI();

                Singleton<GameManager>.Instance.LogEvent("Setting", "LeaderBoard");
            }
            else
            {
                MFMsgBox.Show(Localization.Format("{0} 로그인이 필요한 기능입니다", AccountManager.SocialTypeName()));
            }
        }
        );

        reportButton.onClick.AddListener(delegate()
        {
            Singleton<GameManager>.Instance.SendEmailReport(string.Empty);
            Singleton<GameManager>.Instance.LogEvent("Setting", "Report");
        }
        );

        saveButton.onClick.AddListener(delegate ()
        {
            // The loading overlay stays up until the second callback of SaveWithServerRetry runs;
            // that callback ends the overlay and reports that saving finished, while the first
            // callback does nothing.
            PrefabSingleton<LoadingPanel>.Instance.StartProcess();

            Singleton<DataManager>.Instance.SaveWithServerRetry(delegate()
            {
            },
            delegate()
            {
                PrefabSingleton<LoadingPanel>.Instance.EndProcess();
                MFMsgBox.Show(Localization.Format("저장이 완료되었습니다."));
            }
            );

            // The save event is logged as soon as the request starts, not when it completes.
            Singleton<GameManager>.Instance.LogEvent("Setting", "Save");
        }
        );

        reviewButton.onClick.AddListener(delegate ()
        {
            // The rating prompt's callback opens the review link only when the player confirms;
            // the log entry below is written either way.
            MFMsgBox.Show(Localization.Format("즐겁게 플레이하고 계신다면 게임을 평가해주세요!\n별점은 개발자에게 큰 힘이됩니다!"), string.Empty, (bool isOk) =>
            {
                if (isOk)
                {
                    Singleton<GameManager>.Instance.LinkReview();
                }
            }, Localization.Format("별점남기기"), Localization.Format("나중에"));

            Singleton<GameManager>.Instance.LogEvent("Setting", "Review");
       }
        );

        recommenderButton.onClick.AddListener(delegate()
        {
            // An isUserNameInput value above zero opens the recommender input. Zero or less shows
            // a message that the feature needs at least one PVP entry.
            if (Player.main.isUserNameInput > 0)
            {
                RecommenderInputPanel.Show();
            }
            else
            {
                MFMsgBox.Show(Localization.Format("PVP 1회 이상 입장 후 사용 가능한 기능입니다"));
            }
        }
        );

        // The reset handler captures this value both as the stage threshold and as the number
        // shown in the refusal message. For example, at topClearStage 99 the player sees the
        // message formatted with 100, and at 100 the confirmations open.
        var resetLimitStage = 100;
        resetButton.onClick.AddListener(delegate ()
        {
            if (Player.main.topClearStage >= resetLimitStage)
            {
                // Reset needs two successive OK answers: first to a warning that all data
                // including purchases is wiped, then to a final question. Cancelling either one
                // stops before ResetGame.
                MFMsgBox.ShowOkCancel(Localization.Format("구매정보를 포함한 모든 게임 데이터가 초기화됩니다. 초기화된 데이터는 복구가 불가능하오니 주의하세요."), string.Empty, delegate (bool isOK)
                {
                    if (isOK)
                    {
                        MFMsgBox.ShowOkCancel(Localization.Format("초기화 하시겠습니까?"), string.Empty, delegate (bool isOK2)
                        {
                            if (isOK2)
                            {
                                SceneSingleton<WorldManager>.Instance.ResetGame();
                                Singleton<GameManager>.Instance.LogEvent("Setting", "Reset");
                            }
                        }
                        );
                    }
                }
                );
            }
            else
            {
                MFMsgBox.Show(Localization.Format("{0}스테이지 완료 후 사용할 수 있습니다", resetLimitStage));
            }
        }
        );

        // Shows the build's version name and the account's player ID on two lines.
        infoText.text = "VER : " + Singleton<GameManager>.Instance.buildInfo.versionName + "\nID : " + Singleton<AccountManager>.Instance.account.playerId.ToString();
        
        UpdateButtons();
    }

    private void OnEnable()
    {
        // Refreshes on every activation, so the icons, the Dim overlay and the applied mute state
        // match the stored prefs even if they changed while the panel was hidden.
        UpdateButtons();
    }

    private void UpdateButtons()
    {
        var muteSound = ObscuredPrefs.GetBool("MuteSound", false);
        // Relies on direct children named Icon_On and Icon_Off, and exactly one of each pair is
        // shown; for example, MuteSound true shows Icon_Off.
        soundButton.transform.Find("Icon_On").gameObject.SetActive(!muteSound);
        soundButton.transform.Find("Icon_Off").gameObject.SetActive(muteSound);

        var muteMusic = ObscuredPrefs.GetBool("MuteMusic", false);
        musicButton.transform.Find("Icon_On").gameObject.SetActive(!muteMusic);
        musicButton.transform.Find("Icon_Off").gameObject.SetActive(muteMusic);

        var localizationSpt = Datas.UpgradeBase.GetBase("LocalizationSpt");

        // Turning off the Button component stops it from reacting to clicks, and the Dim child is
        // then shown as its visual cue. Level 0 leaves the button disabled, and any level of 1 or
        // more enables it.
        if (localizationSpt.currentDoubleLevel >= 1)
        {
            localizationButton.enabled = true;
        }
        else
        {
            localizationButton.enabled = false;
        }

        localizationButton.transform.Find("Dim").gameObject.SetActive(!localizationButton.enabled);

        // Applies the stored mute flags to playback, which is what makes the toggles take effect.
        SceneSingleton<ResourceManager>.Instance.MuteSound(muteSound);
        SceneSingleton<ResourceManager>.Instance.MuteMusic(muteMusic);
    }

    private void OpenFacebook(bool isApp)
    {
        if (isApp)
        {
            Application.OpenURL("fb://page/12341234");
        }
        else
        {
            Application.OpenURL("http://www.facebook.com/xxx");
        }
    }

    

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // Any left press closes the special-thanks overlay. The button that opens it fires on
            // release, after the frame of the press, so the overlay stays up until the next press.
            specialThanksPanel.SetActive(false);
        }
    }
}
