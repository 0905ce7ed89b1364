/*
 * A one-shot spawner. On Start it creates a bubble and configures it, instantiates a copy of each
 * attach object at the same point, turns any Enemy among them to face left, and passes the copies
 * to the bubble. It then destroys itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class SnowflybossBubbleSpawner : MonoBehaviour {
	
	public GameObject bubble;

	public Directions generateDirection;
	
	public float bubbleSpeed;

	public float bubbleExistTime;

	public List<GameObject> attachObjects = new List<GameObject> ();

	private void Start(){

		GameObject bub = Instantiate(bubble,transform.position,Quaternion.identity)as GameObject;

		bub.GetComponent<SnowflyBubble> ().SetSnowflyBubble (generateDirection,bubbleSpeed,bubbleExistTime);

		// With an empty list the bubble is spawned alone and AddObject is not called.
		if (attachObjects.Count != 0) {
			
			GameObject[] temp = new GameObject[attachObjects.Count];
			
			for (int i=0; i<attachObjects.Count; i++) {
				
				temp [i] = Instantiate (attachObjects [i], transform.position, Quaternion.identity) as GameObject;

				Enemy enemy = temp [i].GetComponent<Enemy> ();

				if (enemy != null) {
					
					enemy.SetDirection (Directions.LEFT);

				}
			}

			bub.GetComponent<SnowflyBubble> ().AddObject(temp);

		}

		Destroy (gameObject);

	}
}
