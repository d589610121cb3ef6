/*
 * Indexes inspector-assigned sprites and audio clips into name-keyed dictionaries at Awake, then
 * serves lookups and plays sounds and music for the scene. SpriteData groups named sprites under
 * one name. ResourceManager keeps SpriteData groups for heroes and slash effects, plus flat
 * dictionaries for skills, equipment, materials, pets and audio. Music follows Player's stage
 * events, which are subscribed in OnEnable and removed in OnDisable, and a coroutine queues a
 * follow-up track. The two mute states drive AudioListener pause and volume, and the play methods
 * do nothing while their source is muted. Lookups return nothing useful before Awake has filled
 * the dictionaries.
 */
using System.Collections;

using System.Collections.Generic;

using UnityEngine;

using DG.Tweening;

using System;



using Datas;



[System.Serializable]

public class SpriteData

{

    /// <summary>
    /// Key under which ResourceManager files this group.
    /// </summary>
    public string name;

    public List<Sprite> spriteLists;



    /// <summary>
    /// Private and filled only by Init, so GetSprite finds nothing until Init has run.
    /// </summary>
    Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

    public SpriteData()

    {

    }





    /// <summary>
    /// Keys each sprite by its asset name. If a name repeats, the last sprite in the list wins.
    /// </summary>
    public void Init()

    {

        foreach (var sprite in spriteLists)

        {

            sprites[sprite.name] = sprite;

        }

    }



    /// <summary>
    /// An unknown name logs an error and returns null rather than throwing.
    /// </summary>
    public Sprite GetSprite(string spriteName)

    {

        if (sprites.ContainsKey(spriteName))

        {

            return sprites[spriteName];

        }

        else

        {

            Debug.LogError("[SpriteData] Not Found UI Sprite Name:" + spriteName + " in " + name);

        }

        return null;

    }

}





public class ResourceManager : SceneSingleton<ResourceManager>

{

    /// <summary>
    /// One inspector row per jewel type, supplying the icon and color that GetJewelSprite and
    /// GetJewelColor return.
    /// </summary>
    [System.Serializable]

    public class JewelInfo

    {

        public Jewel.Type type;

        public Sprite sprite;

        public Color color;

    }





    public List<JewelInfo> jewelInfoList;

    public Dictionary<Jewel.Type, JewelInfo> jewelInfos = new Dictionary<Jewel.Type, JewelInfo>();



    public Color[] gradeColors;



    public Sprite[] gradeStarSprites;

    public Sprite[] gradeBoxSprites;



    public List<SpriteData> heroSpriteDataList = new List<SpriteData>();

    public Dictionary<string, SpriteData> heroSpriteDatas = new Dictionary<string, SpriteData>();



    public List<Sprite> skillSpriteList;

    public Dictionary<string, Sprite> skillSprites = new Dictionary<string, Sprite>();



    public List<Sprite> materialSpriteList;

    public Dictionary<string, Sprite> materialSprites = new Dictionary<string, Sprite>();



    public List<Sprite> petSpriteList;

    public Dictionary<string, Sprite> petSprites = new Dictionary<string, Sprite>();



    public List<Sprite> equipSpriteList;

    public Dictionary<string, Sprite> equipSprites = new Dictionary<string, Sprite>();



    public List<SpriteData> slashSpriteDataList = new List<SpriteData>();

    public Dictionary<string, SpriteData> slashSpriteDatas = new Dictionary<string, SpriteData>();



    public SpriteData menuIcons;



    public List<Sprite> rankBadgeSpriteList;

    /// <summary>
    /// Parsed threshold for the entry of rankBadgeSpriteList at the same index, built in Awake
    /// after sorting.
    /// </summary>
    List<int> rankBadgeNumbers = new List<int>();





    public List<AudioClip> audioClipList;

    Dictionary<string, AudioClip> audioClips = new Dictionary<string, AudioClip>();



    public List<AudioClip> battleAudioClipList;

    Dictionary<string, AudioClip> battleAudioClips = new Dictionary<string, AudioClip>();



    public AudioSource audioSource;

    public AudioSource musicAudioSource;



    /// <summary>
    /// Handle of the pending follow-up music coroutine, kept so StopReserveMusic can cancel it.
    /// </summary>
    Coroutine startReserveMusic;



    public void Awake()

