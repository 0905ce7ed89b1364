using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public interface CutsceneCharacter
{
    void SetSkin (AnimatorOverrideController skin);
    void ResetSkin ();

    void SetAnimation (string animationName, bool animBool = true);
    void ResetAnimations ();
    void ResetAnimationsToStart ();

    void WalkTo (Transform target, System.Action onReachTargetCallback = null);

    void FaceTarget (Transform target);
    void FaceDirection (Directions direction);
}

// this class is the generic class for ALL NPCs
public class NPC : MonoBehaviour, CutsceneCharacter
{
    [System.Serializable]
    public struct AnimBoolParam
    {
        public string name;
        public bool setOnStart;
    }

    public const string kAnimParam_Idle = "Idle";
    public const string kAnimParam_Walk = "Walk";
    public const string kAnimParam_Ground = "Ground";

    // sets 'type' for easy identification within single scenes
    public HeroTypes npcType = HeroTypes.NONE;
    // pretty self-explanatory
    public float walkSpeed = 1.0f;

    // these are assigned in the unity inspector
    public Animator animator;
    public SpriteRenderer spriteRenderer;

    public List<string> animTriggerNames;
    public List<AnimBoolParam> animBoolParams;

    protected Coroutine _walkCoroutine;

    protected RuntimeAnimatorController _originalSkin;

    protected void Awake()
    {
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        }

