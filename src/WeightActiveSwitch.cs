using System.Collections;
using UnityEngine;

/// <summary>
/// Weight switch that stays down while anything on the interactive layer rests on it, releasing
/// once all are gone.
/// </summary>
public class WeightActiveSwitch : SinkSwitch
{
    public float reactiveTime;

    private Coroutine _reactivateCoroutine;
    private Coroutine _removeCoroutine;
    
    protected override void ActivateSwitch()
    {
        if (!isBeenTriggered)
        {
            base.ActivateSwitch();
            // Only one release coroutine runs at a time; it clears its handle when it finishes.
            if (!isOneTimeSwitch && _reactivateCoroutine == null)
                _reactivateCoroutine = StartCoroutine(WaitThenReactivate());
        }
    }

    protected IEnumerator WaitThenReactivate()
    {
        // Keeps the switch down for at least reactiveTime, even if the weight leaves sooner.
        if (reactiveTime > 0)
            yield return new WaitForSeconds(reactiveTime);
        
        // Then waits until nothing remains on the switch.
        while (interactiveObjects.Count > 0)
            yield return null;
        
        Reactivate();
        _reactivateCoroutine = null;
    }

    protected void OnTriggerEnter2D(Collider2D collider)
    {
        GameObject obj = collider.gameObject;
        bool isInteractiveLayer = Layers.IsMatch(obj.layer, interactiveLayer);
        if (isInteractiveLayer && !interactiveObjects.Contains(obj))
        {
            interactiveObjects.Add(obj);
            if (!isBeenTriggered)
            {
                ActivateSwitch();
            }
            Hero hero = obj.GetComponent<Hero>();
            if (hero != null)
            {
                hero.SetSinkSwitch(this);
            }
            // The cleanup coroutine runs only while objects are listed, so a missing one is
            // started lazily.
            if (_removeCoroutine == null)
                _removeCoroutine = StartCoroutine(RemoveDisabledOrDestroyedObjects());
        }
    }

    protected virtual void OnTriggerExit2D(Collider2D collider)
    {
        GameObject removeObj = collider.gameObject;
        if (interactiveObjects.Contains(removeObj))
        {
            // don't remove object if switch is composed of multiple colliders
            if (Layers.IsMatch(removeObj.layer, interactiveLayer))
            {
                // Uses the shared buffer, so the results are only valid until the next query.
                Collider2D[] results = Singleton<DamageManager>.Instance.overlapResults;
                int numOverlaps = Physics2D.OverlapAreaNonAlloc(buttonCollider.bounds.min,
                    buttonCollider.bounds.max, results, 1 << removeObj.layer);
                // If the same collider still overlaps the button, the exit came from another part
                // of the switch, so it is kept.
                for (int i = 0; i < numOverlaps; i++)
                {
                    if (results[i] == collider)
                        return;
                }
            }
            
            interactiveObjects.Remove(removeObj);
            Hero hero = removeObj.GetComponent<Hero>();
            if (hero != null)
            {
                hero.ResetSinkSwitch();
            }

            // The last occupant leaving releases a reusable switch at once, unless the release
            // coroutine is still pending and will release it itself.
            if (!isOneTimeSwitch && interactiveObjects.Count == 0 && isBeenTriggered && _reactivateCoroutine == null)
                Reactivate();
        }
    }

    /// <summary>
    /// Go through the interactive objects list and removes all the destroyed objects that may have
    /// still been part of the list because the object was destroyed and didn't trigger exit collision.
    /// </summary>
    /// <returns></returns>
    protected IEnumerator RemoveDisabledOrDestroyedObjects()
    {
        while (interactiveObjects.Count > 0)
        {
            yield return null;
            // Destroyed or deactivated objects never send an exit event, so without this they
            // would hold the switch down.
            interactiveObjects.RemoveAll(obj => obj == null || !obj.activeSelf);
        }

        _removeCoroutine = null;
    }
}
