/*
 * Runs a boss that rises from a hidden height to a target point and plays a spawning animation
 * whose events hatch eggs. It sinks back when all its weak points are destroyed or ReturnEvent
 * fires. Init must run first: it stores the level, callback and hide height, subscribes to the
 * weak points and starts the move in. Each move is a LeanTween taking distance / moveSpeed
 * seconds, ending in StartHatch or FinishMoveBack. Test mode keeps the object alive after hiding
 * and shows the state on a TextMesh.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class SpiderBossController : MonoBehaviour
{
    public enum State { None, Hiding, MovingIn, Spawning, MovingOut }

    private const string kAnimBool_Spawning = "Spawning";

    public Animator animator;
    public GameObject weakPointParent;
    public GameObject eggPrefab;
    public Transform spawnEggPoint;
    public Directions spawnDirection;
    public float moveSpeed = 2f;

    private float _hideHeight;
    private EnemyLevel _level;
    private System.Action<SpiderBossController> _finishCallback;
    private List<Destructible> _weakPointDestructibles;
    private bool _destroyOnHide = true;

    private State _currState;
    private TextMesh _statusText;

    public void SetTestMode(TextMesh statusText)
    {
        _destroyOnHide = false;
        _statusText = statusText;
        _hideHeight = transform.position.y;
        SetState(State.Hiding);
    }

    public void ToggleState(Transform targetPos)
    {
        // Triggers during a tween are ignored so that two moves never overlap.
        if (_currState == State.MovingIn || _currState == State.MovingOut)
        {
            Debug.LogWarning(name + ": Ignore trigger while moving");
        }
        else if (_currState == State.Spawning)
        {
            Debug.LogWarning(name + ": Spawn cancelled");
            MoveBack();
        }
        else
        {
            MoveTo(targetPos);
        }
    }

    private void SetState(State nextState)
    {
        _currState = nextState;

        if (_statusText != null)
        {
            _statusText.text = "Current State:\n" + _currState;
        }
    }

    public void Init(EnemyLevel level, Action<SpiderBossController> finishCallback, float hideHeight, Transform targetPos)
    {
        _level = level;
        _finishCallback = finishCallback;
        _hideHeight = hideHeight;

        if (spawnDirection == Directions.NONE)
        {
            // A negative x scale means the boss faces left, so eggs walk LEFT; otherwise they walk
            // RIGHT.
            spawnDirection = Mathf.Sign(transform.localScale.x) > 0 ? Directions.RIGHT : Directions.LEFT;
        }

        _weakPointDestructibles = new List<Destructible>(weakPointParent.GetComponentsInChildren<Destructible>());
        foreach (Destructible weakPoint in _weakPointDestructibles)
        {
            weakPoint.OnDestroyEvent += OnWeakPointDestroyed;
        }

        MoveTo(targetPos);
    }

    private void MoveTo(Transform targetPos)
    {
        SetState(State.MovingIn);

        // Starts at the hide height right in line with the target, so the move is purely vertical:
        // hideHeight -5, target y 2 and moveSpeed 2 give 3.5 seconds.
        Vector3 startPos = new Vector3(targetPos.position.x, _hideHeight, targetPos.position.z);
        transform.position = startPos;

        float time = Vector2.Distance(startPos, targetPos.position) / moveSpeed;
        LTDescr moveLT = LeanTween.move(gameObject, targetPos.position, time);
        moveLT.setOnComplete(StartHatch);
    }

    private void OnWeakPointDestroyed(Destructible weakPointToRemove)
    {
        // Also removes entries destroyed without raising the event, which show up as null.
        _weakPointDestructibles.RemoveAll(wp => wp == null || wp == weakPointToRemove);
        if (_weakPointDestructibles.Count == 0)
        {
            MoveBack();
        }
    }

    private void MoveBack()
    {
        animator.SetBool(kAnimBool_Spawning, false);
        SetState(State.MovingOut);

        Vector3 endPos = new Vector3(transform.position.x, _hideHeight, transform.position.z);

        float time = Vector3.Distance(transform.position, endPos) / moveSpeed;
        LTDescr moveLT = LeanTween.move(gameObject, endPos, time);
        moveLT.setOnComplete(FinishMoveBack);
    }

    private void FinishMoveBack()
    {
        SetState(State.Hiding);
        // In test mode the object is kept so ToggleState can send it in again.
        if (_destroyOnHide)
        {
            Destroy(gameObject);
        }

        if (_finishCallback != null)
        {
            _finishCallback(this);
        }
    }

    private void StartHatch()
    {
        animator.SetBool(kAnimBool_Spawning, true);
        SetState(State.Spawning);
    }

    public void SpawnEggEvent()
    {
        GameObject egg = Instantiate(eggPrefab, spawnEggPoint.position, Quaternion.identity);
        Enemy enemy = egg.GetComponentInChildren<Enemy>();
        if (enemy != null)
        {
            if (_level != null && _level.showEnemyIndicator)
            {
                enemy.AddTDIndicator();
            }
            // Each hatched enemy is flagged as spawned and sent in spawnDirection.
            enemy.SetIsSpawnedForTD(true);
            enemy.SetDirection(spawnDirection);
        }
    }

    public void ReturnEvent()
    {
        MoveBack();
    }
}
