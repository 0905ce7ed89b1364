/*
 * Opening is either immediate or goes through FocusCameraAndFadeOutDoor, depending on focusCamera
 * and whether a cut scene is running. The coroutine starts a skippable camera focus whose two
 * callbacks clear _isWaitingForCamFocus. It polls that flag each frame, then opens the door. If
 * the focus wasn't skipped, it waits for the fader's duration and returns the camera.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Controller class for door objects with two-part visuals & colliders. When the door's triggered, it disables the door collider and fades
/// the part it's attached to, optionally focusing the camera on the door first.
/// </summary>
public class DoorFaderControl : ActiveObject
{
    public Collider2D doorCollider;
    public FadeIn doorFader;

    protected bool _isWaitingForCamFocus = false;
    protected bool _isCamFocusSkipped = false;

    public bool focusCamera = true;

    public override void ActiveTrigger()
    {
        // During a cut scene the door opens without taking the camera.
        if (focusCamera && GameManager.S.currentGameStatus != GameStatuses.CUT_SCENE)
        {
            StartCoroutine(FocusCameraAndFadeOutDoor());
        }
        else
        {
            SetDoorColliderEnabled(false);
        }
    }

    public override void DeactiveTrigger()
    {
        SetDoorColliderEnabled(true);
    }

    public void SetDoorColliderEnabled(bool isColliderEnabled)
    {
        // Returning early when nothing changes prevents a repeated fade on an unchanged door.
        if (doorCollider.enabled == isColliderEnabled)
        {
            return;
        }

        doorCollider.enabled = isColliderEnabled;

        if (doorFader != null)
        {
            if (isColliderEnabled)
            {
                doorFader.DoFadeIn();
            }
            else
            {
                doorFader.FadeOut();
            }
        }
    }

    protected IEnumerator FocusCameraAndFadeOutDoor()
    {
        _isWaitingForCamFocus = true;
        _isCamFocusSkipped = false;
        StartCoroutine(CameraManager.S.SkippableCameraFocusCoroutine(transform, () => OnCameraReachedTarget(), () => OnCameraFocusSkipped()));

        while (_isWaitingForCamFocus)
        {
            yield return null;
        }

        SetDoorColliderEnabled(false);

        if (_isCamFocusSkipped)
        {
            // When skipped, the door still opens but the camera is not returned here.
            yield break;
        }

        yield return new WaitForSeconds(doorFader.fadeDuration);

        if (!_isCamFocusSkipped)
        {
            CameraManager.S.CameraFocusReturn();
        }
    }

    protected void OnCameraReachedTarget()
    {
        _isWaitingForCamFocus = false;
    }

    protected void OnCameraFocusSkipped()
    {
        _isWaitingForCamFocus = false;
        _isCamFocusSkipped = true;
    }
}
