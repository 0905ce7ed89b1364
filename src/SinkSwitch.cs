/*
 * Base class for pressure buttons. ActivateSwitch runs once per press: it plays a sound, fires
 * every ActiveObject and tweens the switch body toward sinkPosition, which Start computes.
 * Reactivate undoes a press on a reusable switch. If every linked item is a door control that
 * allows it, Reactivate locks the switch permanently instead. Deactivate turns off both the
 * collider and this component. Subclasses fill interactiveObjects and decide when to call these
 * methods.
 */
using UnityEngine;

public class SinkSwitch : MonoBehaviour
{
    public ActiveObject[] activeItems;
    public Directions sinkDirection = Directions.DOWN;
    public float sinkDistance = 0.4f;
    public float sinkTweenTime = 0.5f;
    public GameObject switchBody;
    public bool isBeenTriggered = false;
    public LayerMask interactiveLayer;
    public bool isOneTimeSwitch;

    [FMODUnity.EventRef]
    public string sfx_active = "event:/prop/button_press";

    protected Vector3 originalPosition;
    protected Vector3 sinkPosition;
    protected BoxCollider2D buttonCollider;
    protected System.Collections.Generic.List<GameObject> interactiveObjects = new System.Collections.Generic.List<GameObject>();

    protected virtual void Start()
    {
        originalPosition = switchBody.transform.position;
        Vector3 unitVec = DirectionUtil.GetUnitVector(sinkDirection);
        // The sunk position is the body's start position moved by sinkDistance along the unit
        // vector for sinkDirection; with the default 0.4 the body moves 0.4 units.
        sinkPosition = originalPosition + unitVec * sinkDistance;
        buttonCollider = GetComponentInChildren<BoxCollider2D>();
    }

    protected virtual void ActivateSwitch()
    {
        if (isBeenTriggered)
            return;
        isBeenTriggered = true;

        MusicManager.S.PlayShot(sfx_active, transform.position);
        foreach (ActiveObject item in activeItems)
            item.ActiveTrigger();
        if (switchBody != null)
        {
            // Ignores time scale, so the press still animates while the game is paused or slowed.
            LeanTween.move(switchBody, sinkPosition, sinkTweenTime).setIgnoreTimeScale(true);
            if (isOneTimeSwitch)
            {
                // One-time switches shut themselves down once the sink tween has had time to
                // finish.
                Invoke("Deactivate", sinkTweenTime);
            }
        }
    }

    protected void Reactivate()
    {
        if (!isBeenTriggered || isOneTimeSwitch)
            return;
        bool canDeactivateSwitches = true;
        foreach (ActiveObject item in activeItems)
        {
            ActiveDoorControl activeDoorControl = item as ActiveDoorControl;
            // Any item that is not a door control, or any door control that refuses, makes the
            // result false; an empty activeItems array leaves it true.
            canDeactivateSwitches &= activeDoorControl != null && activeDoorControl.CanDeactivateSwitches();
        }
        // check all doors can close and be blocked by switch, is so mark as one time switch
        if (canDeactivateSwitches)
        {
            isOneTimeSwitch = true;
            Deactivate();
        }
        else
        {
            // Otherwise the press is undone: every item is deactivated and the body tweens back,
            // this time on scaled time.
            isBeenTriggered = false;
            foreach (ActiveObject item in activeItems)
                item.DeactiveTrigger();
            if (switchBody != null)
                LeanTween.move(switchBody, originalPosition, sinkTweenTime);
        }
    }

    protected void Deactivate()
    {
        interactiveObjects.Clear();
        // With the collider off, trigger callbacks stop arriving and no further presses happen.
        buttonCollider.enabled = false;
        this.enabled = false;
    }

    void OnDrawGizmos()
    {
        // Draws editor lines from the switch to each assigned item and skips empty slots.
        if (activeItems != null)
        {
            Vector3 startPos = transform.position;
            Gizmos.color = Color.blue;
            foreach (ActiveObject item in activeItems)
            {
                if (item != null)
                    Gizmos.DrawLine(startPos, item.transform.position);
            }
        }
    }
}
