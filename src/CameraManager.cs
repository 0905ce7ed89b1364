/*
 * Keeps one CameraManager alive and drives two cameras, cameraMain and cameraDiagonal, switching
 * between one shared view and a split screen as the two focus heroes move apart. Start hooks
 * hero-switch and player-count events to SetCameras, and then a coroutine waits for heroes before
 * placing and snapping both cameras. While the status is NORMAL and the game is IN_GAME, each
 * frame decides whether splitting is allowed and calls CheckSplit or CheckMerge. Both compare the
 * hero separation with an ellipse sized from the quarter-screen extents. Focus requests queue
 * CameraFocusData and pan the active camera, and FinishFocus rebuilds the layout. Cutscene mode
 * pins GetActiveCamera to one camera until it is turned off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// MiddlePoint is one of the conditions under which UpdateIsSplitScreenAllowed permits a split;
/// multiplayer is the other.
/// </summary>
public enum CameraMode { SingleHero, MiddlePoint }

/// <summary>
/// 씬 내의 모든 카메라를 관리하는 컴포넌트 <para/>
/// </summary>
public class CameraManager : MonoBehaviour
{
    /// <summary>
    /// CameraManager의 static 인스턴스 참조
    /// </summary>
    public static CameraManager S;

    /// <summary>
    /// GameManager 싱글톤의 레퍼런스. <para/>
    /// 대부분의 참조에 쓰이므로 미리 캐싱. <para/>
    /// Awake에서 GameManager의 생성 여부를 모르므로, Start에서 할당한다.
    /// </summary>
    private GameManager gameManager;
    /// <summary>
    /// Cached in Start; Initialize polls its heroes list before any camera setup.
    /// </summary>
    private HeroManager heroManager;
    /// <summary>
    /// 일반 타일에 대한 처리를 담당하는 카메라
    /// </summary>
    public CameraMain cameraMain;
    /// <summary>
    /// 대각선 타일을 담당하는 카메라
    /// </summary>
    public CameraDiagonal cameraDiagonal;

    /// <summary>
    /// Found through the GUI display manager's gui camera in Start; SetPixelZoom copies each zoom
    /// change to it as well as to both game cameras.
    /// </summary>
    private PixelPerfectPerspectiveCamera PixelGUICamera;
    /// <summary>
    /// 카메라 매니저의 현재 상태
    /// </summary>
    public CameraStatuses cameraStatus;
    /// <summary>
    /// Tracks two hero transforms. It is the POI for both cameras when a split is allowed, and the
    /// shared target again after CheckMerge.
    /// </summary>
    public HeroMiddlePoint heroMiddlePoint;

    /// <summary>
    /// When set, SetCameras gives this to the active camera instead of heroMiddlePoint or player
    /// one's hero, and InitialCameraPoint leaves heroMiddlePoint's activity alone.
    /// </summary>
    private Transform defaultFocusPoint;    // 카메라의 기본 추적 대상

    /// <summary>
    /// 캐릭터 발사 시 카메라 흔들림 이펙트 적용 여부
    /// </summary>
    public bool isWeaponShakeEnabled;
    [Tooltip("Only shake the camera if weapon has full charge")]
    public bool cameraShakeOnFullChargeOnly = true;

    public bool isKickbackEnabled = true;
    public Vector2 kickbackMin = new Vector2(0.2f, -0.1f);
    public Vector2 kickbackMax = new Vector2(0.3f, 0.1f);
    public float kickbackSpeedOut = 5.0f;
    public float kickbackSpeedReturn = 4.0f;

    /// <summary>
    /// World-space size of the active camera's view at depth -minZ, set by UpdateScreenSize. The
    /// two quarters below become the ellipse semi-axes in CheckDistance.
    /// </summary>
    private Vector2 _screenSize;
    private float _screenWidthQuarter;
    private float _screenHeightQuarter;

    // 카메라 위치 및 분할 화면 처리용 
    private Transform[] cameraPois = new Transform[2];
    public CameraShakeParams defaultShakeParams;

    /// <summary>
    /// A point on the split ellipse. cameraMain gets it negated and cameraDiagonal as is. It is
    /// zero whenever the screen is not split.
    /// </summary>
    private Vector2 splitScreenOffset = Vector2.zero;
    /// <summary>
    /// Signed angle in radians from +x to pos1 - pos2, computed in CheckDistance and used by
    /// RotateCameraMask.
    /// </summary>
    private float cameraPointsAngle;
    /// <summary>
    /// Split threshold that each CheckDistance call recomputes. It is twice the ellipse radius in
    /// the heroes' direction, or the quarter width when the heroes coincide.
    /// </summary>
    private float checkDistance;

    private CameraMode _currentCameraMode;

    /// <summary>
    /// Slot 0 is paired with cameraMain and slot 1 with cameraDiagonal through SetFocusCamera in
    /// UpdateFocusHeroes.
    /// </summary>
    public Hero[] cameraFocusHero = new Hero[2];    // 0: 메인 카메라, 1: 서브 카메라

    /// <summary>
    /// Cached result of UpdateIsSplitScreenAllowed, refreshed in every Update and SetCameras call.
    /// </summary>
    private bool _isSplitScreenAllowed;
    /// <summary>
    /// Set per scene by InitializeCameraManager and required for any split.
    /// </summary>
    protected bool isAbleSplitScreenInScene = true;
    protected bool isAbleZoom = true;

    /// <summary>
    /// True while both cameras render a split. CheckSplit sets it; CheckMerge, SetCameras (when a
    /// split is not allowed) and InitializeCameraManager clear it.
    /// </summary>
    private bool isScreenSplit;

    /// <summary>
    /// While _cutsceneCamera is non-null, GetActiveCamera returns it. While the flag is on,
    /// GetIsScreenSplit reports false.
    /// </summary>
    protected bool _cutsceneModeEnabled;
    protected CameraMain _cutsceneCamera;

    private bool _useUnlitShaders;

    #region Properties

    public Vector2 screenSize { get { return _screenSize; } }
    public float screenWidthQuarter { get { return _screenWidthQuarter; } }
    public float screenHeightQuarter { get { return _screenHeightQuarter; } }

    /// <summary>
    /// The first CameraFocus call hands this list object to StartCameraPan. Later calls append to
    /// that same list.
    /// </summary>
    private List<CameraFocusData> _focusDataList = new List<CameraFocusData>();
    public List<CameraFocusData> focusDataList { get { return _focusDataList; } }
    /// <summary>
    /// Raised by FinishFocus after the status has returned to NORMAL.
    /// </summary>
    public event System.Action CameraFocusFinishedEvent;

    public CameraMode currentCameraMode { get { return _currentCameraMode; } }

    #endregion Properties

    void Awake()
    {
        // A second instance destroys its own GameObject and leaves the first one as S.
        if (S != null) Destroy(gameObject);
        else
        {
            // Unity only persists root objects, so a parented manager stays scene-bound.
            if (gameObject.transform.parent == null) { DontDestroyOnLoad(this); }
            S = this;
        }
    }

    // Use this for initialization
    void Start()
    {
        gameManager = GameManager.S;
        heroManager = HeroManager.S;

        if (GUIDisplayManager.S != null)
        {
            PixelGUICamera = GUIDisplayManager.S.guiCamera.GetComponent<PixelPerfectPerspectiveCamera>();
        }

        if (gameManager != null)
        {
            // A hero switch recomputes the focus heroes and the layout.
            gameManager.heroSwitchedEvent += OnHeroSwitched;
        }

        // A change in player count rebuilds the layout through SetCameras.
        InputManager.S.PlayerCountChangedEvent += SetCameras;

        StartCoroutine(Initialize());
    }

    private IEnumerator Initialize()
    {
        // Start()가 docksController의 Awake()보다 빨리 실행되므로, HeroManager에 영웅 목록이 초기화되는 것을 반드시 확인할 것
        while (heroManager.heroes.Count < 1) { yield return null; }

        // During a cutscene, SingleHero is forced without saving it. Otherwise SingleHero is
        // reapplied only if it is already current, which still runs SetCameras. MiddlePoint gets
        // its layout from InitialCameraPoint below.
        if (gameManager.currentGameStatus == GameStatuses.CUT_SCENE)
        {
            SetCameraMode(CameraMode.SingleHero, false);
        }
        else
        {
            if (_currentCameraMode == CameraMode.SingleHero)
            {
                SetCameraMode(CameraMode.SingleHero, false);
            }
        }

        // POIs must be chosen before snapping, or the cameras would jump to stale targets.
        InitialCameraPoint();

        cameraMain.SnapToPoiPos();	// 카메라 초기 위치로 바로 이동
        cameraDiagonal.SnapToPoiPos();	// 좌표 스냅 (카메라 매니저 Start()에서 실행되도록 둘 것)
        // Measured after the snap, so the size reflects the final active camera.
        UpdateScreenSize();
    }

    public void LoadPreferences(PlayerData playerData)
    {
        CameraMode mode = playerData.prefCameraMode;
        // If Start has already cached gameManager and the component is live, the mode is applied
        // now. Otherwise it is only stored, and Initialize reads it.
        if (this.isActiveAndEnabled && gameManager != null)
        {
            SetCameraMode(mode, false);
        }
        else
        {
            _currentCameraMode = mode;
        }
    }

    private void UpdateIsSplitScreenAllowed()
    {
        // && binds tighter than ||, so the first term is (MiddlePoint and switching allowed) or
        // multiplayer. All the other terms must hold too. Example: single player in SingleHero
        // gives false; two players with two heroes outside a cutscene give true.
        _isSplitScreenAllowed = (_currentCameraMode == CameraMode.MiddlePoint && GameManager.S.IsSwitchingAllowed() || InputManager.S.IsMultiplayer())
            && (GameManager.S.currentGameStatus != GameStatuses.CUT_SCENE)
            && (HeroManager.S.heroes.Count > 1)
            && isAbleSplitScreenInScene;

		UpdateNintendoSwitchShaders();
    }

    public bool IsSplitScreenAllowed()
    {
        return _isSplitScreenAllowed;
    }

    public void UpdateNintendoSwitchShaders()
    {
    }

	void Update ()
    {
        // 게임 흐름에 문제가 생겼을 때 나타나는 증상을 확인하기 위해 임시로 추가
        if (cameraStatus != CameraStatuses.NORMAL) { return; }
        // Split checks run only during normal play.
        if (gameManager.currentGameStatus != GameStatuses.IN_GAME) { return; }

        UpdateIsSplitScreenAllowed();

		// Both POIs are assigned in UpdateFocusHeroes; until then no split logic runs.
		if (_isSplitScreenAllowed && cameraPois[0] != null && cameraPois[1] != null)
		{
			if (isScreenSplit)
			{
				CheckMerge();
			}
			else
			{
				CheckSplit();
			}
			// Reapplied every frame because CheckDistance may move splitScreenOffset while the
			// split state is unchanged.
			cameraMain.SetSplitScreenOffset(-splitScreenOffset);
			cameraDiagonal.SetSplitScreenOffset(splitScreenOffset);
        }
    }

    /// <summary>
    /// Per-scene reset. It clears the split, sets the focus, initialises both cameras, picks POIs,
    /// zeroes the offsets and then snaps, so the scene opens at the POIs.
    /// </summary>
    public void InitializeCameraManager(bool isSplitScreenEnabled, Transform focusPoint, bool zoomableSetting, float initialZoomSize, bool constrainToRoomSize)
    {
        isScreenSplit = false;
        isAbleSplitScreenInScene = isSplitScreenEnabled;
        SetFocusPoint(focusPoint);

        cameraMain.InitializeCamera(zoomableSetting, initialZoomSize, constrainToRoomSize);
        cameraDiagonal.InitializeCamera(zoomableSetting, initialZoomSize, constrainToRoomSize);
        InitialCameraPoint();

        splitScreenOffset = Vector3.zero;

        cameraMain.SetSplitScreenOffset(splitScreenOffset);
        cameraDiagonal.SetSplitScreenOffset(splitScreenOffset);

        cameraMain.SnapToPoiPos();
        cameraDiagonal.SnapToPoiPos();
    }

    public void InitialCameraPoint()
    {
        if (defaultFocusPoint == null)
        {
            // With no default focus, the middle-point object exists only when there are at least
            // two heroes.
            heroMiddlePoint.gameObject.SetActive(heroManager.heroes.Count >= 2);
        }
        SetCameras();
    }

    public void SetCameraPosition(Vector3 cameraPosition)
    {
        Room currentRoom = RoomManager.S.currentRoom;
        if (currentRoom != null)
        {
            // Room bounds are pushed to both cameras before they are moved.
            SetCurrentRoom(currentRoom);
        }

        // Zoom is on only in the split-capable layout from SetCameras, so in single view the
        // position is left alone. When moved, each camera goes to its own maxZ depth.
        if (cameraMain.zoomEnabled)
        {
            cameraMain.transform.position = new Vector3(cameraPosition.x, cameraPosition.y, cameraMain.maxZ);
            cameraDiagonal.transform.position = new Vector3(cameraPosition.x, cameraPosition.y, cameraDiagonal.maxZ);
        }
    }

    public void SetCameraPoint(GameObject targetPoint)
    {
        cameraMain.SetPoi(targetPoint);
        cameraDiagonal.SetPoi(targetPoint);
    }

    public void EnableMiddlePoint(Transform target1, Transform target2)
    {
        heroMiddlePoint.SetPoints(target1, target2);
        heroMiddlePoint.enabled = true;
    }

    public void DisableMiddlePoint()
    {
        heroMiddlePoint.enabled = false;
    }

    private void UpdateScreenSize()
    {
        CameraMain cam = GetActiveCamera();
        // The viewport corners (0,0) and (1,1) are projected at distance -minZ. Example: corners
        // (-8,-4.5) and (8,4.5) give a size of 16x9 and quarters of 4 and 2.25.
        Vector2 min = cam.camera.ViewportToWorldPoint(new Vector3(0, 0, -cam.minZ));
        Vector2 max = cam.camera.ViewportToWorldPoint(new Vector3(1, 1, -cam.minZ));
        _screenSize = max - min;
        _screenHeightQuarter = _screenSize.y * .25f;
        _screenWidthQuarter = _screenSize.x * .25f;
    }

    private void CheckMerge()
    {
        // While split, the mask angle is refreshed every frame even if no merge happens.
        float dist = CheckDistance();
        RotateCameraMask();

        // Merge when the separation drops below the threshold: both cameras target the middle
        // point, the offsets are zeroed, and only the active camera stays visible.
        if (dist < checkDistance)
        {
            isScreenSplit = false;
            CameraMain cameraActive = GetActiveCamera();
            CameraMain cameraPassive = (cameraActive == cameraMain) ? cameraDiagonal : cameraMain;

            cameraActive.SetPoi(heroMiddlePoint.gameObject);
            cameraPassive.SetPoi(heroMiddlePoint.gameObject);

            splitScreenOffset = Vector3.zero;

            cameraActive.SetSplitScreenOffset(splitScreenOffset);
            cameraPassive.SetSplitScreenOffset(splitScreenOffset);

            cameraActive.SplitScreen(false);
            cameraActive.gameObject.SetActive(true);	// Active 카메라를 기본값으로
            cameraPassive.SplitScreen(false);
            // isScreenSplit is now false, so the passive camera is hidden.
            cameraPassive.gameObject.SetActive(isScreenSplit);

        }
    }

    private void CheckSplit()
    {
        float dist = CheckDistance();
        // Splits when the separation reaches the threshold. CheckDistance has just set both
        // splitScreenOffset and the angle that the mask rotation uses.
        if (dist >= checkDistance)
        {
            isScreenSplit = true;
            CameraMain cameraActive = GetActiveCamera();
            CameraMain cameraPassive = (cameraActive == cameraMain) ? cameraDiagonal : cameraMain;
            cameraActive.gameObject.SetActive(isScreenSplit);
            cameraPassive.gameObject.SetActive(isScreenSplit);
            RotateCameraMask();

            cameraActive.SplitScreen(true);
            cameraPassive.SplitScreen(true);
            cameraMain.SetSplitScreenOffset(-splitScreenOffset);
            cameraDiagonal.SetSplitScreenOffset(splitScreenOffset);
            // The passive camera starts at the active camera's position, so both halves begin from
            // the shared view.
            cameraPassive.transform.position = cameraActive.transform.position;
        }
    }

    /// <summary>
    /// 분할 화면이 적용되는지 확인 <para/>
    /// 두 영웅 간 거리가 화면 크기보다 멀어질 경우 분할 화면
    /// </summary>
    /// <returns></returns>
    private float CheckDistance()
    {
        Vector2 pos1;
        Vector2 pos2;

        // When split, the two camera centres are measured with their offsets removed. Otherwise
        // the two focus heroes are measured, and the shared active-camera offset cancels out in
        // pos1 - pos2.
        if (GetIsScreenSplit())
        {
            pos1 = (Vector2)cameraMain.transform.position - (Vector2)cameraMain.GetSplitScreenOffset();
            pos2 = (Vector2)cameraDiagonal.transform.position - (Vector2)cameraDiagonal.GetSplitScreenOffset();
        }
        else
        {
            // Both focus heroes are read. Update gets here only when cameraPois, which are
            // assigned alongside them, are both set.
            Hero main = cameraFocusHero[0];
            Hero sub = cameraFocusHero[1];
            CameraMain controlledCamera = GetActiveCamera();
            Vector2 cameraActualOffset = (Vector2)controlledCamera.GetActualOffset();
            pos1 = (Vector2)main.transform.position + cameraActualOffset;
            pos2 = (Vector2)sub.transform.position + cameraActualOffset;
        }

        Vector2 relativePoint = pos1 - pos2;
        float dist = relativePoint.magnitude;

        // For coincident positions, the threshold falls back to the quarter width and 0 is
        // returned. A positive threshold is never reached, and the angle and offset keep their old
        // values.
        if (dist == 0)
        {
            checkDistance = screenWidthQuarter;
            return 0;
        }
        Vector2 unitVector = relativePoint.normalized;
        cameraPointsAngle = DirectionUtil.GetSignedAngleRad(Vector2.right, unitVector);

        Vector2 pointOnEllipse = GetPointOnEllipse(screenWidthQuarter, screenHeightQuarter, relativePoint.x, relativePoint.y);    // 0부터 반시계
        // The general branch of GetPointOnEllipse returns a non-negative y, so a negative angle
        // moves the point to the lower half.
        if (cameraPointsAngle < 0 && pointOnEllipse.y > 0)
            pointOnEllipse.y *= -1;

        // Example: quarters of 4 and 2.25 with heroes 10 apart horizontally give the point (4,0)
        // and a threshold of 8, so they split. Stacked vertically, the point is (0,2.25) and the
        // threshold 4.5.
        checkDistance = pointOnEllipse.magnitude * 2;

        if (dist >= checkDistance)
        {
            // The offset changes only when the split threshold is met; otherwise it keeps its last
            // value.
            splitScreenOffset = pointOnEllipse;
        }
        return dist;
    }

    private Vector2 GetPointOnEllipse(float a, float b, float x0, float y0)
    {
        // Near the axes the ray meets the ellipse at a vertex, which avoids the general formula.
        if (Mathf.Abs(x0) < 0.01f)
        {
            return new Vector2(0, Mathf.Sign(y0) * b);
        }
        if (Mathf.Abs(y0) < 0.01f)
        {
            return new Vector2(Mathf.Sign(x0) * a, 0);
        }

        float a2 = a * a;
        float b2 = b * b;
        // Intersection of the ray through (x0,y0) with x²/a²+y²/b²=1. Example: a=4, b=2.25 and
        // (3,3) give a denominator of sqrt(144+45.56)≈13.77, x1≈27/13.77≈1.96, and y1≈1.96 from
        // the ellipse equation.
        float x1 = a * b * x0 / Mathf.Sqrt(a2 * y0 * y0 + b2 * x0 * x0);
        float y1 = Mathf.Sqrt((1 - (x1 * x1 / a2)) * b2);
        return new Vector2(x1, y1);
    }

    private void RotateCameraMask()
    {
        // Both masks get the same z rotation, converted from radians to degrees.
        Vector3 angles = new Vector3(0, 0, cameraPointsAngle * Mathf.Rad2Deg);
        cameraMain.cameraMask.transform.localEulerAngles = angles;
        cameraDiagonal.cameraMask.transform.localEulerAngles = angles;
    }

    public void SetCutsceneModeEnabled(bool cutsceneModeEnabled, Transform cutsceneSource = null)
    {
        // A repeated request with the same value does nothing.
        if (_cutsceneModeEnabled == cutsceneModeEnabled) return;
        _cutsceneModeEnabled = cutsceneModeEnabled;

        if (cutsceneModeEnabled)
        {
            // With a source and both cameras enabled, the nearer camera is used. On equal
            // distances, cameraMain is kept. Otherwise cameraMain is used if it is enabled, else
            // cameraDiagonal.
            if (cutsceneSource != null && cameraMain.camera.isActiveAndEnabled && cameraDiagonal.camera.isActiveAndEnabled)
            {
                float mainDist = Vector2.Distance(cameraMain.transform.position, cutsceneSource.position);
                float diagDist = Vector2.Distance(cameraDiagonal.transform.position, cutsceneSource.position);
                _cutsceneCamera = mainDist > diagDist ? cameraDiagonal : cameraMain;
            }
            else
            {
                _cutsceneCamera = cameraMain.camera.isActiveAndEnabled ? cameraMain : cameraDiagonal;
            }

            // In a split, the other camera is hidden and this one drops its mask and offset. When
            // a source is given, it also aims at the source.
            if (isScreenSplit)
            {
                CameraMain cameraPassive = (_cutsceneCamera == cameraMain) ? cameraDiagonal : cameraMain;
                cameraPassive.gameObject.SetActive(false);

                _cutsceneCamera.cameraMask.SetActive(false);
                _cutsceneCamera.SetSplitScreenOffset(Vector2.zero);

                if (cutsceneSource != null)
                {
                    _cutsceneCamera.SetPoi(cutsceneSource.gameObject);
                }
            }

            _cutsceneCamera.SetTemporaryOffsetX(0);
            _cutsceneCamera.SetTemporaryOffsetY(0);
        }
        else
        {
            // Any focus pan that is still running, paused or not yet NORMAL is cancelled before
            // the view is restored.
            if (cameraStatus != CameraStatuses.NORMAL || _cutsceneCamera.IsPanning() || _cutsceneCamera.isCameraPanPaused)
            {
                Debug.LogWarning("Camera focus is still active, cancelling");
                CancelCameraFocus();
            }

            if (isScreenSplit)
            {
                _cutsceneCamera.SetPoi(heroMiddlePoint.gameObject);
                // A camera hidden during the cutscene is snapped to its POI, and then CheckMerge
                // decides whether the split still holds.
                if (!cameraMain.gameObject.activeSelf)
                {
                    cameraMain.SnapToPoiPos();
                    CheckMerge();
                }
                if (!cameraDiagonal.gameObject.activeSelf)
                {
                    cameraDiagonal.SnapToPoiPos();
                    CheckMerge();
                }
            }

            // Cleared before the mode is reverted, so GetActiveCamera falls back to the hero-based
            // choice.
            _cutsceneCamera = null;
            RevertCameraMode();

            // Without a split, MiddlePoint mode needs its middle-point activity and POIs set up
            // again.
            if (!isScreenSplit && _currentCameraMode == CameraMode.MiddlePoint)
            {
                InitialCameraPoint();
            }

            SetCameras();
        }
    }

    private void RevertCameraMode()
    {
        // Restores the saved preference without writing it back.
        CameraMode revertMode = DataManager.Instance.playerData.prefCameraMode;
        SetCameraMode(revertMode, false);
    }

    /// <summary>
    /// 카메라가 바라볼 영역, 분할 화면 여부 결정 <para/>
    /// 멀티플레이어 여부 및 카메라 설정에 따라 게임 내 카메라 세팅
    /// </summary>
    public void SetCameraMode(CameraMode newMode, bool setPlayerPrefs)
    {
        // The mode field, the saved preference and the SingleHero POI change only on a real
        // change. SetCameras runs either way, so an equal mode still refreshes the layout.
        if (_currentCameraMode != newMode)
        {
            _currentCameraMode = newMode;

            if (setPlayerPrefs)
            {
                DataManager.Instance.SetCameraMode(_currentCameraMode);
            }

            if (newMode == CameraMode.SingleHero && cameraFocusHero[0] != null)
            {
                cameraMain.SetPoi(cameraFocusHero[0].gameObject);
            }
        }

        SetCameras();
    }

    private void OnHeroSwitched(Hero controlledHero)
    {
        // The focus heroes are rebuilt from GameManager player info, not from the argument.
        UpdateFocusHeroes();
        SetCameras();
    }

    private void UpdateFocusHeroes()
    {
        GameManager.PlayerInfo pInfo1 = GameManager.S.GetPlayerInfo(0);
        Hero player1Hero = pInfo1.currHero;

        // Nothing changes until player one controls a hero.
        if (player1Hero == null) { return; }

        Hero secondaryHero = null;
        // In multiplayer, slot 0 is player one's hero and slot 1 is player two's.
        if (InputManager.S.IsMultiplayer() && heroManager.heroes.Count > 1)
        {
            secondaryHero = gameManager.GetPlayerInfo(1).currHero;
            cameraFocusHero[0] = player1Hero;
            cameraFocusHero[1] = secondaryHero;
        }
        else
        {
            // In single player, the other hero is the previous hero if it differs, else heroes[1].
            if (pInfo1.prevHero != null && pInfo1.prevHero != player1Hero)
            {
                secondaryHero = pInfo1.prevHero;
            }
            else if (heroManager.heroes.Count > 1)
            {
                secondaryHero = heroManager.heroes[1];
            }

            // The hero nearer cameraMain takes slot 0, so cameraMain keeps the hero it is already
            // closest to. Example: main at (0,0), player at (10,0), other at (2,0) puts the other
            // hero in slot 0.
            if (_isSplitScreenAllowed)
            {
                Vector2 mainCamPos = cameraMain.transform.position;
                bool mainCamOnPlayerOne = Vector2.Distance(mainCamPos, player1Hero.transform.position) < Vector2.Distance(mainCamPos, secondaryHero.transform.position);
                cameraFocusHero[0] = mainCamOnPlayerOne ? player1Hero : secondaryHero;
                cameraFocusHero[1] = mainCamOnPlayerOne ? secondaryHero : player1Hero;
            }
            else
            {
				// Without a split, player one goes to slot 0 only while cameraMain's object is
				// active.
				bool mainCamEnabled = cameraMain.gameObject.activeSelf;
				cameraFocusHero[0] = mainCamEnabled ? player1Hero : secondaryHero;
                cameraFocusHero[1] = mainCamEnabled ? secondaryHero : player1Hero;
            }
        }

        if (cameraFocusHero[0] != null)
        {
            // Assigning the focus camera is what GetActiveCamera later reads through player one's
            // hero.
            cameraPois[0] = cameraFocusHero[0].transform;
            cameraFocusHero[0].SetFocusCamera(cameraMain);
        }

        if (cameraFocusHero[1] != null)
        {
            cameraPois[1] = cameraFocusHero[1].transform;
            cameraFocusHero[1].SetFocusCamera(cameraDiagonal);
        }

        if (player1Hero != null && secondaryHero != null)
        {
            heroMiddlePoint.SetPoints(cameraPois[0], cameraPois[1]);
        }
    }

    /// <summary>
    /// 카메라가 바라볼 영역, 분할 화면 여부 결정 <para/>
    /// 멀티플레이어 여부 및 카메라 설정에 따라 게임 내 카메라 세팅
    /// </summary>
    public void SetCameras()
    {
        bool prevIsSplitScreenAllowed = _isSplitScreenAllowed;   // IsSplitScreenAllowed 상태 확인용
        UpdateIsSplitScreenAllowed();

        // The focus heroes are filled lazily on the first layout pass.
        if (cameraFocusHero[0] == null || cameraFocusHero[1] == null)
        {
            UpdateFocusHeroes();
        }

        // The active camera is chosen before any activation changes below.
        CameraMain activeCamera = GetActiveCamera();
        CameraMain inactiveCamera = activeCamera == cameraMain ? cameraDiagonal : cameraMain;

        // Split-capable layout: zoom is on, the middle point runs, and the active camera targets
        // the default focus or the middle point.
        if (_isSplitScreenAllowed && (heroManager.heroes.Count >= 2))
        {
            cameraMain.zoomEnabled = true;
            cameraDiagonal.zoomEnabled = true;
            heroMiddlePoint.enabled = true;
            if (defaultFocusPoint != null)
            {
                activeCamera.SetPoi(defaultFocusPoint.gameObject);
            }
            else
            {
                activeCamera.SetPoi(heroMiddlePoint.gameObject);
            }

            if (_isSplitScreenAllowed)
            {
                inactiveCamera.SetPoi(heroMiddlePoint.gameObject);
            }
        }
        else
        {
            // Single-view layout: the default focus or player one's hero is the target, and zoom
            // and the middle point are off.
            if (defaultFocusPoint != null)
            {
                activeCamera.SetPoi(defaultFocusPoint.gameObject);
            }
            else
            {
                Hero cameraHero = gameManager.GetPlayerInfo(0).currHero;
                if (cameraHero != null) { activeCamera.SetPoi(cameraHero.gameObject); }
                else { Debug.LogWarning("No defaultFocusPoint or hero for camera to target. Is this a test scene?"); }
            }

            cameraMain.zoomEnabled = false;
            cameraDiagonal.zoomEnabled = false;
            heroMiddlePoint.enabled = false;
        }

        // Remeasured because the active camera or its zoom may have changed.
        UpdateScreenSize();

        if (_isSplitScreenAllowed)
        {
            heroMiddlePoint.SetPoints(cameraPois[0], cameraPois[1]);
            // Only an unsplit view is tested here; an existing split is left to CheckMerge in
            // Update.
            if (!isScreenSplit) CheckSplit();	// 분할 화면 상황인 경우 현재 설정 무시
        }
        else
        {
            isScreenSplit = false;
            splitScreenOffset = Vector3.zero;
        }

        // Camera.main resolves to the camera tagged MainCamera, which is kept on the active one.
        activeCamera.gameObject.tag = "MainCamera";
        inactiveCamera.gameObject.tag = "Untagged";

        // Captured before it is forced on, so a freshly enabled camera can be detected.
        bool prevActive = activeCamera.gameObject.activeSelf;
        activeCamera.gameObject.SetActive(true);
        inactiveCamera.gameObject.SetActive(isScreenSplit);

        inactiveCamera.cameraMask.SetActive(isScreenSplit);
        activeCamera.cameraMask.SetActive(isScreenSplit);

        cameraMain.SetSplitScreenOffset(-splitScreenOffset);
        cameraDiagonal.SetSplitScreenOffset(splitScreenOffset);

        if (isScreenSplit)
        {
            // Both cameras snap when split becomes newly allowed while the view is split.
            if (!prevIsSplitScreenAllowed && _isSplitScreenAllowed)
            {
                cameraMain.SnapToPoiPos();
                cameraDiagonal.SnapToPoiPos();
            }
        }
        else
        {
            // A camera that was just turned on takes the other camera's position and resumes from
            // the view that was showing.
            if (!prevActive)
            {
                activeCamera.transform.position = inactiveCamera.transform.position;
            }
        }
    }

    /// <summary>
    /// 카메라의 기본 추적 대상을 지정한다.
    /// </summary>
    public void SetFocusPoint(Transform target)
    {
        defaultFocusPoint = target;
    }

    public CameraMain CameraFocus(CameraFocusData targetData, bool ignoreTimeScale = false)
    {
        // The first request sets LERPING (Update then returns early), hides the second camera and
        // the mask if they are showing, and starts the pan. Later requests only queue.
        if (_focusDataList.Count == 0)
        {
            _focusDataList.Add(targetData);
            cameraStatus = CameraStatuses.LERPING;

            CameraMain camera = GetActiveCamera();
            CameraMain otherCamera = (camera == cameraMain) ? cameraDiagonal : cameraMain;

            if (otherCamera.camera.isActiveAndEnabled)
            {
                camera.cameraMask.SetActive(false);
                otherCamera.gameObject.SetActive(false);
            }

            camera.SetTemporaryOffsetX(0);
            camera.StartCameraPan(_focusDataList, ignoreTimeScale);    // 카메라 이동은 액티브 카메라에 적용
            return camera;
        }
        else
        {
            _focusDataList.Add(targetData);
            return GetActiveCamera();
        }
    }

    public void CameraFocusReturn()
    {
        if (_focusDataList.Count == 0)
        {
            Debug.LogWarning("CameraFocusReturn: nothing is being focused");
            return;
        }

        CameraMain cam = GetActiveCamera();
        // Nothing happens unless the active camera is panning.
        if (!cam.IsPanning()) { return; }

        if (cam.isCameraPanPaused)
        {
            // A paused pan moves on to the next point. Otherwise the first entry with a negative
            // focusTime, such as the -1 used by SkippableCameraFocusCoroutine, gets 0; only that
            // one entry changes.
            cam.MoveToNextFocusPoint();
        }
        else
        {
            foreach (CameraFocusData focusData in _focusDataList)
            {
                if (focusData.focusTime < 0)
                {
                    focusData.focusTime = 0;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// 특정 지점 카메라 포커싱을 취소하고 원래 카메라 상태로 되돌린다.
    /// </summary>
    public void CancelCameraFocus()
    {
        // Both cameras are cancelled because the focus may have started on either one.
        _focusDataList.Clear();
        cameraMain.CancelFocus();
        cameraDiagonal.CancelFocus();

        FinishFocus();
    }

    public void FinishFocus()
    {
        // Returning to NORMAL lets Update run its split checks again. The layout is rebuilt only
        // during play, and the event fires last.
        cameraStatus = CameraStatuses.NORMAL;

        if (gameManager.currentGameStatus == GameStatuses.IN_GAME)
        {
            SetCameras();
        }

        if (CameraFocusFinishedEvent != null)
        {
            CameraFocusFinishedEvent();
        }
    }

    public IEnumerator SkippableCameraFocusCoroutine(Transform focusPoint, System.Action targetReachedCallback, System.Action focusCancelledCallback)
    {
        EnemyLevel el = (EnemyLevelManager.S != null) ? EnemyLevelManager.S.enemyLevel : null;
        if (el != null) { el.SetSkipUIVisible(true); }

        CameraFocusData targetData = new CameraFocusData();
        targetData.focusPoint = focusPoint;
        // The target is set with focusTime -1 and ignores timescale.
        targetData.focusTime = -1;
        targetData.focusPointCallback = targetReachedCallback;

        gameManager.StartCameraCutScene(focusPoint);
        CameraFocus(targetData, true);

        var inputManager = InputManager.S;
        // Loops each frame until the status returns to NORMAL. The cancel button runs the cancel
        // callback first, and then CancelCameraFocus, which sets NORMAL and ends the loop.
        while (cameraStatus != CameraStatuses.NORMAL)
        {
            yield return null;

            if (inputManager.GetCancelButtonAnyPlayer())
            {
                if (focusCancelledCallback != null) { focusCancelledCallback(); }
                CancelCameraFocus();
            }
        }

        // The cutscene is closed and the skip UI hidden on both completion and cancel.
        gameManager.FinishCameraCutScene();
        if (el != null) { el.SetSkipUIVisible(false); }
    }

    public void DisableSubCamera()
    {
    }

    public void SetPixelZoom(int zoomSize)
    {
        cameraMain.SetPixelZoom(zoomSize);
        cameraDiagonal.SetPixelZoom(zoomSize);

        PixelGUICamera.pixelZoom = zoomSize;
        PixelGUICamera.pixelZoomChanged = true;
    }

    public bool GetIsScreenSplit()
    {
        // Reports false during cutscene mode even if isScreenSplit is still true.
        return isScreenSplit && !_cutsceneModeEnabled;
    }

    public bool IsPointVisible(Vector2 point)
    {
        CameraMain activeCamera = GetActiveCamera();
        CameraMain otherCamera = (activeCamera == cameraMain) ? cameraDiagonal : cameraMain;
        // The second camera counts only while the split is reported.
        return activeCamera.IsPointVisible(point) || (GetIsScreenSplit() && otherCamera.IsPointVisible(point));
    }

    public CameraMain GetActiveCamera()
    {
        // Priority: the cutscene camera, then the focus camera of player one's hero, then
        // whichever of the two objects is active, with cameraMain first.
        if (_cutsceneCamera != null)
        {
            return _cutsceneCamera;
        }

        Hero mainHero = gameManager.GetPlayerInfo(0).currHero;
        if (mainHero != null && mainHero.focusCamera != null)
        {
            return mainHero.focusCamera;
        }

        return cameraMain.gameObject.activeSelf ? cameraMain : cameraDiagonal;
    }

    /// <summary>
    /// 주어진 종합 좌표와 카메라의 거리가 가장 가까운 카메라를 return한다. <para/>
    /// 카메라가 분할된 경우 두 개의 카메라 중 가까운 카메라가 return된다.
    /// </summary>
    /// <param name="targetPos"></param>
    /// <returns></returns>
    public CameraMain GetClosestActiveCamera(Vector2 targetPos)
    {
        // Uses isScreenSplit directly and compares squared distances. On a tie, cameraDiagonal is
        // returned.
        if (isScreenSplit)
        {
            float distToMain = (targetPos - (Vector2)cameraMain.transform.position).sqrMagnitude;
            float distToDiagonal = (targetPos - (Vector2)cameraDiagonal.transform.position).sqrMagnitude;
            return (distToMain < distToDiagonal) ? cameraMain : cameraDiagonal;
        }

        return GetActiveCamera();
    }

    public void StopCameras()
    {
        cameraMain.isCameraStop = true;
        cameraDiagonal.isCameraStop = true;
        heroMiddlePoint.enabled = false;
    }

    public void ResumeGame()
    {
        cameraMain.isCameraStop = false;
        cameraDiagonal.isCameraStop = false;

        var heroes = HeroManager.S.heroes;
        if (heroes.Count >= 2)
        {
            // The middle point is re-enabled with the current POIs, or the first two heroes where
            // a POI is missing.
            heroMiddlePoint.SetPoints(cameraPois[0] != null ? cameraPois[0] : heroes[0].transform, cameraPois[1] != null ? cameraPois[1] : heroes[1].transform);
            heroMiddlePoint.enabled = true;
        }
    }

    public void SetBlackBG(bool setting)
    {
        // Fade in starts from transparent white with the backgrounds enabled. Fade out starts from
        // opaque white.
        if (setting)
        {
            Color targetColor = new Color(1, 1, 1, 0);
            cameraMain.blackBG.color = targetColor;
            cameraDiagonal.blackBG.color = targetColor;
            cameraMain.blackBG.enabled = setting;
            cameraDiagonal.blackBG.enabled = setting;
            StartCoroutine(FadeCameraBG(1.0f, setting));
        }
        else
        {
            cameraMain.blackBG.color = Color.white;
            cameraDiagonal.blackBG.color = Color.white;
            StartCoroutine(FadeCameraBG(1.0f, setting));
        }
    }

    private IEnumerator FadeCameraBG(float fadeTime, bool isFadeIn)
    {
        float startTime = Time.time;
        float alphaPercent;
        Color color = new Color(1, 1, 1, 0);
        while (Time.time - startTime < fadeTime)
        {
            // Alpha is the elapsed fraction, inverted for fade out. Example: 0.25s into a 1s fade
            // gives 0.25 in and 0.75 out.
            alphaPercent = (Time.time - startTime) / fadeTime;
            if (!isFadeIn)
            {
                alphaPercent = 1 - alphaPercent;
            }
            color.a = alphaPercent;
            cameraMain.blackBG.color = color;
            cameraDiagonal.blackBG.color = color;

            yield return null;
        }

        // The backgrounds are disabled only after a fade out.
        if (!isFadeIn)
        {
            cameraMain.blackBG.enabled = false;
            cameraDiagonal.blackBG.enabled = false;
        }
    }

    public bool CheckCameraOnOneSide(float checkValue, Directions checkDirection)
    {
        switch (checkDirection)
        {
            case Directions.RIGHT:
                // True if cameraMain, or cameraDiagonal while split, lies past checkValue.
                // Example: RIGHT with value 5, main at x 3 and diagonal at x 7 gives true only
                // when split. Other directions always give true.
                return cameraMain.transform.position.x > checkValue || (isScreenSplit && cameraDiagonal.transform.position.x > checkValue);
            case Directions.LEFT:
                return cameraMain.transform.position.x < checkValue || (isScreenSplit && cameraDiagonal.transform.position.x < checkValue);
            default:
                return true;
        }
    }

    public void SetCurrentRoom(Room room)
    {
        cameraMain.SetCurrentRoom(room);
        cameraDiagonal.SetCurrentRoom(room);
    }

    public void SetCameraStop(bool bStop)
    {
        // The middle point runs only when not stopped and there are at least two heroes.
        heroMiddlePoint.enabled = !bStop && !(heroManager.heroes.Count < 2);
        cameraMain.isCameraStop = bStop;
        cameraDiagonal.isCameraStop = bStop;
    }
}
