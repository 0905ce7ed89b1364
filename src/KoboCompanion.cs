/*
 * Keeps a companion NPC trailing the player-one hero at followOffset. Each physics step it eases
 * toward the offset point and flips its sprite to match its movement or the hero's facing.
 * Initialize places it at the offset point and starts following, and the hero-switch event
 * subscribed in Start changes the target. SetTdMode stops following, enables tdCinematic and eases
 * the companion onto an anchor, then fires the idle trigger. Both coroutines use movementEasing
 * and kMoveThreshold to decide whether the companion is moving.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KoboCompanion : NPC
{
    protected const string kAnimParam_Speed = "Speed";

    /// <summary>
    /// Per-step x change above which the companion counts as moving; it drives the Walk bool and
    /// ends the anchor flight.
    /// </summary>
    protected const float kMoveThreshold = 0.01f;

    /// <summary>
    /// The x part is multiplied by the hero's direction value, so it mirrors when the hero turns; y
    /// is added unchanged.
    /// </summary>
    public Vector2 followOffset;
    public TowerDefenseCinematic tdCinematic;

    protected Directions _currentDirection;

    protected Coroutine _followCoroutine;
    protected Hero _targetHero;

    protected bool _tdMode;

    /// <summary>
    /// Fraction of the remaining gap covered each step; with 0.1 and a gap of 10, steps are 1, then
    /// 0.9, and so on, so the target is approached but never exactly reached.
    /// </summary>
    public float movementEasing = 0.1f;

    protected override void Start()
    {
        base.Start();

        tdCinematic.enabled = false;
        GameManager.S.heroSwitchedEvent += OnHeroSwitched;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (!GameManager.isShuttingDown)
        {
            GameManager.S.heroSwitchedEvent -= OnHeroSwitched;
        }
    }

    public void Initialize(Hero hero)
    {
        Vector3 nextPos = hero.transform.position;
        nextPos.x += (int)hero.direction * followOffset.x;
        nextPos.y += followOffset.y;
        transform.position = nextPos;

        _targetHero = hero;

        // The handle is kept so SetTdMode can stop following.
        _followCoroutine = StartCoroutine(FollowCoroutine());
    }

    public void SetTdMode(Transform tdAnchor)
    {
        _tdMode = true;
        tdCinematic.enabled = true;

        // The handle is null if following was never started or if the loop already ended by
        // itself.
        if (_followCoroutine != null)
        {
            StopCoroutine(_followCoroutine);
            _followCoroutine = null;
        }

        StartCoroutine(FlyToTdAnchor(tdAnchor));
    }

    private void OnHeroSwitched(Hero hero)
    {
        // Only the hero with player index 0 is followed; switches for other players are ignored.
        if (hero.playerIndex == 0)
        {
            _targetHero = hero;
        }
    }

    protected IEnumerator FollowCoroutine()
    {
        Transform _transform = transform;
        Vector3 currPosition = _transform.position;
        Vector3 currScale = _transform.localScale;

        while (_targetHero != null)
        {
            Vector3 targetPos = _targetHero.transform.position;
            bool isConversationActive = DialogController.S.IsConversationActive();
            // During a conversation the current facing (sign of scale.x) is kept, so the companion
            // does not turn mid-dialog.
            float targetDirection = isConversationActive ? Mathf.Sign(currScale.x) : (int)_targetHero.direction;
            targetPos.x += followOffset.x * targetDirection;
            targetPos.y += followOffset.y;

            Vector3 newPos = (1f - movementEasing) * currPosition + movementEasing * targetPos;
            _transform.position = currPosition;
            float xDelta = newPos.x - currPosition.x;
            currPosition = newPos;

            bool isMoving = Mathf.Abs(xDelta) > kMoveThreshold;

            if (!isConversationActive)
            {
                // While moving it faces its x movement, otherwise the hero's direction; a negative
                // product of scale and target means they disagree, so the scale is negated.
                targetDirection = isMoving ? xDelta : (int)_targetHero.direction;
                if (currScale.x * targetDirection < 0)
                {
                    currScale.x *= -1f;
                    _transform.localScale = currScale;
                }
            }

            animator.SetBool(kAnimParam_Walk, isMoving);

            yield return new WaitForFixedUpdate();
        }

        // Reached only when _targetHero becomes null.
        _followCoroutine = null;
    }

    private IEnumerator FlyToTdAnchor(Transform tdAnchor)
    {
        Transform _transform = transform;
        Vector3 currPosition = _transform.position;
        Vector3 targetPos = tdAnchor.position;
        Vector3 currScale = _transform.localScale;

        float xDelta = targetPos.x - currPosition.x;

        // Turns toward the anchor once, before the flight starts.
        if (currScale.x * xDelta < 0)
        {
            currScale.x *= -1f;
            _transform.localScale = currScale;
        }

        animator.SetBool(kAnimParam_Walk, true);

        bool isMoving = true;
        while (isMoving)
        {
            Vector3 newPos = (1f - movementEasing) * currPosition + movementEasing * targetPos;
            _transform.position = currPosition;
            xDelta = newPos.x - currPosition.x;
            currPosition = newPos;

            // xDelta is movementEasing times the x gap, so with 0.1 the loop ends once the gap is
            // under 0.1 units; y is not checked.
            isMoving = Mathf.Abs(xDelta) > kMoveThreshold;

            yield return null;
        }

        // Snaps to the exact anchor, because easing never lands on it.
        _transform.position = targetPos;

        animator.SetBool(kAnimParam_Walk, false);
        animator.SetTrigger(kAnimParam_Idle);
    }
}
