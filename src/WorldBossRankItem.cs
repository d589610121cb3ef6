/*
 * Fills one pooled row of the world boss ranking with rank number, name, points, entry count and
 * kill rate. It highlights a recent kill rate and the local player's own row.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorldBossRankItem : MonoBehaviour
{
	public Image backgroundImage;
	public Text rankText;
	public Text nameText;
	public Text killRateText;
	public Text challengeText;
	public Text pointText;
	public System.Action TouchedAction;

	public static WorldBossRankItem Create (Transform parent, Datas.WorldBossRank rank, int index)
	{
		// Pooled objects can carry styling from an earlier use, so every branch below sets both
		// the colour and the font size again.
		var obj = PoolingSystem.Instance.InstantiateAPS ("WorldBossRankItem", false);
		var item = obj.GetComponent<WorldBossRankItem> ();

		item.rankText.text = index.ToString ();
		item.nameText.text = rank.userName;
		item.pointText.text = string.Format ("{0}P", rank.point);
		item.challengeText.text = rank.battle + Localization.Format ("입장");

		item.killRateText.text = rank.killRate + Localization.Format ("처치");

		// Highlights rows saved within the last 60 minutes of server time; for example, a save 59
		// minutes ago is highlighted and one 61 minutes ago is not.
		if ( rank.killRate >= new decimal (0) && rank.saveTime > MFHttpManager.ServerNow.AddMinutes (-60))
		{
			item.killRateText.color = new Color32 (246, 155, 18, 255);
			item.killRateText.fontSize = 25;
		}
		else
		{
			item.killRateText.color = item.pointText.color;
			item.killRateText.fontSize = 22;
		}

		// The local player's row gets a distinct background colour.
		if ( rank.playerId == Singleton<AccountManager>.Instance.account.playerId )
		{
			item.backgroundImage.color = new Color32 (0, 234, 255, 255);
		}
		else
		{
			item.backgroundImage.color = Color.white;
		}

		obj.transform.SetParent (parent, false);
		obj.SetActive (true);

		return item;
	}
}
