/*
 * Marked obsolete; a TriggeredObject with only two GameObject fields, for a stone and a particle
 * effect.
 */
using System;
using UnityEngine;

[Obsolete]
public class TriggeredEnergyStone : TriggeredObject
{
	public GameObject energyStone;

	public GameObject energyParticle;
}
