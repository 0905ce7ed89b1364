/*
 * Tracks the player's current room and reloads scenes with time paused until the new room
 * registers. It also updates offscreen indicators every frame. The static S holds the first
 * instance, and later duplicates destroy their GameObject in Awake. The indicator coroutine runs
 * only while at least one indicator is registered. Each frame it shows one indicator per side, the
 * one with the highest priority.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class RoomManager : MonoBehaviour {

	public static RoomManager S;

    public Room currentRoom {
        get {
            return _currentRoom;
        }
    }

    List<OffscreenIndicator> _allOffscreenIndicators = new List<OffscreenIndicator>();
    Dictionary<Directions, OffscreenIndicator> _activeIndicators = new Dictionary<Directions, OffscreenIndicator>();

    Room _currentRoom;
    Coroutine _updateIndicatorsCoroutine = null;

    void Awake(){
        if (S != null) {
            Destroy (this.gameObject);
			return;
		}
		// Unity keeps only root objects across loads, so a child instance lives only as long as
		// its parent.
		if (transform.parent == null) {
			DontDestroyOnLoad (this);
		}
		S = this;
	}

	public void EnterRoom(Room enterRoom){
        // Re-entering the same room does nothing, so the camera and building order are not reset
        // twice.
        if (_currentRoom == enterRoom) {
            Debug.LogWarning("Already entered room " + enterRoom);
            return;
        }
        _currentRoom = enterRoom;
        CameraManager.S.SetCurrentRoom(_currentRoom);
        GameManager.S.ResetBuildingOrder();
    }
    
	public void LoadLevel(int sceneNumber) {
        StartCoroutine(LoadScene(sceneNumber));
    }

    IEnumerator LoadScene(int sceneNumber) {
        Room oldRoom = _currentRoom;

        // Gameplay stays frozen during the load; time scale is set back to 1 only after the heroes
        // respawn.
        Time.timeScale = 0;
        AsyncOperation async = SceneManager.LoadSceneAsync(sceneNumber, LoadSceneMode.Single);

        yield return async;

        // A destroyed Unity object compares equal to null, so this waits until the old room is
        // actually destroyed.
        if (oldRoom != null) {
            Debug.LogWarning(this + " Waiting for oldRoom " + oldRoom + " to be destroyed");
            while (oldRoom != null) {
                yield return null;
            }
        }

        // After the old room is destroyed, _currentRoom also reads as null until the new room
        // calls EnterRoom.
        if (_currentRoom == null) {
            Debug.LogWarning(this + " waiting for currentRoom to register itself");
            while (_currentRoom == null) {
                yield return null;
            }
        }

        LevelManager.S.RespawnHeroes();

        Time.timeScale = 1;
        
    }

    public void RegisterOffscreenIndicator(OffscreenIndicator offscreenIndicator) {
        // Duplicates are ignored; the first registration starts the update coroutine if it is not
        // running.
        if (!_allOffscreenIndicators.Contains(offscreenIndicator)) {
            _allOffscreenIndicators.Add(offscreenIndicator);
            if (_updateIndicatorsCoroutine == null) {
                _updateIndicatorsCoroutine = StartCoroutine(UpdateIndicatorsCoroutine());
            }
        }
    }

    /// <summary>
    /// Unregistering does not stop the coroutine; it ends by itself once the list is empty.
    /// </summary>
    public void UnregisterOffscreenIndicator(OffscreenIndicator offscreenIndicator) {
        if (_allOffscreenIndicators.Contains(offscreenIndicator)) {
            _allOffscreenIndicators.Remove(offscreenIndicator);
        }
    }

    IEnumerator UpdateIndicatorsCoroutine() {
        Vector2 roomMinPt = Vector2.zero;
        Vector2 roomMaxPt = Vector2.zero;
        // Room bounds are read once at coroutine start and kept while the coroutine runs.
        Room currentRoom = S.currentRoom;
        if (currentRoom != null) {
            roomMinPt = currentRoom.GetLeftBottomPosition();
            roomMaxPt = currentRoom.GetRightTopPosition();
        }

        while (_allOffscreenIndicators.Count > 0) {
            foreach (OffscreenIndicator indicator in _allOffscreenIndicators) {
                indicator.UpdatePositionAndPriority(currentRoom, roomMinPt, roomMaxPt);
            }

            UpdateActiveIndicators();

            foreach (OffscreenIndicator indicator in _allOffscreenIndicators) {
                // The priority test runs first, so the dictionary is only read for indicators with
                // priority above 0, which are sure to have a side entry. An indicator with
                // priority 0 can win its side and still be hidden.
                bool visible = (indicator.distancePriority > 0) && (indicator == _activeIndicators[indicator.side]);
                indicator.SetVisible(visible);
            }

            yield return null;
        }

        _updateIndicatorsCoroutine = null;
    }

    void UpdateActiveIndicators() {
        // Rebuilt every frame, skipping negative priorities. On equal priority the larger instance
        // ID wins, so the choice is stable from frame to frame. Example: two priority-3 indicators
        // with IDs -120 and -80 give -80.
        _activeIndicators.Clear();
        foreach (OffscreenIndicator indicator in _allOffscreenIndicators) {
            if (indicator.distancePriority < 0) {
                continue;
            }
            if (_activeIndicators.ContainsKey(indicator.side)) {
                OffscreenIndicator currentIndicator = _activeIndicators[indicator.side];
                if (indicator.distancePriority > currentIndicator.distancePriority
                    || (indicator.distancePriority == currentIndicator.distancePriority
                        && indicator.GetInstanceID() > currentIndicator.GetInstanceID())
                    ) {
                    _activeIndicators[indicator.side] = indicator;
                }
            }  else {
                _activeIndicators.Add(indicator.side, indicator);
            }
        }
    }
}
