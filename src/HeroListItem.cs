/*
 * Shows one hero as a pooled row in one of four modes: stat level-up, store hire, equipment view
 * or rank entry selection. An owner takes an inactive row from PopItemInPool and calls SetHero,
 * which stores the creature and mode, activates the row and calls UpdateUI. UpdateUI runs Init
 * once per pooling cycle and fills only the widgets for that mode. While active, the row listens
 * to static Player events to refresh prices, gold dimming and the sub-label. UpdateLvUpPrice
 * caches the level-up prices, and the touch handlers display and charge those same cached values.
 */
using UnityEngine;
using UnityEngine.UI;
using Datas;
using CodeStage.AntiCheat.ObscuredTypes;

public class HeroListItem : MonoBehaviour
{
    Creature creature;
    public Image backgroundImage;
    CreatureIcon creatureIcon;
    public Text subInfo;

    public BuyButton buyButton;
    public Button selectionButton;
    public Text title;
    public Text levelUpAtkPrice, levelUpVitPrice;
    public Text atkStat, vitStat;
    public Image levelUpAtkDim, levelUpVitDim;
    public Text offensiveText, defenceText;
    public Text exploreText;

    public GameObject equipGameObject;
    public GameObject levelUpButton;
    EquipIcon wpnEquipIcon, armEquipIcon, accEquipIcon;

    /// <summary>
    /// Cleared by PopItemInPool so a reused row runs Init again and binds its buy button to the new
    /// creature.
    /// </summary>
    bool isInit;

    /// <summary>
    /// Last computed cost of raising attack by currentLevelUpGap levels; the start value of 1 holds
    /// until UpdateLvUpPrice first runs.
    /// </summary>
    ObscuredDouble currentAtkLvUpPrice = 1;
    ObscuredDouble currentVitLvUpPrice = 1;
    /// <summary>
    /// Number of levels one touch adds, copied from Player.main.levelUpGap; both cached prices are
    /// for this many levels.
    /// </summary>
    ObscuredInt currentLevelUpGap = 1;

    public enum ListType
    {
        LevelUp,
        Store,
        Equip,
        Selection
    }

    ListType listType;
    RankInfo.Type selectionRankType;

    void Awake()
    {
        // Both children are nested prefab instances resolved once per object; the rest of the
        // class assumes they exist.
        buyButton = transform.Find("BuyButton").GetComponent<NestedInstance>().Init<BuyButton>();
        creatureIcon = transform.Find("CreatureIcon").GetComponent<NestedInstance>().Init<CreatureIcon>();
    }

    static HeroListItem Create()
    {
        var prefab = Resources.Load<GameObject>("Prefabs/UI/HeroListItem");
        var go = Instantiate(prefab);

        return go.GetComponent<HeroListItem>();
    }

    /// <summary>
    /// Returns an inactive row whether it is reused from the pool stack or freshly instantiated, so
    /// its event handlers stay unsubscribed until SetHero enables it.
    /// </summary>
    public static HeroListItem PopItemInPool()
    {
        HeroListItem result = null;

        if (PoolingSystem.Instance.heroListItems.Count > 0)
        {
            result = PoolingSystem.Instance.heroListItems.Pop();
            result.isInit = false;
        }
        else
        {
            result = Create();
        }

        result.gameObject.SetActive(false);

        return result;
    }
    public void PushItemInPool()
    {
        // Unity's overloaded null check is true once the object is destroyed, so a destroyed row
        // is not pushed.
        if (gameObject == null)
            return;

        gameObject.SetActive(false);
        // A row can be returned twice: a store row pushes itself after a purchase, and the owning
        // list's ClearItems pushes it again. The Contains check keeps duplicates out of the stack.
        if (!PoolingSystem.Instance.heroListItems.Contains(this))
            PoolingSystem.Instance.heroListItems.Push(this);
    }

    /// <summary>
    /// Fields are stored before SetActive because activation subscribes handlers that read creature
    /// and listType. SetParent with false keeps the prefab's local layout instead of its world
    /// position.
    /// </summary>
    public void SetHero(Creature creature, Transform parent, ListType listType, RankInfo.Type selectionRankType = RankInfo.Type.Infinity)
    {
        this.creature = creature;
        this.listType = listType;
        this.selectionRankType = selectionRankType;

        gameObject.transform.SetParent(parent, false);
        gameObject.SetActive(true);

        UpdateUI();
    }

