/*
 * Collectible pickup that registers with the ResourceManager while enabled and is collected when a
 * hero, or a DestructibleDerpl's current hero, touches it. Collection credits stamina or the game
 * resource total, then either returns rootGO to its pool, when SetPoolPrefab gave one, or destroys
 * it. Optional fade-out, landing detection and magnetic pull share the rigidbody, and their state
 * is restored on return to the pool.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// This is a type of item that waits around to be collected.  Heros (or enemies interested in it) can look for the presence of a resource and act on it.
/// </summary>
public class Resource : MonoBehaviour, IBubbleEffect
{
	public ResourceTypes resource;
	public bool willFadeOut = false;
	public float existTime = 15f;
	public float fadeDuration = 10f;
	public SpriteRenderer sprite;
	public LayerMask whatIsGround;

	public Collider2D floorCollider;

	protected bool isDecrease = true;
	public int resourceAmount = 1;

	[FMODUnity.EventRef]
	public string sfx_resourceCollect;
	public GameObject fxPrefab;
	

	/// <summary>
	/// Object that is deactivated, pooled or destroyed as a whole; defaults to this object.
	/// </summary>
	public GameObject rootGO;
	protected bool isGrounded = false;

	/// <summary>
	/// Set on collection so later contacts cannot collect again before the reset.
	/// </summary>
	protected bool resourceUsed;
	/// <summary>
	/// Frame this instance was enabled, used to ignore contacts in that same frame.
	/// </summary>
	protected int startFrame;
	protected Coroutine _bounceCoroutine;
	/// <summary>
	/// Gravity from the prefab, restored after magnetic pull and on pool return.
	/// </summary>
	protected float _originalGravityScale;
	protected Rigidbody2D _rigidbody;
	protected GameObject _poolPrefab;

	void Awake()
	{
		if(rootGO == null)
		{
			Debug.LogWarning(this + " rootGO not set; using default");
			rootGO = gameObject;
		}
		_rigidbody = GetComponent<Rigidbody2D>();
		if (_rigidbody != null)
		{
			_originalGravityScale = _rigidbody.gravityScale;
		}

		if(sprite == null)
		{
			sprite = GetComponent<SpriteRenderer>();
		}
	}

	void OnDisable()
	{
		ResourceManager resourceMgr = Singleton<ResourceManager>.Instance;
		// Unregisters so the manager stops tracking inactive pooled copies; skipped during
		// shutdown.
		if (!GameManager.isShuttingDown && resourceMgr != null)
		{
			resourceMgr.UnregisterResource(this);
			StopAllCoroutines();
		}
	}

	void OnEnable()
	{
		// Each re-enable from the pool re-registers and restarts the fade timer.
		startFrame = Time.frameCount;
		ResourceManager resourceMgr = Singleton<ResourceManager>.Instance;
		if (resourceMgr != null)
		{
			resourceMgr.RegisterResource(this);
		}

		if (willFadeOut == true)
		{
			StartCoroutine(StartFadeOut());
		}
	}

	protected void Start()
	{
		if(fxPrefab != null)
		{
			GameObject fx = GameObject.Instantiate(fxPrefab);
			fx.transform.SetParent(transform, false);
			fx.transform.localPosition = Vector3.zero;
		}
	}

    private System.Collections.IEnumerator StartFadeOut()
    {
        yield return new WaitForSeconds(existTime);

        
        GUIDisplayManager gdm = GUIDisplayManager.S;
        Color color = sprite.color;


        float timeElapsed = 0.0f;
        while(timeElapsed < fadeDuration)
        {
            yield return null;
            timeElapsed += Time.deltaTime;
            // The blink period glides from resourceFadeStartFreq to resourceFadeEndFreq over
            // fadeDuration.
            float freq = Mathf.Lerp(gdm.resourceFadeStartFreq, gdm.resourceFadeEndFreq, timeElapsed / fadeDuration);
            // t moves between 0 and 1; at timeElapsed 0 the cosine is 1, so t is 1 and the sprite
            // starts fully opaque before dipping toward resourceFadeAlpha.
            float t = 0.5f * Mathf.Cos(timeElapsed / freq) + 0.5f;
            color.a = Mathf.Lerp(gdm.resourceFadeAlpha, 1f, t);
            sprite.color = color;
        }
        // The expired resource is pooled or destroyed without crediting anything.
        TryResetAndReturnToPool();
    }

    #region Collision
    protected void OnCollisionEnter2D(Collision2D collision)
    {
        // Solid collisions reuse the trigger path, so either collider type works.
        OnTriggerEnter2D(collision.collider);
    }

    protected virtual void OnTriggerEnter2D(Collider2D collider)
    {
        //防止同一帧触发
        if (Time.frameCount == startFrame || !isActiveAndEnabled)
        {
            return;
        }
        GameObject otherGameObject = collider.gameObject;
        if (!resourceUsed)
        {
            Hero hero = otherGameObject.GetComponent<Hero>();

            if (hero == null)
            {
                DestructibleDerpl derpl = otherGameObject.GetComponent<DestructibleDerpl>();
                if (derpl != null)
                {
                    hero = derpl.derplController.GetCurrentHero();
                }
            }
            if (hero != null)
            {
                CollectResource(hero);
            }
        }
        // Ground checks run even after collection.
        CheckGrounded(otherGameObject);
    }
    #endregion

    #region Public

    public virtual void CollectResource(Hero targetHero)
    {
        // Stamina needs a hero to receive it; other types go to the game totals even with a null
        // hero.
        if (resource == ResourceTypes.Stamina)
        {
            if (targetHero == null)
            {
                return;
            }
            targetHero.stamina.IncreaseStamina(resourceAmount);
        }
        else
        {
            GameManager.S.AddResourceAmount(resource, resourceAmount);
        }
        MusicManager.S.PlayShot(sfx_resourceCollect, transform.position, null);
        SetResourceUsed(targetHero);
    }

	public void SetPoolPrefab(GameObject prefab)
	{
		_poolPrefab = prefab;
	}
	#endregion Public

	#region Protected Methods

	protected void SetResourceUsed(Hero hero)
	{
		resourceUsed = true;
		// Stops the fade and any pending bounce stop.
		StopAllCoroutines();

		PoolManager poolMgr = PoolManager.S;
		poolMgr.TryPlayPooledEffect(poolMgr.fxResourcePickup, transform.position);
		if (HeroManager.S.showResourceAboveHead && hero != null)
		{
			hero.DisplayResourceAboveHead(rootGO);
		}
		TryResetAndReturnToPool();
	}

	protected void TryResetAndReturnToPool()
	{
		if(_poolPrefab != null)
		{
			StopAllCoroutines();
			// Deactivating first triggers OnDisable, which unregisters the resource.
			rootGO.SetActive (false);
			resourceUsed = false;
			isGrounded = false;
			// Clears the fade tint so the reused copy starts opaque.
			sprite.color = Color.white;
            if (_rigidbody != null)
			{
				_rigidbody.gravityScale = _originalGravityScale;
				_rigidbody.velocity = Vector2.zero;
				_rigidbody.isKinematic = false;
			}
			if (floorCollider != null)
			{
				// Floor collider goes back to the layer it leaves during magnetic pull.
				floorCollider.gameObject.layer = Layers.IgnoreCollider;
			}
			Transform t = transform;
			t.localRotation = Quaternion.identity;
			// Rotation and scale return to prefab values before the object goes back to the pool.
			t.localScale = _poolPrefab.transform.localScale;
			PoolManager.S.PutObject(_poolPrefab, rootGO);
		}
		else
		{
			// Without a pool prefab the whole rootGO is destroyed.
			Destroy (rootGO);
		}
	}

	#endregion Protected Methods

	#region Private Methods

	protected void CheckGrounded(GameObject colliderGO)
	{
		//if colliding with ground and collectible is coming down (compare y vals)...
        //if not grounded, and layer in whatIsGround layermask, and y is less than other gos y, then play
        if (!isGrounded && ((1 << colliderGO.layer) & whatIsGround) != 0)
		{
			// Only ground below the resource counts as a landing, and only the first one until
			// isGrounded is cleared.
			if(colliderGO.transform.position.y < transform.position.y)
			{
				isGrounded = true;
                MusicManager.S.PlayShot(MusicManager.S.sfx_resourceLand, transform.position, null);

				if (_rigidbody == null)
				{
					return;
				}

				//for keeping it from getting bumped around anymore
				SliderJoint2D slideJoint = GetComponent<SliderJoint2D>();
				if(slideJoint != null)
				{
					slideJoint.connectedAnchor = new Vector2(transform.position.x, 0);
				}

				// Velocity is zeroed one second after landing, unless magnetic pull cancels this
				// first.
				_bounceCoroutine = StartCoroutine(StopBouncing(colliderGO));	
			}
		}
	}
	
	protected IEnumerator StopBouncing(GameObject groundGO)
	{
		yield return new WaitForSeconds(1f);
		// Skipped if the ground object was destroyed meanwhile.
		if (groundGO != null)
		{
			_rigidbody.velocity = Vector2.zero;
		}
		_bounceCoroutine = null; //probaby unnecessary, just for bookkeeping.
	}

	#endregion Private Methods



    #region Magnetic move

    public bool CanBeChanneled()
    {
        if (this is ResourceScrap)
            return false;
        // Only free, dynamic, unparented resources other than scrap can be pulled.
        if (_rigidbody == null || _rigidbody.isKinematic || transform.parent != null)
            return false;
        return true;
    }

    public void AddMagneticForce(Vector2 force)
    {
        if (_rigidbody == null || _rigidbody.isKinematic)
        {
            return;
        }

        // The first pull while gravity is on switches to floating mode; later pulls only add
        // force.
        if (_rigidbody.gravityScale > 0f)
        {
            if (_bounceCoroutine != null)
            {
                StopCoroutine(_bounceCoroutine);
                _bounceCoroutine = null;
            }

            // Marking grounded keeps CheckGrounded from treating contacts during the pull as a
            // landing.
            isGrounded = true;
            if (floorCollider != null)
            {
                floorCollider.gameObject.layer = Layers.Projectile;
            }
            _rigidbody.gravityScale = 0f;
            _rigidbody.constraints = RigidbodyConstraints2D.FreezeRotation;
        }

        _rigidbody.AddForce(force);
    }

    public void ResetMagneticForce()
    {
        if (_rigidbody == null)
        {
            return;
        }

        _rigidbody.gravityScale = _originalGravityScale;
        // A resource released while still moving vertically can land again and replay the landing
        // logic.
        if (Mathf.Abs(_rigidbody.velocity.y) > 0f)
        {
            isGrounded = false;
        }

        if (floorCollider != null)
        {
            floorCollider.gameObject.layer = Layers.IgnoreCollider;
        }
    }

    /// <summary>
    /// Both interface methods are empty, so bubbles have no effect on resources.
    /// </summary>
    public void EnterBubble(SnowflyBubble targetBubble)
    {
    }

    public void ExitBubble()
    {
    }

    #endregion
}
