using UnityEngine;

/// <summary>
/// 월드의 대상 위치를 따라다니는 UI
/// </summary>
public class FollowTransformUI : MonoBehaviour
{
    /// <summary>
    /// 따라갈 대상
    /// </summary>
    public Transform targetTransform;

    protected virtual void LateUpdate()
    {
        if (targetTransform == null)
        {
            return;
        }

        Vector3 position = targetTransform.position;
        transform.position = new Vector3(position.x, position.y, transform.position.z);
    }
}
