/*
 * A ground enemy that swallows targets seen in front of it, up to four at a time, slowing down and
 * growing as it fills. DigestAttack records the target, heals the enemy, freezes the target and
 * starts StartDigest. StartDigest parents the target to a free digest point, spins it for
 * digestTime, then frees the point and destructs or destroys the target. ChangeState recomputes
 * speed, animation rate and size after every swallow and every finished digest. The walk and eat
 * sound loops swap as eating starts and ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;

public class EnemyBlobGlubRoller : EnemyGround
{
    public float digestTime = 4.5f;
    public int initialHealth = 15;
    public int digestIncreaseHealth;
    public float growTime = 1f;
    public Transform[] digestPositions;
	protected EventInstance _sfxEatLoop;
	protected EventInstance _sfxWalkLoop;

    protected List<GameObject> digestObjectList = new List<GameObject>();
    /// <summary>
    /// Free digest points are taken from the front and added back at the end when a digest
    /// finishes.
    /// </summary>
    protected List<Transform> emptyDigestPoint = new List<Transform>();
    protected int maxDigestAmount = 4;
    /// <summary>
    /// Flip negates the x of both bounds, so sizes lerped between them keep the current facing.
    /// </summary>
    public Vector3 minSize = new Vector3(0.5f, 0.5f, 1.0f);
    public Vector3 maxSize = new Vector3(1.7f, 1.7f, 1.0f);
    public float minSpeed = 1f;
    public float maxSpeed = 3f;
    protected bool isFull;

	[EventRef] public string sfxEatLoop = "event:/enemy/crater_forest/glub_eat";
	[EventRef] public string sfxWalkLoop = "event:/enemy/crater_forest/glub_walk_lp";

    protected override void Start()
    {
        base.Start();

        // 1.75 is the empty-state rate that ChangeState also computes, since it subtracts a fill
        // of 0.
        anim.speed = 1.75f;
        foreach (Transform pos in digestPositions)
        {
            emptyDigestPoint.Add(pos);
        }
        destructible.health.SetHP(initialHealth);
    }

	protected void OnEnable()
	{
		musicManager = MusicManager.S;
		// A new walk loop instance is taken on each enable, and OnDisable releases both instances
		// and nulls them.
		_sfxWalkLoop = musicManager.GetEventInstance(sfxWalkLoop);
		musicManager.SetEventPosition(_sfxWalkLoop, transform.position);
		_sfxWalkLoop.start();
	}

	protected void OnDisable()
	{
		if(musicManager != null)
		{
			if(_sfxEatLoop != null)
			{
				musicManager.ReleaseEventInstance(_sfxEatLoop);
				_sfxEatLoop = null;
			}
			if(_sfxWalkLoop != null)
			{
				musicManager.ReleaseEventInstance(_sfxWalkLoop);
				_sfxWalkLoop = null;
			}
		}
	}

	protected override void UpdateEnemyMovement()
	{
		base.UpdateEnemyMovement();
		if(_sfxWalkLoop != null)
		{
			musicManager.SetEventPosition(_sfxWalkLoop, transform.position);
		}
	}

    protected virtual void DigestAttack(GameObject targetObject)
    {
        digestObjectList.Add(targetObject);
        // isFull turns true when the fourth target is added, and SeeFrontTargetIn then stops
        // calling this until a digest finishes.
        if (digestObjectList.Count == maxDigestAmount)
        {
            isFull = true;
        }

		// The walk loop fades out while eating, and StartDigest restarts it. The eat instance is
		// reused, with its end parameter reset to 0 for each swallow.
		if(_sfxWalkLoop != null) _sfxWalkLoop.stop(STOP_MODE.ALLOWFADEOUT);

		if(_sfxEatLoop == null)
		{
			_sfxEatLoop = musicManager.GetEventInstance(sfxEatLoop);
		}

		musicManager.SetEventPosition(_sfxEatLoop, transform.position);
		_sfxEatLoop.setParameterValue("end", 0);
		_sfxEatLoop.start();

        Transform shadowTransform = targetObject.transform.Find("Shadow");
        if (shadowTransform != null)
        {
            shadowTransform.gameObject.SetActive(false);
        }

        destructible.IncreaseHealth(digestIncreaseHealth);
        ChangeState();

        Turret turret = targetObject.GetComponent<Turret>();
        if (turret != null)
        {
            turret.enabled = false;
        }
        Rigidbody2D rigidBody = targetObject.GetComponent<Rigidbody2D>();
        if (rigidBody != null)
        {
            rigidBody.isKinematic = true;
            rigidBody.gravityScale = 0;
            rigidBody.freezeRotation = false;
        }
        SpriteRenderer[] renderer = targetObject.GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer child in renderer)
        {
            child.sortingOrder = 9;
        }

        // Moving the target 1000 units down hides it for the 0.1 s before StartDigest parents it
        // and zeroes its local position.
        targetObject.transform.Translate(new Vector2(0f, -1000f));
        StartCoroutine(StartDigest(targetObject.transform));
    }

    protected void ChangeState()
    {
        // state is the fill fraction. For example, 2 of 4 gives 0.5, an animation speed of 1.25
        // and a speedH of 2 with the default speeds.
        float state = (float)digestObjectList.Count / (float)maxDigestAmount;
        anim.speed = 1.75f - state;
        speedH = Mathf.Lerp(maxSpeed, minSpeed, state);

        // Starting and stopping by name lets a new growth replace one still running, starting
        // again from the current scale.
        StopCoroutine("GrowSize");
        StartCoroutine("GrowSize");
    }

    protected IEnumerator GrowSize()
    {
        float state = (float)digestObjectList.Count / (float)maxDigestAmount;

        float timeCounter = 0;
        Vector3 originSize = transform.localScale;
        Vector3 targetSize = Vector3.Lerp(minSize, maxSize, state);
        Directions beforeGrowDirection = direction;

        while (timeCounter <= growTime)
        {
            // If the enemy turns during growth, Flip has already negated the bounds, so the start
            // x is negated and the target is recomputed to keep the sign consistent.
            if (beforeGrowDirection != direction)
            {
                beforeGrowDirection = direction;
                originSize = new Vector3(originSize.x * -1, originSize.y, originSize.z);
                targetSize = Vector3.Lerp(minSize, maxSize, state);
            }

            timeCounter += Time.deltaTime;
            transform.localScale = Vector3.Lerp(originSize, targetSize, timeCounter / growTime);
            yield return null;
        }
        transform.localScale = targetSize;
        // Each swallowed object is scaled by the inverse of the enemy's scale to keep roughly unit
        // world size; a scale of 1.3 gives about 0.77, with the sign following the enemy's x.
        ResetDigestObjectSize();
    }

    protected override void Flip()
    {
        if (!justChangedDirection)
        {
            minSize = new Vector3(minSize.x * -1, minSize.y, minSize.z);
            maxSize = new Vector3(maxSize.x * -1, maxSize.y, maxSize.z);
        }

        base.Flip();
    }

    private void ResetDigestObjectSize()
    {
        foreach (GameObject child in digestObjectList)
        {
            child.transform.localScale = new Vector3(1f / transform.localScale.x, 1f / transform.localScale.y, 1f);
        }
    }

    protected IEnumerator StartDigest(Transform targetTransform)
    {
        yield return new WaitForSeconds(0.1f);
        DestructibleBuilding digestBuilding = targetTransform.GetComponent<DestructibleBuilding>();

        Collider2D[] objectColliders = targetTransform.gameObject.GetComponentsInChildren<Collider2D>();
        // Disabling every child collider stops the swallowed object from colliding or triggering
        // while carried.
        foreach (Collider2D thisCollider in objectColliders)
        {
            thisCollider.enabled = false;
        }

        targetTransform.parent = emptyDigestPoint[0];
        targetTransform.localPosition = Vector3.zero;
        emptyDigestPoint.RemoveAt(0);

        float timeCounter = 0;
        while (timeCounter <= digestTime)
        {
            timeCounter += Time.deltaTime;
            // Spins at 720 degrees per second about z, so the default 4.5 s is about nine turns.
            targetTransform.localEulerAngles = new Vector3(targetTransform.localEulerAngles.x, targetTransform.localEulerAngles.y, targetTransform.localEulerAngles.z + (720f * Time.deltaTime));
            yield return null;
        }
        // A finished digest frees a slot, so the enemy can swallow again.
        isFull = false;
        emptyDigestPoint.Add(targetTransform.parent);
        digestObjectList.Remove(targetTransform.gameObject);

        if (digestBuilding != null)
        {
            digestBuilding.Destruct();
        }
        else
        {
             Destroy(targetTransform.gameObject);
        }

        ChangeState();

		// Setting end to 1 lets the eat event finish, and the walk loop restarts even if other
		// digests are still running.
		if(_sfxEatLoop != null) _sfxEatLoop.setParameterValue("end", 1);
		if(_sfxWalkLoop != null) _sfxWalkLoop.start();
	}

    protected override void ResetVars()
    {
        isStopMovement = false;
        justChangedDirection = false;
        isMovementOverride = false;
    }

    /// <summary>
    /// Only swallowed objects that have a DestructibleBuilding are unparented and destructed on
    /// death.
    /// </summary>
    public override void Die()
    {
        base.Die();

        anim.SetTrigger("Die");
        foreach (GameObject thisObject in digestObjectList)
        {
            DestructibleBuilding building = thisObject.GetComponent<DestructibleBuilding>();
            if (building != null)
            {
                thisObject.transform.parent = null;
                building.Destruct();
            }
        }
    }

    public void Jump(Vector2 force)
    {
        anim.SetBool("Jump", true);
        isJump = true;
        isMovementOverride = true;
        rigidBody2D.velocity = force;
    }

    /// <summary>
    /// (int)direction gives the sign, so the knockback is 5 units per second against the facing.
    /// ResetVars gives control back after responseTime.
    /// </summary>
    protected override void HitAttackableObject()
    {
        isMovementOverride = true;
        Vector2 force = new Vector2((int)direction * -5, 0);
        if (rigidBody2D != null)
        {
            rigidBody2D.velocity = force;
            Invoke("ResetVars", responseTime);
        }
        MusicManager.S.PlayShot(sfx_attack, transform.position, null);
    }

    protected override void SeeFrontTargetIn(GameObject target)
    {
        // Every target seen while not full is swallowed, and no type check is made here.
        if (!isFull)
        {
            DigestAttack(target);
        }
    }
}
