/*
 * Static Show finds the panel once, activates it and stores the callback. Activation runs
 * OnEnable, which rebuilds the filtered list that the base class draws through the Equips
 * override. A touched item goes to the stored callback and the panel hides, and hiding clears the
 * drawn items.
 */
using System;
using System.Collections.Generic;
using Datas;
using UnityEngine;
using UnityEngine.UI;

public class EnchantSelectionPanel : EquipDynamicList, IPressedBackKey
{

	public GameObject noEquipPanel;
	private Action<Equip> CompletedSelect;
	private readonly List<Equip> selectionEquips = new List<Equip>();
	#region UI
	public static EnchantSelectionPanel enchantSelectionPanel;
	public static void Show(Action<Equip> CompletedSelect)
	{
		// FindObjectsOfTypeAll also returns inactive objects, so the hidden panel is found;
		// indexing [0] throws if none exists.
		if(enchantSelectionPanel == null) enchantSelectionPanel = Resources.FindObjectsOfTypeAll<EnchantSelectionPanel>()[0];
		enchantSelectionPanel.gameObject.SetActive(true);
		enchantSelectionPanel.CompletedSelect = CompletedSelect;
		enchantSelectionPanel.transform.SetAsLastSibling();
		SceneSingleton<ResourceManager>.Instance.PlayUISound("OpenSubPanel");
	}
	#endregion

	private void Awake()
	{
		foreach(Transform child in scrollRect.content)
		{
			// Inactive children are kept.
			if(child.gameObject.activeSelf) Destroy(child.gameObject);
		}
	}

	void OnEnable()
	{
		SceneSingleton<TreasureBar>.Instance.PushVisibleType(TreasureBar.VisibleType.Equip);
		scrollRect.normalizedPosition = new Vector2(0f, 1f);
		UpdateUI();
	}

	void OnDisable()
	{
		SceneSingleton<TreasureBar>.Instance.PopVisibleType();
		ClearItems();
	}

	public bool OnPressedBackKey()
	{
		Hide();
		return true;
	}
	
	protected override List<Equip> Equips()
	{ 
		return selectionEquips;
	}

	protected override EquipListItem.ListType EquipListType()
	{
		return EquipListItem.ListType.Enchant;
	}

	protected override void UpdateUI()
	{
		selectionEquips.Clear();	
		// Sorts the player's own list in place, so its order changes for all its users.
		Player.main.equips.Sort(Equip.GradeCompare);
		foreach(Equip equip in Player.main.equips)
		{
			if(equip.isOpen && equip.equipBase.grade >= EquipBase.Grade.Common && equip.equipBase.type != EquipBase.Type.Pet)
			{
				selectionEquips.Add(equip);
			}
		}

		noEquipPanel.SetActive(selectionEquips.Count == 0);
		base.UpdateUI();
	}

	public void Hide() {
		gameObject.SetActive(false);
	}

	protected override void TouchedEquipButton(Equip equip)
	{
		// With a null callback the panel still hides.
		if(CompletedSelect != null) CompletedSelect(equip);
		Hide();
	}
}
