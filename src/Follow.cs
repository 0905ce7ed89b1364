/*
 * Keeps this object trailing another each frame after updates, mirroring its horizontal flip and
 * holding an offset, and destroys itself once the followed object is gone.
 */
using UnityEngine;

public class Follow : MonoBehaviour
{
    public GameObject followPos;
    public float offsetX;
    public float offsetY;

    const float updateTimePercentage = 0.05f; // Time that position comes from in percents
    public float speed = 1;

    void LateUpdate()
    {
        // Unity's null check also catches a followed object that has been destroyed.
        if (followPos == null)
        {
            Destroy(gameObject);
            return; //dest
        }

        //scale
        Vector3 sourceScale = followPos.transform.lossyScale;
        Vector3 targetScale = transform.localScale;
        targetScale.x = Mathf.Sign(sourceScale.x) * Mathf.Abs(targetScale.x); //Flips when the followed object flips
        transform.localScale = targetScale;

        //pos
        Vector2 position = followPos.transform.position;
        // Offset mirrors with the flip and scales with it: offsetX 0.5 and scale x -2 give -1.
        position.x += offsetX * targetScale.x;
        position.y += offsetY;

        MoveUpdate(transform, position, speed);
    }

    private void MoveUpdate(Transform target, Vector2 targetPosition, float time)
    {
        var tr = target.position;
        Vector3 nextFramePosition = tr;
        // Velocity restarts at zero every call, so smoothing comes only from the smooth time,
        // speed 1 giving 0.05 seconds.
        Vector2 velocity = Vector2.zero;
        time *= updateTimePercentage;

        nextFramePosition.x = Mathf.SmoothDamp(tr.x, targetPosition.x, ref velocity.x, time);
        nextFramePosition.y = Mathf.SmoothDamp(tr.y, targetPosition.y, ref velocity.y, time);
        target.position = nextFramePosition;
    }
}
