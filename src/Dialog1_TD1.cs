/*
 * Obsolete Dialog subclass declaring a message, lock doors, an energy stone, an enemy and a spawn
 * point.
 */
using UnityEngine;

[System.Obsolete("Use the new Dialogue System instead", false)]
public class Dialog1_TD1 : Dialog {
	GameMessage message;

	public ActiveDoorControl[] levelLockDoor;
	public GameObject energyStone;
	
	public Enemy enemy1;
	public Transform spawnPoint1;
}
