// Stand-in for the store's scene parts and prefabs (crystal store list, its cash product rows, its crystal rows and the
// material merge rows): the scroll content, the buttons with the OnClick their prefabs hold, the labels and icons the
// placeholders cannot know.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void RegisterStore()
        {
            EngineHost.RegisterPrefab("Prefabs/UI/MoneyBuyListItem", () =>
            {
                var item = Make<MoneyBuyListItem>();
                item.buyButton = ButtonTo(item.gameObject, "BuyButton", item, nameof(item.TouchedBuyButton));
                Child(item.buyButton.gameObject, "Text", typeof(Text));
                return item.gameObject;
            });
            EngineHost.RegisterPrefab("Prefabs/UI/BuyListItem", () =>
            {
                var item = Make<BuyListItem>();
                // 가격 버튼은 Init 에서 켜진다
                item.buyButton = Make<BuyButton>(item.transform);
                item.buyButton.name = "BuyButton";
                PriceButton(item.buyButton);
                item.buyButton.gameObject.SetActive(false);
                return item.gameObject;
            });
            EngineHost.RegisterPrefab("Prefabs/UI/MaterialListItem", () =>
            {
                var item = Make<MaterialListItem>();
                item.title = Child(item.gameObject, "title", typeof(Text)).GetComponent<Text>();
                // 합성 두 칸 (3→4, 4→5 등급)과 교환 한 칸
                item.buttons = new[] { "MergeButton", "MergeButton", "ExchangeButton" }.Select((name, index) =>
                {
                    var button = Child(item.gameObject, name, typeof(Button)).GetComponent<Button>();
                    OnClick(button, item, nameof(item.TouchedUpgradeButton), index);
                    return button;
                }).ToList();
                item.texts = item.buttons.Select(b => Child(b.gameObject, "Text", typeof(Text)).GetComponent<Text>()).ToList();
                item.iconImages = item.buttons.Select(b => Child(b.gameObject, "Icon", typeof(Image)).GetComponent<Image>()).ToList();
                return item.gameObject;
            });
        }

        static partial void BuildStore(Transform ui)
        {
            var store = ui.Find("StoreList").GetComponent<StoreList>();
            store.scrollRect = ScrollList(store.gameObject);

            // 크리스탈 강화 아이콘
            Object.FindObjectOfType<ResourceManager>().menuIcons.spriteLists.AddRange(Sprites(new[] { "StageWarp", "BackFellow", "ReturnBonus", "EquipDropRate" }.Select(code => "Store_" + code)));
        }
    }
}
