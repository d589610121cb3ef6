/*
 * Spawns a dropped equipment item in battle and tints it by grade. The item then either
 * disassembles itself or flies to the treasure bar and goes into the player's bag. Create pulls a
 * pooled object, sets equip, decides on auto-disassembly and restarts the particles. OnDropEvent
 * then chooses between disassembly and the flight, and Update moves the item until OnGotoBag
 * stores it. Both endings clear equip and release the object, so a later OnGotoBag call does
 * nothing.
 */
using UnityEngine;

public class EquipDrop : MonoBehaviour, IDrop {

    public SpriteRenderer spriteRenderer;

    /// <summary>
    /// Set by Create and cleared once the item is stored, dropped for lack of space or
    /// disassembled; null marks a drop that has already been handled.
    /// </summary>
    Datas.Equip equip;
    /// <summary>
    /// While true, Update moves the item toward the treasure bar every frame.
    /// </summary>
    bool isDropEnd = false;
    bool isAutoDisassembly = false;
    
    void Awake () {
    }

    public static EquipDrop Create(Datas.Equip equip, Vector3 position)
    {
        GameObject newGameObject = PoolingSystem.Instance.InstantiateAPS("EquipDrop", true);
        EquipDrop drop = newGameObject.GetComponent<EquipDrop>();
        newGameObject.transform.SetParent(SceneSingleton<BattleField>.Instance.dropTransform, false);
        drop.equip = equip;
        drop.isDropEnd = false;

        // gradeColors is indexed by the grade's enum value; this tint is reused below for the
        // particles.
        drop.spriteRenderer.color = SceneSingleton<ResourceManager>.Instance.gradeColors[(int)equip.equipBase.grade];

        // Must run after equip is assigned, because it reads the grade.
        drop.CheckAutoDisassembly();

        ParticleSystem[] particleSystems =  newGameObject.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem particleSystem in particleSystems)
        {
            particleSystem.startColor = drop.spriteRenderer.color;
            particleSystem.Clear();
            // Clear plus Simulate(0) resets the pooled object's particles, so nothing left from an
            // earlier use shows before Play.
            particleSystem.Simulate(0, true, true);
            particleSystem.Play();
        }
        
        newGameObject.transform.position = position;

        newGameObject.SetActive(true);
        SceneSingleton<ResourceManager>.Instance.PlayUISound("ShowEquip", 1);

        if (SceneSingleton<BattleField>.Instance.stageInfo.IsFellowshipStage())
        {
            // Integer division rounds the stage down to its hundred: stage 1234 gives 1200 and
            // "1200", and stage 57 gives 0 and "000".
            var stageCode = ((int)Datas.Player.main.stage / 100 * 100).ToString("000");
            Singleton<GameManager>.Instance.LogEvent("EquipDrop", equip.equipBase.grade.ToString(), stageCode, (long)equip.equipBase.grade);
        }

        return drop;
    }

    void OnEnable()
    {
    }

    public void CheckAutoDisassembly()
    {
        //자동분해 체크
        isAutoDisassembly = false;
        // The key is built from the grade's enum name, so each grade has its own auto-disassembly
        // ability.
        string abilityKey = string.Format("autoDisEquip{0}", equip.equipBase.grade);
        double rate = SceneSingleton<BattleField>.Instance.GetSpecialAbility(abilityKey);
        if (rate > 0)
        {
            //자동분해
            isAutoDisassembly = true;

            //펫 애니메이션
            foreach (CreatureSprite creatureSprite in SceneSingleton<BattleField>.Instance.leftSideSprites)
            {
                // Every left-side sprite must be a HeroSprite; any other type makes this cast
                // throw InvalidCastException.
                HeroSprite heroSprite = (HeroSprite)creatureSprite;
                if (heroSprite.followPet != null && heroSprite.followPet.petEquip.abilityKeys.Contains(abilityKey))
                    heroSprite.followPet.Cast();
            }
        }
    }

    public void OnGotoBag(bool isCheckFull)
    {
        if (equip != null)
        {
            // With isCheckFull false, the item is added without checking for free space.
            if (isCheckFull == false || Datas.Player.main.IsEquipSpace(1))
            {
                Datas.Player.main.AddEquip(equip);
            }
            else
            {
                // When the bag is full the item is not added, but it is still cleared and released
                // below, so it is lost.
                SceneSingleton<TopPanel>.Instance.AddNotificationText(Localization.Format("장비가방이 가득 찼습니다. 필요없는 장비를 분해해주세요"));
            }
            equip = null;
            gameObject.DestroyAPS();
        }
    }

    public void OnDropEvent()
    {
        if (isAutoDisassembly)
        {
            // The grade colour is read here, before equip is cleared below.
            SceneSingleton<TopPanel>.Instance.AddNotificationText(Localization.Format("장비가 자동분해되었습니다").ConvertColorText(SceneSingleton<ResourceManager>.Instance.gradeColors[(int)equip.equipBase.grade]));
            Datas.Player.main.DisassemblyEquip(equip, 2);
            SceneSingleton<ResourceManager>.Instance.PlayUISound("Disassembly", 1);
            equip = null;
            gameObject.DestroyAPS();
        }
        else
        {
            isDropEnd = true;
        }
    }

    void Update()
    {
        if (isDropEnd)
        {
            float step = Time.deltaTime * 10f;
            // The target is recomputed every frame, 5 units below the treasure bar's centre, so
            // the item follows it if the camera moves; it travels at 10 units per second.
            Vector3 targetPosition = SceneSingleton<TreasureBar>.Instance.GetCenterWorldPosition();
            targetPosition.y -= 5f;
            transform.position = Vector3.MoveTowards(transform.position, targetPosition, step);
            // MoveTowards returns the target exactly once the item is within one step of it, so
            // this comparison ends the flight.
            if (transform.position == targetPosition)
                OnGotoBag(true);
        }
    }
}
