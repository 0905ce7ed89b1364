/*
 * Holds the game's area and level layout as one ScriptableObject loaded from Resources, and maps
 * between AreaLevelIDs (area index, level index), scene names and asset paths. Areas are ordered,
 * and each holds an ordered list of LevelData. The level-order helpers walk that nesting, rolling
 * over from the last level of one area to the first level of the next. Scene-name lookups scan
 * every level and its pre- and post-level cutscenes in that order. Separately, the scene-list
 * getters read .unity files from disk under the configured folders and cache their names as
 * arrays, refreshed all together.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;


public class AreaLevelData : ScriptableObject
{
    #region Inspector Data
    /// <summary>
    /// Resources-relative path, without extension, that GetReference loads; the asset must sit at
    /// this path inside a Resources folder to be found.
    /// </summary>
    public static string areaLevelDataPath = "Data/AreaLevelData";

    public string caravanSceneName;
    public string creditsSceneName;

    /// <summary>
    /// These folder paths go between "Assets/" and the scene name when building paths and listing
    /// files, so each needs its trailing slash; for example levelsPath plus Level1 gives
    /// Assets/_Scenes/TD/Level1.unity.
    /// </summary>
    public string levelsPath = "_Scenes/TD/";
    public string storyPath = "_Scenes/Story/";
    public string cutscenePath = "_Scenes/Cutscene/";

    [FMODUnity.EventRef]
    public string caravanMusic = "event:/music/mus_caravan";

    public List<RewardMetricData> rewardMetricIcons;
    public List<RewardTypeData> rewardTypeIcons;
    
    public List<AreaData> areaDatas = new List<AreaData>();
    public List<BonusLevelData> bonusLevelDatas = new List<BonusLevelData>();

    public List<string> demoLevels;
    public List<string> testScenes;

    public GameObject worldMapPrefab;
    public ShopData shopData;
    public List<PixelCrushers.DialogueSystem.DialogueDatabase> dialogueDatabases;
    public PixelCrushers.DialogueSystem.LocalizedTextTable localizedTextTable;
    #endregion

    #region Get Reference
    /// <summary>
    /// Cached instance. While it is null, every GetReference call retries Resources.Load, and the
    /// "as" cast gives null if the asset at the path is not an AreaLevelData.
    /// </summary>
    private static AreaLevelData _areaLevelData;
    public static AreaLevelData GetReference()
    {
        if(_areaLevelData == null)
        {
            _areaLevelData = Resources.Load(areaLevelDataPath) as AreaLevelData;
        }

        return _areaLevelData;
    }
    #endregion Get Reference

    #region Serialized Classes
    /// <summary>
    /// Chooses the folder in GetCutscenePath: AnimatedCutscene scenes come from cutscenePath, and
    /// any other value comes from storyPath.
    /// </summary>
    [System.Serializable]
    public enum CutsceneType
    {
        AnimatedCutscene = 0,
        StoryConversation = 1
    }
    
    [System.Serializable]
    public class CutsceneData
    {
        public CutsceneType cutsceneType;
        public string sceneName;
    }

    /// <summary>
    /// Per-level settings. Scene lookups compare against levelName, and GetLevelPath builds on it.
    /// A scene listed in preLevelCutscenes resolves to this level. A scene in postLevelCutscenes
    /// also resolves to this level, but with the following level reported as next.
    /// </summary>
    [System.Serializable]
    public class LevelData
    {
        // NOTE: Add new values to the end of this object!!!

        // #1 Internal info
        [LevelName]
        public string levelName;

        // #2 Title screen data
        public string displayName;
        [LocalizedTextID]
        public string nameTextID;

        [Multiline]
        public string objectiveText = "Defend the Base";
        public Sprite towerPortrait;

        // #3 Story cutscene data
        public List<CutsceneData> preLevelCutscenes;
        public List<CutsceneData> postLevelCutscenes;

        [ConversationID]
        public int unlockedCaravanConversation;
        [ConversationID]
        public int preLevelCaravanConversation;
        public bool skipCaravan = false;

        [WeaponID]
        public List<short> unlockedWeapons = new List<short>();
        [SkillID]
        public List<short> unlockedSkills = new List<short>();

        public List<RewardData> rewards = new List<RewardData>();

        [FMODUnity.EventRef]
        public string explorationMusic = "event:/music/mus_onisci_marsh_exp";
    }

    [System.Serializable]
    public class AreaData
    {
        public string displayName;
        [LocalizedTextID]
        public string nameTextID;
        public List<LevelData> levelDatas;
        public PixelCrushers.DialogueSystem.DialogueDatabase dialogueDB;

        [FMODUnity.EventRef]
        public string ambSfx = "event:/ambience/onisci_marsh";
    }


    /// <summary>
    /// Values after the explicit 2 continue implicitly, so the last two members are 3 and 4; no
    /// member is 0, so a default key matches none of them.
    /// </summary>
    public enum BonusLevelKey
    {
        ShovelKnight = 1,
        Lunais = 2,
        Derpl,
        HallOfBuilders,
    }

    /// <summary>
    /// Wraps an ordinary LevelData for a level outside the area sequence; GetBonusLevelData finds
    /// entries by key or by levelData.levelName.
    /// </summary>
    [System.Serializable]
    public class BonusLevelData
    {
        // NOTE: Add new values to the end of this object!!!
        public BonusLevelKey key;

        public GameDataFlag levelCompleteFlag;

        [WeaponID]
        public short requiredWeaponID;
        public HeroTypes questGiver;

        public LevelData levelData;
    }

    #endregion

    #region Level Accessing

    /// <summary>
    /// Checks both indices against their lists before indexing. Either value out of range logs an
    /// error and returns null, e.g. areaIndex 2 when there are only two areas.
    /// </summary>
    public LevelData GetLevelDataFromAreaLevelID(AreaLevelID id)
    {
        if(id.areaIndex < 0 || id.areaIndex >= areaDatas.Count)
        {
            Debug.LogError("Invalid areaIndex " + id.areaIndex);
            return null;
        }

        AreaData areaData = areaDatas[id.areaIndex];
        
        if(id.levelIndex < 0 || id.levelIndex >= areaData.levelDatas.Count)
        {
            Debug.LogError("Area " + id.areaIndex + " has invalid levelIndex " + id.levelIndex);
            return null;
        }

        return areaData.levelDatas[id.levelIndex];
    }

    public string GetSceneNameFromAreaLevelID(AreaLevelID id)
    {
        return GetLevelDataFromAreaLevelID(id).levelName;
    }

    /// <summary>
    /// Searches through Areas and Levels in the AreaLevelData to find a match for the passed in Scene.
    /// This would get trickier if we had multiple levels with the same name in AreaLevelData.
    /// </summary>
    /// <param name="sceneName"></param>
    /// <returns>The AreaLevelID or None if no match is found.</returns>
    public AreaLevelID GetAreaLevelIDFromSceneName(string sceneName)
    {
        // Starts at None, because a failed search leaves the refs untouched and so returns None;
        // the next-level result is discarded.
        AreaLevelID retVal = AreaLevelID.None;
        AreaLevelID unused = AreaLevelID.None;
        GetAreaLevelIDFromSceneName(sceneName, ref retVal, ref unused);

        return retVal;
    }

    /// <summary>
    /// Searches through Areas and Levels in the AreaLevelData to find a match for the passed in Scene.
    /// This would get trickier if we had multiple levels with the same name in AreaLevelData.
    /// </summary>
    /// <param name="sceneName"></param>
    /// <returns>True if AreaLevelID found.</returns>
    public bool GetAreaLevelIDFromSceneName(string sceneName, ref AreaLevelID currLevelID, ref AreaLevelID nextLevelID)
    {
        // Scans areas, then levels, in order and stops at the first level whose name or cutscene
        // lists contain sceneName, so a duplicated name resolves to the earliest area and level.
        int numAreas = areaDatas.Count;
        for (int i = 0; i < numAreas; i++)
        {
            List<LevelData> levels = areaDatas[i].levelDatas;
            int numLevels = levels.Count;
            for (int j = 0; j < numLevels; j++)
            {
                bool skipNextLevelInc = false;
                LevelData level = levels[j];
                // look for matching level scene name or a cutscene inside the level
                if(level.levelName == sceneName || 
                    level.preLevelCutscenes.Find(c => c.sceneName == sceneName) != null)
                {
                    // match!
                }
                else if(level.postLevelCutscenes.Find(c => c.sceneName == sceneName) != null)
                {
                    // match! just need to increment next level
                    skipNextLevelInc = true;
                }
                else
                {
                    // no match
                    continue;
                }
                
                // A match on the level itself or on a pre-level cutscene gives next = current,
                // since that level is still to be played. A post-level cutscene advances next
                // through GetNextLevel, which gives None after the final level.
                currLevelID = new AreaLevelID(i, j);
                if(skipNextLevelInc)
                {
                    nextLevelID = GetNextLevel(currLevelID);
                }
                else
                {
                    nextLevelID = new AreaLevelID(i, j);
                }

                return true;
            }
        }

        // With no match, both refs keep the values they came in with.
        Debug.LogWarning("Could not find sceneName " + sceneName + " in AreaLevelData");
        return false;
    }

    /// <summary>
    /// Advances levelIndex, and if it passes the area's last level, moves to level 0 of the next
    /// area. E.g. with three levels in area 0, (0,2) becomes (1,0) if area 1 exists, or None if
    /// area 0 is the last area.
    /// </summary>
    public AreaLevelID GetNextLevel(AreaLevelID currLevel)
    {
        AreaLevelID retVal = currLevel;
        retVal.levelIndex++;
        if(retVal.levelIndex >= areaDatas[retVal.areaIndex].levelDatas.Count)
        {
            if(retVal.areaIndex + 1 < areaDatas.Count)
            {
                // go to next area
                retVal.areaIndex++;
                retVal.levelIndex = 0;
            }
            else
            {
                // no more areas
                retVal = AreaLevelID.None;
            }
        }

        return retVal;
    }

    /// <summary>
    /// Returns the level's data, not an ID. At level 0 of an area it steps back to the last level
    /// of the previous area; at (0,0) it returns null.
    /// </summary>
    public LevelData GetPreviousLevel(AreaLevelID currLevel)
    {
        if(currLevel.levelIndex > 0)
        {
            return areaDatas[currLevel.areaIndex].levelDatas[currLevel.levelIndex - 1];
        }
        if(currLevel.areaIndex > 0)
        {
            List<LevelData> levelDatas = areaDatas[currLevel.areaIndex - 1].levelDatas;
            return levelDatas[levelDatas.Count - 1];
        }

        return null;
    }

    /// <summary>
    /// The last level of the last area, which is the end of the sequence GetNextLevel walks.
    /// </summary>
    public LevelData GetLastLevelData()
    {
        AreaData areaData = areaDatas[areaDatas.Count - 1];
        return areaData.levelDatas[areaData.levelDatas.Count - 1];
    }
    #endregion

    public string GetLevelPath(LevelData levelData)
    {
        return "Assets/" + levelsPath + levelData.levelName + ".unity";
    }

    public string GetCutscenePath(CutsceneData cutsceneData)
    {
        string retVal = "Assets/";
        retVal += (cutsceneData.cutsceneType == CutsceneType.AnimatedCutscene) ? cutscenePath : storyPath;
        retVal += cutsceneData.sceneName + ".unity";

        return retVal;
    }

    /// <summary>
    /// Takes the text between the last slash and the last dot. For Assets/_Scenes/TD/Level1.unity,
    /// startInd points just past the final slash, and the length is the dot index minus startInd,
    /// giving Level1.
    /// </summary>
    public static string GetSceneNameFromPath(string path)
    {
        int startInd = path.LastIndexOf("/") + 1;
        int length = path.LastIndexOf(".");

        return path.Substring(startInd, length - startInd);
    }

    #region In-editor File Data
    /// <summary>
    /// Cached name arrays built from the lists below; each list is reused and cleared on every
    /// refresh.
    /// </summary>
    string[] _levelSceneNameArr, _storySceneNameArr, _cutsceneNameArr;
    List<string> _levelSceneNames = new List<string>(), _storySceneNames = new List<string>(), _cutsceneNames = new List<string>();
    public string[] GetLevelSceneNames()
    {
        // A missing or empty array triggers a refresh of all three lists. Each refreshed list
        // starts with a placeholder, so later calls reuse the cache until RefreshSceneLists is
        // called directly.
        if(_levelSceneNameArr == null || _levelSceneNameArr.Length == 0)
        {
            RefreshSceneLists();
        }

        return _levelSceneNameArr;
    }

    public string[] GetStorySceneNames()
    {
        if(_storySceneNameArr == null || _storySceneNameArr.Length == 0)
        {
            RefreshSceneLists();
        }

        return _storySceneNameArr;
    }

    public string[] GetCutsceneNames()
    {
        if(_cutsceneNameArr == null || _cutsceneNameArr.Length == 0)
        {
            RefreshSceneLists();
        }

        return _cutsceneNameArr;
    }

    public void RefreshSceneLists()
    {
        // Index 0 of each list is a placeholder (a prompt for levels, NONE for story scenes and
        // cutscenes), so real scene names start at index 1.
        AddSceneNamesToList(_levelSceneNames, levelsPath, "Select a scene:");
        AddSceneNamesToList(_storySceneNames, storyPath, "NONE");
        AddSceneNamesToList(_cutsceneNames, cutscenePath, "NONE");

        _levelSceneNameArr = _levelSceneNames.ToArray();
        _storySceneNameArr = _storySceneNames.ToArray();
        _cutsceneNameArr = _cutsceneNames.ToArray();

        Debug.Log("Refreshed scene lists");
    }

    private void AddSceneNamesToList(List<string> sceneNames, string path, string firstElement)
    {
        sceneNames.Clear();
        sceneNames.Add(firstElement);

        // The relative Assets/ path resolves against the process working directory, and GetFiles
        // reads only the top folder, not subfolders.
        DirectoryInfo dir = new DirectoryInfo("Assets/" + path);
        var files = dir.GetFiles();

        foreach (var fileInfo in files)
        {
            // Keeps only .unity files and strips the extension, giving bare scene names.
            if(fileInfo.Extension == ".unity")
                sceneNames.Add(fileInfo.Name.Replace(".unity", string.Empty));
        }
    }
    #endregion In-editor File Data

    #region Bonus Levels
    /// <summary>
    /// List.Find returns the first entry with this key, or null when no entry has it.
    /// </summary>
    public BonusLevelData GetBonusLevelData(BonusLevelKey key)
    {
        return bonusLevelDatas.Find((BonusLevelData d) => (d.key == key));
    }

    public BonusLevelData GetBonusLevelData(string sceneName)
    {
        // Compares against each bonus level's levelData.levelName and returns null when none
        // matches.
        return bonusLevelDatas.Find((BonusLevelData bld) => (bld.levelData.levelName == sceneName));
    }
    #endregion
}
