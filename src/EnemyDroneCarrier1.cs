/*
 * Ground drone that holds its carried platform at its starting local offset every frame until the
 * platform calls DisArm, and that jumps toward a drop trigger after handing the anchor to the
 * platform.
 */
using UnityEngine;

public class EnemyDroneCarrier1 : EnemyGround, IEquipment
{
    public GameObject carryPlatform;
    private EnemyDronePlatform platformScript;
    private Vector3 platformLocalPosition;

    private bool isCarrying = true;

    public AudioClip s_playerDamaged;
    public AudioClip s_baseDamaged;

    #region MonoBehaviour
    protected override void Start()
    {
        base.Start();

        platformLocalPosition = carryPlatform.transform.localPosition;
        platformScript = carryPlatform.GetComponent<EnemyDronePlatform>();
    }

    protected override void Update()
    {
        base.Update();

        // NOTE: Give platform new position always, for x motion.
        if (isCarrying)
        {
            // Re-applying the cached offset each frame cancels any drift of the platform while the
            // drone moves.
            carryPlatform.transform.localPosition = platformLocalPosition;
        }
    }
    #endregion

    public void JumpToward(DroneCarrierDropTrigger dropTrigger, Transform platformAnchor)
    {
        if (carryPlatform != null)
        {
            platformScript.SetAnchor(dropTrigger, platformAnchor);
        }
        else
        {
            // With the platform already destroyed, the drop trigger is told directly.
            dropTrigger.PlatformDestroy();
        }

        isMovementOverride = true;
        isJump = true;
        // Fixed jump of 11 upward and 11 times (int)direction sideways.
        rigidBody2D.velocity = new Vector2((int)direction * 11, 11);
    }


    #region IEquipment
    public void DisArm(int equipment)
    {
        // The equipment number is ignored; any DisArm call stops the pinning.
        isCarrying = false;
    }
    #endregion
}
