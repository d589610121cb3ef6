/*
 * Shows the current text of an item property next to the new rolled results and reports the
 * player's choice through one callback. Show loads the prefab, stores the callback and fills one
 * toggle per result, with the first toggle switched on. While the toggles change, OK stays enabled
 * only if some toggle in the group is on. OK and Cancel each open a confirmation box. The callback
 * runs only after the player confirms, with the chosen toggle index or -1, and then the panel is
 * destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EnchantConfirmPanel : MonoBehaviour
{
    /// <summary>
    /// Receives the index of the accepted result, or -1 when the player declines. Show sets it, and
    /// it runs at most once per confirmation, right before the panel is destroyed.
    /// </summary>
    Action<int> TouchedButton;
    public Text previousText;
    public List<Toggle> equipStateToggles;
    public Button okButton;

    public static void Show(string previous, List<string> enchants, Action<int> TouchedButton)
    {
        var go = Instantiate(Resources.Load<GameObject>("Prefabs/UI/EnchantConfirmPanel"));
        var panel = go.GetComponent<EnchantConfirmPanel>();
        panel.TouchedButton = TouchedButton;
        panel.previousText.text = previous;
        // Toggles beyond the number of results are hidden. With two results and three toggles, the
        // third stays inactive, and results beyond the toggle count are never displayed.
        for(int i = 0;i < panel.equipStateToggles.Count;i++)
        {
            var toggle = panel.equipStateToggles[i];
            if (i < enchants.Count)
            {
                toggle.gameObject.SetActive(true);
                toggle.onValueChanged.AddListener(panel.OnEquipStateChanged);
                toggle.isOn = i == 0;
                var text = toggle.GetComponentInChildren<Text>();
                text.text = enchants[i];
            }
            else
                toggle.gameObject.SetActive(false);
        }
        panel.okButton.interactable = true;

        panel.gameObject.SetActive(true);
    }

    public void OnEquipStateChanged(bool isOn)
    {
        // Assumes the first toggle belongs to a ToggleGroup that all the toggles share.
        okButton.interactable = equipStateToggles[0].group.AnyTogglesOn();
    }

    public void TouchedOkButton()
    {
        // The position in equipStateToggles equals the position in the results list, because
        // toggle i shows enchants[i].
        var selectedIndex = equipStateToggles.FindIndex(item => { return item.isOn; });
        if(selectedIndex >= 0)
        {
            var selectedText = equipStateToggles[selectedIndex].GetComponentInChildren<Text>().text;
            MFMsgBox.ShowOkCancel("[" + selectedText + "]\n" + Localization.Format("교체를 수락하시겠습니까?"), string.Empty
                , (isOK) => {
                    if(isOK)
                    {
                        TouchedButton(selectedIndex);
                        Hide();
                    }
                });
        }
    }

    public void TouchedCancelButton()
    {
        MFMsgBox.ShowOkCancel(Localization.Format("거부하시겠습니까?\n비용은 돌려 받을 수 없습니다."), string.Empty,
            (isOK) => {
                if (isOK)
                {
                    TouchedButton(-1);
                    Hide();
                }
            });
    }

    public void Hide()
    {
        Destroy(gameObject);
    }
}
