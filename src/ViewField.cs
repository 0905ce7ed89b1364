using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Polls a box each active frame instead of using trigger callbacks, and reports at most one target
/// at a time.
/// </summary>
public class ViewField : ViewFieldBase {

    public GameObject bindTarget;

    public IViewField bindTargetViewField;

    public Vector2 size;
    public Vector2 offset;

    /// <summary>
    /// Passed to the bound view field so it can tell its view fields apart.
    /// </summary>
    public int viewFieldNumber = 1; // "short" by default

    protected Coroutine _updateTargetsCoroutine;
	protected BoxCollider2D _collider;


    protected List<Collider2D> _queuedTargets = new List<Collider2D>();
    protected List<Collider2D> _collidersToIgnore = new List<Collider2D>();

    protected override void Awake() {
        base.Awake();

        if (bindTarget != null) {
            bindTargetViewField = bindTarget.GetComponent<IViewField>();
        }

		_collider = GetComponent<BoxCollider2D>();

		// store collider dimensions so that we can CheckForTargets manually instead of using OnTrigger functions
		if (_collider != null && _collider.enabled) {
			size = _collider.size;
			offset = _collider.offset;
            // The collider is only used to read its size; left enabled it would also raise physics
            // events.
            _collider.enabled = false;
		}

        // preload colliders that will be ignored when detecting targets
        Transform parent = bindTarget == null ? _transform.parent : bindTarget.transform;
        Collider2D[] parentColliders = parent.GetComponentsInChildren<Collider2D>();
        foreach (Collider2D c in parentColliders) {
            _collidersToIgnore.Add(c);
        }
    }

    // check for targets every other frame
    protected void Update() {
        // skip every other frame, alternating by instance
        if (GetInstanceID() % 2 == Time.frameCount % 2) return;

        // check for triggers if this trigger is enabled
        bool queriesHitTriggers = Physics2D.queriesHitTriggers;
        // The global query setting is swapped only for this overlap and restored straight after.
        Physics2D.queriesHitTriggers = this._queriesHitTriggers;

        Collider2D[] overlapResults = Singleton<DamageManager>.Instance.overlapResults;
		Vector2 position = _transform.position;
		// Offset x is scaled by lossyScale so the box flips with the owner; y is not scaled.
		position.x += offset.x * _transform.lossyScale.x;
        position.y += offset.y;
		// The overlap results buffer is shared from DamageManager, so it is only valid until the
		// next query.
		int overlaps = Physics2D.OverlapBoxNonAlloc(position, size, 0f, overlapResults, _layerMask);
        Physics2D.queriesHitTriggers = queriesHitTriggers;

        Collider2D currTarget = null;

        // look for viable target
        for (int i = 0; i < overlaps; i++) {
            Collider2D collider2D = overlapResults[i];

            // ignore collider if in ignore list
            if (_collidersToIgnore.Contains(collider2D)) {
                continue;
            }

            if (isBlockable) {
                // if ray to collider is not blocked, check if targetable
                if (!IsBlocked(collider2D)) {

                    // add target to list
                    if (IsTargetable(collider2D)) {
                        currTarget = collider2D;
                        break;
                    }
                }
            } else if (IsTargetable(collider2D)) {
                currTarget = collider2D;
                break;
            }
        }

        int prevSize = _targetsInView.Count;

        if (currTarget != null) {
            if (_targetsInView.Count > 0) {
                // Only slot 0 is ever used, so the count is 0 or 1.
                _targetsInView[0] = currTarget;
            } else {
                _targetsInView.Add(currTarget);
            }
        } else {
            _targetsInView.Clear();
        }

        int newSize = _targetsInView.Count;

        // check if target is new
        if (newSize > prevSize) {
            OnSeeTargetIn(currTarget.gameObject);

            if (bindTargetViewField != null) {
                bindTargetViewField.SeeTargetIn(viewFieldNumber, currTarget.gameObject);
            }

        } else if (newSize < prevSize) { // current target has exited
            OnSeeTargetOut(null);

            if (bindTargetViewField != null) {
                bindTargetViewField.SeeTargetOut(viewFieldNumber, null);
            }
        }
    }

    protected bool IsBlocked(Collider2D target) {
        Vector2 origin2D = _transform.position;
        Vector2 direction2D = (Vector2) target.bounds.center - origin2D; // get relative direction vector
        // The target counts as visible if the nearest wall is further than the closest point of
        // its box, measured per axis, so partly hidden targets can still be seen.
        Vector2 min2D = (Vector2) target.bounds.min - origin2D; // get relative min
        Vector2 max2D = (Vector2) target.bounds.max - origin2D; // get relative max

        // find closest component vector between min and max vectors
        Vector2 minComponentTarget2D = new Vector2(
            Mathf.Min(Mathf.Abs(direction2D.x), Mathf.Min(Mathf.Abs(min2D.x), Mathf.Abs(max2D.x))),
            Mathf.Min(Mathf.Abs(direction2D.y), Mathf.Min(Mathf.Abs(min2D.y), Mathf.Abs(max2D.y))));

        float targetProjMagnitude = minComponentTarget2D.magnitude;

        float direction2DMagnitude = float.MaxValue;
        RaycastHit2D[] raycastHits = Singleton<DamageManager>.Instance.raycastHits;

        int raycasts = 0;

        // only needs one raycast since there is only one layer that blocks the view
        raycasts = Physics2D.RaycastNonAlloc(origin2D, direction2D.normalized, raycastHits, direction2D.magnitude, (int)Layers.ViewBlockingMask);

        for (int i = 0; i < raycasts; i++) {
            RaycastHit2D raycastHit2D = raycastHits[i];

            // ignore colliders in ignore list
            if (_collidersToIgnore.Contains(raycastHit2D.collider) || target == raycastHit2D.collider || target.isTrigger) {
                continue;
            }

            float magnitude = (raycastHit2D.point - origin2D).magnitude;

            if (magnitude < direction2DMagnitude) {
                direction2DMagnitude = magnitude;
            }
        }

        return direction2DMagnitude < targetProjMagnitude;
    }

    /// <summary>
    /// Picks by horizontal distance only.
    /// </summary>
    public override GameObject GetClosestTarget() {
        GameObject closestTarget = null;

        float x = _transform.position.x;

        // cache target count
        float closestDistance = float.MaxValue;
		int targetsCount = _targetsInView.Count;
        for (int i = 0; i < targetsCount; i++) {
            Collider2D target = _targetsInView[i];

			if (target == null) {
				continue;
			}

            float distance = Mathf.Abs(target.transform.position.x - x);

            if (closestDistance > distance) {
                closestDistance = distance;
                closestTarget = target.gameObject;
            }
        }

        return closestTarget;
    }
}
