// Stand-in for the main scene's HUD content (top panel's auto-skill and folding controls, tip bar, tutorial, debug panel) and the prefabs of the message box and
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

            // 상단 패널: 자동 스킬 토글과 그 위에 놓인 잠금 버튼, 정보 접기 버튼
            var top = ui.Find("TopPanel").GetComponent<TopPanel>();
            top.autoSkillToggle = Child(top.gameObject, "autoSkillToggle", typeof(Toggle)).GetComponent<Toggle>();
            OnValueChanged(top.autoSkillToggle, top, nameof(top.ChangedAutoSkillToggle));
            top.autoSkillLockButton = Over(top.autoSkillToggle.gameObject, "autoSkillLockButton");
            ButtonTo(top.gameObject, "FoldingInformationButton", top, nameof(top.TouchedFoldingInformationButton));
            top.foldingInfoPanel = Child(top.gameObject, "foldingInfoPanel");
            top.offensiveSumText = Child(top.foldingInfoPanel, "offensiveSumText", typeof(Text)).GetComponent<Text>();
            top.defenceSumText = Child(top.foldingInfoPanel, "defenceSumText", typeof(Text)).GetComponent<Text>();
            top.exploreSumText = Child(top.foldingInfoPanel, "exploreSumText", typeof(Text)).GetComponent<Text>();
            top.goldFindSumText = Child(top.foldingInfoPanel, "goldFindSumText", typeof(Text)).GetComponent<Text>();
            top.equipFindSumText = Child(top.foldingInfoPanel, "equipFindSumText", typeof(Text)).GetComponent<Text>();
            top.materialFindSumText = Child(top.foldingInfoPanel, "materialFindSumText", typeof(Text)).GetComponent<Text>();

            // 디버그 패널: 숫자 칸, 토글, 버튼 (버튼 이름은 핸들러 이름에서)
            var debug = Make<DebugPanel>(ui);
            debug.speedField = Field(debug.gameObject, "speedField");
            debug.monsterField = Field(debug.gameObject, "monsterField");
            debug.stageJumpField = Field(debug.gameObject, "stageJumpField");
            debug.moneyField = Field(debug.gameObject, "moneyField");
            debug.timeField = Field(debug.gameObject, "timeField");
            debug.autoStatToggle = Child(debug.gameObject, "autoStatToggle", typeof(Toggle)).GetComponent<Toggle>();
            OnValueChanged(debug.autoStatToggle, debug, nameof(debug.ChangedAutoStat));
            debug.debugToggle = Child(debug.gameObject, "debugToggle", typeof(Toggle)).GetComponent<Toggle>();
            debug.debugToggle.isOn = true;
            OnValueChanged(debug.debugToggle, debug, nameof(debug.ChangedDebugMode));
            foreach (var handler in new[] { nameof(debug.TouchedMoney), nameof(debug.TouchedShowMeTheMoney), nameof(debug.TouchedSpeedButton),
                nameof(debug.TouchedStageJumpButton), nameof(debug.TouchedStageUpButton), nameof(debug.TouchedTimeButton), nameof(debug.TouchedAddHourButton),
                nameof(debug.TouchedSaveButton), nameof(debug.TouchedRebirthButton), nameof(debug.TouchedIntroButton), nameof(debug.TouchedNewButton) })
            {
                string name = handler.Substring("Touched".Length);
                ButtonTo(debug.gameObject, name.EndsWith("Button") ? name : name + "Button", debug, handler);
            }

            var tutorial = Make<TutorialManager>(ui);
            tutorial.tag = "PopupStack";
            tutorial.messageBoxPanel = Child(tutorial.gameObject, "MessageBoxPanel", typeof(Button));
            OnClick(tutorial.messageBoxPanel.GetComponent<Button>(), tutorial, nameof(tutorial.OnClickMessageBox));
            foreach (var speaker in new[] { "Boy", "Girl" })
            {
                var box = Child(tutorial.messageBoxPanel, speaker + "Box");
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
