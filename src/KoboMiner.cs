/*
 * Kobo that stops when it enters the trigger of a resource object and mines it. It deals 1 damage
 * every miningInterval until the resource dies or the kobo leaves the trigger, then walks on. It
 * mines only one target at a time.
 */
using UnityEngine;
using System.Collections;

public class KoboMiner : KoboNormal
{
    protected DestructibleInteractiveWithResource _targetResource;
    public float miningInterval = 5f;
    private Coroutine _miningRoutine;

    protected void OnTriggerEnter2D(Collider2D other)
    {
        // Other resources are ignored while one is being mined.
        if(_targetResource != null)
        {
            return;
        }

        DestructibleInteractiveWithResource resource = other.GetComponent<DestructibleInteractiveWithResource>();

        if(resource != null)
        {
            _targetResource = resource;
            StopMovement();
            // Any earlier mining coroutine is stopped, so only one runs.
            if(_miningRoutine != null)
            {
                StopCoroutine(_miningRoutine);
            }
            _miningRoutine = StartCoroutine(MineResource());
        }
    }

    protected void OnTriggerExit2D(Collider2D other)
    {
        DestructibleInteractiveWithResource resource = other.GetComponent<DestructibleInteractiveWithResource>();
        if(resource != null)
        {
            // Only leaving the current target clears it; the loop sees this on its next check,
            // after the current wait.
            if(resource == _targetResource)
            {
                _targetResource = null;
            }
        }
    }

    protected IEnumerator MineResource()
    {
        // With 3 HP and an interval of 5, hits land at 0, 5 and 10 s, and the loop breaks once the
        // resource dies.
        while(_targetResource != null && _targetResource.GetHp() > 0)
        {
            _targetResource.TakeDamage(1);

            if(_targetResource.isDie)
            {
                break;
            }
   
            yield return new WaitForSeconds(miningInterval);
        }

        // Cleared on every exit path before movement resumes.
        _targetResource = null;
        ResumeMovement();
    }
}