    /// <summary>
    /// Only Store mode needs setup. The buy button is bound to the price entry for the creature's
    /// grade. Its action refuses when the roster already holds Player.HeroMax heroes; otherwise it
    /// asks for confirmation before buying.
    /// </summary>
    void Init()
    {
        if (listType == ListType.Store)
        {
            buyButton.Init(
                UpgradeBase.GetBase("HeroBuy" + creature.grade)
                , () =>
                {
                    if (Player.main.heroes.Count >= Player.HeroMax)
                    {
                        MFMsgBox.Show(Localization.Format("용사는 {0}명 까지만 고용할 수 있습니다. 먼저 사용하지 않는 용사를 판매해 주세요.", (int)Player.HeroMax));
                    }
                    else
                    {
                        var creatureFullName = creature.GetFullName();
                        buyButton.ConfirmQuestionWithAfterAction(
                            "[" + creatureFullName + "]\n"
                            + Localization.Format("고용하시겠습니까?")
                            , () =>
                            {
                                Player.main.BuyHero(creature);
                                SceneSingleton<ResourceManager>.Instance.PlayUISound("LevelUp");
                                // After a hire the row returns itself to the pool, which removes
                                // it from the visible store list without a rebuild.
                                PushItemInPool();
                            }
                            , null
                            , false);
                    }

                }
            );

        }

        isInit = true;
    }

    /// <summary>
    /// The handlers are static events, so subscribing here and unsubscribing in OnDisable keeps
    /// pooled inactive rows from reacting.
    /// </summary>
    void OnEnable()
    {
        Player.AddedJewelEvent += AddedJewelEvent;
        Player.ArrivedStageEvent += ArrivedStageEvent;
        Player.UpdatedHeroEvent += UpdatedHeroEvent;        
        Player.UpdatedLevelUpGapEvent += UpdatedLevelUpGapEvent;
    }

    void OnDisable()
    {
        Player.AddedJewelEvent -= AddedJewelEvent;
        Player.ArrivedStageEvent -= ArrivedStageEvent;
        Player.UpdatedHeroEvent -= UpdatedHeroEvent;
        Player.UpdatedLevelUpGapEvent -= UpdatedLevelUpGapEvent;
    }

    void AddedJewelEvent(Jewel.Type treasure, string code, double value)
    {
        if (treasure == Jewel.Type.Gold)
            UpdateLevelUpButtons();
    }

    void ArrivedStageEvent(Stage stage)
    {
        UpdateSubInfo();
    }

    void UpdatedHeroEvent(Creature creature)
    {
        // Updates to other heroes are ignored; for this hero, prices are recomputed first so
        // UpdateUI shows the new cost.
        if (creature == this.creature)
        {
            UpdateLvUpPrice();
            UpdateUI();
        }
    }

    void UpdatedLevelUpGapEvent(int gap)
    {
        UpdateLvUpPrice();
        UpdateUI();
    }

    /// <summary>
    /// The dim overlays are both the display and the purchase guard. With a cached attack price of
    /// 150 and 100 gold, the attack dim is enabled and OnTouchedAtkStatButton does nothing.
    /// </summary>
    void UpdateLevelUpButtons()
    {
        levelUpAtkDim.enabled = currentAtkLvUpPrice > Player.main.GetJewel(Jewel.Type.Gold);
        levelUpVitDim.enabled = currentVitLvUpPrice > Player.main.GetJewel(Jewel.Type.Gold);
    }

    void UpdateLvUpPrice()
    {
        currentLevelUpGap = Player.main.levelUpGap;
        // Price depends on the current stat and the gap, so it must be recomputed after any stat
        // or gap change.
        currentAtkLvUpPrice = UpgradeBase.GetBase("HeroAtkStat").GetLvUpPrice(creature.atkStat, currentLevelUpGap);
        currentVitLvUpPrice = UpgradeBase.GetBase("HeroVitStat").GetLvUpPrice(creature.vitStat, currentLevelUpGap);
    }

