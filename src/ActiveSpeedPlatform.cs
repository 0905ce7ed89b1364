/*
 * Drives a surface effector's belt speed, whose sign sets the direction, and flips that direction
 * either on a timer or from switch triggers, according to machineType. Start sets the initial
 * speed and, in timed mode, repeats SwitchDirection every routineTime seconds; in NONE mode it
 * removes this component and leaves the effector at its starting speed. SwitchDirection keeps the
 * effector speed and the animator's horizontal mirroring in step. Collisions with objects on the
 * Building or Trap layers notify their ISpeedPlatform component on entry and on exit.
 */
using UnityEngine;

public class ActiveSpeedPlatform : ActiveObject {
    public MachineTypes machineType;//machine type
    public int toward = 1;//first direction
    public float speed = 10.0f;//platform speed
    protected SurfaceEffector2D surfaceEffector2D;//platform effector
    protected int originToward;//original direction
    public float routineTime;//time type value
    public Animator anim;//anim pointer
	
    protected virtual void Start() {
        surfaceEffector2D = GetComponent<SurfaceEffector2D>();
        // toward is 1 or -1 here and SwitchDirection only negates it, so toward -1 with speed 10
        // gives an effector speed of -10.
        surfaceEffector2D.speed = toward * speed;
        // SWITCH_BASE mode returns to this direction when the switch count drops.
        originToward = toward;
        if (machineType == MachineTypes.NONE) {
            Destroy(this);
        }else if (machineType == MachineTypes.TIME_BASED) {
            // A zero delay makes the first flip happen at once, so a timed platform starts out
            // running opposite to toward.
            InvokeRepeating("SwitchDirection", 0.0f, routineTime);
        }
    }

    public virtual void SwitchDirection() {
        toward *= -1;
        surfaceEffector2D.speed = toward * speed;
        if (toward == 1) {//change anim direction
            anim.transform.localScale = Vector3.one;
        }else {
            anim.transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
        }
    }

    public override void ActiveTrigger() {
        ++currentTriggerSwitch;
        if (currentTriggerSwitch >= switchNumber) {
            // SWITCH_BASE flips only while still at its original direction, so extra triggers past
            // switchNumber don't flip it back; SWITCH_TURNBASED flips on every trigger once the
            // count is reached.
            if (machineType == MachineTypes.SWITCH_BASE && toward == originToward) {
                SwitchDirection();
            }else if (machineType == MachineTypes.SWITCH_TURNBASED) {
                SwitchDirection();
            }
        }
    }

    public override void DeactiveTrigger() {
        --currentTriggerSwitch;
        // Undoes the SWITCH_BASE flip once the count falls below switchNumber.
        if (currentTriggerSwitch < switchNumber && toward != originToward && machineType == MachineTypes.SWITCH_BASE) {
            SwitchDirection();
        }
    }

    void OnCollisionEnter2D(Collision2D coll) {
        GameObject temp = coll.gameObject;
        if (temp.layer == LayerMask.NameToLayer("Building") || temp.layer == LayerMask.NameToLayer("Trap")) {
            // GetComponentInChildren checks the collided object itself before its children.
            ISpeedPlatform script = temp.GetComponentInChildren<ISpeedPlatform>();
            if (script != null) {
                script.EnterSpeedPlatform();
            }
        }
    }

    void OnCollisionExit2D(Collision2D coll) {
        GameObject temp = coll.gameObject;
        if (temp.layer == LayerMask.NameToLayer("Building") || temp.layer == LayerMask.NameToLayer("Trap")) {
            ISpeedPlatform script = temp.GetComponentInChildren<ISpeedPlatform>();
            if (script != null) {
                script.ExitSpeedPlatform();
            }
        }
    }
}
