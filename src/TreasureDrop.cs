/*
 * Carries one dropped piece of treasure from spawn to the inventory. Create places a pooled piece
 * hidden and kinematic. After the delay, StartDelay plays a drop sound, styles the piece as
 * animated gold or as an icon with particles, and launches it with physics. Update bounces it on
 * groundY; after the last landing, GotoPocket waits a second and Update then flies it to its
 * TreasureBar spot, where OnGotoBag credits the player and returns it to the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine.UI;
using Datas;

public class TreasureDrop : MonoBehaviour, IDrop
{
	public List<Sprite> goldSprites;
	public SpriteRenderer spriteRenderer;
	Rigidbody2D myRigidbody2D;
	public ParticleSystem myParticleSystem;
	public ParticleSystemRenderer myParticleSystemRenderer;
	Treasure treasure;
	/// <summary>
	/// Landing line: whenever the piece falls below this y, Update snaps it back to it.
	/// </summary>
	float groundY;
	bool isDropEnd, isPlaySound;
	/// <summary>
	/// Three upward kicks are given; the fourth landing ends the physics.
	/// </summary>
	int bounceCount;
	/// <summary>
	/// Vector3.zero means not chosen yet; Update fills it on the first flying frame.
	/// </summary>
	Vector3 targetPosition;

	void Awake()
	{
		spriteRenderer = GetComponent<SpriteRenderer>();
		myRigidbody2D = GetComponent<Rigidbody2D>();
	}

	public static TreasureDrop Create(Treasure treasure, Vector3 position, float groundY, float delay, bool isPlaySound)
	{
		var go = PoolingSystem.Instance.InstantiateAPS("TreasureDrop", false);
		TreasureDrop myTreasureDrop = go.GetComponent<TreasureDrop>();
		go.transform.SetParent(SceneSingleton<BattleField>.Instance.dropTransform, false);
		myTreasureDrop.treasure = treasure;
		myTreasureDrop.groundY = groundY;

		// The piece draws one layer above its own particles, both ordered by groundY rather than
		// by spawn height.
		int sortingOrder = SceneSingleton<BattleField>.Instance.GetSortingOrder(groundY);
		myTreasureDrop.spriteRenderer.sortingOrder = sortingOrder + 1;
		myTreasureDrop.myParticleSystemRenderer.sortingOrder = sortingOrder;

		position.y += 0.1f;
		go.transform.position = position;
		// Kept kinematic and hidden until StartDelay, so nothing falls or shows during the delay.
		myTreasureDrop.myRigidbody2D.isKinematic = true;
		myTreasureDrop.spriteRenderer.enabled = false;
		myTreasureDrop.myParticleSystem.gameObject.SetActive(false);
		myTreasureDrop.isDropEnd = false;
		myTreasureDrop.isPlaySound = isPlaySound;
		myTreasureDrop.bounceCount = 0;

		go.SetActive(true);
		myTreasureDrop.StartCoroutine("StartDelay", delay);
		return myTreasureDrop;
	}

	IEnumerator StartDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		targetPosition = Vector3.zero;

		if(isPlaySound)
		{			
			if(treasure is Jewel)
			{
				Jewel jewel = (Jewel)treasure;
				if(jewel.type == Jewel.Type.WpnStone ||
					jewel.type == Jewel.Type.ArmStone ||
					jewel.type == Jewel.Type.AccStone ||
					jewel.type == Jewel.Type.SkyStone ||
					jewel.type == Jewel.Type.PetPiece)
				{
					SceneSingleton<ResourceManager>.Instance.PlayUISound("DropUpgradeStone", 1f);
				}
				else
				{
					// Other jewel types build the sound name from the enum, for example Gold plays
					// DropGold.
					var soundType = jewel.type.ToString();
					SceneSingleton<ResourceManager>.Instance.PlayUISound("Drop" + soundType, 1f);
				}
			}
			else if(treasure is Datas.Material)
			{
				SceneSingleton<ResourceManager>.Instance.PlayUISound("DropMaterial", 1f);
			}
		}

		// Gold gets a larger, lighter animated sprite with no particles or spin. Everything else
		// is a small spinning icon with coloured particles.
		if(treasure is Jewel && ((Jewel)treasure).type == Jewel.Type.Gold)
		{
			myRigidbody2D.mass = 1f;
			transform.localScale = new Vector2(0.8f, 0.8f);
			StartCoroutine(GoldAnimation());
		}
		else
		{
			if(treasure is Jewel)
			{
				spriteRenderer.sprite = treasure.GetIconSprite();
				myParticleSystem.startColor = treasure.GetColor();
			}
			else if(treasure is Datas.Material)
			{
				spriteRenderer.sprite = SceneSingleton<ResourceManager>.Instance.GetMaterialSprite(((Datas.Material)treasure).GetFullCode());
				myParticleSystem.startColor = SceneSingleton<ResourceManager>.Instance.gradeColors[(int)((Datas.Material)treasure).grade];
			}

			spriteRenderer.enabled = true;

			transform.localScale = new Vector2(0.3f, 0.3f);
			myRigidbody2D.mass = 1.1f;
			myRigidbody2D.AddTorque(UnityEngine.Random.Range(30f, 40f));
			myParticleSystem.gameObject.SetActive(true);
			// Restarting the simulation at time 0 clears particles left from an earlier pooled
			// use.
			myParticleSystem.Simulate(0, true, true);
			myParticleSystem.Play();
		}

		myRigidbody2D.isKinematic = false;
		// A random push of -30..30 sideways and 80..120 upward launches it once gravity applies.
		myRigidbody2D.AddForce(new Vector2(UnityEngine.Random.Range(-30f, 30f), UnityEngine.Random.Range(80f, 120f)));
	}

	IEnumerator GoldAnimation()
	{
		int goldIndex = 0;
		spriteRenderer.enabled = true;

		// Never exits and changes frame every 0.05 s; goldSprites must not be empty.
		while(true)
		{
			spriteRenderer.sprite = goldSprites[goldIndex];
			goldIndex++;
			if(goldIndex >= goldSprites.Count)
				goldIndex = 0;			
			yield return new WaitForSeconds(0.05f);
		}
	}

	IEnumerator GotoPocket()
	{
		yield return new WaitForSeconds(1f);
		isDropEnd = true;
	}

	public void OnGotoBag(bool isCheckFull)
	{
		if(treasure != null)
		{
			var droppedTreasure = treasure;
			// Treasure is cleared before crediting, so a second call adds nothing.
			treasure = null;
			
			if(droppedTreasure is Jewel)
			{
				Player.main.AddJewel(droppedTreasure.count, ((Jewel)droppedTreasure).type, ((Jewel)droppedTreasure).code, droppedTreasure.log, true);
			}
			else if(droppedTreasure is Datas.Material)
			{
				// Materials are always credited one at a time, whatever count holds.
				Player.main.AddMaterial(((Datas.Material)droppedTreasure).GetFullCode(), 1, droppedTreasure.log);
			}
		}

		gameObject.DestroyAPS();
	}

	void Update()
	{
		if(isDropEnd)
		{
			// Flies at 10 world units per second.
			float delta = Time.deltaTime * 10f;

			if(targetPosition == Vector3.zero)
			{
				if(treasure is Jewel)
				{
					targetPosition = SceneSingleton<TreasureBar>.Instance.GetTreasureIconWorldPosition(((Jewel)treasure).type);
				}
				else
				{
					targetPosition = SceneSingleton<TreasureBar>.Instance.GetCenterWorldPosition();
				}
			}

			transform.position = Vector3.MoveTowards(transform.position, targetPosition, delta);

			// MoveTowards lands exactly on the target, so this equality is reached.
			if(transform.position == targetPosition)
			{
				OnGotoBag(true);
			}
		}
		else
		{
			if(transform.position.y < groundY)
			{
				transform.position = new Vector2(transform.position.x, groundY);

				if(bounceCount < 3)
				{
					// The kick scales with impact speed: landing at velocity.y -2 adds an upward
					// force of 60.
					myRigidbody2D.AddForce(Vector2.up * myRigidbody2D.velocity.y * -30f);
					bounceCount++;
				}
				else
				{
					myRigidbody2D.isKinematic = true;
					StartCoroutine(GotoPocket());
				}
			}
		}
	}
}
