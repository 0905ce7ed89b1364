/*
 * A bubble that turns to float straight up at its current bubble speed each time it takes in an
 * object.
 */
using UnityEngine;

public class BlowFishBubble : SnowflyBubble {
  public override void AddObject(GameObject target, int positionNumber) {
    base.AddObject(target, positionNumber);
    bubbleDirection = Directions.UP;
    rigidBody2D.velocity = new Vector2(0, bubbleSpeed);
  }
}
