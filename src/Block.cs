/*
 * Moves a built block under the wind, bubble and speed-platform effects by switching its
 * rigidbody's X freeze and overwriting its velocity. When the state becomes Built, SetBlock
 * freezes X and enables the extra colliders. Wind fields register through EnterWindField and are
 * summed on every physics step by CheckWindField. When the last field leaves, ExitWindField
 * freezes X again. Subclasses extend SetBlock to switch on their own parts.
 */
using UnityEngine;
using System.Collections.Generic;

public class Block : Buildable, IWindEffect,IBubbleEffect,ISpeedPlatform {

	public bool lockFlip;
	public SpriteRenderer shadow;
	public Collider2D[] setBlockEnableColliders;
	/// <summary>
	/// Fields the block is inside at the moment; CheckWindField sums them on each physics step, and
	/// the list is emptied on destroy and on bubble entry.
	/// </summary>
	protected List<WindField> windFields = new List<WindField>();

	#region Function under this line
	protected override void OnDestroy()
	{
		base.OnDestroy();
		windFields.Clear();
	}

	protected override void FixedUpdate()
	{
		base.FixedUpdate();
		CheckWindField();
	}

	protected void CheckWindField()
	{
		// A parented block (carried or attached) keeps its own velocity even inside wind.
		if (windFields.Count > 0 && transform.parent == null)
		{
			Vector3 currPos = transform.position;
			Vector2 wind = Vector2.zero;
			foreach (WindField windField in windFields)
			{
				wind += windField.GetWindForceAtCurrPos(currPos);
			}
			// Purely horizontal wind leaves y at zero, so the current vertical velocity is kept;
			// for example a summed wind of (-3, 0) while falling at -2 gives (-3, -2).
			if (wind.y == 0)
			{
				//保留重力
				wind.y = this.rigidBody2D.velocity.y;

			}
			this.rigidBody2D.velocity = wind;
		}
	}

	protected override void OnStateChanged ()
	{
		if (this._state == BuildableState.Built) 
		{
			SetBlock();
		}
	}

	public virtual void SetBlock()
	{
		if (lockFlip)
			transform.localScale = Vector3.one;
		// X stays frozen so a built block cannot slide; the wind and speed-platform handlers lift
		// this freeze when the block must move sideways.
		rigidBody2D.constraints |= RigidbodyConstraints2D.FreezePositionX;
		SetParent(transform.parent);
		if (destructibleBuilding != null && destructibleBuilding.spritePartSet != null)
			destructibleBuilding.spritePartSet.UpdateSortingOrder();

		foreach (Collider2D col in setBlockEnableColliders)
			col.enabled = true;
	}
	#endregion

	#region Functions about windField
	public void EnterWindField(WindField enterWindField)
	{
		windFields.Add(enterWindField);
		// Velocity is captured before applying wind so the check below can tell whether this field
		// actually pushed the block.
		Vector2 velocity = rigidBody2D.velocity;
		CheckWindField();

		// Only horizontal wind that changed the velocity frees the block; the bit is tested before
		// the XOR so the XOR clears the freeze and never sets it.
		if ((enterWindField.windDirection == Directions.RIGHT || enterWindField.windDirection == Directions.LEFT) && rigidBody2D.velocity!= velocity )
		{
			if((this.rigidBody2D.constraints & RigidbodyConstraints2D.FreezePositionX)!=0)
				rigidBody2D.constraints ^= RigidbodyConstraints2D.FreezePositionX;
			StartCoroutine (TweakPosition (enterWindField));
		}

	}

	public void ExitWindField(WindField exitWindField)
	{
		if (windFields.Count==0)
			return;
		windFields.Remove(exitWindField);

		// X is frozen again only after the last overlapping field is gone.
		if (windFields.Count == 0)
		{
            rigidBody2D.constraints |= RigidbodyConstraints2D.FreezePositionX;
		}
	}
	#endregion

	private System.Collections.IEnumerator TweakPosition (WindField enterWindField)//根据被风吹到的位置微调方块位置
	{
		float startTime = Time.time;
		float tweakDuration = .5f;
		float tweakLength = 0;

		if (enterWindField.windDirection == Directions.LEFT || enterWindField.windDirection == Directions.RIGHT)
		{
			// Offset from the field's start to the block along the axis across the wind, wrapped
			// into about one unit; for example 1.3 becomes 0.3 and -0.7 becomes 0.3.
			tweakLength = (enterWindField.fieldStart.position).y - this.transform.position.y;
			if (tweakLength >= .5f)
				tweakLength--;
			else if (tweakLength <= -.5f)
				tweakLength++;
		}
		else if (enterWindField.windDirection == Directions.UP || enterWindField.windDirection == Directions.DOWN)
		{
			tweakLength = (enterWindField.fieldStart.position).x - this.transform.position.x;
			if (tweakLength >= .5f)
				tweakLength--;
			else if (tweakLength <= -.5f)
				tweakLength++;
		}

		// Each frame moves tweakLength / 0.5 per second, so over the half second the block covers
		// about tweakLength in total.
		while ((Time.time - startTime) < tweakDuration) //移动一小段
		{
			yield return null;
			if (enterWindField.windDirection == Directions.LEFT || enterWindField.windDirection == Directions.RIGHT)
				this.transform.position += new Vector3 (0, tweakLength / tweakDuration * Time.deltaTime, 0);
			else if (enterWindField.windDirection == Directions.UP || enterWindField.windDirection == Directions.DOWN)
				this.transform.position += new Vector3 (tweakLength / tweakDuration * Time.deltaTime, 0, 0);
		}
	}
	
	public virtual void Attack()
	{

	}

	public void EnterBubble(SnowflyBubble targetBubble)
	{
		if (shadow)
		{
			shadow.enabled = false;
		}

		// Clearing the fields stops CheckWindField from overriding velocity while the block is
		// inside the bubble; ExitBubble restores the X freeze.
		windFields.Clear ();
	}


	public void ExitBubble()
	{
		rigidBody2D.constraints |= RigidbodyConstraints2D.FreezePositionX;
		if (shadow)
		{
			shadow.enabled = true;
		}
	}


	public void EnterSpeedPlatform()
	{
		// Both speed-platform handlers leave a block with a frozen Y untouched.
		if ((rigidBody2D.constraints & RigidbodyConstraints2D.FreezePositionY) != 0)
			return;

		rigidBody2D.constraints ^= RigidbodyConstraints2D.FreezePositionX;

	}

	public void ExitSpeedPlatform()
	{
		if ((rigidBody2D.constraints & RigidbodyConstraints2D.FreezePositionY) != 0)
			return;

		rigidBody2D.constraints |= RigidbodyConstraints2D.FreezePositionX;
	}
}
