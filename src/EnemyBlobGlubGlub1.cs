/*
 * Ground enemy that eats built structures in its front view field. CheckAttack finds the first
 * Built Buildable, and DigestAttack stops the enemy, disables that object's script, physics and
 * colliders, and sets isDigest. Each frame, UpdateEnemyMovement carries and spins the object at
 * DigestPosition until digestTimeCounter reaches digestTime. It then destroys the object and calls
 * FinishDigest, which resets state and immediately looks for the next target. FMOD walk and digest
 * event instances are created and released around enable and disable, and Jump can cut a digest
 * short.
 */
using UnityEngine;

public class EnemyBlobGlubGlub1 : EnemyGround {
    public float digestTime = 4.5f;
    public GameObject DigestPosition;

	public string sfx_aggro = "event:/enemy/crater_forest/glub_aggro";
	public string sfx_digest = "event:/enemy/crater_forest/glub_eat";
	public string sfx_walk = "event:/enemy/crater_forest/glub_walk_lp";

	protected FMOD.Studio.EventInstance digestSound;
	protected FMOD.Studio.EventInstance walkSound;

    protected bool isDigest;

    protected GameObject digestObject;
    protected DestructibleBuilding digestBuilding;

    protected float digestTimeCounter;

	protected void OnEnable()
	{
		musicManager = MusicManager.S; //musicManager is in the super class enemy
		// A fresh walk instance is fetched on every enable. OnDisable releases it and clears the
		// field.
		walkSound = musicManager.GetEventInstance(sfx_walk);

		if (!isStopMovement)
		{
			musicManager.SetEventPosition (walkSound, transform.position);
			walkSound.start ();
        }
    }

	protected void OnDisable()
	{
		MusicManager musicManager_ = MusicManager.S;
		if(musicManager_ != null)
		{
			if (digestSound != null) {
				musicManager_.ReleaseEventInstance (digestSound);
				digestSound = null;
			}

			if (walkSound != null)
			{
				musicManager_.ReleaseEventInstance (walkSound);
				walkSound = null;
			}
		}
	}

    protected override void Update()
    {
        base.Update();

        // Landing ends a jump and clears the movement override that Jump set.
        if (isJump && grounded)
        {
            isJump = false;
            isMovementOverride = false;
        }
    }

    protected override void UpdateEnemyMovement()
    {
        if (!isMovementOverride)
        {
            // Velocity starts from its current value, so an airborne enemy that cannot move
            // forward keeps its fall speed.
            Vector2 v = rigidBody2D.velocity;

            if (CanMoveForward())
            {
                // Forward motion follows the ground tangent at speedH.
                v = speedH * _groundTangent;
            }
            else if (grounded)
            {
                v = Vector2.zero;
            }

            // On a grounded diagonal platform, antiSlopeVelocity is added on top of the chosen
            // velocity.
            if (grounded && isOnDiagonalPlatform)
            {
                v += antiSlopeVelocity;
            }

            rigidBody2D.velocity = v;
        }

        // A jump cuts the digest short by filling the counter. FinishDigest resets the counter through ResetVars, so this
        // runs only once per digest.
        if (isDigest && digestTimeCounter >= digestTime)
        {
            if (digestBuilding != null)
            {
                digestBuilding.Destruct();
            }
            else if (digestObject != null)
            {
                Destroy(digestObject);
            }

            FinishDigest();
            // FinishDigest's ResetVars has just cleared isMovementOverride. It is set again here
            // so a jump that ended the digest keeps its velocity until landing.
            if (isJump)
            {
                isMovementOverride = true;
            }
        }

        if (isDigest)
        {
            // The counter grows only after the check above, so the finish happens on the first
            // frame after the counter reaches digestTime.
            digestTimeCounter += Time.deltaTime;

            if (digestObject != null)
            {
                digestObject.transform.position = DigestPosition.transform.position;
                // The object spins at 720 degrees per second, for example 12 degrees in a 1/60
                // second frame.
                DigestRotate(720 * Time.deltaTime);
            }
        }
    }