    {

        Debug.Log("ResourceManager Awake!!!!");



        // Audio starts paused. Within this class only MuteSound or MuteMusic lift the pause.
        AudioListener.pause = true;



        foreach (JewelInfo info in jewelInfoList)

        {

            jewelInfos[info.type] = info;

        }



        foreach (SpriteData spriteData in heroSpriteDataList)

        {

            spriteData.Init();

            heroSpriteDatas[spriteData.name] = spriteData;

        }



        foreach (var spriteData in slashSpriteDataList)

        {

            spriteData.Init();

            slashSpriteDatas[spriteData.name] = spriteData;

        }



        menuIcons.Init();



        

        // Sorted by name text, so the thresholds ascend only when their numeric parts have equal
        // width: 10 sorts before 2, but 02 and 10 keep their order.
        rankBadgeSpriteList.Sort(delegate (Sprite x, Sprite y)

        {

            return x.name.CompareTo(y.name);

        });

        

        foreach (var item in rankBadgeSpriteList)

        {



            // Drops the first character and parses the rest as the rank threshold. If the
            // remainder isn't an integer, int.Parse throws here.
            string numberString = item.name.Substring(1);



            int number = int.Parse(numberString);

            rankBadgeNumbers.Add(number);
		
        }



        foreach (var item in skillSpriteList)

        {

            // Skill keys are lower-cased here and in GetSkillSprite, so skill lookups ignore case.
            skillSprites[item.name.ToLower()] = item;

        }





        foreach (var item in equipSpriteList)

        {

            equipSprites[item.name] = item;

        }

        foreach (var item in materialSpriteList)

        {

            materialSprites[item.name] = item;

        }

        foreach (var item in petSpriteList)

        {

            petSprites[item.name] = item;

        }



        foreach (AudioClip clip in audioClipList)

        {

            audioClips[clip.name] = clip;

        }



        foreach (AudioClip clip in battleAudioClipList)

        {

            battleAudioClips[clip.name] = clip;

        }



        musicAudioSource.loop = true;

        musicAudioSource.playOnAwake = true;

    }



    void Start()

    {

        Debug.Log("ResourceManager Start!!!!");

    }



    void OnEnable()

    {

        Debug.Log("ResourceManager Enable!!!!");



        // Player's events are static, so OnDisable removes these handlers to stop a disabled or
        // destroyed manager from being called.
        Player.ArrivedStageEvent += ArrivedStageEvent;

        Player.WakeUpCreatureEvent += WakeUpCreatureEvent;

        Player.VictoryStageEvent += VictoryStageEvent;

        Player.DefeatStageEvent += DefeatStageEvent;

    }



    void OnDisable()

    {

        Player.ArrivedStageEvent -= ArrivedStageEvent;

        Player.WakeUpCreatureEvent -= WakeUpCreatureEvent;

        Player.VictoryStageEvent -= VictoryStageEvent;

        Player.DefeatStageEvent -= DefeatStageEvent;



    }





    /// <summary>
    /// Cancels a queued follow-up track. It runs before a new one is queued and whenever a
    /// non-fellowship stage starts.
    /// </summary>
    void StopReserveMusic()

    {

        if (startReserveMusic != null)

        {

            StopCoroutine(startReserveMusic);

            startReserveMusic = null;

        }

    }



    public void StartMusic(Stage stage)

    {

        if (stage.IsFellowshipStage())

        {

            // The intro restarts only when no fellowship track is already on, so moving between
            // fellowship stages doesn't restart it.
            if (musicAudioSource.clip == null || !musicAudioSource.clip.name.StartsWith("Fellowship"))

            {

                PlayMusic("Fellowship1_MyKingdom", false);



                StopReserveMusic();

                // The intro plays once without looping, and the queued coroutine starts the
                // looping battle theme after it ends.
                startReserveMusic = StartCoroutine(StartReserveMusic("Fellowship2_BattleTheme3", true));



            }

        }

        else

        {

            StopReserveMusic();



        }





        // Other stage types leave the current music playing.
        if (stage.stageType == Stage.StageType.TreasureDungeon || stage.stageType == Stage.StageType.WeekDungeon || stage.stageType == Stage.StageType.Sky || stage.stageType == Stage.StageType.WorldBoss)

        {

            PlayMusic("Dungeon_BattleTheme1", true);

        }

        else if (stage.stageType == Stage.StageType.PvP)

        {

            PlayMusic("PvP_Epic", true);

        }

    }



