/*
 * Drives re-rolling of one property of a chosen item. The player picks an item through the
 * selection panel, picks one of its property rows, and then chooses between two rolled results or
 * keeps the original. UpdateUI rebuilds every row, the material counter, the button state and the
 * highlight from equip and selectOptionIndex. It runs again whenever the player's equip-updated
 * event names the same equip. Once an item has been enchanted on one property, only that row stays
 * selectable. Rolls are made on deep copies, and only the accepted key and value are written back
 * to the owned item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Datas;

public class EnchantPanel : MonoBehaviour
{
    /// <summary>
    /// Card for equip. HideCard destroys the card immediately and clears both fields.
    /// </summary>
    EquipCard equipCard;
    Equip equip;

    public RectTransform selectionBox;
    public List<Text> optionTexts = new List<Text>();
    public List<EventTrigger> optionInfoTriggers = new List<EventTrigger>();

    public Text selectOptionText;
    public Image materialIcon;
    public Text materialText;
    public Button enchantButton;
    public Text enchantButtonText;
    public RectTransform equipCardTransform;

    /// <summary>
    /// Row of the property to re-roll. UpdateUI forces it to equip.enchantIndex when that is 0 or
    /// more, and it indexes optionTexts, so it must stay below optionTexts.Count.
    /// </summary>
    int selectOptionIndex;

    void Awake()
    {
        for(int i = 0;i < optionTexts.Count;i++)
        {
            // Copies the loop variable so that each listener captures its own row index instead of
            // the shared i.
            var optionIndex = i;
            optionTexts[i].GetComponent<Button>().onClick.AddListener(() => { TouchedOptionButton(optionIndex); });
        }
    }

    void OnEnable()
    {
        // Drops any item from an earlier opening, so the panel starts with no item and a disabled
        // button.
        HideCard();
        selectOptionIndex = 0;
        UpdateUI();
        // Subscribed here and removed in OnDisable, so a hidden panel does not react to equip
        // changes.
        Player.UpdatedEquipEvent += UpdatedEquipEvent;
    }

    void OnDisable()
    {
        HideCard();
        Player.UpdatedEquipEvent -= UpdatedEquipEvent;
    }

    void UpdatedEquipEvent(Equip equip)
    {
        // Reference comparison, so updates for other items are ignored.
        if(equip == this.equip)
            UpdateUI();
    }

    void HideCard()
    {
        equip = null;
        if(equipCard != null)
        {
            equipCard.Hide(true);
            equipCard = null;
        }
    }

    void UpdateUI()
    {
        if(equip == null)
        {
            foreach (var optionText in optionTexts)
                optionText.gameObject.SetActive(false);
            selectOptionText.gameObject.SetActive(false);
            selectionBox.gameObject.SetActive(false);

            materialIcon.gameObject.SetActive(false);
            materialText.gameObject.SetActive(false);
            enchantButton.interactable = false;
            enchantButtonText.text = Localization.Format("마법부여");
        }
        else
        {
            // An item that is already enchanted locks the selection onto its enchanted row,
            // whatever row the player tapped.
            if(equip.enchantIndex >= 0)
                selectOptionIndex = equip.enchantIndex;
            materialIcon.gameObject.SetActive(true);
            materialText.gameObject.SetActive(true);
            selectOptionText.gameObject.SetActive(true);
            selectionBox.gameObject.SetActive(true);

            for (int i = 0; i < optionTexts.Count; i++)
            {
                // Rows past the length of either list are hidden. An item with three properties
                // leaves a fourth row inactive.
                if (i < equip.abilityKeys.Count && i < equip.calculatedAbilityValues.Count)
                {
                    var text = Ability.GetDisplayText(equip.abilityKeys[i], equip.calculatedAbilityValues[i]
                        , false, equip.equipBase.type == EquipBase.Type.Skin);
                    // Rows whose base option key is "rand" get an orange asterisk, the same marker
                    // that EquipCard uses.
                    if (equip.equipBase.GetOptionKey(i) == "rand")
                        text += "<color=#DD9900>*</color>";
                    optionTexts[i].text = text;
                    optionTexts[i].gameObject.SetActive(true);

                    // On an already enchanted item, every other row becomes untappable and loses
                    // its info trigger.
                    if (equip.enchantIndex >= 0 && equip.enchantIndex != i)
                    {
                        optionTexts[i].GetComponent<Button>().interactable = false;
                        optionInfoTriggers[i].gameObject.SetActive(false);
                    }
                    else
                    {
                        optionTexts[i].GetComponent<Button>().interactable = true;
                        optionInfoTriggers[i].gameObject.SetActive(true);
                    }
                }
                else
                    optionTexts[i].gameObject.SetActive(false);
            }

            var material = equip.GetEnchantMaterial();
            materialIcon.sprite = material.GetIconSprite();
            var hasCount = Player.main.GetMaterial(material.GetFullCode());
            var requireCount = equip.GetEnchantMaterialCount();
            var hasColorCode = "#777777";
            // The owned count is grey until it reaches the requirement, then it takes the
            // material's colour. For example, owning 3 of 5 shows a grey 3/5, disables the button
            // and switches it to the shortage label.
            if (hasCount >= requireCount)
                hasColorCode = material.GetColor().ConvertToHex();
            var countText = string.Format("<color={0}>{1}</color>/{2}", hasColorCode, hasCount, requireCount);
            materialText.text = material.GetTitle() + countText;
            materialText.color = material.GetColor();

            enchantButton.interactable = hasCount >= requireCount;
            enchantButtonText.text = enchantButton.interactable ? Localization.Format("마법부여") : Localization.Format("재료부족");

            // Moves the highlight box onto the selected row by copying that row's anchored
            // position.
            selectionBox.anchoredPosition = ((RectTransform)optionTexts[selectOptionIndex].transform).anchoredPosition;
        }
    }

    public void TouchedSelectionEquipButton()
    {
        // After a pick, the previous card is destroyed and the new item gets a card under
        // equipCardTransform. The row selection then resets to the first property before the
        // refresh.
        EnchantSelectionPanel.Show((equip) => { HideCard(); this.equip = equip; equipCard = EquipCard.Create(equip, new Vector2(0, 0), equipCardTransform
                        , EquipCard.OpenType.Show, false, false); selectOptionIndex = 0; UpdateUI(); });
    }

    public void TouchedOptionButton(int index)
    {
        selectOptionIndex = index;
        UpdateUI();
    }

    public void TouchedEnchantButton()
    {
        // Precondition: equip is set. The button can only be tapped once an item is chosen and
        // enough material is owned.
        MFMsgBox.ShowOkCancel(Localization.Format("'{0}'속성에\n마법부여를 하시겠습니까?", Ability.GetDisplayName(equip.abilityKeys[selectOptionIndex]))
            , string.Empty, (alertOk) => {
                if (alertOk)
                {
                    var nextEquips = new List<Equip>();
                    var nextTitles = new List<string>();
                    // Candidate property keys for this row. Up to two distinct keys are drawn, one
                    // for each result.
                    var diceKeys = equip.GetDiceOptionKeys(selectOptionIndex);
                    for (int i = 0; i < 2; i++)
                    {
                        var key = diceKeys[UnityEngine.Random.Range(0, diceKeys.Count)];
                        // Each drawn key is removed while more than one candidate remains. Two or
                        // more candidates therefore give two different keys, and a single
                        // candidate is used for both results.
                        if (diceKeys.Count > 1)
                            diceKeys.Remove(key);
                        // The roll is made on a deep copy, so the owned item keeps its value until
                        // the player accepts a result.
                        var nextEquip = equip.DeepCopy() as Equip;
                        nextEquip.ThrowDiceOption(selectOptionIndex, key);
                        nextEquip.CalculateAbility();
                        var title = Ability.GetDisplayText(nextEquip.abilityKeys[selectOptionIndex]
                            , nextEquip.calculatedAbilityValues[selectOptionIndex], false, equip.equipBase.type == EquipBase.Type.Skin);
                        
                        nextEquips.Add(nextEquip);
                        nextTitles.Add(title);
                    }

                    // Current value text, captured before any change. The confirm panel shows it
                    // as the comparison line.
                    var previous = Ability.GetDisplayText(equip.abilityKeys[selectOptionIndex], equip.calculatedAbilityValues[selectOptionIndex]
                        , false, equip.equipBase.type == EquipBase.Type.Skin);

                    // Receives two callbacks. One counts the enchant on the item and refreshes the
                    // panel. The other plays a sound and opens the choice between the two rolled
                    // results.
                    DataManager.Instance.SaveWithServerRetry(
                        () => {
                            equip.EnchantCountUp();
                            UpdateUI();
                        },
                        () => {
                            ResourceManager.Instance.PlayUISound("ShowEquip");
                            EnchantConfirmPanel.Show(previous, nextTitles, (selectedIndex) => {
                                // A negative index means the player declined and the property
                                // stays as it was. Otherwise only the chosen copy's key and raw
                                // value for this row are copied into the owned item, which is then
                                // saved.
                                if (selectedIndex >= 0)
                                {
                                    equip.EnchantOption(selectOptionIndex, nextEquips[selectedIndex].abilityKeys[selectOptionIndex]
                                        , nextEquips[selectedIndex].abilityValues[selectOptionIndex]);
                                    DataManager.Instance.SaveWithServer(true);
                                }
                            });
                        });
                }
        });
    }

    public void TouchedOptionInfoButton(int index)
    {
        string buildText = string.Empty;
        // Two scratch copies are used. For each candidate key, the same row of both copies gets
        // that key. One copy gets the value ThrowDiceOptionValue returns for the range minimum and
        // the other the value for the range maximum. Both are recalculated, so the displayed
        // values include whatever CalculateAbility applies.
        Equip minEquip = equip.DeepCopy() as Equip;
        Equip maxEquip = equip.DeepCopy() as Equip;
        var diceKeys = equip.GetDiceOptionKeys(index);
        foreach(var key in diceKeys)
        {
            minEquip.abilityKeys[index] = key;
            minEquip.abilityValues[index] = equip.ThrowDiceOptionValue(index, key, equip.GetOptionRangeMin());
            maxEquip.abilityKeys[index] = key;
            maxEquip.abilityValues[index] = equip.ThrowDiceOptionValue(index, key, equip.GetOptionRangeMax());
            minEquip.CalculateAbility();
            maxEquip.CalculateAbility();
            var nameText = Ability.GetDisplayName(minEquip.abilityKeys[index]);
            var minValueText = Ability.GetDisplayValue(minEquip.abilityKeys[index]
                , minEquip.calculatedAbilityValues[index], false, equip.equipBase.type == EquipBase.Type.Skin);
            var maxValueText = Ability.GetDisplayValue(maxEquip.abilityKeys[index]
                , maxEquip.calculatedAbilityValues[index], false, equip.equipBase.type == EquipBase.Type.Skin);
            // If both ends display the same text, one value is shown. Otherwise the line reads
            // name, low value, "~", high value.
            if (minValueText == maxValueText)
                buildText += string.Concat(nameText, " ", maxValueText);
            else
                buildText += nameText + " " + minValueText + "~" + maxValueText;
            buildText += "\n";
        }

        // Opens the candidate list, one key per line, as a popup at the tapped row's position.
        SimpleInfoPopup.Instance.Show(optionTexts[index].transform.position, null
            , Localization.Format("마법부여 효과")
            , buildText, new Color32(135, 0, 255, 255), 400);
    }
}
