/*
 * Level subclass marked Obsolete that adds only one AudioClip field.
 */
using System;
using UnityEngine;

[Obsolete]
public class Level1 : Level {
    public AudioClip a_SavePoint1Music;
}
