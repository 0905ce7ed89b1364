/*
 * Obsolete, empty component with no fields or behaviour.
 */
using UnityEngine;

[System.Obsolete]
public class HeroFoot : MonoBehaviour
{
}
