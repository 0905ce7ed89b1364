/*
 * Unlike the base launch, this re-applies speed, direction and velocity on every call. Only the
 * first call marks the bubble generated and starts its lifetime timer.
 */
using UnityEngine;

public class PlayerBubble : SnowflyBubble {

  public override void SetSnowflyBubble(Directions direction, float speed, float existTime) {
    bubbleSpeed = speed;
    bubbleDirection = direction;
    rigidBody2D.velocity = DirectionUtil.GetUnitVector(direction) * bubbleSpeed;

    if (isBeenGenerate == false) {
      // Prevent call multiple SnowBubble to destory
      isBeenGenerate = true;

      if (existTime > 0) {
        StartCoroutine(DelayDamage(existTime));
      }
    }
  }

}
