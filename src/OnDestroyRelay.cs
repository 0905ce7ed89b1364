/*
 * Raises DestroyEvent when its GameObject is destroyed so other components can react; it stays
 * silent while GameManager reports shutdown.
 */
using System;
using UnityEngine;

public class OnDestroyRelay : MonoBehaviour
{
    public event System.Action DestroyEvent;

    private void OnDestroy()
    {
        if (!GameManager.isShuttingDown && DestroyEvent != null)
        {
            DestroyEvent();
        }
    }
}
