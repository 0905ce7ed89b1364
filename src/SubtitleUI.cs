/*
 * Holds the on-screen text layers for cutscenes and gameplay: tutorial hints, subtitles, a
 * two-line objective banner and letterbox bars, all hidden in Awake. Tutorial and subtitle text
 * are shown and hidden through GUIDisplayManager, and FadeInOutTutorialText hides the hint after a
 * real-time delay. The objective banner is a coroutine that fades the header in, then the text,
 * holds both, and fades them out together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SubtitleUI : MonoBehaviour
{
    [Tooltip("Simple general purpose text for tutorials, hints, etc.")]
    public Text tutorialText;
    [Tooltip("Subtitle text for cutscenes")]
    public Text subtitle;
    public Text objectiveHeader;
    public Text objectiveText;

    public Canvas subtitleCanvas;
    public Canvas letterboxCanvas;

    public UITransition letterboxTop;
    public UITransition letterboxBottom;

    /// <summary>
    /// The pending hide of the tutorial text, kept so a newer FadeInOutTutorialText can cancel it.
    /// </summary>
    protected Coroutine _tutorialCoroutine;

    void Awake()
    {
        subtitle.gameObject.SetActive(false);
        tutorialText.gameObject.SetActive(false);
        objectiveHeader.gameObject.SetActive(false);
        objectiveText.gameObject.SetActive(false);
        letterboxTop.gameObject.SetActive(false);
        letterboxBottom.gameObject.SetActive(false);
    }

    public void ShowTutorialText(string text)
    {
        tutorialText.text = text;
        GUIDisplayManager.SetUiActive(tutorialText.gameObject, true);
    }

    public void HideTutorialText()
    {
        GUIDisplayManager.SetUiActive(tutorialText.gameObject, false);
    }

    public void ShowSubtitle(string text)
    {
        subtitle.text = text;
        GUIDisplayManager.SetUiActive(subtitle.gameObject, true);
    }

    public void HideSubtitle()
    {
        GUIDisplayManager.SetUiActive(subtitle.gameObject, false);
    }

    public void ShowObjectiveText(string headerText, string subheaderText, float objectiveFadeDuration, float objectiveVisibleDuration)
    {
        StartCoroutine(DoShowObjectiveText(headerText, subheaderText, objectiveFadeDuration, objectiveVisibleDuration));
    }

    public IEnumerator DoShowObjectiveText(string headerText, string subheaderText, float objectiveFadeDuration, float objectiveVisibleDuration)
    {
        objectiveHeader.text = headerText;
        objectiveText.text = subheaderText;
        // The text line stays hidden until the header has fully faded in.
        objectiveText.gameObject.SetActive(false);
        objectiveHeader.gameObject.SetActive(true);

        Color headerColor = objectiveHeader.color;
        Color textColor = objectiveText.color;
        float timeElapsed = 0f;
        // Alpha is elapsed time over duration; with a 0.5 second fade, 0.25 seconds in gives alpha
        // 0.5. A duration of 0 skips the loop, so no division by zero happens.
        while (timeElapsed < objectiveFadeDuration)
        {
            headerColor.a = timeElapsed / objectiveFadeDuration;
            objectiveHeader.color = headerColor;
            yield return null;
            timeElapsed += Time.deltaTime;
        }
        // The loop stops before reaching 1, so full opacity is set explicitly.
        headerColor.a = 1f;
        objectiveHeader.color = headerColor;
        objectiveText.gameObject.SetActive(true);
        timeElapsed = 0f;
        while (timeElapsed < objectiveFadeDuration)
        {
            textColor.a = timeElapsed / objectiveFadeDuration;
            objectiveText.color = textColor;
            yield return null;
            timeElapsed += Time.deltaTime;
        }
        textColor.a = 1f;
        objectiveText.color = textColor;
        // The fades use Time.deltaTime and this hold uses scaled time, so the whole banner slows
        // or stops with Time.timeScale.
        yield return new WaitForSeconds(objectiveVisibleDuration);
        
        timeElapsed = 0f;
        while (timeElapsed < objectiveFadeDuration)
        {
            // One alpha drives both lines; they end near zero rather than exactly zero and are
            // then deactivated.
            headerColor.a = 1f - (timeElapsed / objectiveFadeDuration);
            textColor.a = headerColor.a;
            objectiveHeader.color = headerColor;
            objectiveText.color = textColor;
            yield return null;
            timeElapsed += Time.deltaTime;
        }
        objectiveHeader.gameObject.SetActive(false);
        objectiveText.gameObject.SetActive(false);
    }

    public void FadeInOutTutorialText(string text, float duration)
    {
        // A pending hide from an earlier call is cancelled, so the new text gets its full
        // duration.
        if (_tutorialCoroutine != null) {
            StopCoroutine(_tutorialCoroutine);
        }
        ShowTutorialText(text);
        _tutorialCoroutine = StartCoroutine(DelayHideTutorialText(duration));
    }

    IEnumerator DelayHideTutorialText(float delay)
    {
        // Real time, so the hint is still hidden while Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(delay);
        HideTutorialText();
        _tutorialCoroutine = null;
    }

    public void SetLetterboxEnabled(bool enabled)
    {
        letterboxTop.SetActive(enabled);
        letterboxBottom.SetActive(enabled);
    }
}
