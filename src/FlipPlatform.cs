/*
 * Flips a platform 180 degrees every stayTime seconds and plays a safe or danger sound before each
 * flip. When isWithSpike is set, each flip toggles isCurrentSafe; otherwise the flag keeps its
 * configured value.
 */
using UnityEngine;
using System.Collections;

public class FlipPlatform : MonoBehaviour
{

    protected MusicManager musicManager;

    public float rotateSpeed = 0f;
    public float stayTime = 0f;

    protected float currentRotateAngle;
    protected float targetAngle;
    public bool isCurrentSafe;
    public bool isWithSpike;

    public string sfx_rotate = "event:/prop/haz_rotplt_safe";
    public string sfx_danger = "event:/prop/haz_rotplt_spike";

    void Start()
    {
        musicManager = MusicManager.S;
        targetAngle = transform.localRotation.eulerAngles.z;

        InvokeRepeating("RotatePlatform", stayTime, stayTime);
    }

    void RotatePlatform()
    {
        StartCoroutine(Rotate());
    }

    IEnumerator Rotate()
    {
        if (isWithSpike)
        {
            isCurrentSafe = !isCurrentSafe;
        }

        if (isCurrentSafe)
        {
            musicManager.PlayShot(sfx_rotate, transform.position);
        }
        else
        {
            musicManager.PlayShot(sfx_danger, transform.position);
        }


        targetAngle += 180f;

        // Turns rotateSpeed degrees per frame until at least 180 have accumulated; e.g. 7 per
        // frame takes 26 frames and reaches 182, which the snap below corrects.
        while (currentRotateAngle < 180)
        {
            yield return null;
            transform.Rotate(new Vector3(0, 0, rotateSpeed));
            currentRotateAngle += rotateSpeed;
        }

        transform.localRotation = Quaternion.Euler(new Vector3(0, 0, targetAngle));
        currentRotateAngle = 0f;

        // Wrapped after the snap so the stored target stays within one turn instead of growing by
        // 180 on every flip.
        targetAngle = targetAngle % 360;
    }

}
