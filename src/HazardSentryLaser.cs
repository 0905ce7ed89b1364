/*
 * Runs a laser sentry. Each frame it casts a ray and stretches a line renderer, an end particle
 * and a box collider to the hit distance, while a second coroutine switches the collider on and
 * off to deal damage. Start and the switch triggers decide when it fires: time-based sentries loop
 * in FireIntervalCoroutine, and the others fire until deactivated. isFire makes StartFire and
 * FinishFire ignore repeated calls. When the beam reaches a PortalDoor, the sentry clones itself
 * at the connected portal. Each clone has one fewer recursion step, and is hidden when the beam
 * misses the portal or destroyed when this object is destroyed.
 */
using System.Collections;
using UnityEngine;

public class HazardSentryLaser : ActiveObject
{
	public MachineTypes machineType;

	public float waitInterval = 1f;
	public float fireDuration = 5f;
	public float startDelay;
	public float warmupDuration;

	public LineRenderer laserRenderer;
	public TextureAnimation laserAnim;
	public GameObject particleStart;
	public GameObject particleEnd;
	public float particleEndOffset = 1f;

	// Required to resize Collider.
	public BoxCollider2D laserCollider;
	// Used as "origin" for calculating fire direction and exclusion for Raycast (collider length subtraction).
	public Transform fireAnchor;

	public float maxRange = 20f;
	public float fireDamageIntarval;
	public LayerMask whatIsGround;

	protected RaycastHit2D rayHit;
	protected bool isFire;
	protected Vector2 fireDirection;

	/// <summary>
	/// Clone that continues the beam from the connected portal. It is created on the first portal
	/// hit and then reused.
	/// </summary>
	protected HazardSentryLaser _portalLaser;
	/// <summary>
	/// The exit portal of this instance. The portal cast skips it, so a clone does not pick its own
	/// exit.
	/// </summary>
	protected PortalDoor _portalSource;
	/// <summary>
	/// Non-null while a time-based loop runs, which stops TryStartFire from starting a second loop.
	/// </summary>
	protected Coroutine _fireCoroutine;
	/// <summary>
	/// Each clone gets one fewer step, so a value of 2 allows the original plus at most two clones.
	/// </summary>
	public int portalRecursionCount = 2;

	private void Awake()
	{
		// FireLaser only moves point 1, along local x.
		laserRenderer.SetPosition(0, Vector3.zero);
		laserRenderer.enabled = false;

		if(laserAnim != null)
			laserAnim.enabled = false;

		// With the anchor at the pivot, the beam points right until FireLaser recalculates the
		// direction.
		if(fireAnchor.position != transform.position)
			fireDirection = (Vector2)(fireAnchor.position - transform.position);
		else
			fireDirection = Vector2.right;

		if(particleStart != null)
			particleStart.SetActive(false);

		if(particleEnd != null)
			particleEnd.SetActive(false);
	}

	private void Start()
	{
		// A non-positive wait would leave no off time, so the sentry becomes ALWAYS instead.
		if(machineType == MachineTypes.TIME_BASED && waitInterval <= 0f)
		{
			Debug.LogWarning(name + ": waitInterval is " + waitInterval + ", changing type to " + MachineTypes.ALWAYS);
			machineType = MachineTypes.ALWAYS;
		}

		// Sentries of any other type stay idle until ActiveTrigger reaches switchNumber.
		if(machineType == MachineTypes.WHILE_IN_RANGE || machineType == MachineTypes.TIME_BASED || machineType == MachineTypes.ALWAYS)
			TryStartFire(startDelay);
	}

	private void OnDestroy()
	{
		// The clone is a separate root object, so it has to be destroyed explicitly.
		if(_portalLaser != null)
		{
			Object.Destroy(_portalLaser.gameObject);
			_portalLaser = null;
		}
	}

	public override void ActiveTrigger()
	{
		currentTriggerSwitch++;

		if(currentTriggerSwitch >= switchNumber)
			TryStartFire();
	}

	public override void DeactiveTrigger()
	{
		if(currentTriggerSwitch > 0)
			currentTriggerSwitch--;

		// A deactivation that leaves the count below switchNumber stops the beam; any deactivation
		// hides the portal copy.
		if(currentTriggerSwitch < switchNumber)
			TryFinishFire();

		// Runs on every deactivation, even one that leaves the count at or above switchNumber.
		if(_portalLaser != null)
        {
			_portalLaser.DeactiveTrigger();
			_portalLaser.gameObject.SetActive(false);
		}
	}

