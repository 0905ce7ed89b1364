/*
 * Marked obsolete; Start and Update only call the EnemyGround base versions.
 */
using System;
using UnityEngine;

[Obsolete]
public class Enemy_Ground_Explosive : EnemyGround
{
	protected override void Start()
	{
		base.Start();
	}

	protected override void Update()
	{
		base.Update();
	}
}
