/*
 * Debug-only control panel whose buttons and fields grant currency and materials, shift the server
 * clock and saved timestamps, change game speed, jump stages, and reset or save data. Awake keeps
 * the panel hidden unless GameManager.isDebug is set, and OnEnable starts a clock that shows
 * server time every second. Space pauses or resumes the game and hides or shows the panel's
 * children along with it. Auto stat mode runs a coroutine that spends gold on hero attack and
 * vitality upgrades in turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Datas;
using UnityEngine;
using UnityEngine.UI;

public class DebugPanel : MonoBehaviour
{
    public Toggle autoStatToggle;
    public Toggle debugToggle;
    
    public InputField speedField;
    public InputField monsterField;
    public InputField stageJumpField;
    public InputField moneyField;
    public InputField timeField;
    public Text currentTime;

    /// <summary>
    /// Handle of the running auto-stat coroutine, kept so the toggle can stop it; null when
    /// stopped.
    /// </summary>
    private Coroutine autoStatCoroutine;

    void Awake()
    {
        this.gameObject.SetActive(GameManager.isDebug);
    }

    /// <summary>
    /// Picks a random weapon, armour or accessory base of the given grade and gives it a random
    /// level from 1 to maxLevel inclusive, because Random.Range with ints excludes its upper bound.
    /// Both position coordinates fall in [-2, 2).
    /// </summary>
    void CreateCard(int grade)
    {
        var equipBase = EquipBase.GetRandomEquipBase(grade, new List<EquipBase.Type>(){EquipBase.Type.Wpn, EquipBase.Type.Arm, EquipBase.Type.Acc});
        
        var equip = new Equip(equipBase, UnityEngine.Random.Range(1, (int)equipBase.levelUpUpgradeBase.maxLevel + 1));
        var card = EquipCard.Create(equip, new Vector2(UnityEngine.Random.value * 4 - 2, UnityEngine.Random.value * 4 - 2), SceneSingleton<UICanvas>.Instance.transform, EquipCard.OpenType.Show);
    }

    void CreateCard(EquipBase equipBase, Vector2 positionRate)
    {
        var equip = new Equip(equipBase, UnityEngine.Random.Range(1, (int)equipBase.levelUpUpgradeBase.maxLevel + 1));
        var card = EquipCard.Create(equip, positionRate, SceneSingleton<UICanvas>.Instance.transform, EquipCard.OpenType.Show);
        card.transform.localScale = new Vector3(0.3f, 0.3f, 0.4f);
    }
    
    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // Pausing hides every child of the panel. Resuming shows them all and restores time
            // scale 1, not any speed set earlier through the speed field.
            if (Time.timeScale > 0)
            {
                foreach (Transform child in this.transform)
                {
                    child.gameObject.SetActive(false);
                }

                Time.timeScale = 0;

                StartCoroutine(CaptureScreen());
            }
            else
            {
                foreach (Transform child in this.transform)
                {
                    child.gameObject.SetActive(true);
                }

                Time.timeScale = 1;
            }
        }
    }
    
    void OnEnable()
    {
        StartCoroutine(StartTime());
    }
    
    IEnumerator StartTime()
    {
        // The clock stops updating while time scale is 0. The "hh" format gives a 12-hour clock.
        while (true)
        {
            yield return new WaitForSeconds(1f);
            currentTime.text = MFHttpManager.ServerNow.ToLocalTime().ToString("MM.dd hh:mm ddd");
        }
    }
    
    IEnumerator CaptureScreen()
    {
        yield return new WaitForEndOfFrame();
    }
    
    public void ChangedAutoStat()
    {
        if (autoStatToggle.isOn)
        {
            autoStatCoroutine = StartCoroutine(StartAutoStat());
        }
        else if (autoStatCoroutine != null)
        {
            StopCoroutine(autoStatCoroutine);
            autoStatCoroutine = null;
        }
    }

    public void ChangedDebugMode()
    {
        if (debugToggle.isOn)
        {
            GameManager.isDebug = true;
        }
        else
        {
            GameManager.isDebug = false;
        }
        
        // Every child except the debug toggle follows the toggle, so the toggle stays visible and
        // can turn debug mode back on.
        foreach (Transform child in this.transform)
        {
            if (child.gameObject != debugToggle.gameObject)
            {
                child.gameObject.SetActive(debugToggle.isOn);
            }
        }
    }
    
    IEnumerator StartAutoStat()
    {
        var targetHeroIndex = 0;
        
        while (true)
        {
            yield return new WaitForSeconds(3);
        
            // Heroes are taken in turn: the index grows by one per pass and wraps with the hero
            // count, so with two battle heroes the passes go 0, 1, 0, 1. An empty list makes the
            // modulo throw, which ends the coroutine.
            var heros = Player.main.GetHeroes(Creature.Type.Battle);
            
            var targetHero = heros[targetHeroIndex % heros.Count];
            
            var atkBase = (UpgradeBase)UpgradeBase.GetBase("HeroAtkStat").DeepCopy();
        
            // Each upgrade is bought only if gold covers the price at the hero's current stat
            // level. Attack is checked first, so vitality sees the gold left after it.
            if (atkBase.GetLvUpPrice((int)targetHero.atkStat) <= Player.main.GetJewel(Jewel.Type.Gold))
            {
                Player.main.AddJewel(-atkBase.GetLvUpPrice((int)targetHero.atkStat), Jewel.Type.Gold, string.Empty, "Debug", true);
                targetHero.UpStatAtk();
            }

            var vitBase = (UpgradeBase)UpgradeBase.GetBase("HeroVitStat").DeepCopy();
            if (vitBase.GetLvUpPrice((int)targetHero.vitStat) <= Player.main.GetJewel(Jewel.Type.Gold))
            {
                Player.main.AddJewel(-vitBase.GetLvUpPrice((int)targetHero.vitStat), Jewel.Type.Gold, string.Empty, "Debug", true);
                targetHero.UpStatVit();
            }
            
            targetHeroIndex++;
        }
    }
    
    public void TouchedAddHourButton()
    {
        int hours;
        // A failed parse leaves hours at 0 and the clock unchanged. timeField is shared with
        // TouchedTimeButton, which reads the same text as minutes.
        int.TryParse(timeField.text, out hours);
        MFHttpManager.ServerNow = MFHttpManager.ServerNow.AddHours(hours);
    }
    
    public void TouchedSpeedButton()
    {
        int speed;
        int.TryParse(speedField.text, out speed);
        // Unparsable text gives 0, which pauses the game.
        Time.timeScale = speed;
    }
    
    public void TouchedRebirthButton()
    {
        SceneSingleton<WorldManager>.Instance.ReturnGame(1);
    }

    public void TouchedNewButton()
    {
        MFMsgBox.ShowOkCancel("Reset All Data?", string.Empty, isOk =>
        {
            if (isOk)
            {
                SceneSingleton<WorldManager>.Instance.ResetGame();
            }
        });
    }

    public void TouchedIntroButton()
    {
        AccountManager.Instance.Logout();
        SceneSingleton<WorldManager>.Instance.GotoIntro();
    }
    
    public void TouchedSaveButton()
    {
        SceneSingleton<BottomPanel>.Instance.dungeonDimButton.gameObject.SetActive(false);
        SceneSingleton<BottomPanel>.Instance.pvpDimButton.gameObject.SetActive(false);
        
        // The weekly dungeon state is reset before the save, so the saved data carries the reset.
        Player.main.weekDungeonDateTime = MFHttpManager.ServerNow;
        Player.main.weekDungeonRewards.Clear();
        Player.main.weekDungeonTry = -1;
        
        Singleton<DataManager>.Instance.SaveWithServer();
    }

    public void TouchedShowMeTheMoney()
    {
        // The gold grant is 1000 times the current gold, so it scales with the balance.
        Player.main.AddJewel(Player.main.gold * 1000, Jewel.Type.Gold, string.Empty, "Debug", true);
        
        Player.main.AddJewel(9000, Jewel.Type.HeroScroll, string.Empty, "Debug", true);
        Player.main.AddJewel(9000, Jewel.Type.EquipPiece, string.Empty, "Debug", true);
        Player.main.AddJewel(9000, Jewel.Type.HeroBook, string.Empty, "Debug", true);
        
        Player.main.AddJewel(9000, Jewel.Type.WpnStone, string.Empty, "Debug", true);
        Player.main.AddJewel(9000, Jewel.Type.ArmStone, string.Empty, "Debug", true);
        Player.main.AddJewel(9000, Jewel.Type.AccStone, string.Empty, "Debug", true);
        
        Player.main.AddJewel(9000, Jewel.Type.Diamond, string.Empty, "Debug", true);
        Player.main.AddJewel(9000, Jewel.Type.SkyStone, string.Empty, "Debug", true);

        // Material codes are the number padded to two digits, then "_G", then a grade from 3 to 5,
        // running from "01_G3" to "15_G5": 45 codes, 100 of each.
        for (int i = 1; i <= 15; i++)
        {
            for (int j = 3; j <= 5; j++)
            {
                Player.main.AddMaterial(i.ToString("00")+ "_G" + j, 100, "Debug");
            }
        }
    }
    
    public void TouchedMoney()
    {
        int money;
        int.TryParse(moneyField.text, out money);
        Player.main.ResetJewel(money);
    }
    
    public void TouchedTimeButton()
    {
        int minutes;
        int.TryParse(timeField.text, out minutes);
        // Pushes previousDateTime back by the entered minutes and raises needPauseProcess on the
        // world manager.
        Player.main.previousDateTime = Player.main.previousDateTime.AddMinutes(-minutes);
        SceneSingleton<WorldManager>.Instance.needPauseProcess = true;
    }
    
    public void TouchedStageUpButton()
    {
        // Kills every living right-side creature and clears every hero's cooldown.
        foreach (var rightSideSprite in SceneSingleton<BattleField>.Instance.rightSideSprites)
        {
            if (rightSideSprite.creature.IsLive())
            {
                rightSideSprite.Die();
            }
        }

        foreach (var hero in Player.main.heroes)
        {
            hero.RemoveCoolTime();
        }
    }
    
    public void TouchedStageJumpButton()
    {
        int level;
        int.TryParse(stageJumpField.text, out level);

        int monsterCode;
        int.TryParse(monsterField.text, out monsterCode);
        
        // An empty, unparsable or non-positive level falls back to stage 1.
        if (level <= 0) level = 1;
        
        var stage = Player.main.GetStage(level);
        // A positive monster code replaces both the servant list and the boss list with that
        // single monster.
        if (monsterCode > 0)
        {
            stage.servantCodes.Clear();
            stage.bossCodes.Clear();
            stage.servantCodes.Add(CreatureBase.MonsterCodeFromIntCode(monsterCode));
            stage.bossCodes.Add(CreatureBase.MonsterCodeFromIntCode(monsterCode));
        }
        SceneSingleton<BattleField>.Instance.StartStage(stage);
    }
}
