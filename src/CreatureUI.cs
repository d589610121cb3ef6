/*
 * Draws the overhead bar that follows a creature on the world canvas: hp, shield and armor fills,
 * buff icons and pooled damage numbers. Create takes an instance from the pool, parents it to
 * middleUI and calls Init. UpdateUI only sets a flag; the next FixedUpdate rebuilds the bar and
 * buff state and then refreshes the fills on every physics step. SetDeactive returns the damage
 * texts and then the bar itself to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Datas;

public class CreatureUI : FollowTransformUI
{
    public Transform bar;
    public Image hpImage;
    public Image armorImage;    
    public Image shieldImage;
    public Text name;
    
    public Transform buff;
    public List<Image> buffImages;    
    public List<Text> buffTexts;

    public float lastDamageTextTime;
    public Transform top;
    
    public static Color32 LeftSideColor = new Color32(52, 168, 83, 255);
    public static Color32 RightSideColor = new Color32(200, 15, 15, 255);
    
    private Creature creature;
    /// <summary>
    /// Cached by RealUpdateUI and read every FixedUpdate to drive the shield and armor fills.
    /// </summary>
    private Buff shieldBuff;
    private Buff armorBuff;
    private bool needUpdateUI;
        
    /// <summary>
    /// Keeps the prefab's width but sets the height to size.y times worldToCanvas.y; for example, 2
    /// × 100 gives 200.
    /// </summary>
    public static CreatureUI Create(Creature creature, Transform targetTransform, Vector2 size)
    {
        GameObject go = PoolingSystem.Instance.InstantiateAPS("CreatureUI", true);
        CreatureUI creatureUI = go.GetComponent<CreatureUI>();        
        creatureUI.targetTransform = targetTransform;
        go.transform.SetParent(WorldCanvas.Instance.middleUI, false);
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;        
        creatureUI.Init(creature);
        go.SetActive(true);

        ((RectTransform)go.transform).sizeDelta = new Vector2(((RectTransform)go.transform).sizeDelta.x, size.y * WorldCanvas.Instance.worldToCanvas.y);
        return creatureUI;
    }

    public void Init(Creature creature)
    {
        this.creature = creature;
        // Creatures with hugeRate above 1 get no bar. The left side is green and the right side
        // red.
        if (creature.hugeRate > 1)
        {
            bar.gameObject.SetActive(false);
        }
        else
        {
            bar.gameObject.SetActive(true);
        }
        if (creature.side == Creature.Side.Left)
        {
            hpImage.color = LeftSideColor;
        }
        else
        {
            hpImage.color = RightSideColor;
        }

        UpdateUI();
    }

    #region Damage
    public DamageText CreateDamageText()
    {
        GameObject go = PoolingSystem.Instance.InstantiateAPS("DamageText", true);
        DamageText damageText = go.GetComponent<DamageText>();
        
        go.transform.SetParent(top, false);
        go.transform.SetAsLastSibling();
        Vector2 position = top.position;
        // A text created within 0.3 s of the previous one is shifted randomly by up to ±0.3 on x,
        // so quick hits do not overlap.
        if (Time.time - lastDamageTextTime < 0.3f)
        {
            position.x += Random.Range(-0.3f, 0.3f);
        }
        go.transform.position = position;

        lastDamageTextTime = Time.time;
        return damageText;
    }

    public void CreateDamageText(double damage, bool isCritical)
    {
        DamageText damageText = CreateDamageText();
        damageText.StartAnimation(creature, damage, isCritical);
    }
    #endregion

    public void SetDeactive(bool removePooled = false)
    {
        // removePooled also serves as includeInactive, so inactive damage texts are collected only
        // in that case.
        DamageText[] damages = top.GetComponentsInChildren<DamageText>(removePooled);
        for(int i = 0; i < damages.Length; i++)
        {
            damages[i].gameObject.DestroyAPS(removePooled);
        }
        this.gameObject.DestroyAPS(removePooled);
    }

    #region UI
    /// <summary>
    /// Only sets a flag, so several calls in one frame lead to a single rebuild in FixedUpdate.
    /// </summary>
    public void UpdateUI()
    {
        needUpdateUI = true;
    }
    
    /// <summary>
    /// For a live creature this caches the ShieldUp buff as the shield and the HealAll buff as the
    /// armor, then fills the buff icon slots in order. For a dead creature it hides the bar and
    /// buffs.
    /// </summary>
    private void RealUpdateUI()
    {
        needUpdateUI = false;
        if (creature.IsLive())
        {
            bar.gameObject.SetActive(creature.hugeRate <= 1);
            buff.gameObject.SetActive(true);
            shieldBuff = null;
            armorBuff = null;
            creature.buffs.TryGetValue(SkillBase.BuffType.ShieldUp, out shieldBuff);
            creature.buffs.TryGetValue(SkillBase.BuffType.HealAll, out armorBuff);
            shieldImage.gameObject.SetActive(shieldBuff != null);
            armorImage.gameObject.SetActive(armorBuff != null);
            
            int buffImageCount = 0;
            // For monsters whose appear value exceeds 1150, slot 0 shows the higher resistance; a
            // tie shows magicRes.
            if (creature.creatureBase.classType == CreatureBase.ClassType.Monster && creature.creatureBase.appear > 1150)
            {
                buffImages[0].gameObject.SetActive(true);
                if(creature.calAbility.phyicsRes > creature.calAbility.magicRes)
                {
                    buffImages[0].sprite = ResourceManager.Instance.GetSkillSprite("phyicsRes");
                }
                else
                {
                    buffImages[0].sprite = ResourceManager.Instance.GetSkillSprite("magicRes");
                }
                buffImageCount++;
            }

            // Buffs with no sprite are skipped. Filling stops when every slot is used, and in
            // debug builds each slot also shows the buff value with two decimals.
            foreach (KeyValuePair<SkillBase.BuffType, Buff> pair in creature.buffs)
            {
                Sprite sprite = ResourceManager.Instance.GetSkillSprite(pair.Key.ToString(), true);
                if (sprite != null)
                {
                    buffImages[buffImageCount].gameObject.SetActive(true);
                    buffImages[buffImageCount].sprite = sprite;
                    if(GameManager.isDebug)
                    {
                        buffTexts[buffImageCount].gameObject.SetActive(true);
                        buffTexts[buffImageCount].text = pair.Value.value.ToString("0.00");
                    }
                    buffImageCount++;
                    if(buffImageCount >= buffImages.Count)
                    {
                        break;
                    }
                }
            }

            // Hides the slots this pass did not fill.
            for (; buffImageCount < buffImages.Count; buffImageCount++)
            {
                buffImages[buffImageCount].gameObject.SetActive(false);
            }            
        }
        else
        {
            bar.gameObject.SetActive(false);
            buff.gameObject.SetActive(false);
        }
    }
    #endregion

    private void FixedUpdate()
    {
        if (creature == null)
        {
            return;
        }

        if (needUpdateUI)
        {
            RealUpdateUI();
        }

        // Fill ratios are capped at 1; an hp rate of 1.2 fills the bar fully.
        float percent = (float)creature.GetHpRate();
        if (percent > 1)
        {
            percent = 1;
        }

        hpImage.fillAmount = percent;

        // Shield and armor fills update only while RealUpdateUI has found the buff, with the same
        // cap at 1.
        if (shieldBuff != null)
        {
            float shieldPercent = (float)shieldBuff.GetValueRate();
            if (shieldPercent > 1)
            {
                shieldPercent = 1;
            }
            shieldImage.fillAmount = shieldPercent;
        }
        if (armorBuff != null)
        {
            float armorPercent = (float)armorBuff.GetValueRate();
            if (armorPercent > 1)
            {
                armorPercent = 1;
            }
            armorImage.fillAmount = armorPercent;
        }
    }
}
