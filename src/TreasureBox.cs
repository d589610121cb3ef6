/*
 * Spawns a pooled treasure chest holding one or more treasures and, once opened, drops them onto
 * the battlefield one after another. Create resets every field because pooled objects are reused.
 * A touch, or the auto-open timer, goes through OnTouched, which may refuse, ask for a rewarded ad
 * first, or call Open directly. Open only sets the animator flag. Drops begin in
 * OpenAnimationEvent, whose StartOpen runs the callback, spills each treasure, marks
 * isOpenCompleted and returns the chest to the pool a second later.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Datas;

public class TreasureBox : MonoBehaviour, ITouched
{
	List<Treasure> treasures;
	/// <summary>
	/// isOpen is set by Open rather than by the touch, and it makes Open and OnTouched no-ops once
	/// set.
	/// </summary>
	bool isAds, isBoss, isOpen;
	System.Action OpenBoxAction;
	public bool isOpenCompleted;

	public SpriteRenderer boxSpriteRenderer;
	public ParticleSystemRenderer myParticleSystemRenderer;
	public Animator animator;
	public Sprite normalBoxSprite, bossBoxSprite;
	
	public static TreasureBox Create(List<Treasure> treasures, Vector2 position, bool isBoss, bool isAds, float autoOpenDelay = 0f, System.Action OpenBoxAction = null)
	{
		GameObject go = PoolingSystem.Instance.InstantiateAPS("TreasureBox");
		TreasureBox myTreasureBox = go.GetComponent<TreasureBox>();
		go.transform.SetParent(SceneSingleton<BattleField>.Instance.effectTransform, false);
		myTreasureBox.treasures = treasures;
		myTreasureBox.isAds = isAds;
		myTreasureBox.isBoss = isBoss;
		myTreasureBox.isOpen = false;
		myTreasureBox.isOpenCompleted = false;
		myTreasureBox.OpenBoxAction = OpenBoxAction;
		go.transform.position = position;
		go.SetActive(true);
		myTreasureBox.animator.SetBool("Open", false);

		if(isBoss)
			myTreasureBox.boxSpriteRenderer.sprite = myTreasureBox.bossBoxSprite;
		else
			myTreasureBox.boxSpriteRenderer.sprite = myTreasureBox.normalBoxSprite;

		int sortingOrder = SceneSingleton<BattleField>.Instance.GetSortingOrder(position.y);
		// Particles draw one layer above the box sprite, at a depth taken from the spawn y.
		myTreasureBox.myParticleSystemRenderer.sortingOrder = sortingOrder + 1;
		myTreasureBox.boxSpriteRenderer.sortingOrder = sortingOrder;		

		// Auto-open calls OnTouched, so the bag check and the ad prompt still apply.
		if(autoOpenDelay > 0f)
			myTreasureBox.StartCoroutine(myTreasureBox.AutoOpenBoxDelay(autoOpenDelay));
		
		return myTreasureBox;
	}

	public static TreasureBox Create(Treasure treasure, Vector2 position, bool isBoss, bool isAds, float autoOpenDelay = 0f, System.Action OpenBoxAction = null)
	{
		return Create(new List<Treasure>
		{
			treasure
		}, position, isBoss, isAds, autoOpenDelay, OpenBoxAction);
	}

	void Awake()
	{
	
	}

	IEnumerator AutoOpenBoxDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		OnTouched();
	}

	public void EndDropEvent()
	{
		if(isBoss == true)
		{
			SceneSingleton<ResourceManager>.Instance.PlayUISound("DropBox", 1f);
		}
	}

	public bool CanOpen()
	{
		// Refusal needs all three: IsEquipSpace(1) false, a StageBoss stage, and topClearStage not
		// above this level; only then does any EquipDice block opening.
		if(Datas.Player.main.IsEquipSpace(1) == false &&
			SceneSingleton<BattleField>.Instance.stageInfo.stageType == Stage.StageType.StageBoss &&
			Datas.Player.main.topClearStage <= SceneSingleton<BattleField>.Instance.stageInfo.level)
		{
			if(treasures.Exists(x => x is EquipDice))
			{
				return false;
			}
		}

		return true;
	}

	public bool OnTouched()
	{
		if(isOpen)
		{
			return false;
		}

		if(CanOpen() == false)
		{
			SceneSingleton<TopPanel>.Instance.AddNotificationText(Localization.Format("장비가방이 가득 찼습니다. 필요없는 장비를 분해해주세요"));
			return false;
		}

		// Only boxes that are neither boss nor ad trigger the bot check; every non-boss box logs
		// the touch.
		if(isBoss == false)
		{
			Singleton<GameManager>.Instance.LogEvent("Game", "TouchFreeBox");

			if(isAds == false)
			{
				BotBlockPanel.CheckAndShow();
			}
		}

		if(isAds)
		{
			GameManager.TimePause();

			// Ad boxes need a non-empty treasures list, since the prompt names treasures[0]. Time
			// resumes after either answer, and only the second ShowUnityAds callback opens the
			// box.
			MFMsgBox.ShowOkCancel(Localization.Format("동영상 광고를 시청하면\n{0}를 얻을 수 있습니다.\n시청하시겠습니까?", treasures[0].GetColorTitle()), string.Empty, delegate(bool isOk) 
			{
				if (isOk)
				{	
					Singleton<GameManager>.Instance.ShowUnityAds(
						delegate{}, delegate{
							UpgradeBase upgradeBase = UpgradeBase.GetBase("StoreFreeDiamond");
							upgradeBase.StartLevelUpProgress(true);
							Open();
						});
				}

				GameManager.TimeResume();
			});
		}
		else
		{
			Open();
		}

		// Also true when only the ad prompt was shown and nothing has opened yet.
		return true;
	}

	public void Open()
	{
		if(isOpen == false)
		{
			isOpen = true;
			animator.SetBool("Open", true);
		}
	}

	public void OpenAnimationEvent()
	{
		SceneSingleton<ResourceManager>.Instance.PlayUISound("OpenBox", 1f);
		StartCoroutine(StartOpen());
	}

	IEnumerator StartOpen()
	{
		if(OpenBoxAction != null)
		{
			OpenBoxAction();
			// Cleared after running, so the action fires at most once per Create.
			OpenBoxAction = null;
		}

		foreach(var treasure in treasures)
		{
			// Gold always splits into 15 pieces. Other jewels split into count pieces up to 5;
			// above that, count/3 clamped to 5..8 (9 gives 5, 18 gives 6, 30 gives 8). Non-jewels
			// stay whole.
			int divCount = 1;

			if(treasure is Jewel)
			{
				if(((Jewel)treasure).type == Jewel.Type.Gold)
				{
					divCount = 15;
				}
				else if(treasure.count <= 5)
				{
					divCount = (int)treasure.count;
				}
				else
				{
					divCount = (int)(treasure.count / 3);				

					if(divCount < 5)
						divCount = 5;

					if(divCount > 8)
						divCount = 8;
				}
			}

			SceneSingleton<BattleField>.Instance.DropTreasure(treasure, divCount, transform.position, transform.position.y, true);			
			yield return new WaitForSeconds(0.12f);
		}

		// Set before the final 1 s wait, so completion is visible while the chest is still shown.
		isOpenCompleted = true;
		yield return new WaitForSeconds(1f);
		gameObject.DestroyAPS();
	}
}
