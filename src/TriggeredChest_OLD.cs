/*
 * Marked obsolete; an empty TriggeredObject subclass that adds nothing to the base behaviour.
 */
using System;

[Obsolete]
public class TriggeredChest_OLD : TriggeredObject
{
}