	private void TryStartFire(float startDelay = 0f)
    {
		if(machineType == MachineTypes.TIME_BASED)
        {
			if(_fireCoroutine == null)
				_fireCoroutine = StartCoroutine(FireIntervalCoroutine(startDelay));
		}
		else
        {
			StartFire();
        }
	}
	
	private void TryFinishFire()
    {
		if(!isFire && _fireCoroutine == null)
			return;

		if(_fireCoroutine != null)
        {
			StopCoroutine(_fireCoroutine);
			_fireCoroutine = null;
        }

		FinishFire();
    }
	
	protected IEnumerator FireIntervalCoroutine(float startDelay)
	{
		if(startDelay > 0f)
			yield return new WaitForSeconds(startDelay);

		// The loop ends once the component is disabled, and clears _fireCoroutine so that a later
		// start can begin again.
		while(enabled)
		{
			StartFire();

			// Example: fireDuration 5 and waitInterval 1 keep isFire on for 5 seconds of every 6,
			// counted after startDelay.
			yield return new WaitForSeconds(fireDuration);

			FinishFire();

			yield return new WaitForSeconds(waitInterval);
		}

		_fireCoroutine = null;
	}

	protected void StartFire()
	{
		if(isFire)
			return;

		isFire = true;
		StartCoroutine("FireLaser");
	}

	protected void FinishFire()
	{
		if(!isFire)
			return;

		isFire = false;
		laserCollider.enabled = false;
		laserRenderer.enabled = false;
		
		if(laserAnim != null)
			laserAnim.enabled = false;

		if(particleStart != null)
			particleStart.SetActive(false);

		if(particleEnd != null)
			particleEnd.SetActive(false);
		
		// Attack is started by FireLaser, so it has to be stopped here as well.
		StopCoroutine("FireLaser");
		StopCoroutine("Attack");
	}
	
	private IEnumerator FireLaser()
	{
		// The warm-up happens only when a start particle exists. Otherwise the beam appears at
		// once.
		if(particleStart != null)
		{
			particleStart.SetActive(true);
			yield return new WaitForSeconds(warmupDuration);
		}

		StartCoroutine("Attack");

		laserRenderer.enabled = true;

		if(laserAnim != null)
			laserAnim.enabled = true;

		if(particleEnd != null)
			particleEnd.SetActive(true);
		
		Transform _transform = transform;

		// Copied once, and only x is rewritten each frame, so the collider keeps its height.
		Vector2 laserSize = laserCollider.size;
		Vector2 laserOffset = laserCollider.offset;
		float lossyScaleX = _transform.lossyScale.x;
		// The magnitude of the scale turns world distances into local lengths.
		float globalScaleAbs = Mathf.Abs(lossyScaleX);
        // MaxValue forces the direction to be worked out on the first pass.
        float lastRotZ = float.MaxValue;
		RaycastHit2D[] results = Singleton<DamageManager>.Instance.raycastHits;

		while(isFire)
		{
			Vector2 currPos = _transform.position;

			//Don't fire if out of range
			if(machineType == MachineTypes.WHILE_IN_RANGE)
			{
                bool isInRange = true;
				EnemyLevelManager elm = EnemyLevelManager.S;

                // With no EnemyLevelManager, the sentry counts as in range.
                if(elm != null)
				    isInRange = elm.IsInRange(currPos);

				if(laserAnim != null)
					laserAnim.enabled = isInRange;

				// While out of range, the beam keeps its last shape and is checked again next
				// frame.
				if(!isInRange)
				{
					yield return null;
					continue;
				}
			}

			Vector2 anchorPos = fireAnchor.position;
            float currRotZ = _transform.rotation.eulerAngles.z;

            //Calc local laser direction, which may be rotated if a trigger is linked
            if(currRotZ != lastRotZ)
            {
                lastRotZ = currRotZ;

                if(anchorPos != currPos)
					fireDirection = anchorPos - currPos;
				else
					fireDirection = Quaternion.Euler(0f, 0f, currRotZ) * (lossyScaleX < 0 ? Vector2.left : Vector2.right);
			}
			
			int numHits = Physics2D.RaycastNonAlloc(currPos, fireDirection,
											results,
											maxRange,
											whatIsGround);
			float distance = maxRange;

			if(numHits > 0)
			{
				rayHit = results[0];
				distance = Vector2.Distance(currPos, rayHit.point);

				// In-range lasers tag the surface they strike as Hazard, except moving platforms.
				if(machineType == MachineTypes.WHILE_IN_RANGE && !rayHit.collider.CompareTag("Hazard") && !rayHit.collider.CompareTag("MovingPlatform"))
					rayHit.collider.tag = "Hazard";
            }
            else
				distance = maxRange;

			// The portal check can shorten the beam so that it stops at the portal.
			if(portalRecursionCount > 0)
				distance = CheckPortalHit(currPos, distance);

			// Example: a 12-unit hit on a sentry scaled 2 gives a local length of 6.
			distance /= globalScaleAbs;
			laserRenderer.SetPosition(1, new Vector3(distance, 0f, 0f));

			if(particleEnd != null)
				particleEnd.transform.localPosition = new Vector3(distance - particleEndOffset, 0, 0);

			laserSize.x = distance;
			// Example: a length of 6 with the anchor at local x 0.5 gives an offset of 2.5.
			laserOffset.x = distance * 0.5f - fireAnchor.localPosition.x;
			laserCollider.size = laserSize;
			laserCollider.offset = laserOffset;

			yield return null;
		}
	}

