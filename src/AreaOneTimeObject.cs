using UnityEngine;

/// <summary>
/// Marks a level object that can be collected or defeated only once per save: when triggered it
/// reports to its level, which records it in the area's object log so it stays gone.
/// </summary>
public class AreaOneTimeObject : MonoBehaviour
{
    public AreaLevelID areaNumber = AreaLevelID.None;
    public int objectNumber;

    private Level _level;
    private bool _isTriggered;

    /// <summary>
    /// objectNumber is the object's index in the level's one-time object list.
    /// </summary>
    public void Initialize(Level level, AreaLevelID areaID, int index)
    {
        _level = level;
        areaNumber = areaID;
        objectNumber = index;
        _isTriggered = false;
    }

    /// <summary>
    /// Only the first call is reported.
    /// </summary>
    public void GotTriggered()
    {
        if (_isTriggered)
        {
            return;
        }
        _isTriggered = true;

        if (_level != null)
        {
            _level.OnCollectOneTimeObject(this);
        }
    }
}
