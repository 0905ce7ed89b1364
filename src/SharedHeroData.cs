/*
 * Holds the skill and weapon lists that heroes share. GetReference returns DataManager's instance
 * during play; otherwise it loads the asset from Resources at kDataPath once and caches it in
 * _data.
 */
using UnityEngine;

public class SharedHeroData : ScriptableObject
{
    public const string kDataPath = "Data/Heroes/SharedHeroData";

    public System.Collections.Generic.List<SkillData> skills = new System.Collections.Generic.List<SkillData>();
    public System.Collections.Generic.List<InventoryItem> weapons = new System.Collections.Generic.List<InventoryItem>();

    public static SharedHeroData GetReference()
    {
        if (Application.isPlaying)
        {
            return DataManager.Instance.sharedHeroData;
        }

        if (_data == null)
        {
            _data = Resources.Load(kDataPath) as SharedHeroData;
        }

        return _data;
    }

    private static SharedHeroData _data = null;
}
