/*
 * Shows the player's equipment filtered by a row of type buttons, with a message panel when the
 * filter matches nothing. Selecting a button rebuilds the private equipItems list from
 * Datas.Player.main.equips, sorts it, and lets the inherited list render it through Equips().
 * While the list is enabled, the player's add, remove and update events patch or rebuild that list
 * and refresh the count shown on each button. OnEnable needs at least one type button, because it
 * selects the first one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public class EquipManageList : EquipDynamicList
{
    public Button sortOrderButton;
    public GameObject noEquipPanel;
    /// <summary>
    /// Holds the current filter. It stays null until OnEnable selects the first button, and the
    /// event handlers read it.
    /// </summary>
    EquipTypeButton selectedTypeButton;

    [Serializable]
    public class EquipTypeButton
    {
        /// <summary>
        /// Every value except New must share its name with a Datas.EquipBase.Type member, because
        /// the code converts between the two enums by name with Enum.Parse, which throws
        /// ArgumentException for a name it cannot find.
        /// </summary>
        public enum Type { New=0, Skin, Wpn, Arm, Acc, Pet, };
        public Type type;
        public GameObject gameObject;
        [NonSerialized] public Button button;
        [NonSerialized] public Text text;
        [NonSerialized] public Image activeImage;
        [NonSerialized] int equipCount;

        public void Init(UnityEngine.Events.UnityAction call)
        {
            button = gameObject.GetComponent<Button>();
            text = gameObject.GetComponentInChildren<Text>();
            // Expects a child object named "Active" with an Image on it, which serves as the
            // selected-state highlight.
            activeImage = gameObject.transform.Find("Active").GetComponent<Image>();
            equipCount = 0;
            button.onClick.AddListener(call);
        }

        public string GetName()
        {
            if (type == Type.New)
                return Localization.Format("신규");
            else
                return Datas.EquipBase.GetTypeName((Datas.EquipBase.Type)Enum.Parse(typeof(Datas.EquipBase.Type), type.ToString()));
        }

        /// <summary>
        /// New accepts any unopened equip of any type, while the other buttons accept only opened
        /// equips whose type name matches. An equip therefore moves from the New count to its
        /// type's count once isOpen becomes true.
        /// </summary>
        public bool IsIncludeType(Datas.Equip equip)
        {
            if (type == Type.New) // 신규 장비
            {
                if (equip.isOpen == false)
                    return true;
            }
            else if (type.ToString() == equip.equipBase.type.ToString() && equip.isOpen) // 오픈된 장비
                return true;
            return false;
        }

        /// <summary>
        /// Recounts from scratch over all player equips instead of adjusting a running total. Pet
        /// and Skin buttons show no number.
        /// </summary>
        public void UpdateButtonText()
        {
            equipCount = 0;
            if (type != Type.Pet && type != Type.Skin)
            {
                foreach (var equip in Datas.Player.main.equips)
                {
                    if (IsIncludeType(equip))
                        equipCount++;
                }
                text.text = equipCount.ToString();
            }
            else
            {
                text.text = string.Empty;
            }
        }
    }
    public List<EquipTypeButton> typeButtons = new List<EquipTypeButton>();


    List<Datas.Equip> equipItems = new List<Datas.Equip>();

    void Awake()
    {
        foreach(var typeButton in typeButtons)
        {
            // The delegate captures this iteration's button, so a click selects that button.
            typeButton.Init(delegate
            {
                SelectTypeButton(typeButton);
            });
        }
    }

    public void SelectTypeButton(EquipTypeButton button)
    {
        selectedTypeButton = button;

        foreach (var typeButton in typeButtons)
        {
            if (typeButton == button)
            {
                typeButton.activeImage.gameObject.SetActive(true);
            }
            else
            {
                typeButton.activeImage.gameObject.SetActive(false);
            }
        }
        scrollRect.normalizedPosition = new Vector2(0, 1); // 제일 위로 스크롤 초기화

        // The filtered list must be rebuilt before UpdateUI sorts and renders it.
        UpdateEquipItems();
        UpdateUI();
    }

    void OnEnable()
    {
        Datas.Player.AddedEquipEvent += AddedEquipEvent;
        Datas.Player.RemovedEquipEvent += RemovedEquipEvent;
        Datas.Player.UpdatedEquipEvent += UpdatedEquipEvent;

        foreach (var typeButton in typeButtons)
        {
            typeButton.UpdateButtonText();
        }
        // Selecting the first button also rebuilds and renders the list, so each enable starts on
        // that filter.
        SelectTypeButton(typeButtons[0]);
    }

    void OnDisable()
    {
        Datas.Player.AddedEquipEvent -= AddedEquipEvent;
        Datas.Player.RemovedEquipEvent -= RemovedEquipEvent;
        Datas.Player.UpdatedEquipEvent -= UpdatedEquipEvent;
        ClearItems();
    }

    void AddedEquipEvent(Datas.Equip equip)
    {
        // A pet list can hold entries built from pet pieces, so a new pet triggers a full rebuild
        // instead of a single insert. The rebuild drops the piece-based entry once the real pet
        // matches its code.
        if (equip.equipBase.type == Datas.EquipBase.Type.Pet)
        {
            UpdateEquipItems();
            UpdateUI();
        }
        else if (selectedTypeButton.IsIncludeType(equip) && !equipItems.Contains(equip))
        {
            // Only an equip that matches the current filter and is not yet listed gets added here.
            // The inherited AddEquip receives it together with 0, and the list is not re-sorted.
            equipItems.Add(equip);
            AddEquip(equip, 0);
        }

        // Only the buttons whose filter matches the new equip need a recount.
        foreach (var typeButton in typeButtons)
        {
            if(typeButton.IsIncludeType(equip))
                typeButton.UpdateButtonText();
        }
    }

    void RemovedEquipEvent(Datas.Equip equip)
    {
        // List.Remove does nothing for an equip that was never listed, so removing an equip
        // outside the current filter leaves the list unchanged.
        equipItems.Remove(equip);

        RemoveEquip(equip);

        foreach (var typeButton in typeButtons)
        {
            if (typeButton.IsIncludeType(equip))
                typeButton.UpdateButtonText();
        }
    }

    void UpdatedEquipEvent(Datas.Equip equip)
    {
        // This runs only while New is selected, and then it recounts every button, for example
        // after an equip's open state changes. The displayed list itself is not rebuilt.
        if (selectedTypeButton.type == EquipTypeButton.Type.New)
        {
            foreach (var typeButton in typeButtons)
            {
                typeButton.UpdateButtonText();
            }
        }
    }

    void UpdateEquipItems()
    {
        equipItems.Clear();
        if (selectedTypeButton.type == EquipTypeButton.Type.New)
        {
            foreach (var equip in Datas.Player.main.equips)
            {
                if (equip.isOpen == false)
                    equipItems.Add(equip);
            }
        }
        else
        {
            // Maps the button type to the equipment type by name, so Wpn becomes
            // Datas.EquipBase.Type.Wpn.
            var type = (Datas.EquipBase.Type)Enum.Parse(typeof(Datas.EquipBase.Type), selectedTypeButton.type.ToString());
            foreach (var equip in Datas.Player.main.equips)
            {
                if (equip.isOpen && equip.equipBase.type == type)
                    equipItems.Add(equip);
            }

            // 펫 조각인데 펫이 없으면 비활서어밖 펫을 리스트에 넣어준다
            if (type == Datas.EquipBase.Type.Pet)
            {
                // For each pet code in petPieces that has no matching pet in the list, an Equip is
                // built from the pet base so the pet still appears. These entries are never added
                // to Player.main.equips, and codes with no pet base are skipped.
                foreach (var petCode in Datas.Player.main.petPieces.Keys)
                {
                    var equip = equipItems.Find(x => x.equipBase.GetPetCode() == petCode);
                    if (equip == null)
                    {
                        var petBase = Datas.EquipBase.GetPetBase(petCode);
                        if (petBase != null)
                            equipItems.Add(new Datas.Equip(petBase, 0, 1, "Nor", true, Datas.Ability.PointType.None));
                    }
                }
            }
        }
    }

    protected override void UpdateUI()
    {
        // The list is sorted in place before the base class renders it, so the on-screen order
        // follows EquipManageCompare.
        equipItems.Sort(Datas.Equip.EquipManageCompare);

        base.UpdateUI();

        if (equipItems.Count == 0)
        {
            // The message names the selected filter through GetName: the localized New label, or
            // otherwise the equipment type name.
            noEquipPanel.GetComponent<Text>().text = string.Format(Localization.Format("보유한 {0} 장비가 없습니다"), selectedTypeButton.GetName());
            noEquipPanel.SetActive(true);
        }
        else
        {
            noEquipPanel.SetActive(false);
        }

    }

    /// <summary>
    /// The inherited list renders from this list, so the filtering and sorting above decide what
    /// appears.
    /// </summary>
    protected override List<Datas.Equip> Equips()
    {
        return equipItems;
    }

    protected override EquipListItem.ListType EquipListType()
    {
        return EquipListItem.ListType.Manage;
    }
}
