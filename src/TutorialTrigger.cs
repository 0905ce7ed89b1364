using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Area that shows a tutorial popup while a player's hero is inside it. The heroes inside are
/// reported to the TutorialTriggerUI, which decides which player sees it, and where, and sets its
/// alpha.
/// </summary>
public class TutorialTrigger : MonoBehaviour
{
    public CanvasGroup myCanvasGroup;
    [Tooltip("Found in the scene when left empty.")]
    public TutorialTriggerUI tutorialTriggerUI;

    /// <summary>
    /// The hero that entered last among those still inside; null when none is.
    /// </summary>
    [NonSerialized]
    public Hero triggerHero;

    private List<Hero> _heroesInTrigger = new List<Hero>();

    void Start()
    {
        if (tutorialTriggerUI == null)
        {
            tutorialTriggerUI = FindObjectOfType<TutorialTriggerUI>();
        }
        SetAlpha(0f);
    }

    public void SetAlpha(float alpha)
    {
        myCanvasGroup.alpha = alpha;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        Hero hero = other.GetComponent<Hero>();
        if (hero == null || _heroesInTrigger.Contains(hero))
        {
            return;
        }

        _heroesInTrigger.Add(hero);
        triggerHero = hero;
        tutorialTriggerUI.UpdateVisibility(this, _heroesInTrigger);
    }

    void OnTriggerExit2D(Collider2D other)
    {
        Hero hero = other.GetComponent<Hero>();
        if (hero == null || !_heroesInTrigger.Remove(hero))
        {
            return;
        }

        if (triggerHero == hero)
        {
            triggerHero = _heroesInTrigger.Count > 0 ? _heroesInTrigger[_heroesInTrigger.Count - 1] : null;
        }
        tutorialTriggerUI.UpdateVisibility(this, _heroesInTrigger);
    }
}
