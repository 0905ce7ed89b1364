/*
 * A flying enemy that carries one bomb and drops it on targets. Attack detaches the carried bomb,
 * enables its collider and physics, and schedules AddBomb after bombRespawnTime. AddBomb spawns a
 * new bomb under bombPosition with its collider off, clears isAttacking and drops again at once if
 * targets remain.
 */
using UnityEngine;

public class EnemyBugSnowfly1 : EnemyFlying , IViewField
{
	public Transform bombPosition;
	public float bombRespawnTime = 2f;
	public GameObject bombPrefab;
	private GameObject currentBomb;

	public AudioClip s_playerDamaged;
	public AudioClip s_baseDamaged;

	protected override void Start ()
	{
		base.Start ();
		// Add a bomb
		AddBomb( );
	}
	protected override void Attack ()
	{
		// Only one bomb drops per respawn, because isAttacking stays set until AddBomb runs.
		if( isAttacking ) return;
		isAttacking = true;
		//	Drop Bomb
		currentBomb.transform.parent = null;
		currentBomb.GetComponent<CircleCollider2D>().enabled = true;
		currentBomb.GetComponent<Rigidbody2D>().isKinematic = false;
		Invoke ( "AddBomb" , bombRespawnTime );
	}

	void AddBomb()
	{
		currentBomb = Instantiate( bombPrefab , bombPosition.position , Quaternion.identity ) as GameObject;
		currentBomb.transform.parent = bombPosition;
		currentBomb.GetComponent<CircleCollider2D>().enabled = false;
		isAttacking = false;
		CheckAttack();
	}

	protected void CheckAttack()
	{
		if( targets.Count != 0 )
		{
			Attack();
		}
	}

	#region IViewField implementation

	public void SeeTargetIn (int viewFieldNum, GameObject target)
	{
		TryAddTarget( target );

		// currentBomb is null until Start's AddBomb runs.
		if( !isAttacking && currentBomb != null )
			Attack();
	}

	public void SeeTargetOut (int viewFieldNum, GameObject target)
	{
		TryRemoveTarget( target );
	}

	#endregion

}
