/*
 * A spike that loses one HP per damage event, whatever the damage amount. At zero HP it
 * unsubscribes, plays its die effect, fires a ring of projectiles and destroys its root.
 */
using UnityEngine;


public class ExplodableSpike : MonoBehaviour
{
	public Health health;
	public GameObject projectilePrefab;
	public int projectileCount;

    public Destructible destructible;

	// Use this for initialization
	private void Start()
	{
        if (destructible != null)
        {
            destructible.DamageTriggerInEvent += OnDamageTriggerIn;
        }

        health.SetUseHealthBar(true);
	}

	private void OnDamageTriggerIn(DestructibleDamage dd)
	{
		health.AddHP(-1);
		// The exact zero test means, for example, that a spike with 3 HP breaks on its third hit.
		if (health.currHP == 0)
		{
            destructible.DamageTriggerInEvent -= OnDamageTriggerIn;
            destructible.PlayDieEffect(-1f);
			ShootProjectiles();
			StartCoroutine(Destructible.DoDestroy(destructible.rootTransform));
		}
		else
		{
			destructible.PlayHitEffect(-1f);
		}
	}
	
	private void ShootProjectiles()
	{
		Vector3 pos = transform.position;
		// Example: 8 projectiles give 45°, so they fire at 0, 45 and so on up to 315 degrees.
		float rotationIncrement = 360f/projectileCount;
		for (int i = 0; i < projectileCount; ++i)
		{
			GameObject go = Instantiate(projectilePrefab, pos, Quaternion.identity) as GameObject;
			Projectile projectile = go.GetComponent<Projectile>();
			projectile.SetBullet(Directions.RIGHT, i*rotationIncrement, projectile.speed);
			projectile.SetExistTime(projectile.existTime);
		}
	}

}
