using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Datas;

/// <summary>
/// 게임서버 통신 매니저
/// </summary>
public class MFHttpManager : Singleton<MFHttpManager>
{
    /// <summary>
    /// 캐시정책
    /// </summary>
    public enum CachePolicy
    {
        None,
    }

    /// <summary>
    /// 서버시간 - 기기시간
    /// </summary>
    static TimeSpan serverTimeOffset = TimeSpan.Zero;

    /// <summary>
    /// 서버시간을 받은적이 있는지
    /// </summary>
    public static bool isTrustServerNow;

    /// <summary>
    /// 서버기준 현재시간 (UTC)
    /// </summary>
    public static DateTime ServerNow
    {
        get
        {
            return DateTime.UtcNow + serverTimeOffset;
        }
        set
        {
            serverTimeOffset = value - DateTime.UtcNow;
        }
    }

    /// <summary>
    /// 서버요청 (POST)
    /// </summary>
    /// <param name="isRetry">네트웍 오류시 재시도 팝업을 띄우고 같은 요청을 다시 보낸다</param>
    public void Request(string url, Dictionary<string, object> data, Action<NetworkData> callback, bool isRetry = false, CachePolicy cachePolicy = CachePolicy.None)
    {
        StartCoroutine(RequestProcess(url, data, callback, isRetry));
    }

    /// <summary>
    /// 진행중인 요청 모두 취소
    /// </summary>
    public void CancelAll()
    {
        StopAllCoroutines();
    }

    IEnumerator RequestProcess(string url, Dictionary<string, object> data, Action<NetworkData> callback, bool isRetry)
    {
        WWWForm form = new WWWForm();
        foreach (var pair in data)
        {
            form.AddField(pair.Key, ToText(pair.Value));
        }
        form.AddField("deviceId", SystemInfo.deviceUniqueIdentifier);
        // 요청에 playerId가 있으면 그것을 보낸다 (다른 유저 조회)
        if (Singleton<AccountManager>.Instance.isLogin && !data.ContainsKey("playerId"))
        {
            form.AddField("playerId", ToText(Singleton<AccountManager>.Instance.account.playerId));
        }

        WWW www = new WWW(url, form);
        yield return www;

        NetworkData networkData = null;
        if (string.IsNullOrEmpty(www.error))
        {
            try
            {
                var reply = DataManager.ConvertJsonToData<Dictionary<string, object>>(www.text);
                networkData = new NetworkData();
                networkData.errorCode = (NetworkData.ErrorCode)Convert.ToInt32(reply["errorCode"]);
                networkData.items = (Dictionary<string, object>)reply["items"];
                ServerNow = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(reply["serverTime"])).UtcDateTime;
                isTrustServerNow = true;
            }
            catch (Exception e)
            {
                GameManager.DebugLog("Response Error " + url + " : " + e);
                networkData = null;
            }
        }
        else
        {
            GameManager.DebugLog("Network Error " + url + " : " + www.error);
        }

        if (networkData == null)
        {
            if (isRetry)
            {
                Singleton<GameManager>.Instance.ShowNetworkRetryPopup(() =>
                {
                    Request(url, data, callback, isRetry);
                });
                yield break;
            }

            networkData = new NetworkData();
            networkData.errorCode = NetworkData.ErrorCode.NetworkErrorPurchaseError;
        }

        if (callback != null)
        {
            callback(networkData);
        }
    }

    /// <summary>
    /// 전송할 문자열 (암호화 타입은 원래 값, enum은 이름)
    /// </summary>
    static string ToText(object value)
    {
        if (value == null)
        {
            return string.Empty;
        }

        Type simpleType = new CustomConverter().GetSimpleType(value.GetType());
        if (simpleType != null)
        {
            MethodInfo toSimple = value.GetType().GetMethods().First(m => (m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.ReturnType == simpleType);
            value = toSimple.Invoke(null, new object[] { value });
        }

        if (value is bool)
        {
            return (bool)value ? "true" : "false";
        }
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