    protected void DigestAttack(Buildable buildable)
    {
        musicManager.PlayShot(sfx_attack, transform.position);

		// One digest instance is reused across digests and is created only when the field is null.
		if (digestSound == null) {
			digestSound = musicManager.GetEventInstance(sfx_digest);
		}
		musicManager.SetEventPosition (digestSound, transform.position);
		digestSound.start ();
		// The end parameter is set to 0 at the start, and FinishDigest raises it to 1.
		digestSound.setParameterValue ("end", 0);

        Attack();
        
        isAttacking = true;
        StopMovement();
        
        digestObject = buildable.gameObject;

        if (buildable != null )
        {
            buildable.enabled = false;
            // When the buildable has a destructibleBuilding, the finish and Die paths call its
            // Destruct instead of destroying the object.
            digestBuilding = buildable.destructibleBuilding;
        }

        var digestObjectRigidBody2D = digestObject.GetComponent<Rigidbody2D>();
        if (digestObjectRigidBody2D != null)
        {
            digestObjectRigidBody2D.gravityScale = 0;
            digestObjectRigidBody2D.freezeRotation = false;
        }

        SpriteRenderer[] objectRenderers = digestObject.GetComponentsInChildren<SpriteRenderer>();

        foreach(SpriteRenderer render in objectRenderers)
        {
            render.sortingOrder = 9;
        }

        isDigest = true;

        Collider2D[] objectColliders = digestObject.GetComponentsInChildren<Collider2D>();
        
        foreach (Collider2D collider in objectColliders)
        {
            collider.enabled = false;
        }

    }

    protected void DigestRotate(float speed)
    {
        if (digestObject != null)
        {
            Vector3 eulerAngles = digestObject.transform.localEulerAngles;
            eulerAngles.z += speed;
            digestObject.transform.localEulerAngles = eulerAngles;
        }       
    }

    protected virtual void FinishDigest()
    {
        anim.SetTrigger("Crawl");
        // ResetVars clears isDigest and the counter so the next digest starts from zero.
        // CheckAttack runs last, so it sees the cleared state and can start a new digest at once.
        ResetVars();
        FinishAttack();
        CheckAttack();

        if (digestSound != null)
        {
			digestSound.setParameterValue ("end", 1);
        }
    }

    public override void StopMovement()
    {
        base.StopMovement();
        if (walkSound != null)
        {
            // The walk loop fades out instead of cutting off.
            walkSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }

    public override void ResumeMovement()
    {
        base.ResumeMovement();
        if (walkSound != null)
        {
            // The walk loop is repositioned before it restarts so it plays from where the enemy is
            // now.
            musicManager.SetEventPosition(walkSound, transform.position);
            walkSound.start();
        }
    }

    protected override void ResetVars()
    {
        digestTimeCounter = 0;
        isDigest = false;
        isStopMovement = false;
        justChangedDirection = false;
        isMovementOverride = false;
    }

    public override void Die()
    {
        base.Die();
        anim.SetTrigger("Die");

        // A swallowed building is destructed; any other swallowed object is destroyed.
        if (digestBuilding != null)
        {
            digestBuilding.Destruct();
        }
        else if (digestObject != null)
        {
            Destroy(digestObject);
        }
    }

    public void Jump(Vector2 force)
    {
        anim.SetBool("Jump", true);
        if (isDigest)
        {
            // Filling the counter makes the next UpdateEnemyMovement finish the digest.
            digestTimeCounter = digestTime;
        }
        isJump = true;
        isMovementOverride = true;
        rigidBody2D.velocity = force;
    }

    protected override void HitAttackableObject()
    {
        // While digesting, hits on attackable objects are ignored, and so are defensive knockbacks
        // below.
        if (isDigest)
        {
            return;
        }

        base.HitAttackableObject();
		MusicManager.S.PlayShot(sfx_attack, transform.position);
    }

    public override void DefensiveKnockBack(Vector2 force, Directions toward)
    {
        if (isDigest)
        {
            return;
        }

        base.DefensiveKnockBack(force, toward);
    }

    protected override void SeeFrontTargetIn(GameObject target)
    {
        CheckAttack();
    }

    protected void CheckAttack()
    {
        if (!isAttacking && !isDigest)
        {
            // Any pending invoke of ResetVars is cancelled before a new digest can start.
            CancelInvoke("ResetVars");

            int targetsCount = frontViewField.targets.Count;

            // The first Built buildable in the list order wins, and the loop stops after starting
            // one digest.
            for (int i = 0; i < targetsCount; ++i)
            {
                GameObject target = frontViewField.targets[i].gameObject;
                Buildable buildable = target.GetComponent<Buildable>();

                if (buildable != null)
                {
                    if (buildable.state == BuildableState.Built)
                    {
                        DigestAttack(buildable);
                        break;
                    }
                }
            }
        }
    }
}
