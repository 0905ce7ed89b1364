/*
 * A switch pressed by a KoboKey. A key on the interactive layer that is not currently picked up is
 * seated in the keyhole and presses the switch. If no mask is set, the player layer is used. When
 * reactiveTime is positive, the switch tries to release itself after that delay; it also releases
 * when the last tracked key leaves.
 */
using UnityEngine;

public class WeightActiveKoboSwitch : SinkSwitch
{
    public float reactiveTime;

    protected override void Start()
    {
        base.Start();
        // A mask of zero means no layer was chosen, so the player layer becomes the default.
        if ((int)interactiveLayer == 0)
        {
            interactiveLayer = 1 << Layers.Player;
        }
    }

    protected override void ActivateSwitch()
    {
        base.ActivateSwitch();
        if (reactiveTime > 0)
        {
            Invoke("Reactivate", reactiveTime);
        }
    }

    protected void OnTriggerEnter2D(Collider2D collider)
    {
        if (!isBeenTriggered)
        {
            GameObject obj = collider.gameObject;
            // Shifts the object's layer into a bit and tests it against the mask, as
            // Layers.IsMatch does in the base interactive.
            bool isInteractiveLayer = ((1 << obj.layer) & interactiveLayer) != 0;
            if (isInteractiveLayer)
            {
                KoboKey kobo = obj.GetComponent<KoboKey>();
                if (kobo != null)
                {
                    // A key with no kobo reference counts as not picked up.
                    if (kobo.kobo == null || kobo.kobo.isPicked == false)
                    {
                        kobo.EnterKeyHole(this);
                        // The list check keeps a key that re-enters from pressing the switch
                        // twice.
                        if (!interactiveObjects.Contains(obj))
                        {
                            interactiveObjects.Add(obj);
                            ActivateSwitch();
                        }
                    }
                }
            }
        }
    }

    protected virtual void OnTriggerExit2D(Collider2D collider)
    {
        GameObject removeObj = collider.gameObject;
        if (interactiveObjects.Contains(removeObj))
        {
            interactiveObjects.Remove(removeObj);
            // One-time switches stay down after the key leaves; others release only when no
            // tracked object remains.
            if (!isOneTimeSwitch && interactiveObjects.Count == 0 && isBeenTriggered)
                Reactivate();
        }
    }
}
