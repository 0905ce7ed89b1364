/*
 * On enable, shakes cameraMain if it can see this object's position, and shakes cameraDiagonal too
 * when the screen is reported split and it can see the same point.
 */
using UnityEngine;

public class CameraShakeOnEnable : MonoBehaviour
{
    public CameraShakeParams cameraShakeParams;

    void OnEnable()
    {
        Vector3 position = transform.position;
        CameraManager cameraManager = CameraManager.S;
        CameraMain activeCamera = cameraManager.cameraMain;
        if (activeCamera.IsPointVisible(position))
        {
            activeCamera.DoShake(cameraShakeParams, -1);
        }

        CameraMain subCamera = cameraManager.cameraDiagonal;
        if (cameraManager.GetIsScreenSplit() && subCamera.IsPointVisible(position))
        {
            subCamera.DoShake(cameraShakeParams, -1);
        }
    }
}
