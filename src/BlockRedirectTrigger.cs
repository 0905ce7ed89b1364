/*
 * Turns a redirector with the hammer and re-fires bouncing player projectiles at its current
 * angle. A hammer hit from the side rotates rotatePart by adjustAngle. A bouncing projectile is
 * cloned at the block and sent off at currentAngle, and the original is destroyed. Each action has
 * its own cooldown, cleared by an Invoke.
 */
using UnityEngine;

public class BlockRedirectTrigger : MonoBehaviour {

	public Transform rotatePart;
	public float resetBounceTime = 2.0f;
	private bool isAbleBounce = true;
	public float resetRotateTime = 0.5f;
	private bool isAbleRotate = true;
	/// <summary>
	/// Firing angle in degrees, kept in step with every rotation applied to rotatePart.
	/// </summary>
	public float currentAngle = 90;
	public float adjustAngle = 30;
	
	void OnTriggerEnter2D(Collider2D other)
	{
		GameObject otherObject = other.gameObject;
		
		if (otherObject.layer == Layers.PlayerWeapon)
		{
			Vector3 thisPosition = transform.position;

			DestructibleWeapon hammerEvent = Destructible.TryGetDestructible(otherObject) as DestructibleWeapon;
			if (hammerEvent != null && hammerEvent.weaponType == WeaponTypes.HAMMER && isAbleRotate)
			{
				isAbleRotate = false;
				Invoke("ResetRotate", resetRotateTime);

				int adjustDirection = 0;
				// Only hits that are mostly horizontal rotate the part; for example a hammer to
				// the left (this.x - other.x > 0) gives -1, so 90 becomes 60. A mostly vertical
				// hit still uses up the cooldown.
				if (Mathf.Abs(thisPosition.x - otherObject.transform.position.x) > Mathf.Abs(thisPosition.y - otherObject.transform.position.y))
				{
					if (thisPosition.x - otherObject.transform.position.x>0)
					{
						adjustDirection = -1;
					}
					else
					{
						adjustDirection = 1;
					}
					currentAngle += adjustDirection * adjustAngle;
					rotatePart.Rotate(new Vector3(0, 0, adjustDirection*adjustAngle));
				}
				// Hammer hits return here and never reach the projectile bounce below.
				return;
			}
			
			Projectile otherProjectile = otherObject.GetComponent<Projectile>();
			
			if (otherProjectile != null && otherProjectile.isAbleToBounce)
			{
				if (isAbleBounce)
				{
					isAbleBounce = false;
					Invoke("ResetBounce", resetBounceTime);
					// The clone starts at the redirector's center and keeps the original's speed
					// and exist time.
					GameObject otherNew = Instantiate(otherObject, thisPosition, Quaternion.identity) as GameObject;
					Projectile projectile = otherNew.GetComponent<Projectile>();
                    projectile.BulletFadeIn(0.1f);
					projectile.SetBullet(Directions.RIGHT, currentAngle, otherProjectile.speed);
					projectile.SetExistTime(otherProjectile.existTime);
					otherProjectile.DestroyProjectile();
				}
			}
		}
	}
	
	void ResetBounce()
	{
		isAbleBounce = true;
	}

	void ResetRotate()
	{
		isAbleRotate = true;
	}
}
