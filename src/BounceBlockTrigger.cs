/*
 * Splits a bouncing player projectile into copies along the axis directions. The side the
 * projectile came from is found from the larger axis offset. A copy is fired every way except back
 * toward that side, so three copies in all. The original is then destroyed, and further bounces
 * are blocked for resetTime seconds.
 */
using UnityEngine;

public class BounceBlockTrigger : MonoBehaviour {

	public float resetTime = 2.0f;
	/// <summary>
	/// Cooldown flag, cleared by ResetVariable through Invoke after resetTime.
	/// </summary>
	private bool isAbleBounce = true;
	
	// Use this for initialization
	void Start () {
	}

	void OnTriggerEnter2D(Collider2D other)
	{
		if (!isAbleBounce)
		{
			return;
		}
		
		GameObject otherObject = other.gameObject;
		
		if (otherObject.layer == LayerMask.NameToLayer("PlayerWeapon"))
		{
			Projectile otherProjectile = otherObject.GetComponent<Projectile>();
			
			if (otherProjectile != null && otherProjectile.isAbleToBounce)
			{
				isAbleBounce = false;
				Invoke("ResetVariable", resetTime);
				
				Directions projectileDirection;
				
				// The larger offset picks the axis, and ties go to the vertical branch; for
				// example a block at (0,0) and a projectile at (-1, 0.2) give LEFT, so copies go
				// right, up and down.
				if (Mathf.Abs(transform.position.x - otherObject.transform.position.x) > Mathf.Abs(transform.position.y - otherObject.transform.position.y))
				{
					if (transform.position.x - otherObject.transform.position.x>0)
					{
						projectileDirection = Directions.LEFT;
					}
					else
					{
						projectileDirection = Directions.RIGHT;
					}
				}
				else
				{
					
					if (transform.position.y - otherObject.transform.position.y>0)
					{
						projectileDirection = Directions.DOWN;
					}
					else
					{
						projectileDirection = Directions.UP;
					}
				}
				
				
				if (projectileDirection != Directions.RIGHT)
				{
					GameObject otherRight = Instantiate(otherObject, transform.position, Quaternion.identity) as GameObject;
					Projectile projectileRight = otherRight.GetComponent<Projectile>();
					projectileRight.BulletFadeIn(0.1f);
					projectileRight.SetBullet(Directions.RIGHT, 0, otherProjectile.speed);
					projectileRight.SetExistTime(otherProjectile.existTime);
				}
				
				if (projectileDirection != Directions.LEFT)
				{
					GameObject otherLeft = Instantiate(otherObject, transform.position, Quaternion.identity) as GameObject;
					Projectile projectileLeft = otherLeft.GetComponent<Projectile>();
					projectileLeft.BulletFadeIn(0.1f);
					projectileLeft.SetBullet(Directions.LEFT, 0, otherProjectile.speed);
					projectileLeft.SetExistTime(otherProjectile.existTime);
				}
				
				if (projectileDirection != Directions.UP)
				{
					GameObject otherUp = Instantiate(otherObject, transform.position, Quaternion.identity) as GameObject;
					Projectile projectileUp = otherUp.GetComponent<Projectile>();
					projectileUp.BulletFadeIn(0.1f);
					// Up and down copies use RIGHT with an angle of 90 or -90 instead of their own
					// direction values.
					projectileUp.SetBullet(Directions.RIGHT, 90, otherProjectile.speed);
					projectileUp.SetExistTime(otherProjectile.existTime);
				}
				
				if (projectileDirection != Directions.DOWN)
				{
					GameObject otherDown = Instantiate(otherObject, transform.position, Quaternion.identity) as GameObject;
					Projectile projectileDown = otherDown.GetComponent<Projectile>();
					projectileDown.BulletFadeIn(0.1f);
					projectileDown.SetBullet(Directions.RIGHT, -90, otherProjectile.speed);
					projectileDown.SetExistTime(otherProjectile.existTime);
				}
				
				// The original is removed only after the copies exist, because each copy is
				// instantiated from it.
				otherProjectile.DestroyProjectile();
				
			}
		}
	}
	
	void ResetVariable()
	{
		isAbleBounce = true;
	}
}
