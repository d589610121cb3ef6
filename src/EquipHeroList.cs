/*
 * Shows the hero list for the equipment screen, with an auto-equip button and three toggles that
 * choose a saved equip state. Awake wires the toggles and the button and removes any children
 * already in the scroll content. OnEnable selects the toggle for the player's stored state index,
 * subscribes to hero placement changes and builds the list. OnDisable pools the rows and
 * unsubscribes. Each rebuild returns every row to the pool and pops new ones, battle heroes first
 * and resting heroes after.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class EquipHeroList : MonoBehaviour
{
    public ScrollRect scrollRect;
    public Button autoEquipButton;
    public GameObject equipHeroOptions;
    public List<Toggle> equipStateToggles;

    private List<HeroListItem> heroListItems = new List<HeroListItem>();

    private void Awake()
    {
        // onValueChanged passes only the bool, so each toggle gets its own handler that fixes its
        // index.
        equipStateToggles[0].onValueChanged.AddListener(OnEquipStateChanged0);
        equipStateToggles[1].onValueChanged.AddListener(OnEquipStateChanged1);
        equipStateToggles[2].onValueChanged.AddListener(OnEquipStateChanged2);

        // Removes the children already in the content so that only pooled rows appear there.
        foreach (Transform child in scrollRect.content)
        {
            Destroy(child.gameObject);
        }

        autoEquipButton.onClick.AddListener(() =>
        {
            MFMsgBox.ShowOkCancel(Localization.Format("모든 장비를 자동장착 하시겠습니까?"), string.Empty, (bool isOK) =>
            {
                if (isOK)
                {
                    // Sorted copies are used, so the player's own lists keep their order. Heroes
                    // are served in GradeCompare order, and for each slot type the first usable
                    // equip in GradeCompare order is taken.
                    List<Datas.Creature> heroList = new List<Datas.Creature>(Datas.Player.main.heroes);
                    heroList.Sort(Datas.Creature.GradeCompare);

                    List<Datas.Equip> equipList = new List<Datas.Equip>(Datas.Player.main.equips);
                    equipList.Sort(Datas.Equip.GradeCompare);

                    foreach (Datas.Creature hero in heroList)
                    {
                        // Skin and Pet slots are left out of auto-equip.
                        foreach (Datas.EquipBase.Type type in System.Enum.GetValues(typeof(Datas.EquipBase.Type)))
                        {
                            if(type == Datas.EquipBase.Type.Skin || type == Datas.EquipBase.Type.Pet)
                            {
                                continue;
                            }

                            foreach (Datas.Equip equip in equipList)
                            {
                                if(equip.equipBase.type != type)
                                {
                                    continue;
                                }

                                // Equips worn by another hero are skipped. Unworn ones, and ones
                                // already on this hero, remain candidates.
                                if(equip.equipHeroId != 0 && equip.equipHeroId != hero.id )
                                {
                                    continue;
                                }

                                if(equip.isOpen == false)
                                {
                                    continue;
                                }

                                // This break ends the search for the current type, so no equip
                                // later in the sorted list is tried for that slot.
                                Datas.Equip originEquip = hero.equipDictionarys[type];
                                if (originEquip != null && equip.equipBase.grade == originEquip.equipBase.grade && equip.level == originEquip.level)
                                {
                                    //같은 등급이고 같은 레벨이면 생략
                                    break;
                                }
                                if ( hero.creatureBase.CanEquip(equip) == false)
                                {
                                    continue;
                                }

                                // The first candidate that passes every check is equipped, and the
                                // loop moves on to the next slot type.
                                hero.EquipChange(equip, equip.equipBase.type);
                                break;
                            }
                        }
                    }
                    
                    // The sound plays once, after all heroes have been processed.
                    SceneSingleton<ResourceManager>.Instance.PlayUISound("Equip");
                }
            });
        });
    }

    private void OnEnable()
    {
        equipHeroOptions.SetActive(true);
        int index = (int)Datas.Player.main.equipStateIndex;
        for(int i = 0; i < equipStateToggles.Count; ++i)
        {
            // Setting isOn raises onValueChanged when the value changes, so turning on the stored
            // index's toggle calls OnToggle and reapplies that state.
            equipStateToggles[i].isOn = (i == index);
        }
        
        Datas.Player.UpdatedHeroPlaceEvent += UpdatedHeroPlaceEvent;

        UpdateUI();
    }

    private void OnDisable()
    {
        ClearItems();

        equipHeroOptions.SetActive(false);
        Datas.Player.UpdatedHeroPlaceEvent -= UpdatedHeroPlaceEvent;
    }

    /// <summary>
    /// Applies a saved state. equipStates[index] maps equip id strings to hero id strings, and any
    /// equip missing from the map gets hero id 0. After that every hero rebuilds its slots from the
    /// bag, so heroes and equips agree.
    /// </summary>
    private void OnToggle(int index)
    {
        Datas.Player.main.equipStateIndex = index;
        var equipState = Datas.Player.main.equipStates[Datas.Player.main.equipStateIndex];
        foreach (Datas.Equip equip in Datas.Player.main.equips)
        {
            if (equipState.ContainsKey(equip.id.ToString()))
            {
                equip.ChangeHeroId(long.Parse(equipState[equip.id.ToString()]));
            }
            else
            {
                equip.ChangeHeroId(0);
            }
        }

        foreach(Datas.Creature hero in Datas.Player.main.heroes)
        {
            hero.ResetEquipsFromBag(Datas.Player.main.equips);
        }
    }

    public void OnEquipStateChanged0(bool state)
    {
        // Only the toggle turning on applies a state, so one switch applies it once.
        if (state == true)
        {
            OnToggle(0);
        }
    }

    public void OnEquipStateChanged1(bool state)
    {
        if(state == true)
        {
            OnToggle(1);
        }
    }

    public void OnEquipStateChanged2(bool state)
    {
        if (state == true)
        {
            OnToggle(2);
        }
    }

    private void UpdatedHeroPlaceEvent(Datas.Creature creature)
    {
        // Any hero placement change rebuilds the whole list.
        UpdateUI();
    }

    private void ClearItems()
    {
        foreach (HeroListItem item in heroListItems)
        {
            item.PushItemInPool();
        }
        heroListItems.Clear();
    }

    private void UpdateUI()
    {
        ClearItems();

        List<Datas.Creature> battleHeroes = Datas.Player.main.GetHeroes(Datas.Creature.Type.Battle);
        List<Datas.Creature> restHeroes = Datas.Player.main.GetHeroes(Datas.Creature.Type.Rest);

        // Battle heroes use NormalCompare and resting heroes use GradeCompare.
        battleHeroes.Sort(Datas.Creature.NormalCompare);
        restHeroes.Sort(Datas.Creature.GradeCompare);

        foreach (Datas.Creature creature in battleHeroes)
        {
            HeroListItem item = HeroListItem.PopItemInPool();
            item.SetHero(creature, scrollRect.content, HeroListItem.ListType.Equip, Datas.RankInfo.Type.Infinity);
            // Moving each row to the end keeps the content order equal to the add order, with
            // battle heroes before resting ones.
            item.transform.SetAsLastSibling();
            heroListItems.Add(item);
        }

        foreach (Datas.Creature creature in restHeroes)
        {
            HeroListItem item = HeroListItem.PopItemInPool();
            item.SetHero(creature, scrollRect.content, HeroListItem.ListType.Equip, Datas.RankInfo.Type.Infinity);
            item.transform.SetAsLastSibling();
            heroListItems.Add(item);
        }
    }
}
