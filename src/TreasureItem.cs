/*
 * One currency cell of the treasure bar. Awake adds a pointer-down entry to the EventTrigger on
 * the same object, which must exist. Touching the cell calls TouchedDown, which shows the info
 * popup with the cell's icon, the jewel name and description, and the label color.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TreasureItem : MonoBehaviour {
    public Image iconImage;
    public Text textUI;
    public Animator animator;

    public Datas.Jewel.Type treasureType;

    void Awake() {
        var trigger = this.GetComponent<EventTrigger>();
        var entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerDown;
        entry.callback.AddListener((eventData) => {
            this.TouchedDown();
        });
        trigger.triggers.Add(entry);
    }

    public void TouchedDown() {
        SceneSingleton<SimpleInfoPopup>.Instance.Show(this.iconImage.transform.position, this.iconImage.sprite, Datas.Jewel.GetName(this.treasureType), Datas.Jewel.GetTypeDescription(this.treasureType), this.textUI.color);
    }
}
