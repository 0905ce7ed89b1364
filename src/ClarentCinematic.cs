/*
 * When enabled, makes every listed turret fire at the set angle, then plays the activation sound
 * through the music manager's PlayShot.
 */
using FMODUnity;
using UnityEngine;

public class ClarentCinematic : MonoBehaviour
{
    public TurretControl[] turretControls;
    public float turretFireAngle = -15;
    [EventRef]
    public string sfxActivate = "event:/enemy/aegis/ch1_aggro";

    void OnEnable()
    {
        for (int i = 0, n = turretControls.Length; i < n; ++i)
        {
            turretControls[i].CinematicFire(turretFireAngle);
        }
        MusicManager.S.PlayShot(sfxActivate);
    }
}
