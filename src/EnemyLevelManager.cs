/*
 * Tracks every registered enemy in a level, keeps enemies in the same whole-number y row drawn in
 * a distinct front-to-back order with slight darkening, and switches enemies on or off by distance
 * from the cameras. RegisterEnemy and UnregisterEnemy keep _allEnemies, _tdEnemies and the row map
 * in step and notify the assigned EnemyLevel. Update alternates frames: even frames re-sort dirty
 * rows, odd frames prune destroyed enemies, kill tower-defense enemies outside the room and apply
 * the distance check. Tower-defense calls are forwarded to enemyLevel, which AssignEnemyLevel must
 * set first. On level exit, or a menu opening after the game ends, all enemies are destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnemyLevelManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; OnDestroy clears it only if it still points at this
    /// instance.
    /// </summary>
    public static EnemyLevelManager S;

    /// <summary>
    /// Multiplied by CameraManager.S.screenSize.x each odd frame; e.g. 2 with a screen width of 20
    /// gives a range of 40 units. A value of 0 makes IsInRange return true for every point.
    /// </summary>
    [Tooltip(
        "If greater than 0, disable enemies beyond this distance from the camera to improve performance. Distance is in screen widths, ex. 1 == one screen width."
    )]
    public float deactivateEnemyDistance = 2;

    public EnemyLevel enemyLevel;
    /// <summary>
    /// Keys are the floor of an enemy's y position, so y 3.7 goes in row 3 and y -0.2 in row -1.
    /// UnregisterEnemy does not touch these lists; destroyed entries are dropped in
    /// UpdateEnemySortingOrder.
    /// </summary>
    private Dictionary<int, List<Enemy>> yPosToEnemiesList = new Dictionary<int, List<Enemy>>();
    protected List<Enemy> _allEnemies = new List<Enemy>();
    protected List<Enemy> _tdEnemies = new List<Enemy>();
    /// <summary>
    /// Set when an enemy is added to a row; rows are only re-sorted while this is true.
    /// </summary>
    private bool isEnemiesListDirty;

    /// <summary>
    /// These four are cached by UpdateActiveEnemies and read by IsInRange, so outside callers get
    /// the camera positions of the last odd frame.
    /// </summary>
    private float disableDistance;
    private Vector2 cameraPos;
    private bool checkCam2;
    private Vector2 cameraPos2;

    public List<Enemy> allEnemies
    {
        get { return _allEnemies; }
    }

    public List<Enemy> tdEnemies
    {
        get { return _tdEnemies; }
    }

    void Awake()
    {
        if (S == null)
        {
            S = this;
        }
    }

    void Start()
    {
        MenuManager.S.onMenuOpened += OnMenuOpened;
        GameManager.S.exitLevelEvent += OnExitLevel;
    }

    void OnDestroy()
    {
        if (S == this)
            S = null;

        if (MenuManager.S != null)
            MenuManager.S.onMenuOpened -= OnMenuOpened;

        if (GameManager.S != null)
            GameManager.S.exitLevelEvent -= OnExitLevel;

        // The display manager may already be gone during teardown, so it is null-checked before
        // the curtain handler is removed.
        var endCurtain = GUIDisplayManager.S == null
            ? null
            : GUIDisplayManager.S.endCurtain;
        if (endCurtain != null)
            endCurtain.FadeInCompleteEvent -= DestroyAllEnemies;
    }

    void OnMenuOpened()
    {
        if (GameManager.S.GetEndGameResult() != EndGameType.None)
        {
            DestroyAllEnemies();
        }
    }

    void OnExitLevel(string ignore)
    {
        if (enemyLevel != null)
        {
            enemyLevel.SetPaused(true);
            enemyLevel.enabled = false;
        }

        // While the end curtain is fading, destruction waits for FadeInCompleteEvent; that handler
        // is removed again in OnDestroy.
        var endCurtain = GUIDisplayManager.S.endCurtain;
        if (endCurtain.isFading)
            endCurtain.FadeInCompleteEvent += DestroyAllEnemies;
        else
            DestroyAllEnemies();
    }

    void DestroyAllEnemies()
    {
        // The count is read once; the lists are cleared by hand afterwards because Unity's Destroy
        // does not remove entries from them.
        for (int i = _allEnemies.Count, j = 0; j < i; j++)
        {
            Destroy(_allEnemies[j].gameObject);
        }
        _allEnemies.Clear();
        _tdEnemies.Clear();
    }

    public void AssignEnemyLevel(EnemyLevel enemylevel)
    {
        this.enemyLevel = enemylevel;
        this.enemyLevel.enabled = true;
    }

    public void StartTowerDefense(int targetWave = 0)
    {
        // Needs enemyLevel to have been set by AssignEnemyLevel.
        enemyLevel.TryStartWave(targetWave);
    }

    public bool GetBattleStatus()
    {
        if (enemyLevel != null)
        {
            return enemyLevel.isInBattle;
        }
        // With no enemy level assigned, this reports being in battle.
        return true;
    }

    public void FinishTowerDefense()
    {
        enemyLevel.FinishTowerDefense();
    }

    public bool IsInPlayerPhase()
    {
        return enemyLevel.IsInPlayerPhase();
    }

    public void SkipPlayerPhase()
    {
        enemyLevel.SkipPlayerPhase();
    }

    private void AddEnemyToSortingList(Enemy enemy)
    {
        int y = Mathf.FloorToInt(enemy.transform.position.y);
        if (!yPosToEnemiesList.ContainsKey(y))
        {
            List<Enemy> enemiesListAtY = new List<Enemy>();
            yPosToEnemiesList.Add(y, enemiesListAtY);
        }
        if (!yPosToEnemiesList[y].Contains(enemy))
        {
            yPosToEnemiesList[y].Add(enemy);
            isEnemiesListDirty = true;
        }
    }

    protected int CompareByOrderInLayer(Enemy x, Enemy y)
    {
        var retVal =
            -x.renderer.sortingOrder.CompareTo(y.renderer.sortingOrder);        // invert so that later ones are closer
        if (retVal == 0)
            retVal = x.GetInstanceID().CompareTo(y.GetInstanceID());

        return retVal;
    }

    void Update()
    {
        // Each of the two jobs runs on every other frame.
        if (Time.frameCount % 2 == 0)
            UpdateEnemySortingOrder();
        else
            UpdateActiveEnemies();
    }

    private void UpdateEnemySortingOrder()
    {
        if (!isEnemiesListDirty)
            return;

        foreach (KeyValuePair<int, List<Enemy>> enemiesPair in yPosToEnemiesList)
        {
            List<Enemy> enemiesList = enemiesPair.Value;
            int sortingLayerCount = enemiesList.Count;
            for (int i = 0; i < sortingLayerCount; i++)
            {
                Enemy enemy = enemiesList[i];
                // A destroyed Unity object compares equal to null; the index and count step back
                // so the next entry is not skipped.
                if (enemy == null)
                {
                    enemiesList.RemoveAt(i);
                    sortingLayerCount--;
                    i--;
                    continue;
                }
                var enemyY = Mathf.FloorToInt(enemy.transform.position.y);
                if (enemyY != enemiesPair.Key)
                {
                    enemiesList.RemoveAt(i);
                    sortingLayerCount--;
                    i--;
                    if (!yPosToEnemiesList.ContainsKey(enemyY))
                    {
                        List<Enemy> enemiesListAtY = new List<Enemy>();
                        yPosToEnemiesList.Add(enemyY, enemiesListAtY);
                    }
                    yPosToEnemiesList[enemyY].Add(enemy);
                    // The dirty flag stays set, so rows not yet reached are handled on a later
                    // even frame, one moved enemy per pass.
                    return;        // modifying the dict being enumerated is wrong
                }
            }
            if (sortingLayerCount < 2)       // 0 or 1 need no sorting
                continue;

            enemiesList.Sort(CompareByOrderInLayer);

            // The list now runs from highest to lowest sortingOrder. Walking back from the end
            // lifts each enemy to at least one above the next: orders 4,4,2 become 5,4,2.
            var lastEnemy = enemiesList[sortingLayerCount - 1];
            var lastOrderInLayer = lastEnemy.renderer.sortingOrder;

            for (int i = sortingLayerCount - 2; i > -1; i--)      // walk array backwards
            {
                lastEnemy = enemiesList[i];
                SpriteRenderer lastEnemyRenderer = lastEnemy.renderer;

                // make sure no 2 enemies have the same sorting order
                if (lastEnemyRenderer.sortingOrder <= lastOrderInLayer)
                    lastEnemyRenderer.sortingOrder = lastOrderInLayer + 1;

                lastOrderInLayer = lastEnemyRenderer.sortingOrder;
            }

            // enemies 'further back' areas are slightly darker
            float originalColorVal = 1;
            // Example: with a minimum of 0.7 and three enemies the step is 0.1, giving values 1.0,
            // 0.9 and 0.8, brightest for the highest sorting order. The last value stays one step
            // above the minimum.
            var colorStep = (1 - GameManager.S.enemyColorVariationMin) / sortingLayerCount;

            for (int i = 0; i < sortingLayerCount; i++)      // now walk forwards
            {
                lastEnemy = enemiesList[i];
                lastEnemy.destructible.SetOriginalColor(new Color(
                    originalColorVal,
                    originalColorVal,
                    originalColorVal,
                    1
                ));
                originalColorVal -= colorStep;
            }
        }
        isEnemiesListDirty = false;
    }

    private void UpdateActiveEnemies()
    {
        int enabledEnemies = 0;
        var camManager = CameraManager.S;
        var camMain = camManager.cameraMain;
        disableDistance = (camManager.screenSize.x * deactivateEnemyDistance);
        var mainPos = camMain.transform.position;
        cameraPos = mainPos;
        var camDiagonal = camManager.cameraDiagonal;
        // The diagonal camera's position only counts while its camera is active and enabled.
        checkCam2 = camDiagonal.camera.isActiveAndEnabled;
        if (checkCam2)
        {
            var diagPos = camDiagonal.transform.position;
            cameraPos2 = diagPos;
        }
        for (int numEnemies = _allEnemies.Count, i = 0; i < numEnemies; i++)
        {
            Enemy enemy = _allEnemies[i];
            if (enemy == null)
            {
                // On the first null, all nulls are removed from both lists and the loop stops, so
                // the rest of the enemies keep their state until the next odd frame.
                _allEnemies.RemoveAll(e => e == null);           // clean up in 1 pass
                _tdEnemies.RemoveAll(e => e == null);
                break;
            }
            var epos = (Vector2)enemy.transform.position;
            // A tower-defense enemy that is alive but outside the current room's bounds is logged
            // with its physics and ground state, then killed, and skips the distance check.
            if (enemy.isSpawnedForTD && !enemy.isDead &&
                !RoomManager.S.currentRoom.IsPointInBounds(epos))
            {
                // have any fallen off the world?
                var rbody = enemy.GetComponent<Rigidbody2D>();
                var egnd = enemy as EnemyGround;
                var typeSpecific = "";
                if (rbody != null)
                {
                    typeSpecific = "\nisKinematic " + rbody.isKinematic;
                }
                if (egnd != null)
                {
                    typeSpecific += "\ngrounded " + egnd.grounded +
                                   ", diagonal " + egnd.groundCheck.isOnDiagonalPlatform;
                }
                var msg = Time.frameCount + " " + enemy + " left room bounds - autokilling it:\nlayer " +
                          LayerMask.LayerToName(enemy.gameObject.layer) + typeSpecific;
                Debug.LogWarning(msg);
                enemy.Die();
                continue;
            }
            // only enable enemies if they are not far away from the main camera.
            bool isEnabled = IsInRange(epos);
            enemy.SetEnabled(isEnabled);
            enabledEnemies += isEnabled ? 1 : 0;
        }
    }

    public bool IsInRange(Vector2 point)
    {
        // && binds tighter than ||, so the second camera counts only when checkCam2 is true.
        bool isInRange =
            disableDistance == 0
            || Vector2.Distance(point, cameraPos) < disableDistance ||
            checkCam2 && Vector2.Distance(point, cameraPos2) < disableDistance;
        return isInRange;
    }

    public void SetEnemyLevelUIActive(bool isActive)
    {
        var ui = MenuManager.S.enemyLevelUI;
        if (ui != null)
        {
            ui.SetCombatUiVisible(isActive);
        }
    }

    /* Enemy Level Events */
    public void RegisterEnemy(Enemy enemy)
    {
        // Repeat registrations are ignored; the enemy's row comes from its position at this
        // moment.
        if (_allEnemies.Contains(enemy))
            return;
        _allEnemies.Add(enemy);
        if (enemy.isSpawnedForTD)
            _tdEnemies.Add(enemy);
        AddEnemyToSortingList(enemy);
        enemyLevel.OnEnemiesChanged();
    }

    public void UnregisterEnemy(Enemy enemy)
    {
        // The enemy stays in its y row list until it is destroyed and pruned by the sorting pass.
        if (!_allEnemies.Contains(enemy))
            return;
        _allEnemies.Remove(enemy);
        if (enemy.isSpawnedForTD)
            _tdEnemies.Remove(enemy);
        enemyLevel.OnEnemiesChanged();
    }
}
