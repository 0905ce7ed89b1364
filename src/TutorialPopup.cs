/*
 * A multi-page tutorial popup opened by one trigger: the start of tower defense, the first enemy
 * wave, or a secondary weapon unlock. Each handler unsubscribes itself before opening. The weapon
 * path waits until the game state returns to IN_GAME, then one more frame, and sets a flag that
 * stops Start from subscribing again. While the popup is open the component is enabled, so Update
 * turns pages forward on confirm and back on cancel, and closes after the last page.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutorialPopup : MonoBehaviour
{
    public enum TriggerEvent
    {
        BeforeFirstPlayerPhase,
        FirstEnemyPhase,
        PurchaseSecondaryWeapon
    }

    public TriggerEvent trigger;

    public GameObject canvasGO;
    public List<GameObject> pages;
    public List<Text> pageLabels;

    public GameObject canvasPrefab;

    [LocalizedTextID]
    public string pageLabelTextID = "TutorialPopups/PageLabel";

    int currPageIdx;
    float _openTime;

    void Start()
    {
        switch (trigger) {
            case TriggerEvent.BeforeFirstPlayerPhase:
                EnemyLevel level = EnemyLevelManager.S.enemyLevel;
                level.TowerDefenseStartedEvent += OnTowerDefenseStarted;
                break;
            case TriggerEvent.FirstEnemyPhase:
                EnemyLevel level2 = EnemyLevelManager.S.enemyLevel;
                level2.WaveStartedEvent += OnEnemyPhaseStart;
                break;
            case TriggerEvent.PurchaseSecondaryWeapon:
                if (!DataManager.Instance.currentGameData.GetGameDataFlag(GameDataFlag.WeaponSwitchTutorial)) {
                    DataManager.Instance.SecondaryWeaponUnlockedEvent += OnSecondaryWeaponUnlocked;
                }
                break;
        }

        foreach (GameObject g in pages) {
            g.SetActive(false);
        }
        if (canvasGO != null) {
            canvasGO.SetActive(false);
        }
        // Disabled so Update reads no input until OpenPopup enables it.
        enabled = false;
    }

    void OnDestroy()
    {
        // Only the weapon trigger unsubscribes here; removing a handler that was never added has
        // no effect.
        if (GameManager.S != null && trigger == TriggerEvent.PurchaseSecondaryWeapon) {
            DataManager.Instance.SecondaryWeaponUnlockedEvent -= OnSecondaryWeaponUnlocked;
            GameManager.S.GameStateChangedEvent -= OnMenuClosed;
        }
    }

    void OnTowerDefenseStarted()
    {
        EnemyLevel level = EnemyLevelManager.S.enemyLevel;
        level.TowerDefenseStartedEvent -= OnTowerDefenseStarted;
        OpenPopup();
    }

    void OnEnemyPhaseStart(int waveIndex)
    {
        EnemyLevel level = EnemyLevelManager.S.enemyLevel;
        level.WaveStartedEvent -= OnEnemyPhaseStart;
        OpenPopup();
    }

    void OnSecondaryWeaponUnlocked()
    {
        DataManager.Instance.SecondaryWeaponUnlockedEvent -= OnSecondaryWeaponUnlocked;
        GameManager.S.GameStateChangedEvent += OnMenuClosed;
    }

    void OnMenuClosed(GameStatuses currState)
    {
        if (currState != GameStatuses.IN_GAME) {
            return;
        }
        GameManager.S.GameStateChangedEvent -= OnMenuClosed;
        // Opening is put off by one frame after the state change.
        GameManager.S.DelayOneFrame(ShowWeaponSwitchTutorial);
    }

    void ShowWeaponSwitchTutorial()
    {
        // A canvas is made from the prefab only when none was assigned.
        if (canvasPrefab != null && canvasGO == null) {
            canvasGO = Instantiate(canvasPrefab);
            canvasGO.transform.SetParent(transform, false);
        }
        DataManager.Instance.currentGameData.SetGameDataFlag(GameDataFlag.WeaponSwitchTutorial);
        OpenPopup();
    }

    void OpenPopup()
    {
        enabled = true;
        // Unscaled time, so the input delay in Update also runs out while the game is paused.
        _openTime = Time.unscaledTime;
        SetPageIndex(0);
        MenuManager.S.OpenMenu(canvasGO);
        MenuManager.S.GetTopBarUI().SetVisible(false);
    }

    void Close()
    {
        MenuManager.S.GetTopBarUI().SetVisible(true);
        MenuManager.S.CloseMenu(canvasGO);
        foreach (GameObject g in pages) {
            g.SetActive(false);
        }
        enabled = false;
    }

    void Update()
    {
        float timeOpen = Time.unscaledTime - _openTime;
        // Input is ignored for DialogController's initialInputDelay after opening, so an early
        // press does not turn a page.
        if (timeOpen < DialogController.S.initialInputDelay) {
            return;
        }

        MusicManager ms = MusicManager.S;
        InputManager input = InputManager.S;

        if (input.GetConfirmButtonAnyPlayer()) {
            ms.PlayShot(ms.sfx_sub);
            int nextIdx = currPageIdx + 1;
            if (nextIdx < pages.Count) {
                SetPageIndex(nextIdx);
            }
            else { // Exit popup
                Close();
            }
        }
        else if (input.GetCancelButtonAnyPlayer()) {
            ms.PlayShot(ms.sfx_subBack);
            int nextIdx = currPageIdx - 1;
            // Cancel on the first page does nothing.
            if (nextIdx > -1) {
                SetPageIndex(nextIdx);
            }
        }
    }

    void SetPageIndex(int nextPageIdx)
    {
        if (pages.Count > 0) {
            // The previous page is hidden unless it is the same one; pageLabels needs an entry for
            // each page index used.
            if (currPageIdx != nextPageIdx) {
                pages[currPageIdx].SetActive(false);
            }
            pages[nextPageIdx].SetActive(true);
        }

        if (pageLabels.Count > 0) {
            string label = DialogController.S.GetLocalizedText(pageLabelTextID);
            // The localized label gets the 1-based page number and the page count; page index 1 of
            // 3 pages gives 2 and 3.
            pageLabels[nextPageIdx].text = string.Format(label, nextPageIdx + 1, pages.Count);
        }
        
        currPageIdx = nextPageIdx;
    }
}
