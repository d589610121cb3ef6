/*
 * Shows one item as an animated card with title, level, grade, image and property list, and keeps
 * at most one card per item and parent. Create checks a static registry keyed by item id and
 * parent hash: it returns the card already there, or instantiates the prefab, positions it and
 * stores the settings. Init fills the texts and fires the animator trigger for the open type, and
 * runs from OnEnable whenever an item is set. Hide removes the registry entry and either destroys
 * the card at once or fires the Hide trigger. OnHideEvent destroys the object at most once.
 */
using UnityEngine;
using Datas;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// 장비교체창의 장비카드
/// </summary>
public class EquipCard : MonoBehaviour, IPressedBackKey
{
    /// <summary>
    /// EquippingShow and Show play Show and open an unopened item, and EquippingShow also shows the
    /// equipping label. CloseShow plays the CloseShow trigger with grade-coloured particles.
    /// </summary>
    public enum OpenType
    {
        EquippingShow = 0,
        Show,
        CloseShow
    }

    /// <summary>
    /// Registry shared by all cards, keyed by item id, "_" and parent hash. Hide and OnDestroy
    /// remove their own entries, so a key is free again once its card closes.
    /// </summary>
    static Dictionary<string, EquipCard> shownEquipCards = new Dictionary<string, EquipCard>();

    Equip equip;
    string reuseKey;

    public Text title;
    public Text description;
    public Text level;
    public Text equippingText;   //장착법 텍스트이자, 장착중인 장비면 장착중 표시
    public Text weaponSpeedText;
    public Text gradeText;
    public Text hiddenLv;
    public Image equipImage;

    public Image backImage;
    public Image frontBackImage;

    public CanvasGroup canvasGroup;
    public Animator animator;

    public GameObject front;
    public GameObject back;

    public ParticleSystem backParticleSystem;

    public OpenType openType;
    public bool hideOptionValue;
    /// <summary>
    /// When set, the card closes on a release outside it and on a tap on an already opened item.
    /// </summary>
    public bool hideInteraction;

    /// <summary>
    /// Seconds left during which a release does not close the card. Update counts it down; it is
    /// set to 0.3 on creation and 0.5 after an effect.
    /// </summary>
    float ignoreHideInSeconds;

    /// <summary>
    /// Guards OnHideEvent so that Destroy is requested only once, even when it is called
    /// repeatedly.
    /// </summary>
    bool isDestroyed;
    public GameObject bugPanel;

    public GameObject infoIconGameObject;

    /// <summary>
    /// 장비 카드 생성하기
    /// </summary>
    public static EquipCard Create(Equip equip, Vector2 positionRate, Transform parent, OpenType openType, bool hideInteraction = false, bool hideOptionValue = false)
    {
        // The same item under the same parent returns the existing card unchanged, ignoring the
        // new position and options.
        string key = equip.id + "_" + parent.GetHashCode();
        if(shownEquipCards.ContainsKey(key))
            return shownEquipCards[key];

        var cardGo = Instantiate(Resources.Load<GameObject>("Prefabs/UI/EquipCard"));
        var card = cardGo.GetComponent<EquipCard>();
        card.reuseKey = key;
        shownEquipCards[key] = card;

        cardGo.transform.SetParent(parent, false);
        cardGo.transform.localScale = Vector3.one;
        ((RectTransform)cardGo.transform).anchoredPosition = new Vector2(((RectTransform)cardGo.transform).rect.width * positionRate.x, ((RectTransform)cardGo.transform).rect.height * positionRate.y);
        card.equip = equip;
        card.openType = openType;
        card.ignoreHideInSeconds = 0.3f;
        card.hideInteraction = hideInteraction;
        card.hideOptionValue = hideOptionValue;
        card.gameObject.SetActive(true);

        return card;
    }

    /// <summary>
    /// 장비카드를 위쪽에 출력하기 (뽑기)
    /// </summary>
    /// <param name="equip"></param>
    /// <returns></returns>
    public static EquipCard ShowOnTop(Equip equip, float xPositionRate, OpenType openType, bool hideInteraction, bool hideOptionValue)
    {
        return Create(equip, new Vector2(xPositionRate, 0), SceneSingleton<UIOver>.Instance.defaultTop, openType, hideInteraction, hideOptionValue);
    }

    /// <summary>
    /// 장비카드를 위쪽에, 일반 뽑기형태로 출력하기, 단순 확인차원
    /// </summary>
    /// <param name="equip"></param>
    /// <returns></returns>
    public static EquipCard ShowOnTop(Equip equip)
    {
        return ShowOnTop(equip, 0f, OpenType.Show, true, false);
    }

