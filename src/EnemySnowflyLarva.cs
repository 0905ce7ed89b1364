/*
 * When the larva dies inside the current room's bounds, it leaves a cocoon enemy at its position
 * with the same direction and isSpawnedForTD flag.
 */
using UnityEngine;

public class EnemySnowflyLarva : EnemyGround {

  public GameObject larvaCocoon;

  public override void Die () {
    if (_isDead) {
      return;
    }

    Vector3 pos = transform.position;

    if (!RoomManager.S.currentRoom.IsPointInBounds(pos)) {
      Debug.LogError(Time.frameCount + " " + name + " left room bounds @ " + pos +
        ". If you see this error, copy and send to Morgan.");
      // Returning here skips base.Die, so this call doesn't kill a larva that is outside the room.
      return;
    }

    GameObject larva = Instantiate(larvaCocoon, pos, Quaternion.identity);
    Enemy enemyScript = larva.GetComponent<Enemy>();
    enemyScript.SetDirection(direction);
    enemyScript.SetIsSpawnedForTD(isSpawnedForTD);

    base.Die();
  }
}
