using UnityEngine;

/// <summary>
/// Stays in place until hatchTime elapses, then replaces itself with a snowfly that rises out of
/// it.
/// </summary>
public class EnemySnowflyCocoon : Enemy {

  public float hatchTime;
  public GameObject snowflyPreab;
  public float initialSpawnOffsetY = 1.0f;
  public float targetSpawnOffsetY = 3.0f;

  [FMODUnity.EventRef]
  public string sfxPulseLoop = "event:/enemy/snowfly/larva_pulse_loop";

  [FMODUnity.EventRef]
  public string sfxHatch = "event:/enemy/snowfly/larva_hatch";

  protected FMOD.Studio.EventInstance _sfxPulseLoop;

  protected override void Start () {
    base.Start();
    // Scheduled from Start, and OnDisable cancels it, so a cocoon disabled before hatching never
    // hatches.
    Invoke("Hatch", hatchTime);
  }

  protected void OnEnable() {
    musicManager = MusicManager.S;
    // The pulse loop starts on every enable and is released on every disable, so each instance
    // lives for one enabled span.
    _sfxPulseLoop = musicManager.GetEventInstance(sfxPulseLoop);
    musicManager.SetEventPosition(_sfxPulseLoop, transform.position);
    _sfxPulseLoop.start();
  }

  protected void OnDisable() {
    if (musicManager != null && _sfxPulseLoop != null) {
      musicManager.ReleaseEventInstance(_sfxPulseLoop);
      _sfxPulseLoop = null;
    }
    CancelInvoke("Hatch");
  }

  // Pop out! But no more than a certain distance away from us, so that a
  // snowfly doesn't spawn on the other side of a wall or platform.
  protected void Hatch () {
    // Die may already have run from damage; hatching after that would spawn a snowfly from a dead
    // cocoon.
    if (_isDead) {
      return;
    }

    Vector3 pos = transform.position;

    // Outside the room bounds it neither spawns nor dies, so the cocoon stays as it is.
    if (!RoomManager.S.currentRoom.IsPointInBounds(pos)) {
      Debug.LogError(Time.frameCount + " " + name + " left room bounds @ " + pos +
        ". If you see this error, copy and send to Morgan.");
      return;
    }

    BoxCollider2D snowflyCollider = snowflyPreab.GetComponent<BoxCollider2D>();
    float snowflyHeight = snowflyCollider.size.y;

    float actualSpawnOffsetY = initialSpawnOffsetY;
    float actualEndOffsetY = targetSpawnOffsetY;

    // The snowfly should not pop out into a wall, so check to see if there is a wall above it first
    // using the typical snowfly collider size.
    RaycastHit2D[] hits = Singleton<DamageManager>.Instance.raycastHits;
    // Ray length covers the full rise plus the snowfly's height, so a ceiling anywhere along the
    // tween path is found.
    int hitCount = Physics2D.RaycastNonAlloc(pos, Vector2.up, hits, targetSpawnOffsetY + snowflyHeight,
      Layers.GroundMask);
    // Check to see if there is a wall above. If so, the snowfly cannot spawn so
    // close to the wall, else, it can intersect the wall.
    if (hitCount > 0) {
      // End offset is the gap below the ceiling minus the snowfly height, e.g. ceiling at 2.5 and
      // height 1 gives 1.5. It can go negative when the ceiling is closer than the height.
      actualEndOffsetY = hits[0].distance - snowflyHeight;
      // Spawn point is never above the end point, so the tween never moves the snowfly downward
      // into view from a ceiling.
      actualSpawnOffsetY = Mathf.Min(initialSpawnOffsetY, actualEndOffsetY);
    }

    GameObject snowfly = Instantiate(snowflyPreab,
      pos + Vector3.up * actualSpawnOffsetY,
      Quaternion.identity);
    Enemy enemyScript = snowfly.GetComponent<Enemy>();
    enemyScript.SetDirection(direction);
    enemyScript.SetIsSpawnedForTD(isSpawnedForTD);

    // The tween targets an absolute position from the cocoon's spot, not an offset from wherever
    // the snowfly spawned.
    LeanTween.move(snowfly, pos + Vector3.up * actualEndOffsetY, 1f);
    Die();

    if (_sfxPulseLoop != null) {
      _sfxPulseLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }
    // pos is captured before Die, so the sound plays at the hatch spot.
    musicManager.PlayShot(sfxHatch, pos);
  }
}
