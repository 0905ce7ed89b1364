/*
 * Adds nothing to Resource; the Obsolete attribute flags each use with a warning.
 */
using System;
using UnityEngine;

[Obsolete( "Use Resource with ResourceType.Stamina instead" )]
public class ResourceStamina : Resource
{
}