    void ArrivedStageEvent(Stage stage)

    {

        StartMusic(stage);

    }



    IEnumerator StartReserveMusic(string name, bool loop)

    {

        // Waits 3 seconds, then checks once a second and plays the queued track as soon as the
        // music source has stopped. An intro ending at 20 seconds is replaced at the check at 21
        // seconds.
        yield return new WaitForSeconds(3f);



        while (true)

        {

            yield return new WaitForSeconds(1f);

            if (!musicAudioSource.isPlaying)

            {

                PlayMusic(name, loop);

                break;

            }

        }

    }



    void WakeUpCreatureEvent(CreatureSprite creatureSprite)

    {

        if (BattleField.Instance.IsKingBoss(creatureSprite))

        {

            PlayMusic("Boss_ArmyOfDeath", true);

        }

    }



    void VictoryStageEvent(Stage stage)

    {

        // Besides the special stage types, a victory also plays the win theme while the boss track
        // set by WakeUpCreatureEvent is on.
        if (stage.stageType == Stage.StageType.PvP || stage.stageType == Stage.StageType.TreasureDungeon || stage.stageType == Stage.StageType.WeekDungeon || stage.stageType == Stage.StageType.Sky || stage.stageType == Stage.StageType.WorldBoss || (musicAudioSource.clip != null && musicAudioSource.clip.name == "Boss_ArmyOfDeath"))

        {

            PlayMusic("Win_Triumph", false);

        }

    }



    void DefeatStageEvent(Stage stage)

    {

        if (stage.stageType == Stage.StageType.PvP || stage.stageType == Stage.StageType.TreasureDungeon || stage.stageType == Stage.StageType.WeekDungeon || stage.stageType == Stage.StageType.Sky || stage.stageType == Stage.StageType.WorldBoss)

        {

            PlayMusic("Lose", false);

        }

    }





    public void MuteSound(bool mute)

    {

        audioSource.mute = mute;



        // The listener pauses only when both sources are muted, and volume drops to 0 with it.
        // Muting just one source keeps the other audible.
        AudioListener.pause = audioSource.mute && musicAudioSource.mute;

        AudioListener.volume = AudioListener.pause ? 0 : 1;

    }



    public void MuteMusic(bool mute)

    {

        musicAudioSource.mute = mute;



        AudioListener.pause = audioSource.mute && musicAudioSource.mute;

        AudioListener.volume = AudioListener.pause ? 0 : 1;

    }





    public Color GetJewelColor(Jewel.Type type)

    {

        // Indexing throws KeyNotFoundException for a type with no JewelInfo row.
        return jewelInfos[type].color;

    }





    public Sprite GetJewelSprite(Jewel.Type type, string code = "")

    {

        // Pet pieces take their sprite from petSprites by pet code, and an unknown code logs and
        // returns null. Every other type uses its JewelInfo sprite.
        if (type == Jewel.Type.PetPiece)

        {

            if (petSprites.ContainsKey(code))

            {

                return petSprites[code];

            }

            else

            {

                Debug.Log("[ResourceManager] Not Found Pet Code:" + code);

            }

        }

        else

        {

            return jewelInfos[type].sprite;

        }



        return null;

    }





    public Sprite GetHeroSprite(string name, string subName)

    {



        if (heroSpriteDatas.ContainsKey(name))

        {

            return heroSpriteDatas[name].GetSprite(subName);

        }

        else

        {

            Debug.Log("[ResourceManager] Not Found Name:" + name);

        }

        return null;

    }



    public List<Sprite> GetSlashSpriteList(string code)

    {

        if (slashSpriteDatas.ContainsKey(code))

        {

            // Returns the SpriteData's own list, so any change the caller makes alters it.
            return slashSpriteDatas[code].spriteLists;

        }

        else

        {

            Debug.Log("[ResourceManager] Not Found Name:" + code);

        }

        return null;

    }





    public Sprite GetSkillSprite(string name, bool ignoreError = false)

    {

        string lowerName = name.ToLower();

        if (skillSprites.ContainsKey(lowerName))

        {

            return skillSprites[lowerName];

        }

        else

        {

            if (!ignoreError)

            {

                Debug.LogError("[ResourceManager] Not Found Sprite Name:" + name);

            }

        }

        return null;

    }



