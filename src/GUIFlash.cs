using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Blinks a hint: while flashing, the alpha pulses between minAlpha and 1 once every
/// flashPeriod seconds. Stopping leaves the object active but transparent. The alpha goes to the
/// CanvasGroup on this object when there is one, otherwise to every UI Graphic below it.
/// </summary>
public class GUIFlash : MonoBehaviour
{
    public float flashPeriod = 1f;
    public float minAlpha = 0f;

    CanvasGroup _canvasGroup;
    Graphic[] _graphics;
    Coroutine _flashCoroutine;

    bool _isInitialized;

    // Looked up on first use, since the hint may be stopped before its object was ever active.
    void Init()
    {
        _isInitialized = true;
        _canvasGroup = GetComponent<CanvasGroup>();
        if (_canvasGroup == null)
        {
            _graphics = GetComponentsInChildren<Graphic>(true);
        }
    }

    public void StartFlash()
    {
        if (_flashCoroutine != null)
        {
            StopCoroutine(_flashCoroutine);
        }
        _flashCoroutine = StartCoroutine(Flash());
    }

    public void StopFlash()
    {
        if (_flashCoroutine != null)
        {
            StopCoroutine(_flashCoroutine);
            _flashCoroutine = null;
        }
        SetAlpha(0f);
    }

    IEnumerator Flash()
    {
        float timeElapsed = 0f;
        while (true)
        {
            // Starts fully visible: t is 1 at the start of each period and 0 half way through.
            float t = 0.5f * Mathf.Cos(timeElapsed / flashPeriod * 2f * Mathf.PI) + 0.5f;
            SetAlpha(Mathf.Lerp(minAlpha, 1f, t));
            yield return null;
            timeElapsed += Time.deltaTime;
        }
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
    }
}
