/*
 * On a trigger button press by a player-controlled hero in range during play, schedules DoTrigger
 * after triggerTime seconds. DoTrigger calls ActiveTrigger on the ActiveObject of every listed
 * object. isBeenTriggered blocks further presses until DoTrigger runs.
 */
using UnityEngine;

//使用射击或者踩踏进行激活(需要立刻进行激活，即玩家碰撞进行激活)
public class TriggerMovingPlatform : TriggeredObject {
    public GameObject[] m_elevator = new GameObject[1];
    private int elevatorAmount;
    public float triggerTime = 0.6f;

    protected override void Start() {
        base.Start();
        // The count is taken at Start, so later changes to the array length are not seen.
        elevatorAmount = m_elevator.Length;
    }

    public override void DoTrigger() {
        for (int i = 0; i < elevatorAmount; ++i) {
            m_elevator[i].GetComponent<ActiveObject>().ActiveTrigger();
            isBeenTriggered = false;
        }
    }

    protected override void Update() {
        if (!isBeenTriggered && currentHero != null && currentHero.IsControlledByPlayer() && GameManager.S.currentGameStatus == GameStatuses.IN_GAME) {
            var inputManager = InputManager.S;
            if (inputManager.GetButtonDown(inputManager.triggerAction, currentHero.playerIndex)) {
                // Setting the flag right after scheduling keeps a second press from queuing
                // another call.
                Invoke("DoTrigger", triggerTime);
                isBeenTriggered = true;
            }
        }
    }
}