    public Sprite GetMaterialSprite(string code)

    {

        if (materialSprites.ContainsKey(code))

        {

            return materialSprites[code];

        }

        else

        {

            Debug.Log("[ResourceManager] Not Found Name:" + code);

        }

        return null;

    }



    public Sprite GetPetSprite(string code)

    {

        if (petSprites.ContainsKey(code))

        {

            return petSprites[code];

        }

        else

        {

            Debug.Log("[ResourceManager] Not Found Name:" + code);

        }

        return null;

    }





    public Sprite GetEquipSprite(EquipBase equipBase)

    {

        // Skins show the Head sprite of the hero named by the skin code, and pets show their pet
        // sprite. All other types use an equipment sprite looked up by code.
        if (equipBase.type == EquipBase.Type.Skin)

        {

            return GetHeroSprite(equipBase.GetSkinCode(), "Head");

        }

        else if (equipBase.type == EquipBase.Type.Pet)

        {           

                return GetPetSprite(equipBase.GetPetCode());

        }

        else 

        {

            string code = equipBase.GetCode();

            if (equipSprites.ContainsKey(code))

            {

                return equipSprites[code];

            }

            else

            {

                Debug.LogError("[ResourceManager] Not Found Sprite Name:" + code);

            }

        }

        return null;

    }



    /// <summary>
    /// Returns the sprite of the first threshold not below rank, e.g. with thresholds 1, 3 and 10 a
    /// rank of 2 gives the second sprite. Ranks of 0 or less, or above the last threshold, get the
    /// last sprite, so at least one badge must exist.
    /// </summary>
    public Sprite GetRankBadge(int rank)

    {

        if (rank > 0)

        {

            for (int i = 0; i < rankBadgeNumbers.Count; i++)

            {

                if (rank <= rankBadgeNumbers[i])

                {

                    return rankBadgeSpriteList[i];

                }

            }

        }



        return rankBadgeSpriteList[rankBadgeSpriteList.Count - 1];

    }



    public AudioClip GetBattleAudioClip(string name)

    {

        // No clip is handed out while sound is muted. A missing battle clip returns null without
        // logging, unlike GetAudioClip.
        if (audioSource.mute)

        {

            return null;

        }



        if (battleAudioClips.ContainsKey(name))

        {

            return battleAudioClips[name];

        }

        return null;

    }



    public AudioClip GetAudioClip(string name)

    {

        if (audioSource.mute)

        {

            return null;

        }



        if (audioClips.ContainsKey(name))

        {

            return audioClips[name];

        }

        else

        {

            Debug.LogError("[ResourceManager] Not Found AudioClip Name:" + name);

        }

        return null;

    }



    public bool PlayBattleSound(string name, float volume = 1f)

    {

        if (audioSource.mute)

        {

            // Muted counts as handled, so true is returned. False means only that the clip was not
            // found.
            return true;

        }



        AudioClip clip = GetBattleAudioClip(name);

        if (clip != null)

        {

            audioSource.PlayOneShot(clip, volume);

            return true;

        }



        return false;

    }



    public void PlayUISound(string name, float volume = 1f)

    {

        if (audioSource.mute)

        {

            return;

        }



        AudioClip clip = GetAudioClip(name);

        if (clip != null)

        {

            audioSource.PlayOneShot(clip, volume);

        }



    }



    public void PlayMusic(string name, bool loop)

    {

        // Muted music is skipped entirely, so unmuting later plays nothing until another PlayMusic
        // call.
        if (musicAudioSource.mute)

        {

            return;

        }



        // Asking for the clip already assigned does nothing, even if it has stopped, so repeated
        // stage events don't restart the track.
        if (musicAudioSource.clip == null || musicAudioSource.clip.name != name)

        {

            // Loaded by name from a Resources Music folder. If the clip is missing, the call is
            // ignored and the current music continues.
            AudioClip clip = Resources.Load<AudioClip>("Music/" + name);

            if (clip != null)

            {

                musicAudioSource.clip = clip;

                musicAudioSource.loop = loop;

                musicAudioSource.Play();

            }

        }

    }



    public void PlayTouchSound()

    {

        PlayUISound("Touch", 1f);



    }



}
