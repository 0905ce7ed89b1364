using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the view fields: keeps the colliders it sees, tells listeners when a target comes into
/// or leaves view, and picks the closest one. On its own it sees through its trigger collider;
/// ViewField and ViewRay poll with physics queries instead.
/// </summary>
public class ViewFieldBase : MonoBehaviour {

    [Tooltip("Layers of the objects this view field can see")]
    public LayerMask whatIsTarget;

    [Tooltip("Must have Targetable component with this targetType; None means any")]
    public ViewFieldTargetType targetType = ViewFieldTargetType.None;

    [Tooltip("Ground and environment between the view field and a target hide the target")]
    public bool isBlockable = false;

    [Tooltip("Trigger colliders are not seen")]
    public bool ignoreTrigger = true;

    public event Action<GameObject> SeeTargetInEvent;
    public event Action<GameObject> SeeTargetOutEvent;

    protected List<Collider2D> _targetsInView = new List<Collider2D>();
    protected Transform _transform;

    // Mask the physics queries use: the target layers, plus the blocking layers when blockable,
    // so a wall in front of a target is hit too.
    protected LayerMask _layerMask {
        get { return isBlockable ? (whatIsTarget | Layers.ViewBlockingMask) : (int)whatIsTarget; }
    }

    // Whether the physics queries see trigger colliders.
    protected bool _queriesHitTriggers { get { return !ignoreTrigger; } }

    public List<Collider2D> targets { get { return _targetsInView; } }

    protected virtual void Awake() {
        _transform = transform;
    }

    /// <summary>
    /// True when the collider is on a target layer and, with a targetType set, carries a
    /// Targetable of that type.
    /// </summary>
    protected virtual bool IsTargetable(Collider2D collider) {
        if (collider == null || !Layers.IsMatch(collider.gameObject.layer, whatIsTarget)) {
            return false;
        }
        if (targetType != ViewFieldTargetType.None) {
            Targetable targetable = collider.GetComponent<Targetable>();
            return targetable != null && targetable.targetType == targetType;
        }
        return true;
    }

    protected virtual void OnTriggerEnter2D(Collider2D collider) {
        if (ignoreTrigger && collider.isTrigger) {
            return;
        }
        if (IsTargetable(collider) && !_targetsInView.Contains(collider)) {
            _targetsInView.Add(collider);
            OnSeeTargetIn(collider.gameObject);
        }
    }

    protected virtual void OnTriggerExit2D(Collider2D collider) {
        if (_targetsInView.Remove(collider)) {
            OnSeeTargetOut(collider.gameObject);
        }
    }

    protected void OnSeeTargetIn(GameObject target) {
        if (SeeTargetInEvent != null) {
            SeeTargetInEvent(target);
        }
    }

    protected void OnSeeTargetOut(GameObject target) {
        if (SeeTargetOutEvent != null) {
            SeeTargetOutEvent(target);
        }
    }

    /// <summary>
    /// The target nearest to this view field, or null when none is in view.
    /// </summary>
    public virtual GameObject GetClosestTarget() {
        GameObject closestTarget = null;
        float closestDistance = float.MaxValue;
        Vector2 position = transform.position;
        for (int i = 0; i < _targetsInView.Count; i++) {
            Collider2D target = _targetsInView[i];
            // destroyed targets stay in the list until they leave; skip them
            if (target == null) {
                continue;
            }
            float distance = ((Vector2)target.transform.position - position).sqrMagnitude;
            if (distance < closestDistance) {
                closestDistance = distance;
                closestTarget = target.gameObject;
            }
        }
        return closestTarget;
    }
}
