/*
 * Plays an animator-driven cutscene and waits for the viewer between animation states. Start
 * freezes the animator until level loading completes. OnLoadingComplete then resumes it, starts
 * the music and hooks menu open/close to pause the music. Each frame, Update watches layer 0: when
 * the current state has played through, it marks the cutscene ready. It then fires the Next
 * trigger on confirm, or at once when confirmToContinue is off, and finishes on a state tagged
 * End. ShowNextSubtitle is called from outside and walks the conversation one link at a time.
 * FinishCutscene runs a one-shot coroutine that fades in a curtain, then hands control to a
 * callback or the next scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;

public class CutsceneController : MonoBehaviour
{
    /// <summary>
    /// Set on the animator to leave the state that just completed; when that state carries the End
    /// tag, the same advance also finishes the cutscene.
    /// </summary>
    public const string kAnimTrigger_Next = "Next";
    public const string kAnimTag_End = "End";

    public Animator animator;
    [ConversationID]
    public int conversationID;
    public bool confirmToContinue;

    [FMODUnity.EventRef]
    public string musicPath = "event:/music/mus_bartstheme";

    /// <summary>
    /// These two durations apply only to the first subtitle line, which goes through
    /// ShowObjectiveText.
    /// </summary>
    public float objectiveFadeDuration = 1.0f;
    public float objectiveVisibleDuration = 1.0f;

    protected SubtitleUI _subtitleUI;
    /// <summary>
    /// True once the current state has played through; it is cleared right after the Next trigger,
    /// so each new state must complete again before the viewer can advance.
    /// </summary>
    protected bool _isNextReady;
    protected BottomBarUI _bottomBarUI;
    protected List<BottomBarDisplayOption> _bottomBarOptions;

    protected Action _finishedCallback;
    protected Conversation _conversation;
    protected DialogueEntry _currDialogue;
    /// <summary>
    /// When false, the next line is shown as objective text; after that, lines use the plain
    /// subtitle display.
    /// </summary>
    protected bool _isTitleDisplayed;
    protected bool _isFinishing;
    /// <summary>
    /// While this stays at -1, loading has not completed, and the time-code display shows "Stopped"
    /// instead of elapsed time.
    /// </summary>
    private float _startTime = -1.0f;

    private void Start()
    {
        // Update reads InputManager every frame, so without it the component disables itself and
        // Update never runs.
        var inputManager = InputManager.S;
        if (inputManager == null)
        {
            enabled = false;
            Debug.LogError(this + ": InputManager not found; disabling");
            return;
        }

        if (confirmToContinue)
        {
            // The prompt starts hidden because _isNextReady is false at this point.
            InitBottomBar();
        }

        var gameManager = GameManager.S; 
        gameManager.StartAnimatedCutscene();
        // The animator is held at speed 0 so the cutscene does not advance under the loading
        // screen; OnLoadingComplete sets it back to 1.
        if (gameManager.IsLoadingLevel())
        {
            gameManager.LoadingCompleteEvent += OnLoadingComplete;
            animator.speed = 0.0f;
        } 
        else
        {
            OnLoadingComplete();
        }
    }

    private void OnLoadingComplete()
    {
        GameManager.S.LoadingCompleteEvent -= OnLoadingComplete;

        animator.speed = 1.0f;
        var musicManager = MusicManager.S;
        musicManager.PlayMusic(musicPath);

        var menuManager = MenuManager.S;
        menuManager.GetSubtitleUI().SetLetterboxEnabled(true);
        // These handlers are removed again in FinishCoroutine.
        menuManager.onMenuOpened += OnMenuOpened;
        menuManager.onMenuClosed += OnMenuClosed;

        _startTime = Time.time;
    }

    private void OnDestroy()
    {
        // _subtitleUI is set only by InitSubtitles, so it stays null if no subtitle was ever
        // requested.
        if (_subtitleUI != null)
        {
            _subtitleUI.HideSubtitle();
        }
    }

    private void InitSubtitles()
    {
        _subtitleUI = MenuManager.S.GetSubtitleUI();

        // With an ID of 0 or below, _conversation stays null, so every ShowNextSubtitle call runs
        // InitSubtitles again and shows nothing.
        if (conversationID > 0)
        {
            _conversation = DialogueManager.DatabaseManager.MasterDatabase.GetConversation(conversationID);
            if (_conversation != null)
            {
                // The first entry is only a starting point: ShowNextSubtitle moves past it before
                // displaying any text, so its own text is never shown.
                _currDialogue = _conversation.GetFirstDialogueEntry();
                _isTitleDisplayed = false;
            }
        }
    }

    private void InitBottomBar()
    {
        _bottomBarOptions = new List<BottomBarDisplayOption>();
        _bottomBarOptions.Add(new BottomBarDisplayOption("NEXT", new InputActionID[] { InputActionID.Confirm }));

        _bottomBarUI = MenuManager.S.GetBottomBarUI();
        _bottomBarUI.SetDisplayOptions(null, _bottomBarOptions);
        _bottomBarUI.SetChipVisible(false);
        _bottomBarUI.SetRpVisible(false);
        _bottomBarUI.SetVisible(_isNextReady);
    }

    /// <summary>
    /// When a callback is set, FinishCoroutine calls it and does not load the next scene.
    /// </summary>
    public void SetFinishedCallback(Action callback)
    {
        _finishedCallback = callback;
    }

    private void Update()
    {
        // Once finishing starts, input and animator polling stop, so neither Next nor the pause
        // menu can fire during the curtain fade.
        if (_isFinishing)
            return;

        if (GameManager.S.showCutsceneTimeCode)
        {
            if (_startTime > -1.0f)
            {
                string strTimeCode = string.Format("{0:0.00}", Time.time - _startTime);
                MenuManager.S.GetSubtitleUI().ShowTutorialText(strTimeCode);
            }
            else
            {
                MenuManager.S.GetSubtitleUI().ShowTutorialText("Stopped");
            }
        }

        var currState = animator.GetCurrentAnimatorStateInfo(0);
        // The integer part of normalizedTime counts completed passes, so a value of 1.0 or more
        // means the state has played through at least once.
        if (!_isNextReady && currState.normalizedTime >= 1.0f)
        {
            Debug.Log(Time.time + " Next button visible, isEnd " + currState.IsTag(kAnimTag_End));
            if (_bottomBarUI != null)
            {
                // On a state tagged End, the prompt text changes to the continue text before it
                // appears.
                if (currState.IsTag(kAnimTag_End))
                {
                    _bottomBarOptions[0].textID = DialogController.S.continueTextID;
                    _bottomBarUI.SetDisplayOptions(null, _bottomBarOptions);
                }
                _bottomBarUI.SetVisible(true);
            }
            _isNextReady = true;
        }
        else if (_isNextReady)
        {
            // When confirmToContinue is off, this fires on the first ready frame, so states
            // advance as soon as they complete.
            if (InputManager.S.GetConfirmButton() || !confirmToContinue)
            {
                Debug.Log(Time.time + " Next button down, isEnd " + currState.IsTag(kAnimTag_End));
                animator.SetTrigger(kAnimTrigger_Next);
                _isNextReady = false;
                if (_bottomBarUI != null)
                {
                    _bottomBarUI.SetVisible(_isNextReady);
                }

                // currState was read before SetTrigger this frame, so the End check applies to the
                // state that just completed.
                if (currState.IsTag(kAnimTag_End))
                {
                    FinishCutscene();
                }
            }
        }
        else
        {
            // Pause is polled only while a state is still playing. The skip callback routes the
            // pause menu through the same one-shot FinishCutscene.
            var menuManager = MenuManager.S;
            var inputManager = InputManager.S;
            var numPlayers = inputManager.playerCount;
            for (var playerNum = 0; playerNum < numPlayers; playerNum++)
            {
                if (!menuManager.isMenuOpen && 
                    InputManager.S.GetButtonDown(InputActionID.Pause, playerNum))
                {
                    var menuInfo = menuManager.GetMenuInfo(MenuType.PauseCutscene);
                    var instance = menuInfo.GetInstance();
                    var pauseCutscene = instance.GetComponent<PauseCutsceneUI>();
                    pauseCutscene.SetSkipCallback(FinishCutscene);
                    menuManager.OpenMenu(instance);
                }
            }
        }   
    }

    private void OnMenuOpened()
    {
        var musicManager = MusicManager.S;
        musicManager.SetMusicPaused(true);
    }

    private void OnMenuClosed()
    {
        var musicManager = MusicManager.S;
        musicManager.SetMusicPaused(false);
    }

    private void FinishCutscene()
    {
        // The guard means a skip and an End advance together still start only one coroutine.
        if (!_isFinishing)
        {
            _isFinishing = true;
            StartCoroutine(FinishCoroutine());
        }
    }

    private IEnumerator FinishCoroutine()
    {
        HideSubtitle();

        var guiManager = GUIDisplayManager.S;
        var menuManager = MenuManager.S;
        menuManager.GetSubtitleUI().SetLetterboxEnabled(false);
        menuManager.onMenuOpened -= OnMenuOpened;
        menuManager.onMenuClosed -= OnMenuClosed;

        var curtainUI = guiManager.endCurtain;
        // The curtain fades in only if it is not already showing, and the coroutine waits on it
        // before hiding the animator object.
        if (!curtainUI.IsVisible())
        {
            yield return curtainUI.DefaultFadeIn();
        }

        animator.gameObject.SetActive(false);

        GameManager.S.FinishAnimatedCutscene();
        if (_finishedCallback != null)
        {
            _finishedCallback();
        }
        else
        {
            GameManager.S.LoadNextScene();
        }
    }    

    private void ShowSubtitle(string text)
    {
        // Only the first line shown goes through the objective display; later lines go through the
        // subtitle display.
        if (!_isTitleDisplayed)
        {
            _subtitleUI.ShowObjectiveText(string.Empty, text, objectiveFadeDuration, objectiveVisibleDuration);
            _isTitleDisplayed = true;
        }
        else
        {
            _subtitleUI.ShowSubtitle(text);
        }
    }

    public void ShowNextSubtitle()
    {
        if (_isFinishing)
            return;

        if (_conversation == null)
            InitSubtitles();

        if (_currDialogue != null)
        {
            // Only the first outgoing link is followed. At an entry with no links, _currDialogue
            // becomes null, and later calls do nothing.
            if (_currDialogue.outgoingLinks.Count > 0)
            {
                int destDialogueID = _currDialogue.outgoingLinks[0].destinationDialogueID;
                _currDialogue = _conversation.GetDialogueEntry(destDialogueID);
                ShowSubtitle(_currDialogue.DialogueText);
            }
            else
            {
                Debug.LogWarning("ShowNextSubtitle(): no more dialogue available");
                _currDialogue = null;
            }
        }
    }

    public void HideSubtitle()
    {
        // Unset until the first ShowNextSubtitle, e.g. when the cutscene is skipped before it.
        if (_subtitleUI != null)
        {
            _subtitleUI.HideSubtitle();
        }
    }

    /// <summary>
    /// The parameter shadows the musicPath field, which is left unchanged.
    /// </summary>
    public void PlayMusic(string musicPath)
    {
        var musicManager = MusicManager.S;
        musicManager.PlayMusic(musicPath);
    }

    public void StopMusic()
    {
        var musicManager = MusicManager.S;
        musicManager.StopMusic();
    }
}
