/*
 * Shows one skill slot of a creature, chosen by skill type and, for passives, by index into the
 * creature's passive codes. Init stores the creature, type and index and builds the UI once
 * through UpdateUI. UpdateUI decides per type whether the slot looks locked and whether the action
 * button is wired: buff skills can level up, and filled passive slots can swap to one of two
 * random candidates. TouchedIcon opens SimpleInfoPopup with the skill's description, adding a
 * next-level preview for buff skills.
 */
using System;
using System.Collections.Generic;
using Datas;
using UnityEngine;
using UnityEngine.UI;

public class SkillItem : MonoBehaviour
{
    public Image skillImage;
    public Image lockImage;
    public Text title;
	public BuyButton changeButton;
    private Creature creature;
    private SkillBase.Type type;
    private int skillIndex;    

    public void Init(Creature creature, SkillBase.Type type, int skillIndex)
    {
        this.creature = creature;
        this.skillIndex = skillIndex;
        this.type = type;
        
        UpdateUI();
    }

	private SkillBase GetCurrentSkill()
	{
		if (type == SkillBase.Type.Active)
		{
			return creature.activeSkill;
		}
		if (type == SkillBase.Type.Buff)
		{
			return creature.buffSkill;
		}
        if(type == SkillBase.Type.Passive)
        {
            // An index past the end of passiveSkillCodes is a slot not yet unlocked, and it yields
            // null.
            if(skillIndex < creature.passiveSkillCodes.Count)
            {
                return SkillBase.GetBase(creature.passiveSkillCodes[skillIndex]);
            }            
		}
		return null;
	}

    private void UpdateSkill(SkillBase skill)
    {
		skillImage.sprite = SceneSingleton<ResourceManager>.Instance.GetSkillSprite(skill.rsCode, false);
        title.text = skill.GetName() 
            + "\n<size=18><color=#E2B84988>" + skill.GetTypeString() + "</color></size>";
    }

	/// <summary>
	/// Locked slots show the lock image and a black-tinted icon; isButton alone decides whether the
	/// action button is visible.
	/// </summary>
	private void UpdateInteraction(bool isLock, bool isButton)
	{      
		if (isLock)
        {
            lockImage.gameObject.SetActive(true);
            skillImage.color = Color.black;
        }
        else
        {
			lockImage.gameObject.SetActive(false);
            skillImage.color = Color.white;
        }

			lockImage.gameObject.SetActive(isLock);
		changeButton.gameObject.SetActive(isButton);
	}

