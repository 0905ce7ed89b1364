/*
 * Two obsolete MonoBehaviour types without members.
 */
using System;
using UnityEngine;

[Obsolete]
public class SKDownWeapon : MonoBehaviour
{
}

[Obsolete]
public class SKMeleeWeapon
    : MonoBehaviour
{
}
