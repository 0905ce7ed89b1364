/*
 * A floating bubble that travels in a set direction, captures one rigid object it touches, and
 * pops after its lifetime, on hitting solid ground or environment, or when its view field sees a
 * target. A captured object is parented to the bubble, made kinematic and tweened to a fixed slot.
 * Popping releases it, passes on any damage, then destroys the bubble, or returns it to a pool if
 * a prefab was set. Wind fields and tornadoes take over its velocity, and a coroutine sums every
 * current wind field each frame. Contacts, wind and tornadoes are ignored until SetSnowflyBubble
 * marks the bubble generated.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SnowflyBubble : MonoBehaviour, IWindEffect, ITornadoEffect, IViewField {

  /// <summary>
  /// Read once when the component is constructed, so it holds whatever MusicManager.S was at that
  /// moment.
  /// </summary>
  protected MusicManager musicManager = MusicManager.S;

  protected Rigidbody2D rigidBody2D;
  public Directions bubbleDirection = Directions.RIGHT;

  public bool generateAtStart = false;
  public float startSpeed = 2.5f;
  public float bubbleExistTime = 15;
  public LayerMask CarryObjectLayer;

  protected List<GameObject> carryObjects = new List<GameObject>();
  protected List<WindField> windFields = new List<WindField>();
  protected float bubbleSpeed;
  /// <summary>
  /// Local slots for carried objects: 0 is the center, 1 and 2 are below and above, 3 and 4 are
  /// lower right and lower left. The array overload of AddObject puts two targets in slots 1–2 and
  /// three targets in slots 2–4.
  /// </summary>
  protected Vector3[] bubblePosition = new Vector3[] { Vector3.zero, new Vector3(0, -0.75f, 0), new Vector3(0, 0.75f, 0), new Vector3(0.6f, -0.5f, 0), new Vector3(-0.6f, -0.5f, 0) };

  public bool willAutoPop;
  public Collider2D viewfield;
  /// <summary>
  /// isBeenGenerate blocks contacts, wind and tornado handling until launch. isGetDamaged makes the
  /// pop happen only once.
  /// </summary>
  protected bool isBeenGenerate, isGetDamaged;

  public Animator anim;            // anim for Bird Destory Bubble


  public InteractiveSnowflyBubble destructible;   // Reset the Bubble when it's back to pool


  /// <summary>
  /// Horizontal tornado push. MoveInWindField adds it only when it runs against the wind's
  /// direction, and ExitTornado sets it back to 0.
  /// </summary>
  protected float inTornadoSpeed;

  // Destroy Effect
  public GameObject dieParticle;   // Particle Effect when destoried
  public string sfx_enter;
  public string sfx_break;

  /// <summary>
  /// The coroutine handles are kept so each coroutine is started at most once and can be stopped
  /// later.
  /// </summary>
  Coroutine _windFieldCoroutine;
  Coroutine _tweakCoroutine;

  // NEW: if set, DestroyBubble will POOL instead of Destroy (no ownership of prefab stored otherwise)
  GameObject _prefab;
  /// <summary>
  /// Short-name hash of the animator state at Awake. OnEnable uses it to rewind a reused pooled
  /// bubble.
  /// </summary>
  int _initialAnimHash;

  protected void Awake() {
    if (anim == null) {
      anim = gameObject.GetComponentInChildren<Animator>();
    }
    // NEW: cache initial call state so it is properly returned to pool
    if (anim != null) {
      _initialAnimHash = anim.GetCurrentAnimatorStateInfo(0).shortNameHash;
    }

    rigidBody2D = GetComponent<Rigidbody2D>();
  }

  protected void OnEnable() {
    // A self-launching bubble launches with its inspector values each time it is enabled.
    // SetSnowflyBubble ignores the call if the bubble is already generated and has not been reset.
    if (generateAtStart) {
      SetSnowflyBubble(bubbleDirection, startSpeed, bubbleExistTime);
    }
    // The view field pops the bubble on sight, so it is turned on only when willAutoPop is set.
    if (viewfield != null) {
      viewfield.enabled = willAutoPop;
      viewfield.gameObject.SetActive(willAutoPop);
    }
    // NEW: when pooled & reused, reset to initial animation state if different
    if (_prefab != null && anim != null) {
      // Only pooled bubbles whose state has changed are rewound to frame 0, so a fresh bubble
      // keeps its current animation.
      if (_initialAnimHash != anim.GetCurrentAnimatorStateInfo(0).shortNameHash) {
        anim.Play(_initialAnimHash, 0, 0f);
      }
    }
  }
  void OnDisable() {
    // The handles are cleared so the next EnterWindField starts new coroutines.
    windFields.Clear();
    _windFieldCoroutine = null;
    _tweakCoroutine = null;

    // State is reset only for pooled bubbles, and not while the game shuts down or a level loads.
    // This lets a reused bubble launch and capture again, and releases anything it still carries.
    if (_prefab != null && !GameManager.isShuttingDown && !GameManager.S.IsLoadingLevel()) {
      // reset "state" so pooled bubble works again
      isBeenGenerate = false;
      isGetDamaged = false;

      if (destructible != null) {
        destructible.Reset();
      }

      if (carryObjects.Count > 0) {
        RemoveAllCarryObjects();
      }
    }
  }

  /// <summary>
  /// Launches once: later calls return at once until the pooled reset clears isBeenGenerate.
  /// Velocity is the direction's unit vector times speed. An existTime of zero or less means the
  /// bubble never pops on a timer.
  /// </summary>
  public virtual void SetSnowflyBubble(Directions direction, float speed, float existTime) {
    if (isBeenGenerate) {
      return;
    }
    isBeenGenerate = true;

    bubbleSpeed = speed;
    bubbleDirection = direction;
    rigidBody2D.velocity = DirectionUtil.GetUnitVector(direction) * bubbleSpeed;

    if (existTime > 0) {
      StartCoroutine(DelayDamage(existTime));
    }
  }

  /// <summary>
  /// A non-null prefab makes the bubble return to that prefab's pool instead of being destroyed. It
  /// also turns on the pooled resets in OnEnable and OnDisable.
  /// </summary>
  public void SetPrefab(GameObject prefab) {
    _prefab = prefab;
  }

  /// <summary>
  /// Plays the pop effect, then pools or destroys this object after 0.1 s.
  /// </summary>
  void DestroyBubble() {
    PlayDieEffect(1f);

    if (_prefab != null) {
      PoolManager.S.ReturnToPoolAfterDelay(_prefab, gameObject, 0.1f);
    }
    else {
      Object.Destroy(gameObject, 0.1f);
    }
  }

  protected virtual void OnTriggerEnter2D(Collider2D collider) {
    if (!isBeenGenerate) {
      return;
    }
    GameObject go = collider.gameObject;

    // Only non-trigger colliders on the Ground or Environment layers pop the bubble. After such a
    // pop, isGetDamaged also blocks the capture below.
    if (go.layer == Layers.Ground || go.layer == Layers.Environment) {
      if (collider.isTrigger == false) {
        GetDamage(null);
      }
    }
    // Destroyed or deactivated carried objects are dropped first, so a stale entry does not stop a
    // new capture.
    carryObjects.RemoveAll((obj) => {
      return obj == null || !obj.activeSelf;
    });
    bool haveObject = carryObjects.Count > 0;
    // Captures only into an intact, empty bubble, and only objects whose layer bit is in
    // CarryObjectLayer, for example layer 8 tests mask bit 256. The object must also have a
    // non-kinematic body.
    if (!isGetDamaged && !haveObject && (1 << go.layer & CarryObjectLayer) != 0) {
      Rigidbody2D rb = Destructible.TryGetComponent<Rigidbody2D>(go);
      if (rb != null && !rb.isKinematic) {
        AddObject(go, 0);
      }
    }
  }

  /// <summary>
  /// Swaps the target for its destructible's root. It refuses bubble-immune enemies, buildings with
  /// another building on top, and objects without IBubbleEffect. Otherwise it notifies the target,
  /// plays the enter sound, disables Buildable, freezes the body and tweens the target into its
  /// slot over 1 s. The root needs a Rigidbody2D, and positionNumber must be 0–4.
  /// </summary>
  public virtual void AddObject(GameObject target, int positionNumber) {
    Destructible destructible = Destructible.TryGetDestructible(target);
    if (destructible != null) {
      DestructibleEnemy destructibleEnemy = destructible as DestructibleEnemy;
      if (destructibleEnemy != null && destructibleEnemy.isBubleImune) {
        return;
      }
      target = destructible.rootTransform.gameObject;
    }
    // If no destructible was found, the cast gives null and this check is skipped.
    DestructibleBuilding building = destructible as DestructibleBuilding;
    if (building != null && building.GetOntopBuilding() != null) {
      return;
    }
    IBubbleEffect bubbleEffect = target.GetComponent<IBubbleEffect>();
    if (bubbleEffect == null) {
      Debug.LogWarning(name + " target does not implement IBubbleEffect: " + target);
      return;
    }

    bubbleEffect.EnterBubble(this);
    musicManager.PlayShot(sfx_enter, transform.position);
    carryObjects.Add(target);

    Buildable buildable = target.GetComponent<Buildable>();
    if (buildable != null) {
      buildable.enabled = false;
    }

    Rigidbody2D targetRigidbody2D = target.GetComponent<Rigidbody2D>();
    targetRigidbody2D.isKinematic = true;
    targetRigidbody2D.velocity = Vector2.zero;
    target.transform.parent = transform;
    LeanTween.moveLocal(target, bubblePosition[positionNumber], 1F);
  }

  public void AddObject(GameObject[] targets) {
    // One target goes in the center slot. Four or five targets use slots starting at 0. More than
    // five run past the last slot.
    int startPositionNumber = 0;

    if (targets.Length == 2) {
      startPositionNumber = 1;
    }
    else if (targets.Length == 3) {
      startPositionNumber = 2;
    }

    for (int i = 0; i < targets.Length; i++) {
      AddObject(targets[i], startPositionNumber + i);
    }
  }

  /// <summary>
  /// Lifetime timer: after delay seconds the bubble pops with no damage.
  /// </summary>
  protected IEnumerator DelayDamage(float delay) {
    yield return new WaitForSeconds(delay);

    GetDamage(null);
  }

  /// <summary>
  /// The first call releases every carried object, passing the damage to it if any, and then
  /// removes the bubble. Later calls do nothing.
  /// </summary>
  public virtual void GetDamage(DestructibleDamage damage) {
    if (isGetDamaged) {
      return;
    }
    isGetDamaged = true;
    RemoveAllCarryObjects(damage);
    DestroyBubble();
  }

  /// <summary>
  /// Undoes AddObject for each live carried object: stops its tween, unparents it, tells it it has
  /// left, and restores a dynamic body with zero velocity. With damage, the damage goes to the
  /// object's first DestructibleHealth, or to its DestructibleEnemy if there is none. The list is
  /// then emptied.
  /// </summary>
  protected void RemoveAllCarryObjects(DestructibleDamage damage = null) {
    foreach (GameObject go in carryObjects) {
      if (go == null) continue;

      LeanTween.cancel(go);
      go.transform.parent = null;
      go.GetComponent<IBubbleEffect>().ExitBubble();
      Rigidbody2D targetRigidbody2D = go.GetComponent<Rigidbody2D>();
      targetRigidbody2D.isKinematic = false;
      targetRigidbody2D.velocity = Vector2.zero;
      if (damage != null) {
        Destructible destructible = go.GetComponentInChildren<DestructibleHealth>();
        if (destructible == null) {
          destructible = go.GetComponentInChildren<DestructibleEnemy>();
        }
        if (destructible != null) {
          destructible.GotTriggerin(damage);
        }
      }
    }
    carryObjects.Clear();
  }

  /// <summary>
  /// Returns the first carried object, or null when the bubble is empty.
  /// </summary>
  public GameObject GetCarryObject() {
    if (carryObjects.Count > 0) {
      return carryObjects[0];
    }
    return null;
  }

  /// <summary>
  /// Spawns the death particle, which is destroyed after time seconds, and plays the break sound.
  /// </summary>
  protected void PlayDieEffect(float time) {
    // Play Particle Effect
    if (dieParticle != null) {
      GameObject dieEffect = Instantiate(dieParticle, transform.position, Quaternion.identity) as GameObject;
      Destroy(dieEffect, time);
    }
    // Play SFX
    musicManager.PlayShot(sfx_break, transform.position);
  }

  /// <summary>
  /// Each frame while inside any wind field, adds each field's force at the bubble's position plus
  /// the bubble's own speed along that field's direction. For example, a RIGHT field with force x 3
  /// and speed 2.5 gives x 5.5, and two such fields give 11. A field with zero force at that point
  /// is skipped, and a zero total leaves the current velocity unchanged.
  /// </summary>
  protected virtual IEnumerator MoveInWindField() {
    while (windFields.Count > 0) {
      yield return null;
      Vector3 currPos = transform.position;
      Vector2 velocity = Vector2.zero;
      foreach (WindField windField in windFields) {
        Vector2 windForceAtCurrPos = windField.GetWindForceAtCurrPos(currPos);
        if (windForceAtCurrPos == Vector2.zero) {
          continue;
        }

        if (windField.windDirection == Directions.LEFT) {
          velocity.x += windForceAtCurrPos.x - bubbleSpeed;
          if (inTornadoSpeed > 0) {
            velocity.x += inTornadoSpeed;
          }
        }
        else if (windField.windDirection == Directions.RIGHT) {
          velocity.x += windForceAtCurrPos.x + bubbleSpeed;
          if (inTornadoSpeed < 0) {
            velocity.x += inTornadoSpeed;
          }
        }
        else if (windField.windDirection == Directions.UP) {
          velocity.y += windForceAtCurrPos.y + bubbleSpeed;
        }
        else if (windField.windDirection == Directions.DOWN) {
          velocity.y += windForceAtCurrPos.y - bubbleSpeed;
        }
      }

      if (velocity != Vector2.zero) {
        rigidBody2D.velocity = velocity;
      }
    }
  }

  /// <summary>
  /// Over 0.5 s, slides the bubble across the wind toward the field's start line: y toward
  /// fieldStart for horizontal wind, x toward fieldStart for vertical wind. A gap of 1 is covered
  /// at 2 units per second, so about 1 unit in total, depending on frame timing.
  /// </summary>
  IEnumerator TweakPosition(WindField enterWindField) {
    float startTime = Time.time;
    float tweakDuration = 0.5f;
    float tweakLength = 0;
    if (enterWindField.windDirection == Directions.LEFT || enterWindField.windDirection == Directions.RIGHT) {
      tweakLength = enterWindField.fieldStart.position.y - transform.position.y;
    }
    else if (enterWindField.windDirection == Directions.UP || enterWindField.windDirection == Directions.DOWN) {
      tweakLength = enterWindField.fieldStart.position.x - transform.position.x;
    }
    while (Time.time - startTime < tweakDuration) {
      yield return null;
      if (enterWindField.windDirection == Directions.LEFT || enterWindField.windDirection == Directions.RIGHT) {
        transform.position += new Vector3(0, tweakLength / tweakDuration * Time.deltaTime);
      }
      else if (enterWindField.windDirection == Directions.UP || enterWindField.windDirection == Directions.DOWN) {
        transform.position += new Vector3(tweakLength / tweakDuration * Time.deltaTime, 0);
      }
    }
    _tweakCoroutine = null;
  }

  /// <summary>
  /// Moves sideways by force units per second, but only while the bubble travels up or down.
  /// </summary>
  public void AddForce(float force) {
    if (bubbleDirection == Directions.UP || bubbleDirection == Directions.DOWN) {
      transform.position += new Vector3(force * Time.deltaTime, 0);
    }
  }

  /// <summary>
  /// Ignored before launch and for a field already entered. The newest field sets the direction.
  /// The wind coroutine starts only once, and the alignment slide restarts whenever this field has
  /// wind at the current point.
  /// </summary>
  public void EnterWindField(WindField enterWindField) {
    if (!isBeenGenerate || windFields.Contains(enterWindField)) {
      return;
    }
    windFields.Add(enterWindField);
    bubbleDirection = enterWindField.windDirection;

    if (_windFieldCoroutine == null) {
      _windFieldCoroutine = StartCoroutine(MoveInWindField());
    }

    Vector2 windForceAtCurrPos = enterWindField.GetWindForceAtCurrPos(transform.position);
    if (windForceAtCurrPos != Vector2.zero) {
      if (_tweakCoroutine != null) {
        StopCoroutine(_tweakCoroutine);
      }
      _tweakCoroutine = StartCoroutine(TweakPosition(enterWindField));
    }

  }

  /// <summary>
  /// The wind coroutine stops only when the last field is left, and the bubble keeps its last wind
  /// velocity.
  /// </summary>
  public void ExitWindField(WindField exitWindField) {
    if (!isBeenGenerate || !windFields.Contains(exitWindField)) {
      return;
    }
    windFields.Remove(exitWindField);

    if (windFields.Count == 0 && _windFieldCoroutine != null) {
      StopCoroutine(_windFieldCoroutine);
      _windFieldCoroutine = null;
    }
  }

  /// <summary>
  /// inTornadoSpeed is set only if the bubble was already moving sideways. The bubble then turns
  /// toward the tornado and gets a purely horizontal velocity: the integer value of toward times
  /// tornadoSpeed.
  /// </summary>
  public virtual void EnterTornado(TornadoField tornado) {
    if (!isBeenGenerate) {
      return;
    }
    if (bubbleDirection == Directions.LEFT || bubbleDirection == Directions.RIGHT) {
      inTornadoSpeed = (int)tornado.toward * tornado.tornadoSpeed;
    }
    if (tornado.toward == Directions.RIGHT) {
      bubbleDirection = Directions.RIGHT;
    }
    else {
      bubbleDirection = Directions.LEFT;
    }
    rigidBody2D.velocity = new Vector2((int)tornado.toward * tornado.tornadoSpeed, 0);
  }

  /// <summary>
  /// Normal speed along toward is restored only if the bubble is launched and in no wind field. The
  /// tornado push is always cleared.
  /// </summary>
  public virtual void ExitTornado(TornadoField tornado) {
    if (isBeenGenerate && windFields.Count == 0) {
      rigidBody2D.velocity = new Vector2(bubbleSpeed * (int)tornado.toward, 0);
    }
    inTornadoSpeed = 0;
  }

  /// <summary>
  /// Any target seen by the view field pops the bubble. A target leaving does nothing.
  /// </summary>
  public void SeeTargetIn(int viewField, GameObject target) {
    GetDamage(null);
  }

  public void SeeTargetOut(int viewField, GameObject target) {
  }
}
