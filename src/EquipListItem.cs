/*
 * Drives one pooled row of an equipment list. It binds an Equip to the row, lays out buttons and
 * stat texts for the list mode, and wires the buy, acquire, level-up, grade-up, equip and
 * disassembly actions. Rows come from PoolingSystem through PopItemInPool, are filled by SetEquip
 * (which runs UpdateUI and, once per binding, Init for the store buy button), and go back with
 * PushItemInPool. While enabled, the row listens to Player.UpdatedEquipEvent and redraws only for
 * its own Equip instance. Level-up and disassembly are hold-to-confirm: the Down/Up/Exit handlers
 * set flags that Update turns into a filling progress bar.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using CodeStage.AntiCheat.ObscuredTypes;
using Datas;

public class EquipListItem : MonoBehaviour
{
	/// <summary>
	/// Display mode of the row. UpdateUI and TouchedEvent handle Manage in their final else
	/// branches, together with any mode not tested by name.
	/// </summary>
	public enum ListType
	{
		Manage,
		Equipping,
		Store,
		Enchant,
	}

	public Equip equip;
	EquipIcon equipIcon;
	public Image backgroundImage;
	public Image selectionImage;
	public Text title;
	public Text equippingText;
	public Button disassemblyButton;
	public Text disassemblyButtonText;
	public Button equipButton;
	public Text equipButtonText;
	public BuyButton levelUpButton;
	public BuyButton buyButton;
	public LayoutElement levelUpButtonLayout;
	public Image progressBack;
	public Transform descriptionPanel;
	public Text offensiveText;
	public Text defenceText;
	public Text exploreText;
	/// <summary>
	/// True once Init has run for the current binding. SetEquip and PopItemInPool clear it so that
	/// a reused row rebuilds its buy button.
	/// </summary>
	public bool isInit;
	ListType listType;
	/// <summary>
	/// Hero the Equipping list works on. TestEquipChange is tried on cloneCreature so its points
	/// can be compared against this hero. When cloneCreature is null, the Equipping row shows an
	/// unequip button instead.
	/// </summary>
	Creature targetCreature;
	Creature cloneCreature;

	/// <summary>
	/// Hold flags for the long-press buttons. While either is set, Update advances the shared
	/// progressBack fill.
	/// </summary>
	bool pressedDisassemblyButton;
	bool pressedLevelUpButton;

	/// <summary>
	/// Optional callback that TouchedEquipButton runs with the bound equip as its last step, in
	/// every list mode.
	/// </summary>
	System.Action<Equip> EquipButtonAction;

	void Awake()
	{
		// The icon sits in a nested instance under the child named EquipIcon. It is resolved once
		// here so UpdateUI can rebind it for each equip.
		equipIcon = transform.Find("EquipIcon").GetComponent<NestedInstance>().Init<EquipIcon>();
	}

	static EquipListItem Create()
	{
		// Loads and instantiates the prefab from Resources whenever the pool is empty.
		GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/UI/EquipListItemSimple"));
		EquipListItem item = go.GetComponent<EquipListItem>();
		item.isInit = false;
		return item;
	}

	public static EquipListItem PopItemInPool()
	{
		EquipListItem item = null;

		// Reuses a pooled row when one exists. In both cases the row is returned inactive, and
		// SetEquip activates it after parenting.
		if (PoolingSystem.Instance.equipListItems.Count > 0)
		{
			item = PoolingSystem.Instance.equipListItems.Pop();
			item.isInit = false;
		}
		else
		{
			item = Create();
		}

		item.gameObject.SetActive(false);
		return item;
	}

	public void PushItemInPool()
	{
		if (gameObject == null)
			return;

		// The Contains check keeps a row from being pushed twice, which would let two
		// PopItemInPool calls hand out the same row.
		if (PoolingSystem.Instance.equipListItems.Contains(this) == false)
		{
			PoolingSystem.Instance.equipListItems.Push(this);
		}

		gameObject.SetActive(false);
	}

	/// <summary>
	/// Binds the row to an equip and a mode, clears any half-finished hold progress left from a
	/// previous use, then shows and redraws the row. The callback and both creatures are
	/// overwritten on every call, so omitted arguments clear the values from the row's last
	/// binding.
	/// </summary>
	public void SetEquip(Equip equip, Transform parent, ListType listType, System.Action<Equip> EquipButtonAction = null, Creature targetCreature = null, Creature cloneCreature = null)
	{
		this.equip = equip;
		this.listType = listType;
		this.targetCreature = targetCreature;
		this.cloneCreature = cloneCreature;
		this.isInit = false;

		progressBack.fillAmount = 0;
		progressBack.gameObject.SetActive(false);
		pressedDisassemblyButton = false;
		pressedLevelUpButton = false;

		this.EquipButtonAction = EquipButtonAction;
		// Passing false keeps the row's local layout values rather than its world position under
		// the new parent.
		this.gameObject.transform.SetParent(parent, false);
		this.gameObject.SetActive(true);
		UpdateUI();
	}

	/// <summary>
	/// Builds the buy button only for Store rows; other modes are simply marked initialised. It
	/// does nothing while equip is null and runs once per binding, because isInit stays true until
	/// SetEquip or PopItemInPool clears it.
	/// </summary>
	void Init()
	{
		if (this.isInit == false)
		{
			if (equip != null)
			{
				this.isInit = true;

				if (listType == ListType.Store)
				{
					switch (equip.equipBase.type)
					{
						case EquipBase.Type.Pet:
							// The price is set up on a clone so the equip base's shared
							// buyUpgradeBase is not changed.
							UpgradeBase buyUpgradeBase = (UpgradeBase)equip.equipBase.buyUpgradeBase.Clone();

							// An even hiddenLv prices the pet in Diamond and an odd one in
							// SkyStone; for example, hiddenLv 3 gives SkyStone.
							if (equip.hiddenLv % 2 == 0)
							{
								buyUpgradeBase.jewelType = Jewel.Type.Diamond;
							}
							else
							{
								buyUpgradeBase.jewelType = Jewel.Type.SkyStone;
							}

							UpgradeBase upgradeBase = buyUpgradeBase;
							// The price seed is scaled by grade minus 3, so grade 4 keeps the seed
							// and grade 5 doubles it.
							upgradeBase.priceSeed = upgradeBase.priceSeed * (equip.equipBase.grade - 3);

							buyButton.Init(upgradeBase, () =>
							{
								if (equip.equipBase.IsFullPetPiece())
								{
									MFMsgBox.Show(Localization.Format("{0} 조각은 더이상 보유할 수 없습니다.", equip.equipBase.ColorName()));
								}
								else
								{
									// Buying a pet grants pet pieces counted by
									// upgradeBase.GetValue(-1), not the Equip itself. The store
									// entry is removed only in the after-action that follows
									// confirmation.
									Jewel jewel = new Jewel(Jewel.Type.PetPiece, equip.equipBase.GetPetCode(), upgradeBase.GetValue(-1), "StoreBuy");
									string title = jewel.GetColorTitle();

									buyButton.ConfirmQuestionWithAfterAction("[" + title + "]\n" + Localization.Format("구매하시겠습니까?"), () =>
									{
										Player.main.petsInStore.Remove(equip);
										Player.main.AddJewel(jewel.count, jewel.type, jewel.code, jewel.log, true);
									});
								}
							});
							break;

						default:
							UpgradeBase equipBuyUpgradeBase = (UpgradeBase)equip.equipBase.buyUpgradeBase.Clone();
							// Prices listed in WpnStone are switched to the treasure type that
							// matches this equip's type.
							if (equipBuyUpgradeBase.jewelType == Jewel.Type.WpnStone)
							{
								equipBuyUpgradeBase.jewelType = Jewel.TreasureTypeFromEquipType(equip.equipBase.type);
							}

							buyButton.Init(equipBuyUpgradeBase, () =>
							{
								// Skins skip the storage check; every other equip needs one free
								// slot.
								if (equip.equipBase.type != EquipBase.Type.Skin && Player.main.IsEquipSpace(1) == false)
								{
									MFMsgBox.Show(Localization.Format("장비보관 공간이 부족합니다. 필요없는 장비를 분해해주세요."));
								}
								else
								{
									string title = equip.equipBase.ColorName();

									buyButton.ConfirmQuestionWithAfterAction("[" + title + "]\n" + Localization.Format("구매하시겠습니까?"), () =>
									{
										GameManager.Instance.LogEvent("EquipBuy", equip.equipBase.name, equip.equipBase.grade.ToString());
										
										foreach (ObscuredString key in equip.abilityKeys)
										{
											GameManager.Instance.LogEvent("EquipOptBuy", key, equip.equipBase.grade.ToString());
										}

										// A skin is added as the store instance itself. Other
										// equips are added as a new Equip built from the same base
										// and log, so the player does not hold the store's object.
										if (equip.equipBase.type == EquipBase.Type.Skin)
										{
											Player.main.skinsInStore.Remove(equip);
											Player.main.AddEquip(equip);
										}
										else
										{
											Player.main.equipsInStore.Remove(equip);
											Player.main.AddEquip(new Equip(equip.equipBase, 0, 0, equip.log, false, Ability.PointType.None));
										}
									});
								}
							});
							break;
					}

				}
				
			}
		}
	}

	/// <summary>
	/// Subscribing only while enabled means inactive pooled rows ignore equip updates.
	/// </summary>
	void OnEnable()
	{
		Player.UpdatedEquipEvent += UpdatedEquipEvent;
	}

	void OnDisable()
	{
		Player.UpdatedEquipEvent -= UpdatedEquipEvent;
	}

	void UpdatedEquipEvent(Equip equip)
	{
		// Casting to object forces a reference comparison, so only the exact bound instance
		// triggers a redraw, whatever equality Equip defines.
		if ((object)this.equip == (object)equip)
		{
			UpdateUI();
		}
	}

	/// <summary>
	/// Redraws the row from equip and listType: background tint, per-mode panels and buttons,
	/// title, owner label and the level-up button's role. Each branch shows or hides controls
	/// explicitly, because a pooled row keeps whatever its last binding left on.
	/// </summary>
	void UpdateUI()
	{
		if (equip == null)
			return;
		
		if (!isInit)
		{
			Init();
		}

		equipIcon.Init(equip, () =>
		{
			TouchedEvent();
		});

		bool exists = true;

		// A pet counts as existing only when it is in Player.main.equips. Otherwise the row is
		// tinted grey and its level-up button becomes an acquire button.
		if (equip.equipBase.type == EquipBase.Type.Pet && Player.main.equips.Contains(equip) == false)
		{
			exists = false;
		}

		// The grey tint marks items worn by a hero and pets the player does not have.
		if (equip.equipHeroId != 0 || !exists)
		{
			backgroundImage.color = new Color32(160, 160, 160, byte.MaxValue);
		}
		else
		{
			backgroundImage.color = Color.white;
		}

		if (equip.isOpen)
		{
			if (listType == ListType.Equipping)
			{
				if (cloneCreature != null)
				{
					// The change is tried on cloneCreature and compared with targetCreature. Each
					// delta is rounded before its sign picks the color: 12.4 shows +12 in green,
					// and -0.3 rounds to zero and shows 0 in green.
					cloneCreature.TestEquipChange(equip, equip.equipBase.type);

					double offensiveChanged = System.Math.Round(cloneCreature.offensivePoint - targetCreature.offensivePoint);
					double defenceChanged = System.Math.Round(cloneCreature.defencePoint - targetCreature.defencePoint);
					double exploreChanged = System.Math.Round(cloneCreature.explorePoint - targetCreature.explorePoint);

					if (offensiveChanged > 0)
						offensiveText.text = ("+" + CurrencyConverter.ToExtensionCurrencyString(offensiveChanged)).ConvertColorText(Color.green);
					else if (offensiveChanged < 0)
						offensiveText.text = ("-" + CurrencyConverter.ToExtensionCurrencyString(System.Math.Abs(offensiveChanged))).ConvertColorText(Color.red);
					else
						offensiveText.text = "0".ConvertColorText(Color.green);

					if (defenceChanged > 0)
						defenceText.text = ("+" + CurrencyConverter.ToExtensionCurrencyString(defenceChanged)).ConvertColorText(Color.green);
					else if (defenceChanged < 0)
						defenceText.text = ("-" + CurrencyConverter.ToExtensionCurrencyString(System.Math.Abs(defenceChanged))).ConvertColorText(Color.red);
					else
						defenceText.text = "0".ConvertColorText(Color.green);

					if (exploreChanged > 0)
						exploreText.text = ("+" + CurrencyConverter.ToExtensionCurrencyString(exploreChanged)).ConvertColorText(Color.green);
					else if (exploreChanged < 0)
						exploreText.text = ("-" + CurrencyConverter.ToExtensionCurrencyString(System.Math.Abs(exploreChanged))).ConvertColorText(Color.red);
					else
						exploreText.text = "0".ConvertColorText(Color.green);
					
					selectionImage.gameObject.SetActive(false);
					descriptionPanel.gameObject.SetActive(true);
					levelUpButton.gameObject.SetActive(false);
					disassemblyButton.gameObject.SetActive(false);
					// In this state the button equips the item; with no cloneCreature it unequips
					// the slot (see TouchedEquipButton).
					equipButtonText.text = Localization.Format("장착");
				}
				else
				{
					selectionImage.gameObject.SetActive(true);
					descriptionPanel.gameObject.SetActive(false);
					levelUpButton.gameObject.SetActive(true);
					disassemblyButton.gameObject.SetActive(false);
					equipButtonText.text = Localization.Format("해제");

				}

				equipButton.gameObject.SetActive(true);
				buyButton.gameObject.SetActive(false);
			}
			else if (listType == ListType.Store)
			{
				selectionImage.gameObject.SetActive(false);
				equipButton.gameObject.SetActive(false);
				descriptionPanel.gameObject.SetActive(true);

				if (equip.equipBase.type == EquipBase.Type.Skin || equip.equipBase.type == EquipBase.Type.Pet)
				{
					// Skins and pets show their fixed point counts; other store equips hide them
					// behind question marks.
					offensiveText.text = equip.abilityPointCounts[Ability.PointType.Attack].ToString();
					defenceText.text = equip.abilityPointCounts[Ability.PointType.Defence].ToString();
					exploreText.text = equip.abilityPointCounts[Ability.PointType.Explore].ToString();
				}
				else
				{
					offensiveText.text = "?";
					defenceText.text = "?";
					exploreText.text = "?";
				}

				buyButton.gameObject.SetActive(true);
				levelUpButton.gameObject.SetActive(false);
				disassemblyButton.gameObject.SetActive(false);
			}
			else if (listType == ListType.Enchant)
			{
				selectionImage.gameObject.SetActive(false);
				descriptionPanel.gameObject.SetActive(false);
				buyButton.gameObject.SetActive(false);
				levelUpButton.gameObject.SetActive(false);
				disassemblyButton.gameObject.SetActive(false);
				equipButton.gameObject.SetActive(true);
				equipButtonText.text = Localization.Format("선택");
			}
			else
			{
				// The remaining modes, including Manage, show level-up and disassembly.
				// Disassembly is then hidden for pets and disabled while a hero wears the item.
				selectionImage.gameObject.SetActive(false);
				equipButton.gameObject.SetActive(false);
				descriptionPanel.gameObject.SetActive(false);
				buyButton.gameObject.SetActive(false);
				levelUpButton.gameObject.SetActive(true);
				disassemblyButton.gameObject.SetActive(true);
				
				if (equip.equipBase.type != EquipBase.Type.Pet)
				{
					disassemblyButton.gameObject.SetActive(true);

					if (equip.equipHeroId == 0)
					{
						disassemblyButton.interactable = true;
						disassemblyButtonText.text = Localization.Format("분해");
					}
					else
					{
						disassemblyButton.interactable = false;
						disassemblyButtonText.text = Localization.Format("장착중");
					}
				}
				else
				{
					disassemblyButton.gameObject.SetActive(false);
				}
			}

			if (listType == ListType.Store && equip.equipBase.type == EquipBase.Type.Pet)
			{
				// The pet-piece count is read back from buyButton.upgradeBase, which Init
				// configured earlier in this same call through the isInit check at the top.
				Jewel jewel = new Jewel(Jewel.Type.PetPiece, equip.equipBase.GetPetCode(), buyButton.upgradeBase.GetValue(-1), "StoreBuy");
				title.text = jewel.GetColorTitle();
			}
			else
			{
				title.text = equip.equipBase.name;
			}

			title.color = SceneSingleton<ResourceManager>.Instance.gradeColors[equip.equipBase.grade];

			string ownerName = string.Empty;

			// The owner lookup is skipped while the selection image is on, which only happens on
			// an Equipping row with no cloneCreature.
			if (equip.equipHeroId != 0 && selectionImage.gameObject.activeSelf == false)
			{
				foreach (Creature hero in Player.main.heroes)
				{
					if (hero.id == equip.equipHeroId)
					{
						// ownerName is still empty here, so the result is a space followed by the
						// colored hero name.
						ownerName = string.Format("{0} <color=#EEEEEE>{1}</color>", ownerName, hero.userName);
						break;
					}
				}
			}

			// With no wearer, the label falls back to a not-obtained tag for missing pets outside
			// the store, then to a tag chosen by equip group. Groups whose name is a creature base
			// key get that creature's exclusive tag; any other group gets no label.
			if (ownerName.Length == 0)
			{
				if (equip.equipBase.type == EquipBase.Type.Pet && this.listType != ListType.Store && exists == false)
				{
					ownerName = Localization.Format("[미획득]");
				}
				else if (equip.equipBase.group == EquipBase.Group.Bow)
				{
					ownerName = Localization.Format("[{0} 전용]", CreatureBase.GetBase(Creature.HeroCode.Hunter.ToString()).name);
				}
				else if (equip.equipBase.group == EquipBase.Group.Dagger)
				{
					ownerName = Localization.Format("[{0} 전용]", CreatureBase.GetBase(Creature.HeroCode.Thief.ToString()).name);
				}
				else if (equip.equipBase.group == EquipBase.Group.Staff || equip.equipBase.group == EquipBase.Group.Wand)
				{
					ownerName = Localization.Format("[마법무기]");
				}
				else if (equip.equipBase.group == EquipBase.Group.LongSwd || equip.equipBase.group == EquipBase.Group.GreatSwd)
				{
					ownerName = Localization.Format("[근접무기]");
				}
				else if (equip.equipBase.group == EquipBase.Group.Axe)
				{
					ownerName = Localization.Format("[원거리,근접무기]");
				}
				else
				{
					string groupCode = equip.equipBase.group.ToString();

					if (DataManager.Instance.creatureBases.ContainsKey(groupCode))
					{
						ownerName = Localization.Format("[{0} 전용]", CreatureBase.GetBase(groupCode).name);
					}
				}
			}

			if (ownerName.Length > 0)
			{
				equippingText.text = ownerName;
				equippingText.gameObject.SetActive(true);
			}
			else
			{
				equippingText.gameObject.SetActive(false);
			}

			// The level-up button takes one of three roles: acquire a missing pet, level up, or
			// grade up. Pets get a wider button.
			if (levelUpButton.gameObject.activeSelf)
			{
				if (equip.equipBase.type == EquipBase.Type.Pet)
				{
					levelUpButtonLayout.preferredWidth = 150;
				}
				else
				{
					levelUpButtonLayout.preferredWidth = 100;
				}

				// Grade-up is chosen only when the level is maxed and the grade is not. An item
				// with both maxed stays on the level-up path.
				if (!equip.IsMaxLevel() || equip.IsMaxGrade())
				{
					if (equip.equipBase.type == EquipBase.Type.Pet && exists == false)
					{
						// The acquire cost is a clone of the EquipPetGet base, keyed to this pet's
						// code.
						UpgradeBase getUpgradeBase = (UpgradeBase)UpgradeBase.GetBase("EquipPetGet").Clone();
						getUpgradeBase.jewelCode = equip.equipBase.GetPetCode();
						levelUpButton.titleText.text = Localization.Format("획득");
						levelUpButton.backgroundImage.color = new Color32(255, 120, 120, byte.MaxValue);

						levelUpButton.Init(getUpgradeBase, () =>
						{
							if (levelUpButton.ConfirmIfCan())
							{
								Player.main.AddEquip(equip);
							}
						});
					}
					else
					{
						UpgradeBase levelUpUpgradeBase = (UpgradeBase)equip.equipBase.levelUpUpgradeBase.Clone();
						// The clone carries the current level as individualLevel, leaving the
						// base's shared object untouched.
						levelUpUpgradeBase.individualLevel = (double)equip.level;

						if (equip.equipBase.type == EquipBase.Type.Pet)
						{
							levelUpUpgradeBase.jewelCode = equip.equipBase.GetPetCode();
						}

						levelUpButton.titleText.text = Localization.Format("강화");
						levelUpButton.backgroundImage.color = Color.white;

						levelUpButton.Init(levelUpUpgradeBase, () =>
						{
							if (levelUpButton.ConfirmIfCan())
							{
								EquipCard.ShowOnTop(equip);
								equip.LevelUp();
							}
						});
					}
				}
				else
				{
					// The grade-up base is looked up by the current grade, so grade 3 uses
					// EquipGradeUp3. It is paid in the treasure type for this equip type, with
					// individualLevel set to 0.
					UpgradeBase gradeUpUpgradeBase = (UpgradeBase)UpgradeBase.GetBase("EquipGradeUp" + equip.equipBase.grade).Clone();
					gradeUpUpgradeBase.jewelType = Jewel.TreasureTypeFromEquipType(equip.equipBase.type);

					if (equip.equipBase.type == EquipBase.Type.Pet)
					{
						gradeUpUpgradeBase.jewelCode = equip.equipBase.GetPetCode();
					}

					gradeUpUpgradeBase.individualLevel = 0d;
					levelUpButton.titleText.text = Localization.Format("승급");
					levelUpButton.backgroundImage.color = new Color32(255, 120, 120, byte.MaxValue);

					levelUpButton.Init(gradeUpUpgradeBase, () =>
					{
						string equipName = equip.equipBase.ColorName();

						// GradeUp runs as the confirmed action. The second callback then
						// broadcasts the change, recalculates and notifies the wearing hero, plays
						// the sound, updates achievements, logs each ability key and shows the
						// card. The final argument is true from grade 4 upward.
						levelUpButton.ConfirmQuestionWithAfterAction("[" + equipName + "]\n" + Localization.Format("승급하시겠습니까?\n(승급과정에서 일부 속성이 변경될 수 있습니다)"), () =>
						{
							equip.GradeUp();
						}, () =>
						{
							// Raising UpdatedEquipEvent redraws this row and any other enabled row
							// bound to the same equip.
							Player.UpdatedEquipEvent(equip);

							if (equip.equipHeroId != 0)
							{
								equip.equipHero.CalculateAbility();
								Player.UpdatedHeroEvent(equip.equipHero);
							}

							SceneSingleton<ResourceManager>.Instance.PlayUISound("GradeUp");
							SceneSingleton<WorldManager>.Instance.UpdateEquipGradeCountArchivement();
							GameManager.Instance.LogEvent("EquipUp", equip.equipBase.name, equip.equipBase.grade.ToString());

							foreach (ObscuredString key in equip.abilityKeys)
							{
								GameManager.Instance.LogEvent("EquipOptUp", key, equip.equipBase.grade.ToString());
							}

							EquipCard.ShowOnTop(equip);
						}, equip.equipBase.grade >= 4);
					});
				}
			}
			
		}
		else
		{
			equippingText.gameObject.SetActive(false);
			descriptionPanel.gameObject.SetActive(false);
			levelUpButton.gameObject.SetActive(false);
			disassemblyButton.gameObject.SetActive(false);
			selectionImage.gameObject.SetActive(false);
			buyButton.gameObject.SetActive(false);

			// An unopened equip shows only a grade-based title and the open button, which leads
			// into TouchedEquipButton's isOpen branch.
			title.text = Localization.Format("신규 {0} 장비", EquipBase.GetGradeTitle(equip.equipBase.grade));
			title.color = SceneSingleton<ResourceManager>.Instance.gradeColors[equip.equipBase.grade];

			equipButtonText.text = Localization.Format("오픈");
			equipButton.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Handles the row's main button. In Equipping mode it equips onto targetCreature, asking first
	/// and unequipping the current owner if another hero wears the item; without cloneCreature it
	/// empties the slot. Outside Enchant, an unopened equip shows its card. EquipButtonAction
	/// always runs last.
	/// </summary>
	public void TouchedEquipButton()
	{
		if (listType == ListType.Equipping)
		{
			if (cloneCreature != null)
			{
				if (equip.equipHeroId != 0)
				{
					// The owner is captured before the dialog, so the callback unequips the hero
					// who wore the item when the button was pressed.
					Creature owner = equip.equipHero;

					MFMsgBox.ShowOkCancel(Localization.Format("다른 용사가 장착중인 장비입니다. 장착 하시겠습니까?"), string.Empty, (bool isOK) =>
					{
						if (isOK)
						{
							owner.EquipChange(null, equip.equipBase.type);
							targetCreature.EquipChange(equip, equip.equipBase.type);
							SceneSingleton<ResourceManager>.Instance.PlayUISound("Equip");
						}
					});
				}
				else
				{
					targetCreature.EquipChange(equip, equip.equipBase.type);
					SceneSingleton<ResourceManager>.Instance.PlayUISound("Equip");
				}
			}
			else
			{
				targetCreature.EquipChange(null, equip.equipBase.type);
				SceneSingleton<ResourceManager>.Instance.PlayUISound("Equip");
			}
		}

		if (listType == ListType.Enchant)
		{
			SceneSingleton<ResourceManager>.Instance.PlayUISound("Equip");
		}
		else if (equip.isOpen == false)
		{
			// Grade 5+ equips whose id is above remoteCreatedId are saved with server retries
			// first, and their card is shown from the second callback.
			if ((equip.equipBase.grade >= 5) && (equip.id > Player.main.remoteCreatedId))
			{
				DataManager.Instance.SaveWithServerRetry(() =>
				{
				}, () =>
				{
					EquipCard.ShowOnTop(equip);
				});
			}
			else
			{
				EquipCard.ShowOnTop(equip);
			}
		}

		if (EquipButtonAction != null)
		{
			EquipButtonAction(equip);
		}
	}

	/// <summary>
	/// A hold starts only while the button is interactable, so an item a hero is wearing cannot be
	/// disassembled by holding. The bar is black and fills from origin 0.
	/// </summary>
	public void DownDisassemblyEvent()
	{
		if (disassemblyButton.interactable)
		{
			progressBack.gameObject.SetActive(true);
			progressBack.fillAmount = 0;
			progressBack.color = new Color(0, 0, 0, 1);
			progressBack.fillOrigin = 0;
			pressedDisassemblyButton = true;
		}
	}

	/// <summary>
	/// Releasing or leaving the button stops the fill; Update then drains the bar.
	/// </summary>
	public void UpDisassemblyEvent()
	{
		pressedDisassemblyButton = false;
	}

	public void ExitDisassemblyEvent()
	{
		pressedDisassemblyButton = false;
	}

	/// <summary>
	/// The level-up hold uses a cream bar filled from origin 1, so the two holds look different.
	/// </summary>
	public void DownLevelUpEvent()
	{
		if (levelUpButton.button.interactable)
		{
			progressBack.gameObject.SetActive(true);
			progressBack.fillAmount = 0;
			progressBack.color = new Color32(249, 242, 214, byte.MaxValue);
			progressBack.fillOrigin = 1;
			pressedLevelUpButton = true;
		}
	}

	public void UpLevelUpEvent()
	{
		pressedLevelUpButton = false;
	}

	public void ExitLevelUpEvent()
	{
		pressedLevelUpButton = false;
	}

	/// <summary>
	/// Each frame during a hold, the bar grows by a grade-based step; when full, it fires level-up
	/// or disassembly and resets. A first touch that ended or was cancelled stops the hold even if
	/// no pointer-up arrived. With no hold, the bar drains by 0.1 per frame until it is empty.
	/// </summary>
	void Update()
	{
		if (pressedDisassemblyButton || pressedLevelUpButton)
		{
			if (Input.touches.Length > 0)
			{
				Touch touch = Input.touches[0];

				if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
				{
					pressedDisassemblyButton = false;
					pressedLevelUpButton = false;
					return;
				}
			}

			// The step is (7 - grade) * 0.02, halved from grade 4 up. Grade 2 adds 0.1 and fills
			// in about 10 frames; grade 5 adds 0.02 and needs about 50.
			float range = (7 - equip.equipBase.grade) * 0.02f;

			if (equip.equipBase.grade >= 4)
			{
				range = range / 2;
			}

			progressBack.fillAmount = progressBack.fillAmount + range;

			if (progressBack.fillAmount >= 1)
			{
				if (pressedLevelUpButton)
				{
					// The hold ends in levelUpButton.OnTouched, the button UpdateUI configured for
					// acquire, level-up or grade-up.
					levelUpButton.OnTouched();
				}
				else if (pressedDisassemblyButton)
				{
					// When ExistsEquipStates reports the equip, a confirmation is asked first.
					// Both paths disassemble with 2f.
					if (Player.main.ExistsEquipStates(equip))
					{
						MFMsgBox.ShowOkCancel(Localization.Format("용사가 다른 장비 세트에서 장착중인 장비입니다. 분해 하시겠습니까?"), string.Empty, (bool isOK) =>
						{
							if (isOK)
							{
								Player.main.DisassemblyEquip(equip, 2f);
								SceneSingleton<ResourceManager>.Instance.PlayUISound("Disassembly");
							}
						});
					}
					else
					{
						Player.main.DisassemblyEquip(equip, 2f);
						SceneSingleton<ResourceManager>.Instance.PlayUISound("Disassembly");
					}
				}

				// The bar and both flags are reset at once, before any dialog answer, so a single
				// hold cannot fire twice.
				progressBack.fillAmount = 0;
				progressBack.gameObject.SetActive(false);
				pressedLevelUpButton = false;
				pressedDisassemblyButton = false;
			}
		}
		else if (progressBack.fillAmount > 0)
		{
			progressBack.fillAmount = progressBack.fillAmount - 0.1f;

			if (progressBack.fillAmount <= 0)
			{
				progressBack.fillAmount = 0;
				progressBack.gameObject.SetActive(false);
				pressedLevelUpButton = false;
				pressedDisassemblyButton = false;
			}
		}
	}

	/// <summary>
	/// Icon tap handler that opens the equip card with mode-specific arguments. In Equipping mode
	/// nothing opens without targetCreature, and the card gets a -0.53 offset when the hero's slot
	/// of this type is filled. Store cards pass a flag that is true for items other than skins and
	/// pets.
	/// </summary>
	public void TouchedEvent()
	{
		if(equip != null)
		{
			if (listType == ListType.Equipping)
			{
				if (targetCreature != null)
				{
					if (targetCreature.equipDictionarys[equip.equipBase.type] != null)
					{
						EquipCard.ShowOnTop(equip, -0.53f, EquipCard.OpenType.Show, true, false);
					}
					else
					{
						EquipCard.ShowOnTop(equip);
					}
				}
			}
			else if (listType == ListType.Store)
			{
				EquipCard.ShowOnTop(equip, 0, EquipCard.OpenType.Show, true, (equip.equipBase.type != EquipBase.Type.Skin) && (equip.equipBase.type != EquipBase.Type.Pet));
			}
			else
			{
				EquipCard.ShowOnTop(equip);
			}
		}
	}
}
