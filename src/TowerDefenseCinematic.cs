/*
 * Runs a staged cinematic that the enemy level starts for a cue. In Start the component registers
 * itself with the level, hides objectToActivate and picks a camera focus target.
 * CinematicCoroutine first pans the camera to the target, if enabled, and waits for the arrival
 * callback. It then toggles components, plays fx, animation and sound, shakes the camera and swaps
 * objects. After that it holds the camera for whatever is left of cameraFocusDuration and, last,
 * waits for an optional conversation to end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TowerDefenseCinematic : MonoBehaviour
{
	[Tooltip("If cinematicCue is EndOfWave, use this to specify the wave")]
	public int waveIndex = 0;
	[Tooltip("If there are multiple cinematics using the same cue/waveIndex, this value will determine which plays first")]
	public int order = 0;
	public CinematicCue cinematicCue = CinematicCue.EndOfWave;
	public Animator animator = null;
	public string animTriggerName = null;
	[Tooltip("Optional: When set, objectToActivate will be deactivated at start and reactivated during the cinematic. It will also become the default target for fx and camera focus.")]
	public GameObject objectToActivate;
	public GameObject objectToDeactivate;
	public List<Behaviour> componentsToEnable;
	public List<Behaviour> componentsToDisable;
	public GameObject fxPrefab = null;
	[Tooltip("Optional: When set, the fx will be spawned at fxAnchor instead of this transform")]
	public Transform fxAnchor = null;
	[Tooltip("Optional: When set, the camera will pan to focusTransform instead of this transform")]
	public Transform focusTransform = null;
	public bool useCameraFocus = true;
	public float cameraFocusDuration = 2.0f;
	public bool shakeCamera = false;
	public CameraShakeParams shakeParams;
    [FMODUnity.EventRef]
    public string sfxEvent = null;
    [ConversationID]
    public int conversationID = -1;

    /// <summary>
    /// Set by OnReachTarget when the camera reaches the focus point; the coroutine polls it each
    /// frame.
    /// </summary>
    protected bool _reachedTarget = false;

    private void Start()
    {
		// Without a level manager the cinematic is disabled and never registered.
		if (EnemyLevelManager.S == null)
        {
			enabled = false;
			return;
        }

		EnemyLevelManager.S.enemyLevel.RegisterCinematic(this);

		if (objectToActivate != null)
        {
			objectToActivate.SetActive(false);

			// objectToActivate is checked first, so it wins over objectToDeactivate as the default
			// focus.
			if (focusTransform == null)
				focusTransform = objectToActivate.transform;
		}

		if (objectToDeactivate != null)
        {
			if (focusTransform == null)
				focusTransform = objectToDeactivate.transform;
        }


		if (useCameraFocus && focusTransform == null)
        {
			Debug.LogWarning("focusTransform is not set, disabling useCameraFocus");
			useCameraFocus = false;
        }
	}

	public IEnumerator CinematicCoroutine()
    {
		float startTime = 0;
		CameraManager cameraManager = CameraManager.S;
		if (useCameraFocus)
        {
			CameraFocusData targetData = new CameraFocusData();
			// With no focus set, the camera falls back to this object's own transform.
			targetData.focusPoint = focusTransform != null ? focusTransform : transform;
			targetData.focusTime = -1;
			targetData.focusPointCallback = OnReachTarget;

			GameManager gameManager = GameManager.S;
			gameManager.StartCameraCutScene(targetData.focusPoint);
			CameraMain activeCam = cameraManager.CameraFocus(targetData, false);
			// A paused camera pan is moved on, or the arrival callback might never fire.
			if (activeCam.isCameraPanPaused)
				activeCam.MoveToNextFocusPoint();

			while (!_reachedTarget)
				yield return null;

			gameManager.FinishCameraCutScene();
			// The hold timer starts at arrival, so time spent on the effects below counts toward
			// cameraFocusDuration.
			startTime = Time.time;
        }

		foreach (Behaviour comp in componentsToEnable)
			comp.enabled = true;

		foreach (Behaviour comp in componentsToDisable)
			comp.enabled = false;

		if (fxPrefab != null)
        {
			// fx position falls back from fxAnchor to focusTransform to this transform; the sound
			// below uses the same order.
			Transform fxTrans = fxAnchor != null ? fxAnchor : (focusTransform != null ? focusTransform : transform);
			PoolManager.S.TryPlayPooledEffect(fxPrefab, fxTrans.position, -1f);
        }

		if (animator != null)
        {
			animator.enabled = true;
			animator.SetTrigger(animTriggerName);
        }

		if (!string.IsNullOrEmpty(sfxEvent))
        {
			Transform sfxTrans = fxAnchor != null ? fxAnchor : (focusTransform != null ? focusTransform : transform);
			MusicManager.S.PlayShot(sfxEvent, sfxTrans.position, null);
        }

		if (shakeCamera)
        {
			cameraManager.cameraMain.DoShake(shakeParams, -1);
        }

		if (objectToActivate != null)
        {
			objectToActivate.SetActive(true);
        }

		if (objectToDeactivate != null)
        {
			DropPlatformSupport dps = objectToDeactivate.GetComponent<DropPlatformSupport>();
			// A platform with DropPlatformSupport is switched off through its own Deactivate, and
			// the coroutine yields its result; any other object is simply set inactive.
			if (dps != null)
				yield return dps.Deactivate();
			else
				objectToDeactivate.SetActive(false);
        }

		float timeElapsed = Time.time - startTime;
		// For example, with a duration of 2 and 0.5 seconds already used, the wait is 1.5 seconds;
		// startTime is only meaningful when useCameraFocus is set.
		if (useCameraFocus && cameraFocusDuration > 0 && timeElapsed < cameraFocusDuration)
			yield return new WaitForSeconds(cameraFocusDuration - timeElapsed);

		// The default of -1 means no conversation; only positive IDs start one, and the coroutine
		// ends when it finishes.
		if (conversationID > 0)
        {
			DialogController dialogController = DialogController.S;
			dialogController.TryStartConversation(conversationID);
			while (dialogController.IsConversationActive())
				yield return null;
        }
    }

    void OnReachTarget()
    {
		_reachedTarget = true;
    }
}
