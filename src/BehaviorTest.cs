/*
 * Drives a ground enemy with a behavior tree. Each frame, Update copies the attacking, stopped and
 * has-target flags into the tree's input data and runs the base update. It then ticks the tree
 * only if the root evaluates true. The tree's Attack and Walk leaves call back into BehaviorAttack
 * and Walk, and backToNormal clears the flags fireRate seconds after a shot.
 */
using UnityEngine;
using System.Collections.Generic;

public class BehaviorTest : EnemyGround,IViewField 
{
	[HideInInspector]
	public BehaviorTest_BevTree.InputData m_bevInputData;
	[HideInInspector]
	public BehaviorTest_BevTree.OutputData m_bevOutputData;
	
	private BehaviorNode m_BevTreeRoot;
  public float bulletSpeed;
  public float bulletExistTime;
  
  public float fireRate = 1f;
  protected GameObject bullet;
  public GameObject ammoPrefab;
	
	//Unity Func
	protected override void Start()
	{
		base.Start();
		
		m_bevInputData = new BehaviorTest_BevTree.InputData(this);
		m_bevOutputData = new BehaviorTest_BevTree.OutputData(this);
		
		// The tree is built once. Update reads m_bevInputData and m_BevTreeRoot, and both are set
		// only here.
		m_BevTreeRoot = BehaviorTest_BevTree.createTree();
	}

	protected override void Update()
	{
		m_bevInputData.m_isAttacking = this.isAttacking;
		m_bevInputData.m_isStopMovement = this.isStopMovement;

		m_bevInputData.m_hasTarget = this.CheckTarget();
		
		base.Update();
		
		if(m_BevTreeRoot.Evaluate(m_bevInputData))
		{
			m_BevTreeRoot.Tick(m_bevInputData,m_bevOutputData);
		}
	}
	
	public void BehaviorAttack()
	{
		isAttacking = true;
		isStopMovement = true;
		bullet = GameObject.Instantiate(ammoPrefab,transform.position,Quaternion.identity)as GameObject;
    float bulletVelocity = bulletSpeed;
		// The horizontal speed takes its sign from the integer cast of direction. The upward
		// launch speed is a fixed 15.
		bullet.GetComponent<Rigidbody2D>().velocity = new Vector2((int)direction * bulletVelocity, 15f);
    bullet.GetComponent<DestructibleWeapon>().WaitAndDestroy(bulletExistTime);//weapon
    // isAttacking stays true until backToNormal runs, and the tree's CanAttack check fails while
    // it is true. So at most one shot is fired per fireRate seconds.
    Invoke("backToNormal", fireRate);

  }
	
	public void Walk()
	{
		isStopMovement = false;
	}
  protected void backToNormal()
  {
    isAttacking = false;
    isStopMovement = false;
  }

  public void SeeTargetIn(int viewFieldNum, GameObject target)
	{
    // The check keeps a target from being listed twice, so the single removal in SeeTargetOut is
    // enough to drop it.
    if (!targets.Contains(target))
    {
      targets.Add(target);
    }
  }

  public void SeeTargetOut(int viewFieldNum, GameObject target)
  {
    targets.Remove(target);
  }

  public bool CheckTarget()
	{
    if (targets.Count > 0)
    {
      return true;
    }
    return false;
  }
}
