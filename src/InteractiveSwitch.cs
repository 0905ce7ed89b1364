/*
 * Base pressable switch. A press plays a sound, disables the collider, triggers each ActiveObject
 * and copies the press onto bound switches. The release comes after reactivateTime, or on the next
 * frame when that is zero; it deactivates the targets and copies the release to bound switches
 * too. Subclasses override ActiveTargetObjects and Reactivate to add visuals.
 */
using UnityEngine;

public class InteractiveSwitch : Interactive
{
    [Tooltip("When this switch is activated, also activate each switch in the bindSwitches array.")]
    public InteractiveSwitch[] bindSwitches;
    public ActiveObject[] activeObjects;
    public bool isOneTimeSwitch;
    public float reactivateTime;
    protected Collider2D interactiveCollider;

    [FMODUnity.EventRef]
    public string sfx_press = "event:/prop/button_slam";

    protected virtual void Start()
    {
    	interactiveCollider = gameObject.GetComponent<Collider2D>();
    }

    protected override void DoInteractive()
    {
        // This flag guard stops bound switches that point back at each other from recursing.
        if (!isBeenInteractive)
        {
            MusicManager.S.PlayShot(sfx_press, transform.position);
	        isBeenInteractive = true;
	        interactiveCollider.enabled = false;
	        // Targets fire before bound switches; Unity defers a one-time switch's Destroy to the
	        // end of the frame, so syncing still runs.
	        ActiveTargetObjects();
            SynchronizeSwitches();
        }
    }

    protected void SynchronizeSwitches()
    {
        foreach (var switchScript in bindSwitches)
        {
            if (switchScript == null || !switchScript.isActiveAndEnabled)
                continue;
            
            // Passes the current state, so one helper serves both press and release.
            switchScript.SyncSwitch(isBeenInteractive);
        }
    }

    public void SyncSwitch(bool isActivated)
    {
        if (isActivated)
            DoInteractive();
        else
            Reactivate();
    }

    protected virtual void ActiveTargetObjects()
    {
        foreach (ActiveObject activeObject in activeObjects)
        {
            activeObject.ActiveTrigger();
        }
        if (isOneTimeSwitch)
        {
            // Removes only this component, which leaves the switch pressed for good.
            Destroy(this);
        }
        else if (reactivateTime > 0)
        {
            Invoke("Reactivate", reactivateTime);
        }
        else
        {
            // With no delay the release follows on the next frame, giving a momentary pulse to
            // targets after the bound switches have been pressed too.
            Invoke("Reactivate", 0f);
        }
    }

    protected virtual void Reactivate()
    {
        if (!isBeenInteractive)
            return;

        // The collider comes back on so the switch can be pressed again, and each target gets one
        // DeactiveTrigger to balance its ActiveTrigger.
        isBeenInteractive = false;
        interactiveCollider.enabled = true;
        foreach (ActiveObject activeObject in activeObjects)
        {
            activeObject.DeactiveTrigger();
        }
        SynchronizeSwitches();
    }

    /// <summary>
    /// Editor-only blue lines from the switch to each assigned target.
    /// </summary>
    void OnDrawGizmos()
    {
        if (activeObjects != null)
        {
            var myPos = transform.position;
            Gizmos.color = Color.blue;
            foreach (var obj in activeObjects)
            {
                if (obj != null)
                {
                    Gizmos.DrawLine(myPos, obj.transform.position);
                }
            }
        }
    }
}
