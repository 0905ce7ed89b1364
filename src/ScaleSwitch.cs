/*
 * A pressure scale that counts the objects resting on its top and tweens its body toward
 * sinkPosition in proportion to currentNumber divided by requiredNumber. Objects touching it
 * directly come through the collision callbacks. Stacked objects reported by helper components
 * come through ChildCollisionEnter and ChildCollisionExit. The linked objects are triggered only
 * while isBeenTriggered is false and the count equals requiredNumber, and nothing in this class
 * calls DeactiveTrigger when objects leave.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A subclass of SinkSwitch that contains Rigidbodies in the "heavy" and/or "interactive" layers in its count
/// </summary>
public class ScaleSwitch : SinkSwitch
{
    public int requiredNumber;
    protected int currentNumber;

    // LeanTween id of the running interpolation
    private int _tweenID = -1;

    /// <summary>
    /// Fires ActiveTrigger on every linked object and marks the switch as triggered. It leaves the
    /// body's position alone, because ScaleInteract handles that.
    /// </summary>
    protected override void ActivateSwitch()
    {
        isBeenTriggered = true;
        foreach (ActiveObject activeItem in activeItems)
        {
            activeItem.ActiveTrigger();
        }
    }

    protected void ScaleInteract()
    {
        // Cancelling any running tween keeps a single tween in control of the body.
        if (_tweenID > -1)
        {
            LeanTween.cancel(_tweenID);
        }
        // With 1 of 2 objects the target is halfway down. Vector3.Lerp clamps t to 0..1, so a
        // count above requiredNumber stays at sinkPosition.
        Vector3 targetPos = Vector3.Lerp(originalPosition, sinkPosition, (float)currentNumber / (float)requiredNumber);
        LTDescr tween = LeanTween.move(switchBody, targetPos, sinkTweenTime);
        _tweenID = tween.id;
    }

    protected virtual void OnCollisionEnter2D(Collision2D collision)
    {
        GameObject go = collision.gameObject;
        // If any contact point lies more than 0.1 from the top edge, the whole collision is
        // rejected.
        foreach (ContactPoint2D contact in collision.contacts)
        {
            //Checks if the collidor is actually touching on top.
            if (!IsApproximateValue(contact.point.y, buttonCollider.bounds.max.y))
            {
                Debug.Log($"{gameObject.name} Too Low: {contact.point.y}<{buttonCollider.bounds.max.y}");
                return;
            }
        }

        // Shifting 1 by the layer index and ANDing it with the mask tests whether the object's
        // layer is in interactiveLayer. The list check stops the same object from being counted
        // twice.
        if ((1 << go.layer & interactiveLayer.value) != 0 && go.GetComponent<Rigidbody2D>() != null && !interactiveObjects.Contains(go))
        {
            MusicManager.S.PlayShot(sfx_active, this.transform.position);
            interactiveObjects.Add(go);

            currentNumber++;
            ScaleInteract();

            Hero hero = go.GetComponent<Hero>();
            if (hero != null)
            {
                hero.SetSinkSwitch(this);
            }

            // Equality fires only at the exact moment the count reaches the requirement.
            if (!isBeenTriggered && currentNumber == requiredNumber)
            {
                ActivateSwitch();
            }
        }
    }


    protected virtual void OnCollisionExit2D(Collision2D collision)
    {
        GameObject go = collision.gameObject;
        if (interactiveObjects.Contains(go))
        {
            interactiveObjects.Remove(go);

            currentNumber--;

            ScaleInteract();


            Hero hero = go.GetComponent<Hero>();
            if (hero != null)
            {
                hero.ResetSinkSwitch();
            }
        }
    }


    public void ChildCollisionEnter()
    {
        currentNumber++;
        ScaleInteract();
        // Helper reports use the same threshold rule as direct contacts.
        if (!isBeenTriggered && currentNumber == requiredNumber)
        {
            ActivateSwitch();
        }
    }

    public void ChildCollisionExit()
    {
        currentNumber--;
        ScaleInteract();
    }



    /// <summary>
    /// Both directions are accepted: 4.95 and 5.08 both match 5.
    /// </summary>
    public static bool IsApproximateValue(float x, float y)
    {
        return Mathf.Abs(x - y) <= 0.1f;
    }
}
