/*
 * Once a second, refreshes the super potion indicator. It is visible while time remains, uses a
 * paid or free icon depending on IsActivePotion(true), and shows the remaining time in minutes
 * rounded up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BuffPanel : MonoBehaviour
{
    public Image superPotionImage;
    public Text superPotionText;

    void Awake()
    {
        superPotionImage.gameObject.SetActive(false);
    }

    void OnEnable()
    {
        // A new refresh loop is started on each enable.
        StartCoroutine(UpdateUI());
    }

    IEnumerator UpdateUI()
    {
        while (true)
        {
            // The first refresh comes one second after enabling, which is why Awake hides the
            // image.
            yield return new WaitForSeconds(1f);

            if (Datas.Player.main.superPotionRemainTime > 0)
            {
                superPotionImage.gameObject.SetActive(true);
                if (SceneSingleton<WorldManager>.Instance.IsActivePotion(true))
                    superPotionImage.sprite = SceneSingleton<ResourceManager>.Instance.menuIcons.GetSprite("Store_SuperPotion");
                else
                    superPotionImage.sprite = SceneSingleton<ResourceManager>.Instance.menuIcons.GetSprite("Store_FreeSuperPotion");

                // The remaining seconds are rounded up to minutes; 61 s shows 2 and 60 s shows 1.
                superPotionText.text = Localization.Format("{0}분", System.Math.Ceiling((double)Datas.Player.main.superPotionRemainTime / 60d));
            }
            else
            {
                superPotionImage.gameObject.SetActive(false);
            }
        }
    }       
}
