/*
 * Obsolete MonoBehaviour with no fields or behaviour.
 */
using System;
using UnityEngine;

[Obsolete]
public class HerosBuildingData : MonoBehaviour
{
    
}
