/*
 * Added at runtime to an object resting on a building scale. It forwards objects that land on its
 * own top to the bound switch's count and attaches itself to them too, so a whole stack is
 * counted. Initial must run before any collision, because the callbacks use the bindSwitch,
 * buildingCollider and interactiveLayer that it sets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScaleSwitchforBuildingChilld : MonoBehaviour
{
    public ScaleSwitchforBuilding bindSwitch;
    public LayerMask interactiveLayer;

    protected BoxCollider2D buildingCollider;

    /// <summary>
    /// Holds only the objects this helper has counted. Exit reports just these, so each helper's
    /// enter and exit calls on the switch stay paired.
    /// </summary>
    protected List<GameObject> interactiveObjects = new List<GameObject>();


    public void Initial(ScaleSwitchforBuilding targetSwitch, LayerMask targetLayerMask)
    {
        bindSwitch = targetSwitch;
        buildingCollider = GetComponent<BoxCollider2D>();
        interactiveLayer = targetLayerMask;
    }

    protected virtual void OnCollisionEnter2D(Collision2D collision)
    {
        GameObject go = collision.gameObject;
        // Any contact point below the top of this object's box ignores the collision.
        foreach (ContactPoint2D contact in collision.contacts)
        {
            //Checks if the collidor is actually touching on top.
            if (contact.point.y < buildingCollider.bounds.max.y)
            {

                return;
            }
        }

        if ((1 << go.layer & interactiveLayer.value) != 0 && go.GetComponent<Rigidbody2D>() != null && !interactiveObjects.Contains(go))
        {
            interactiveObjects.Add(go);


            // The new helper binds to the same switch, so objects at any depth of the stack report
            // to one scale.
            if (go.GetComponent<ScaleSwitchforBuildingChilld>() == null)
            {
                go.AddComponent<ScaleSwitchforBuildingChilld>().Initial(bindSwitch, interactiveLayer);
            }

            bindSwitch.ChildCollisionEnter();
        }
    }

    protected virtual void OnCollisionExit2D(Collision2D collision)
    {
        GameObject go = collision.gameObject;
        // Exit checks the layer and the Rigidbody2D again, as well as membership.
        if ((1 << go.layer & interactiveLayer.value) != 0 && go.GetComponent<Rigidbody2D>() != null && interactiveObjects.Contains(go))
        {
            interactiveObjects.Remove(go);

            bindSwitch.ChildCollisionExit();
        }
    }
}
