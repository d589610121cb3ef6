// Stand-in for the main scene's HUD content (tip bar, tutorial, debug panel) and the prefabs of the message box and
// the anti-bot puzzle, as their scene/prefab files would hold them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void RegisterHud()
        {
            EngineHost.RegisterPrefab("Prefabs/UI/MFMsgBox", () =>
            {
                var box = Make<MFMsgBox>();
                box.tag = "PopupStack";
                box.okButton = Child(box.gameObject, "OkButton", typeof(Button)).GetComponent<Button>();
                box.okButtonTransform = (RectTransform)box.okButton.transform;
                box.okText = Child(box.okButton.gameObject, "Text", typeof(Text)).GetComponent<Text>();
                box.cancelButton = Child(box.gameObject, "CancelButton", typeof(Button)).GetComponent<Button>();
                box.cancelButtonTransfrom = (RectTransform)box.cancelButton.transform;
                box.cancelText = Child(box.cancelButton.gameObject, "Text", typeof(Text)).GetComponent<Text>();
                return box.gameObject;
            });
            EngineHost.RegisterPrefab("Prefabs/UI/BotBlockPanel", () =>
            {
                var panel = Make<BotBlockPanel>();
                var area = Child(panel.gameObject, "Area");
                ((RectTransform)area.transform).sizeDelta = new Vector2(600, 800);
                var source = Child(area, "Source", typeof(Image), typeof(_2dxFX_ColorChange), typeof(BotBlockSource));
                var target = Child(area, "Target", typeof(Image), typeof(_2dxFX_ColorChange));
                panel.sourceImage = source.GetComponent<Image>();
                panel.sourceColorFxs = source.GetComponent<_2dxFX_ColorChange>();
                panel.botBlockSource = source.GetComponent<BotBlockSource>();
                panel.targetImage = target.GetComponent<Image>();
                panel.targetColorFxs = target.GetComponent<_2dxFX_ColorChange>();
                return panel.gameObject;
            });
        }

        static partial void BuildHud(Transform ui)
        {
            ui.gameObject.name = "Canvas";  // NotificationPanel 이 "/Canvas" 로 찾는다
            Make<TipBar>(ui);
            Make<DebugPanel>(ui);

            var tutorial = Make<TutorialManager>(ui);
            foreach (var speaker in new[] { "Boy", "Girl" })
            {
                var box = Child(tutorial.gameObject, speaker + "Box");
                Child(box, speaker, typeof(Image));
                Child(box, "Text", typeof(Text));
                if (speaker == "Boy") tutorial.boy = box; else tutorial.girl = box;
            }

            // 짧은 튜토리얼 하나: 말풍선 한 줄, 장비 탭을 가리키는 화살표 한 줄
            var scenario = Make<TutorialScenario>(ui);
            scenario.tutorialTag = "TutorialEquipTab";
            var equipTab = ui.Find("BottomPanel/EquipListTab");
            scenario.conditionIfDisabledObject = ui.Find("EquipList").gameObject;  // 장비 목록이 닫혀 있고
            scenario.conditionIfEnabledObject = equipTab.gameObject;              // 장비 탭이 보일 때
            scenario.lines = new List<TutorialManager.Line>
            {
                new TutorialManager.Line { type = TutorialManager.Line.Type.Script, speaker = TutorialManager.Line.Speaker.Girl, script = "Welcome! Tap the equipment tab to see your gear." },
                new TutorialManager.Line { type = TutorialManager.Line.Type.Arrow, targetTransfrom = equipTab, arrowDirection = TutorialManager.Line.ArrayDirection.Bottom },
            };
        }
    }
}
