/*
 * Steps an Animator through a configured list of states, one per trigger. Each call shows the
 * state's name and fires its trigger, but does nothing while a non-looping layer-0 animation is
 * still playing. After the last state, the next call shows Reset, fires resetTrigger and starts
 * over without that check.
 */
using System.Collections.Generic;
using UnityEngine;

public class AegisBossTester : TriggeredObject
{
    [System.Serializable]
    public class AegisState
    {
        public string stateName;
        public string animTrigger;
    }

    public string resetTrigger = "DebugReset";
    public Animator animator;
    public TextMesh statusText;
    public List<AegisState> states;

    /// <summary>
    /// Index of the next state to fire; it equals states.Count once every state has fired.
    /// </summary>
    private int _currStateIdx;

    override public void DoTrigger()
    {
        if (_currStateIdx == states.Count)
        {
            statusText.text = "CurrentState:\nReset";
            animator.SetTrigger(resetTrigger);
            _currStateIdx = 0;
            return;
        }

        var stateInfo = animator.GetCurrentAnimatorStateInfo(0);
        if (!stateInfo.loop && stateInfo.normalizedTime < 1.0f)
        {
            Debug.LogWarning(name + " Previous animation is still playing, normalizedTime " + stateInfo.normalizedTime);
            return;
        }

        var currState = states[_currStateIdx];
        statusText.text = "CurrentState:\n" + currState.stateName;
        animator.SetTrigger(currState.animTrigger);

        _currStateIdx++;
    }
}
