/*
 * Marked obsolete; it only holds alarm data: base, direction, danger sign, started flag and enemy
 * colliders.
 */
using FMODUnity;
using System;
using System.Collections.Generic;
using UnityEngine;
[Obsolete]
public class BaseAlarm : MonoBehaviour
{
    public Transform defendBase;
    public Directions alarmDirection;
    public SpriteRenderer dangerSign;
    public bool isAlarmStart;

    public List<Collider2D> enemies = new List<Collider2D>();
}
