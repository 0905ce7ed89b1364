using System;
using UnityEngine;

/// <summary>
/// A group of prefabs spawned together, as one entry of an inspector list.
/// </summary>
[Serializable]
public class GameObjects
{
    public GameObject[] gameObjects;
}
