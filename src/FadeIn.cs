using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades this object in or out over fadeDuration seconds. The alpha goes to the CanvasGroup on
/// this object when there is one, otherwise to every UI Graphic and SpriteRenderer below it.
/// </summary>
public class FadeIn : MonoBehaviour
{
    public float fadeDuration = 1f;

    CanvasGroup _canvasGroup;
    Graphic[] _graphics;
    SpriteRenderer[] _sprites;
    Coroutine _fadeCoroutine;

    bool _isInitialized;

    // Looked up on first use, since a fade may be asked for before this object was ever active.
    void Init()
    {
        _isInitialized = true;
        _canvasGroup = GetComponent<CanvasGroup>();
        if (_canvasGroup == null)
        {
            _graphics = GetComponentsInChildren<Graphic>(true);
            _sprites = GetComponentsInChildren<SpriteRenderer>(true);
        }
    }

    /// <summary>
    /// Starts from fully transparent and fades to opaque.
    /// </summary>
    public void DoFadeIn()
    {
        SetAlpha(0f);
        StartFade(1f);
    }

    /// <summary>
    /// Fades from the current alpha to transparent; the object stays active.
    /// </summary>
    public void FadeOut()
    {
        StartFade(0f);
    }

    void StartFade(float targetAlpha)
    {
        // A new fade replaces one still running, so two never fight over the alpha.
        if (_fadeCoroutine != null)
        {
            StopCoroutine(_fadeCoroutine);
        }
        _fadeCoroutine = StartCoroutine(Fade(targetAlpha));
    }

    IEnumerator Fade(float targetAlpha)
    {
        float startAlpha = GetAlpha();
        float timeElapsed = 0f;
        // A zero duration skips the loop and sets the target at once.
        while (timeElapsed < fadeDuration)
        {
            SetAlpha(Mathf.Lerp(startAlpha, targetAlpha, timeElapsed / fadeDuration));
            yield return null;
            timeElapsed += Time.deltaTime;
        }
        SetAlpha(targetAlpha);
        _fadeCoroutine = null;
    }

    float GetAlpha()
    {
        if (!_isInitialized)
        {
            Init();
        }
        if (_canvasGroup != null)
        {
            return _canvasGroup.alpha;
        }
        if (_graphics.Length > 0)
        {
            return _graphics[0].color.a;
        }
        if (_sprites.Length > 0)
        {
            return _sprites[0].color.a;
        }
        return 1f;
    }

    void SetAlpha(float alpha)
    {
        if (!_isInitialized)
        {
            Init();
        }
        if (_canvasGroup != null)
        {
            _canvasGroup.alpha = alpha;
            return;
        }
        foreach (Graphic graphic in _graphics)
        {
            Color c = graphic.color;
            c.a = alpha;
            graphic.color = c;
        }
        foreach (SpriteRenderer sprite in _sprites)
        {
            Color c = sprite.color;
            c.a = alpha;
            sprite.color = c;
        }
    }
}
