/*
 * Plays a named emote animation, waits for that clip's length, then fades the sprite's alpha to
 * zero over FadeOutTime seconds. EmoteType turns a string into a registered value, and that value
 * picks both the animator state and the clip whose length sets the wait.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(SpriteRenderer))]
public class EmoteObject : MonoBehaviour
{
    private SpriteRenderer m_renderer;
    private Animator m_animator;

    public float FadeOutTime = 1;

    public sealed class EmoteType : StringEnums
    {
        public EmoteType(int a_iValue, string a_strName) : base(a_iValue, a_strName)
        { }
        // An explicit static constructor makes any use of the type, the cast below included,
        // create (and so register) the values first.
        static EmoteType()
        { }
        /// <summary>
        /// Looks up the string among the registered StringEnums values and throws
        /// InvalidCastException if the name is not registered.
        /// </summary>
        public static explicit operator EmoteType(string a_strType)
        {
            StringEnums e;
            if (StringEnums.instance.TryGetValue(a_strType, out e))
                return (EmoteType)e;
            throw new System.InvalidCastException();
        }

        public static readonly EmoteType Test = new EmoteType(0, "Test");
        public static readonly EmoteType TestCry = new EmoteType(1, "TestCry");
    }

    void Awake()
    {
        m_renderer = GetComponent<SpriteRenderer>();
        m_animator = GetComponent<Animator>();
    }

    public void PlayAnim(EmoteType a_emoteType)
    {
        m_animator.Play(a_emoteType.ToString());

        var rac = m_animator.runtimeAnimatorController;
        // GetIndex() is used as an index into the controller's animationClips, so the clip order
        // there must match the emote values.
        var length = rac.animationClips[a_emoteType.GetIndex()].length;
        StartCoroutine(FadeOutDelayed(length));
    }

    private System.Collections.IEnumerator FadeOutDelayed(float a_fDelay)
    {
        yield return new WaitForSeconds(a_fDelay);
        // Alpha drops by deltaTime / FadeOutTime each frame. With FadeOutTime 1 it goes from 1 to
        // 0 in about one second, and with 2 in about two.
        while(m_renderer.material.color.a > 0)
        {
            Color curColor = m_renderer.material.color;
            float fAlphaReduction = Time.deltaTime / FadeOutTime;
            curColor.a -= fAlphaReduction;

            m_renderer.material.color = curColor;
            yield return new WaitForEndOfFrame();
        }
        Destroy(this);
    }
}
