/*
 * Switches a wind field and its looping wind sound on and off, following the machine type chosen
 * in the inspector. The type can be always on, a repeating timed cycle, or driven by switch
 * presses counted through the base class's currentTriggerSwitch and switchNumber. Start aims the
 * field from the object's z rotation and then picks the mode. MachineOn and MachineOff both set
 * the field, the isCurrentMachineOn flag and one FMOD event instance. That instance is created on
 * the first switch-on, reused after that, and released in OnDestroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FMOD.Studio;

public class ActiveWindMachine : ActiveObject
{
    public WindField windfield;
    public MachineTypes machineType;
    public float startTime;
    public float waitTime;
    public float activeTime;
    bool isCurrentMachineOn;
    public float windForce = 10;
    public bool isStartwithMachineOn = true;

    [FMODUnity.EventRef]
    public string sfx_wind = "event:/prop/wind_loop";
    protected EventInstance windSound;

    // Use this for initialization
    void Start()
    {
        // Rounding absorbs float drift such as 89.9998. The +90 offset is added before the lookup,
        // so a z rotation of 0 is looked up as 90.
        int zRot = Mathf.RoundToInt(transform.rotation.eulerAngles.z) + 90;
        Directions dir = DirectionUtil.GetDirection(zRot);
        // NONE means the angle matched no direction, so the field keeps the direction and force it
        // was serialized with.
        if (dir != Directions.NONE)
        {
            Vector2 windVect = windForce * DirectionUtil.GetUnitVector(dir);
            windfield.ResetWindField(dir, windVect);
        }
        else
        {
            Debug.LogWarning(name + ": rotation is not a multiple of 90");
        }
        // The field starts off here so that each mode below decides its own starting state.
        windfield.SetActive(false);
        if (machineType == MachineTypes.ALWAYS)
        {
            MachineOn();
            // Removing only this component leaves the field and sound running with no further
            // control. OnDestroy then runs and hands the sound instance to MusicManager.
            Destroy(this); // Set once and never change
        }
        else if (machineType == MachineTypes.TIME_BASED)
        {
            StartCoroutine(TimeBasedCoroutine());
        }
        else
        {
            // The switch-driven types start in the state given by isStartwithMachineOn.
            if (isStartwithMachineOn)
            {
                MachineOn();
            }
            else
            {
                MachineOff();
            }
        }
    }

    void OnDestroy()
    {
        MusicManager manager = MusicManager.S;
        if (manager != null && windSound != null)
        {
            manager.ReleaseEventInstance(windSound);
            windSound = null;
        }
    }

	/// <summary>
	/// Runs an optional off period of startTime, then alternates activeTime on and waitTime off.
	/// The enabled flag is checked only at the top of each cycle.
	/// </summary>
	private IEnumerator TimeBasedCoroutine()
    {
        if(startTime > 0)
        {
            MachineOff();
            yield return new WaitForSeconds(startTime);
        }
        while (enabled)
        {
            MachineOn();
            yield return new WaitForSeconds(activeTime);
            MachineOff();
            yield return new WaitForSeconds(waitTime);
        }
    }

	public void MachineOn()
    {
        isCurrentMachineOn = true;
        windfield.SetActive(true);
        // The instance is created once and kept, so repeated toggles restart the same sound
        // instead of stacking new ones.
        if (windSound == null)
        {
            windSound = MusicManager.S.GetEventInstance(sfx_wind);
        }
        // The position is refreshed on every start because the machine may have moved since the
        // last one.
        MusicManager.S.SetEventPosition(windSound, transform.position);
        windSound.start();
    }
	public void MachineOff()
    {
        isCurrentMachineOn = false;
        windfield.SetActive(false);
        if(windSound != null)
        {
            windSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }

    /// <summary>
    /// The count is clamped at switchNumber once reached. SWITCH_BASE moves to the opposite of the
    /// starting state, and SWITCH_TURNBASED flips the current state on every press at or above the
    /// threshold. The field is enabled before the branch, and SWITCH_ONETIME keeps it that way
    /// before removing this component.
    /// </summary>
    public override void ActiveTrigger()
    {
        currentTriggerSwitch++;
        if (currentTriggerSwitch >= switchNumber)
        {
            currentTriggerSwitch = switchNumber;
            windfield.SetActive(true);
            if (machineType == MachineTypes.SWITCH_BASE) //Default
            {
                if (isStartwithMachineOn)
                {
                    MachineOff();
                }
                else
                {
                    MachineOn();
                }
            }
            else if (machineType == MachineTypes.SWITCH_TURNBASED) //Reverse
            {
                if (!isCurrentMachineOn)
                {
                    MachineOn();
                }
                else
                {
                    MachineOff();
                }
            }
            else if (machineType == MachineTypes.SWITCH_ONETIME) //Once per Game
            {
                Destroy(this);
            }
        }
    }
    /// <summary>
    /// The count never drops below 0. SWITCH_TURNBASED ignores releases. Other types return to
    /// their starting state once the count falls below switchNumber.
    /// </summary>
    public override void DeactiveTrigger()
    {
        currentTriggerSwitch--;
        if(currentTriggerSwitch < 0)
        {
            currentTriggerSwitch = 0;
        }
        if (machineType == MachineTypes.SWITCH_TURNBASED) //Reverse
        {
            return;
        }
        else if(currentTriggerSwitch < switchNumber)
        {
            if (isStartwithMachineOn && !isCurrentMachineOn)
            {
                MachineOn();
            }
            else if(!isStartwithMachineOn && isCurrentMachineOn)
            {
                MachineOff();
            }
        }
    }
}
