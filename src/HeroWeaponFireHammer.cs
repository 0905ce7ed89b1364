/*
 * Swings a short-lived charged hit and, when grounded, raises a row of fire pillars whose count
 * grows with charge.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HeroWeaponFireHammer : HeroWeapon
{
    public GameObject firePillar;
    public int maxPillars = 5;
    public float pillarExistTime = 2.0f;

    public override void Fire(float curCharge, bool sweetSpot)
    {
        controlHero.ExecuteAction();
        // The charged sound needs charge above fullChargeTime, not just equal to it.
        string sfx = curCharge > fullChargeTime ? sfx_chargefire : sfx_fire;
        MusicManager.S.PlayShot(sfx, transform.position);
        GameObject bullet = InstantiateAmmoPrefab();

        DestructibleWeapon curBullet = bullet.GetComponentInChildren<DestructibleWeapon>();
        curBullet.SetChargeRate(curCharge / fullChargeTime, sweetSpot);

        Destroy(bullet, normalFireRate);
        // For example, half charge with maxPillars 5 gives floor(2.5) = 2 pillars, and less than a
        // fifth of full charge gives none.
        int number = Mathf.FloorToInt(curCharge / fullChargeTime * maxPillars);
        
        if(controlHero.grounded)
        {
            // Captured now, so the pillars line up from where the swing started even if the hero
            // moves.
            Vector3 pos = transform.position;
            StartCoroutine(SpawnFirePillar(1, number, (int)controlHero.direction, pos));
        }
    }

    private IEnumerator SpawnFirePillar(int offset, int num, int dir, Vector3 loc)
    {
        yield return new WaitForSeconds(0.3f);

        for(int t=0; t<num; ++t)
        {
            yield return new WaitForSeconds(0.1f);
            GameObject pillar = Instantiate(firePillar);
            // After a 0.3s lead-in, pillars rise 0.1s apart at 1, 2, 3… units ahead in the facing
            // direction.
            pillar.transform.position = loc + new Vector3(dir * offset, 0.0f, 0.0f);
            Destroy(pillar, pillarExistTime);
            ++offset;
        }
    }
}