	private void UpdateUI()
	{
		var skill = GetCurrentSkill();

        switch(type)
        {
            case SkillBase.Type.Active:
                UpdateSkill(skill);
                UpdateInteraction(false, false);
                break;
            case SkillBase.Type.Buff:
		        UpdateSkill(skill);

				// Works on a cloned upgrade base whose GetValue is compared with creature.level.
				// The button appears only when the skill is below max level and the creature meets
				// that value, and a skill at level 0 looks locked either way.
				var skillLevelUpBase = skill.CloneUpgradeBase();
				if (skillLevelUpBase.isMaxLevel() || creature.level < skillLevelUpBase.GetValue())
				{
					UpdateInteraction(skill.level == 0, false);
				}
				else
				{
					UpdateInteraction(skill.level == 0, true);
					changeButton.Init(skillLevelUpBase, delegate ()
					{
						changeButton.ConfirmQuestionWithAfterAction(
							Localization.Format("'{0}' 스킬을 승급하시겠습니까?", skill.GetName().ConvertColorText(title.color)), delegate ()
                            {
                                // After the level-up, the hero-updated event is raised and the log
                                // label carries the new level read from skillLevels.
                                creature.LevelUpSkill(skill.code);
                                Player.UpdatedHeroEvent.Invoke(creature);
                                SceneSingleton<ResourceManager>.Instance.PlayUISound("GradeUp");
                                Singleton<GameManager>.Instance.LogEvent("Hero", "LevelUpSkill" + creature.skillLevels[skill.code], skill.code, 1);
                            }
							);
					});
				}
				break;
            case SkillBase.Type.Passive:
                if(skill == null)
                {
			        // An empty passive slot shows a message formatted with skillIndex + 2 (index 0
			        // gives 2, index 1 gives 3) and has no button.
			        title.text = Localization.Format("{0}성 승급 시 발견", skillIndex + 2);
			        UpdateInteraction(true, false);                    
                }
                else
                {
		            UpdateSkill(skill);
			        UpdateInteraction(false, true);

		            changeButton.Init(UpgradeBase.GetBase("HeroSkillChange"), delegate ()
		            {
			            var codes = creature.passiveSkillCodes.ConvertAll(x => (string)x);
			            var nextSkills = new List<SkillBase>();
			            var nextSkillTitles = new List<string>();
			            // Two candidates are rolled when the button is pressed, before
			            // confirmation. Each one is added to codes, which starts as the creature's
			            // passive codes and is passed to every roll.
			            for (var i = 0; i < 2; i++)
			            {
				            var nextSkill = SkillBase.GetRandomPassiveSkillBase(codes, CreatureBase.ClassType.Hero);
				            nextSkills.Add(nextSkill);
				            codes.Add(nextSkill.code);
							nextSkillTitles.Add(nextSkill.GetName().ConvertColorText(title.color)
									+ "\n" + nextSkill.GetDescription());
				        }
				        
				        changeButton.ConfirmQuestionWithAfterAction(
					        Localization.Format("{0} 스킬을 교체하시겠습니까?", skill.GetName().ConvertColorText(title.color)), delegate ()
					        {
					        },
					        delegate ()
					        {
						        SceneSingleton<ResourceManager>.Instance.PlayUISound("ShowEquip");
						        // The selector lists the current skill against the candidates. A
						        // negative selectedIndex leaves the slot unchanged; otherwise the
						        // chosen candidate replaces the code at skillIndex.
						        EnchantConfirmPanel.Show(skill.GetName().ConvertColorText(title.color) + "\n" + skill.GetDescription(), nextSkillTitles,
							        delegate (int selectedIndex) {
								        if (selectedIndex >= 0)
								        {
                                            creature.ChangePassiveSkill(skillIndex, nextSkills[selectedIndex].code);
                                            Player.UpdatedHeroEvent.Invoke(creature);
                                        }
							        });
					        },
						    true
					        );
				        });
                }                
                break;
        }	
	}

	public void TouchedIcon()
	{
		var skill = GetCurrentSkill();
		// Locked passive slots have no skill, so touching them shows nothing.
		if (skill != null)
		{
			if (type == SkillBase.Type.Buff)
			{
				var description = string.Empty;
				var upgradeBase = skill.CloneUpgradeBase();
				// The buff text joins the current description, included only once the skill is
				// learned, with a gray preview of the next level and its requirement, separated by
				// a blank line. At level 0 only the preview appears, and at max level only the
				// current text.
				if (upgradeBase.currentLevel > 0)
				{
					description += skill.GetDescription();
				}
				if (!upgradeBase.isMaxLevel())
				{
					var next = SkillBase.CloneBaseByCreature(skill.code, creature, 1);
					if (description.Length > 0)
					{
						description += "\n\n";
					}
					description += (Localization.Format("{0} - {1}강화 필요", next.GetName(), upgradeBase.GetValue()) + "\n"
					    + next.GetDescription()).ConvertColorText(Color.gray);
				}
				SimpleInfoPopup.Instance.Show(skillImage.transform.position, skillImage.sprite, title.text, description, title.color);
			}
			else
			{
				SimpleInfoPopup.Instance.Show(skillImage.transform.position, skillImage.sprite, title.text, skill.GetDescription(), title.color);
			}
		}
	}
}
