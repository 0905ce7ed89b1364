/*
 * A bubble that moves by translating its transform by transformSpeed each frame, not by rigidbody
 * velocity. Each launch call re-applies the movement, and the bubble counts as generated only
 * after a delay. Hitting ground stops it and records the direction it was moving, so a tornado
 * cannot push it that way again. Its pop plays a GetHit animation, releases carried objects with
 * their colliders and Buildable restored, and always destroys the object rather than pooling it.
 */
using UnityEngine;
using System.Collections;

public class SnowflyBubble2 : SnowflyBubble {
  public Vector3 transformSpeed = Vector3.zero;
  /// <summary>
  /// The direction of travel when ground was last hit. EnterTornado refuses to push further that
  /// way.
  /// </summary>
  Directions hitGroundDirection;

  void Update() {
    transform.Translate(transformSpeed * Time.deltaTime);
  }

  public override void SetSnowflyBubble(Directions direction, float speed, float existTime) {
    bubbleSpeed = speed;
    bubbleDirection = direction;
    transformSpeed = DirectionUtil.GetUnitVector(direction) * bubbleSpeed;

    // Self-launching bubbles are ready at once. Others wait the time it takes to travel 2.5 units,
    // for example 0.5 s at speed 5.
    float time = generateAtStart ? 0 : 2.5f / bubbleSpeed;
    StartCoroutine(EnableBubble(time));

    if (existTime > 0) {
      // The timed removal is scheduled by method name.
      Invoke("DestroyBubble", existTime);
    }
  }

  /// <summary>
  /// Same summing as the base, but into transformSpeed, which is zeroed every frame. Fields with
  /// zero force still add the bubble's own speed.
  /// </summary>
  protected override IEnumerator MoveInWindField() {
    while (windFields.Count > 0) {
      yield return null;
      transformSpeed = Vector3.zero;
      Vector3 currPos = transform.position;
      foreach (WindField windField in windFields) {
        Vector2 windForceAtCurrPos = windField.GetWindForceAtCurrPos(currPos);
        if (windField.windDirection == Directions.LEFT) {
          transformSpeed.x += windForceAtCurrPos.x - bubbleSpeed;
          if (inTornadoSpeed > 0) {
            transformSpeed.x += inTornadoSpeed;
          }
        }
        else if (windField.windDirection == Directions.RIGHT) {
          transformSpeed.x += windForceAtCurrPos.x + bubbleSpeed;
          if (inTornadoSpeed < 0) {
            transformSpeed.x += inTornadoSpeed;
          }
        }
        else if (windField.windDirection == Directions.UP) {
          transformSpeed.y += windForceAtCurrPos.y + bubbleSpeed;
        }
        else if (windField.windDirection == Directions.DOWN) {
          transformSpeed.y += windForceAtCurrPos.y - bubbleSpeed;
        }
      }
    }
  }

  void DestroyBubble() {
    PlayDieEffect(1f);
    Object.Destroy(gameObject);
  }

  /// <summary>
  /// Waits the delay plus one more frame before the bubble counts as generated.
  /// </summary>
  IEnumerator EnableBubble(float waitTime) {
    yield return new WaitForSeconds(waitTime);
    yield return null;
    isBeenGenerate = true;
  }

  protected override void OnTriggerEnter2D(Collider2D collider) {
    GameObject go = collider.gameObject;
    // Reacts only to the Ground layer. It steps back one frame of movement, stops, and records the
    // direction of travel; it never captures or pops.
    if (isBeenGenerate && go.layer == LayerMask.NameToLayer("Ground")) {
      transform.Translate(-transformSpeed * Time.deltaTime);      // prevent bubble being move to hill support when hit the hill
      transformSpeed = Vector3.zero;
      hitGroundDirection = bubbleDirection;
    }
  }

  public override void GetDamage(DestructibleDamage damage) {
    // The damaged flag is set but not checked first. Carried objects get no damage, and the object
    // is destroyed after 0.5 s with its tag cleared at once.
    isGetDamaged = true;
    anim.SetTrigger("GetHit");
    foreach (GameObject carried in carryObjects) {
      LeanTween.cancel(carried);
      carried.transform.parent = null;
      Collider2D[] colliders = carried.GetComponents<Collider2D>();
      foreach (Collider2D c in colliders) {
        c.enabled = true;
      }
      carried.GetComponent<IBubbleEffect>().ExitBubble();
      carried.GetComponent<Rigidbody2D>().isKinematic = false;
      Buildable buildable = carried.GetComponent<Buildable>();
      if (buildable != null) {
        buildable.enabled = true;
        buildable.SetParent(null);
      }
    }
    gameObject.tag = "Untagged";
    PlayDieEffect(1f);
    Object.Destroy(gameObject, 0.5f);
  }

  public override void EnterTornado(TornadoField tornado) {
    if (!isBeenGenerate) {
      return;
    }
    // A tornado pushing toward the recorded ground-hit side is ignored, so a stopped bubble is not
    // driven into the ground.
    if (tornado.toward == Directions.RIGHT) {
      if (hitGroundDirection == Directions.RIGHT) {
        return;
      }
      bubbleDirection = Directions.RIGHT;
    }
    else {
      if (hitGroundDirection == Directions.LEFT) {
        return;
      }
      bubbleDirection = Directions.LEFT;
    }

    if (bubbleDirection == Directions.LEFT || bubbleDirection == Directions.RIGHT) {
      inTornadoSpeed = (int)tornado.toward * tornado.tornadoSpeed;
    }
    transformSpeed = new Vector2((int)tornado.toward * tornado.tornadoSpeed, 0);
  }

  public override void ExitTornado(TornadoField tornado) {
    // Normal speed returns only if the bubble is still moving, so a bubble stopped by ground stays
    // stopped.
    if (isBeenGenerate && windFields.Count == 0 && transformSpeed != Vector3.zero) {
      transformSpeed = new Vector2(bubbleSpeed * (int)tornado.toward, 0);
    }
    inTornadoSpeed = 0;
  }
}
