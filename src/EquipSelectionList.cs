/*
 * Lists the equipment one hero can put in one slot, led by the item worn there now. Show fills the
 * shared instance with the hero, the slot type and the worn item, then activates it. OnEnable
 * subscribes to hero updates and rebuilds the list through UpdateUI, and the base class draws rows
 * from what Equips returns. OnDisable undoes the subscription, the treasure bar push and the card.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// List to select an equip for a hero slot.
/// </summary>
public class EquipSelectionList : EquipDynamicList, IPressedBackKey {
    #region Fields

    public Text offensiveText;
    public Text defenceText;
    public Text exploreText;
    public GameObject noEquipPanel;

    EquipCard equipCard;
    Datas.Creature creature;
    Datas.EquipBase.Type equipType;
    Datas.Equip currentEquip;

    /// <summary>
    /// Found once among all loaded objects, inactive ones included, so Show works before the panel
    /// has ever been enabled.
    /// </summary>
    public static EquipSelectionList equipSelectionList;

    /// <summary>
    /// Rows for the base list, rebuilt on every UpdateUI with the worn item first.
    /// </summary>
    List<Datas.Equip> selectionEquips = new List<Datas.Equip>();

    #endregion Fields

    #region Public

    /// <summary>
    /// Shows the list for the hero and equip type.
    /// </summary>
    public static void Show(Datas.Creature creature, Datas.EquipBase.Type equipType) {
        if (equipSelectionList == null)
            equipSelectionList = Resources.FindObjectsOfTypeAll<EquipSelectionList>()[0];
        equipSelectionList.creature = creature;
        equipSelectionList.equipType = equipType;
        // Remembered so UpdatedHeroEvent can tell a slot change apart from other hero updates.
        equipSelectionList.currentEquip = creature.equipDictionarys[equipType];
        equipSelectionList.gameObject.SetActive(true);
        equipSelectionList.transform.SetAsLastSibling();
        SceneSingleton<ResourceManager>.Instance.PlayUISound("OpenSubPanel", 1f);
    }

    /// <summary>
    /// Hides this instance.
    /// </summary>
    public void Hide() {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides the list on the back key.
    /// </summary>
    public bool OnPressedBackKey() {
        Hide();
        // Returning true reports the back key as handled.
        return true;
    }

    #endregion Public

    #region Events

    void Awake() {
        // Destroys only the active children already under the content at start; inactive children
        // stay.
        foreach (Transform child in scrollRect.content) {
            if (child.gameObject.activeSelf)
                Destroy(child.gameObject);
        }
    }

    void OnEnable() {
        // Each push here is paired with the single pop in OnDisable.
        SceneSingleton<TreasureBar>.Instance.PushVisibleType(TreasureBar.VisibleType.Equip);
        Datas.Player.UpdatedHeroEvent += UpdatedHeroEvent;
        // The value (0, 1) scrolls the list to its top.
        scrollRect.normalizedPosition = new Vector2(0f, 1f);
        UpdateUI();
    }

    void OnDisable() {
        SceneSingleton<TreasureBar>.Instance.PopVisibleType();
        Datas.Player.UpdatedHeroEvent -= UpdatedHeroEvent;
        if (equipCard != null) {
            equipCard.Hide(false);
            equipCard = null;
        }
        ClearItems();
    }

    void UpdatedHeroEvent(Datas.Creature creature) {
        if (creature != this.creature)
            return;
        // Reference comparison: if the slot now holds another item or none, the list is stale and
        // closes; otherwise only the points may have changed.
        if (creature.equipDictionarys[equipType] != currentEquip)
            Hide();
        else
            UpdateDescription();
    }

    #endregion Events

    #region Overrides

    protected override List<Datas.Equip> Equips() {
        return selectionEquips;
    }

    protected override EquipListItem.ListType EquipListType() {
        return EquipListItem.ListType.Equipping;
    }

    protected override Datas.Creature EquippingHero() {
        return creature;
    }

    protected override void UpdateUI() {
        // Skips an enable that happens before Show has set a hero.
        if (creature == null)
            return;

        UpdateDescription();
        selectionEquips.Clear();

        var equipped = creature.equipDictionarys[equipType];
        if (equipped != null) {
            if (equipCard == null)
                equipCard = EquipCard.ShowOnTop(equipped, 0.53f, EquipCard.OpenType.EquippingShow, false, false);
            selectionEquips.Add(equipped);
        } else if (equipCard != null) {
            equipCard.Hide(false);
            equipCard = null;
        }

        // Sorts the player's shared list in place, which sets the order of the rows after the worn
        // item.
        Datas.Player.main.equips.Sort(Datas.Equip.SelectionCompare);
        int count = 0;
        foreach (var equip in Datas.Player.main.equips) {
            // Keeps unlocked items of this slot type that the hero can wear and that this hero
            // does not already wear; items on other heroes still pass.
            if ((long)equip.equipHeroId != (long)creature.id
                && (bool)equip.isOpen
                && equip.equipBase.type == equipType
                && creature.creatureBase.CanEquip(equip)) {
                count++;
                selectionEquips.Add(equip);
            }
        }

        // count leaves out the worn item, so one worn item and no others still shows the notice.
        noEquipPanel.SetActive(count == 0);
        if (noEquipPanel.gameObject.activeSelf) {
            string typeName = Datas.EquipBase.GetTypeName(equipType);
            noEquipPanel.GetComponent<Text>().text = Localization.Format("장착 가능한 장비가 없습니다({0})", typeName);
        }
        base.UpdateUI();
    }

    #endregion Overrides

    #region Private

    void UpdateDescription() {
        // Each point passes through CurrencyConverter before it goes into its localized label.
        offensiveText.text = Localization.Format("전투 {0}", CurrencyConverter.ToExtensionCurrencyString(creature.offensivePoint));
        defenceText.text = Localization.Format("생존 {0}", CurrencyConverter.ToExtensionCurrencyString(creature.defencePoint));
        exploreText.text = Localization.Format("탐험 {0}", CurrencyConverter.ToExtensionCurrencyString(creature.explorePoint));
    }

    #endregion Private
}
