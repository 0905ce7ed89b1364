/*
 * Variant that counts its digests. Once the count reaches satisfyNumber, it hides for hideTime
 * seconds with its view field, body and hazard colliders off, and tints to hideColor. Its Leak
 * only closes the animation and schedules no FinishLeak.
 */
using UnityEngine;
using System.Collections;

public class EnemyBlobAnemone2 : EnemyBlobAnemone1
{
    public float hideTime = 5f;

    public int satisfyNumber = 1;
    protected int satisfyCount;

    public Collider2D body; // the body collider that will deal damage to player
    public Collider2D bodyHazard; //the body hazard that will knock players off spikes
    public Color hideColor;

    protected override void Digest(GameObject targetObject)
    {
        base.Digest(targetObject);
        // satisfyCount is never reset. With the default satisfyNumber of 1, every finished digest
        // triggers hiding.
        satisfyCount++;

        // The damaging body collider is switched off during the swallow and is switched back on at
        // the end of StartHiding.
        body.enabled = false;
    }

    protected override void FinishDigest()
    {
        base.FinishDigest();
        if (satisfyCount >= satisfyNumber)
        {        
            StartCoroutine(StartHiding());
        }
    }

    protected override void Leak()
    {
        anim.SetBool("PopUp", false);

    }

    IEnumerator StartHiding()
    {
        LeanTween.color(this.gameObject, hideColor, 1);
        viewField.enabled = false;
        body.enabled = false;
        bodyHazard.enabled = false;
        anim.SetBool("Hide", true);
        
        // Colors fade over one second at each end of the wait.
        yield return new WaitForSeconds(hideTime);
        
        LeanTween.color(this.gameObject, Color.white, 1);
        anim.SetBool("Hide", false);
        viewField.enabled = true;
        body.enabled = true;
        bodyHazard.enabled = true;
    }
}
