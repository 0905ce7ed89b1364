/*
 * Runs the title screen as a three-state flow: Intro, then Start (press any button), then Options
 * (a menu of modes and actions). During the intro, the TitleScreenCamera methods call the logo and
 * title methods; ShowTitleGroup moves the screen to Start, and player input is read only after
 * that. Awake prunes the options for the build and platform. Init starts the music and sets up the
 * camera once loading is done. While another menu is open, the canvas fades out and input is
 * ignored. A static instance lets other code ask whether the title screen is active, and it is
 * cleared when the level exits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TitleScreen : MonoBehaviour
{
  /// <summary>
  /// Set in Awake and cleared in ExitTitleScreen; isTitleScreenActive reads it.
  /// </summary>
  private static TitleScreen _instance = null;
  public static bool isTitleScreenActive
  {
    get { return _instance != null && _instance.isActiveAndEnabled; }
  }

  [Serializable]
  public enum TitleScreenState
  {
    Intro,
    Start,
    Options
  }

  [Serializable]
  public enum TitleScreenOptionType
  {
    Story,
    Tutorial,
    Endless,
    Settings,
    Demo,
    Quit,
    OpenFeedbackURL,
    OpenBugsURL
  }

  // NOTE: Only one of the default art and the bonus art will be shown
  public static bool bonusArtFlag = false;

  public Animator cameraAnimator;
  public GameObject cameraFocusPoint;
  public List<TitleScreenOption> options;
  public CanvasGroup canvasGroup;
  public float cameraZ = -20.0f;
  public float canvasFadeDuration = 1.0f;

  [Header("Logos")]
  public GameObject titleGroup;
  public FadeIn gutsLogoFade;
  public FadeIn humbleLogoFade;
  public FadeIn aegisLogoFade;
  public float logoDuration;

  [Header("UI")]
  public GameObject startParent;
  public GameObject optionsParent;
  public Color defaultColor;
  public Color selectedColor;
  public Color lockedColor;
  public GameObject ps4ControllerUIPrefab;
  public GameObject keyboardUIPrefab;
  public GameObject defaultArt;
  public GameObject bonusArt;

  /// <summary>
  /// Intro blocks all input in Update until ShowTitleGroup switches to Start.
  /// </summary>
  TitleScreenState currState = TitleScreenState.Intro;
  /// <summary>
  /// Index into options, which shrinks in Awake, so it always refers to the pruned list.
  /// </summary>
  int optionsIndex = 0;

  TopBarUI _topBarUI;
  FadeIn _startButtonFade;
  Coroutine _logoCoroutine;
  /// <summary>
  /// Id of the canvas fade tween that is running, or -1 when none is, so a new fade can cancel the
  /// old one.
  /// </summary>
  int _fadeTweenID = -1;

  [Header("Music")]
  public string mx_menuMusic = "event:/music/mus_title";

  [Serializable]
  public class TitleScreenOption
  {
    public TitleScreenOptionType optionType;
    public Text label;
    public string levelToLoad;
    public bool isLocked;
  }

  #region Awake() & Start() & OnEnable() & OnDisable()

  /// <summary>
  /// Options removed here are gone for the life of this component, so the menu indices and the
  /// navigation wrap-around use only the remaining entries.
  /// </summary>
  void Awake()
  {
    _instance = this;
    if (GameManager.S.isBackerBuild)
    {
      RemoveOption(TitleScreenOptionType.Tutorial);
      RemoveOption(TitleScreenOptionType.Endless);
    }
    if (!GameManager.S.IsFeedbackUrlEnabled())
    {
      RemoveOption(TitleScreenOptionType.OpenFeedbackURL);
      RemoveOption(TitleScreenOptionType.OpenBugsURL);
    }
    if (PlatformManager.IsConsolePlatform())
    {
      RemoveOption(TitleScreenOptionType.Quit);
    }

    // The start prompt's fade is cached; SetState skips the fades when startParent has no FadeIn.
    _startButtonFade = startParent.GetComponent<FadeIn>();
    if (cameraAnimator != null)
    {
      // The animator stays off until Init, so the camera animation, and the logo calls it
      // triggers, do not start while a level is still loading.
      cameraAnimator.enabled = false;
    }

    gutsLogoFade.gameObject.SetActive(false);
    humbleLogoFade.gameObject.SetActive(false);
    aegisLogoFade.gameObject.SetActive(false);
    titleGroup.SetActive(false);

    // Bonus art vs default art
    if (bonusArt != null)
    {
      defaultArt.SetActive(!bonusArtFlag);
      bonusArt.SetActive(bonusArtFlag);
      bonusArtFlag = false;
    }
  }

  /// <summary>
  /// Hides the option's label and removes it from the list; returns false when no option has that
  /// type.
  /// </summary>
  bool RemoveOption(TitleScreenOptionType optionType)
  {
    int optionIndex = options.FindIndex(opt => opt.optionType == optionType);
    if (optionIndex > -1)
    {
      options[optionIndex].label.gameObject.SetActive(false);
      options.RemoveAt(optionIndex);
      return true;
    }
    return false;
  }

  void Start()
  {
    // When a level is still loading, Init waits for LoadingCompleteEvent; otherwise it runs at
    // once.
    if (GameManager.S.IsLoadingLevel())
    {
      GameManager.S.LoadingCompleteEvent += Init;
    }
    else
    {
      Init();
    }
  }

  void Init()
  {
    // Unsubscribing here keeps Init from running again on a later loading-complete event.
    GameManager.S.LoadingCompleteEvent -= Init;
    GameManager.S.exitLevelEvent += ExitTitleScreen;

    if (!string.IsNullOrEmpty(mx_menuMusic))
    {
      MusicManager.S.PlayMusic(mx_menuMusic);
    }

    var cameraManager = CameraManager.S;
    // With an animator, the managed camera is switched off and the animation drives the view;
    // OnDisable switches it back on.
    if (cameraAnimator != null)
    {
      cameraManager.gameObject.SetActive(false);
      cameraAnimator.enabled = true;
    }
    else
    {
      cameraManager.InitializeCameraManager(false, cameraFocusPoint.transform, false, 0f, false);
      cameraManager.StopCameras();

      // Without an animator, the main camera is placed at the focus point's x and y, pulled back
      // to cameraZ.
      var cameraPosition = cameraFocusPoint.transform.position;
      cameraPosition.z = cameraZ;
      cameraManager.cameraMain.transform.position = cameraPosition;
    }

    MenuManager.S.SetResourceDisplaysActive(false);
  }

  void OnEnable()
  {
    // The state reset needs InputManager to exist, so a re-enabled title screen restarts at Intro
    // with the first option highlighted.
    var inputManager = InputManager.S;
    if (inputManager != null)
    {
      SetState(TitleScreenState.Intro);
      optionsIndex = 0;
      UpdateOptionLabelColors();
    }

    var menuManager = MenuManager.S;
    if (menuManager != null)
    {
      menuManager.onMenuOpened += OnMenuOpen;
      menuManager.onMenuClosed += OnMenuClosed;

      // The top bar is hidden while the title screen is shown; the reference is kept so OnDisable
      // can show it again.
      _topBarUI = menuManager.topBar;
      if (_topBarUI != null)
      {
        _topBarUI.gameObject.SetActive(false);
      }
    }
  }

  void OnDisable()
  {
    // Skipped during shutdown, when the managers it touches may already be gone.
    if (GameManager.isShuttingDown)
    {
      return;
    }

    if (_topBarUI != null)
    {
      _topBarUI.gameObject.SetActive(true);
      _topBarUI = null;
    }

    var menuManager = MenuManager.S;
    if (menuManager != null)
    {
      menuManager.onMenuOpened -= OnMenuOpen;
      menuManager.onMenuClosed -= OnMenuClosed;
    }

    if (CameraManager.S != null && cameraAnimator != null)
    {
      cameraAnimator.gameObject.SetActive(false);
      CameraManager.S.gameObject.SetActive(true);
    }
  }

  /// <summary>
  /// Destroys the title screen when the level exits and clears _instance, so isTitleScreenActive
  /// becomes false.
  /// </summary>
  void ExitTitleScreen(string ignore)
  {
    GameManager.S.exitLevelEvent -= ExitTitleScreen;

    if (_instance != null)
    {
      Destroy(_instance.gameObject);
      _instance = null;
    }
  }
  #endregion


  #region Logo Display

  public void ShowGutsLogo()
  {
    // Stops the logo that is still showing so that only one logo coroutine runs and _logoCoroutine
    // tracks it.
    if (_logoCoroutine != null)
    {
      StopCoroutine(_logoCoroutine);
    }
    _logoCoroutine = StartCoroutine(DisplayLogoCoroutine(gutsLogoFade));
  }

  public void ShowHumbleLogo()
  {
    if (_logoCoroutine != null)
    {
      StopCoroutine(_logoCoroutine);
    }
    _logoCoroutine = StartCoroutine(DisplayLogoCoroutine(humbleLogoFade));
  }

  /// <summary>
  /// Unlike the other two logos, this one is not timed: it fades in and stays.
  /// </summary>
  public void ShowAegisLogo()
  {
    aegisLogoFade.gameObject.SetActive(true);
    aegisLogoFade.DoFadeIn();
  }

  public void ShowTitleGroup()
  {
    titleGroup.SetActive(true);
    SetState(TitleScreenState.Start);
  }

  /// <summary>
  /// Example: fadeDuration 0.5 and logoDuration 2 start the fade-out at 2.5 s and hide the logo at
  /// 3.0 s.
  /// </summary>
  IEnumerator DisplayLogoCoroutine(FadeIn logoFade)
  {
    logoFade.gameObject.SetActive(true);
    logoFade.DoFadeIn();

    yield return new WaitForSeconds(logoFade.fadeDuration + logoDuration);

    logoFade.FadeOut();
    yield return new WaitForSeconds(logoFade.fadeDuration);

    logoFade.gameObject.SetActive(false);
    _logoCoroutine = null;
  }

  #endregion


  #region Canvas Fade

  /// <summary>
  /// Cancels any fade still running so that opening and closing quickly do not leave two tweens
  /// fighting over the alpha; ignoring time scale keeps the fade moving while the game is paused.
  /// </summary>
  void OnMenuOpen()
  {
    if (_fadeTweenID > -1)
    {
      LeanTween.cancel(_fadeTweenID);
    }

    var tween = LeanTween.alphaCanvas(canvasGroup, 0f, canvasFadeDuration);
    tween.setIgnoreTimeScale(true);
    tween.setOnComplete(OnFadeTweenComplete);
    _fadeTweenID = tween.id;
  }

  void OnMenuClosed()
  {
    if (_fadeTweenID > -1)
    {
      LeanTween.cancel(_fadeTweenID);
    }

    var tween = LeanTween.alphaCanvas(canvasGroup, 1f, canvasFadeDuration);
    tween.setIgnoreTimeScale(true);
    tween.setOnComplete(OnFadeTweenComplete);
    _fadeTweenID = tween.id;
  }

  void OnFadeTweenComplete()
  {
    _fadeTweenID = -1;
  }

  #endregion

  void Update()
  {
    // Ignore input while a menu is open, a level is loading or the intro is playing
    if (MenuManager.S.isMenuOpen 
      || GameManager.S.IsLoadingLevel() 
      || currState == TitleScreenState.Intro)
    {
      return;
    }

    var inputManager = InputManager.S;
    // The loop breaks after the first player who confirms or cancels, so only one action happens
    // per frame.
    for (int pl = 0; pl < inputManager.playerCount; pl++)
    {
      if (currState == TitleScreenState.Start)
      {
        // In Start any button from any player opens the options.
        if (inputManager.GetAnyButtonDown(pl))
        {
          Confirm();
          break;
        }
      }
      else
      {
        if (inputManager.GetButtonDown(inputManager.confirmActionID, pl))
        {
          Confirm();
          break;
        }
        else if (inputManager.GetButtonDown(inputManager.cancelActionID, pl))
        {
          Cancel();
          break;
        }
    
        // Each player's vertical axis moves the highlight in turn, so two players pushing at once
        // can move it twice in one frame.
        var offset = inputManager.GetPlayerAxisOffset(pl);
        MoveHighlight((int)offset.y);
      }
    }
  }

  void MoveHighlight(int yOffset)
  {
    if (currState != TitleScreenState.Options || yOffset == 0)
    {
      return;
    }
    // Subtracting means a positive (up) offset moves to a lower index. Example with 5 options:
    // index 0 pushed up gives -1, which wraps to 4. A single wrap step handles offsets no larger
    // than the option count.
    optionsIndex -= yOffset;

    int numOptions = options.Count;
    if (optionsIndex >= numOptions)
    {
      optionsIndex -= numOptions;
    }
    else if (optionsIndex < 0)
    {
      optionsIndex += numOptions;
    }

    UpdateOptionLabelColors();

    var musicManager = MusicManager.S;
    if (yOffset > 0)
    {
      musicManager.PlayShot(musicManager.sfx_cursorUpLeft);
    }
    else if (yOffset < 0.0)
    {
      musicManager.PlayShot(musicManager.sfx_cursorDownRight);
    }
  }

  void UpdateOptionLabelColors()
  {
    var numOptions = options.Count;
    for (int i = 0; i < numOptions; i++)
    {
      var titleOption = options[i];
      // The highlight wins over the locked colour, so a locked option under the cursor still shows
      // as selected.
      options[i].label.color = (i == optionsIndex) ? selectedColor : 
        titleOption.isLocked ? lockedColor : 
        defaultColor;
    }
  }

  void Confirm()
  {
    var musicManager = MusicManager.S;
    if (currState == TitleScreenState.Start)
    {
      musicManager.PlayShot(musicManager.sfx_confirm);
      SetState(TitleScreenState.Options);
      return;
    }

    if (currState == TitleScreenState.Options)
    {
      // A locked option only plays the invalid sound and does nothing else.
      var option = options[optionsIndex];
      if (option.isLocked)
      {
        musicManager.PlayShot(musicManager.sfx_invalid);
        return;
      }

      var menuManager = MenuManager.S;
      switch (option.optionType)
      {
        case TitleScreenOptionType.Story:
          // Story and Settings open a menu after a delay and play no confirm sound here.
          menuManager.DelayOpenMenu(MenuType.SaveLoadMenu);
          break;

        case TitleScreenOptionType.Tutorial:
          // The tutorial starts from reset initial data rather than from the player's save.
          DataManager.Instance.ResetToInitialData();
          LoadLevelAndDestroy(option.levelToLoad);
          musicManager.PlayShot(musicManager.sfx_confirm);
          break;

        case TitleScreenOptionType.Endless:
          DataManager.Instance.LoadEndlessModeData();
          LoadLevelAndDestroy(option.levelToLoad);
          musicManager.PlayShot(musicManager.sfx_confirm);
          break;

        case TitleScreenOptionType.Demo:
          string levelName = GetDemoLevelName(optionsIndex);
          DataManager.Instance.GenerateGameDataForLevel(levelName);
          GameManager.S.LoadDemoLevel(levelName);
          musicManager.PlayShot(musicManager.sfx_confirm);
          break;

        case TitleScreenOptionType.Settings:
          menuManager.DelayOpenMenu(MenuType.Settings);
          break;

        case TitleScreenOptionType.OpenFeedbackURL:
          Application.OpenURL("https://forms.example/feedback");
          break;

        case TitleScreenOptionType.OpenBugsURL:
          Application.OpenURL("https://forms.example/bugs");
          break;

        case TitleScreenOptionType.Quit:
          GameManager.Quit();
          break;
      }
    }
  }

  /// <summary>
  /// Takes the file name between the last '/' and the last '.': "Levels/Demo/Forest.unity" gives
  /// "Forest". With no '/', the start is 0.
  /// </summary>
  string GetDemoLevelName(int index)
  {
    var fullPath = DataManager.Instance.areaLevelData.demoLevels[index];
    int startIndex = fullPath.LastIndexOf("/") + 1;
    int endIndex = fullPath.LastIndexOf(".");
    return fullPath.Substring(startIndex, endIndex - startIndex);
  }

  void LoadLevelAndDestroy(string levelToLoad)
  {
    // The loading screen prefab depends on whether player 0 is using the keyboard.
    var touchPanel = InputManager.S.IsUsingKeyboard(0) ? keyboardUIPrefab : ps4ControllerUIPrefab;
    GameManager.S.LoadLevel(levelToLoad, loadingScreenPrefab: touchPanel);
  }

  void Cancel()
  {
    // Cancel does nothing in Start, so the player cannot back out past the start prompt.
    if (currState == TitleScreenState.Options)
    {
      SetState(TitleScreenState.Start);

      var musicManager = MusicManager.S;
      musicManager.PlayShot(musicManager.sfx_back);
    }
  }

  void SetState(TitleScreenState newState)
  {
    currState = newState;

    if (_startButtonFade != null)
    {
      if (currState == TitleScreenState.Start)
      {
        startParent.SetActive(true);
        _startButtonFade.DoFadeIn();
      }
      else if (currState != TitleScreenState.Intro)
      {
        _startButtonFade.FadeOut();
      }
    }

    optionsParent.SetActive(currState == TitleScreenState.Options);
  }
}
