/*
 * Destructible building that, once its death check marks it dead, detonates by detaching and
 * enabling a trigger collider.
 */
using UnityEngine;

public class DestructibleExplodeBlock : DestructibleBuilding 
{
    public GameObject explodeTrigger;

    protected override void CheckDie()
    {
        base.CheckDie();

        if (isDie)
        {
            Explode();
        }
    }

    public void Explode()
    {
        // The trigger lives only 0.1 s after this call.
        Destroy(explodeTrigger, 0.1f);
        explodeTrigger.transform.parent = null;
        explodeTrigger.GetComponent<Collider2D>().enabled = true;
        StartCoroutine(DoDestroy(objectRoot));
    }
}
