/*
 * Spawns the waterSplash prefab at the object's x position and the water surface height whenever
 * an object on a splashLayer layer enters or leaves this trigger.
 */
using UnityEngine;
using System.Collections.Generic;

public class WaterController : MonoBehaviour
{
    private List<GameObject> inWaterList = new List<GameObject>();
    public LayerMask splashLayer;
    public GameObject waterSplash;
    public LayerMask surfaceSplashLayer;
    public GameObject waterSurfaceSplash;
    public float waterSurfaceYOffset = 1;
    protected float surfaceY;

    void Start()
    {
        // Computed once, so moving the water later does not move the splash height. For example, y
        // 2 with offset 1 gives 3.
        surfaceY = transform.position.y + waterSurfaceYOffset;
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        GameObject enterWaterGameObject = collider.gameObject;
        

        // Shift binds tighter than &, so this tests the layer's bit in the mask, for example layer
        // 8 against value 256. The list stops a second collider of the same object from splashing
        // again.
        if ((!inWaterList.Contains(enterWaterGameObject)) &&
            (1<<enterWaterGameObject.layer & splashLayer) != 0)
        {
                inWaterList.Add(enterWaterGameObject);
                Instantiate(waterSplash, new Vector3(enterWaterGameObject.transform.position.x, surfaceY, 0), Quaternion.identity);
        }
    }

    void OnTriggerExit2D(Collider2D collider)
    {
        GameObject exitWaterGameObject = collider.gameObject;
        if ((1 << exitWaterGameObject.layer & splashLayer) != 0)
        {
            inWaterList.Remove(exitWaterGameObject);
            Instantiate(waterSplash, new Vector3(exitWaterGameObject.transform.position.x, surfaceY, 0), Quaternion.identity);
        }
    }
}
