/*
 * A pooled row for one hidden dungeon, showing its first reward and the required materials as
 * owned/needed counts. Its enter button is interactable only when every material meets the needed
 * count. Create assigns the dungeon and a stage from dungeon.CreateStage before activating the
 * object. Material changes for a needed code refresh the row. Pressing enter checks pet-piece or
 * equipment-space limits before starting the stage.
 */
using UnityEngine;
using UnityEngine.UI;
using Datas;
using System.Collections.Generic;

public class DungeonTreasureListItem : MonoBehaviour
{
    public Text title;
    public Text description;
    public Image iconImage;
    public Image iconFrame;
    public List<Image> materialImages;
    public List<Text> materialTexts;
    public Stage stage;
    public Dungeon dungeon;

    public Button openButton;

    public static DungeonTreasureListItem Create(Dungeon dungeon, Transform parent)
    {
        var go = PoolingSystem.Instance.InstantiateAPS("DungeonTreasureListItem");
        var item = go.GetComponent<DungeonTreasureListItem>();
        item.dungeon = dungeon;
        item.stage = dungeon.CreateStage();
        go.transform.SetParent(parent, false);
        go.SetActive(true);
        return item;
    }

    void OnEnable()
    {
        UpdateUI();
        Player.UpdatedMaterialEvent += UpdatedMaterialEvent;
    }

    void OnDisable()
    {
        Player.UpdatedMaterialEvent -= UpdatedMaterialEvent;
    }

    private void UpdatedMaterialEvent(string code, double value)
    {
        if (stage.needMaterialCodes.Contains(code))
            UpdateUI();
    }

    public void UpdateButton()
    {
        bool interactable = true;
        for (int i = 0; i < stage.needMaterialCodes.Count; i++)
        {
            // Every needed material shares one required count. A single short material disables
            // the button.
            if (stage.needMaterialCount > Player.main.GetMaterial(stage.needMaterialCodes[i]))
            {
                interactable = false;
                break;
            }
        }
        openButton.interactable = interactable;


        if (openButton.interactable)
            openButton.GetComponentInChildren<Text>().text = Localization.Format("입장");
        else
            openButton.GetComponentInChildren<Text>().text = Localization.Format("재료부족");
    }

    public void UpdateUI()
    {
        // The row is left unchanged without a stage or any reward, since later steps read the
        // first treasure.
        if (stage == null || stage.rewardTreasures.Count == 0)
            return;

        title.text = stage.GetFullTitle();
        var treasure = stage.GetFirstTreasure();

        if (treasure is EquipDice)
        {
            var equip = (EquipDice)treasure;
            // Equipment rewards use a menu icon keyed by stage type and equipment type. Other
            // rewards use the jewel's own sprite.
            iconImage.sprite = SceneSingleton<ResourceManager>.Instance.menuIcons.GetSprite(stage.stageType + "_" + equip.type);
            iconFrame.color = equip.GetColor();
        }
        else if (treasure is Jewel)
        {
            var jewel = (Jewel)treasure;
            iconImage.sprite = jewel.GetIconSprite();
            iconFrame.color = jewel.GetColor();
        }
        description.text = Localization.Format("보상 : {0}", treasure.GetTitle());
        description.color = treasure.GetColor();
        

        // A material slot is filled for each needed code, and the remaining slots are hidden.
        for (int i = 0; i < materialTexts.Count; i++)
        {
            if (i < stage.needMaterialCodes.Count)
            {
                int owned = Player.main.GetMaterial(stage.needMaterialCodes[i]);
                // The owned count is grey when short and uses the grade colour when enough. The
                // "/needed" part always uses the grade colour.
                string enough_hex = "#777777";
                var grade = Datas.Material.GetGradeFromFullCode(stage.needMaterialCodes[i]);
                string item_hex = SceneSingleton<ResourceManager>.Instance.gradeColors[grade].ConvertToHex();
                if (owned >= stage.needMaterialCount)
                    enough_hex = item_hex;
                
                materialImages[i].sprite = SceneSingleton<ResourceManager>.Instance.GetMaterialSprite(stage.needMaterialCodes[i]);
                
                // Owning 3 of 5, for example, shows a grey "3" followed by "/5" in the grade
                // colour.
                materialTexts[i].text = string.Format("<color={0}>{1}</color><color={2}>/{3}</color>", enough_hex, owned, item_hex, stage.needMaterialCount);
                materialImages[i].gameObject.SetActive(true);
                materialTexts[i].gameObject.SetActive(true);
            }
            else
            {
                materialImages[i].gameObject.SetActive(false);
                materialTexts[i].gameObject.SetActive(false);
            }
        }
        UpdateButton();
    }

    public void TouchedOpenButton()
    {
        // Pet dungeons are blocked when the pet's pieces are full. All other dungeons need room
        // for one piece of equipment.
        if (dungeon.type == Dungeon.Type.Pet)
        {
            var petBase = EquipBase.GetPetBase(dungeon.code);
            if (petBase.IsFullPetPiece())
            {
                MFMsgBox.Show(Localization.Format("{0} 조각은 더이상 보유할 수 없습니다.", petBase.ColorName()));
                return;
            }
        }
        else
        {
            if (!Player.main.IsEquipSpace(1))
            {
                MFMsgBox.Show(Localization.Format("장비가방이 가득 찼습니다. 필요없는 장비를 분해해주세요"));
                return;
            }
        }

        SceneSingleton<BattleField>.Instance.StartStage(stage);
    }

}
