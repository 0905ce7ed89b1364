/*
 * Animates a UI element in and out with a LeanTween slide of a RectTransform and a fade of a
 * CanvasGroup, each of them optional. The resting position is captured once, on Start or on the
 * first transition. TransitionIn starts the rect at that position plus an offset and moves it
 * back. TransitionOut moves it to the offset and deactivates the GameObject once every started
 * tween has finished. A state enum turns repeated calls in the same direction into no-ops, and
 * stored tween IDs let a new transition cancel the running one.
 */
using UnityEngine;

public class UITransition : MonoBehaviour
{
    /// <summary>
    /// CLASS: comprises data used in transition
    /// </summary>
    [System.Serializable]
    public class SlideParams
    {
        public RectTransform rectTransform;
        public Vector2 startOffset;
        public float tweenDuration = 0.5f;
        public float overshootDistance;
        public float startDelay;
    }

    /// <summary>
    /// CLASS: comprises data used in transition
    /// </summary>
    [System.Serializable]
    public class FadeParams
    {
        public CanvasGroup canvasGroup;
        public float tweenDuration = 0.5f;
        public float startDelay;
    }

    public bool useSlide = true;
    public bool useFade = true;

    public SlideParams slideParams;
    public FadeParams fadeParams;

    private Vector2 _endPosition;
    /// <summary>
    /// Stays TransitionIn or TransitionOut after the tweens end, so only a call in the other
    /// direction has any effect.
    /// </summary>
    private TransitionState _currState = TransitionState.NotSet;

    private enum TransitionState { NotSet, Ready, TransitionIn, TransitionOut };

    private int _slideTweenID = -1;
    private int _fadeTweenID = -1;

    void Start()
    {
        if (_currState == TransitionState.NotSet)
            Init();
    }

    private void Init()
    {
        if (useSlide)
        {
            // The current anchored position becomes the slide's resting point, so this must run
            // before any slide has moved the rect.
            _endPosition = slideParams.rectTransform.anchoredPosition;
        }

        _currState = TransitionState.Ready;
    }


    /// <summary>
    /// SetActive always passes the component's own slideParams.
    /// </summary>
    public void SetActive(bool isActive)
    {
        if (isActive)
        {
            TransitionIn(slideParams);
        }
        else
        {
            TransitionOut(slideParams);
        }
    }

    public void TransitionIn(SlideParams currSlideParams)
    {

        if (_currState == TransitionState.NotSet)
            Init();
        if (_currState == TransitionState.TransitionIn)
            return;

        _currState = TransitionState.TransitionIn;

        // The object is activated before tweening, so a TransitionIn can bring back an object that
        // an earlier TransitionOut deactivated.
        this.gameObject.SetActive(true);

        CancelTweens();

        // Only start the animation if we have it enabled.
        if (useSlide)
        {

            // Offset, duration and delay come from the argument, while the rect and the overshoot
            // distance always come from the component's own slideParams.
            Vector2 startOffsetPosition = _endPosition + currSlideParams.startOffset;

            slideParams.rectTransform.anchoredPosition = startOffsetPosition;

            var tween = LeanTween.move(slideParams.rectTransform, _endPosition, currSlideParams.tweenDuration);
            // Ignoring time scale keeps the animation running while the game's time scale is zero.
            tween.setIgnoreTimeScale(true);
            tween.setOnComplete(OnSlideInTweenComplete);

            if (currSlideParams.startDelay > 0)
            {
                tween.setDelay(currSlideParams.startDelay);
            }

            if (slideParams.overshootDistance > 0)
            {
                Vector2 origDistance = _endPosition - startOffsetPosition;
                float tweenDist = origDistance.magnitude;
                // The overshoot is scaled by travel length, so a 100-unit slide with
                // overshootDistance 20 gives a ratio of 1.2.
                float overshootRatio = (tweenDist + slideParams.overshootDistance) / tweenDist;
                tween.setEase(LeanTweenType.easeOutBack);
                tween.setOvershoot(overshootRatio);
            }
            else
            {
                tween.setEase(LeanTweenType.easeOutSine);
            }

            _slideTweenID = tween.id;
        }

        if (useFade)
        {
            // Alpha is reset to 0 so the fade always starts from invisible, even if a fade-out was
            // cut short.
            fadeParams.canvasGroup.alpha = 0;
            LTDescr fadeTween = LeanTween.alphaCanvas(fadeParams.canvasGroup, 1, fadeParams.tweenDuration);
            fadeTween.setIgnoreTimeScale(true);
            fadeTween.setOnComplete(OnFadeInTweenComplete);

            // Use global start delay first, and then fade start delay if global is not set.
            if (currSlideParams.startDelay > 0)
            {
                fadeTween.setDelay(currSlideParams.startDelay);
            }
            else if (fadeParams.startDelay > 0)
            {
                fadeTween.setDelay(fadeParams.startDelay);
            }

            _fadeTweenID = fadeTween.id;
        }
    }

    public void TransitionOut(SlideParams currSlideParams)
    {

        if (_currState == TransitionState.NotSet)
            Init();
        if (_currState == TransitionState.TransitionOut)
            return;

        _currState = TransitionState.TransitionOut;

        // CancelTweens sets both IDs to -1, so a disabled effect never holds back
        // TryCompleteTransitionOut.
        CancelTweens();

        if (useSlide)
        {
            // Slides out toward the same offset it slides in from, with an ease-in curve and no
            // delay.
            var tween = LeanTween.move(slideParams.rectTransform, _endPosition + currSlideParams.startOffset, currSlideParams.tweenDuration);
            tween.setEase(LeanTweenType.easeInSine);
            tween.setIgnoreTimeScale(true);
            tween.setOnComplete(OnSlideOutTweenComplete);
            _slideTweenID = tween.id;
        }

        if (useFade)
        {
            var fadeTween = LeanTween.alphaCanvas(fadeParams.canvasGroup, 0, fadeParams.tweenDuration);
            fadeTween.setIgnoreTimeScale(true);
            fadeTween.setOnComplete(OnFadeOutTweenComplete);
            _fadeTweenID = fadeTween.id;
        }
    }

    /// <summary>
    /// Cancel both slide and fade tweens.
    /// </summary>
    private void CancelTweens()
    {
        if (_slideTweenID > -1)
        {
            LeanTween.cancel(_slideTweenID);
            _slideTweenID = -1;
        }

        if (_fadeTweenID > -1)
        {
            LeanTween.cancel(_fadeTweenID);
            _fadeTweenID = -1;
        }
    }

    private void OnSlideInTweenComplete()
    {
        _slideTweenID = -1;
    }

    private void OnFadeInTweenComplete()
    {
        _fadeTweenID = -1;
    }

    private void OnSlideOutTweenComplete()
    {
        _slideTweenID = -1;
        TryCompleteTransitionOut();
    }

    private void OnFadeOutTweenComplete()
    {
        _fadeTweenID = -1;
        TryCompleteTransitionOut();
    }

    public bool IsTransitionInProgress()
    {
        // An ID stays above -1 from the moment its tween starts until it completes or is
        // cancelled.
        return _fadeTweenID > -1 || _slideTweenID > -1;
    }

    /// <summary>
    /// If both fade and slide tweens are finished, try to set this gameObject inactive.
    /// </summary>
    private void TryCompleteTransitionOut()
    {
        if (_fadeTweenID < 0 && _slideTweenID < 0)
        {
            this.gameObject.SetActive(false);
        }
    }
}
