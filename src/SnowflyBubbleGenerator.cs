/*
 * Spawns pooled bubbles at a fixed interval, launching each in a set direction. Each one can be
 * filled with a random group of newly spawned objects. Spawning starts at Start after startTime,
 * or once enough switches are active. It stops when the active switches drop below switchNumber,
 * when the component is disabled, or when the game has an end result.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SnowflyBubbleGenerator : ActiveObject {

  public GameObject bubble;
  public float generateRate = 5;
  public Directions generateDirection;
  public float bubbleSpeed;
  public float startTime;
  public float bubbleExistTime;

  public Collider2D generatorCollider;

  public bool isSpawnatStart = true;
  /// <summary>
  /// Each entry is a group of prefabs placed in one bubble together, and one group is picked at
  /// random per bubble.
  /// </summary>
  public List<GameObjects> waitList = new List<GameObjects>();
  /// <summary>
  /// A positive value makes spawned enemies face right; zero or negative makes them face left.
  /// </summary>
  public int enemyDirection = 1;

  [FMODUnity.EventRef]
  public string generateBubbleSfx = "event:/prop/bubble_make";

  Coroutine _bubbleCoroutine;

  void Start() {
    if (isSpawnatStart && _bubbleCoroutine == null) {
      _bubbleCoroutine = StartCoroutine(GenerateBubble(startTime));
    }
  }

  IEnumerator GenerateBubble(float startDelay = 0) {
    if (startDelay > 0) {
      yield return new WaitForSeconds(startDelay);
    }
    WaitForSeconds wait = new WaitForSeconds(generateRate);

    while (this.enabled) {
      GameObject bubbleGO = PoolManager.S.GetObject(bubble, transform.position);
      SnowflyBubble snowflyBubble = bubbleGO.GetComponent<SnowflyBubble>();
      snowflyBubble.SetSnowflyBubble(generateDirection, bubbleSpeed, bubbleExistTime);
      // The prefab is set so the bubble returns to the pool. The generator's collider then ignores
      // the bubble, so the two do not collide.
      snowflyBubble.SetPrefab(bubble);

      Collider2D bubbleCollider = bubbleGO.GetComponent<Collider2D>();
      Physics2D.IgnoreCollision(generatorCollider, bubbleCollider, true);

      MusicManager.S.PlayShot(generateBubbleSfx, transform.position);

      if (waitList.Count > 0) {
        AssignObjectInBubble(snowflyBubble);
      }

      yield return wait;

      // Both stop conditions are checked after each wait, before the next spawn.
      if (GameManager.S.GetEndGameResult() != EndGameType.None) {
        Debug.LogWarning(name + " game ended, stopping bubbles");
        break;
      }

    }
    _bubbleCoroutine = null;
  }

  void AssignObjectInBubble(SnowflyBubble snowflyBubble) {
    // The integer Range excludes its upper bound, so any index from 0 to Count-1 can be picked.
    int randomIndex = Random.Range(0, waitList.Count);
    GameObject[] bubbleObjects = new GameObject[waitList[randomIndex].gameObjects.Length];

    for (int i = 0; i < waitList[randomIndex].gameObjects.Length; i++) {
      bubbleObjects[i] = Instantiate(waitList[randomIndex].gameObjects[i], transform.position, Quaternion.identity);
      Enemy enemy = bubbleObjects[i].GetComponent<Enemy>();
      if (enemy != null) {
        enemy.SetDirection((enemyDirection > 0) ? Directions.RIGHT : Directions.LEFT);
      }
    }
    snowflyBubble.AddObject(bubbleObjects);
  }

  public override void ActiveTrigger() {
    // Counts active switches. Spawning starts when switchNumber of them are active at once, for
    // example the second ActiveTrigger when switchNumber is 2.
    currentTriggerSwitch++;
    if (currentTriggerSwitch >= switchNumber && _bubbleCoroutine == null) {
      _bubbleCoroutine = StartCoroutine(GenerateBubble());
    }
  }

  public override void DeactiveTrigger() {
    // Spawning stops as soon as the count falls below switchNumber.
    currentTriggerSwitch--;
    if (currentTriggerSwitch < switchNumber && _bubbleCoroutine != null) {
      StopCoroutine(_bubbleCoroutine);
      _bubbleCoroutine = null;
    }
  }
}
