/*
 * Obsolete CameraMain subclass declaring only a parent transform, a projection matrix and an
 * offset field.
 */
using UnityEngine;

[System.Obsolete]
public class CameraSub : CameraMain
{
    private Transform cameraParent;
    private Matrix4x4 m_projectionMatrix;

    public Vector3 splitCamOffset;
}
