/*
 * An empty MonoBehaviour whose Start and Update do nothing.
 */
using UnityEngine;

public class EnemyLeve99 : MonoBehaviour {
      
    void Start () {
          
    } 
      
    void Update () {
          
    } 
}
