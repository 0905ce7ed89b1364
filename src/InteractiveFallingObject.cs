/*
 * Drops an object when it is struck. DoInteractive hands the Rigidbody2D over to physics and plays
 * a break sound. ResetPlatform fades it out, moves it to the world origin with no rotation, and
 * makes it kinematic and motionless again.
 */
using UnityEngine;

public class InteractiveFallingObject : DestructibleInteractive
{
    public string sfx_break = "event:/prop/haz_stalac_brk";

    protected override void DoInteractive(DestructibleDamage damage)
    {
        GetComponent<Rigidbody2D>().isKinematic = false;
        isBeenInteractive = true;
        
        MusicManager.S.PlayShot(sfx_break, transform.position);
    }

    public void ResetPlatform()
    {
        transform.eulerAngles = new Vector3(0, 0, 0);
        LeanTween.color(gameObject, Color.clear, 1f);
        transform.position = new Vector2(0, 0);
        GetComponent<Rigidbody2D>().isKinematic = true;
        GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        GetComponent<Rigidbody2D>().angularVelocity = 0f;
    }
}
