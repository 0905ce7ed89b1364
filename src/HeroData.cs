/*
 * Holds one hero's display colours, icons, unlockable skills and weapons, and world-map
 * conversation as a ScriptableObject asset, one asset per hero type. LoadHeroData picks where the
 * asset comes from: in play mode it asks HeroManager, and outside play mode it loads the asset
 * from Resources and keeps it in a static cache. GetAssetPathForHeroType builds the editor path of
 * that same asset.
 */
using UnityEngine;
using System.Collections.Generic;

public class HeroData : ScriptableObject {
    public static string kHeroDataPath = "Data/Heroes/";
    /// <summary>
    /// Used only outside play mode; entries live for the whole domain and are never removed.
    /// </summary>
    private static Dictionary<HeroTypes, HeroData> _cachedHeroData = new Dictionary<HeroTypes, HeroData>();

    public HeroTypes heroType;
    public string displayName;
    public Color textColor;
    public Color uiBackdropColor;
    public Sprite icon;
    public Sprite weaponIcon;

    [AreaLevelID]
    public AreaLevelID unlockLevel;
    [SkillID]
    public List<short> unlockableSkills = new List<short>();
    [WeaponID]
    public List<short> unlockableWeapons = new List<short>();
    // Conversation that will play on the World Map
    [ConversationID]
    public int mapConversationID = 33;

    public static HeroData LoadHeroData(HeroTypes ht) {
        if (ht != HeroTypes.NONE) {
            if (Application.isPlaying) {
                return HeroManager.S.GetHeroData(ht);
            } else {
                // A lookup that found nothing is cached as null too, so later calls return that
                // null without loading again.
                if (!_cachedHeroData.ContainsKey(ht)) {
                    // The enum name forms the asset name, so HeroTypes.BART loads
                    // "Data/Heroes/BARTData".
                    HeroData heroData = Resources.Load(kHeroDataPath + ht + "Data") as HeroData;
                    _cachedHeroData.Add(ht, heroData);
                    return heroData;
                } else {
                    return _cachedHeroData[ht];
                }
            }
        }
        // Reached for HeroTypes.NONE, which never touches the cache or HeroManager.
        return null;
    }

    /// <summary>
    /// For CLU this gives "Assets/Resources/Data/Heroes/CLUData.asset", the project path of the
    /// asset that LoadHeroData loads through Resources.
    /// </summary>
    public static string GetAssetPathForHeroType(HeroTypes ht) {
        return "Assets/Resources/" + HeroData.kHeroDataPath + ht + "Data.asset";
    }
}
