/*
 * Reveals hidden treasure when activated. A coroutine fades the sprite in from transparent, by
 * apearSpeed per second, and only then enables the treasure's trigger collider.
 */
using UnityEngine;
using System.Collections;

public class ActiveHiddenTreasure : ActiveObject {

  public Collider2D treasureTrigger;
  public SpriteRenderer treasureSprite;
  public float apearSpeed;

  public override void ActiveTrigger() {
    StartCoroutine(ShowHiddenTreasure());
  }

  IEnumerator ShowHiddenTreasure() {
    float currentAlpha = 0;

    while (currentAlpha < 1) {
      currentAlpha += apearSpeed * Time.deltaTime;
      treasureSprite.color = new Color(1, 1, 1, currentAlpha);
      yield return null;
    }

    // The last step can overshoot 1, so alpha is set to exactly 1 before the collider is switched
    // on.
    currentAlpha = 1;
    treasureSprite.color = new Color(1, 1, 1, currentAlpha);
    treasureTrigger.enabled = true;
  }
}
