/*
 * Builds the behavior tree that BehaviorTest ticks and defines the data passed through it.
 * InputData carries the owner's flags, which are refreshed every frame. The root is a priority
 * selector with two leaves: an Attack leaf, gated on having a target and not already attacking,
 * and a Walk leaf, gated on having no target. The leaves cast the input's owner back to
 * BehaviorTest and call its methods.
 */
using UnityEngine;

public class BehaviorTest_BevTree {
	
	public class InputData{
		public Enemy m_owner;
		
		public bool m_isAttacking;
		public bool m_isStopMovement;
		public bool m_hasTarget;
		
		public InputData(Enemy _owner){
			m_owner = _owner;
			
			m_isAttacking = false;
			m_isStopMovement = false;
			m_hasTarget = false;
		}
	}
	
	public class OutputData{
		public Enemy m_owner;
		
		public bool m_isAttacking;
		public bool m_isStopMovement;
		
		public OutputData(Enemy _owner){
			m_owner = _owner;
			
			m_isAttacking = false;
			m_isStopMovement = false;
		}
	}
	
	//Action
	public class Act_Attack:BevNodeTerminal{
		public Act_Attack(BehaviorNode _o_ParentNode):base(_o_ParentNode){
			
		}
		
		/// <summary>
		/// Both data objects are cast. If either cast fails, nothing is done and the node reports
		/// Executing.
		/// </summary>
		protected override BevRunningStatus _DoExecute<BevNodeInputData,BevNodeOutputData>(BevNodeInputData input, BevNodeOutputData output){
			InputData tBvInputData = input as InputData;
			OutputData tBvOutputData = output as OutputData;
			
			if(tBvInputData != null && tBvOutputData != null){
				// This cast throws if the owner is any Enemy other than BehaviorTest.
				BehaviorTest owner = (BehaviorTest)tBvInputData.m_owner;
				
				owner.BehaviorAttack();
				
				// Each execution fires exactly one shot and reports Finish.
				return BevRunningStatus.k_BRS_Finish;
			}
			
			return BevRunningStatus.k_BRS_Executing;
		}
	}

	public class Act_Walk:BevNodeTerminal{
		public Act_Walk(BehaviorNode _o_ParentNode):base(_o_ParentNode){
		
		}
		
		protected override BevRunningStatus _DoExecute<BevNodeInputData,BevNodeOutputData>(BevNodeInputData input, BevNodeOutputData output){
			InputData tBvInputData = input as InputData;
			OutputData tBvOutputData = output as OutputData;
			
			if(tBvInputData != null && tBvOutputData != null){
				BehaviorTest owner = (BehaviorTest)tBvInputData.m_owner;
				
				owner.Walk();
			}
			
			// Walk reports Executing on every call, including after it has called Walk on the
			// owner.
			return BevRunningStatus.k_BRS_Executing;
		}
	}
	
	//Condition
	private class CON_HasTarget : BevNodePrecondition { 
		public CON_HasTarget(){
		}
		
		//Only implement this for demonstrating complex precondition
		public override bool ExternalCondition<BevNodeInputData>(BevNodeInputData input){
			InputData tBvInputData = input as InputData;

			// The result reflects m_hasTarget as Update copied it from CheckTarget this frame.
			if(tBvInputData != null && tBvInputData.m_hasTarget == true)
			{
				return true;
			}
			return false;
		}
	}	

	private class CON_CanAttack : BevNodePrecondition { 
		public CON_CanAttack(){
		}	
		
		//Only implement this for demonstrating complex precondition
		public override bool ExternalCondition<BevNodeInputData>(BevNodeInputData input){
			InputData tBvInputData = input as InputData;

			// This is true only while the copied isAttacking is false, and backToNormal restores
			// that fireRate seconds after a shot.
			if(tBvInputData!=null && tBvInputData.m_isAttacking == false)
			{
				return true;
			}
			return false;
		}
	}		

	public static BehaviorNode createTree(){
		// Children are attached in this order: Attack first, then Walk.
		BehaviorNode tRoot = BevNodeFactory.oCreatePrioritySelectorNode(null,"root");

		BehaviorTest_BevTree.Act_Attack tAttackNode 
			= BevNodeFactory.oCreateTeminalNode<BehaviorTest_BevTree.Act_Attack>(
				new BehaviorTest_BevTree.Act_Attack(tRoot),tRoot,"Attack");
		// Attack needs both checks at once. For example, with a target present and isAttacking
		// false, both are true.
		tAttackNode.SetNodePrecondition(
			new BevNodePreconditionAND(
					new BehaviorTest_BevTree.CON_HasTarget()
					,new BehaviorTest_BevTree.CON_CanAttack()
					)
		);

		BehaviorTest_BevTree.Act_Walk tWalkNode 
			= BevNodeFactory.oCreateTeminalNode<BehaviorTest_BevTree.Act_Walk>(
				new BehaviorTest_BevTree.Act_Walk(tRoot),tRoot,"Walk");
		// With a target present while a shot is still cooling down, HasTarget is true, so this
		// negated check fails. CanAttack fails as well, so neither leaf's precondition is met.
		tWalkNode.SetNodePrecondition(
			new BevNodePreconditionNOT(
				new BehaviorTest_BevTree.CON_HasTarget()));
		
		return tRoot;
	}
}
