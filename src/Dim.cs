/*
 * Places a dim object behind a UI panel and runs a callback when the dim is touched. Show loads
 * the prefab, stores the callback and inserts the dim at the target panel's sibling index, which
 * moves the panel one index later so it draws above the dim. Hide destroys the dim.
 */
using System;
using UnityEngine;

public class Dim : MonoBehaviour
{
    Action touchedDimAction = () =>
    {
        
    };

    public static Dim Show(Transform targetPanel, Action touchedDimAction)
    {
        var dimPrefab = Resources.Load<GameObject>("Prefabs/UI/Dim");
        var dimGameObject = Instantiate(dimPrefab);
        var dim = dimGameObject.GetComponent<Dim>();
        dim.touchedDimAction = touchedDimAction;
        dim.transform.SetParent(null);
        
        for (int i = 0; i < targetPanel.parent.childCount; i++)
        {
            if (targetPanel == targetPanel.parent.GetChild(i))
            {
                dim.transform.SetParent(targetPanel.parent, false);
                dim.transform.SetSiblingIndex(i);
                break;
            }
        }
        
        dim.gameObject.SetActive(true);
        return dim;
    }

    public void Hide()
    {
        Destroy(this.gameObject);
    }

    
    public void TouchedDimButton()
    {
        touchedDimAction.Invoke();
    }
}
