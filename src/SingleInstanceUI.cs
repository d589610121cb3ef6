using UnityEngine;

/// <summary>
/// 하나만 만들어서 다시 쓰는 UI (Prefabs/UI/타입이름)
/// </summary>
public class SingleInstanceUI<T> : MonoBehaviour where T : MonoBehaviour
{
    static T instance;

    /// <summary>
    /// 인스턴스 (처음 사용할 때 비활성 상태로 생성)
    /// </summary>
    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject prefab = Resources.Load<GameObject>("Prefabs/UI/" + typeof(T).Name);
                // Show 에서 부모가 정해진 뒤에 Awake/OnEnable 이 불리도록 비활성으로 복제
                bool prefabActive = prefab.activeSelf;
                prefab.SetActive(false);
                GameObject go = Instantiate(prefab);
                prefab.SetActive(prefabActive);
                go.name = typeof(T).Name;
                instance = go.GetComponent<T>();
            }
            return instance;
        }
    }

    /// <summary>
    /// 보이기
    /// </summary>
    public virtual void Show(Transform parent)
    {
        transform.SetParent(parent, false);
        transform.SetAsLastSibling();
        gameObject.SetActive(true);
    }

    /// <summary>
    /// 숨기기
    /// </summary>
    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }
}
