/*
 * Spawns a pooled boss gate at a y-based depth, optionally fires its open trigger, and forwards
 * touches to a callback. OpenEvent only plays the gate sound.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Datas;

public class WorldBossGate : MonoBehaviour, ITouched
{
	public SpriteRenderer gateSpriteRenderer;	

	System.Action TouchedAction;
	public Animator animator;
	
	public static WorldBossGate Create(Vector2 position, bool isOpenAnimation, System.Action TouchedAction = null)
	{
		GameObject go = PoolingSystem.Instance.InstantiateAPS("WorldBossGate");
		WorldBossGate worldBossGate = go.GetComponent<WorldBossGate>();
		go.transform.SetParent(SceneSingleton<BattleField>.Instance.effectTransform, false);
		go.transform.position = position;
		go.SetActive(true);

		int sortingOrder = SceneSingleton<BattleField>.Instance.GetSortingOrder(position.y);
		worldBossGate.gateSpriteRenderer.sortingOrder = sortingOrder;
		// Always overwritten, so a reused gate never keeps an earlier callback; null makes touches
		// do nothing.
		worldBossGate.TouchedAction = TouchedAction;

		if(isOpenAnimation)
			worldBossGate.animator.SetTrigger("Open");

		return worldBossGate;
	}

	void Awake()
	{
						
	}

	/// <summary>
	/// Returns true even when no callback is set.
	/// </summary>
	public bool OnTouched()
	{
		if(TouchedAction != null)
		{
			TouchedAction();
		}

		return true;
	}

	public void OpenEvent()
	{
		SceneSingleton<ResourceManager>.Instance.PlayUISound("GateOpen", 1f);
	}
}
