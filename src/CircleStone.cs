/*
 * Lets heroes push a rolling boulder and drives its rolling sound. Heroes register themselves by
 * colliding with it. Update measures each registered hero's gap to the trigger circle, drops
 * heroes that drift too far, and builds a push vector from heroes pressing into the boulder from
 * the side, slowing those heroes while they push. FixedUpdate adds that vector to the rigidbody
 * velocity. Update also starts, moves and stops a looping FMOD event based on the boulder's speed.
 * Start must run before any collision, because it creates the hero list.
 */
using System.Collections.Generic;
using UnityEngine;

public class CircleStone : MonoBehaviour
{
    /// <summary>
    /// Multiplies a pushing hero's run speed: 0.5 halves it and 1 leaves it unchanged.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float RunSpeedScale = 0.5f;

    /// <summary>
    /// Added to the boulder velocity per pushing hero on each physics step, along the
    /// hero-to-boulder direction.
    /// </summary>
    public float pushVelocity = 0.5f;

    public Rigidbody2D _rigidbody;
    public CircleCollider2D triggerCollider;

	[FMODUnity.EventRef]
	public string rollLoopSFX = "event:/prop/haz_boulder_roll_loop";

	public ImpactAttackSize sfxItemSize = ImpactAttackSize.Medium;

    public float rollSfxMinSpeed = 0.5f;

    /// <summary>
    /// Created on the first roll, then reused, and released only in OnDestroy.
    /// </summary>
    private FMOD.Studio.EventInstance _rollSfxInstance;
    /// <summary>
    /// Tracks start/stop so start() is called once per roll rather than every frame.
    /// </summary>
    private bool _isRollSfxPlaying;

    /// <summary>
    /// Entries are added only on collision and removed in Update once the hero is beyond the
    /// trigger radius plus 0.1.
    /// </summary>
    private List<Hero> playerObjList;

    /// <summary>
    /// Rebuilt every Update and consumed in FixedUpdate, so physics steps between two Updates reuse
    /// the same vector.
    /// </summary>
    private Vector2 pushVector;

    private void Start()
    {
        playerObjList = new List<Hero>();

        if (_rigidbody == null)
        {
            _rigidbody = GetComponent<Rigidbody2D>();
        }

        if (triggerCollider == null)
        {
            triggerCollider = GetComponent<CircleCollider2D>();
        }
    }

    private void OnDestroy()
    {
        MusicManager sfxManager = MusicManager.S;

        if (sfxManager != null && _rollSfxInstance != null)
        {
            sfxManager.ReleaseEventInstance(_rollSfxInstance);
            _rollSfxInstance = null;
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        GameObject obj = collision.gameObject;

        if (obj.CompareTag("Player"))
        {
            Hero hero = obj.GetComponent<Hero>();

            // The Contains check keeps each hero listed once, even when it collides repeatedly.
            if (hero != null && !playerObjList.Contains(hero))
            {
                playerObjList.Add(hero);
            }
        }

        PlayItemLandSFX.HandleCollision(sfxItemSize, transform, _rigidbody.velocity, collision);

	}

    private void Update()
    {
        // Cleared first so last frame's push does not carry over when nobody is pushing.
        pushVector = Vector2.zero;

        Hero pushingHero = null;
        Hero carriedHero = null;

        if (playerObjList.Count > 0)
        {
            float maxTriggerOffset = triggerCollider.radius + 0.1f;

            // Check if heroes are pushing boulder
            foreach (var hero in playerObjList)
            {
                Vector2 boulderPos = triggerCollider.bounds.center;
                Vector2 heroPos = hero.bodyCollider.bounds.center;
                Vector2 toBoulder = boulderPos - heroPos;
                // Example: radius 1 gives a limit of 1.1; a hero centred 1.5 away with half-width
                // 0.3 gets an offset of 1.2 and is released.
                float triggerOffset = toBoulder.magnitude - hero.bodyCollider.bounds.extents.x;

                if (triggerOffset > maxTriggerOffset)
                {
                    hero.ResetRunSpeed();
                    hero.SetPushGameObject(null);
                    playerObjList.Remove(hero);
                    // A List cannot change during foreach, so the loop stops here; later heroes
                    // are checked again next Update.
                    break;
                }

                bool pushingBoulder = false;

                // Only side contact counts: the hero must be offset more horizontally than
                // vertically.
                if (Mathf.Abs(toBoulder.y) < Mathf.Abs(toBoulder.x))
                {
                    // The product is positive only when the input points toward the boulder, e.g.
                    // boulder to the right (0.8) and input +1.
                    if (toBoulder.x * hero.rawInputAxis.x > 0f)
                    {
                        pushingBoulder = true;
                        pushVector += toBoulder.normalized * pushVelocity;
                        pushingHero = hero;
                    }
                }

                // A hero that isn't pushing and isn't player-controlled is treated as riding; the
                // last such hero in the list wins.
                if (!pushingBoulder && !hero.IsControlledByPlayer())
                {
                    carriedHero = hero;
                }

                // Non-pushers are set back to full speed every frame.
                hero.SetRunSpeedByRate(pushingBoulder ? RunSpeedScale : 1f);
                hero.SetPushGameObject(pushingBoulder ? gameObject : null);
            }
        }

        // Check if boulder is sliding away from carried hero, and if so, readjust
        if (pushingHero != null && carriedHero != null)
        {
            float heroPositionOffset = carriedHero.transform.position.x - pushingHero.transform.position.x;

            // Example: push to the right (+x) with the carried hero right of the pusher (+offset)
            // gives a positive product, so the carried hero is moved to the pusher.
            if (pushVector.x * heroPositionOffset > 0f)
            {
                // Pushing in opposite direction - set position to keep hero on boulder
                carriedHero.SetPosition(pushingHero.transform.position);
            }
        }



        if (!string.IsNullOrEmpty(rollLoopSFX))
        {
            UpdateSFX();
		}
	}

    private void FixedUpdate()
    {
        // Apply push velocity - use fixed update to sync with unit movement
        if (playerObjList.Count > 0)
        {
            Vector2 vel = _rigidbody.velocity;
            vel += pushVector;
            _rigidbody.velocity = vel;
        }
	}

	private void UpdateSFX()
	{
		if (_rigidbody.velocity.magnitude > rollSfxMinSpeed)
		{
			if (_rollSfxInstance == null)
            {
                _rollSfxInstance = MusicManager.S.GetEventInstance(rollLoopSFX);
            }

			if (!_isRollSfxPlaying)
			{
				_isRollSfxPlaying = true;
				_rollSfxInstance.start();
			}

			MusicManager.S.SetEventPosition(_rollSfxInstance, transform.position);
		}
		else if (_isRollSfxPlaying)
		{
			_isRollSfxPlaying = false;
			// Fades out but keeps the instance, so the next roll can restart it.
			_rollSfxInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
		}
	}
}
