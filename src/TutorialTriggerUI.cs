/*
 * Decides which tutorial trigger each player sees and lays it out on the canvas. Triggers report
 * the heroes inside them through UpdateVisibility, which keeps a per-hero queue of overlapping
 * triggers so that the newest one wins and the previous one returns when the hero leaves. Each
 * player's chosen trigger sits in _currentTutorialP1 or _currentTutorialP2, and game state and
 * level exit events hide or restore it through alpha. While any tutorial is shown, the
 * UpdateSplitScreen coroutine switches between full and half canvas width and keeps half-width
 * tutorials anchored near their hero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutorialTriggerUI : MonoBehaviour
{
    public RectTransform tutorialAnchor;

    private TutorialTrigger _currentTutorialP1;
    private TutorialTrigger _currentTutorialP2;
    private Vector2 _originalAnchorPos;
    /// <summary>
    /// An entry is added the first time a hero enters any trigger and is never removed; only its
    /// queue shrinks.
    /// </summary>
    private Dictionary<Hero, HeroTutorialInfo> _heroTutorialInfoMap = new Dictionary<Hero, HeroTutorialInfo>();
    private Coroutine _splitScreenCoroutine;
    /// <summary>
    /// Set only by UpdateSplitScreen, so until that coroutine first runs, width and position code
    /// treat the screen as full width.
    /// </summary>
    private bool _useHalfWidth;
    private float _canvasWidth;

    private void Start()
    {
        _originalAnchorPos = tutorialAnchor.anchoredPosition;

        GameManager gm = GameManager.S;
        gm.GameStateChangedEvent += OnGameStateChanged;
        gm.exitLevelEvent += OnExitLevel;

        CanvasScaler cs = GetComponent<CanvasScaler>();
        _canvasWidth = cs != null ? cs.referenceResolution.x : Screen.width;
    }

    private void OnDestroy()
    {
        if (!GameManager.isShuttingDown)
        {
            GameManager gm = GameManager.S;
            gm.GameStateChangedEvent -= OnGameStateChanged;
            gm.exitLevelEvent -= OnExitLevel;
        }
    }

    private void OnGameStateChanged(GameStatuses nextState)
    {
        // Tutorials are visible only in IN_GAME, so any other state hides them and returning to
        // IN_GAME restores full alpha.
        float alpha = nextState == GameStatuses.IN_GAME ? 1.0f : 0f;
        if (_currentTutorialP1 != null)
        {
            _currentTutorialP1.SetAlpha(alpha);
        }

        if (_currentTutorialP2 != null)
        {
            _currentTutorialP2.SetAlpha(alpha);
        }
    }

    private void OnExitLevel(string ignore)
    {
        if (_currentTutorialP1 != null)
        {
            _currentTutorialP1.SetAlpha(0f);
        }

        if (_currentTutorialP2 != null)
        {
            _currentTutorialP2.SetAlpha(0f);
        }
    }

    /// <summary>
    /// Called with a trigger and the full set of heroes currently inside it. Each call updates the
    /// queues and then picks at most one hero: the first player-controlled hero inside for whom
    /// this trigger is the newest queued entry. Dictionary enumeration order decides which hero
    /// wins when several qualify, and only that hero's player slot changes on this call.
    /// </summary>
    public void UpdateVisibility(TutorialTrigger tutorialTrigger, List<Hero> heroesInTrigger)
    {
        // Register all heroes entering this trigger.
        foreach (Hero hero in heroesInTrigger)
        {
            HeroTutorialInfo info;
            if (_heroTutorialInfoMap.ContainsKey(hero))
            {
                info = _heroTutorialInfoMap[hero];
            }
            else
            {
                info = new HeroTutorialInfo()
                {
                    hero = hero,
                    queuedTutorials = new List<TutorialTrigger>()
                };
                _heroTutorialInfoMap[hero] = info;
            }

            int index = info.queuedTutorials.IndexOf(tutorialTrigger);
            // Appending keeps each queue in entry order, and the index check stops a trigger from
            // being queued twice for the same hero.
            if (index < 0)
            {
                info.queuedTutorials.Add(tutorialTrigger);
            }
        }

        // Update visibility based on heroes entering and exiting.
        Hero visibleHero = null;
        foreach (HeroTutorialInfo info in _heroTutorialInfoMap.Values)
        {
            bool isInTrigger = heroesInTrigger.Contains(info.hero);
            List<TutorialTrigger> queue = info.queuedTutorials;
            // The index is read before any removal. For a hero still inside, it equals Count - 1
            // only when this trigger is the newest entry in the queue.
            int index = queue.IndexOf(tutorialTrigger);

            // Remove tutorial from info if hero is no longer inside tutorial trigger.
            if (!isInTrigger && index > -1)
            {
                queue.RemoveAt(index);

                // Remove tutorial from the player visibility.
                int player = info.hero.playerIndex;
                // A slot falls back to the hero's newest remaining trigger only if that slot was
                // showing this trigger. playerIndex values other than 0 and 1 never touch a slot.
                if (player == 0 && _currentTutorialP1 == tutorialTrigger)
                {
                    _currentTutorialP1 = ShowLastQueuedTutorial(queue, info.hero);
                }
                else if (player == 1 && _currentTutorialP2 == tutorialTrigger)
                {
                    _currentTutorialP2 = ShowLastQueuedTutorial(queue, info.hero);
                }
            }

            // Show the next visible queued tutorial (regardless of whether it was just removed or not).
            if (isInTrigger && visibleHero == null && index == queue.Count - 1 && info.hero.IsControlledByPlayer())
            {
                visibleHero = info.hero;
            }
        }

        // Show tutorial for visible hero.
        if (visibleHero != null)
        {
            if (visibleHero.playerIndex == 0)
            {
                // The old tutorial is hidden only when it differs from the new one and is not also
                // being shown for the other player.
                if (_currentTutorialP1 != null && _currentTutorialP1 != tutorialTrigger && _currentTutorialP2 != _currentTutorialP1)
                {
                    _currentTutorialP1.SetAlpha(0f);
                }

                _currentTutorialP1 = tutorialTrigger;
                // Outside IN_GAME the slot is still set but stays hidden until OnGameStateChanged
                // restores alpha.
                if (GameManager.S.currentGameStatus == GameStatuses.IN_GAME)
                {
                    _currentTutorialP1.SetAlpha(1f);
                }

                UpdateAnchorPosition();
            }
            else if (visibleHero.playerIndex == 1)
            {
                if (_currentTutorialP2 != null && _currentTutorialP2 != tutorialTrigger && _currentTutorialP1 != _currentTutorialP2)
                {
                    _currentTutorialP2.SetAlpha(0f);
                }

                _currentTutorialP2 = tutorialTrigger;
                if (GameManager.S.currentGameStatus == GameStatuses.IN_GAME)
                {
                    _currentTutorialP2.SetAlpha(1f);
                }

                UpdateAnchorPosition();
            }

            UpdateTutorialWidth(tutorialTrigger);
            UpdateTutorialPosition(tutorialTrigger);
            // Only one coroutine runs at a time. It clears this field once both slots are empty,
            // which lets a later call start a new one.
            if (_splitScreenCoroutine == null)
            {
                _splitScreenCoroutine = StartCoroutine(UpdateSplitScreen());
            }
        }
        else
        {
            // When no hero qualifies, the trigger is hidden and removed from whichever slot held
            // it.
            tutorialTrigger.SetAlpha(0f);
            if (_currentTutorialP1 == tutorialTrigger)
            {
                _currentTutorialP1 = null;
            }

            if (_currentTutorialP2 == tutorialTrigger)
            {
                _currentTutorialP2 = null;
            }
        }
    }

    /// <summary>
    /// Returns the hero's newest remaining trigger, made visible and laid out. Returns null when
    /// the queue is empty or the hero is not player-controlled.
    /// </summary>
    private TutorialTrigger ShowLastQueuedTutorial(List<TutorialTrigger> queue, Hero hero)
    {
        if (queue.Count == 0 || !hero.IsControlledByPlayer())
        {
            return null;
        }

        TutorialTrigger next = queue[queue.Count - 1];
        if (GameManager.S.currentGameStatus == GameStatuses.IN_GAME)
        {
            next.SetAlpha(1f);
        }

        UpdateAnchorPosition();
        UpdateTutorialWidth(next);
        UpdateTutorialPosition(next);
        return next;
    }

    /// <summary>
    /// On a full screen, the anchor keeps its original x and takes the wave label's y, truncated to
    /// int, or 0 when the label is inactive. On a split screen, the original position is restored.
    /// Nothing changes when there is no EnemyLevelUI.
    /// </summary>
    private void UpdateAnchorPosition()
    {
        EnemyLevelUI elui = MenuManager.S.enemyLevelUI;
        if (elui != null)
        {
            int treasureHeight = 0;
            if (elui.waveLabel.isActiveAndEnabled)
            {
                RectTransform rt = elui.waveLabel.GetComponent<RectTransform>();
                treasureHeight = (int)rt.anchoredPosition.y;
            }

            Vector2 anchor = _originalAnchorPos;
            if (!CameraManager.S.GetIsScreenSplit())
            {
                anchor.y = treasureHeight;
            }

            tutorialAnchor.anchoredPosition = anchor;
        }
    }

    IEnumerator UpdateSplitScreen()
    {
        CameraManager cameraManager = CameraManager.S;
        InputManager inputManager = InputManager.S;
        bool _isMultiplayer = false;
        bool _isScreenSplit = false;
        bool isFirstUpdate = true;

        while (_currentTutorialP1 != null || _currentTutorialP2 != null)
        {
            yield return null;

            // Skip if game is paused.
            if (GameManager.S.currentGameStatus != GameStatuses.IN_GAME)
            {
                continue;
            }

            bool isScreenSplit = cameraManager.GetIsScreenSplit();
            bool isMultiplayer = inputManager.IsMultiplayer();
            // isFirstUpdate forces the first unpaused frame to apply widths, because the cached
            // flags start out false.
            bool changed = (isFirstUpdate || isMultiplayer != _isMultiplayer || isScreenSplit != _isScreenSplit);
            if (changed)
            {
                isFirstUpdate = false;
                _isScreenSplit = isScreenSplit;
                _isMultiplayer = isMultiplayer;
                _useHalfWidth = (_isScreenSplit || _isMultiplayer);

                if (_currentTutorialP1 != null)
                {
                    UpdateTutorialWidth(_currentTutorialP1);
                }

                if (_currentTutorialP2 != null)
                {
                    UpdateTutorialWidth(_currentTutorialP2);

                    // Hide P2 tutorial if emerges from screen split.
                    if (!_useHalfWidth)
                    {
                        _currentTutorialP2.SetAlpha(0f);
                        _currentTutorialP2 = null;
                    }
                }
            }

            // Outside half width, positions are recomputed only on the frame a mode change
            // happens. In half width, they follow the heroes every frame.
            if (!changed && !_useHalfWidth)
            {
                // No need to update position when not splitscreen.
                continue;
            }

            UpdateAnchorPosition();

            if (_currentTutorialP1 != null)
            {
                UpdateTutorialPosition(_currentTutorialP1);
            }

            if (_currentTutorialP2 != null && _currentTutorialP2 != _currentTutorialP1)
            {
                // Skip P2 tutorial if it is the same as the P1 tutorial.
                UpdateTutorialPosition(_currentTutorialP2);
            }
        }

        _splitScreenCoroutine = null;
    }

    /// <summary>
    /// In half width, anchors the tutorial at the hero's viewport point shifted left by 0.5 and
    /// down by 0.25, with y clamped to 0..1; a hero at viewport (0.7, 0.6) gives (0.2, 0.35). At
    /// full width both anchors go to (0, 0). A missing or non-player hero leaves the anchors
    /// unchanged.
    /// </summary>
    private void UpdateTutorialPosition(TutorialTrigger tutorial)
    {
        Hero hero = tutorial.triggerHero;
        Vector2 anchor = Vector2.zero;
        RectTransform rect = tutorial.myCanvasGroup.GetComponent<RectTransform>();

        if (_useHalfWidth)
        {
            // Position the anchor point at starting location of tutorial.
            if (hero == null || !hero.IsControlledByPlayer())
            {
                return;
            }

            // Convert from world space to viewport space.
            Camera camera;
            // With a split screen each hero has its own camera, so the viewport point must come
            // from that hero's focus camera.
            if (CameraManager.S.GetIsScreenSplit())
            {
                camera = hero.focusCamera.camera;
            }
            else
            {
                camera = CameraManager.S.GetActiveCamera().camera;
            }
            anchor = camera.WorldToViewportPoint(hero.transform.position);
            anchor.x -= 0.5f;
            anchor.y -= 0.25f;
            anchor.y = Mathf.Clamp(anchor.y, 0f, 1f);
        }

        rect.anchorMin = anchor;
        rect.anchorMax = anchor;
    }

    /// <summary>
    /// Sets the tutorial's width on the root rect and on each direct child. The width is the canvas
    /// width, or half of it in half-width mode, so 1920 becomes 960.
    /// </summary>
    private void UpdateTutorialWidth(TutorialTrigger tutorial)
    {
        RectTransform tutorialRect = tutorial.myCanvasGroup.GetComponent<RectTransform>();
        Vector2 size = tutorialRect.sizeDelta;

        float width = _canvasWidth;
        if (_useHalfWidth)
        {
            width /= 2f;
        }

        // Change width of the parent to reflect screen width.
        size.x = width;
        tutorialRect.sizeDelta = size;

        EnemyLevel enemyLevel = EnemyLevelManager.S != null ? EnemyLevelManager.S.enemyLevel : null;
        // Child backgrounds show only at full width, and only when no tower defense phase has
        // started.
        bool enableBackground = !_useHalfWidth && (enemyLevel == null || !enemyLevel.isTowerDefenseStarted);

        // Change widths of text-related fields.
        Transform child;
        RectTransform childRT;
        for (int i = 0, imax = tutorialRect.childCount; i < imax; i++)
        {
            child = tutorialRect.GetChild(i);
            childRT = child.GetComponent<RectTransform>();

            // Change width of each child.
            size = childRT.sizeDelta;
            size.x = width;
            childRT.sizeDelta = size;

            // Enable background only in single-player mode.
            Image image = child.GetComponent<Image>();
            if (image != null)
            {
                image.enabled = enableBackground;
            }

            // Change width of child that could contain text.
            HorizontalLayoutGroup layout = child.GetComponent<HorizontalLayoutGroup>();
            if (layout != null)
            {
                RectTransform layoutRect = layout.GetComponent<RectTransform>();
                size = layoutRect.sizeDelta;
                size.x = width;
                layoutRect.sizeDelta = size;
            }

            // A child with exactly one child of its own is expected to contain a Text, which is
            // set to wrap within the new width.
            if (child.childCount == 1)
            {
                Text text = child.GetComponentInChildren<Text>();
                text.horizontalOverflow = HorizontalWrapMode.Wrap;
            }
        }
    }

    // CLASS: Keeps tracks of the heroes entering this trigger, and their tutorials.
    private class HeroTutorialInfo
    {
        public Hero hero;
        public List<TutorialTrigger> queuedTutorials = new List<TutorialTrigger>();
    }
}