    /// <summary>
    /// 초기화
    /// </summary>
    public void Init()
    {
        UpdateUI();

        canvasGroup.alpha = 0;

        // Clearing every trigger first stops a trigger left over from an earlier show from firing
        // after the new one.
        animator.ResetTrigger("Effect");
        animator.ResetTrigger("Open");
        animator.ResetTrigger("Hide");
        animator.ResetTrigger("CloseShow");
        animator.ResetTrigger("Show");

        if (openType == OpenType.Show || openType == OpenType.EquippingShow)
        {
            animator.SetTrigger("Show");

            // 미개봉된 장비면 개봉
            if (!equip.isOpen)
                equip.Open();
        }
        else if (openType == OpenType.CloseShow)
        {
            animator.SetTrigger("CloseShow");

            // Particle colour comes from the grade colour table, indexed by the grade's numeric
            // value.
            backParticleSystem.startColor = ResourceManager.Instance.gradeColors[(int)equip.equipBase.grade];
            backParticleSystem.Clear();
            // Clear and a zero-time Simulate with restart put the system back to its start before
            // Play.
            backParticleSystem.Simulate(0f, true, true);
            backParticleSystem.Play();
        }
        
    }

    void UpdateUI()
    {
        bugPanel.SetActive(false);
        // Applies only to a legendary item found in the player's equips: any two equal ability
        // keys show the panel that offers a rewarded re-roll or disassembly.
        if (equip.equipBase.grade == EquipBase.Grade.Lengend)
        {
            foreach (var e in Player.main.equips)
            {
                if (e == equip)
                {
                    for (int i = 0; i < equip.abilityKeys.Count - 1; i++)
                    {
                        for (int j = i + 1; j < equip.abilityKeys.Count; j++)
                        {
                            if (equip.abilityKeys[i] == equip.abilityKeys[j])
                            {
                                bugPanel.SetActive(true);
                                break;
                            }
                        }
                    }

                    break;
                }
            }
        }

        title.text = equip.equipBase.ColorName();
        level.text = string.Format("{0}", equip.IsMaxLevel() ? "Max" : "+" + equip.level);
        if (equip.isOldVersion())
        {
            hiddenLv.text = Localization.Format("골동품");
        }
        else
        {
        hiddenLv.text = string.Empty;
        }

        if (equip.equipBase.type == EquipBase.Type.Skin || equip.equipBase.type == EquipBase.Type.Pet)
            gradeText.gameObject.SetActive(false);
        else
        {
            gradeText.gameObject.SetActive(true);
            gradeText.text = EquipBase.GetGradeTitle((int)equip.equipBase.grade);
            gradeText.color = ResourceManager.Instance.gradeColors[(int)equip.equipBase.grade];
        }

        equippingText.gameObject.SetActive(openType == OpenType.EquippingShow);

        if (equip.equipBase.type == EquipBase.Type.Wpn)
            weaponSpeedText.text = string.Format("SPD {0:0.00}", equip.equipBase.GetWeaponSpeed());
        else
            weaponSpeedText.text = string.Empty;

        string buildText = string.Empty;
        // Builds at most four rows. With a passive value p above 0, one heading is written before
        // row 0 and a second before row p. For example, p = 2 puts rows 0–1 and rows 2–3 under
        // separate headings, and p of 4 or more gives no second heading.
        for(int i = 0;i < 4;i++)
        {
            // 발동 장비이면 발동에 대한 힌트정보 전달
            if(equip.equipBase.passive > 0)
            {
                if (i == 0)
                {
                    buildText += string.Format("<color=#2C2C2CFF><size=14>{0}\n</size></color>", Localization.Format("획득효과"));
                }
                if (i == equip.equipBase.passive)
                    buildText += string.Format("<color=#2C2C2CFF><size=14>\n{0}\n</size></color>", Localization.Format("장착효과"));
            }

            if (i < equip.abilityKeys.Count && i < equip.calculatedAbilityValues.Count)
            {
                var optionText = string.Empty;
                // With values hidden, only a name and a question mark appear. A "rand" row shows a
                // random-property label instead of naming its key.
                if (hideOptionValue)
                {
                    if (equip.equipBase.GetOptionKey(i) == "rand")
                        optionText = Localization.Format("무작위 속성");
                    else
                        optionText = Ability.GetDisplayName(equip.abilityKeys[i]);
                    optionText += " ?";
                }
                else
                    optionText = Ability.GetDisplayText(equip.abilityKeys[i], equip.calculatedAbilityValues[i]
                        , false, equip.equipBase.type == EquipBase.Type.Skin);
                // The enchanted row is wrapped in its own colour tag.
                if (i == equip.enchantIndex)
                    optionText = string.Concat("<color=#3A0661>", optionText, "</color>");
                if (equip.equipBase.GetOptionKey(i) == "rand")
                    optionText += "<color=#DD9900>*</color>";

                buildText += optionText + "\n";
            }
        }
        
        description.text = buildText;

        equipImage.sprite = ResourceManager.Instance.GetEquipSprite(equip.equipBase);
        backImage.color = ResourceManager.Instance.gradeColors[(int)equip.equipBase.grade];
        frontBackImage.color = backImage.color;
    }

    void OnEnable()
    {
        // Subscribed while enabled so that changes to this item replay the effect, and removed in
        // OnDisable.
        Player.UpdatedEquipEvent += UpdatedEquipEvent;

        if(equip != null)
            Init();
    }

