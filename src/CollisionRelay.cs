/*
 * Forwards the enable, 2D collision-enter and trigger enter and exit messages of a sub-object to
 * its subscribers, so a Destructible on another object can handle hits on colliders it does not
 * own.
 */
using System;
using UnityEngine;

public class CollisionRelay : MonoBehaviour {
    [NonSerialized]
    public Destructible destructible;

    public event Action OnEnableEvent;
    public event Action<Collision2D> collisionEnterEvent;
    public event Action<Collider2D> triggerEnterEvent;
    public event Action<Collider2D> triggerExitEvent;

    void OnEnable() {
        if (OnEnableEvent != null)
            OnEnableEvent();
    }

    void OnCollisionEnter2D(Collision2D collision) {
        if (collisionEnterEvent != null)
            collisionEnterEvent(collision);
    }

    void OnTriggerEnter2D(Collider2D collider) {
        if (triggerEnterEvent != null)
            triggerEnterEvent(collider);
    }

    void OnTriggerExit2D(Collider2D collider) {
        if (triggerExitEvent != null)
            triggerExitEvent(collider);
    }
}