        if (animator != null)
        {
            _originalSkin = animator.runtimeAnimatorController;
        }
    }

    // Use this for initialization
    protected virtual void Start()
    {
        InitAnimations();
    }

    protected void OnEnable()
    {
        //HeroManager must be fully initialized before NPCs can register with it.
        GameManager.S.DelayOneFrame(RegisterNPC);

        if (spriteRenderer != null)
        {
            spriteRenderer.enabled = true;
        }
    }

    protected void RegisterNPC()
    {
        HeroManager hm = HeroManager.S;
        if (hm != null && this != null)
        {
            hm.RegisterNPC(this, npcType);
            hm.TryApplyHeroSkin(this);
        }
    }

    //this is called everytime an npc is removed from a scene
    protected void OnDisable()
    {
        HeroManager hm = HeroManager.S;
        if (hm != null)
        {
            hm.UnregisterNPC(this, npcType);
        }

        if (spriteRenderer != null)
        {
            spriteRenderer.enabled = false;
        }
    }

    protected void InitAnimations()
    {
        foreach (AnimBoolParam anim in animBoolParams)
        {
            if (anim.setOnStart)
            {
                animator.SetBool(anim.name, true);

                if (anim.name == "Convo")
                {
                    // The Convo bool also needs the StartConvo trigger to enter its state.
                    animator.SetTrigger("StartConvo");
                }
            }
        }
    }

    protected virtual void OnDestroy()
    {
    }

    /// <summary>
    /// this function, given a string, will enable the appropriate animation that the NPC carries.
    /// animationName - for example, "Walk", "Attack", "OpenMenu"; any string that the
    /// npc shares as an animation name.
    /// NOTE: most NPCs will only use 2 animations: an IDLE and a WALK.
    /// </summary>
    public void SetAnimation(string animationName, bool animBool = true)
    {
        ResetAnimations();

        if (animTriggerNames.Contains(animationName))
        {
            animator.SetTrigger(animationName);
        }
        else
        {
            int index = animBoolParams.FindIndex(ab => ab.name == animationName);

            if (index > -1)
            {
                animator.SetBool(animBoolParams[index].name, animBool);
            }
            else
            {
                // An unknown name that matches an animator parameter is cached as a bool parameter
                // so later resets clear it. It is assumed to be a bool; a name that matches
                // nothing is silently ignored.
                bool exists = System.Array.FindIndex(animator.parameters, p => p.name == animationName) > -1;

                if (exists)
                {
                    AnimBoolParam abp;
                    abp.name = animationName;
                    //NPC already handles setting this 'false' when the anim is done.
                    abp.setOnStart = false;
                    animBoolParams.Add(abp);

                    animator.SetBool(animationName, animBool);
                }
            }
        }
    }

    /// <summary>
    /// this resets all animations in the NPC's visual component, effectively stopping whatever
    /// animation is currently running.
    /// </summary>
    public void ResetAnimations()
    {
        foreach (string trigger in animTriggerNames)
        {
            animator.ResetTrigger(trigger);
        }

        foreach (AnimBoolParam anim in animBoolParams)
        {
            // Ground is left as it is, since it reflects physical state and not the current
            // animation.
            if (anim.name != kAnimParam_Ground)
            {
                animator.SetBool(anim.name, false);
            }
        }
    }

    public void ResetAnimationsToStart()
    {
        foreach (string trigger in animTriggerNames)
        {
            animator.ResetTrigger(trigger);
        }

        foreach (AnimBoolParam anim in animBoolParams)
        {
            if (anim.setOnStart)
            {
                animator.SetBool(anim.name, true);
            }
            else
            {
                animator.SetBool(anim.name, false);
            }
        }
    }

    public void FaceTarget(Transform target)
    {
        Directions direction = target.position.x - transform.position.x < 0 ? Directions.LEFT : Directions.RIGHT;
        FaceDirection(direction);
    }

    public void FaceDirection(Directions direction)
    {
        Vector3 theScale = transform.localScale;
        // Flips only when the scale sign disagrees with the direction, so calling this again is
        // harmless.
        if (theScale.x * (int)direction < 0)
        {
            theScale.x *= -1;
            transform.localScale = theScale;
        }
    }

    /// <summary>
    /// this function is the basic function for an NPC's walking support.
    /// </summary>
    public void WalkTo(Transform target, System.Action onReachTargetCallback = null)
    {
        if (_walkCoroutine != null)
        {
            Debug.LogWarning(name + " is already walking, cancelling previous target");

            // Any earlier walk is dropped without its callback ever running.
            StopCoroutine(_walkCoroutine);
        }

        _walkCoroutine = StartCoroutine(DoWalkTo(target, onReachTargetCallback));
    }

    private IEnumerator DoWalkTo(Transform target, System.Action onReachTargetCallback)
    {
        ResetAnimations();

        bool hasIdleAnim = animBoolParams.FindIndex(abp => abp.name == kAnimParam_Idle) > -1;
        bool hasWalkAnim = animBoolParams.FindIndex(abp => abp.name == kAnimParam_Walk) > -1;

        if (hasIdleAnim)
        {
            animator.SetBool(kAnimParam_Idle, false);
        }
        if (hasWalkAnim)
        {
            animator.SetBool(kAnimParam_Walk, true);
        }

        //initialize start pos and target pos
        FaceTarget(target);

        Transform _transform = transform;
        Vector3 startPos = _transform.position;
        Vector3 endPos = startPos;
        // Only x changes; y and z keep the start values.
        endPos.x = target.position.x;

        float distance = Vector3.Distance(startPos, endPos);
        // A zero walkSpeed makes duration infinite or NaN. A zero distance ends straight away,
        // with the callback still run.
        float duration = distance / walkSpeed;

        //introduce time parameter, to slowly interpolate between positions
        float timeElapsed = 0;

        while (timeElapsed < duration)
        {
            yield return null;

            timeElapsed += Time.deltaTime;

            Vector3 currPos = _transform.position;
            // Lerp clamps t, so the last frame lands exactly on endPos.x.
            currPos.x = Mathf.Lerp(startPos.x, endPos.x, timeElapsed / duration);
            _transform.position = currPos;
        }

        if (hasIdleAnim)
        {
            animator.SetBool(kAnimParam_Idle, true);
        }
        if (hasWalkAnim)
        {
            animator.SetBool(kAnimParam_Walk, false);
        }

        if (onReachTargetCallback != null)
        {
            onReachTargetCallback();
        }

        _walkCoroutine = null;
    }

    private void LandDust()
    {

    }

    public void SetSkin(AnimatorOverrideController skin)
    {
        animator.runtimeAnimatorController = skin;

        //the current animation (if any) gets reset, so lets revert to start anims
        InitAnimations();
    }

    public void ResetSkin()
    {
        animator.runtimeAnimatorController = _originalSkin;

        InitAnimations();
    }

    public void SetBodyLayer(string layerName)
    {
        int layer = LayerMask.NameToLayer(layerName);
        Collider2D[] componentsInChildren = GetComponentsInChildren<Collider2D>();
        foreach (Collider2D collider2D in componentsInChildren)
        {
            // Trigger colliders and those on the IgnoreCollider layer keep their layer.
            if (!collider2D.isTrigger && collider2D.gameObject.layer != Layers.IgnoreCollider)
            {
                Debug.Log(name + " changing body " + collider2D.name + " layer " + LayerMask.LayerToName(collider2D.gameObject.layer) + " to " + layerName);
                collider2D.gameObject.layer = layer;
            }
        }
    }
}
