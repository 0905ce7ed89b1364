/*
 * Float drone that plants a mist object and pauses its movement while doing so. With
 * isAutoGenerateMist it plants after every mistCDTime seconds of unstopped time through
 * PrepareGas. Otherwise GetHit plants when it is hit, subject to a cooldown. GenerateMist runs one
 * planting at a time, guarded by generateCoroutine, and drives the walk animation, the mist loop
 * sound and the plant sound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public class EnemyFloatGasDrone : EnemyFloat
{
    protected const string kAnimParam_Walk = "Walk";

    public GameObject noBuildMist;
    protected MistwithLifeTime latestMist;

    [EventRef]
    public string sfxPlant = "event:/enemy/plant_drone/plant";
    
    [EventRef]
    public string sfxMistLoop = "event:/prop/mist_loop";
    
    public bool isAutoGenerateMist;
    protected float timeCounter;
    public float mistCDTime = 2f;
    public float generateMistTime = 1f;
    protected bool canGenerateMist = true;
    protected Coroutine generateCoroutine;
    protected FMOD.Studio.EventInstance _mistLoop;

    protected override void Start() {
        base.Start();
        anim.SetBool(kAnimParam_Walk, true);
        if (isAutoGenerateMist)
        {
            StartCoroutine(PrepareGas());
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (musicManager != null && _mistLoop != null)
        {
            musicManager.ReleaseEventInstance(_mistLoop);
            _mistLoop = null;
        }
    }

    IEnumerator PrepareGas() {
        // The loop ends once the component is disabled, and only Start begins it.
        while(enabled) {
            if (!isStopMovement) {
                timeCounter += Time.deltaTime;
                if (timeCounter >= mistCDTime) {
                    // Example: with mistCDTime 2, a planting starts after two seconds of unstopped
                    // movement. The count restarts even when a planting is already running.
                    timeCounter = 0;

                    if (generateCoroutine == null)
                    {
                        generateCoroutine = StartCoroutine(GenerateMist(generateMistTime));
                    }
                }
            }
            yield return null;
        }
    }

    public override void GetHit(DestructibleDamage collisionDestruct)
    {
        if (!canGenerateMist || isAutoGenerateMist) {
            return;
        }
        
        canGenerateMist = false;
        if(IsInvoking("CDMist")) {
            CancelInvoke("CDMist");
        }
        // Cancelling first keeps only one CDMist pending. With the defaults the cooldown is 2 + 1
        // = 3 seconds.
        Invoke("CDMist", mistCDTime + generateMistTime);
        
        // A hit within 1 unit of the latest mist refreshes that mist instead of spawning another.
        if(latestMist != null && Vector3.Distance(latestMist.transform.position, transform.position) <= 1) {
            latestMist.ResetMistTime();
            return;
        }

        if (generateCoroutine == null)
        {
            generateCoroutine = StartCoroutine(GenerateMist(generateMistTime));
        }
    }

    IEnumerator GenerateMist(float duration) {
        StopMovement();
        anim.SetBool(kAnimParam_Walk, false);
        
        GameObject mistGO = Instantiate(noBuildMist, transform.position, Quaternion.identity);
        latestMist = mistGO.GetComponent<MistwithLifeTime>();

        // The loop instance is created once and reused by later plantings.
        if (!string.IsNullOrEmpty(sfxMistLoop) && _mistLoop == null)
        {
            _mistLoop = MusicManager.S.GetEventInstance(sfxMistLoop);
        }

        if (_mistLoop != null)
        {
            MusicManager.S.SetEventPosition(_mistLoop, transform.position);
            _mistLoop.start();
        }

        MusicManager.S.PlayShot(sfxPlant, transform.position);
        
        yield return new WaitForSeconds(duration);

        ResumeMovement();
        anim.SetBool(kAnimParam_Walk, true);
        
        if (_mistLoop != null)
        {
            _mistLoop.stop(STOP_MODE.ALLOWFADEOUT);
        }

        // Clearing the handle lets the next planting start.
        generateCoroutine = null;
    }

    protected void CDMist() {
        canGenerateMist = true;
    }
}
