/*
 * Draws a small tile for a creature: a grade-colored frame, head sprite, optional pet sprite,
 * level text and grade stars. Touching it opens the detail panel in the popup container. The
 * creature field must be set before UpdateUI is called.
 */
using UnityEngine;
using UnityEngine.UI;
using Datas;

public class CreatureIcon : MonoBehaviour
{
    public Image backgroundFrame;
    public Image face;
    public Image pet;
    public Text levelText;
    public Image stars;

    public Creature creature;

    public void UpdateUI()
    { 
        // gradeColors and gradeStarSprites are indexed by the grade enum's integer value, so each
        // needs an entry for every grade.
        backgroundFrame.color = ResourceManager.Instance.gradeColors[(int)creature.grade];
        face.sprite = ResourceManager.Instance.GetHeroSprite(creature.GetSpriteCode(), "Head");

        // The pet image is optional on the prefab; when present, it is hidden if the pet slot is
        // empty.
        if(pet != null)
        {
            Equip petEquip = creature.equipDictionarys[EquipBase.Type.Pet];
            if (petEquip != null)
            {
                pet.enabled = true;
                pet.sprite = ResourceManager.Instance.GetEquipSprite(petEquip.equipBase);
            }
            else
            {
                pet.enabled = false;
            }            
        }
        // Level 5 shows "+5", and a level of 0 or less shows nothing.
        if(creature.level > 0)
        {
            levelText.text = "+" + creature.level;
        }
        else
        {
            levelText.text = string.Empty;
        }
        stars.sprite = ResourceManager.Instance.gradeStarSprites[(int)creature.grade];
    }

    public void TouchedEvent()
    {
        CreatureDetailPanel.Instance.Show(UIOver.Instance.popupContainer, creature);
    }
}
