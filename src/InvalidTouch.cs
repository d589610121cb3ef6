/*
 * Counts valid and invalid touches over a period and groups the invalid ones into a coarse grid of
 * screen cells. LogAndClear is called at the end of each period. It reports the invalid rate and
 * the busiest cells as an event when both the count and rate thresholds are met. It always resets
 * all counters afterwards, so each call covers only the touches since the previous call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class InvalidTouch
{
    private string name;
    
    /// <summary>
    /// Invalid touch counts per grid cell, keyed by the string form of the rounded cell
    /// coordinates.
    /// </summary>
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

    /// <summary>
    /// Converts the screen point to viewport space (0 to 1) and rounds each axis times 10, giving
    /// an 11 by 11 grid. For example, viewport (0.43, 0.87) lands in cell (4, 9).
    /// </summary>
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

    /// <summary>
    /// Logs only when there is at least one touch, invalidCount reaches invalidLimitCount and the
    /// rate reaches logLimit. For example, 3 invalid out of 20 with a limit of 2 gives 0.15 and is
    /// logged as 15 percent. Cells are listed from most to least frequent. The rate is returned
    /// even when nothing is logged, and it is 0 when the count thresholds fail.
    /// </summary>
    public float LogAndClear(int invalidLimitCount, float logLimit = 0.1f)
    {
        float invalidRate = 0;
        if (GetTotalCount() > 0 && invalidCount >= invalidLimitCount)
        {
            invalidRate = (float)invalidCount / (float)(invalidCount + validCount);
            if (invalidRate >= logLimit)
            {
                string playerId = Singleton<AccountManager>.Instance.account.playerId.ToString();
                var sortedDatas = invalidDatas.ToList();
                sortedDatas.Sort((pair1, pair2) => pair2.Value.CompareTo(pair1.Value));
                StringBuilder invalidList = new StringBuilder();
                invalidList.AppendFormat("{0}/{1}-\n", invalidCount, invalidCount + validCount);
                for (int i = 0; i < sortedDatas.Count; i++)
                {
                    invalidList.AppendFormat("{0}:{1},", sortedDatas[i].Key, sortedDatas[i].Value);
                }
                Singleton<GameManager>.Instance.LogEvent(
                    name,
                    playerId,
                    invalidList.ToString(),
                    (long)Mathf.Round(invalidRate * 100));
                GameManager.DebugLog(name + ";" + playerId + ";" + (long)Mathf.Round(invalidRate * 100) + ";" + invalidList);
            }
        }
        // Reset happens regardless of logging, so touches never carry over into the next period.
        validCount = 0;
        invalidCount = 0;
        invalidDatas.Clear();
        return invalidRate;
    }
}
