/*
 * Obsolete-marked component holding only a total time value, 60 by default.
 */
using System;
using UnityEngine;

[Obsolete]
public class LevelTimeLimit : MonoBehaviour {
	public float totalTime = 60.0f;
}
