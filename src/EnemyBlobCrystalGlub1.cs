/*
 * Glub variant that plays a Poop animation and spawns CrystalGameObject before the base
 * finish-digest steps.
 */
using UnityEngine;

public class EnemyBlobCrystalGlub1 : EnemyBlobGlubGlub1
{
    public GameObject CrystalGameObject;

    protected override void FinishDigest()
    {
        PlayAnimation("Poop");
        PoopCrystal();
        base.FinishDigest();
    }

    void PoopCrystal()
    {
        // With direction cast to 1, the crystal spawns one unit left of and one unit below the
        // enemy.
        Vector3 pos = transform.position - new Vector3((int)direction, 1, 0);
        Instantiate(CrystalGameObject, pos, Quaternion.identity);
    }
}
