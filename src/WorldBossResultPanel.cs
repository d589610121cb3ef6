/*
 * Shows the result of a world boss: the jewel reward, the winner and the reward button. When the
 * winner has to be revealed, it fetches the rank list from the server and cycles through names
 * with delays weighted by kill rate. It stops on the winner with a white flash. The reward button
 * grants the jewel, plus the equipment when the local player is the winner. It then records the
 * claim and fires Player.UpdatedWorldBossEvent so list items refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using Datas;
using System.Collections;
using System.Collections.Generic;

public class WorldBossResultPanel : MonoBehaviour
{
	public Text jewelText;
	public Text winnerText;
	public Text winnerKillRateText;
	public Button rewardButton;
	public Text rewardButtonText;
	public Image whiteImage;

	WorldBossInfo worldBossInfo;
	/// <summary>
	/// Kept between Show calls, so a list fetched earlier lets a later Show skip the draw.
	/// </summary>
	List<WorldBossRank> worldBossRanks = new List<WorldBossRank> ();

	public void Show(WorldBossInfo worldBossInfo)
	{
		gameObject.SetActive (true);
		this.worldBossInfo = worldBossInfo;
		whiteImage.gameObject.SetActive (false);

		// && binds tighter than ||, so the result shows at once when the boss was not completed,
		// or when it was rewarded and the cached ranks already hold the winner.
		if ( ! worldBossInfo.isCompleted || worldBossInfo.IsRewarded () && worldBossRanks.Exists (x => x.playerId == worldBossInfo.winnerId))
		{
			UpdateUI (true);
		}
		else
		{
			UpdateUI (false);
			RequestRankList ();
		}

		SceneSingleton<ResourceManager>.Instance.PlayUISound ("OpenSubPanel");
	}

	void RequestRankList()
	{
		PrefabSingleton<LoadingPanel>.Instance.StartProcess ();

		// The response is handled in the callback, and EndProcess runs after both the success and
		// the failure branch.
		Singleton<MFHttpManager>.Instance.Request (GameManager.GetServerUrl () + "get_world_boss_ranks_simple.php", new Dictionary<string, object> ()
		{
			{ "infoId", worldBossInfo.id }
		},
			(networkData) =>
			{
				if ( networkData.errorCode == NetworkData.ErrorCode.Success )
				{
					// The cache is replaced, not appended to, before the draw starts.
					worldBossRanks.Clear ();
					var rankItems = (object[])networkData.items ["worldBossRanks"];
					foreach ( var item in rankItems )
					{
						worldBossRanks.Add ((WorldBossRank)item);
					}

					StartCoroutine (StartWinnerDice ());
				}
				else
				{
					MFMsgBox.Show (Localization.Format ("서버에 접속할 수 없습니다. 네트웍 연결을 확인해 주세요."));
				}

				PrefabSingleton<LoadingPanel>.Instance.EndProcess ();
			});
	}

	IEnumerator StartWinnerDice()
	{
		// Starts past the end, so the first step shows the last entry and the walk runs backwards,
		// wrapping to the end after index 0.
		int i = worldBossRanks.Count;
		bool isEndFirstLooping = false;
		float totalTime = 0;
		float skipDelaySum = 0;

		while (true)
		{
			--i;

			if ( i < 0 )
			{
				i = worldBossRanks.Count - 1;
				isEndFirstLooping = true;
			}

			var killRate = (float)worldBossRanks [i].killRate;
			// Higher kill rates hold longer; for example, a kill rate of 15 gives 0.5 seconds and
			// 45 gives 1.5, which is capped to 1 below.
			var delay = killRate / 30;

			totalTime += delay;
			skipDelaySum += delay;

			// Entries are only shown once accumulated delay passes 0.03; for example, two entries
			// of 0.02 each show only the second.
			if ( skipDelaySum > 0.03f )
			{
				skipDelaySum = 0;
				
				if ( delay > 1 )
				{
					delay = 1;
				}

				UpdateWinnerUI (worldBossRanks [i]);
				yield return new WaitForSeconds (delay);
			}

			// totalTime sums uncapped delays. The draw ends only after one full pass, more than 3
			// seconds of that sum, and landing on the winner.
			if ( isEndFirstLooping && totalTime > 3.0f && worldBossRanks [i].playerId == worldBossInfo.winnerId )
			{
				StartCoroutine (StartBrightAnimation ());
				UpdateUI (true);
				break;
			}
		}
	}

	IEnumerator StartBrightAnimation()
	{
		SceneSingleton<ResourceManager>.Instance.PlayUISound ("GradeUp");
		whiteImage.gameObject.SetActive (true);

		// 31 steps fade alpha from 1 to 0, 0.03 seconds apart, about 0.93 seconds in all.
		for (int i = 0; i <= 30; ++i)
		{
			float alpha = 1f - (i / 30f);
			whiteImage.color = new Color (1, 1, 1, alpha);
			yield return new WaitForSeconds (0.03f);
		}

		whiteImage.gameObject.SetActive (false);
	}

	public void UpdateWinnerUI(WorldBossRank rank)
	{
		winnerText.text = rank.userName;
		winnerKillRateText.text = string.Format ("{0} {1}", rank.killRate, Localization.Format ("처치"));
	}
		
	public void UpdateUI(bool containWinner)
	{
		var jewel = worldBossInfo.GetJewel ();
		jewelText.text = jewel.GetName () + "\n" + jewel.count;
		jewelText.color = jewel.GetColor ();

		if ( containWinner )
		{
			if ( ! worldBossInfo.isCompleted )
			{
				winnerText.text = Localization.Format ("섬멸실패");
				winnerKillRateText.text = string.Empty;
			}
			else
			{
				winnerText.color = new Color32 (219, 183, 35, 255);
				winnerKillRateText.color = winnerText.color;

				// Looks up the winner in the cached ranks, so this branch relies on those ranks
				// having been fetched.
				UpdateWinnerUI (worldBossRanks.Find (x => x.playerId == worldBossInfo.winnerId));
			}

			if ( worldBossInfo.IsNeedReward () )
			{
				rewardButton.interactable = true;
				rewardButtonText.text = Localization.Format ("보상받기");
			}
			else
			{
				rewardButton.interactable = false;
				rewardButtonText.text = Localization.Format ("닫힘");
			}
		}
		else
		{
			winnerText.text = "?";
			winnerKillRateText.text = string.Empty;
			winnerText.color = new Color32 (126, 126, 126, 255);
			winnerKillRateText.color = winnerText.color;

			rewardButtonText.text = Localization.Format ("추첨중");
			rewardButton.interactable = false;
		}
	}

	public void TouchedCloseButton()
	{
		gameObject.SetActive (false);
	}

	public void TouchedRewardButton()
	{
		if ( ! worldBossInfo.IsNeedReward () )
		{
			return;
		}

		// The equipment goes only to the winner, and a full bag returns before anything is
		// granted, including the jewel.
		if ( worldBossInfo.winnerId == worldBossInfo.worldBossRank.playerId )
		{
			if ( ! Player.main.IsEquipSpace (1) )
			{
				MFMsgBox.Show (Localization.Format ("장비가방이 가득 찼습니다. 필요없는 장비를 분해해주세요"));
				return;
			}

			var equipDice = worldBossInfo.GetEquipDice ();
			var equipBase = equipDice.GetEquipBase ();
			Player.main.AddEquip (new Equip (equipBase, 0, equipDice.stage, equipDice.log, false));
		}

		var jewel = worldBossInfo.GetJewel ();
		Player.main.AddJewel (jewel.count, jewel.type, jewel.code, jewel.log, true);
		// Recording the id and firing the event lets list items redraw with the claim applied.
		Player.main.worldBossRewardedKeys.Add (worldBossInfo.id);
		Player.UpdatedWorldBossEvent ();

		TouchedCloseButton ();
	}
}
