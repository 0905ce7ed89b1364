/*
 * Retired hovering turret that extends TurretAuto with serialized energy, hover, landing and
 * ground-check settings, adding no behaviour of its own.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Obsolete("Use TurretAuto instead")]
public class TurretKoboHover : TurretAuto {
    public float recoverTime;
	public float hoverTime = 4f;

	protected float recoverRate;
	protected float currentEnergy;
	protected bool isFlying = true;
	public GameObject floatParticle;
	public DestructibleBuilding destructibleScript;
	public Collider2D hoverViewField;
	public LayerMask whatIsGround;

	protected List<GameObject> hoverTargets= new List<GameObject>();

	protected bool isCheckLand = true;

}
