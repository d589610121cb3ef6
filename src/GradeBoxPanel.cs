/*
 * Opens a grade box of a given base grade and rolls three equips from it, using a per-grade fail
 * counter that raises the chance of extra grade steps. Show rolls three grades and picks a random
 * equipment base for each one. It then hands two delegates to SaveWithServerRetry. The first
 * stores the new fail count, runs the payment callback and calls AddEquip with true. The second
 * calls AddEquip with false, plays the open sound and reveals each equip as a delayed card.
 * TouchedCloseButton hides the cards and the panel.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using Datas;


public class GradeBoxPanel : SceneSingleton<GradeBoxPanel>
{
    public Transform equipCardsTranform;

    private List<EquipCard> equipCards = new List<EquipCard>();

    public void Show(int baseGrade, Action PaidAction)
    {
        List<Equip> newEquips = new List<Equip>(); // 획득 장비

        // Works on a local copy, which is written back to Player.main only inside the first save
        // delegate.
        int failCount = Player.main.gradeBoxFailCounts[baseGrade];

        UpgradeBase gradeBoxBase = UpgradeBase.GetBase("StoreGrade" + baseGrade + "Box");
        double gradeUpRate = gradeBoxBase.GetValue();
        double gradeUpRateFailed = gradeBoxBase.GetCustomValue();


        List<int> resultGrades = new List<int>();
        int highestGrade = baseGrade;
        for (int i = 0; i < 3; ++i)
        {
            int resultGrade = baseGrade;

            // The first step uses gradeUpRate. Each further step up to grade 6 uses the custom
            // value plus 0.01 per stored failure, so a custom value of 0.1 with failCount 5 gives
            // 0.15. A successful extra step resets failCount, which also lowers the chance for the
            // rolls that follow.
            if (UnityEngine.Random.value <= gradeUpRate)
            {
                resultGrade++;

                while (resultGrade < 6)
                {
                    float failedRate = (float)gradeUpRateFailed + failCount * 0.01f;
                    if (UnityEngine.Random.value <= failedRate)
                    {
                        resultGrade++;

                        if (resultGrade == 6)
                            GameManager.DebugLog("GradeBox Grade:" + resultGrade + " randSeed:" + failedRate);


                        failCount = 0;
                    }
                    else break;
                }
            }

            if (resultGrade > highestGrade)
                highestGrade = resultGrade;

            resultGrades.Add(resultGrade);
        }
        // 올라간 등급이 없으면 랜덤으로 하나 선정
        if (highestGrade == baseGrade)
            resultGrades[UnityEngine.Random.Range(0, resultGrades.Count)] ++;

        // highestGrade is not raised by the random bump, so a box where nothing rose still counts
        // as a failure. The counter also grows when the best roll reached only base+1, for example
        // base 3 with a best result of 4.
        if (highestGrade <= baseGrade + 1)
            failCount++;

        // 등급에 맞춰 장비 획득
        for (int i = 0; i < 3; ++i)
        {
            List<EquipBase.Type> equipTypes = new List<EquipBase.Type>();

            // A grade 6 result becomes a skin with a 0.35 chance; otherwise the type is drawn from
            // weapon, armour and accessory.
            if (resultGrades[i] == 6 && UnityEngine.Random.value < 0.35)
            {
                equipTypes = new List<EquipBase.Type>() { Datas.EquipBase.Type.Skin };
            }
            else
            {
                equipTypes = new List<EquipBase.Type>() { Datas.EquipBase.Type.Wpn, Datas.EquipBase.Type.Arm, Datas.EquipBase.Type.Acc };
            }

            var equipBase = EquipBase.GetRandomEquipBase(resultGrades[i], equipTypes);
            var equip = new Datas.Equip(equipBase, 0, 0, "GradeBox" + baseGrade, false, Ability.PointType.None);
            newEquips.Add(equip);
        }


        Singleton<DataManager>.Instance.SaveWithServerRetry(delegate
        {
            gameObject.SetActive(true);

            Player.main.gradeBoxFailCounts[baseGrade] = failCount;
            PaidAction();
            for (int i = 0; i < 3; ++i)
                Player.main.AddEquip(newEquips[i], true);
        },
        delegate
        {
            // These are the card positions in order. Delays of 0.5, 1.0 and 1.5 seconds reveal the
            // cards one after another.
            Vector2[] positions = new Vector2[] { new Vector2(0.0f, 0.05f), new Vector2(-0.55f, -1.05f), new Vector2(0.55f, -1.05f) };

            SceneSingleton<ResourceManager>.Instance.PlayUISound("OpenBox", 1.0f);
            for (int i = 0; i < 3; i++)
            {
                Player.main.AddEquip(newEquips[i], false);
                StartCoroutine(CreateEquipCard(newEquips[i], positions[i], (i + 1) * 0.5f));
            }
        });
    }

    IEnumerator CreateEquipCard(Equip equip, Vector2 position, float delay)
    {
        yield return new WaitForSeconds(delay);
        SceneSingleton<ResourceManager>.Instance.PlayUISound("ShowEquip", 1.0f);
        equipCards.Add(EquipCard.Create(equip, position, equipCardsTranform, EquipCard.OpenType.CloseShow, false, false));
    }

    public void TouchedCloseButton()
    {
        // Hides the cards and empties the list, so the next opening starts with no leftover cards.
        foreach (var card in equipCards)
            card.Hide(true);
        equipCards.Clear();

        gameObject.SetActive(false);
    }

}
