using System;
using UnityEngine;

/// <summary>
/// One point of a camera pan: where to go, how long to stay (negative: until cancelled) and
/// what to call on arrival.
/// </summary>
public class CameraFocusData
{
    public Transform focusPoint;
    public float focusTime;
    public Action focusPointCallback;
}
