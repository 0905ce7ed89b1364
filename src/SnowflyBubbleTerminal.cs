/*
 * A component with no behavior: its Start and Update are empty.
 */
using UnityEngine;

public class SnowflyBubbleTerminal : MonoBehaviour {

  void Start() {
  }

  void Update() {
  }
}
