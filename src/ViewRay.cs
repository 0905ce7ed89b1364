/*
 * Casts one ray each frame along direction, mirrored by the object's horizontal scale, and keeps
 * only the first targetable hit as the target in view. See-in and see-out events fire when that
 * target appears or disappears.
 */
using UnityEngine;

public class ViewRay : ViewFieldBase {
    public Vector2 direction = Vector2.right;
    public float distance = 1f;

    protected virtual void Update() {
        // queriesHitTriggers is a global physics setting, so it is saved, set for this cast and
        // restored right after.
        bool queryHitTriggers = Physics2D.queriesHitTriggers;
        Physics2D.queriesHitTriggers = _queriesHitTriggers;

        RaycastHit2D[] raycastHits = Singleton<DamageManager>.Instance.raycastHits;
        int count = Physics2D.RaycastNonAlloc(_transform.position, direction * Mathf.Sign(_transform.lossyScale.x), raycastHits, distance, _layerMask);
        Physics2D.queriesHitTriggers = queryHitTriggers;

        Collider2D closestCollider = null;
        int lastCount = _targetsInView.Count;

        // Hits come ordered by distance, and a solid view-blocking collider ends the search before
        // any farther target.
        for (int i = 0; i < count; ++i) {
            Collider2D collider = raycastHits[i].collider;

            if (IsTargetable(collider)) {
                closestCollider = collider;
                break;
            }

            if (ignoreTrigger && collider.isTrigger)
                continue;

            if (isBlockable && !collider.isTrigger && Layers.IsMatch(collider.gameObject.layer, Layers.ViewBlockingMask)) {
                break;
            }
        }

        if (closestCollider != null) {
            if (_targetsInView.Count > 0)
                _targetsInView[0] = closestCollider;
            else
                _targetsInView.Add(closestCollider);
        } else
            _targetsInView.Clear();

        // An event fires only on a change between having no target and having one; switching
        // between targets fires none.
        int nextCount = _targetsInView.Count;

        if (nextCount > lastCount)
            OnSeeTargetIn(closestCollider.gameObject);
        else if (nextCount < lastCount)
            OnSeeTargetOut(null);
    }
}
