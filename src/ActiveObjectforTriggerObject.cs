/*
 * Passes an activation on by calling DoTrigger on the linked TriggeredObject.
 */
using UnityEngine;

public class ActiveObjectforTriggerObject : ActiveObject {

  public TriggeredObject targetTriggerObject;

  public override void ActiveTrigger() {
    targetTriggerObject.DoTrigger();
  }

}
