/*
 * An egg enemy whose reset step only clears justChangedDirection.
 */
using UnityEngine;

public class EnemySpiderEggBallon : Enemy {

  protected override void ResetVars () {
    justChangedDirection = false;
  }
}
