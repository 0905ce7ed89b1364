/*
 * Obsolete interactive that only declares a hammer turret and its destructible building.
 */
using System;

[Obsolete("Use TriggeredControlTurret with TurretControl instead")]
public class InteractiveHammerTurret : DestructibleInteractive
{
	public TurretHammer hammerTurret;
	public DestructibleBuilding turretDestructible;
}
