/*
 * A ground enemy that picks objects up and throws them at targets. It can throw rocks spawned from
 * weaponProjectil, nearby weak non-flying enemies it grabs, or a bridgePlatform aimed at a bridge
 * anchor. It can also make a melee attack. Each attack runs in order: ThrowRock or buildBridge
 * starts the Pickup animation, GetRock attaches the object to pickupAnchor and schedules
 * StartThrow, Throw launches it, and CheckAfterAttack picks the next attack or calls FinishAttack.
 * These steps share isAttacking, isGetBridge, pickEnemy, currentPickObject and _currentRigidbody.
 * Throw needs GetRock to have filled them first. _rocks counts live rocks against maxNumRocks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnemyMechGiantPebble : EnemyGround {

	protected const string kAnimParam_Walk = "Walk";
	protected const string kAnimTrigger_Pickup = "Pickup";
	protected const string kAnimTrigger_Melee = "Melee";
	protected const string kAnimTrigger_Throw = "Throw";

	public GameObject weaponProjectil;
	public float delayThrowTime = 2;
	public float throwRockCDTime = 1;
	public float throwSpeed = 15;
	public float hitTargetTime = 1;
	public int maxNumRocks = 5;

	public bool isAlwaysBuildBridge;
	protected bool isGetBridge;
	protected Vector3 bridgeAnchorPosition;
	protected DestructibleGiantBridge destructibleBridge;
	protected GiantBuildBridgeTrigger bridgeBindTrigger;
	public GameObject bridgePlatform;

	[FMODUnity.EventRef]
	public string sfxPickup = "event:/enemy/giant_mud/pickup";

	[FMODUnity.EventRef]
	public string sfxThrow = "event:/enemy/giant_mud/throw";

	protected GameObject currentPickObject;
	public Transform defaultTarget;
	public Transform pickupAnchor;
	public bool isAlwaysThrowRock;
	public bool withThrowRockAbility;
	public bool withMeleeAbility;
	public bool withThrowEnemyAbility;
	public bool withBuildBridgeAbility;
	public ViewFieldBase throwEnemyViewField;
	public ViewFieldBase throwRockViewField;
	public ViewFieldBase meleeViewField; 
	public Collider2D meleeWeapon;
	public float throwEnemyCDTime;

	protected Enemy pickEnemy;
	private Rigidbody2D _currentRigidbody;
	/// <summary>
	/// Throw saves this before lowering a thrown enemy's gravity, and ResetPickEnemy writes it
	/// back.
	/// </summary>
	private float _originalGravityScale = 1;
	private Coroutine _preventCollisionsCoroutine;
	private Coroutine _resetCoroutine;
	/// <summary>
	/// Holds rocks created in GetRock plus objects reported through OnRockSpawned. Entries leave on
	/// an enemy-rock's death or, once destroyed, in CanThrowRocks.
	/// </summary>
	private List<GameObject> _rocks = new List<GameObject>();

	protected override void Start () {
		base.Start();
		InitializeAbilities();
		// The walk animation plays only when there is horizontal speed, so isAlwaysThrowRock
		// giants (speedH set to 0) stand still.
		if (speedH != 0) {
			anim.SetBool(kAnimParam_Walk, true);
		}
	}

	protected override void OnDestroy() {
		// Cleanup is skipped while the game is shutting down.
		if (GameManager.isShuttingDown) {
			return;
		}

		base.OnDestroy();

		// If the giant is destroyed while a thrown enemy's reset is still pending, the reset runs
		// here instead. Otherwise that enemy would keep its movement override and lowered gravity.
		if (_resetCoroutine != null) {
			StopCoroutine(_resetCoroutine);
			_resetCoroutine = null;
			ResetPickEnemy();
		}
	}

	public override void Die() {
		if (pickEnemy != null) {
			// The held enemy is unparented, keeping its world position, so it does not stay a
			// child of the dying giant.
			pickEnemy.transform.SetParent(null, true);
			ResetPickEnemy();
		}
		base.Die();
	}

	protected void InitializeAbilities() {
		// The throw-rock and melee view fields are used without null checks, so both must be
		// assigned. The throw-enemy field is optional.
		throwRockViewField.enabled = withThrowRockAbility;
		if (withThrowRockAbility) {
			throwRockViewField = throwRockViewField.GetComponent<ViewFieldBase>();
			throwRockViewField.SeeTargetInEvent += SeeThrowRockTargetIn;

			// This mode stands in place and starts throwing at once. CheckAfterAttack then repeats
			// ThrowRock every throwRockCDTime.
			if (isAlwaysThrowRock) {
				speedH = 0;
				ThrowRock();
			}
		}

		meleeViewField.enabled = withMeleeAbility;
		if (withMeleeAbility) {
			meleeViewField = meleeViewField.GetComponent<ViewFieldBase>();
			meleeViewField.SeeTargetInEvent += SeeMeleeTargetIn;
		}

		if (throwEnemyViewField != null) {
			throwEnemyViewField.enabled = withThrowEnemyAbility;
			if (withThrowEnemyAbility) {
				throwEnemyViewField = throwEnemyViewField.GetComponent<ViewFieldBase>();
				throwEnemyViewField.SeeTargetInEvent += SeeThrowEnemyTargetIn;
			}
		}

		// The bridge is built by polling every frame, not through a trigger, so the trigger-driven
		// ability flag is cleared.
		if (isAlwaysBuildBridge) {
			withBuildBridgeAbility = false;
			StartCoroutine(CheckBuildBridge());
		}
	}

	IEnumerator CheckBuildBridge() {
		Transform bridgeCheck = transform.Find("BridgePointCheck");
		float footRadius = groundCheck.GetFrontFootInfo().collider.bounds.extents.x;
		// Ray length is the foot half-width plus 0.2, but never below 0.4. For example, extents
		// 0.5 gives 0.7, and extents 0.1 gives 0.4.
		float groundRadius = Mathf.Max(footRadius + 0.2f, 0.4f);

		RaycastHit2D[] results = DamageManager.Instance.raycastHits;
		while (true) {
			if (!isAttacking && grounded) {
				int num = Physics2D.RaycastNonAlloc(bridgeCheck.position, Vector2.down, results, groundRadius, whatIsGround);
				// No ground below the check point means a gap is ahead.
				if (num == 0) {
					Vector3 newHeight = Vector3.zero;
					newHeight.y = hit[0].collider.bounds.max.y - 0.5f;

					// X snaps to the nearest whole unit and then steps one facing direction
					// further. For example, 3.6 becomes 4 plus (int)direction.
					newHeight.x = Mathf.Round(bridgeCheck.position.x) + (int)direction;
					// The bridge is built with no bound trigger.
					buildBridge(null, newHeight);
				}
			}
			yield return null;
		}
	}

	/// <summary>
	/// Setting isAttacking blocks the view-field handlers and Flip until FinishAttack.
	/// </summary>
	protected void ThrowRock() {
		isAttacking = true;
		anim.SetBool(kAnimParam_Walk, false);
		anim.SetTrigger(kAnimTrigger_Pickup);
		musicManager.PlayShot(sfxPickup, transform.position);

		StopMovement(true, false);
	}

	protected void MeleeAttack() {
		isAttacking = true;
		anim.SetBool(kAnimParam_Walk, false);
		anim.SetTrigger(kAnimTrigger_Melee);
		StopMovement(true, false);
	}

	/// <summary>
	/// Uses the same pickup animation as a rock throw. isGetBridge makes GetRock spawn
	/// bridgePlatform, and Throw aim at the stored anchor.
	/// </summary>
	public void buildBridge(GiantBuildBridgeTrigger bindTrigger, Vector3 bindAnchorPosition) {
		isAttacking = true;
		isGetBridge = true;
		bridgeAnchorPosition = bindAnchorPosition;
		bridgeBindTrigger = bindTrigger;
		anim.SetBool(kAnimParam_Walk, false);
		anim.SetTrigger(kAnimTrigger_Pickup);
		StopMovement(true, false);
	}

	/// <summary>
	/// Chooses what to hold in priority order: a bridge if building, then an enemy already grabbed
	/// by SeeThrowEnemyTargetIn, otherwise a new rock.
	/// </summary>
	public void GetRock() {
		if (isGetBridge) {
			currentPickObject = Instantiate(bridgePlatform, pickupAnchor.position, Quaternion.identity) as GameObject;
			currentPickObject.transform.parent = pickupAnchor;
			destructibleBridge = currentPickObject.GetComponent<DestructibleGiantBridge>();
			destructibleBridge.SetBridge(bridgeBindTrigger, bridgeAnchorPosition);
			_currentRigidbody = currentPickObject.GetComponent<Rigidbody2D>();
		} else if (pickEnemy != null ){
			// Turns the enemy to match the giant before parenting it to the anchor, keeping world
			// position.
			if (pickEnemy.direction != direction) {
				pickEnemy.SetDirection(direction);
			}
			pickEnemy.transform.SetParent(pickupAnchor, true);
			_currentRigidbody = pickEnemy.GetComponent<Rigidbody2D>();
		} else {
			//create new rock
			currentPickObject = Instantiate(weaponProjectil, pickupAnchor.position, Quaternion.identity) as GameObject;
			currentPickObject.transform.SetParent(pickupAnchor, true);
			_currentRigidbody = currentPickObject.GetComponent<Rigidbody2D>();

			_rocks.Add(currentPickObject);

			// A rock prefab that carries an Enemy is held as pickEnemy, so Throw takes the enemy
			// branch. Its death event removes it from _rocks.
			Enemy enemy = currentPickObject.GetComponent<Enemy>();
			if (enemy != null) {
				PickUpEnemy(enemy);
				pickEnemy.EnemyDiedEvent += OnRockDestroyed;
				enemy.SetIsSpawnedForTD(isSpawnedForTD);
			}
		}

		// This is null whenever no enemy is held, so only held pebbles are flagged.
		EnemyMechPebbleExplodable explodable = pickEnemy as EnemyMechPebbleExplodable;
		if (explodable != null) {
			explodable.SetIsPickedUp(true);
		}


		if (_currentRigidbody != null) {
			// Physics stays off while held. Colliders are disabled only if no PreventCollisions is
			// running, because PickUpEnemy may already have started one.
			_currentRigidbody.simulated = false;
			if (_preventCollisionsCoroutine == null) {
				_preventCollisionsCoroutine = StartCoroutine(PreventCollisions(_currentRigidbody.gameObject));
			}
		}

		// StartThrow is called by name after delayThrowTime seconds, so renaming it breaks the
		// throw.
		Invoke("StartThrow", delayThrowTime);
	}	

	protected void SetMeleeTrigger(int setting) {
		// Any positive setting enables the melee hitbox, and zero or below disables it.
		meleeWeapon.enabled = (setting > 0);
	}

	protected void StartThrow() {
		anim.SetTrigger(kAnimTrigger_Throw);
		musicManager.PlayShot(sfxThrow, transform.position);
	}

	protected void Throw() {
		Vector3 targetPos;
		if (isGetBridge) {
			targetPos = bridgeAnchorPosition;
			currentPickObject.transform.SetParent(null, true);
			destructibleBridge.beenThrow(hitTargetTime);
		} else if (pickEnemy != null) {
			// Enemies and rocks aim at the first throw-rock target, or at defaultTarget when that
			// view field is empty.
			targetPos = throwRockViewField.targets.Count > 0 ? throwRockViewField.targets[0].transform.position : defaultTarget.position;
			
			pickEnemy.transform.SetParent(null, true);
			if (pickEnemy.direction != direction) {
				pickEnemy.SetDirection(direction);
			}

			_originalGravityScale = _currentRigidbody.gravityScale;
			// A thrown enemy flies with gravity 0.5 until ResetPickEnemy restores the saved scale.
			_currentRigidbody.gravityScale = 0.5f;
			
			// While this handle is set, CanThrowRocks returns false, blocking new throws during
			// the enemy-throw cooldown.
			_resetCoroutine = StartCoroutine(DelayResetPickEnemyTrigger());
		} else if (currentPickObject != null) {
			targetPos = throwRockViewField.targets.Count > 0 ? throwRockViewField.targets[0].transform.position : defaultTarget.position;

			currentPickObject.transform.SetParent(null, true);
			DestructibleWeaponRemote destructibleWeaponRemote = currentPickObject.GetComponent<DestructibleWeaponRemote>();
			if (destructibleWeaponRemote != null) {
				destructibleWeaponRemote.EnableWeapon(true);
				// Objects the rock spawns on impact join _rocks and count toward maxNumRocks.
				destructibleWeaponRemote.hitObjectSpawnedCallback = OnRockSpawned;
			}
		} else {
			// With nothing held, no throw starts and isAttacking is left unchanged.
			UnityEngine.Debug.LogError("nothing to throw");
			return;
		}

		StartCoroutine(DoThrowObject(targetPos, _currentRigidbody));
	}

	/// <summary>
	/// Speed is fixed and does not depend on distance. The direction to the target is scaled to
	/// throwSpeed: delta (3,4) with throwSpeed 15 gives velocity (9,12). The body is kinematic for
	/// one frame and then dynamic, so gravity bends the path.
	/// </summary>
	IEnumerator DoThrowObject(Vector3 targetPos, Rigidbody2D thrownRB) {
		thrownRB.simulated = true;
		thrownRB.isKinematic = true;

		Vector3 startPos = thrownRB.transform.position;
		Vector2 delta = (Vector2)(targetPos - startPos);
		thrownRB.velocity = delta.normalized * throwSpeed;

		yield return null;
		
		thrownRB.isKinematic = false;
	}

	IEnumerator PreventCollisions(GameObject go) {
		Collider2D[] colliders = go.GetComponentsInChildren<Collider2D>();
		for (int index = 0; index < colliders.Length; ++index) {
			colliders[index].enabled = false;
		}

		Rigidbody2D rb = go.GetComponent<Rigidbody2D>();

		yield return null;
		// Colliders come back on the first frame, after the first yield, in which the body is not
		// kinematic. DoThrowObject keeps it kinematic for the first frame of a throw.
		while (rb.isKinematic) {
			yield return null;
			// Stops if the body is destroyed mid-flight, and clears the handle so a later pickup
			// can start its own.
			if (rb == null) {
				_preventCollisionsCoroutine = null;
				yield break;
			}
		}

		for (int index = 0; index < colliders.Length; ++index) {
			colliders[index].enabled = true;
		}

		_preventCollisionsCoroutine = null;
	}

	void OnRockSpawned(GameObject go) {
		_rocks.Add(go);
	}

	/// <summary>
	/// If the destroyed object is the held body, its collider coroutine is stopped. This lets the
	/// next pickup start a fresh one.
	/// </summary>
	void OnRockDestroyed(GameObject rock) {
		int rockIndex = _rocks.IndexOf(rock);
		if (rockIndex > -1) {
			_rocks.RemoveAt(rockIndex);
		}

		if (_currentRigidbody != null && rock == _currentRigidbody.gameObject && _preventCollisionsCoroutine != null) {
			StopCoroutine(_preventCollisionsCoroutine);
			_preventCollisionsCoroutine = null;
		}
	}

	void PickUpEnemy(Enemy enemy) {
		pickEnemy = enemy;
		// The enemy is frozen and its movement taken over until ResetPickEnemy hands it back.
		pickEnemy.StopMovement();
		pickEnemy.isMovementOverride = true;

		if (_preventCollisionsCoroutine == null) {
			_preventCollisionsCoroutine = StartCoroutine(PreventCollisions(pickEnemy.gameObject));
		}
	}

	/// <summary>
	/// Non-pebble enemies skip the wait loop. A pebble is reset once grounded or after
	/// throwEnemyCDTime. Any remaining cooldown then passes before the throw-enemy field reopens.
	/// For example, with a cooldown of 3 and landing at 1.2, it waits 1.8 more.
	/// </summary>
	protected IEnumerator DelayResetPickEnemyTrigger() {
		float startTime = Time.time;
		EnemyMechPebbleExplodable pebble = pickEnemy as EnemyMechPebbleExplodable;
		while (pebble != null) {
			yield return null;
			if (pebble.grounded) {
				break;
			}

			if (Time.time - startTime > throwEnemyCDTime) {
				break;
			}
		}

		ResetPickEnemy();

		float timeElapsed = Time.time - startTime;
		if (timeElapsed < throwEnemyCDTime) {
			yield return new WaitForSeconds(throwEnemyCDTime - timeElapsed);
		}

		if (throwEnemyViewField != null) {
			throwEnemyViewField.enabled = true;
		}
		_resetCoroutine = null;
	}

	protected void ResetPickEnemy() {
		if (pickEnemy != null) {
			EnemyMechPebbleExplodable pebble = pickEnemy as EnemyMechPebbleExplodable;
			if (pebble != null) {
				pebble.SetIsPickedUp(false);
			}
			// A turtled pebble stays stopped, and any other enemy resumes moving.
			if (pebble == null || !pebble.isTurtled ) {
				pickEnemy.ResumeMovement();
			}
			pickEnemy.isMovementOverride = false;
			pickEnemy = null;
		}
		currentPickObject = null;
		// Physics and gravity are restored on whatever body was held, and then all hold state is
		// cleared.
		if (_currentRigidbody != null) {
			_currentRigidbody.simulated = true;
			_currentRigidbody.gravityScale = _originalGravityScale;
			_currentRigidbody = null;
		}
	}

	protected override void FinishAttack() {
		isAttacking = false;
		ResumeMovement();
		anim.SetBool(kAnimParam_Walk, true);
	}

	/// <summary>
	/// Checks in priority order: melee when a valid melee target exists, then throwing, otherwise
	/// finish. Always-build-bridge giants finish only after hitTargetTime.
	/// </summary>
	public void CheckAfterAttack() {
		if (isGetBridge) {
			isGetBridge = false;
		}
		if (withMeleeAbility && HasValidTarget(meleeViewField.targets)) {
			MeleeAttack();
			return;
		}
		if (withThrowRockAbility) {
			if (isAlwaysThrowRock) {
				isAttacking = true;
				Invoke("ThrowRock", throwRockCDTime);
				return;
			} else if (HasValidTarget(throwRockViewField.targets) && CanThrowRocks()) {
				Invoke("DelayCheckThrowRock", hitTargetTime);
				return;
			}
		}
		if (isAlwaysBuildBridge) {
			Invoke("FinishAttack", hitTargetTime);
		} else {
			FinishAttack();
		}
	}
	
	/// <summary>
	/// Fainted heroes are ignored, and any other collider counts. An empty list gives false.
	/// </summary>
	bool HasValidTarget(List<Collider2D> targetList) {
		int countTarget = 0;
		for (int index = 0, max = targetList.Count; index < max; ++index) {
			Collider2D targetCollider = targetList[index];
			Hero hero = targetCollider.GetComponent<Hero>();
			if (hero != null && hero.getStatus() == PlayerStatus.FAINT) {
				continue;
			}
			
			++countTarget;
		}

		return countTarget > 0;
	}

	bool CanThrowRocks() {
		// Destroyed rocks compare equal to null and are dropped before counting.
		_rocks.RemoveAll((go) => go == null);
		if (_rocks.Count >= maxNumRocks) {
			return false;
		}

		return _resetCoroutine == null;
	}

	/// <summary>
	/// Checks again after the delay, because targets may have left. It falls back to melee, then to
	/// finishing.
	/// </summary>
	void DelayCheckThrowRock() {
		if (HasValidTarget(throwRockViewField.targets) && CanThrowRocks()) {
			isAttacking = true;
			Invoke("ThrowRock", throwRockCDTime);
		} else if (HasValidTarget(meleeViewField.targets)) {
			MeleeAttack();
		} else {
			FinishAttack();
		}
	}

	protected void SeeThrowRockTargetIn(GameObject target) {
		if (!isAttacking && HasValidTarget(throwRockViewField.targets) && CanThrowRocks()) {
			ThrowRock();
		}
	}

	protected void SeeMeleeTargetIn(GameObject target) {
		if (!isAttacking && HasValidTarget(meleeViewField.targets)) {
			MeleeAttack();
		}
	}

	protected void SeeThrowEnemyTargetIn(GameObject target) {
		if (isAttacking || !CanThrowRocks()) {
			return;
		}

		DestructibleEnemy destructibleScript = Destructible.TryGetDestructible(target) as DestructibleEnemy;
		if (destructibleScript == null) {
			return;
		}

		Enemy enemy = destructibleScript.GetEnemyScript();		
		// Skips itself and any enemy that already has a parent, such as one held by another giant.
		if (enemy == null || enemy == this || enemy.transform.parent != null) {
			return;
		}

		if (enemy.enemyStrength <= 2 && !enemy.isFlying) {
			PickUpEnemy(enemy);
			// The field stays off until DelayResetPickEnemyTrigger turns it back on.
			throwEnemyViewField.enabled = false;
			ThrowRock();
		}
	}


	protected override void Flip() {
		// Turning is blocked while attacking or holding an enemy, so the held object and the throw
		// keep one facing.
		if (isAttacking || pickEnemy != null) {
			return;
		}

		base.Flip();
	}
}
