/*
 * Currency strip made of TreasureItem cells looked up by jewel type. A stack of visible types
 * decides which cells show, so a screen can push its own set and pop back to the previous one.
 * Player events refresh the cell labels, spawn TextUp floats over visible cells, and queue colored
 * gain messages and sounds through TopPanel. It also turns icon positions into world points for
 * other code.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Datas;


public class TreasureBar : SceneSingleton<TreasureBar> {
	/// <summary>
	/// Each value selects a fixed set of currencies in SetVisibleType.
	/// </summary>
	public enum VisibleType {
		Normal,
		Equip,
		UpGrade
    }

	public List<TreasureItem> treasureItems;
    private Dictionary<Jewel.Type, TreasureItem> _treasures;
	/// <summary>
	/// Built on first access from treasureItems and keyed by type. A later item with the same type
	/// replaces an earlier one, and changes made to the list afterwards are not picked up.
	/// </summary>
	private Dictionary<Jewel.Type, TreasureItem> treasures {
		get {
			if (_treasures == null) {
				_treasures = new Dictionary<Jewel.Type, TreasureItem>();
				foreach (TreasureItem item in treasureItems) {
					_treasures[item.treasureType] = item;
				}
			}
			return _treasures;
		}
	}

	/// <summary>
	/// OnEnable pushes Normal, so the base set is in place before any screen pushes its own.
	/// </summary>
	private Stack<VisibleType> visibleTypeStack = new Stack<VisibleType>();

    private void Start () {
		foreach (TreasureItem item in treasureItems) {
			item.textUI.color = ResourceManager.Instance.GetJewelColor(item.treasureType);
			item.iconImage.sprite = ResourceManager.Instance.GetJewelSprite(item.treasureType);
		}

		UpdateAll();
	}

    private void OnEnable() {
        Player.AddedJewelEvent += this.AddedJewelEvent;
        Player.UpdatedMaterialEvent += this.UpdatedMaterialEvent;
		Player.AddedEquipEvent += this.AddedEquipEvent;
        this.PushVisibleType(VisibleType.Normal);
    }

    private void OnDisable() {
        Player.AddedJewelEvent -= this.AddedJewelEvent;
        Player.UpdatedMaterialEvent -= this.UpdatedMaterialEvent;
		Player.AddedEquipEvent -= this.AddedEquipEvent;
    }

    public void UpdateAll() {
        foreach (TreasureItem treasureItem in treasures.Values) {
            // Passing 0 only refreshes each label's text; floats, sounds and notifications happen
            // only for positive values.
            this.AddedJewelEvent(treasureItem.treasureType, string.Empty, 0);
        }
	}

	public void ShowTreasures (List<Jewel.Type> treasureTypes) {
		foreach (TreasureItem item in treasures.Values) {
			item.gameObject.SetActive(false);
		}

		foreach (Jewel.Type type in treasureTypes) {
			// Every listed type must have a TreasureItem, or the lookup throws.
			treasures[type].gameObject.SetActive(true);
		}
	}

	private void SetVisibleType (VisibleType type) {
		if (type == VisibleType.Normal) {
			ShowTreasures(new List<Jewel.Type> { Jewel.Type.Gold, Jewel.Type.HeroScroll, Jewel.Type.HeroBook, Jewel.Type.EquipPiece, Jewel.Type.SkyStone, Jewel.Type.Diamond });
		} else if (type == VisibleType.Equip) {
			ShowTreasures(new List<Jewel.Type> { Jewel.Type.Gold, Jewel.Type.EquipPiece, Jewel.Type.WpnStone, Jewel.Type.ArmStone, Jewel.Type.AccStone, Jewel.Type.SkyStone, Jewel.Type.Diamond });
		} else if (type == VisibleType.UpGrade) {
            ShowTreasures(new List<Jewel.Type> { Jewel.Type.Gold, Jewel.Type.HeroBook, Jewel.Type.WpnStone, Jewel.Type.ArmStone, Jewel.Type.AccStone, Jewel.Type.SkyStone, Jewel.Type.Diamond });
        }
    }

	public void ReplaceVisibleType (VisibleType type) {
        // Swaps the top entry, so the stack depth stays the same unless the stack was empty.
        if (this.visibleTypeStack.Count > 0) {
            this.visibleTypeStack.Pop();
        }
        this.visibleTypeStack.Push(type);
        this.SetVisibleType(type);
    }

    public void PushVisibleType(VisibleType type) {
        this.visibleTypeStack.Push(type);
        this.SetVisibleType(type);
    }

	public void PopVisibleType () {
        // Needs at least two entries. After popping, the new top is reapplied, e.g. with Normal
        // and then Equip pushed, a pop shows Normal again; with fewer entries Pop or Peek throws.
        this.visibleTypeStack.Pop();
        this.SetVisibleType(this.visibleTypeStack.Peek());
	}

    private void AddedJewelEvent(Jewel.Type jewelType, string jewelCode, double value) {
        bool hasItem = treasures.ContainsKey(jewelType);
        if (hasItem) {
            treasures[jewelType].textUI.text = Player.main.GetJewelString(jewelType);
        }

        if (value > 0) {
            // Types without a cell still notify: PetPiece gets a message and a sound even though
            // it has no cell.
            if (hasItem || jewelType == Jewel.Type.PetPiece) {
                if (hasItem) {
                    TreasureItem item = treasures[jewelType];
                    // A float appears only over a cell that is currently shown.
                    if (item.gameObject.activeSelf) {
                        TextUp.CreateTreasureUp(jewelType, value, item.iconImage.transform, item.iconImage.transform.position);
                    }
                }

                // Gold plays a sound but queues no notification text.
                if (jewelType == Jewel.Type.Gold) {
                    ResourceManager.Instance.PlayUISound("PickGold");
                } else {
                    string typeName = Jewel.GetName(jewelType, jewelCode);
                    string typeAddedText = (Localization.Format("+ {0} {1}개", typeName, value)).ConvertColorText(Jewel.GetColor(jewelType));
                    TopPanel.Instance.AddNotificationText(typeAddedText);
                    ResourceManager.Instance.PlayUISound("PickTreasure");
                }
            }
        }
    }

    private void UpdatedMaterialEvent(string code, double value) {
        if (value > 0) {
            // Material gains only queue a message and play a sound; there is no material cell.
            Datas.Material material = new Datas.Material(code);
            string text = (Localization.Format("+ {0} {1}개", material.GetTitle(), value)).ConvertColorText(material.GetColor());
            TopPanel.Instance.AddNotificationText(text);
            ResourceManager.Instance.PlayUISound("PickTreasure");
        }
    }

	private void AddedEquipEvent(Equip equip) {
		// The grade is used as an index into gradeColors, so every grade needs an entry.
		Color gradeColor = ResourceManager.Instance.gradeColors[(int)equip.equipBase.grade];
        string text = (Localization.Format("신규 장비가 장비가방에 추가되었습니다.")).ConvertColorText(gradeColor);
        TopPanel.Instance.AddNotificationText(text);
        ResourceManager.Instance.PlayUISound("PickTreasure");
	}

    public Vector2 GetTreasureIconWorldPosition(Jewel.Type treasureType) {
        if (treasures.ContainsKey(treasureType)) {
            // Treats the icon's position as a screen point and converts it with the main camera.
            // Types without a cell fall back to the bar's center.
            return Camera.main.ScreenToWorldPoint(treasures[treasureType].iconImage.transform.position);
        }
        return this.GetCenterWorldPosition();
    }

	public Vector2 GetCenterWorldPosition() {
		return Camera.main.ScreenToWorldPoint(this.transform.position);
	}
}
