/*
 * Fades a mesh by driving the alpha of its material, where FadeOut ramps from 1 to 0 and FadeIn
 * from 0 to 1. Both run on unscaled time, so they keep running when timeScale is 0.
 */
using System;
using System.Collections;
using UnityEngine;

public class CurtainUI : MonoBehaviour
{
    public MeshRenderer meshRenderer;
    public float defaultFadeDuration = 2f;

    Color _defaultColor;
    string _defaultSortingLayer;
    Material _material;
    /// <summary>
    /// True from the start of a fade, including the wait for Start, until its final alpha is
    /// written.
    /// </summary>
    bool _isFading = false;

    public bool isFading { get { return _isFading; } }
    public event Action FadeInCompleteEvent;

    void Start()
    {
        // Important to do this here to avoid squashing the EVERYTHING color:
        _material = meshRenderer.material;
        _defaultColor = _material.color;
        _defaultSortingLayer = meshRenderer.sortingLayerName;
    }

    public IEnumerator DefaultFadeOut()
    {
        yield return FadeOut(defaultFadeDuration, _defaultColor, _defaultSortingLayer);
    }

    public IEnumerator DefaultFadeIn()
    {
        yield return FadeIn(defaultFadeDuration, _defaultColor, _defaultSortingLayer);
    }

    public IEnumerator FadeOut(float fadeDuration, Color color, string sortingLayerName)
    {
        _isFading = true;
        // Start may not have run yet when a fade begins, so the fade waits for the material.
        while (_material == null)
        {
            yield return null;
        }
        meshRenderer.sortingLayerName = sortingLayerName;
        float startTime = Time.unscaledTime;
        float timeElapsed = 0;
        while (timeElapsed < fadeDuration)
        {
            // Alpha falls linearly, so 0.5 s into a 2 s fade it is 0.75.
            color.a = 1 - (timeElapsed / fadeDuration);
            _material.color = color;
            yield return null;
            timeElapsed = Time.unscaledTime - startTime;
        }
        color.a = 0;
        _material.color = color;
        _isFading = false;
    }

    public IEnumerator FadeIn(float fadeDuration, Color color, string sortingLayerName)
    {
        _isFading = true;
        while (_material == null)
        {
            yield return null;
        }
        meshRenderer.sortingLayerName = sortingLayerName;
        float startTime = Time.unscaledTime;
        float timeElapsed = 0;
        while (timeElapsed < fadeDuration)
        {
            color.a = timeElapsed / fadeDuration;
            _material.color = color;
            yield return null;
            timeElapsed = Time.unscaledTime - startTime;
        }
        color.a = 1;
        _material.color = color;
        _isFading = false;
        // Only FadeIn raises this event, once alpha reaches exactly 1.
        if (FadeInCompleteEvent != null)
        {
            FadeInCompleteEvent();
        }
    }

    public bool IsVisible()
    {
        // The comparison is exact, so this is true only at full alpha, as left by a finished
        // FadeIn or a starting alpha of 1.
        return _material.color.a == 1;
    }
}
