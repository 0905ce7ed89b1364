/*
 * Torch that acts as a switch: interacting with it triggers its targets, and putting it out
 * deactivates them. A one-time torch destroys this switch component, a time-based one re-arms
 * after reactivateTime, and any other re-arms when its fire goes out.
 */
using UnityEngine;

public class InteractiveTorchSwitch : InteractiveTorch
{
    public bool isOneTimeSwitch;
    public bool isTimeBaseSwitch;
    public float reactivateTime;
    public ActiveObject[] activeObjects;
    protected Collider2D interactiveCollider;
    /// <summary>
    /// Makes sure targets get DeactiveTrigger only after an ActiveTrigger, so their switch counts
    /// stay balanced.
    /// </summary>
    private bool targetsTriggered;

    [FMODUnity.EventRef]
    public string sfx_switchActive = "event:/prop/button_press";

    protected override void Start()
    {
        base.Start();
        interactiveCollider = gameObject.GetComponent<Collider2D>();
    }

    protected override void DoInteractive()
    {
        if (!isBeenInteractive)
        {
	        base.DoInteractive();
	        isBeenInteractive = true;
	        interactiveCollider.enabled = false;
	        ActiveTargetObjects();
        }
    }

    protected virtual void ActiveTargetObjects()
    {
        targetsTriggered = true;
        foreach (ActiveObject activeObject in activeObjects)
        {
            activeObject.ActiveTrigger();
        }
        if (isOneTimeSwitch)
        {
            MusicManager.S.PlayShot(sfx_switchActive, transform.position);
            Destroy(this);
        }
        else if (isTimeBaseSwitch)
        {
            // Re-arms the collider without deactivating the targets; they stay triggered until
            // FireExtinguish.
            Invoke("Reactivate", reactivateTime);
        }
        else
        {
            // Reactivated when the fire is extinguished.
        }
    }

    protected virtual void Reactivate()
    {
        isBeenInteractive = false;
        interactiveCollider.enabled = true;
    }

    public override void FireExtinguish()
    {
        base.FireExtinguish();
        if (targetsTriggered)
        {
            targetsTriggered = false;
            foreach (ActiveObject activeObject in activeObjects)
            {
                activeObject.DeactiveTrigger();
            }
        }
        // A plain torch re-arms only here, when its fire goes out.
        if (!isOneTimeSwitch && !isTimeBaseSwitch)
        {
            Reactivate();
        }
    }
}
