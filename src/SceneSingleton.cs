using UnityEngine;

/// <summary>
/// 씬에 배치된 싱글톤
/// 처음 사용할 때 로드된 씬에서 찾는다. (비활성 오브젝트 포함)
/// </summary>
public class SceneSingleton<T> : MonoBehaviour where T : MonoBehaviour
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
                foreach (T item in Resources.FindObjectsOfTypeAll<T>())
                {
                    // 프리팹 에셋은 제외
                    if (item.gameObject.scene.IsValid())
                    {
                        instance = item;
                        break;
                    }
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// 비활성화 되기 전에 인스턴스 등록
    /// </summary>
    protected void PrepareInstance()
    {
        instance = this as T;
    }
}
