/*
 * Builds and plays a floating damage or heal number on a pooled text object. The creature overload
 * turns a damage value into text, colour, speed and scale, then passes them to the string
 * overload, which applies them and fires the animator trigger. Enabling the object starts a
 * two-second timer that passes it to DestroyAPS.
 */
using System;
using System.Collections;
using Datas;
using UnityEngine;
using UnityEngine.UI;

public class DamageText : MonoBehaviour
{
    public static Color32 LeftSideCriticalDamageColor = new Color32(255, 000, 000, 255);
    public static Color32 RightSideCriticalDamageColor = new Color32(255, 237, 000, 255);
    public static Color32 LeftSideDamageColor = new Color32(230, 30, 30, 255);
    public static Color32 RightSideDamageColor = new Color32(255, 195, 000, 255);
    public static Color32 HealColor = new Color32(052, 168, 083, 255);
    
    public CanvasGroup canvasGroup;
    public Animator animator;
    public Gradient gradient;
    public Text text;

    public void StartAnimation(string textString, Color color, float speed, float scale, bool isCritical = false)
    {
        this.transform.localScale = new Vector3(scale, scale, 1);
        this.animator.speed = speed;
        this.text.color = color;
        this.text.text = textString;

        // The gradient's bottom colour is the text colour at half brightness on normal hits and
        // full brightness on criticals, so a red of 230 becomes 115 on a normal hit.
        var colorRate = 0.5f;
        if (isCritical) colorRate = 1;
        
        gradient.bottomColor = new Color(this.text.color.r * colorRate, this.text.color.g * colorRate, this.text.color.b * colorRate);

        if (isCritical)
            animator.SetTrigger("Critical");
        else
            animator.SetTrigger("Normal");
    }

    public void StartAnimation(Creature creature, double damage, bool isCritical)
    {
        Color color = Color.white;
        var speed = 1f;
        
        // Scale grows with the share of max HP the value represents and is capped at 1.3: 50
        // damage on 200 max HP gives 1.25, while 100 damage gives 1.5, which is clamped to 1.3.
        var scale = 1f + (float) (Math.Abs(damage) / (double) creature.creatureBase.hpMax);
        if (scale > 1.3f) scale = 1.3f;
        
        var text = string.Empty;
        
        if (isCritical)
            text = "Critical\n";
        
        // A negative value is a heal, shown as a positive number with a "+" prefix in HealColor at
        // slower speed; a critical keeps its "Critical" line above it.
        if (damage < 0)
        {
            speed = 0.7f;
            text += "+" + CurrencyConverter.ToExtensionCurrencyString(-1 * damage);
            color = HealColor;
        }
        else
        {
            speed = 1;
            text += CurrencyConverter.ToExtensionCurrencyString(damage);

            // Damage colour depends on the critical flag and on the side of the creature that was
            // hit.
            if (isCritical)
            {
                if (creature.side == Creature.Side.Left)
                {
                    color = LeftSideCriticalDamageColor;
                }
                else
                {
                    color = RightSideCriticalDamageColor;
                }
            }
            else
            {
                if (creature.side == Creature.Side.Left)
                {
                    color = LeftSideDamageColor;
                }
                else
                {
                    color = RightSideDamageColor;
                }
            }
        }   
        
        StartAnimation(text, color, speed, scale, isCritical);
    }

    void OnEnable()
    {
        StartCoroutine(StartDestroyTimer());
    }
    
    /// <summary>
    /// WaitForSeconds runs on scaled time, so the text stays up while the game is paused.
    /// </summary>
    IEnumerator StartDestroyTimer()
    {
        yield return new WaitForSeconds(2);
        PoolingSystemExtensions.DestroyAPS(this.gameObject);
    }
}
