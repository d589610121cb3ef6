// Stand-in for the battle's prefabs (creature sprites, pooled battle objects) and the ResourceManager's art lists, as the
// game's prefab and scene files would hold them: blank sprites named after the data codes the code looks up.
using System;
using System.Collections.Generic;
using System.Linq;
using Anima2D;
using Datas;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void RegisterBattle()
        {
            EngineHost.RegisterPrefab("Prefabs/Hero/HeroSprite", () =>
            {
                var hero = Creature<HeroSprite>("HeroSprite");
                var renderers = new[] { "Head", "Body", "WeaponR", "WeaponL", "Throw", "SlashR", "SlashL" }
                    .Select(name => Child(hero.bodyTransform.gameObject, name, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>()).ToList();
                hero.spriteRenderers = renderers;
                hero.slashRSpriteRenderer = renderers[5];
                hero.slashLSpriteRenderer = renderers[6];
                return hero.gameObject;
            });
            EngineHost.RegisterPrefab("Prefabs/HellGateKeeper/HellGateKeeper", () =>
            {
                var keeper = Creature<HellGateKeeperSprite>("HellGateKeeper");
                keeper.spriteRenderers = MeshInstances(keeper.bodyTransform.gameObject);
                return keeper.gameObject;
            });
            foreach (var name in new[] { "CreatureUI", "DamageText", "CoolTimeBall" })
                RegisterPool(name, name);
            // 장비가 떨어지는 클립 (기본 상태): 끝에 OnDropEvent
            EngineHost.RegisterPrefab("Prefabs/Pool/EquipDrop", () => new GameObject("EquipDrop", typeof(Animator), typeof(EquipDrop)));
            EngineHost.RegisterClipEvents("Idle", "OnDropEvent", "EndDropEvent");
            EngineHost.RegisterPrefab("Prefabs/Pool/TreasureBox", () =>
            {
                var box = Make<TreasureBox>();
                box.tag = "InteractionObject";  // 터치하면 WorldManager 가 연다
                box.gameObject.AddComponent<BoxCollider2D>();
                box.animator = box.gameObject.AddComponent<Animator>();
                return box.gameObject;
            });
            EngineHost.RegisterPrefab("Prefabs/Pool/TreasureDrop", () => new GameObject("TreasureDrop", typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(TreasureDrop)));
            EngineHost.RegisterPrefab("Prefabs/UI/BackgroundPlayPanel", () =>
            {
                var panel = Make<BackgroundPlayPanel>();
                for (int i = 0; i < 8; i++)
                    panel.logTexts.Add(Child(panel.gameObject, "Log" + i, typeof(Text)).GetComponent<Text>());
                ButtonTo(panel.gameObject, "CloseButton", panel, nameof(panel.Hide));
                return panel.gameObject;
            });
            EngineHost.RegisterPrefab("Prefabs/Pool/SkillCoolButton", () =>
            {
                var skillButton = Make<SkillCoolButton>();
                skillButton.gameObject.AddComponent<Animator>();
                skillButton.button = skillButton.gameObject.AddComponent<Button>();
                OnClick(skillButton.button, skillButton, nameof(skillButton.TouchedButton));
                return skillButton.gameObject;
            });
            foreach (var name in new[] { "ReviveEffect", "StunEffect", "ShieldEffect", "MonsterSkillEffect" })
                RegisterPool(name, "CreatureEffect");
        }

        static partial void BuildBattle(Transform ui)
        {
            // 상자 여는 클립 (한 번 재생; 같은 상태 이름을 쓰는 다른 클립 이벤트와 함께)
            EngineHost.RegisterClipEvents("Open", "OpenAnimationEvent");
            EngineHost.OnceStates.Add("Open");

            var data = DataManager.Instance;
            var monsters = data.creatureBases.Values.Where(b => b.classType == CreatureBase.ClassType.Monster)
                .Select(b => CreatureBase.GetMonsterSpriteString(b.code)).Distinct().ToList();
            foreach (var name in monsters)
                EngineHost.RegisterPrefab("Prefabs/Monsters/" + name, () =>
                {
                    var monster = Creature<MonsterSprite>(name);
                    monster.spriteRenderers = new[] { "Idle1", "Throw" }.Select(n =>
                    {
                        var renderer = Child(monster.bodyTransform.gameObject, n, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
                        renderer.sprite = new Sprite { name = name + n };
                        return renderer;
                    }).ToList();
                    return monster.gameObject;
                });
            var pets = data.creatureBases.Values.Where(b => b.classType == CreatureBase.ClassType.Pet).Select(b => (string)b.code).ToList();
            foreach (var code in pets)
                EngineHost.RegisterPrefab("Prefabs/Pet/" + code, () =>
                {
                    var pet = Creature<PetSprite>(code);
                    var follow = pet.gameObject.AddComponent<FollowPet>();
                    follow.enabled = false;
                    follow.spriteRenderers = pet.spriteRenderers = MeshInstances(pet.bodyTransform.gameObject);
                    // 프리팹의 컨트롤러: 따라다니는 펫의 시전 클립엔 이벤트가 없다 (싸우는 펫은 SetActive 에서 오버라이드 컨트롤러로 바꾼다)
                    pet.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { name = code, clipEvents = { ["Cast"] = new string[0] } };
                    return pet.gameObject;
                });
            foreach (var skill in data.skillBases.Values.Select(s => (string)s.rsCode).Where(s => !string.IsNullOrEmpty(s)).Distinct())
                EngineHost.RegisterPrefab("Prefabs/Pool/" + skill, () =>
                {
                    var throwObject = Make<ThrowObject>();
                    throwObject.gameObject.name = skill;
                    throwObject.objectTransform = Child(throwObject.gameObject, "Object").transform;
                    throwObject.spriteRenderer = Child(throwObject.objectTransform.gameObject, "Sprite", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
                    throwObject.spriteRenderer.sprite = new Sprite { name = skill };
                    return throwObject.gameObject;
                });

            // 크리처 프리팹에서 비워 둘 필드 (씬 파일에서 비어 있던 것)
            foreach (var path in new[] { "Prefabs/Hero/HeroSprite", "Prefabs/HellGateKeeper/HellGateKeeper" }
                .Concat(pets.Select(c => "Prefabs/Pet/" + c)).Concat(monsters.Select(m => "Prefabs/Monsters/" + m)))
            {
                var sprite = Resources.Load<GameObject>(path).GetComponent<CreatureSprite>();
                sprite.targetEnemy = null;
                sprite.creatureUI = null;
                sprite.skillCoolButton = null;
                if (sprite is HeroSprite hero)
                    hero.followPet = null;
            }

            var background = Make<Background>(UnityEngine.Object.FindObjectOfType<BattleField>().transform);
            background.topBlock = Child(background.gameObject, "TopBlock", typeof(BoxCollider2D));
            background.bottomBlock = Child(background.gameObject, "BottomBlock", typeof(BoxCollider2D));
            background.backSpriteRenderers = Enumerable.Range(0, 3).Select(i => Child(background.gameObject, "Back" + i, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>()).ToList();
            background.backSpriteRenderers.ForEach(r => r.sprite = new Sprite { name = "Field" });
            background.transform.parent.GetComponent<BattleField>().background = background;
            Panel<DungeonDetailPanel>(ui);  // 원정 스테이지도 시작할 때 숨긴다
            var topPanel = ui.GetComponentInChildren<TopPanel>(true);
            topPanel.bossHpBar = Child(topPanel.gameObject, "BossHpBar", typeof(Animator));
            topPanel.bossHpBarImage = Child(topPanel.bossHpBar, "bossHpBarImage", typeof(Image)).GetComponent<Image>();
            topPanel.bossHpBarText = Child(topPanel.bossHpBar, "bossHpBarText", typeof(Text)).GetComponent<Text>();
            topPanel.resultNotice ??= Child(topPanel.gameObject, "ResultNotice", typeof(Animator));

            var resources = UnityEngine.Object.FindObjectOfType<ResourceManager>();
            // 등급 색 (자리표시): 등급마다 다르게
            resources.gradeColors = resources.gradeColors ?? new[] { Color.white, Color.gray, Color.green,
                new Color(0.2f, 0.5f, 1f), new Color(0.7f, 0.3f, 1f), new Color(1f, 0.6f, 0f), Color.red, new Color(1f, 0.4f, 0.8f) };
            resources.gradeStarSprites = resources.gradeStarSprites ?? Enumerable.Range(0, 8).Select(i => new Sprite { name = "Star" + i }).ToArray();
            resources.gradeBoxSprites = resources.gradeBoxSprites ?? Enumerable.Range(0, 8).Select(i => new Sprite { name = "Box" + i }).ToArray();
            resources.jewelInfoList = Enum.GetValues(typeof(Jewel.Type)).Cast<Jewel.Type>()
                .Select(t => new ResourceManager.JewelInfo { type = t, sprite = new Sprite { name = t.ToString() }, color = Color.white }).ToList();
            resources.rankBadgeSpriteList = new[] { 1, 10, 100, 1000 }.Select(n => new Sprite { name = "R" + n }).ToList();
            var heroCodes = data.creatureBases.Values.Where(b => b.classType == CreatureBase.ClassType.Hero).Select(b => (string)b.code)
                .Concat(data.equipBases.Values.Where(e => e.type == EquipBase.Type.Skin).Select(e => e.GetSkinCode())).Distinct();
            resources.heroSpriteDataList = heroCodes.Select(code => new SpriteData
            {
                name = code,
                spriteLists = new[] { "Head", "Body", "Throw" }.Select(n => new Sprite { name = n }).ToList()
            }).ToList();
            resources.skillSpriteList = Sprites(data.skillBases.Values.Select(s => (string)s.rsCode).Concat(new[] { "phyicsRes", "magicRes" }));
            resources.equipSpriteList = Sprites(data.equipBases.Values.Select(e => e.GetCode()));
            resources.petSpriteList = Sprites(pets);
            resources.materialSpriteList = Sprites(Enumerable.Range(1, 15).SelectMany(code => Enumerable.Range(3, 3).Select(grade => Datas.Material.GetFullCode(code.ToString("00"), grade))));
            resources.menuIcons = new SpriteData { name = "MenuIcons", spriteLists = Sprites(new[] { "Store_FreeSuperPotion", "Store_SuperPotion" }
                .Concat(Enumerable.Range(2, 5).Select(grade => "Store_Grade" + grade + "Box"))) };
            var buffPanel = Make<BuffPanel>(ui);
            buffPanel.superPotionImage = Child(buffPanel.gameObject, "superPotionImage", typeof(Image)).GetComponent<Image>();
            buffPanel.superPotionText = Child(buffPanel.superPotionImage.gameObject, "superPotionText", typeof(Text)).GetComponent<Text>();
            resources.audioClipList = new[] { "OpenSubPanel", "OpenPanel", "GradeUp", "Equip", "ShowEquip", "PickTreasure", "LevelUp", "Disassembly",
                "OpenBox", "UsePotion", "Touch", "PickGold", "GateOpen", "DropUpgradeStone", "DropMaterial", "DropBox" }
                .Concat(Enum.GetNames(typeof(Jewel.Type)).Select(t => "Drop" + t)).Select(n => new AudioClip { name = n }).ToList();
        }

        static List<Sprite> Sprites(IEnumerable<string> names)
        {
            return names.Where(n => !string.IsNullOrEmpty(n)).Distinct().Select(n => new Sprite { name = n }).ToList();
        }

        static void RegisterPool(string name, string type)
        {
            EngineHost.RegisterPrefab("Prefabs/Pool/" + name, () =>
            {
                var go = new GameObject(name);
                go.AddComponent(EngineHost.FindType(type));
                if (type == "CreatureEffect")
                    go.AddComponent<ParticleSystem>();
                return go;
            });
        }

        /// <summary>A creature prefab: body collider, kinematic body, animator (its clip events reach the sprite), Body and Shadow.</summary>
        static T Creature<T>(string name) where T : CreatureSprite
        {
            var go = new GameObject(name, typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(Animator));
            go.GetComponent<Rigidbody2D>().isKinematic = true;
            var sprite = go.AddComponent<T>();
            sprite.bodyTransform = Child(go, "Body").transform;
            sprite.shadowSpriteRenderer = Child(go, "Shadow", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            return sprite;
        }

        static List<SpriteMeshInstance> MeshInstances(GameObject body)
        {
            return new[] { "Body", "Throw" }.Select(n =>
            {
                var mesh = Child(body, n, typeof(SpriteMeshInstance)).GetComponent<SpriteMeshInstance>();
                mesh.spriteMesh = new SpriteMesh { sprite = new Sprite { name = n } };
                return mesh;
            }).ToList();
        }
    }
}
