/*
 * Lists every item base of grade Higher or above as a simple icon inside a scroll view. The list
 * is rebuilt from scratch each time the panel is enabled. Show adds an opening sound and an
 * analytics event to the base class behaviour.
 */
using Datas;
using UnityEngine;
using UnityEngine.UI;

public class EquipBookPanel : SingleInstanceUI<EquipBookPanel>
{
    public ScrollRect scrollRect;

    public override void Show(Transform parent)
    {
        base.Show(parent);
        ResourceManager.Instance.PlayUISound("OpenPanel");
        GameManager.Instance.LogEvent("EquipBook", "Show");
    }

    public override void Hide()
    {
        base.Hide();
    }

    void AddEquipBase(Datas.EquipBase equipBase)
    {
        var obj = Instantiate(Resources.Load<GameObject>("Prefabs/UI/EquipIconSimple"));
        var com = obj.GetComponent<EquipIconSimple>();
        com.transform.SetParent(scrollRect.content, false);
        // Each icon gets a new Equip built from the base with fixed arguments, so the catalogue
        // shows the base rather than any owned item.
        var equip = new Datas.Equip(equipBase, 0, int.MaxValue, string.Empty, true
            , Datas.Ability.PointType.None);
        com.Init(equip);
    }
    
    void OnEnable()
    {
        // Old icons are destroyed first so that repeated openings do not stack duplicates.
        foreach (Transform t in scrollRect.content)
            Destroy(t.gameObject);

        // Resets the scroll to the top.
        scrollRect.normalizedPosition = new Vector2(0, 1);
        foreach (var equipBase in DataManager.Instance.equipBases.Values)
            if(equipBase.grade >= Datas.EquipBase.Grade.Higher)
                AddEquipBase(equipBase);
    }
}
