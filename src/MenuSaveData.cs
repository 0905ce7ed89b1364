using System;

/// <summary>
/// Slot entry of the obsolete MenuLoad and MenuSave menus; kept so their fields still resolve.
/// </summary>
[Obsolete]
[Serializable]
public class MenuSaveData
{
}
