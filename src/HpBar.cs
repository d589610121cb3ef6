/*
 * Draws a health bar by scaling the fill on x and colouring it for each side.
 */
using UnityEngine;

public class HpBar : MonoBehaviour
{
    public Transform hpTransform;
    public static Color32 HeroColor = new Color32(52, 168, 83, 255);
    public static Color32 MonsterColor = new Color32(200, 15, 15, 255);

    public void SetHpRate(float rate)
    {
        // The rate is the fill's x scale, so 0.25 shows a quarter. At exactly 0, both the bar and
        // fill renderers are hidden, and nothing here shows them again.
        hpTransform.localScale = new Vector3(rate, 1, 1);
        if (rate == 0)
        {
            gameObject.GetComponent<SpriteRenderer>().enabled = false;    
            hpTransform.gameObject.GetComponent<SpriteRenderer>().enabled = false;    
        }
    }

    public void SetColor(Color color)
    {
        hpTransform.gameObject.GetComponent<SpriteRenderer>().color = color;
    }
}
