/*
 * An egg enemy that spawns spiderContain spider enemies around itself when it dies with
 * hatchWhenDestroy set. With isAutoHatch, it forces that hatching death after autoHatchTime
 * seconds.
 */
using UnityEngine;

public class EnemySpiderEgg : Enemy {

  public GameObject spiderBaby;
  public bool isAutoHatch;
  public bool hatchWhenDestroy;
  public int spiderContain = 5;
  public float autoHatchTime = 3f;

  protected override void Start () {
    base.Start();
    if (isAutoHatch)
      Invoke("AutoHatch", autoHatchTime);
  }

  private void AutoHatch()
  {
    hatchWhenDestroy = true;
    Die();
  }

  /// <summary>
  /// The empty override keeps the egg from ever turning.
  /// </summary>
  protected override void Flip () {}

  public override void Die () {
    // This guard stops a second Die call from spawning another batch.
    if (_isDead) {
      return;
    }
    if (hatchWhenDestroy)
      GenerateSpider();

    base.Die();
  }

  private void GenerateSpider()
  {
    for (int i = 0; i < spiderContain; i++)
    {
      GameObject spider = Instantiate(spiderBaby, transform.position, Quaternion.identity);
      float random = Random.Range(0f, 1f);
      // Each spider faces right or left with roughly even odds.
      Directions randomDirection = random > 0.5 ? Directions.RIGHT : Directions.LEFT;

      Enemy enemyScript = spider.GetComponent<Enemy>();
      enemyScript.SetDirection(randomDirection);
      enemyScript.SetIsSpawnedForTD(isSpawnedForTD);
      // Offsets range from -1 to 1 sideways and from 0 to 1.5 upward.
      Vector2 randomPos = new Vector2(Random.Range(-1f, 1f), Random.Range(0f, 1.5f));
      spider.transform.Translate(randomPos);
    }
  }
}
