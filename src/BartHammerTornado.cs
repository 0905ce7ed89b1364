/*
 * Spawns a delayed tornado projectile when the linked hammer weapon fires with enough charge.
 * OnFire stores the hero's facing and this object's position, then schedules GenerateTornado after
 * tornadoStartDelay. GenerateTornado builds the tornado from those stored values plus the weapon's
 * current fire point.
 */
using UnityEngine;

public class BartHammerTornado : MonoBehaviour {

	#region Tornado Public
	public HeroWeaponBartHammer linkedBartWeapon;
	public GameObject tornado;
	public Vector3 tornadoOffset = new Vector3(0, -1.5f, 0);
	public float tornadoSpeed = 15f;
	public float tornadoExistRate = 0.5f;
	public int tornadoDamage = 3;
	#endregion Tornado Public

	#region Tornado Private
	private Directions tornadoDir;
	public float tornadoStartDelay = 0.35f;
	private Vector3 tornadoPos;
	[Range(0f,1f)]
	public float chargeThreshold = 1f;
	#endregion Tornado Private

	private void Start() {
		linkedBartWeapon.FireEvent += OnFire;
	}

	private void OnDestroy() {
		linkedBartWeapon.FireEvent -= OnFire;
	}

	private void OnFire(float charge) {
		// With the default threshold of 1, only a charge of at least 1 spawns a tornado.
		if (charge < chargeThreshold) {
			return;
		}
		tornadoDir = linkedBartWeapon.controlHero.direction;
		tornadoPos = transform.position;
		// Direction and position live in fields, so a second qualifying fire within the delay
		// overwrites them, and both pending spawns then use the newer values. Invoke finds the
		// method by its name string, so renaming GenerateTornado breaks the spawn.
		Invoke("GenerateTornado", tornadoStartDelay);
	}

	public void GenerateTornado() {
		Vector3 tornadoPoint = linkedBartWeapon.fireAmmoPosition + tornadoOffset;
		// Only x is mirrored for a left-facing hero. For example, fire point (1, 0.5, 0) plus
		// offset (0, -1.5, 0) gives (1, -1, 0), which becomes (-1, -1, 0).
		if (this.tornadoDir == Directions.LEFT) {
			tornadoPoint.x *= -1;
		}
		GameObject tornadoObject = Instantiate(
				tornado,
				tornadoPos + tornadoPoint,
				Quaternion.identity
		);

		Projectile tornadoProjectile = tornadoObject.GetComponent<Projectile>();
		tornadoProjectile.SetBullet(tornadoDir, 0f, tornadoSpeed);
		tornadoProjectile.SetExistTime(this.tornadoExistRate);

		// The TornadoField child is optional. When present it gets the same direction and speed as
		// the projectile, plus the damage.
		TornadoField tornadoField = tornadoObject.GetComponentInChildren<TornadoField>();
		if (tornadoField != null) {
			tornadoField.toward = tornadoDir;
			tornadoField.tornadoSpeed = tornadoSpeed;
			tornadoField.damage = tornadoDamage;
		}
	}
}
