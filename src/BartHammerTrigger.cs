/*
 * An empty MonoBehaviour with no members, marked with the Obsolete attribute.
 */
using UnityEngine;

[System.Obsolete]
public class BartHammerTrigger : MonoBehaviour
{
}
