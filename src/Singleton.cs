using UnityEngine;

/// <summary>
/// 씬이 바뀌어도 유지되는 싱글톤
/// 처음 사용할 때 자신의 게임오브젝트를 만든다. (Awake는 상속받은 클래스가 선언)
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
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
                // Awake 안에서 다시 불릴 때는 이미 붙어있는 컴포넌트를 찾는다.
                instance = (T)FindObjectOfType(typeof(T));
                if (instance == null)
                {
                    var go = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<T>();
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// 미리 인스턴스 생성
    /// </summary>
    public static T PrepareInstance()
    {
        return Instance;
    }
}
