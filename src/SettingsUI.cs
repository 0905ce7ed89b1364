/*
 * Drives the settings menu screen. On enable it opens the default panel with Close as that panel's
 * close handler, caches its UITransition, and shows the shared bottom bar with select and back
 * prompts; on disable it hides that bar again. OpenSetting stores a callback and activates the
 * object. Close clears the current panel, then either runs that callback once or asks MenuManager
 * to close the menu. MenuUpdate refreshes the volume labels and camera-mode highlights, and the
 * exclusive-submenu pair hides or restores the menu chrome around a submenu.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Rewired;
using Rewired.UI.ControlMapper;

public class SettingsUI : MonoBehaviour
{
    public SettingsPanel defaultPanel;
    public Color defaultColor;
    public Color highlightColor;
    public Transform buttonHighlight;

    [NonSerialized]
    public UITransition _uiTransition;

    public Text descriptionTitle;
    public Text descriptionText;
    public GameObject leftScrollArrow;
    public GameObject rightScrollArrow;

    public GameObject controlMapperPrefab; //When pressing the Remap Controls button, this prefab is instantiated and shown

    public Text musicVolumeText;
    public Text sfxVolumeText;

    public Image splitCamBtnBg;
    public Image singleCamBtnBg;

    public Text screenModeText;
    public Text versionText;

	public Sprite lockSprite;	//for difficulty selection, locked too hard or easy mode

    ControlMapper _controlMapper;
    BottomBarUI _bottomBarUI;
    Action _closeCallback;
    SettingsPanel _currPanel;

    /* Initialization */
    void Start()
    {
        if(versionText != null)
        {
            versionText.text = Application.version;
        }
    }

    void OnEnable()
    {
        // A null panel means either the first enable or an enable after Close, so the default
        // panel is opened fresh with Close passed in as its handler.
        if(_currPanel == null)
        {
            _currPanel = defaultPanel;
            _currPanel.Open(this, Close);
        }
        
        if(_uiTransition == null)
        {
            _uiTransition = GetComponent<UITransition>();
        }

        // The bottom bar is only set up when the input manager singleton exists; otherwise
        // _bottomBarUI stays null and OnDisable skips hiding it.
        if (InputManager.S != null)
        {
            _bottomBarUI = MenuManager.S.GetBottomBarUI();
            
            UpdateBottomBarUI();

            _bottomBarUI.SetVisible(true, gameObject);
        }
    }

    void OnDisable()
	{
        if (_bottomBarUI != null)
        {
            _bottomBarUI.SetVisible(false, gameObject);
            // Clearing the reference makes a repeated OnDisable a no-op until the next OnEnable
            // fetches the bar again.
            _bottomBarUI = null;
        }   
    }

    //Intended to be called outside of the menu being open (aka from title/pause screen)
    public void OpenSetting(Action closeCallback)
    {
        // A stored callback takes precedence over MenuManager.CloseMenu when Close runs.
        _closeCallback = closeCallback;

        GUIDisplayManager.SetUiActive(gameObject, true);
    }

    void Close()
    {
        // Cleared so that the next OnEnable reopens defaultPanel rather than resuming the last
        // panel.
        _currPanel = null;
        
        if(_closeCallback != null)
        {
            _closeCallback();
            // The callback is used once; a later Close without a new OpenSetting falls back to
            // MenuManager.
            _closeCallback = null;
        }
        else
        {
            MenuManager.S.CloseMenu(gameObject);
        }
    }

    public void MenuUpdate()
    {
        UpdateAudioButtons();
        UpdateCameraModeButtons();
    }

    public void UpdateAudioButtons()
    {
        MusicManager mm = MusicManager.S;
        // For example, a volume of 0.734 becomes 73.4, rounds to 73 and shows as "73/100".
        musicVolumeText.text = Mathf.RoundToInt(mm.musicVolume * 100f) + "/100";
        sfxVolumeText.text = Mathf.RoundToInt(mm.sfxVolume * 100f) + "/100";
    }

    public void UpdateCameraModeButtons()
    {
        // Only MiddlePoint counts as single-camera; any other mode is shown as split.
        bool isSingle = CameraManager.S.currentCameraMode == CameraMode.MiddlePoint;

        //Worth noting that both single and dual versions still use tanks now, just that split uses two cameras to view
        singleCamBtnBg.color = (isSingle ? defaultColor : highlightColor);
        // The button for the active mode gets defaultColor and the other gets highlightColor.
        splitCamBtnBg.color = (isSingle ? highlightColor : defaultColor);
    }

    public ControlMapper GetControlMapper()
    {
        // Created on first request and reused afterwards, wired to the Rewired input manager under
        // GameManager and to the dialog controller's language data.
        if(_controlMapper == null)
        {
            GameObject go = Instantiate(controlMapperPrefab) as GameObject;
            _controlMapper = go.GetComponent<ControlMapper>();
            _controlMapper.rewiredInputManager = GameManager.S.GetComponentInChildren<Rewired.InputManager>();
            _controlMapper.language = DialogController.S.GetRewiredLanguageData();
        }

        return _controlMapper;
    }

    public void OnOpenExclusiveSubmenu()
    {
        MusicManager mm = MusicManager.S;
        mm.PlayShot(mm.sfx_sub);

        MenuManager menu = MenuManager.S;
        menu.GetBottomBarUI().SetVisible(false);

        if (!TitleScreen.isTitleScreenActive)
        {
            menu.SetShoulderButtonsActive(false);
            menu.GetTopBarUI().gameObject.SetActive(false);
        }

        // Must run before the deactivation below, because deactivating triggers OnDisable, which
        // nulls _bottomBarUI.
        _bottomBarUI.SetVisible(false, gameObject);
        gameObject.SetActive(false);
    }

    public void OnCloseExclusiveSubmenu(SettingsPanel panel)
    {
        MusicManager mm = MusicManager.S;
        mm.PlayShot(mm.sfx_subBack);

        MenuManager menu = MenuManager.S;
        menu.GetBottomBarUI().SetVisible(true);

        // On the title screen the shoulder buttons and top bar are left as they are, both when
        // hiding and when restoring.
        if (!TitleScreen.isTitleScreenActive)
        {
            menu.SetShoulderButtonsActive(true);
            menu.GetTopBarUI().gameObject.SetActive(true);
        }

        panel.gameObject.SetActive(true);
        // Reactivating re-runs OnEnable, which keeps the current panel because _currPanel is still
        // set, and fetches and shows the bottom bar again.
        gameObject.SetActive(true);
    }

    private List<BottomBarDisplayOption> rightAlignedOptions;
    
    public void UpdateBottomBarUI()
    {
        DialogController dc = DialogController.S;

        // Built once, so the text and action IDs captured on the first call are reused on every
        // later call.
        if (rightAlignedOptions == null)
        {
            rightAlignedOptions = new List<BottomBarDisplayOption>();
            rightAlignedOptions.Add(new BottomBarDisplayOption(dc.selectTextID,
                new InputActionID[1] { InputManager.S.confirmActionID }));
            rightAlignedOptions.Add(new BottomBarDisplayOption(dc.backTextID,
                new InputActionID[1] { InputManager.S.cancelActionID }));
        }

        // No left-aligned options; only select and back are shown.
        _bottomBarUI.SetDisplayOptions(null, rightAlignedOptions);
        _bottomBarUI.SetChipVisible(false);
        _bottomBarUI.SetRpVisible(false);
    }
}
