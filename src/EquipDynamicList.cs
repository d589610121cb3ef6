/*
 * Runs a virtualized vertical list of equipment in which only rows near the viewport hold a pooled
 * EquipListItem, while the other slots in equipListItems stay null. UpdateUI resizes the slot list
 * to match Equips() and marks existing rows for rebinding. It then sets the content height and the
 * number of rows to fill, and fills the visible window. Update repeats that fill whenever the
 * scroll position moves. Subclasses supply the data, list type, hero and touch handler through the
 * virtual methods.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class EquipDynamicList : MonoBehaviour
{
    public ScrollRect scrollRect;

    /// <summary>
    /// Rows filled per pass: viewport height divided by itemHeight, rounded up, plus three spare
    /// rows so that partly visible rows at both edges are covered.
    /// </summary>
    protected int visibleItemCount;
    protected float itemHeight = 140;

    /// <summary>
    /// Scroll position last handled by CheckItemsInScreen. float.MaxValue never equals a normalized
    /// position, so after a clear the next Update always refills.
    /// </summary>
    protected float currentScrollPositionY = float.MaxValue;
   
    /// <summary>
    /// One slot per equip, in Equips() order. A null slot has no pooled row yet.
    /// </summary>
    protected List<EquipListItem> equipListItems = new List<EquipListItem>();

    protected void AddEquip(Datas.Equip equip, int index)
    {
        // The new slot starts null and gets a row only when it scrolls into view. UpdateUI then
        // rebinds the rows that shifted down by one index.
        equipListItems.Insert(index, null);

        UpdateUI();
    }

    protected void RemoveEquip(Datas.Equip equip)
    {
        for (int i = 0; i < equipListItems.Count; ++i)
        {
            if (equipListItems[i] != null && equipListItems[i].equip == equip)
            {
                // Only a slot that already holds a row can match here. Its row goes back to the
                // pool before the slot is dropped.
                equipListItems[i].PushItemInPool();
                equipListItems.RemoveAt(i);

                UpdateUI();
                break;
            }
        }
    }

    protected void ClearItems()
    {
        currentScrollPositionY = float.MaxValue;

        for (int i = 0; i < equipListItems.Count; ++i)
        {
            if (equipListItems[i] != null)
            {
                equipListItems[i].PushItemInPool();
            }
        }
        equipListItems.Clear();
    }

    protected virtual List<Datas.Equip> Equips()
    {
        return null;
    }

    protected virtual EquipListItem.ListType EquipListType()
    {
        return EquipListItem.ListType.Manage;
    }

    protected virtual Datas.Creature EquippingHero()
    {
        return null;
    }

    protected virtual void TouchedEquipButton(Datas.Equip equip)
    {

    }

    protected virtual void UpdateUI()
    {
        for (int i = 0; i < Equips().Count; ++i)
        {
            if (i < equipListItems.Count)
            {
                if (equipListItems[i] != null)
                {
                    // Clearing isInit makes CheckItemsInScreen rebind this row, because the equip
                    // at index i may have changed.
                    equipListItems[i].isInit = false;
                }
            }
            else
            {
                equipListItems.Add(null);
            }
        }

        if (equipListItems.Count > Equips().Count)
        {
            for (int i = Equips().Count; i < equipListItems.Count; ++i)
            {
                if (equipListItems[i] != null)
                {
                    equipListItems[i].PushItemInPool();
                }
            }
            // Trailing slots are removed after their rows were pooled, so the list length ends
            // equal to Equips().Count.
            equipListItems.RemoveRange(Equips().Count, equipListItems.Count - Equips().Count);
        }

        scrollRect.content.sizeDelta = new Vector2(scrollRect.content.sizeDelta.x, itemHeight * equipListItems.Count);
        // Example: a 700-high viewport with itemHeight 140 gives 5 + 3 = 8 rows.
        visibleItemCount = Mathf.CeilToInt(((RectTransform)scrollRect.transform).rect.height / itemHeight) + 3;

        CheckItemsInScreen();
    }

    private void CheckItemsInScreen()
    {
        if (itemHeight == 0)
        {
            return;
        }

        currentScrollPositionY = scrollRect.verticalNormalizedPosition;

        // verticalNormalizedPosition is 1 at the top and 0 at the bottom, so (position - 1) times
        // the scrollable height gives the distance from the top as zero or a negative number.
        // Example: content 2800, viewport 700 and position 0.5 give 2100 * -0.5 = -1050.
        float scrollOffsetY = (scrollRect.content.sizeDelta.y - ((RectTransform)scrollRect.transform).rect.height) * (currentScrollPositionY - 1);
        // Overscroll past the top pushes the position above 1, and the offset is clamped back to
        // the first row.
        if (scrollOffsetY > 0)
        {
            scrollOffsetY = 0;
        }

        // Index of the first visible row: 1050 / 140 = 7.5, truncated to 7.
        int listIndex = (int)Mathf.Abs(scrollOffsetY / itemHeight);
        for (int i = listIndex; i < listIndex + visibleItemCount; ++i)
        {
            if (i >= equipListItems.Count)
            {
                break;
            }

            if (i >= Equips().Count)
            {
                break;
            }


            if (equipListItems[i] == null)
            {
                equipListItems[i] = EquipListItem.PopItemInPool();
            }

            if (!equipListItems[i].isInit)
            {


                Datas.Equip equip = Equips()[i];
                EquipListItem item = equipListItems[i];
                // Rows are placed absolutely, with row i at i * itemHeight down from the top of
                // the content.
                item.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -i * itemHeight);

                // For Equipping lists, an equip already on the hero gets only the hero. Any other
                // equip also gets a deep copy of the hero, so the original hero object is never
                // handed over as the changed one.
                if (EquipListType() == EquipListItem.ListType.Equipping)
                {
                    var creatureHero = EquippingHero();
                    Datas.Creature changedHero = null;
                    if (creatureHero != null)
                        changedHero = (Datas.Creature)creatureHero.DeepCopy();

                    if (creatureHero != null && equip.equipHeroId == creatureHero.id)
                    {
                        item.SetEquip(equip, scrollRect.content, EquipListType(), TouchedEquipButton, creatureHero);
                    }
                    else
                    {
                        item.SetEquip(equip, scrollRect.content, EquipListType(), TouchedEquipButton, creatureHero, changedHero);
                    }
                }
                else
                {
                    item.SetEquip(equip, scrollRect.content, EquipListType(), TouchedEquipButton);
                }
            }
        }
    }

    protected virtual void Update()
    {
        // Frames where the scroll position has not changed do no work.
        if (currentScrollPositionY == scrollRect.verticalNormalizedPosition)
        {
            return;
        }

        CheckItemsInScreen();
    }
}
