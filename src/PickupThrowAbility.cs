using UnityEngine;

/// <summary>
/// Lets the hero carry one object. PickUpObject parents it to the pickup anchor, makes it kinematic
/// and slows running and jumping. ThrowObject launches it, and PutDownObject, PickupReset or a
/// knockback drop it. Every release clears the hero's trigger object and restores run and jump
/// speeds. When an object is released, the hero's trigger object must be a TriggeredPickableItem,
/// because it is cast and activated.
/// </summary>
public class PickupThrowAbility : BaseHeroAbility {
    GameObject pickedObject;
    bool isPickingObject;

    public override void Activate(Hero hero) {
        base.Activate(hero);
        pickedObject = null;
        _hero.SetTriggerObject(null);
        hero.flipEvent += Flip;
        hero.knockBackEvent += OnKnockBack;
    }

    public override void Deactivate() {
        _hero.flipEvent -= Flip;
        _hero.knockBackEvent -= OnKnockBack;
        base.Deactivate();
    }

    public bool IsCarryingObject() {
        return pickedObject != null;
    }

    void OnKnockBack() {
        if (isPickingObject) {
            PutDownObject();
        }
    }

    void Flip() {
        var triggeredObj = _hero.GetTriggerObject();

        // Turning around while not carrying releases the trigger object.
        if (!isPickingObject) {
            if (triggeredObj != null) {
                triggeredObj.HeroTriggerExit(_hero);
            }
            _hero.SetTriggerObject(null);
        }
    }
    
    public void PickUpObject(GameObject targetObject) {
        _hero.anim.SetTrigger("Pickup");
        isPickingObject = true;
        pickedObject = targetObject;
        pickedObject.transform.parent = _hero.pickupAnchor.transform;
        pickedObject.transform.localPosition = Vector3.zero;
        // Kinematic so physics does not pull the object off the anchor while carried.
        pickedObject.GetComponent<Rigidbody2D>().isKinematic = true;
        // Carrying sets running to 0.3 and jumping to 0.6 of normal; each release path restores
        // both.
        _hero.SetRunSpeedByRate(0.3f);
        _hero.SetJumpSpeedByRate(0.6f);
    }

    public void ThrowObject() {
        isPickingObject = false;
        if (pickedObject != null) {
            pickedObject.transform.parent = null;
            var rigid = pickedObject.GetComponent<Rigidbody2D>();
            rigid.isKinematic = false;
            // Facing left throws at (-20, 10); any other facing throws at (20, 10).
            int dir = _hero.direction == Directions.LEFT ? -1 : 1;
            rigid.velocity = new Vector2(20 * dir, 10.0f);
            ((TriggeredPickableItem)_hero.GetTriggerObject()).Active();
        }
        pickedObject = null;
        _hero.SetTriggerObject(null);
        _hero.ResetRunSpeed();
        _hero.ResetJumpSpeed();
    }

    public void PutDownObject() {
        if (_hero.heroStatus != PlayerStatus.GET_HIT)
            _hero.anim.SetTrigger("Drop");
        ObjectDrop();
    }

    public void PickupReset() {
        _hero.anim.SetTrigger("PickupReset");
        ObjectDrop();
    }

    public void ObjectDrop() {
        isPickingObject = false;
        if (pickedObject != null) {
            // When not hit, the object is snapped to the anchor before unparenting, so it drops
            // from the hands. During GET_HIT it is left where it currently is.
            if (_hero.heroStatus != PlayerStatus.GET_HIT)
                pickedObject.transform.localPosition = Vector3.zero;
            pickedObject.transform.parent = null;

            pickedObject.GetComponent<Rigidbody2D>().isKinematic = false;
            ((TriggeredPickableItem)_hero.GetTriggerObject()).Active();
        }
        pickedObject = null;
        _hero.SetTriggerObject(null);
        _hero.ResetRunSpeed();
        _hero.ResetJumpSpeed();
    }
}
