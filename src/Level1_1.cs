/*
 * Empty Level subclass; because it is a subclass, its ambience event is null.
 */
using UnityEngine;

public class Level1_1 : Level
{
}
