/*
 * A menu lets a player choose another hero to switch to, recall, or set following or staying.
 * OpenMenu binds the menu to a hero, assigns HeroManager heroes to the choices by index, picks the
 * camera that tracks that hero, and can pause the game with a vignette. Update reads input each
 * frame until CloseMenu starts CloseCoroutine, which undoes that setup, waits a frame, hides the
 * menu, and only then acts on the hovered choice according to the final _mode. Cursor direction
 * selects choices 0 to 3, and the camera or an offscreen indicator follows the hovered hero. The
 * bottom bar's follow or unfollow label is rebuilt when the selection or follow state changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterMenu : MonoBehaviour
{
    public enum Mode
    {
        None,
        SwitchCharacter,
        ToggleCharacter,
        RecallCharacter
    }
    
    public List<CharacterMenuChoice> choices;
    public Color leaderOutlineColor = Color.white;
    public Color followerOutlineColor = Color.blue;
    public bool useVignette = true;
    public bool useOffscreenIndicator;
    public bool centerMenuOnHero;
    public InputActionID switchInputAction = InputActionID.Jump;
    public InputActionID toggleInputAction = InputActionID.Attack;

	[LocalizedTextIDAttribute]
	public string followTextID;

	[LocalizedTextIDAttribute]
	public string unfollowTextID;

    /// <summary>
    /// CloseCoroutine acts on this value; Update overwrites it, setting None after a single toggle
    /// or a cancel and SwitchCharacter on confirm.
    /// </summary>
    private Mode _mode = Mode.SwitchCharacter;
    private Hero _hero;
    /// <summary>
    /// Holds the last non-zero stick offset; zero offsets are ignored, so releasing the stick keeps
    /// the selection.
    /// </summary>
    private Vector2 _cursorOffset;
    private CharacterMenuChoice _currentChoice;
    private CameraMain _heroCamera;
    private OffscreenIndicator _offscreenIndicator;
    private bool _pauseGame;
    /// <summary>
    /// Set by CloseMenu; it blocks repeat closes and ends both Update handling and the paused
    /// camera loop.
    /// </summary>
    private bool _isClosing;
    private Coroutine _cameraCoroutine;

    private BottomBarDisplayOptions _bottomBarDisplayOptions;
    /// <summary>
    /// Template list that each bottom bar rebuild starts from; its option objects have their textID
    /// rewritten in place.
    /// </summary>
    private List<BottomBarDisplayOption> _originalOptions;
    private List<BottomBarDisplayOption> _currentOptions;

    public Hero hero
    {
        get { return _hero; }
    }

    public Mode mode
    {
        get { return _mode; }
    }

    public void OpenMenu(Hero hero, Mode mode, bool pauseGame)
    {
        _mode = mode;
        _hero = hero;
        _pauseGame = pauseGame;
        _isClosing = false;
        _cursorOffset = Vector2.zero;
        _currentChoice = null;

        UpdateBottomBar();
        gameObject.SetActive(true);

        var cameraManager = CameraManager.S;
        // The diagonal camera is used only when it is enabled and already focused on this hero;
        // otherwise the main camera is used.
        if (cameraManager.cameraDiagonal.enabled &&
            cameraManager.cameraDiagonal.poi == _hero.gameObject)
        {
            _heroCamera = cameraManager.cameraDiagonal;
        }
        else
        {
            _heroCamera = cameraManager.cameraMain;
        }

        if (useOffscreenIndicator)
        {
            var go = PoolManager.S.GetObject(HeroManager.S.offscreenIndicatorPrefab, Vector3.zero);
            _offscreenIndicator = go.GetComponent<OffscreenIndicator>();
        }
        MenuManager.S.GetTopBarUI().SetPortraitsActive(false);

        if(centerMenuOnHero)
        {
            transform.position = _hero.itemMenuPosition.position;
        }

        var _heroes = HeroManager.S.heroes;
        int numChoices = choices.Count;
        int numHeroes = _heroes.Count;
        for (int i = 0; i < numChoices; i++)
        {
            var choice = choices[i];
            // Choice i shows hero i, and extra choices get null and show empty; with four choices
            // and three heroes, choice 3 is empty.
            var h = i < numHeroes ? _heroes[i] : null;
            choice.SetHero(h, this);
            choice.SetSelected(false);
        }

        // Pushing the MENU state is matched by the pop in CloseCoroutine, and the vignette is
        // shown only while paused.
        if (pauseGame)
        {
            GameManager.S.PushGameState(GameStatuses.MENU);

            if (useVignette)
            {
                Singleton<DamageManager>.Instance.ShowScreenVignette(Color.black, false, false);
            }
        }

		MusicManager.S.PlayShot(MusicManager.S.sfx_menuOpen);
    }

    public void CloseMenu()
    {
        // Repeated calls during the one-frame close are ignored.
        if (_isClosing) { return; }
        _isClosing = true;
        StartCoroutine(CloseCoroutine());
    }

    IEnumerator CloseCoroutine()
    {
        if (_offscreenIndicator != null)
        {
            PoolManager.S.PutObject(HeroManager.S.offscreenIndicatorPrefab, _offscreenIndicator.gameObject);
            _offscreenIndicator = null;
        }

        MenuManager.S.GetTopBarUI().SetPortraitsActive(true);

        if (_pauseGame)
        {
            GameManager.S.PopGameState();
            // The paused camera loop exits on its own now that _isClosing is true; only the handle
            // is dropped here.
            _cameraCoroutine = null;

            if (useVignette)
            {
                Singleton<DamageManager>.Instance.HideScreenVignette();
            }
        }

		MusicManager.S.PlayShot(MusicManager.S.sfx_menuClose);

        yield return null;

        gameObject.SetActive(false);

        if (_hero != null)
        {
            var nextCharacter = _currentChoice != null ? _currentChoice.hero : null;
            if (_mode == Mode.SwitchCharacter)
            {
                // Switching needs a hovered hero that CanSwitchToCharacter allows; anything else,
                // including no selection, plays the invalid sound.
                if (nextCharacter != null && _hero.CanSwitchToCharacter(nextCharacter))
                {
                    _hero.SwitchCharacter(Directions.NONE, nextCharacter, false);
                }
                else
                {
                    MusicManager.S.PlayShot(MusicManager.S.sfx_invalid);
                }
            }
            else if (_mode == Mode.RecallCharacter && nextCharacter != null)
            {
                _hero.RecallCharacter(nextCharacter);
            }

            // Camera focus returns to this hero only if it is still player-controlled after any
            // switch above.
            if (_hero.IsControlledByPlayer())
            {
                _heroCamera.SetPoi(_hero.gameObject);
            }

			_hero.OnCharacterMenuClosed();

            // Update stops running once the object is inactive, so it never reads the cleared
            // hero.
            _hero = null;
            _heroCamera = null;
        }
    }

    void MoveCursor(Vector2 cursorOffset)
    {
        // A zero offset leaves the selection and camera unchanged.
        if (cursorOffset == Vector2.zero) { return; }

        _cursorOffset = cursorOffset;

        var prevChoice = _currentChoice;

        // Vertical is checked before horizontal: up is 0, right 1, down 2, left 3, so (0.5, 0.5)
        // selects choices[0]; at least four choices are needed.
        if (_cursorOffset.y > 0.0f)
        {
            _currentChoice = choices[0];
        }
        else if (_cursorOffset.x > 0.0f)
        {
            _currentChoice = choices[1];
        }
        else if (_cursorOffset.y < 0.0f)
        {
            _currentChoice = choices[2];
        }
        else if (_cursorOffset.x < 0.0f)
        {
            _currentChoice = choices[3];
        }
        else
        {
            _currentChoice = null;
        }

        // The highlight and bottom bar refresh only when the choice actually changes.
        if (_currentChoice != prevChoice)
        {
            if (prevChoice != null)
            {
                prevChoice.SetSelected(false);
            }

            if (_currentChoice != null)
            {
                _currentChoice.SetSelected(true);
            }

            UpdateBottomBar();
        }

        if (_heroCamera != null)
        {
            var currentHero = _currentChoice != null ? _currentChoice.hero : null;
            // With the indicator, the camera stays put and the indicator points at the hovered
            // hero, hiding over an empty slot; without it, the camera focuses the hovered hero and
            // an empty slot leaves it where it is.
            if (useOffscreenIndicator)
            {
                if (currentHero != null)
                {
                    _offscreenIndicator.gameObject.SetActive(true);
                    _offscreenIndicator.SetTarget(currentHero.transform);
                    _offscreenIndicator.SetBorderColor(Color.clear);
                }
                else
                {
                    _offscreenIndicator.gameObject.SetActive(false);
                }
            }
            else
            {
                if (currentHero != null)
                {
                    _heroCamera.SetPoi(currentHero.gameObject);

                    if(centerMenuOnHero)
                    {
                        transform.position = currentHero.itemMenuPosition.position;
                    }

                    // While paused, a single coroutine per opening calls the camera's ManualUpdate
                    // each frame.
                    if (_pauseGame && _cameraCoroutine == null)
                    {
                        _cameraCoroutine = StartCoroutine(UpdateCameraWhilePaused());
                    }
                }
            }
        }
    }

    IEnumerator UpdateCameraWhilePaused()
    {
        // The loop ends when the menu starts closing or this component is disabled.
        while (enabled && !_isClosing)
        {
            _heroCamera.ManualUpdate();
            yield return null;
        }
        _cameraCoroutine = null;
    }

    void Update()
    {
        // Input is handled only while not closing and while the menu's hero is player-controlled.
        if (_isClosing || !_hero.IsControlledByPlayer()) { return; }

        var input = InputManager.S;
        
        // Releasing any switch or toggle button closes the menu with the current mode.
        if (input.GetButtonUp(InputActionID.SwitchCharacterLeft) ||
            input.GetButtonUp(InputActionID.SwitchCharacterRight) ||
            input.GetButtonUp(InputActionID.ToggleCharacter))
        {
            CloseMenu();
        }
        else if (GameManager.S.IsToggleAllowed() && input.GetButtonDown(toggleInputAction))
        {
            // NOTE: Following/Unfollowing takes precedence over toggling all followers
            // It only switches back to toggle all mode when after unfollowing a follower.
            bool isToggleSingle = _currentChoice != null && 
                _currentChoice.hero != null && 
                !_currentChoice.hero.IsControlledByPlayer();

            if (isToggleSingle)
            {
                // With the mode set to None, closing after a single toggle neither switches nor
                // recalls.
                _mode = Mode.None;
                _currentChoice.ToggleFollowStay(_hero);
            }
            else
            {
                ToggleAll();
            }
            UpdateBottomBar();
        }
        else if (input.GetButtonDown(switchInputAction) || input.GetConfirmButton())
        {
            var hero = _currentChoice != null ? _currentChoice.hero : null;
            // Confirming over an empty slot, or over a hero that cannot be switched to, is ignored
            // and the menu stays open.
            if (hero != null)
            {
                if (_hero.CanSwitchToCharacter(hero))
                {
                    _mode = Mode.SwitchCharacter;
                    CloseMenu();
                }
            }
        }
        else if (input.GetCancelButton())
        {
            // Cancel closes without switching or recalling.
            _mode = Mode.None;
            CloseMenu();
        }
        else
        {
            var cursorOffset = input.GetPlayerAxisOffset(_hero.playerIndex);
            MoveCursor(cursorOffset);
        }
    }

    void ToggleAll()
    {
        // If the hero leads followers, all of them are dismissed; otherwise every follower in
        // range is gathered. After either, each choice redraws its state.
        if (_hero.IsLeadingFollowers())
        {
            _hero.RemoveAllFollowers(true);
			MusicManager.S.PlayShot(HeroManager.S.sfxWait);
        }
        else
        {
            _hero.AddAllFollowersInRange(true);
			MusicManager.S.PlayShot(HeroManager.S.sfxFollow);
        }

        foreach (var choice in choices)
        {
            choice.Refresh();
        }
    }

    void UpdateBottomBar()
    {
        // Initialised lazily; without a BottomBarDisplayOptions component, the bottom bar is never
        // touched.
        if (_bottomBarDisplayOptions == null)
        {
            _bottomBarDisplayOptions = GetComponent<BottomBarDisplayOptions>();
            if (_bottomBarDisplayOptions == null) { return; }

            _originalOptions = _bottomBarDisplayOptions.rightAlignedOptions;
            _currentOptions = new List<BottomBarDisplayOption>();
        }

        _currentOptions.Clear();
        foreach (var option in _originalOptions)
        {
            // Only options bound to toggleInputAction are relabelled, and they are dropped
            // entirely when toggling is not allowed.
            if (System.Array.IndexOf(option.inputActions, toggleInputAction) > -1)
            {
                // technically player1 only should be able to toggle all, but this makes the player1 bottom bar
                // show the correct toggle all/single state for the other heroes' toggle options
                if (!GameManager.S.IsToggleAllowed()) { continue; }

                bool isToggleSingle = _currentChoice != null && 
                    _currentChoice.hero != null && 
                    !_currentChoice.hero.IsControlledByPlayer();

                if (isToggleSingle)
                {
                    // The label names the action a press would take: unfollow for a hero already
                    // following, and, in the leader case, for a hero already leading followers.
                    option.textID = _currentChoice.hero.IsFollowingOthers() ? unfollowTextID : followTextID;
                }
                else
                {
                    option.textID = _hero.IsLeadingFollowers() ? unfollowTextID : followTextID;
                }
            }
            _currentOptions.Add(option);
        }
        _bottomBarDisplayOptions.rightAlignedOptions = _currentOptions;

        // The bar UI is pushed only while the menu object is active.
        if (gameObject.activeSelf)
        {
            var bottomBarUI = MenuManager.S.GetBottomBarUI();
            bottomBarUI.SetDisplayOptions(_bottomBarDisplayOptions.leftAlignedOptions, _bottomBarDisplayOptions.rightAlignedOptions);
        }
    }
}
