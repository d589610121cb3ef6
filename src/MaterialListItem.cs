/*
 * Shows and runs material merging for one material code across grades 3, 4 and 5. UpdateUI shows
 * owned versus required counts per grade and enables each button when enough is owned.
 * TouchedUpgradeButton either converts lower-grade material into one of the next grade or, at
 * grade 5, trades material for random other codes of the same grade. Player.UpdatedMaterialEvent
 * refreshes the row when this code's materials change.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MaterialListItem : MonoBehaviour {
    public Text title;
    public List<Image> iconImages;
    public List<Text> texts;
    public List<Button> buttons;

    string code;
    /// <summary>
    /// Required counts by button index: 5 of grade 3, 30 of grade 4 and 5 of grade 5.
    /// </summary>
    List<ObscuredInt> upgradeValues = new List<ObscuredInt>() { 5, 30, 5 };

    public static MaterialListItem Create(string code) {
        GameObject go = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/UI/MaterialListItem"));
        MaterialListItem item = go.GetComponent<MaterialListItem>();
        // Init sets only the code and title; counts appear once UpdateUI runs, directly or through
        // the material event.
        item.Init(code);
        return item;
    }

    void OnEnable() {
        Datas.Player.UpdatedMaterialEvent += UpdatedMaterialEvent;
    }

    void OnDisable() {
        Datas.Player.UpdatedMaterialEvent -= UpdatedMaterialEvent;
    }

    void UpdatedMaterialEvent(string fullcode, double count) {
        // Events for other material codes are ignored.
        if (Datas.Material.GetCodeFromFullCode(fullcode) == code) {
            UpdateUI();
        }
    }

    public void Init(string code) {
        this.code = code;
        title.text = Datas.Material.GetName(code);
    }

    public void UpdateUI() {
        // Index i maps to grade i + 3, so the three slots cover grades 3, 4 and 5.
        for (int i = 0; i < 3; i++) {
            string fullcode = Datas.Material.GetFullCode(code, i + 3);
            ObscuredInt count = Datas.Player.main.GetMaterial(fullcode);
            ObscuredInt requiredCount = upgradeValues[i];
            iconImages[i].sprite = SceneSingleton<ResourceManager>.Instance.GetMaterialSprite(fullcode);

            string curColorCode = "#777777";
            string maxColorCode = SceneSingleton<ResourceManager>.Instance.gradeColors[i + 3].ConvertToHex();
            // The owned count is grey when short and takes the grade color once it reaches the
            // requirement, for example 4/5 grey and 5/5 colored.
            if (count >= requiredCount) {
                curColorCode = maxColorCode;
            }

            texts[i].text = string.Format("<color={0}>{1}</color><color={2}>/{3}</color>", curColorCode, count, maxColorCode, requiredCount);
            buttons[i].interactable = (count >= requiredCount);
        }
    }

    public void TouchedUpgradeButton(int index) {
        int grade = index + 3;
        // Returns early when too little is owned, matching the button's interactable state.
        if (Datas.Player.main.GetMaterial(Datas.Material.GetFullCode(code, grade)) < upgradeValues[index]) {
            return;
        }

        // Indexes 0 and 1 upgrade directly: 5 grade-3 materials become 1 grade-4 material, and 30
        // grade-4 materials become 1 grade-5 material.
        if (index < 2) {
            Datas.Player.main.AddMaterial(Datas.Material.GetFullCode(code, grade), -upgradeValues[index], "Mrg");
            Datas.Player.main.AddMaterial(Datas.Material.GetFullCode(code, grade + 1), 1, "Mrg");
        } else {
            ObscuredInt makeCount = 4;
            Datas.Material material = new Datas.Material(code.ToString(), grade, 1, string.Empty);
            string msg = Localization.Format("{0} {1}개를 합성하여\n무작위 동급 재료 {2}개를 만드시겠습니까?", material.GetColorTitle(), upgradeValues[index], makeCount);
            // At grade 5 the exchange waits for confirmation, and the cost is taken inside the
            // callback.
            MFMsgBox.ShowOkCancel(msg, string.Empty, (isOk) => {
                if (isOk) {
                    Datas.Player.main.AddMaterial(Datas.Material.GetFullCode(code, grade), -upgradeValues[index], "Chg");
                    List<int> otherCodes = new List<int>();
                    // Candidates are codes 1 to 15 except this one, so code must parse as an
                    // integer.
                    for (int i = 1; i <= 15; i++) {
                        if (i != int.Parse(code)) {
                            otherCodes.Add(i);
                        }
                    }

                    while (true) {
                        int selectCode = otherCodes[UnityEngine.Random.Range(0, otherCodes.Count)];
                        // Each chosen code is removed, so the 4 materials made all have different
                        // codes. Codes are formatted as two digits, for example 7 becomes "07".
                        otherCodes.Remove(selectCode);
                        Datas.Player.main.AddMaterial(Datas.Material.GetFullCode(selectCode.ToString("00"), grade), 1, "Chg");
                        makeCount--;
                        if (makeCount == 0) {
                            break;
                        }
                    }
                }
            });
        }
    }
}
