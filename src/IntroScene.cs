/*
 * Picks the title art for the device language, then logs in, either automatically on the default
 * server or from a debug panel in debug builds, while a progress bar tracks the login. On login
 * success it either goes straight on, loads saved data, or starts a new game and saves it to the
 * server first. It then loads MainScene asynchronously, holding activation until loading reaches
 * 0.9 and a fade-out finishes. UpdateProgress draws the bar for both the login and the scene load.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Datas;
using UnityEngine.UI;

public class IntroScene : SceneSingleton<IntroScene>
{
    public FadeInOutPanel fadeInOutPanel;

    public GameObject debugPanel;
    public InputField serverInputField;
    public InputField languageInputField;
    public InputField copyPlayerInputField;

    public Image titleImage;
    public Sprite koreaTitle;
    public Sprite englishTitle;
    public Sprite japanTitle;
    public Sprite chineseTitle;

    public RectTransform loadingBarParent;
    public RectTransform loadingBar;
    public Text loadingText;
    public Text infoText;

    private void Awake()
    {
        Singleton<GameManager>.PrepareInstance();
        GameManager.TimeResumeImmediately();

        this.debugPanel.gameObject.SetActive(false);
        this.loadingBarParent.gameObject.SetActive(false);
        this.infoText.text = string.Empty;
        PrefabSingleton<LoadingPanel>.Instance.EndImmediately();
        
        // Korean, Japanese and all three Chinese variants get their own title; any other language
        // shows the English one.
        if (Singleton<Localization>.Instance.systemLanguage == SystemLanguage.Korean)
        {
            this.titleImage.sprite = this.koreaTitle;
        }
        else if (Singleton<Localization>.Instance.systemLanguage == SystemLanguage.Japanese)
        {
            this.titleImage.sprite = this.japanTitle;
        }
        else if (Singleton<Localization>.Instance.systemLanguage == SystemLanguage.Chinese ||
            Singleton<Localization>.Instance.systemLanguage == SystemLanguage.ChineseSimplified ||
            Singleton<Localization>.Instance.systemLanguage == SystemLanguage.ChineseTraditional)
        {
            this.titleImage.sprite = this.chineseTitle;
        }
        else
        {
            this.titleImage.sprite = this.englishTitle;
        }
    }

    private void Start()
    {
        // Subscribed before login begins so the success event is not missed; the handler
        // unsubscribes itself.
        AccountManager.LoginSuccessEvent += LoginSuccessEvent;

        // Debug builds wait for the debug panel's login button instead of logging in
        // automatically.
        if (GameManager.isDebug)
        {
            this.debugPanel.gameObject.SetActive(true);
		}
        else
        {
			StartCoroutine(StartLogin("Google1"));	// 구글 대표 서버
        }
    }

    private IEnumerator StartLogin(string server)
    {
        // Forces a garbage collection, then waits three seconds before showing the bar and
        // starting login.
        GC.Collect();
        yield return new WaitForSeconds(3);
        this.loadingBarParent.gameObject.SetActive(true);
        // Whatever the copy-player field holds is passed as playerId; only the debug panel shows
        // that field.
        Singleton<AccountManager>.Instance.customLoginParameters["playerId"] = this.copyPlayerInputField.text;
        Singleton<AccountManager>.Instance.BeginLogin(server, UpdateProgress);
    }

    private void UpdateProgress(float progress, string text, string info)
    {
        // At 0 percent the text is shown alone; otherwise the percent is appended, so progress 0.5
        // with "Login" gives "Login 50%".
        int percent = Mathf.RoundToInt(progress * 100f);
        if (percent > 0)
        {
            this.loadingText.text = string.Format("{0} {1}%", text, percent);
        }
        else
        {
            this.loadingText.text = text;
        }
        this.infoText.text = info;
        // The bar keeps a 30-unit minimum width and fills the rest of the parent's width by
        // progress: a 630-wide parent at 0.5 gives 30 + 600 * 0.5 = 330.
        this.loadingBar.sizeDelta = new Vector2(30 + (this.loadingBarParent.sizeDelta.x - 30f) * progress, this.loadingBar.sizeDelta.y);
    }

    private void LoginSuccessEvent(Account account)
    {
        // Unsubscribes first so a later login success does not run this again.
        AccountManager.LoginSuccessEvent -= this.LoginSuccessEvent;

        // When the login times match, the data already in memory is the server's, so loading is
        // skipped.
        if (Singleton<DataManager>.Instance.player.lastLoginTime == Singleton<AccountManager>.Instance.account.lastLoginTime)
        {
            // 서버에서 가져온 데이터와 동일하다면 그냥 넘어간다.
            StartCoroutine(AsynchronousLoad("MainScene"));
        }
        else
        {
            bool newGame;
            // A failed load falls back to a new game, which is then handled as new.
            if (Singleton<DataManager>.Instance.Load(out newGame) == false)
            {
                Singleton<DataManager>.Instance.NewGame();
                newGame = true;
            }

            if (newGame == true)
            {
                // A new game is saved to the server first, and the main scene loads only from the
                // save callback.
                Singleton<DataManager>.Instance.SaveWithServer(true, () =>
                {
                    StartCoroutine(AsynchronousLoad("MainScene"));
                });
            }
            else
            {
                StartCoroutine(AsynchronousLoad("MainScene"));
            }
        }
    }

    private IEnumerator AsynchronousLoad(string scene)
    {
        yield return null;

        var previousPercent = -1;
        AsyncOperation ao = SceneManager.LoadSceneAsync(scene);
        ao.allowSceneActivation = false;
        while (!ao.isDone)
        {
            // With activation held, load progress stops at 0.9, so it is rescaled: 0.45 shows as
            // 50 percent and 0.9 as 100.
            var progress = Mathf.Clamp01(ao.progress / 0.9f);
            var percent = Mathf.RoundToInt(progress * 100f);
            // The bar and text are redrawn only when the rounded percent changes.
            if (previousPercent != percent)
            {
                previousPercent = percent;
                this.UpdateProgress(progress, Localization.Format("{0} 로딩중...", "GAME"), string.Empty);
            }

            // At 0.9 the fade-out starts and the scene is released from its callback; break ends
            // the loop so the fade starts only once.
            if (ao.progress == 0.9f)
            {
                this.fadeInOutPanel.FadeOut(() =>
                {
                    ao.allowSceneActivation = true;
                });
                break;
            }
            yield return null;
        }
    }

    public void TouchedServerButton(string serverName)
    {
        this.serverInputField.text = serverName;
    }
    public void TouchedLoginButton()
    {
        // An empty server field falls back to the same default server used by automatic login.
        if (this.serverInputField.text == string.Empty)
        {
            this.serverInputField.text = "Google1";
        }
        StartCoroutine(StartLogin(this.serverInputField.text));
    }

    public void TouchedLanguageButton(string languageName)
    {
        this.languageInputField.text = languageName;
        // Parsing ignores case, so "korean" selects Korean; a name that is not a SystemLanguage
        // member makes Enum.Parse throw.
        SystemLanguage systemLanguage = (SystemLanguage)Enum.Parse(typeof (SystemLanguage), languageName, true);
        Singleton<Localization>.Instance.InitLanguage(systemLanguage);
    }
}
