/*
 * Two empty Unity PropertyAttribute markers that hold no data and have no behavior of their own.
 */
using UnityEngine;

public class AreaLevelIDAttribute : PropertyAttribute
{
    public AreaLevelIDAttribute ()
    {
    }
}

public class LevelNameAttribute : PropertyAttribute
{
    public LevelNameAttribute ()
    {
    }
}
