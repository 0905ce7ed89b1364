/*
 * Holds inspector settings for bubble shooting; the class is marked obsolete and has no behavior.
 */
using UnityEngine;

[System.Obsolete]
public class SnowflyBossController : MonoBehaviour
{
    public GameObject bubble;
    public float bubbleSpeed;
    public float existTime;
    public Transform spawnAnchor;
    public Transform startTransform;
    public Transform endTransform;
    public float bubbleShootTime;
}
