/*
 * Draws one equipment icon in one of three looks. An empty slot is grey. An equip whose isOpen is
 * false shows a card back tinted with its grade color. An open equip shows its grade background,
 * grade stars or a skin or pet marker, and its level. Init stores the equip and the tap callback
 * and redraws. TouchedEvent runs the callback if one was given and otherwise shows the equip card.
 */
using UnityEngine;
using UnityEngine.UI;

public class EquipIcon : MonoBehaviour
{
    public Sprite equipCardBackSprite;
    public Sprite skinSprite;
    public Sprite petSprite;

    public Image backImage;
    public Image equipImage;
    public Text levelText;
    public Image starsImage;

    public Datas.Equip equip;
    private bool isEmpty;
    private System.Action touchedAction;

    public void Init(Datas.Equip equip, System.Action touchedAction = null)
    {
        this.equip = equip;
        // A null equip draws as an empty slot, and tapping it does nothing unless a callback was
        // given.
        isEmpty = equip == null;
        this.touchedAction = touchedAction;
        UpdateUI();
    }

    private void UpdateUI()
    {
        if (isEmpty)
        {
            backImage.color = Color.gray;
            starsImage.gameObject.SetActive(false);
            levelText.gameObject.SetActive(false);
            equipImage.color = Color.black;
        }
        else if (equip.isOpen)
        {
            starsImage.gameObject.SetActive(true);
            // Skin and Pet equips show a fixed marker sprite in place of grade stars.
            if (equip.equipBase.type == Datas.EquipBase.Type.Skin)
            {
                backImage.color = SceneSingleton<ResourceManager>.Instance.gradeColors[(int)equip.equipBase.grade];
                starsImage.sprite = skinSprite;
            }
            else if (equip.equipBase.type == Datas.EquipBase.Type.Pet)
            {
                backImage.color = SceneSingleton<ResourceManager>.Instance.gradeColors[(int)equip.equipBase.grade];
                starsImage.sprite = petSprite;
            } 
            else
            {
                backImage.color = SceneSingleton<ResourceManager>.Instance.gradeColors[(int)equip.equipBase.grade];
                starsImage.sprite = SceneSingleton<ResourceManager>.Instance.gradeStarSprites[(int)equip.equipBase.grade];
            }
            // Level text appears only above level 0: "Max" at max level, otherwise a plus sign and
            // the level, for example "+3".
            levelText.gameObject.SetActive(equip.level > 0);
            equipImage.color = Color.white;
            equipImage.sprite = SceneSingleton<ResourceManager>.Instance.GetEquipSprite(equip.equipBase);
            if (equip.level > 0)
            {
                levelText.text = string.Format("{0}", equip.IsMaxLevel() ? "Max" : "+" + equip.level);
            }
        }
        else
        {
            // A closed equip hides its background, stars and level, and its grade shows only as
            // the tint of the card back.
            backImage.color = Color.clear;
            starsImage.gameObject.SetActive(false);
            levelText.gameObject.SetActive(false);
            equipImage.color = SceneSingleton<ResourceManager>.Instance.gradeColors[(int)equip.equipBase.grade];
            equipImage.sprite = equipCardBackSprite;
        }
    }

    public void TouchedEvent()
    {
        // A given callback replaces the default card popup.
        if (touchedAction != null)
        {
            touchedAction();
        }
        else if (equip != null)
        {
            EquipCard.ShowOnTop(equip);
        }
    }
}
