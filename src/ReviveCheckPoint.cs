/*
 * Sets a hero's revive point when a collider on the Player layer enters the trigger. It uses
 * reviveTransform or, if none is assigned, the checkpoint's own transform. RevivePointOverride
 * only stores a transform.
 */
using UnityEngine;

public class ReviveCheckPoint : MonoBehaviour
{
    public Transform reviveTransform;

    public Collider2D trigger;

    void Start ()
    {
        if (reviveTransform == null)
            reviveTransform = transform;
    }

    protected void OnTriggerEnter2D (Collider2D collider)
    {
        GameObject target = collider.gameObject;

        //this is one way instead of ignore collision explicitly
        if (target.layer == Layers.Player)
        {
            Hero hero = target.GetComponent<Hero>();
            if (hero != null)
            {
                hero.SetRevivePoint(reviveTransform);
            }
        }
    }
}

public class RevivePointOverride : MonoBehaviour
{
    public Transform revivePoint;
}
