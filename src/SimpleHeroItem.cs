/*
 * Binds a creature to a row: Init points the child CreatureIcon at it and refreshes it, and when a
 * title Text is assigned it writes the creature's base name in brackets above its user name.
 */
using UnityEngine;
using Datas;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.UI;

public class SimpleHeroItem : MonoBehaviour
{
    private CreatureIcon creatureIcon;
    public Text titleText;

    public void Init(Creature creature)
    {
        this.creatureIcon = base.GetComponentInChildren<CreatureIcon>();
        this.creatureIcon.creature = creature;
        this.creatureIcon.UpdateUI();

        if (titleText != null)
        {
            titleText.text = "[" + (string)creature.creatureBase.name + "]\n" + (string)creature.userName;
        }
    }
}