    void UpdateUI()
    {
        if (creature == null)
            return;

        if (!isInit)
            Init();

        levelUpButton.SetActive(listType == ListType.LevelUp);

        buyButton.gameObject.SetActive(listType == ListType.Store);

        equipGameObject.SetActive(listType == ListType.Equip);

        selectionButton.gameObject.SetActive(listType == ListType.Selection);

        // Reset on every refresh because Selection mode tints the background and a pooled row
        // keeps its last color.
        backgroundImage.color = Color.white;

        if (listType == ListType.Equip)
        {
            wpnEquipIcon = equipGameObject.transform.Find("WpnEquip").GetComponentInChildren<EquipIcon>();
            armEquipIcon = equipGameObject.transform.Find("ArmEquip").GetComponentInChildren<EquipIcon>();
            accEquipIcon = equipGameObject.transform.Find("AccEquip").GetComponentInChildren<EquipIcon>();

            wpnEquipIcon.equipImage.sprite = SceneSingleton<ResourceManager>.Instance.GetEquipSprite(EquipBase.FindDefaultBase(EquipBase.Type.Wpn, creature.creatureBase));
            armEquipIcon.equipImage.sprite = SceneSingleton<ResourceManager>.Instance.GetEquipSprite(EquipBase.FindDefaultBase(EquipBase.Type.Arm, creature.creatureBase));
            accEquipIcon.equipImage.sprite = SceneSingleton<ResourceManager>.Instance.GetEquipSprite(EquipBase.FindDefaultBase(EquipBase.Type.Acc, creature.creatureBase));

            wpnEquipIcon.Init(creature.equipDictionarys[EquipBase.Type.Wpn], () =>
                EquipSelectionList.Show(creature, EquipBase.Type.Wpn));
            armEquipIcon.Init(creature.equipDictionarys[EquipBase.Type.Arm], () =>
                EquipSelectionList.Show(creature, EquipBase.Type.Arm));
            accEquipIcon.Init(creature.equipDictionarys[EquipBase.Type.Acc], () =>
                EquipSelectionList.Show(creature, EquipBase.Type.Acc));

            // A deep copy with every equip removed supplies the base values, shown as "base >
            // equipped" with the equipped value in green; the real creature is untouched.
            var dummyCreature = (Creature)creature.DeepCopy();
            dummyCreature.TestRemoveAllEquip();

            offensiveText.text =
                CurrencyConverter.ToExtensionCurrencyString(dummyCreature.offensivePoint)
                + ColorExtension.ConvertColorText(" > " + CurrencyConverter.ToExtensionCurrencyString(creature.offensivePoint), Color.green);

            defenceText.text =
                CurrencyConverter.ToExtensionCurrencyString(dummyCreature.defencePoint)
                + ColorExtension.ConvertColorText(" > " + CurrencyConverter.ToExtensionCurrencyString(creature.defencePoint), Color.green);

            exploreText.text =
                CurrencyConverter.ToExtensionCurrencyString(dummyCreature.explorePoint)
                + ColorExtension.ConvertColorText(" > " + CurrencyConverter.ToExtensionCurrencyString(creature.explorePoint), Color.green);
        }
        else if (listType == ListType.LevelUp)
        {
            // Prices are recomputed before display so the text matches what the touch handlers
            // will charge.
            UpdateLvUpPrice();
            levelUpAtkPrice.text = CurrencyConverter.ToExtensionCurrencyString(currentAtkLvUpPrice);
            levelUpVitPrice.text = CurrencyConverter.ToExtensionCurrencyString(currentVitLvUpPrice);
            UpdateLevelUpButtons();
            atkStat.text = creature.atkStat.ToString();
            vitStat.text = creature.vitStat.ToString();

            offensiveText.text = CurrencyConverter.ToExtensionCurrencyString(creature.offensivePoint);
            defenceText.text = CurrencyConverter.ToExtensionCurrencyString(creature.defencePoint);
            exploreText.text = CurrencyConverter.ToExtensionCurrencyString(creature.explorePoint);
        }
        else if (listType == ListType.Store)
        {
            offensiveText.text = CurrencyConverter.ToExtensionCurrencyString(creature.offensivePoint);
            defenceText.text = CurrencyConverter.ToExtensionCurrencyString(creature.defencePoint);
            exploreText.text = CurrencyConverter.ToExtensionCurrencyString(creature.explorePoint);
        }
        else if (listType == ListType.Selection)
        {
            offensiveText.text = CurrencyConverter.ToExtensionCurrencyString(creature.offensivePoint);
            defenceText.text = CurrencyConverter.ToExtensionCurrencyString(creature.defencePoint);
            exploreText.text = CurrencyConverter.ToExtensionCurrencyString(creature.explorePoint);

            var selectedRank = Singleton<DataManager>.Instance.ranks[selectionRankType];
            var rankInfo = Singleton<DataManager>.Instance.rankInfos[selectionRankType];


            // Allowed heroes get an enter or cancel label, depending on whether the rank list
            // already holds this hero's id. Disallowed heroes get a non-interactable button and a
            // faded background.
            if (rankInfo.CanHero(selectedRank, creature))
            {
                selectionButton.interactable = true;
                var hero = selectedRank.GetHeroById(creature.id);
                if (hero == null)
                {
                    selectionButton.gameObject.GetComponentInChildren<Text>().text = Localization.Format("출전");
                    selectionButton.image.color = Color.white;
                    backgroundImage.color = new Color(1, 1, 1, 0.3f);
                }
                else
                {
                    selectionButton.gameObject.GetComponentInChildren<Text>().text = Localization.Format("출전 취소");
                    selectionButton.image.color = new Color32(255, 120, 120, 255);
                    backgroundImage.color = new Color32(243, 182, 182, 255);
                }
            }
            else
            {
                selectionButton.interactable = false;
                selectionButton.gameObject.GetComponentInChildren<Text>().text = Localization.Format("입장 제한");
                selectionButton.image.color = Color.white;
                backgroundImage.color = new Color(1, 1, 1, 0.3f);
            }
        }

        title.text = creature.userName;
        creatureIcon.creature = creature;
        creatureIcon.UpdateUI();

        UpdateSubInfo();
    }

