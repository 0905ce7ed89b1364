/*
 * Decides whether a colliding damage source triggers an interaction. The source's layer must be in
 * interactiveLayer, and then it must match the vulnerable element or the weapon mask if either is
 * set. DoInteractive, which subclasses override, records that the interaction is complete.
 */
using UnityEngine;

public class Interactive : MonoBehaviour, IInteractive
{
    public LayerMask interactiveLayer;
    public WeaponTypes vulnerableWeapon;
    public DamageElements vulnerableElement;

    public bool isInteractionComplete
    {
        get { return isBeenInteractive; }
    }
    
    protected bool isBeenInteractive;

    public virtual void GotTriggerin(DestructibleDamage collisionDestruct)
    {
        bool requiresWeapon = false;
        bool matchedWeapon = false;

        // Sources on other layers are ignored before any element or weapon test.
        if (!Layers.IsMatch(collisionDestruct.gameObject.layer, interactiveLayer))
        {
            return;
        }

        if (vulnerableElement != DamageElements.NONE)
        {
            requiresWeapon = true;
            if (collisionDestruct.MatchesDamageElement(vulnerableElement))
                matchedWeapon = true;
        }

        // The element is tried first; the weapon mask is checked only if it did not match. ALL
        // accepts any weapon.
        if (!matchedWeapon && vulnerableWeapon != 0)
        {
            requiresWeapon = true;
            // The mask is tested with a bitwise AND, so any shared weapon flag counts as a match.
            if (vulnerableWeapon == WeaponTypes.ALL || (vulnerableWeapon & collisionDestruct.weaponType) != 0)
                matchedWeapon = true;
        }

        // With the element NONE and the weapon mask 0, requiresWeapon stays false, so any source
        // on the layer triggers.
        if (!requiresWeapon || matchedWeapon)
        {
            DoInteractive();
        }
    }

    protected virtual void DoInteractive()
    {
        isBeenInteractive = true;
    }
}
