using System.Collections;
using UnityEngine;

/// <summary>
/// Script which requires two components, a sprite renderer and an animator
/// When the animation is finished, the sprite will deactivate itself
/// </summary>
[RequireComponent (typeof(SpriteRenderer))]
[RequireComponent (typeof(Animator))]
public class DialogCutsceneAnimator : MonoBehaviour
{
    /// <summary>
    /// Invoked once when the final clip has finished, after the object is deactivated.
    /// </summary>
    public delegate void CutsceneEndCallback();

    private int m_animIndex;
    private bool m_canContinue;

    private Animator m_animator;
    private CutsceneEndCallback m_cutsceneEndCallback;

    void Awake()
    {
        m_animIndex = 0;
        m_canContinue = true;
        m_animator = GetComponent<Animator>();
    }

    //Convenience method for the dialog system to call once animation is finished
    public void RegisterCallback(CutsceneEndCallback a_inCallback)
    {
        // Callbacks accumulate until the cutscene finishes, when the whole list is cleared.
        m_cutsceneEndCallback += a_inCallback;
    }

    /// <summary>
    /// Initiates the next animation in the sequence
    /// </summary>
    public void PlayAnim()
    {
        //This check exists to prevent button mash continuing to next animations
        //Instead, whether the player presses continue or not, the duration of each anim will be protected
        if(!m_canContinue)
        {
            return;
        }
        m_canContinue = false;

        // Animator states must be named by their index: "0", "1" and so on.
        m_animator.Play(m_animIndex.ToString());
        //Protect this animation's duration
        RuntimeAnimatorController animController = m_animator.runtimeAnimatorController;
        // Clip order in the controller must match the state indices; the lock lasts exactly the
        // clip's length.
        StartCoroutine("DelayedContinue", animController.animationClips[m_animIndex].length);
    }

    //Called after the last animation has completed; return to dialog state
    private void OnFinish()
    {
        // Deactivation comes before the callback, so the callback sees the cutscene already
        // hidden.
        gameObject.SetActive(false);
        if(m_cutsceneEndCallback != null)
        {
            m_cutsceneEndCallback();
            // Cleared so a later replay of the cutscene does not fire stale callbacks.
            m_cutsceneEndCallback = null;
        }
    }

    /// <summary>
    /// Starts a delay once the player requests the next animation in the sequence
    /// Prevents button mashing the skip button
    /// Since each anim is one animation clip, the animation plays regardless, but can't be skipped
    /// </summary>
    IEnumerator DelayedContinue(float a_fDelay)
    {
        yield return new WaitForSeconds(a_fDelay);
        m_canContinue = true;
        //Advance to the next animation; finish after the last one
        RuntimeAnimatorController controller = m_animator.runtimeAnimatorController;
        // Index advances only after the delay; it reaches clip count after the last clip, e.g. 3
        // clips end when it hits 3.
        if((++m_animIndex) == controller.animationClips.Length)
        {
            OnFinish();
        }
    }
}
