/*
 * Shows one stage as a pooled map entry with its title, first reward and boss passive skill icons.
 * Create takes an item from the pool, binds the stage and its first boss, fills in the UI and
 * activates the item. While enabled, the item listens to Player.RewardedStageEvent and redraws
 * when its own stage is rewarded. Touching a skill icon opens a popup with that skill's
 * description.
 */
using System.Collections.Generic;
using Datas;
using UnityEngine;
using UnityEngine.UI;

public class DungeonMapItem : MonoBehaviour
{
    public Text title;
    public Text Description;
    public Stage stage;

    public Text rewardStartText;

    public Image rewardIcon;
    public Text rewardText;

    public Transform bossTransform;

    public List<Image> skillImages;

    /// <summary>
    /// First boss from stage.CreateBosses, or null when the stage has none, in which case no skill
    /// icons are shown.
    /// </summary>
    private Creature bossCreature;
    
    public static DungeonMapItem Create(Stage stage, Transform parent)
    {
        var go = PoolingSystem.Instance.InstantiateAPS("DungeonMapItem");

        var dungeonMapItem = go.GetComponent<DungeonMapItem>();
        dungeonMapItem.stage = stage;

        var bosses = stage.CreateBosses();
        if (bosses.Count > 0)
            dungeonMapItem.bossCreature = bosses[0];
        
        go.transform.SetParent(parent, false);

        dungeonMapItem.UpdateUI();
        
        go.SetActive(true);
        return dungeonMapItem;
    }
    
    void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable keeps inactive pooled items from
        // reacting to rewards.
        Player.RewardedStageEvent += RewardedStageEvent;
    }

    void OnDisable()
    {
        Player.RewardedStageEvent -= RewardedStageEvent;
    }
    
    void RewardedStageEvent(Stage stage)
    {
        if (this.stage == stage)
        {
            UpdateUI();
        }
    }

    void UpdateUI()
    {
        var titleString = "STAGE " + stage.level;

        // A stage with no reward treasures left counts as cleared: the reward and boss widgets are
        // hidden and the title gets a white [CLEAR] tag.
        if (stage.rewardTreasures.Count == 0)
        { 
            bossTransform.gameObject.SetActive(false);
            rewardText.gameObject.SetActive(false);
            rewardIcon.gameObject.SetActive(false);
            rewardStartText.gameObject.SetActive(false);
            titleString += " <color=#FFFFFF>[CLEAR]</color>";
        }
        else
        {
            bossTransform.gameObject.SetActive(true);
            rewardText.gameObject.SetActive(true);
            rewardIcon.gameObject.SetActive(true);
            rewardStartText.gameObject.SetActive(true);
            
            Description.text = stage.GetTitle() + " ";
            
            var treasure = stage.GetFirstTreasure();

            // Only Jewel rewards show an icon; other treasures show only their title and colour.
            if (treasure is Jewel)
            {
                rewardIcon.gameObject.SetActive(true);
                rewardIcon.sprite = treasure.GetIconSprite();
            }
            else
            {
                rewardIcon.gameObject.SetActive(false);
            }

            rewardStartText.text = " [";
            rewardText.text = treasure.GetTitle() + "]";
            
            rewardText.color = treasure.GetColor();
            rewardStartText.color = rewardText.color;

            // All icons are hidden first, so a reused item keeps none from an earlier stage. The
            // loop stops at the smaller of the skill count and the icon count. A skill with no
            // base leaves its icon hidden, and indexes stay aligned for TouchedIcon.
            foreach (var image in skillImages)
            {
                image.gameObject.SetActive(false);
            }
            
            for (int i = 0; bossCreature != null && i < bossCreature.passiveSkillCodes.Count && i < skillImages.Count; i++)
            {
                var skillCode = (string)bossCreature.passiveSkillCodes[i];
                var passiveSkillBase = Datas.SkillBase.GetBase(skillCode);

                if (passiveSkillBase != null)
                {
                    skillImages[i].gameObject.SetActive(true);
                    skillImages[i].sprite = SceneSingleton<ResourceManager>.Instance.GetSkillSprite((string)passiveSkillBase.abilityName);
                }
            }
        }
        
        title.text = titleString;
    }

    public void TouchedIcon(int index)
    {
        var skillCode = (string)bossCreature.passiveSkillCodes[index];
        var passiveSkillBase = Datas.SkillBase.GetBase(skillCode);

        if (passiveSkillBase != null)
        {
            SceneSingleton<SimpleInfoPopup>.Instance.Show(skillImages[index].transform.position,
                skillImages[index].sprite, this.title.text, passiveSkillBase.GetDescription(), title.color);
        }
    }
}
