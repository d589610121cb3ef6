/*
 * Shows a small equip icon that opens a detail popup on press and hold. Pointer down records the
 * time and pointer position. Update waits until more than 0.1 seconds have passed, opens the popup
 * if the pointer moved less than 20 pixels, and then ends the press either way. Releasing earlier
 * cancels it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EquipIconSimple : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public Image backImage;
    public Image equipImage;

    public Datas.Equip equip;

    private bool isTouchDown;
    private System.DateTime touchStartTime;
    private Vector3 touchPosition;

    /// <summary>
    /// The equip must be non-null, because UpdateUI reads its equipBase right away.
    /// </summary>
    public void Init(Datas.Equip equip)
    {
        this.equip = equip;
        UpdateUI();
    }

    private void UpdateUI()
    {
        backImage.color = SceneSingleton<ResourceManager>.Instance.gradeColors[(int)this.equip.equipBase.grade];
        equipImage.sprite = SceneSingleton<ResourceManager>.Instance.GetEquipSprite(this.equip.equipBase);
    }

    private void Update()
    {
        if (isTouchDown == true)
        {
            if (touchStartTime.AddSeconds(0.1f) < System.DateTime.UtcNow)
            {
                // A move of 20 or more pixels since pointer down counts as a drag, and no popup
                // opens.
                float distance = Vector3.Distance(Input.mousePosition, touchPosition);
                if (distance < 20)
                {
                    ShowPopup();
                }
                isTouchDown = false;
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        isTouchDown = true;
        touchStartTime = System.DateTime.UtcNow;
        touchPosition = Input.mousePosition;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isTouchDown = false;
    }

    private void ShowPopup()
    {
        string title = equip.equipBase.name;

        if(equip.equipBase.type == Datas.EquipBase.Type.Wpn)
        {
            // Weapons add their speed to the title with two decimals, for example 1.5 shows as SPD
            // 1.50.
            title += string.Format("<color=#DBB460><size=20>\nSPD {0:0.00}</size></color>", equip.equipBase.GetWeaponSpeed());
        }

        SceneSingleton<SimpleInfoPopup>.Instance.Show(
            transform.position,
            equipImage.sprite,
            title,
            equip.equipBase.GetDescription(),
            SceneSingleton<ResourceManager>.Instance.gradeColors[(int)equip.equipBase.grade],
            500f);
    }
}
