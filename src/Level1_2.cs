/*
 * Obsolete-marked Level subclass adding an AudioClip and two GameObject fields.
 */
using System;
using UnityEngine;

[Obsolete]
public class Level1_2 : Level {
    public AudioClip a_SavePoint1Music;
    public GameObject energyStone;
    public GameObject energyParticle;
}
