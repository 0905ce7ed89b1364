using UnityEngine;

// Old TurretGroundHoming
[System.Obsolete("Use TurretAuto instead (set fireAngle to 45)")]
public class TurretGroundHoming : TurretAuto { }