    void OnDisable()
    {
        Player.UpdatedEquipEvent -= UpdatedEquipEvent;
    }

    void UpdatedEquipEvent(Equip equip)
    {
        // A change to this card's item triggers Effect, which restarts the grace time, plays the
        // animation and rebuilds the text.
        if(this.equip == equip)
            Effect();
    }

    public void Touched()
    {
        // The first tap on an unopened item plays Open and marks the item open. Only later taps
        // can close a card that allows hiding.
        if (!equip.isOpen)
        {
            animator.SetTrigger("Open");
            equip.Open();
        }
        else if(hideInteraction)
            Hide();
    }

    public void TouchedInfoButton()
    {
        string infoText = string.Empty;
        string title = equip.equipBase.name;

        // With values hidden, the base description is shown and the quality line is left out.
        if (hideOptionValue)
        {
            infoText = equip.equipBase.GetDescription();
        }
        else
        {
            infoText = equip.GetDescription();
            if (equip.equipBase.type != EquipBase.Type.Skin && equip.equipBase.type != EquipBase.Type.Pet)
                title += string.Format("\n<size=18>{0} {1}</size>", Localization.Format("품질"), equip.GetDisplayHiddenLv());
        }

        var color = ResourceManager.Instance.gradeColors[(int)equip.equipBase.grade];
        SimpleInfoPopup.Instance.Show(infoIconGameObject.transform.position
            , equipImage.sprite
            , title
            , infoText
            , color, 500);
    }

    public void Hide(bool immediate = false)
    {
        // The entry is removed before the closing animation ends, so a new Create for the same
        // item and parent builds a fresh card instead of returning this one.
        shownEquipCards.Remove(reuseKey);

        if (immediate)
            OnHideEvent();
        else if(animator.isInitialized)
        {
            animator.SetTrigger("Hide");
        }
    }

    public void OnHideEvent()
    {
        if (!isDestroyed)
        {
            Destroy(gameObject);
            isDestroyed = true;
        }
    }

    public void OnDestroy()
    {
        EquipCard shownEquipCard;
        if (shownEquipCards.TryGetValue(reuseKey, out shownEquipCard) && shownEquipCard == this)
            shownEquipCards.Remove(reuseKey);
        isDestroyed = true;
    }

    public void Effect()
    {
        ignoreHideInSeconds = 0.5f;

        animator.SetTrigger("Effect");
        UpdateUI();
    }

    void Update()
    {
        ignoreHideInSeconds -= Time.deltaTime;
        // Any mouse or touch release closes a hideable card once the grace time has run out,
        // unless the info popup is open or the card itself is the selected object.
        if (Input.GetMouseButtonUp(0) && hideInteraction && ignoreHideInSeconds <= 0)
        {
            // 정보창이 연중일때는 제외. 현재 선택 게임오브젝트가 이것이 아닌 딴 곳일 때만 닫히도록.
            if(!SceneSingleton<SimpleInfoPopup>.Instance.gameObject.activeSelf)
            {
                GameObject currentSelected = EventSystem.current.currentSelectedGameObject;
                if(currentSelected != gameObject)
                    Hide();
            }
        }
    }

    public void TouchedBugChangeOptions()
    {
        // Fixed crystal reward. It is granted and the properties are regenerated only after the
        // player confirms.
        int reward = 2000;
        MFMsgBox.ShowOkCancel(Localization.Format("{0}크리스탈 보상을 받고 속성을 다시 생성하시겠습니까?", reward), string.Empty, isOk => {
            if (isOk)
            {
                Player.main.AddJewel(reward, Jewel.Type.Diamond, string.Empty, "BugRwd_" + equip.equipBase.grade, true);
                equip.ReMakeOptions();
            }
        }  
        );
    }

    public void TouchedBugDisassembly()
    {
        int diaReward = 3200;
        int stoneReward = 900;

        // After confirmation, both rewards are added before the item is disassembled and the card
        // is closed.
        MFMsgBox.ShowOkCancel(Localization.Format("{0}크리스탈과 {1}승급석 보상을 받고 분해하시겠습니까?", diaReward, stoneReward), string.Empty, isOk =>
        {
            if (isOk)
            {
                Player.main.AddJewel(diaReward, Jewel.Type.Diamond, string.Empty, "BugRwd_" + equip.equipBase.grade, true);
                Player.main.AddJewel(stoneReward, Jewel.TreasureTypeFromEquipType(equip.equipBase.type), string.Empty, "BugRwd_" + equip.equipBase.grade, true);
                Player.main.DisassemblyEquip(equip, 1);
                Hide();
            }
        }
        );
    }

    /// <summary>
    /// Returns true when the back key closed this card and false when the card was inactive, so
    /// other handlers can take the key.
    /// </summary>
    public bool OnPressedBackKey()
    {
        if(gameObject.activeSelf)
        {
            Hide();
            return true;
        }
        else
            return false;
    }
}
