// Stand-in for the store's scene parts and prefabs (crystal store list and its product rows): the scroll content
// and the buy button's label the placeholders cannot know.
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
                item.buyButton = Child(item.gameObject, "BuyButton", typeof(Button)).GetComponent<Button>();
                Child(item.buyButton.gameObject, "Text", typeof(Text));
                return item.gameObject;
            });
        }

        static partial void BuildStore(Transform ui)
        {
            var store = ui.Find("StoreList").GetComponent<StoreList>();
            store.scrollRect = ScrollList(store.gameObject);
        }
    }
}
