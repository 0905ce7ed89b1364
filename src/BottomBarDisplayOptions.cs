/*
 * Holds the hint entries for the shared bottom bar and pushes them to it while this GameObject is
 * enabled. On enable it shows the bar, sets the left and right entry lists and the chip and RP
 * visibility, then reorders canvases. On disable it hides the bar unless hideOnDisable is off.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class BottomBarDisplayOption {
    [LocalizedTextID]
    public string textID;
    public InputActionID[] inputActions;

    /// <summary>
    /// params lets callers pass the input actions inline after the text ID.
    /// </summary>
    public BottomBarDisplayOption(string textID, params InputActionID[] inputActions) {
        this.textID = textID;
        this.inputActions = inputActions;
    }
}

public class BottomBarDisplayOptions : MonoBehaviour {
    public List<BottomBarDisplayOption> leftAlignedOptions;
    public List<BottomBarDisplayOption> rightAlignedOptions;
    public bool showChip;
    public bool showRP;
    public bool hideOnDisable = true;

    void OnEnable() {
        if(MenuManager.S == null) return;
        BottomBarUI bottomBarUI = MenuManager.S.GetBottomBarUI();
        bottomBarUI.SetVisible(true, gameObject);
        bottomBarUI.SetDisplayOptions(leftAlignedOptions, rightAlignedOptions);
        bottomBarUI.SetChipVisible(showChip);
        bottomBarUI.SetRpVisible(showRP);
        MenuManager.S.UpdateCanvasOrder();
    }
	
    void OnDisable() {
        // Nothing is touched when no MenuManager exists or the game is shutting down.
        if(MenuManager.S == null || GameManager.isShuttingDown) return;

        if(hideOnDisable) {
            BottomBarUI bottomBarUI = MenuManager.S.GetBottomBarUI();
            bottomBarUI.SetVisible(false, gameObject);
        }
    }
}
