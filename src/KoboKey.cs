using UnityEngine;

public class KoboKey : MonoBehaviour
{
    /// <summary>
    /// Null means the key lies loose instead of being carried.
    /// </summary>
    public KoboNormal kobo;                 // Kobo thats carying the key
    public bool isKoboStationary;           // Is kobo supposed to be a sentry

    protected bool isInKeyhole;

    public Vector3 switchOffsetPosition = Vector3.zero;
    protected int _tweenID = -1;

    protected void Start()
    {
        if(kobo != null)
        {
            kobo.PickedUpEvent += PickedUp;
            // A stationary kobo is stopped at once so it guards its spot.
            if(isKoboStationary)
            {
                kobo.StopMovement();
            }
        }
    }

    /// <summary>
    /// Seats the key in a switch: it freezes the carrier or turns off the key's physics, turns the
    /// key to match the sink direction, parents it to the switch body and tweens it to
    /// switchOffsetPosition.
    /// </summary>
    public void EnterKeyHole(WeightActiveKoboSwitch targetSwitch)
    {
        isInKeyhole = true;
        if(kobo != null)
        {
            kobo.Land();
            kobo.StopMovement(true, true);
        }
        else
        {
            // A loose key loses physics and every collider so it stays in the switch.
            Rigidbody2D rigidBody = GetComponent<Rigidbody2D>();
            rigidBody.simulated = false;
            Collider2D[] colliders = GetComponentsInChildren<Collider2D>();
            foreach(Collider2D collider in colliders)
            {
                collider.enabled = false;
            }
        }

        // Pivot rotation
        if(targetSwitch.sinkDirection == Directions.RIGHT)
        {
            transform.localEulerAngles = new Vector3(0, 0, 90);
        }
        else if(targetSwitch.sinkDirection == Directions.LEFT)
        {
            transform.localEulerAngles = new Vector3(0, 0, -90);
        }
        
        // World position is kept, so the tween starts from where the key is now.
        transform.SetParent(targetSwitch.switchBody.transform, true);
  
        // The one-second move ignores time scale, so it also runs while the game is slowed or
        // paused.
        LTDescr tween = LeanTween.moveLocal(this.gameObject, switchOffsetPosition, 1.0f).setIgnoreTimeScale(true);
        _tweenID = tween.id;
    }

    protected void PickedUp()
    {
        // A pickup outside a keyhole leaves everything as it is.
        if(!isInKeyhole)
        {
            return;
        }
        isInKeyhole = false;

        // -1 means no tween is running.
        if(_tweenID > -1)
        {
            LeanTween.cancel(_tweenID);
            _tweenID = -1;
        }
    }
}
