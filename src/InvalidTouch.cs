using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class InvalidTouch
{
    private string name;
    
    private Dictionary<string, int> invalidDatas = new Dictionary<string, int>();
    private long validCount;
    private long invalidCount;
    public InvalidTouch()
    {
    }

    public InvalidTouch(string name)
    {
        this.name = name;
    }

    public long GetTotalCount()
    {
        return validCount + invalidCount;
    }

    public void DetectValid()
    {
        validCount++;
    }

    public void DetectInvalid(Vector2 point)
    {
        point = Camera.main.ScreenToViewportPoint(point);
        Vector2 roundPos = new Vector2(Mathf.Round(point.x * 10f), Mathf.Round(point.y * 10f));
        string key = roundPos.ToString();
        int invalidValue;
        if (!invalidDatas.TryGetValue(key, out invalidValue))
        {
            invalidValue = 0;
        }
        invalidValue++;
        invalidDatas[key] = invalidValue;
        invalidCount++;
    }

    public float LogAndClear(int invalidLimitCount, float logLimit = 0.1f)
    {
        float value = 0;
        if (GetTotalCount() > 0 && invalidCount >= invalidLimitCount)
        {
            value = (float)invalidCount / (float)(invalidCount + validCount);
            if (value >= logLimit)
            {
                string playerId = Singleton<AccountManager>.Instance.account.playerId.ToString();
                var values = invalidDatas.ToList();
                values.Sort((pair1, pair2) => pair2.Value.CompareTo(pair1.Value));
                StringBuilder invalidList = new StringBuilder();
                invalidList.AppendFormat("{0}/{1}-\n", invalidCount, invalidCount + validCount);
                for (int i = 0; i < values.Count; i++)
                {
                    invalidList.AppendFormat("{0}:{1},", values[i].Key, values[i].Value);
                }
                Singleton<GameManager>.Instance.LogEvent(
                    name,
                    playerId,
                    invalidList.ToString(),
                    (long)Mathf.Round(value * 100));
                GameManager.DebugLog(name + ";" + playerId + ";" + (long)Mathf.Round(value * 100) + ";" + invalidList);
            }
        }
        validCount = 0;
        invalidCount = 0;
        invalidDatas.Clear();
        return value;
    }
}
