using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class GameDataObject : ScriptableObject
{
    private const string kInitialGameDataPath = "Data/InitialGameData";
    private const string kEndlessModeGameDataPath = "Data/EndlessModeGameData";

    public GameData gameData;

    public static GameData LoadInitialGameData()
    {
        var gdo = Resources.Load(kInitialGameDataPath) as GameDataObject;
        return gdo.gameData;
    }

    public static GameData LoadEndlessModeGameData()
    {
        var gdo = Resources.Load(kEndlessModeGameDataPath) as GameDataObject;
        return gdo.gameData;
    }

    public static string GetAssetPathForInitialGameData()
    {
        return "Assets/Resources/" + kInitialGameDataPath + ".asset";
    }

    public static string GetAssetPathForEndlessModeGameData()
    {
        return "Assets/Resources/" + kEndlessModeGameDataPath + ".asset";
    }

#if UNITY_EDITOR
    [MenuItem("Assets/Create/InitialGameData")]
    public static void CreateInitialGameData()
    {
        var asset = ScriptableObject.CreateInstance<GameDataObject>();
        AssetDatabase.CreateAsset(asset, GetAssetPathForInitialGameData());
        EditorUtility.SetDirty(asset);
        AssetDatabase.Refresh();
    }

    [MenuItem("Assets/Create/EndlessModeGameData")]
    public static void CreateEndlessModeGameData()
    {
        var asset = ScriptableObject.CreateInstance<GameDataObject>();
        AssetDatabase.CreateAsset(asset, GetAssetPathForEndlessModeGameData());
        EditorUtility.SetDirty(asset);
        AssetDatabase.Refresh();
    }
#endif
}
