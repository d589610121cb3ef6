/*
 * Base for sprites bound to a Unit, created either by instantiating a Resources prefab or by
 * taking a pooled item. Both paths initialise the sprite and bind the unit through SetActive.
 * SetDeactive later undoes creation the matching way, by pool return or by Destroy.
 */
using UnityEngine;
using UnityEngine.UI;
using Datas;

public class UnitSprite : MonoBehaviour
{
	protected Unit unit;
	protected bool isPooled;
	public bool isInit;

	protected virtual void Awake()
	{
		if(isInit == false)
		{
			InitObjects();
		}
	}

	/// <summary>
	/// Overrides must call base so isInit is set; otherwise Awake and InstantiateSprite run
	/// initialisation again.
	/// </summary>
	protected virtual void InitObjects()
	{
		isInit = true;
	}

	public static T InstantiateSprite<T>(string path, Unit unit) where T : UnitSprite
	{
		GameObject obj = Instantiate(Resources.Load<GameObject>(path));
		T sprite = obj.GetComponent<T>();
		sprite.isPooled = false;

		if(sprite.isInit == false)
		{
			sprite.InitObjects();
		}

		sprite.SetActive(unit);
		return sprite;
	}

	public static T PooledSprite<T>(string itemType, Unit unit) where T : UnitSprite
	{
		var go = PoolingSystem.Instance.GetPooledItem(itemType);
		T sprite = go.GetComponent<T>();
		sprite.isPooled = true;
		// Pooled items are reinitialised on every reuse, whatever isInit holds.
		sprite.InitObjects();
		sprite.SetActive(unit);
		return sprite;
	}

	public virtual void SetActive(Unit unit)
	{
		this.unit = unit;
		gameObject.SetActive(true);
		UpdateGameObject();
	}

	public virtual void SetDeactive()
	{
		if(isPooled)
		{
			gameObject.DestroyAPS();
			gameObject.transform.SetParent(PoolingSystem.Instance.transform);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	public virtual void UpdateGameObject()
	{

	}

	public virtual Vector2 GetWorldSize()
	{
		return Vector2.one;
	}

	public virtual Vector2 GetLocalSize()
	{
		var worldSize = GetWorldSize();
		// Converts world size to local size by dividing by lossyScale: a world size of (2, 1) at
		// scale 0.5 gives (4, 2).
		return new Vector2(worldSize.x / transform.lossyScale.x, worldSize.y / transform.lossyScale.y);
	}

	public virtual void OnMouseDownEvent(Vector3 mousePoint)
	{
	}
}
