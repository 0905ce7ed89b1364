/*
 * Obsolete-marked Level subclass with no members of its own.
 */
using System;
using UnityEngine;

[Obsolete]
public class Level4 : Level {
}
