/*
 * A scale variant that counts whole stacks. Each qualifying object landing on top gets a
 * ScaleSwitchforBuildingChilld helper bound to this switch, and that helper reports objects
 * landing on it. Unlike the base class, it plays no sound, does not link the Hero, and accepts
 * contacts at or above the top edge rather than within 0.1 of it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A subclass of SinkSwitch that contains Rigidbodies in the "heavy" and/or "interactive" layers in its count
/// </summary>
public class ScaleSwitchforBuilding : ScaleSwitch
{


    protected override void OnCollisionEnter2D(Collision2D collision)
    {
        GameObject go = collision.gameObject;
        // Any contact strictly below the top edge rejects the collision, while contacts higher up
        // pass.
        foreach (ContactPoint2D contact in collision.contacts)
        {
            //Checks if the collidor is actually touching on top.
            if (contact.point.y < buttonCollider.bounds.max.y)
            {
                Debug.Log($"{gameObject.name} Too Low: {contact.point.y}<{buttonCollider.bounds.max.y}");
                return;
            }
        }

        if ((1 << go.layer & interactiveLayer.value) != 0 && go.GetComponent<Rigidbody2D>() != null && !interactiveObjects.Contains(go))
        {
            interactiveObjects.Add(go);

            // An existing helper is reused, so each object carries at most one.
            if (go.GetComponent<ScaleSwitchforBuildingChilld>() == null)
            {
                go.AddComponent<ScaleSwitchforBuildingChilld>().Initial(this, interactiveLayer);
            }
            currentNumber++;
            ScaleInteract();


            if (!isBeenTriggered && currentNumber == requiredNumber)
            {
                ActivateSwitch();
            }
        }
    }


    protected override void OnCollisionExit2D(Collision2D collision)
    {
        GameObject go = collision.gameObject;
        if (interactiveObjects.Contains(go))
        {
            interactiveObjects.Remove(go);

            // Leaving lowers only the direct count; the leaving object's helper stays attached.
            currentNumber--;

            ScaleInteract();
        }
    }
}
