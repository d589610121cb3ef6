/*
 * Shows a popup for one creature with its name, status, three stat blocks with their scores,
 * equipment slots and skills, plus level-up, grade-up or over-level, move, sell and rename
 * actions. Show stores the creature, decides edit mode, builds the level-up button and only then
 * calls UpdateUI, because the over-level branch of UpdateUI reads levelUpButton.upgradeBase. While
 * the panel is enabled it listens to Player.UpdatedHeroEvent and redraws when a creature with the
 * same id is reported. The action handlers call Player.main and then either raise that event or
 * hide the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Datas;
using CodeStage.AntiCheat.ObscuredTypes;

public class CreatureDetailPanel : SingleInstanceUI<CreatureDetailPanel>
{
    /// <summary>
    /// The creature on display, set only in Show; every handler and UpdateUI read it, so none of
    /// them may run before Show.
    /// </summary>
    private Creature creature;
    public Image backgroundFrameImage;
    public Image backgroundImage;
    public CreatureIcon creatureIcon;
    public Text subText;
    public Text title;
    public GameObject heroNameButton;
    
    public Text attackTitleText;
    public Text attackText;
    public Text defenceTitleText;
    public Text defenceText;
    public Text exploreTitleText;
    public Text exploreText;

    public BuyButton levelUpButton;
    public BuyButton gradeUpButton;
    public Text gradeUpButtonText;

    public Button moveButton;
    public Button sellButton;

    public GameObject equipGameObject;
    public EquipIcon skinEquipIcon;
    public EquipIcon petEquipIcon;
    public EquipIcon wpnEquipIcon;
    public EquipIcon armEquipIcon;
    public EquipIcon accEquipIcon;
    public Button skinEquipButton;
    public Button petEquipButton;
    public Button wpnEquipButton;
    public Button armEquipButton;
    public Button accEquipButton;

    public List<SkillItem> skillItems;

    /// <summary>
    /// True only when the creature is one of Player.main.heroes and the current stage is a
    /// fellowship stage. It gates the equipment selection handlers, the rename button and every
    /// action button that UpdateUI shows.
    /// </summary>
    private bool isEdit;

    public void Show(Transform parent, Creature creature)
    {
        base.Show(parent);
        this.creature = creature;
        // Computed once per Show, so a stage change while the panel stays open does not change
        // edit mode until Show is called again.
        isEdit = Player.main.heroes.Contains(creature) && BattleField.Instance.stageInfo.IsFellowshipStage();

        // Order matters here: UpdateUI checks levelUpButton.upgradeBase.isMaxLevel() for mythic
        // creatures, which needs the button built first.
        UpdateLevelUpButton();
        UpdateUI();
        ResourceManager.Instance.PlayUISound("OpenSubPanel");
    }

    public override void Hide()
    {
        base.Hide();
    }

    private void OnEnable()
    {
        // The push here is paired with the pop in OnDisable, and the event is subscribed here and
        // removed there, so a hidden panel neither keeps the bar mode nor redraws.
        TreasureBar.Instance.PushVisibleType(TreasureBar.VisibleType.Normal);
        Player.UpdatedHeroEvent += UpdatedHeroEvent;
    }

    private void OnDisable()
    {
        TreasureBar.Instance.PopVisibleType();
        Player.UpdatedHeroEvent -= UpdatedHeroEvent;
    }

    private void UpdatedHeroEvent(Creature updated)
    {
        // Matches by id rather than by reference, so an updated object with the same id still
        // refreshes the panel.
        if(updated.id == creature.id)
        {
            UpdateUI();
        }
    }
    
    #region Init
    /// <summary>
    /// Builds the level-up button from the "HeroLevelUp" base. The max level grows by 100 per
    /// over-level: with overLevel 2, a base max of 1000 becomes 1200. The click callback levels the
    /// creature, raises the hero events, plays a sound and redraws once the max is reached.
    /// </summary>
    private void UpdateLevelUpButton()
    {
        // All the edits below go to the DeepCopy result, not to the object that GetBase returns.
        UpgradeBase levelUpUpgradeBase = (UpgradeBase)UpgradeBase.GetBase("HeroLevelUp").DeepCopy();
        levelUpUpgradeBase.maxLevel += (int)creature.overLevel * 100;
        levelUpUpgradeBase.individualLevel = (ObscuredDouble)creature.level;
        levelUpButton.Init(levelUpUpgradeBase, () => {
            // The check uses the captured copy, while the price is read from
            // levelUpButton.upgradeBase, the base the button was given by Init.
            if (levelUpUpgradeBase.CanLevelUp())
            {
                creature.LevelUp(levelUpButton.upgradeBase.GetLvUpPrice());
                levelUpButton.ConfirmIfCan();

                // This panel is itself subscribed, so its handler sees the same id and runs
                // UpdateUI.
                Player.UpdatedHeroEvent(creature);
                Player.UpdatedHeroLevelEvent(creature);

                ResourceManager.Instance.PlayUISound("LevelUp");

                if (creature.level == 1000)
                {
                    //태그 업적 체크
                    WorldManager.Instance.UpdateHeroLevelArchivement();
                }
                // Redraws at max level so that UpdateUI reevaluates whether the over-level button
                // should appear.
                if(levelUpUpgradeBase.isMaxLevel())
                {
                    UpdateUI();
                }
            }
        });
    }

    /// <summary>
    /// Rebuilds the whole panel from the creature. Show calls it, and so do the hero-update
    /// handler, the level-up callback at max level and the over-level callback. Later sections can
    /// hide buttons that earlier sections turned on.
    /// </summary>
    private void UpdateUI()
    {
        // Fellowship-mode creatures get a white frame; all others get the fixed pink tint below.
        if(creature.isFellowshipMode)
        {
            backgroundFrameImage.color = Color.white;
            backgroundImage.color = Color.white;
        }
        else
        {
            Color dungeonColor = new Color32(243, 182, 182, 255);            
            backgroundFrameImage.color = dungeonColor;
            backgroundImage.color = dungeonColor;
        }

        creatureIcon.creature = creature;
        creatureIcon.UpdateUI();
        
        // Starts with the base name in brackets; a colored status label may be appended below.
        subText.text = $"[{creature.creatureBase.name}] ";
        title.text = creature.userName;
        // The rename button appears only in edit mode and when userNameCode is non-zero.
        if(isEdit && creature.userNameCode != 0)
        {
            heroNameButton.SetActive(true);
        }
        else
        {
            heroNameButton.SetActive(false);
        }
        
        // Creatures in heroesInStore get no status label. Others get a yellow rest or expedition
        // label in fellowship mode, or a red dungeon/PvP label outside it.
        if(Player.main.heroesInStore.Contains(creature) == false)
        {
            if(creature.isFellowshipMode)
            {
                if(creature.type == Creature.Type.Rest)
                {
                    subText.text += ColorExtension.ConvertColorText(Localization.Format("휴식중"), "#FFFF00");
                }
                else
                {
                    subText.text += ColorExtension.ConvertColorText(Localization.Format("원정중"), "#FFFF00");
                }
                
            }
            else
            {
                subText.text += ColorExtension.ConvertColorText(Localization.Format("던전/PvP"), (Color)new Color32(200, 47, 47, 255));
            }
        }
        
        // Each block title shows a localized label followed by the matching point value, formatted
        // by CurrencyConverter.
        attackTitleText.text = $"{Localization.Format("전투점수")} {CurrencyConverter.ToExtensionCurrencyString(creature.offensivePoint)}";
        attackText.text = Ability.GetDisplayText(x=>x.attack, creature.calAbility.attack) + "\n";
        attackText.text += Ability.GetDisplayText(x => x.attackSpd, creature.calAbility.attackSpd) + "\n";
        // Some multipliers are shown with 1 subtracted (skillAttack, criDmg, coolSpd, and the
        // moveSpd and find rates below). For example, a calAbility value of 1.25 is passed as
        // 0.25.
        attackText.text += Ability.GetDisplayText(x => x.skillAttack, creature.calAbility.skillAttack - 1) + "\n";
        attackText.text += Ability.GetDisplayText(x => x.criRate, creature.calAbility.criRate) + "\n";
        attackText.text += Ability.GetDisplayText(x => x.criDmg, creature.calAbility.criDmg - 1) + "\n";
        attackText.text += Ability.GetDisplayText(x => x.coolSpd, creature.calAbility.coolSpd - 1) + "\n";

        defenceTitleText.text = $"{Localization.Format("생존점수")} {CurrencyConverter.ToExtensionCurrencyString(creature.defencePoint)}";
        defenceText.text = Ability.GetDisplayText(x => x.hpMax, creature.calAbility.hpMax) + "\n";
        // Resistances show the raw value followed by a smaller percentage in "0.0%" format; a rate
        // of 0.253 shows as "(25.3%)".
        defenceText.text += Ability.GetDisplayText(x => x.phyicsRes, creature.calAbility.phyicsRes) + "<size=18>(" + creature.calAbility.GetPhyicsResPercent().ToString("0.0%") + ")</size>\n";
        defenceText.text += Ability.GetDisplayText(x => x.magicRes, creature.calAbility.magicRes) + "<size=18>(" + creature.calAbility.GetMagicResPercent().ToString("0.0%") + ")</size>\n";
        defenceText.text += Ability.GetDisplayText(x => x.criHeal, creature.calAbility.criHeal) + "\n";

        exploreTitleText.text = $"{Localization.Format("탐험점수")} {CurrencyConverter.ToExtensionCurrencyString(creature.explorePoint)}";
        exploreText.text = Ability.GetDisplayText(x => x.moveSpd, creature.calAbility.moveSpd - 1) + "\n";
        exploreText.text += Ability.GetDisplayText(x => x.goldFind, creature.calAbility.goldFind - 1) + "\n";
        exploreText.text += Ability.GetDisplayText(x => x.equipFind, creature.calAbility.equipFind - 1) + "\n";
        // The last line has no trailing newline, unlike the other blocks.
        exploreText.text += Ability.GetDisplayText(x => x.materialFind, creature.calAbility.materialFind - 1);

        // Each slot icon first gets the sprite of the default equipment for this creature base for
        // that slot type, before Init is given the item actually in the slot.
        skinEquipIcon.equipImage.sprite = ResourceManager.Instance.GetEquipSprite(EquipBase.FindDefaultBase(EquipBase.Type.Skin, creature.creatureBase));
        petEquipIcon.equipImage.sprite = ResourceManager.Instance.GetEquipSprite(EquipBase.FindDefaultBase(EquipBase.Type.Pet, creature.creatureBase));
        wpnEquipIcon.equipImage.sprite = ResourceManager.Instance.GetEquipSprite(EquipBase.FindDefaultBase(EquipBase.Type.Wpn, creature.creatureBase));
        armEquipIcon.equipImage.sprite = ResourceManager.Instance.GetEquipSprite(EquipBase.FindDefaultBase(EquipBase.Type.Arm, creature.creatureBase));
        accEquipIcon.equipImage.sprite = ResourceManager.Instance.GetEquipSprite(EquipBase.FindDefaultBase(EquipBase.Type.Acc, creature.creatureBase));
        
        //버튼 표시
        skinEquipButton.gameObject.SetActive(creature.equipDictionarys[EquipBase.Type.Skin] != null);
        // Same pattern for all five slots: the change button is shown only when the slot holds an
        // item, and the icon gets a touch callback only when the slot is empty. That callback goes
        // through the Touched*Button handlers, which do nothing outside edit mode.
        if(creature.equipDictionarys[EquipBase.Type.Skin] == null)
        {
            skinEquipIcon.Init(creature.equipDictionarys[EquipBase.Type.Skin], () => {
                TouchedSkinButton();
            });
        }
        else
        {
            skinEquipIcon.Init(creature.equipDictionarys[EquipBase.Type.Skin], null);
        }

        petEquipButton.gameObject.SetActive(creature.equipDictionarys[EquipBase.Type.Pet] != null);
        if (creature.equipDictionarys[EquipBase.Type.Pet] == null)
        {
            petEquipIcon.Init(creature.equipDictionarys[EquipBase.Type.Pet], () => {
                TouchedPetButton();
            });
        }
        else
        {
            petEquipIcon.Init(creature.equipDictionarys[EquipBase.Type.Pet], null);
        }

        wpnEquipButton.gameObject.SetActive(creature.equipDictionarys[EquipBase.Type.Wpn] != null);
        if (creature.equipDictionarys[EquipBase.Type.Wpn] == null)
        {
            wpnEquipIcon.Init(creature.equipDictionarys[EquipBase.Type.Wpn], () => {
                TouchedWpnButton();
            });
        }
        else
        {
            wpnEquipIcon.Init(creature.equipDictionarys[EquipBase.Type.Wpn], null);
        }

        armEquipButton.gameObject.SetActive(creature.equipDictionarys[EquipBase.Type.Arm] != null);
        if (creature.equipDictionarys[EquipBase.Type.Arm] == null)
        {
            armEquipIcon.Init(creature.equipDictionarys[EquipBase.Type.Arm], () => {
                TouchedArmButton();
            });
        }
        else
        {
            armEquipIcon.Init(creature.equipDictionarys[EquipBase.Type.Arm], null);
        }

        accEquipButton.gameObject.SetActive(creature.equipDictionarys[EquipBase.Type.Acc] != null);
        if (creature.equipDictionarys[EquipBase.Type.Acc] == null)
        {
            accEquipIcon.Init(creature.equipDictionarys[EquipBase.Type.Acc], () => {
                TouchedAccButton();
            });
        }
        else
        {
            accEquipIcon.Init(creature.equipDictionarys[EquipBase.Type.Acc], null);
        }

        // Skill rows map by index: row 0 is the active skill, row 1 the buff skill, and rows from
        // 2 on are passives with index i-2. With four rows, passives 0 and 1 are shown.
        for(int i = 0; i < skillItems.Count; i++)
        {
            if(i == 0)
            {
                skillItems[i].Init(creature, SkillBase.Type.Active, 0);
            }
            else if(i == 1)
            {
                skillItems[i].Init(creature, SkillBase.Type.Buff, 0);
            }
            else
            {
                skillItems[i].Init(creature, SkillBase.Type.Passive, i - 2);
            }
        }

        // Below Mythic the button does a grade-up, using the base named "HeroGradeUp" plus the
        // grade's enum name, with individualLevel reset to 0. The first confirm action upgrades;
        // the second raises the hero event, plays a sound, updates the achievement and logs the
        // event.
        if(creature.grade < Creature.Grade.Mythic)
        {
            gradeUpButton.gameObject.SetActive(true);
            gradeUpButtonText.text = Localization.Format("승급");
            UpgradeBase gradeUpUpgradeBase = (UpgradeBase)UpgradeBase.GetBase("HeroGradeUp" + creature.grade).Clone();
            gradeUpUpgradeBase.individualLevel = 0;
            gradeUpButton.Init(gradeUpUpgradeBase, () => {
                string name = (string)creature.userName;
                gradeUpButton.ConfirmQuestionWithAfterAction($"[{name}]\n" + Localization.Format("승급하시겠습니까?"), () => {
                    creature.UpGrade();
                }, () => {
                    Player.UpdatedHeroEvent(creature);

                    //효과음
                    ResourceManager.Instance.PlayUISound("GradeUp");

                    //전설급 달성
                    WorldManager.Instance.UpdateHeroGradeCountArchivement();

                    //파이어베이스 로그                    
                    GameManager.Instance.LogEvent("Hero", "GradeUp" + creature.grade, creature.creatureBase.code, 1);
                }, true);
            });
        }
        else
        {
            // At Mythic the button becomes over-level. It shows only while the over-level count is
            // below its max and the level-up base is already at max level; otherwise it is hidden.
            UpgradeBase overLevelUpgradeBase = (UpgradeBase)UpgradeBase.GetBase("HeroOverLevel").Clone();
            overLevelUpgradeBase.individualLevel = creature.overLevel;
            if (overLevelUpgradeBase.isMaxLevel() == false && levelUpButton.upgradeBase.isMaxLevel())
            {
                gradeUpButton.gameObject.SetActive(true);
                gradeUpButtonText.text = Localization.Format("초월");
                gradeUpButton.Init(overLevelUpgradeBase, () => {
                    string name = creature.GetFullName();
                    // The prompt shows the over-level base's maxLevel as the allowed count. After
                    // OverLevelUp, UpdateLevelUpButton rebuilds the level button with the raised
                    // max, then UpdateUI redraws.
                    gradeUpButton.ConfirmQuestionWithAfterAction($"[{name}]\n" + Localization.Format("초월은 {0}회까지 가능하며 최대레벨이 100씩 증가합니다.\n초월하시겠습니까?", overLevelUpgradeBase.maxLevel), () => {
                        creature.OverLevelUp();
                        ResourceManager.Instance.PlayUISound("GradeUp");
                        UpdateLevelUpButton();
                        UpdateUI();
                    }, null, false);
                });
            }
            else
            {
                gradeUpButton.gameObject.SetActive(false);
            }
        }
        
        // Outside edit mode every action button is hidden, including those turned on above and
        // each skill row's change button.
        if(isEdit == false)
        {
            moveButton.gameObject.SetActive(false);
            sellButton.gameObject.SetActive(false);
            levelUpButton.gameObject.SetActive(false);
            gradeUpButton.gameObject.SetActive(false);

            skinEquipButton.gameObject.SetActive(false);
            petEquipButton.gameObject.SetActive(false);
            wpnEquipButton.gameObject.SetActive(false);
            armEquipButton.gameObject.SetActive(false);
            accEquipButton.gameObject.SetActive(false);

            for(int i = 0; i < skillItems.Count; i++)
            {
                skillItems[i].changeButton.gameObject.SetActive(false);
            }
        }
        else if(creature.type == Creature.Type.Battle)
        {
            // A battle-side creature can be taken off the expedition but not sold.
            moveButton.GetComponentInChildren<Text>().text = Localization.Format("원정 제외");
            moveButton.gameObject.SetActive(true);
            sellButton.gameObject.SetActive(false);
            levelUpButton.gameObject.SetActive(true);
        }
        else if(creature.type == Creature.Type.Rest)
        {
            // A resting creature can join the expedition or be sold. Other creature types keep the
            // button states set earlier.
            moveButton.GetComponentInChildren<Text>().text = Localization.Format("원정 참여");
            moveButton.gameObject.SetActive(true);
            sellButton.gameObject.SetActive(true);
            levelUpButton.gameObject.SetActive(true);
        }
    }
    #endregion

    /// <summary>
    /// Each slot handler opens the equipment selection list for its own slot, and only in edit
    /// mode.
    /// </summary>
    public void TouchedSkinButton()
    {
        if(isEdit)
        {
            EquipSelectionList.Show(creature, EquipBase.Type.Skin);
        }
    }

    public void TouchedPetButton()
    {
        if (isEdit)
        {
            EquipSelectionList.Show(creature, EquipBase.Type.Pet);
        }
    }

    public void TouchedWpnButton()
    {
        if (isEdit)
        {
            EquipSelectionList.Show(creature, EquipBase.Type.Wpn);
        }
    }

    public void TouchedArmButton()
    {
        if (isEdit)
        {
            EquipSelectionList.Show(creature, EquipBase.Type.Arm);
        }
    }

    public void TouchedAccButton()
    {
        if (isEdit)
        {
            EquipSelectionList.Show(creature, EquipBase.Type.Acc);
        }
    }

    /// <summary>
    /// Selling is refused while the creature is in the field. The reward text joins the hero scroll
    /// and hero book amounts with "+", for example 3 scrolls and 2 books, or names whichever one is
    /// non-zero. The creature is sold and the panel hidden only on OK.
    /// </summary>
    public void TouchedSellButton()
    {
        if(BattleField.Instance.IsInField(creature))
        {
            MFMsgBox.Show(Localization.Format("이동중에는 판매할 수 없습니다."));
            return;
        }
        string msg = creature.GetFullName() + "\n";
        int sellCount = creature.GetSellHeroBookCount();
        if (creature.stackedHeroScroll > 0 || sellCount > 0)
        {
            string rewardText = string.Empty;
            if(creature.stackedHeroScroll > 0)
            {
                rewardText = Player.main.GetJewelColorString(Jewel.Type.HeroScroll, creature.stackedHeroScroll);
            }
            if (sellCount > 0)
            {
                if(rewardText.Length > 0)
                {
                    rewardText += "+";
                }
                rewardText += Player.main.GetJewelColorString(Jewel.Type.HeroBook, sellCount);
            }

            msg += Localization.Format("{0}에 판매하시겠습니까?", rewardText);
        }
        else
        {
            msg += Localization.Format("판매 보상이 없습니다. 판매 하시겠습니까?");
        }
        MFMsgBox.ShowOkCancel(msg, string.Empty, (bool isOk) => {
            if(isOk)
            {
                Player.main.SellHero(creature);
                Hide();
            }
        });
    }

    /// <summary>
    /// Toggles the creature between Battle and Rest when Player.main.CanMoveHero allows it, then
    /// hides the panel. Otherwise it shows the localized message for that direction. Other creature
    /// types are ignored.
    /// </summary>
    public void TouchedMoveButton()
    {
        if (creature.type == Creature.Type.Battle)
        {
            if(Player.main.CanMoveHero(creature, Creature.Type.Rest))
            {
                Player.main.MoveHero(creature, Creature.Type.Rest);
                Hide();
            }
            else
            {
                MFMsgBox.Show(Localization.Format("최소 한명 이상은 원정에 참여하고 있어야 합니다."));
            }
        }
        else if (creature.type == Creature.Type.Rest)
        {
            if(Player.main.CanMoveHero(creature, Creature.Type.Battle))
            {
                Player.main.MoveHero(creature, Creature.Type.Battle);
                Hide();
            }
            else
            {
                // The message fills in Player.HeroBattleMax cast to int.
                MFMsgBox.Show(Localization.Format("원정대는 {0}명까지 참여 가능합니다. 먼저 참여 중인 용사를 제외 시키세요.", (int)Player.HeroBattleMax));
            }
        }
    }

    public void TouchedHeroNameButton()
    {
        // The name entered is stored with code 0 and then the hero event is raised, which redraws
        // this panel's title.
        HeroNameInputPanel.Show((name) => {
            creature.ChangeName(0, name);
            Player.UpdatedHeroEvent(creature);
        });
    }
}
