/*
 * Shows a fill amount by scaling a fill transform between zero and full size along one axis, and
 * fades or tints every child sprite renderer. Awake takes the full scale from the fill as placed,
 * so the fill must start at full size; SetProgress then lerps against it. Fades and colour tweens
 * run as coroutines that set all renderers each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour
{
    [System.Serializable]
    public enum FillDirection { Vertical, Horizontal };

    public Transform fillTransform;
    public FillDirection fillDirection;
    public SpriteRenderer fillSprite;
    public SpriteRenderer barSprite;    // yes should be exactly the same bar image in the same orientation
    public Image fillImage;
    public Image barImage;

    protected Vector2 _emptyScale, _fullScale;


    protected SpriteRenderer[] _renderers;
    protected Coroutine _colorCoroutine;

    protected void Awake()
    {
        _renderers = GetComponentsInChildren<SpriteRenderer>();
        _fullScale = fillTransform.localScale;
        // Empty keeps the other axis, e.g. a vertical fill with full scale (2, 0.5) gets empty
        // scale (2, 0).
        _emptyScale = _fullScale;
        if (fillDirection == FillDirection.Vertical){
            _emptyScale.y = 0;
        } else {
            _emptyScale.x = 0;
        }
    }

    public void SetProgress(float percent){
        // Vector2.Lerp clamps percent to 0..1; e.g. 0.5 on a vertical fill with full height 0.5
        // gives height 0.25.
        fillTransform.localScale = Vector2.Lerp(_emptyScale, _fullScale, percent);
    }

    public void Show(float fadeDuration = 0)
    {
        gameObject.SetActive(true);
        if (fadeDuration > 0){
            StartCoroutine(FadeCoroutine(0, 1, fadeDuration));
        } else {
            SetAlpha(1);
        }
    }

    public void Hide(float fadeDuration){
        // The object stays active; only the alpha drops to 0.
        StartCoroutine(FadeCoroutine(1, 0, fadeDuration));
    }

    protected IEnumerator FadeCoroutine(float startAlpha, float targetAlpha, float duration)
    {
        float timeElapsed = 0;
        // Ends by elapsed time, then the target alpha is set exactly; a zero duration skips the
        // loop and jumps straight to it.
        while (timeElapsed < duration){
            float alpha = Mathf.Lerp(startAlpha, targetAlpha, timeElapsed / duration);
            SetAlpha(alpha);
            yield return null;
            timeElapsed += Time.deltaTime;
        }
        SetAlpha(targetAlpha);
    }

    protected void SetAlpha(float alpha)
    {
        // Alpha goes to every child sprite renderer, not to the UI Images.
        foreach (var sr in _renderers){
            var color = sr.color;
            color.a = alpha;
            sr.color = color;
        }
    }

    public void SetColor(Color color, float tweenDuration)
    {
        if (tweenDuration > 0){
            // A running colour tween is stopped first so two tweens don't fight over the colour.
            if (_colorCoroutine != null){
                StopCoroutine(_colorCoroutine);
            }
            _colorCoroutine = StartCoroutine(ColorCoroutine(color, tweenDuration));
        } else {
            SetColor(color);
        }
    }

    public void SetColor(Color color)
    {
        // Tints every child renderer, which may include the bar sprite, plus the fill Image;
        // SetBarColor can then recolour the bar alone.
        foreach (var sr in _renderers){
            sr.color = color;
        }
        if (fillImage != null) {
            fillImage.color = color;
        }
    }

    public void SetBarColor(Color color)
    {
        if (barSprite != null) {
            barSprite.color = color;
        }
        if (barImage != null) {
            barImage.color = color;
        }
    }

    protected IEnumerator ColorCoroutine(Color targetColor, float duration)
    {
        // Starts from the first renderer's colour, taken as the colour they all share.
        Color startColor = _renderers[0].color;
        float timeElapsed = 0;

        while (timeElapsed < duration){
            Color currColor = Color.Lerp(startColor, targetColor, timeElapsed / duration);
            SetColor(currColor);
            yield return null;
            timeElapsed += Time.deltaTime;
        }
        SetColor(targetColor);
        // Cleared so a later SetColor doesn't try to stop a finished coroutine.
        _colorCoroutine = null;
    }
}
