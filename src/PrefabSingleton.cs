using UnityEngine;

/// <summary>
/// 프리팹으로 만드는 싱글톤 (Prefabs/UI/타입이름)
/// 씬이 바뀌어도 유지된다.
/// </summary>
public class PrefabSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static T instance;

    /// <summary>
    /// 인스턴스
    /// </summary>
    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/UI/" + typeof(T).Name));
                go.name = typeof(T).Name;
                DontDestroyOnLoad(go);
                instance = go.GetComponent<T>();
            }
            return instance;
        }
    }
}
