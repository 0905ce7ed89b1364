/*
 * A ground soldier whose movement drives its attack. Stopping starts the attack and an attack
 * sound loop at its position; resuming finishes the attack and fades the loop out.
 */
using UnityEngine;

public class EnemySoldierDrill1 : EnemyGround
{
    [FMODUnity.EventRef]
    public string sfxAttackLoop = "event:/enemy/drill_soldier/attack_loop";

    protected FMOD.Studio.EventInstance _sfxAttackLoop;

    protected void OnDisable()
    {
        // Releasing and nulling the instance on disable makes the next StopMovement create a fresh
        // one.
        if (musicManager != null && _sfxAttackLoop != null)
        {
            musicManager.ReleaseEventInstance(_sfxAttackLoop);
            _sfxAttackLoop = null;
        }
    }

    public override void StopMovement()
    {
        base.StopMovement();
        Attack();

        // The instance is reused across stops and only stopped with a fade when movement resumes.
        if(_sfxAttackLoop == null)
        {
            _sfxAttackLoop = musicManager.GetEventInstance(sfxAttackLoop);
        }
        musicManager.SetEventPosition(_sfxAttackLoop, transform.position);
        _sfxAttackLoop.start();
    }

    public override void ResumeMovement()
    {
        base.ResumeMovement();
        FinishAttack();

        if (_sfxAttackLoop != null)
            _sfxAttackLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }
}
