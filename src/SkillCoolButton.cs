/*
 * Creates a pooled skill button under the top panel, binds it to a creature and a cast callback,
 * and sets the skill icon. Every frame, the dim overlay's fill tracks the remaining cooldown, or
 * is forced full while the creature is dead, stunned, floating or on the enemy side. The button is
 * clickable only at zero fill.
 */
using System;
using Datas;
using UnityEngine;
using UnityEngine.UI;


public class SkillCoolButton: MonoBehaviour
{
    public Button button;
    public Image frameImage;
    public Image skillImage;
    public Image dimImage;

    Animator animator;

    Creature creature;

    /// <summary>
    /// A no-op default, so a tap before Create has nothing to run.
    /// </summary>
    Action SpellAction  = () => { };

    void Awake()
    {
        animator = GetComponent<Animator>();
    }

    public static SkillCoolButton Create(Creature creature, Action SpellAction)
    {
        GameObject obj = PoolingSystem.Instance.InstantiateAPS("SkillCoolButton", true);
        SkillCoolButton skillButton = obj.GetComponent<SkillCoolButton>();

        obj.transform.SetParent(SceneSingleton<TopPanel>.Instance.skillButtonParent, false);
        obj.transform.localScale = Vector3.one;
        obj.transform.localPosition = Vector3.zero;
        // As first sibling, the new button comes before any buttons already under the parent.
        obj.transform.SetAsFirstSibling();

        skillButton.creature = creature;
        skillButton.SpellAction = SpellAction;

        skillButton.skillImage.sprite = SceneSingleton<ResourceManager>.Instance.GetSkillSprite((string)creature.activeSkill.rsCode, false);
        obj.SetActive(true);

        // Uses whatever fill the dim image currently holds; UpdateUI corrects it on the next
        // frame. Set once active, as an inactive animator drops the flag.
        skillButton.UpdateButtonInteractable();

        return skillButton;
    }

    public void TouchedButton()
    {
        if (SpellAction != null)
            SpellAction();
    }

    public void UpdateButtonInteractable() 
    {
        // Exactly zero fill counts as ready, for example a remainCoolTime of 0.
        button.interactable = dimImage.fillAmount == 0;

        dimImage.enabled = !button.interactable;

        animator.SetBool("Actived", button.interactable); // UI 클릭 불가시 Actived Bool값을 False, 사용 가능시 True값은 Actived 애니메이션 보여진다.
    }

    public void UpdateUI()
    {
        if (creature == null)
            return;

        // Skills with no attack type leave the dim state as it is.
        if (creature.activeSkill.attackType == SkillBase.AttackType.None)
            return;

        if (creature.IsLive() == false || creature.side == creature.enemySide || creature.status == Creature.Status.Stun || creature.status == Creature.Status.Float)
            dimImage.fillAmount = 1;
        else
            dimImage.fillAmount = (float)creature.remainCoolTime / creature.activeSkill.coolTime;
        
         // Refreshes only when the ready state flips, so the animator is not set every frame.
         if(button.interactable != (dimImage.fillAmount == 0))
        {
            UpdateButtonInteractable();
        }
    }

    void Update()
    {
        UpdateUI();
    }
}
