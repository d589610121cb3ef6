using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 오브젝트 풀링 (프리팹은 Resources "Prefabs/Pool/이름")
/// 씬마다 하나, 처음 사용할 때 만든다.
/// </summary>
public class PoolingSystem : MonoBehaviour
{
    static PoolingSystem instance;

    /// <summary>
    /// 인스턴스
    /// </summary>
    public static PoolingSystem Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("PoolingSystem").AddComponent<PoolingSystem>();
            }
            return instance;
        }
    }

    /// <summary>
    /// 리스트 아이템 풀
    /// </summary>
    public Stack<HeroListItem> heroListItems = new Stack<HeroListItem>();
    public Stack<EquipListItem> equipListItems = new Stack<EquipListItem>();

    /// <summary>
    /// 풀에서 나온 오브젝트의 이름
    /// </summary>
    Dictionary<GameObject, string> pooledItemTypes = new Dictionary<GameObject, string>(ReferenceEqualityComparer.Instance);

    /// <summary>
    /// 쉬고 있는 오브젝트
    /// </summary>
    Dictionary<string, List<GameObject>> idleItems = new Dictionary<string, List<GameObject>>();

    /// <summary>
    /// 풀에서 꺼내기 (없으면 새로 만듦)
    /// </summary>
    public GameObject InstantiateAPS(string itemType, bool isActive = false)
    {
        GameObject go = GetPooledItem(itemType);
        if (isActive)
        {
            go.SetActive(true);
        }
        return go;
    }

    /// <summary>
    /// 풀에서 꺼내기 (비활성 상태)
    /// </summary>
    public GameObject GetPooledItem(string itemType)
    {
        List<GameObject> idles = GetIdleItems(itemType);
        while (idles.Count > 0)
        {
            GameObject idle = idles[idles.Count - 1];
            idles.RemoveAt(idles.Count - 1);
            if (idle != null)
            {
                return idle;
            }
        }

        GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/Pool/" + itemType), transform);
        go.name = itemType;
        pooledItemTypes[go] = itemType;
        // 비활성화 중에 DestroyAPS 가 다시 불려도 풀에 넣지 않도록 잠시 쉬는 상태로 둔다.
        idles.Add(go);
        go.SetActive(false);
        idles.Remove(go);
        return go;
    }

    /// <summary>
    /// 풀로 돌려보내기 (removePooled 면 실제로 삭제)
    /// </summary>
    public void DestroyAPS(GameObject go, bool removePooled)
    {
        string itemType;
        if (pooledItemTypes.TryGetValue(go, out itemType) == false)
        {
            Destroy(go);
            return;
        }

        List<GameObject> idles = GetIdleItems(itemType);
        if (removePooled)
        {
            pooledItemTypes.Remove(go);
            idles.Remove(go);
            Destroy(go);
            return;
        }

        if (idles.Contains(go))
        {
            return;
        }
        idles.Add(go);
        go.SetActive(false);
    }

    List<GameObject> GetIdleItems(string itemType)
    {
        List<GameObject> idles;
        if (idleItems.TryGetValue(itemType, out idles) == false)
        {
            idles = new List<GameObject>();
            idleItems[itemType] = idles;
        }
        return idles;
    }
}

/// <summary>
/// 풀링 확장
/// </summary>
public static class PoolingSystemExtensions
{
    /// <summary>
    /// 풀로 돌려보내기 (removePooled 면 실제로 삭제)
    /// </summary>
    public static void DestroyAPS(this GameObject go, bool removePooled = false)
    {
        PoolingSystem.Instance.DestroyAPS(go, removePooled);
    }
}
