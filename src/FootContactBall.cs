/*
 * An empty component marked obsolete, declaring no members at all.
 */
using UnityEngine;

#pragma warning disable 618 // ObsoleteAttribute referenced.

[System.Obsolete]
public class FootContactBall : MonoBehaviour
{
}
