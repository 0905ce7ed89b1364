/*
 * Extends the speed platform so that triggers step through a table of speeds instead of reversing
 * direction. Activating moves one level up and deactivating moves one level down, and both wrap
 * around the table. Start repeats the base setup, records the table size and, in timed mode,
 * cycles upward every routineTime seconds.
 */
using UnityEngine;

public class ActiveSpeedPlatformwithLevel : ActiveSpeedPlatform {
    public float[] speedLevel;//every switch speed level
    protected int currentLevel;
    protected int maxLevel;
	
	protected override void Start () {
        surfaceEffector2D = GetComponent<SurfaceEffector2D>();
        // The starting speed comes from speed, not from the table; the first level change switches
        // to a table entry.
        surfaceEffector2D.speed = toward * speed;
        originToward = toward;
        maxLevel = speedLevel.Length;//judge max level
        if (machineType == MachineTypes.NONE) {
            Destroy(this);
        }else if (machineType == MachineTypes.TIME_BASED) {
            InvokeRepeating("IncreaseLevel", 0f, routineTime);
        }
	}
	
    public void IncreaseLevel() {
        // Wraps past the top: with three levels, 0 goes to 1, then 2, then back to 0.
        ++currentLevel;
        if (currentLevel == maxLevel) {
            currentLevel = 0;
        }
        SwitchSpeed();
    }

    public void DecreaseLevel() {
        --currentLevel;
        if (currentLevel < 0) {
            // Wraps below zero to the last level, so 0 becomes 2 with three levels.
            currentLevel = maxLevel - 1;
        }
        SwitchSpeed();
    }

    public void SwitchSpeed() {
        // toward still multiplies the table value, so a level change keeps the current direction.
        surfaceEffector2D.speed = toward * speedLevel[currentLevel];
    }

    public override void ActiveTrigger() {
        ++currentTriggerSwitch;
        IncreaseLevel();
    }

    public override void DeactiveTrigger() {
        --currentTriggerSwitch;
        DecreaseLevel();
    }
}
