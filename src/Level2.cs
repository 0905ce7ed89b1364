/*
 * Level subclass that only adds an AudioClip field to the inspector.
 */
using UnityEngine;

public class Level2 : Level {
    public AudioClip a_SavePoint1Music;
}