    void UpdateSubInfo()
    {
        // In LevelUp and Equip modes the base name is shown only when the type agrees with field
        // presence: a Battle hero in the field, or a Rest hero outside it. Any mismatch shows a
        // yellow in-transit label.
        if (listType != ListType.Store && listType != ListType.Selection)
        {
            var isInField = SceneSingleton<BattleField>.Instance.IsInField(creature);
            if ((creature.type == Creature.Type.Battle && isInField) || (creature.type == Creature.Type.Rest && !isInField))
            {
                subInfo.text = creature.creatureBase.name;
            }
            else
            {
                subInfo.text = ColorExtension.ConvertColorText(Localization.Format("이동중"), "#FFFF00");
            }
        }
        else
        {
            subInfo.text = creature.creatureBase.name;
        }
    }

    void Update()
    {

    }

    public void OnTouchedAtkStatButton()
    {
        if (!levelUpAtkDim.enabled)
        {
            // Charges the cached price as a negative gold amount and raises the stat by the cached
            // gap, the same figures the dim check used.
            Player.main.AddJewel(-(double)currentAtkLvUpPrice, Jewel.Type.Gold);
            creature.UpStatAtk(currentLevelUpGap);
            SceneSingleton<ResourceManager>.Instance.PlayTouchSound();
            BotBlockPanel.CheckAndShow();
        }
    }
    public void OnTouchedVitStatButton()
    {
        if (!levelUpVitDim.enabled)
        {
            Player.main.AddJewel(-(double)currentVitLvUpPrice, Jewel.Type.Gold);
            creature.UpStatVit(currentLevelUpGap);
            SceneSingleton<ResourceManager>.Instance.PlayTouchSound();
            BotBlockPanel.CheckAndShow();
        }
    }

    /// <summary>
    /// Toggles this hero in the selected rank's list, matching by id because Selection rows hold
    /// copies. Adding needs CanHero and room below heroMax; with heroMax 3 and three entries, a
    /// message is shown and nothing changes. Removal is refused while only one entry remains.
    /// </summary>
    public void TouchedSelectionButton()
    {
        var selectedRank = Singleton<DataManager>.Instance.ranks[selectionRankType];
        var rankInfo = Singleton<DataManager>.Instance.rankInfos[selectionRankType];

        var hero = selectedRank.GetHeroById(creature.id);

        if (hero == null)
        {
            if (!rankInfo.CanHero(selectedRank, creature))
            {
                MFMsgBox.Show(Localization.Format("출전이 제한된 용사입니다"));
                return;
            }

            if (selectedRank.heroList.Count < rankInfo.heroMax)
            {
                selectedRank.heroList.Add(creature);
            }
            else
            {
                MFMsgBox.Show(Localization.Format("최대 {0}명까지 출전할 수 있습니다", rankInfo.heroMax));
            }
        }
        else
        {
            if (selectedRank.heroList.Count <= 1)
            {
                MFMsgBox.Show(Localization.Format("최소 1명 이상 출전해야 합니다"));
            }
            else
            {
                selectedRank.heroList.Remove(hero);
            }
        }

        UpdateUI();
    }
    public void TouchedEvent()
    {
        if (creature != null)
        {
            SingleInstanceUI<CreatureDetailPanel>.Instance.Show(SceneSingleton<UIOver>.Instance.popupContainer, creature);
        }
    }
}
