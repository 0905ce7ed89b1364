/*
 * Base for objects that react to being switched on or off. Both hooks do nothing here, so
 * subclasses override the ones they need.
 */
using UnityEngine;

public class ActiveObject : MonoBehaviour {

  protected int currentTriggerSwitch;
  public int switchNumber = 1;

  public virtual void ActiveTrigger() {

  }

  public virtual void DeactiveTrigger() {

  }
}