	private IEnumerator Attack()
	{
		while(isFire)
		{
			laserCollider.enabled = true;

			// The collider stays on for fireDamageIntarval seconds, then is off for one frame
			// before the next pulse.
			yield return new WaitForSeconds(fireDamageIntarval);
			
			laserCollider.enabled = false;
			yield return null;
		}
	}

	public RaycastHit2D GetRaycastHit()
	{
		return rayHit;
	}

	private float CheckPortalHit(Vector2 currPos, float distance)
    {
		bool queriesHitTriggers = Physics2D.queriesHitTriggers;
		// Trigger colliders are included for this one cast only. The global setting is restored
		// afterwards because it affects every other 2D query.
		Physics2D.queriesHitTriggers = true;
		PortalDoor portalDoor = null;
		RaycastHit2D[] results = Singleton<DamageManager>.Instance.raycastHits;
		// Cast only as far as the current beam reaches, so portals behind a wall are ignored.
		int numHits = Physics2D.RaycastNonAlloc(currPos, fireDirection, results, distance, Layers.PortalMask);

		if(numHits > 0)
		{
			for(int i = 0; i < numHits; ++i)
            {
				RaycastHit2D hit = results[i];
				PortalDoor door = hit.collider.GetComponent<PortalDoor>();

				// The first portal found that is not this instance's own exit is used.
				if(door != null && door != _portalSource)
                {
					portalDoor = door;
					break;
				}
			}
		}

		Physics2D.queriesHitTriggers = queriesHitTriggers;

		if(portalDoor != null)
        {
			// Try create/reuse linked laser instance
			if(_portalLaser == null)
            {
				// The new copy is started through ActiveTrigger.
				GameObject go = Instantiate(gameObject);
				go.name = "PortalLaser" + (portalRecursionCount - 1);
				_portalLaser = go.GetComponent<HazardSentryLaser>();
				_portalLaser.portalRecursionCount = portalRecursionCount - 1;
				_portalLaser.ActiveTrigger();
			}
			else if(!_portalLaser.gameObject.activeSelf)
            {
				_portalLaser.gameObject.SetActive(true);
				_portalLaser.ActiveTrigger();
            }

			// Called every frame, so the clone follows the connected portal and this sentry's
			// rotation.
			_portalLaser.SetPortalSource(portalDoor.connectedPortal, transform);

			// Measured to the portal's centre, not to the ray's hit point.
			float portalDistance = Vector2.Distance(currPos, portalDoor.transform.position);

			// If portal is closer than other hits, use its distance instead
			if(portalDistance < distance)
				return portalDistance;
		}
		else if(_portalLaser != null)
        {
			// The beam no longer reaches a portal, so the clone is stopped and hidden but kept for
			// reuse.
			_portalLaser.DeactiveTrigger();
			_portalLaser.gameObject.SetActive(false);
		}

		return distance;
	}

	public void SetPortalSource(PortalDoor portalSource, Transform srcLaserTransform)
    {
		_portalSource = portalSource;

		Transform _transform = transform;
		// The clone is a root object, so setting localScale to the source's world scale matches
		// the beam's length units.
		_transform.position = portalSource.transform.position;
		_transform.localScale = srcLaserTransform.lossyScale;
		_transform.rotation = srcLaserTransform.rotation;
	}
}
