using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Datas;

/// <summary>
/// 계정 매니저 (로그인)
/// </summary>
public class AccountManager : Singleton<AccountManager>
{
    /// <summary>
    /// 로그인 성공 이벤트
    /// </summary>
    public static Action<Account> LoginSuccessEvent = (account) => { };

    /// <summary>
    /// 로그인한 계정
    /// </summary>
    public Account account;

    /// <summary>
    /// 로그인 여부
    /// </summary>
    public bool isLogin;

    /// <summary>
    /// 로그인할때 서버에 같이 보내는 값
    /// </summary>
    public Dictionary<string, object> customLoginParameters = new Dictionary<string, object>();

    /// <summary>
    /// 소셜 서비스 이름
    /// </summary>
    public static string SocialTypeName()
    {
        return "Google Play";
    }

    /// <summary>
    /// 소셜 로그인 여부
    /// </summary>
    public bool IsSocialLogin()
    {
        return Social.localUser.authenticated;
    }

    /// <summary>
    /// 로그인 시작
    /// </summary>
    /// <param name="progress">진행률, 진행내용, 정보</param>
    public void BeginLogin(string server, Action<float, string, string> progress)
    {
        StartCoroutine(LoginProcess(server, progress));
    }

    /// <summary>
    /// 로그아웃
    /// </summary>
    public void Logout()
    {
        StopAllCoroutines();
        isLogin = false;
    }

    IEnumerator LoginProcess(string server, Action<float, string, string> progress)
    {
        // 소셜 로그인, 실패하면 기기ID로 게스트 로그인
        progress(0f, "LOGIN", string.Empty);
        bool isDone = false;
        Social.localUser.Authenticate((bool success) =>
        {
            isDone = true;
        });
        yield return new WaitUntil(() => isDone);

        // 서버 로그인
        progress(0.2f, "LOGIN", string.Empty);
        var data = new Dictionary<string, object>();
        data["socialId"] = IsSocialLogin() ? Social.localUser.id : string.Empty;
        data["server"] = server;
        data["localCode"] = Singleton<Localization>.Instance.localCode;
        data["versionName"] = Singleton<GameManager>.Instance.buildInfo.versionName;
        data["versionCode"] = Singleton<GameManager>.Instance.buildInfo.versionCode;
        foreach (var pair in customLoginParameters)
        {
            data[pair.Key] = pair.Value;
        }

        NetworkData networkData = null;
        Singleton<MFHttpManager>.Instance.Request(GameManager.GetServerUrl() + "login.php", data, (result) =>
        {
            networkData = result;
        });
        yield return new WaitUntil(() => networkData != null);

        if ((int)networkData.errorCode != 0)
        {
            Singleton<GameManager>.Instance.ShowNetworkRetryPopup(() =>
            {
                BeginLogin(server, progress);
            });
            yield break;
        }

        // 계정 (JSON에서 빠지는 값은 따로 받는다)
        account = (Account)networkData.items["account"];
        account.playerId = Convert.ToInt64(networkData.items["playerId"]);
        account.saveData = (string)networkData.items["saveData"];
        account.oldLastLoginTime = (string)networkData.items["oldLastLoginTime"];

        // 번역
        Localization.SetLocalizations(Array.ConvertAll((object[])networkData.items["localizations"], (item) => (Dictionary<string, object>)item));

        // 게임 데이터
        progress(0.5f, "DATA", string.Empty);
        yield return null;
        Singleton<DataManager>.Instance.monsterBases.Clear();
        Singleton<DataManager>.Instance.tipBases.Clear();
        CreatureBase.SetBases(DataManager.LoadJson<CreatureBase[]>("CreatureBase"));
        EquipBase.SetBases(DataManager.LoadJson<EquipBase[]>("EquipBase"));
        SkillBase.SetBases(DataManager.LoadJson<SkillBase[]>("SkillBase"));
        UpgradeBase.SetBases(DataManager.LoadJson<UpgradeBase[]>("UpgradeBase"));
        NameBase.SetBases(DataManager.LoadJson<NameBase[]>("NameBase"));
        TipBase.SetBases(DataManager.LoadJson<TipBase[]>("TipBase"));

        progress(1f, "DATA", string.Empty);
        isLogin = true;
        LoginSuccessEvent(account);
    }
}
