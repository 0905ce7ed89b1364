/*
 * A platform that vanishes and reappears. PlatformOff records the vanished state and plays the
 * Vanish animation and a sound, while TurnOffPlatform disables the collider and, for TIME_BASED,
 * schedules the return. PlatformOn restores the collider at once. TIME_BASED chains Invoke calls
 * so the platform cycles between activeTime shown and vanishTime gone. The switch types toggle it
 * using the base class counters, and NONE only sets the starting state before removing this
 * component.
 */
using UnityEngine;

public class VanishPlatform : ActiveObject
{
    public Collider2D vanishCollider;
    public MachineTypes machineType;
    public bool isTurnBased;
    bool isCurrentVanish;
    public bool isStartwithVanish;
    public float activeTime = 5;
    public float vanishTime = 3;

    private Animator anim;

    public string sfx_platformAppear = "event:/prop/platform_appear";
    public string sfx_platformDisppear = "event:/prop/platform_disappear";

    // Use this for initialization
    void Start()
    {
        anim = GetComponent<Animator>();

        // Starting vanished plays the vanish animation; the collider itself is disabled when
        // TurnOffPlatform runs, or at once for NONE.
        if (isStartwithVanish)
        {
            PlatformOff();
        }
        else
        {
            // A collider that starts disabled on a platform meant to show is enabled through
            // PlatformOn, which also schedules the first vanish for TIME_BASED.
            if (!vanishCollider.enabled)
            {
                PlatformOn();
            }
            else if (machineType == MachineTypes.TIME_BASED)
            {
                // Invoke calls methods by name, so renaming PlatformOff or PlatformOn breaks these
                // calls without a compile error.
                Invoke("PlatformOff", activeTime);
            }
        }

        if(machineType == MachineTypes.NONE)
        {
            if (isStartwithVanish)
            {
                vanishCollider.enabled = false;
            }
            // Only this component is removed, so the Animator and collider keep whatever state
            // they have reached.
            Destroy(this);
        }
    }

    void PlatformOff()
    {
        isCurrentVanish = true;
        anim.SetTrigger("Vanish");
        MusicManager.S.PlayShot(sfx_platformDisppear, this.transform.position);
    }

    public void TurnOffPlatform()
    {
        vanishCollider.enabled = false;
        if(machineType == MachineTypes.TIME_BASED)
        {
            Invoke("PlatformOn", vanishTime);
        }
    }

    void PlatformOn()
    {
        isCurrentVanish = false;
        anim.SetTrigger("Reset");
        vanishCollider.enabled = true;
        MusicManager.S.PlayShot(sfx_platformAppear, this.transform.position);
        if (machineType == MachineTypes.TIME_BASED)
        {
            Invoke("PlatformOff", activeTime);
        }
    }

    /// <summary>
    /// SWITCH_BASE moves to the opposite of the starting state, and SWITCH_TURNBASED flips the
    /// current state.
    /// </summary>
    public override void ActiveTrigger()
    {
        currentTriggerSwitch++;
        if (currentTriggerSwitch >= switchNumber)
        {
            if(machineType == MachineTypes.SWITCH_BASE) //Default
            {
                if (!isStartwithVanish)
                {
                    PlatformOff();
                }
                else
                {
                    PlatformOn();
                }
            }
            else if (machineType == MachineTypes.SWITCH_TURNBASED) //Reverse
            {
                if (isCurrentVanish)
                {
                    PlatformOn();
                }
                else
                {
                    PlatformOff();
                }
            }
            else if (machineType == MachineTypes.SWITCH_ONETIME) //Once per Game
            {
                // SWITCH_ONETIME toggles once and then removes this component.
                if (isCurrentVanish)
                {
                    PlatformOn();
                }
                else
                {
                    PlatformOff();
                }
                // TurnOffPlatform belongs to this component, so it cannot run after Destroy, and
                // the collider is disabled here instead.
                if (isCurrentVanish)
                {
                    vanishCollider.enabled = false;
                }
                Destroy(this);
            }
        }
    }
    public override void DeactiveTrigger()
    {
        currentTriggerSwitch--;
        if (machineType == MachineTypes.SWITCH_TURNBASED) //Reverse
        {
            return;
        }
        // A release that drops the count from switchNumber to just below it toggles the platform
        // back from its current state.
        if (currentTriggerSwitch == switchNumber - 1)
        {
            // A platform that started present and is now vanished reappears, and any platform that
            // is present vanishes. A platform that started vanished and is still vanished is left
            // as it is.
            if(!isStartwithVanish && isCurrentVanish)
            {
                PlatformOn();
            }
            else if (!isCurrentVanish)
            {
                PlatformOff();
            }


        }
    }


}
