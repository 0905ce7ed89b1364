/*
 * Stores a trail's start and end points through two setters. The effect prefab, spacing, damage
 * collider, width and particle list are kept as fields beside them.
 */
using UnityEngine;
using System.Collections.Generic;

public class FireTrail : MonoBehaviour
{
	public GameObject fxPrefab;
	public Collider2D damageCollider;
	public float fxSpacing = 1;
	
	protected Vector3 _startPos;
	protected Vector3 _endPos;
	protected float _width;
	protected List<ParticleSystem> _particleSystems = new List<ParticleSystem>();

	public void SetStartPosition (Vector3 pos)
	{
		_startPos = pos;
	}

	public void SetEndPosition (Vector3 pos)
	{
		_endPos = pos;
	}
}
