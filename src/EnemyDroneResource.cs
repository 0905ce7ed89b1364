/*
 * Ground drone that shows one randomly chosen carried resource; the array needs at least one
 * entry.
 */
using UnityEngine;

public class EnemyDroneResource : EnemyGround
{
    public GameObject[] carriedResource;

    #region MonoBehaviour
    protected override void Start()
    {
        base.Start();
        int chosenResource = Random.Range(0, carriedResource.Length);
        carriedResource[chosenResource].SetActive(true);
    }
    #endregion
}
