/*
 * Turns Rewired player input into game messages and tracks which joystick belongs to which of up
 * to two players. Awake publishes the instance, and Start assigns controllers and subscribes to
 * Rewired's connect and disconnect events. After that, Update polls every playing player each
 * frame and raises onTranslateMessage with a GameInputMessage for the movement axis and for each
 * button edge. Shared state ties the parts together: _joystickToPlayerMap records the last owner
 * of each joystick id, currController1 and the cached player-0 joystick maps serve label lookups,
 * and _playerInputInfos holds per-player axis state for the accessors. Connection changes go
 * through UpdateController1 and UpdatePlayerCount, which raise ControllerChangedEvent or
 * PlayerCountChangedEvent, and map edits are persisted through SavePlayerInputData.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Rewired;
using RewiredConsts;
using Rewired.Platforms.PS4;
using Rewired.ControllerExtensions;

public class InputManager : MonoBehaviour {

	public const int kCategoryDefault = 0; // Rewired category ID
	/// <summary>
	/// UI-category maps are the ones checked for UIToggle at start and the only ones the
	/// submit/cancel swap edits.
	/// </summary>
	public const int kCategoryUI = 1; // Rewired category ID
    /// <summary>
    /// Fixed to UISubmit; GetActionIdAlias also maps the generic Confirm action onto this id.
    /// </summary>
    public InputActionID confirmActionID { get { return InputActionID.UISubmit; } }
    public InputActionID cancelActionID { get { return InputActionID.UICancel; } }
	public float heroInputThresholdX = 0.7f;
	public float heroInputThresholdY = 0.7f;
	/// <summary>
	/// Compared against the absolute axis value with &gt;=, so with 0.4 a stick at exactly 0.4 or
	/// -0.4 already fires a UI step.
	/// </summary>
	public float axisTriggerThreshold = 0.4f; // for menu/textbox navigation
	public bool isRumbleEnabled = true;
    /// <summary>
    /// The two exit actions below are passed through GetActionIdAlias in Awake, so a serialized
    /// Confirm or Cancel becomes UISubmit or UICancel.
    /// </summary>
    public InputActionID triggerAction = InputActionID.Build;
    public InputActionID triggerExitAction = InputActionID.UICancel;
    public InputActionID triggerExitActionAlt = InputActionID.Jump;

    /// <summary>
    /// Set by the first instance to reach Awake; any later instance destroys its own component and
    /// leaves this untouched.
    /// </summary>
    public static InputManager S;
	public delegate void TranslateMessageHandler(GameInputMessage message);
	/// <summary>
	/// Receives every axis message and every button edge; when nothing is subscribed, button
	/// messages are not even built.
	/// </summary>
	public event TranslateMessageHandler onTranslateMessage;
    /// <summary>
    /// Raised one frame after player 0's current controller changes, and immediately by
    /// OnUIMapChanged.
    /// </summary>
    public event System.Action ControllerChangedEvent;
    /// <summary>
    /// Raised by UpdatePlayerCount whenever the count flips between 1 and 2.
    /// </summary>
    public event System.Action PlayerCountChangedEvent;
    public int playerCount { get { return _playerCount; } }

    [LocalizedTextID]
    public string controllerConnectedTextID;
    [LocalizedTextID]
    public string player1TextID;
    [LocalizedTextID]
    public string player2TextID;
    [LocalizedTextID]
    public string controllerNamePS4 = "PlatformSpecific/PS4/ControllerName";
    public ActionLocalizedText[] actionLocalizedTexts;
    [LocalizedTextID]
    public string axisLeftTextID;
    [LocalizedTextID]
    public string axisRightTextID;
    [LocalizedTextID]
    public string axisUpTextID;
    [LocalizedTextID]
    public string axisDownTextID;
    /// <summary>
    /// Source for the lazy GUID lookup; each controllerGUID must parse as a Guid and be unique, or
    /// building the lookup throws.
    /// </summary>
    public LocalizedControllerName[] localizedControllerNames;

	private GameManager gameManager;
	/// <summary>
	/// Set by IgnoreInputNextFrame; the next Update clears it and skips all polling for that frame.
	/// </summary>
	private bool isInputIgnoredThisFrame;
    /// <summary>
    /// Only ever 1 or 2, as set by UpdatePlayerCount from whether player index 1 has a connected
    /// joystick.
    /// </summary>
    private int _playerCount = 1;
    private Rewired.ReInput.PlayerHelper _players;
    private Rewired.Player player1;
    /// <summary>
    /// Last controller resolved for player 0; compared by reference to detect a controller change.
    /// </summary>
    private Rewired.Controller currController1;
    /// <summary>
    /// True when player index 1 has a connected joystick; it gates the second player in the
    /// AnyPlayer button checks.
    /// </summary>
    private bool isConnectedPlayer2;
    /// <summary>
    /// Maps a Rewired joystick id to the player id it was last given; entries are only added or
    /// overwritten, so disconnected pads are still remembered.
    /// </summary>
    private Dictionary<int, int> _joystickToPlayerMap;
    /// <summary>
    /// Null until LoadPreferences finds saved data or SavePlayerInputData creates it; IsFirstRun
    /// reports exactly this null state.
    /// </summary>
    private PlayerInputData _inputData;
    /// <summary>
    /// Copy of player 0's joystick maps and hardware GUID, kept after that joystick leaves, so
    /// labels can still be found when player 0 falls back to the keyboard.
    /// </summary>
    private List<JoystickMap> _currJoystickMapsP1;
    private System.Guid _currJoystickGuidP1;
    /// <summary>
    /// Starts true: the element named cross is bound to UISubmit until SetUseCrossAsEnter changes
    /// it.
    /// </summary>
    private bool _useCrossAsEnter = true;
    /// <summary>
    /// Sized to GameManager.MaxPlayerAmount and indexed by Rewired player id; it is created at the
    /// end of InitializePlayerControllers.
    /// </summary>
    private PlayerInputInfo[] _playerInputInfos;
    /// <summary>
    /// Built on first use by GetControllerGuidToTextIDMap and never rebuilt.
    /// </summary>
    private Dictionary<System.Guid, LocalizedControllerName> _controllerGuidToTextIdMap;

    /// <summary>
    /// Serialized pairing of an action with a localized text id, filled in through the inspector.
    /// </summary>
    [System.Serializable]
    public class ActionLocalizedText
    {
        public InputActionID actionID;
        [LocalizedTextID]
        public string textID;
    }

    /// <summary>
    /// elementID becomes the key of the per-controller element lookup, so two entries with the same
    /// elementID in one controller make building that lookup throw.
    /// </summary>
    [System.Serializable]
    public class ControllerLocalizedElementName
    {
        public string internalName;
        public int elementID;
        [LocalizedTextID]
        public string textID;
    }

    /// <summary>
    /// One entry per controller hardware type; controllerGUID is matched against
    /// Joystick.hardwareTypeGuid.
    /// </summary>
    [System.Serializable]
    public class LocalizedControllerName
    {
        public string internalName;
        public string controllerGUID;
        [LocalizedTextID]
        public string textID;
        public ControllerLocalizedElementName[] elementNames;

        /// <summary>
        /// Not serialized, so it is rebuilt lazily at runtime by GetControllerElementTextID.
        /// </summary>
        [System.NonSerialized]
        public Dictionary<int, string> _elementNameMap;
    }

    /// <summary>
    /// axis holds the raw movement values, uiAxis a one-frame -1/0/1 step, and isAxisTriggered the
    /// latch that stops repeated steps while the stick stays pushed.
    /// </summary>
    private class PlayerInputInfo
    {
        public Vector2 axis;
        public Vector2 uiAxis;
        public bool isAxisTriggered;
    }

    /// <summary>
    /// A duplicate removes only this component, not its GameObject, and returns before any field is
    /// touched.
    /// </summary>
    void Awake() {
		if(S != null) {
			Destroy(this);
			return;
		}
		// Keeps the manager alive across scene loads so joystick assignments and the ownership
		// record persist.
		DontDestroyOnLoad(this);
		S = this;

        _players = Rewired.ReInput.players;
        // The aliases are resolved once here, so later reads of these fields never see Confirm or
        // Cancel.
        triggerExitAction = GetActionIdAlias(triggerExitAction);
        triggerExitActionAlt = GetActionIdAlias(triggerExitActionAlt);

        gameObject.AddComponent<RazerChromaManager>();
	}

	// Use this for initialization
	void Start() {
        // gameManager is only assigned after these calls, which keeps Update idle until Start
        // finishes. UpdatePlayerCount here can only raise the count from 1 to 2, so its menu
        // branch, which reads gameManager, cannot run yet.
        InitializePlayerControllers();
        // sets _playerCount
        UpdatePlayerCount();

        ReInput.ControllerConnectedEvent += OnControllerConnected;
        ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;

        gameManager = GameManager.S;
        HeroManager.S.PlayerColorChangedEvent += SetPlayerColor;
    }

    /// <summary>
    /// Saved maps are applied only when saved data exists; otherwise _inputData stays null and
    /// IsFirstRun reports true.
    /// </summary>
    public void LoadPreferences(PlayerData playerData) {
        isRumbleEnabled = playerData.prefRumbleEnabled;
        _inputData = SaveLoad.LoadPlayerInputData();
        if (_inputData != null) {
            _inputData.LoadAllMaps();
        }
    }

    public bool IsMultiplayer() { return _playerCount > 1; }

    #region Controllers

    /// <summary>
    /// Ensures the maps are current, logs assignments, sets up player 0's controller, hands out
    /// unassigned joysticks and allocates per-player axis state.
    /// </summary>
    void InitializePlayerControllers() {
        player1 = _players.GetPlayer(0);

        bool wasLoadedFromFile = false;
        bool hasUIToggle = false;
        // Only the first UI-category map is inspected because the loop breaks after one. With no
        // UI map at all, hasUIToggle stays false and every player's maps are reset.
        IEnumerable<ControllerMap> uiMaps = player1.controllers.maps.GetAllMapsInCategory(kCategoryUI);
        foreach (var curr in uiMaps) {
            wasLoadedFromFile = true;
            hasUIToggle = curr.ContainsAction((int)InputActionID.UIToggle);
            break;
        }

        if (!hasUIToggle) {
            GUIDebugMenuManager.LogColor("red", Time.frameCount + " InitializePlayerControllers: outdated UI maps (has UI map " + wasLoadedFromFile+
                ", has UIToggle "+hasUIToggle+"), resetting maps to default");
            ResetMapsToDefault();
        }

        StringBuilder sb = GUIDebugMenuManager.GetStringBuilder();
        sb.Append("Initial rewired controller assignments:");

        IList<Player> players = _players.Players;
        foreach (Player player in players) {
            if (player.controllers.joystickCount > 0) {
                sb.AppendFormat("\n{0}, hasKeyboard {1}", player.name, player.controllers.hasKeyboard);
                foreach (Joystick joystick in player.controllers.Joysticks) {
                    sb.AppendFormat("\n    {0}, enabled {1}", joystick.name, joystick.enabled);
                }
            } else {
                sb.AppendFormat("\n{0} no joysticks assigned", player.name);
            }
        }
        Debug.Log(sb.ToString());

        // The record is created on the first call; on a repeat call its old entries are only
        // logged, not cleared.
        if (_joystickToPlayerMap == null) {
            _joystickToPlayerMap = new Dictionary<int, int>();
        }
        else if (_joystickToPlayerMap.Count > 0) {
            sb.Length = 0;
            sb.Append("previous joystick assignments");
            IList<Joystick> joysticks = ReInput.controllers.Joysticks;
            foreach (Joystick joystick in joysticks) {
                if (_joystickToPlayerMap.ContainsKey(joystick.id)) {
                    int previousPlayerID = _joystickToPlayerMap[joystick.id];
                    sb.AppendFormat("\n    {0} previously assigned to {1}", joystick.name, previousPlayerID);
                }
            }
            Debug.Log(sb.ToString());
        }

        // Must follow the creation of _joystickToPlayerMap, because UpdateController1 writes into
        // it.
        UpdateController1();

        Debug.LogWarning(player1.name + "'s controller init to " + currController1.name + ", hasKeyboard " + player1.controllers.hasKeyboard);

        // Check for unassigned joysticks
        IList<Joystick> sysJoysticks = ReInput.controllers.Joysticks;
        // Each joystick Rewired left unowned goes to the first player that has none; joysticks
        // left over when every player has one stay unassigned.
        foreach (Joystick joystick in sysJoysticks) {
            if (ReInput.controllers.IsJoystickAssigned(joystick))
                continue; // joystick is assigned

            AssignJoystickToNextOpenPlayer(joystick);
        }

        // Created last, so Update and the axis accessors must not run before Start.
        _playerInputInfos = new PlayerInputInfo[GameManager.MaxPlayerAmount];
        for (int i = 0; i < GameManager.MaxPlayerAmount; i++) {
            _playerInputInfos[i] = new PlayerInputInfo();
        }
    }

    /// <summary>
    /// Default joystick and keyboard maps are reloaded for every player and all maps enabled, which
    /// discards any remapping held in memory.
    /// </summary>
    public void ResetMapsToDefault() {
        IList<Player> players = _players.Players;
        foreach (Player player in players) {
            player.controllers.maps.LoadDefaultMaps(ControllerType.Joystick);
            player.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
            player.controllers.maps.SetAllMapsEnabled(true);
        }
    }

    /// <summary>
    /// Re-resolves player 0's controller, records joystick ownership and caches its maps. It
    /// returns true only when a previous controller existed and a different one is now current.
    /// </summary>
    private bool UpdateController1() {
        Controller previousController = currController1;

        currController1 = GetCurrentController(0);
        if (currController1 is Joystick) {
            // stores player ID so knows the controller was once assigned
            if (_joystickToPlayerMap.ContainsKey(currController1.id)) {
                _joystickToPlayerMap[currController1.id] = player1.id;
            }
            else {
                _joystickToPlayerMap.Add(currController1.id, player1.id);
            }

            // The cache is refilled only when player 0 is on a joystick, so switching to the
            // keyboard leaves the last joystick's maps and GUID in place for label lookups.
            _currJoystickGuidP1 = (currController1 as Joystick).hardwareTypeGuid;
            if (_currJoystickMapsP1 == null) {
                _currJoystickMapsP1 = new List<JoystickMap>();
            }
            _currJoystickMapsP1.Clear();
            JoystickMap[] maps = player1.controllers.maps.GetMaps<JoystickMap>(currController1.id);
            foreach (JoystickMap map in maps) {
                _currJoystickMapsP1.Add(map);
            }
        }

        // On the first call previousController is null, so no change event fires during
        // initialization.
        bool changed = previousController != null && (currController1 != previousController);
        if (changed) {
            // The event is handed to gameManager.DelayOneFrame instead of being raised inline.
            gameManager.DelayOneFrame(TriggerControllerChangedEvent);
        }

        // On consoles, dropping from a joystick to the keyboard in game with no menu open shows
        // the ControllerDisconnected menu.
        if (PlatformManager.IsConsolePlatform() && previousController is Joystick && currController1 is Keyboard) {
            MenuManager menuManager = MenuManager.S;
            if (!menuManager.isMenuOpen && gameManager.currentGameStatus == GameStatuses.IN_GAME) {
                MenuManager.MenuInfo info = menuManager.GetMenuInfo(MenuType.ControllerDisconnected);
                menuManager.OpenMenu(info.GetInstance());
            }
        }

        return changed;
    }

    protected void TriggerControllerChangedEvent() {
        if (ControllerChangedEvent != null) {
            ControllerChangedEvent();
        }
    }
    
    /// <summary>
    /// Refreshes player 0 and then checks player index 1. The result is true if player 0's
    /// controller changed, a shared pad was removed from player index 1, or a known pad's recorded
    /// owner was corrected to 1.
    /// </summary>
    public bool OnControllersReassigned() {
        bool changed = UpdateController1();

        StringBuilder sb = GUIDebugMenuManager.GetStringBuilder();
        sb.Append("OnControllersReassigned player1, " + currController1.name + ", changed "+ changed);
        Controller controller2 = GetCurrentController(1);
        // Both players resolving to the same joystick means player index 1 loses its joysticks;
        // UnassignPlayerJoysticks also recounts players and saves.
        if (controller2 is Joystick && currController1 == controller2) {
            sb.Append("\nWARN: Player1 and Player2 are both using controller "+controller2.hardwareName+ ", unassigning from Player2");
            UnassignPlayerJoysticks(1);
            changed = true;
        }
        else if (controller2 != null && _joystickToPlayerMap.ContainsKey(controller2.id)) {
            int playerID = _joystickToPlayerMap[controller2.id];
            if (playerID != 1) {
                _joystickToPlayerMap[controller2.id] = 1;
                sb.Append("\nOnControllersReassigned player2, " + controller2.name);
                changed = true;
            }
        }
        Debug.Log(sb.ToString());

        return changed;
    }

    #endregion

    #region Input Checking

    /// <summary>
    /// Skips until Start has set gameManager, and skips one whole frame after IgnoreInputNextFrame.
    /// </summary>
    void Update() {
		if(gameManager == null) { return; } // not initialized yet

		if(isInputIgnoredThisFrame) {
			isInputIgnoredThisFrame = false;
			return;
		}

		// Check all players
		for(int i = 0; i < _playerCount; i++) {
            // Player index 1 is polled only when the count is 2, and any player whose isPlaying is
            // false is skipped.
            Player player = _players.GetPlayer(i);
            if (!player.isPlaying) { continue; }

			// Check axis
			CheckForAxisInput(player);

			// Check for button input

			// Menu
			if(gameManager.currentGameStatus != GameStatuses.IN_GAME) {
				// In menus the buttons are checked in priority order, and the first hit ends this
				// player's frame. For example, with confirm and jump both pressed, only
				// INPUT_CONFIRM is sent.
				if(player.GetButtonDown((int)confirmActionID)) { // confirm
					SendInputButtonMessage(MessageTypes.INPUT_CONFIRM, i);
					continue;
				} else if(player.GetButtonDown((int)cancelActionID)) { // cancel
					SendInputButtonMessage(MessageTypes.INPUT_CANCEL, i);
					continue;
				} else if(player.GetButtonDown((int)InputActionID.LB)) { // LB
					SendInputButtonMessage(MessageTypes.INPUT_LB_DOWN, i);
					continue;
				} else if(player.GetButton((int)InputActionID.LB)) {
					SendInputButtonMessage(MessageTypes.INPUT_LB_PRESS, i);
					continue;
				} else if(player.GetButtonUp((int)InputActionID.LB)) {
					SendInputButtonMessage(MessageTypes.INPUT_LB_UP, i);
					continue;
				} else if(player.GetButtonDown((int)InputActionID.RB)) { // RB
					SendInputButtonMessage(MessageTypes.INPUT_RB_DOWN, i);
					continue;
				} else if(player.GetButton((int)InputActionID.RB)) {
					SendInputButtonMessage(MessageTypes.INPUT_RB_PRESS, i);
					continue;
				} else if(player.GetButtonUp((int)InputActionID.RB)) {
					SendInputButtonMessage(MessageTypes.INPUT_RB_UP, i);
					continue;
				}
			}

			// Jump
			TrySendInputButtonMessage(player,
				(int)InputActionID.Jump,
				MessageTypes.INPUT_JUMP_DOWN,
				MessageTypes.INPUT_JUMP_PRESS,
				MessageTypes.INPUT_JUMP_UP
			);

			// Attack
			TrySendInputButtonMessage(player,
				(int)InputActionID.Attack,
				MessageTypes.INPUT_ATTACK_DOWN,
				MessageTypes.INPUT_ATTACK_PRESS,
				MessageTypes.INPUT_ATTACK_UP);

			// Build
			if(player.GetButtonDown((int)InputActionID.Build)) {
				// Build sends only down and up edges, with no held message.
				SendInputButtonMessage(MessageTypes.INPUT_BUILD_DOWN, i);
			} else if(player.GetButtonUp((int)InputActionID.Build)) {
				SendInputButtonMessage(MessageTypes.INPUT_BUILD_UP, i);
			}

			// Ability
			TrySendInputButtonMessage(player,
				(int)InputActionID.SubAbility,
				MessageTypes.INPUT_SUB_ABILITY_DOWN,
				MessageTypes.INPUT_SUB_ABILITY_PRESS,
				MessageTypes.INPUT_SUB_ABILITY_UP
			);

			// Switch Weapon
			if(player.GetButtonDown((int)InputActionID.SwitchWeapon)) {
				SendInputButtonMessage(MessageTypes.INPUT_SWITCH_WEAPON_DOWN, i);
			}

			// Start Button
			if(player.GetButtonDown((int)InputActionID.Start)) {
				SendInputButtonMessage(MessageTypes.INPUT_START, i);
			}

		}
		
	}

	/// <summary>
	/// Sends an INPUT_AXIS message every frame, even at rest, and updates the player's stored axis
	/// and one-shot UI step.
	/// </summary>
	void CheckForAxisInput(Player player) {
		GameInputMessage message = new GameInputMessage();
		message.mType = MessageTypes.INPUT_AXIS;
		message.analog.x = player.GetAxis((int)InputActionID.Move);
		message.analog.y = player.GetAxis((int)InputActionID.MoveVertical);
        message.player_id = player.id;

        // Indexed by player.id, so the id must be below GameManager.MaxPlayerAmount.
        PlayerInputInfo playerInfo = _playerInputInfos[player.id];
        playerInfo.axis = message.analog;

        Vector2 rawAxis = Vector2.zero;
		rawAxis.x = player.GetAxis((int)InputActionID.UIMove);
		rawAxis.y = player.GetAxis((int)InputActionID.UIMoveVertical);

		// The one-shot UI step is derived from the movement values in message.analog read above.
		UpdateUiAxis(message.analog, ref playerInfo.isAxisTriggered, ref playerInfo.uiAxis);
        if (onTranslateMessage != null) { onTranslateMessage(message); }
    }

    /// <summary>
    /// Example with a 0.4 threshold: from rest, (0.1, 0.8) gives uiAxis (0, 1) and sets the latch.
    /// The same input next frame gives (0, 0), and the latch clears only once both axes are below
    /// 0.4. When both axes exceed the threshold, vertical wins.
    /// </summary>
    private void UpdateUiAxis(Vector2 axis, ref bool isAxisTriggered, ref Vector2 uiAxis) {
        uiAxis.x = 0;
        uiAxis.y = 0;

        bool y = Mathf.Abs(axis.y) >= axisTriggerThreshold;
        bool x = Mathf.Abs(axis.x) >= axisTriggerThreshold;
        if (y && !isAxisTriggered) {
            uiAxis.y = axis.y > 0f ? 1f : -1f;
            isAxisTriggered = true;
        }
        else if (x && !isAxisTriggered) {
            uiAxis.x = axis.x > 0f ? 1f : -1f;
            isAxisTriggered = true;
        }
        else if (!y && !x) {
            isAxisTriggered = false;
        }
    }

    #endregion

    #region Input Accessors

    /// <summary>
    /// Returns the movement axis stored by the last Update; it throws for ids outside the array or
    /// before Start has run.
    /// </summary>
    public Vector2 GetPlayerAxis(int playerID) {
        return _playerInputInfos[playerID].axis;
    }

    /// <summary>
    /// Non-zero only on the frame a UI step fires, as set by UpdateUiAxis.
    /// </summary>
    public Vector2 GetPlayerAxisOffset(int playerID) {
        return _playerInputInfos[playerID].uiAxis;
    }

    /// <summary>
    /// Clears the steps for every player; the next Update recomputes them.
    /// </summary>
    public void ResetPlayerAxisOffsets() {
        for (int i = 0; i < GameManager.MaxPlayerAmount; i++) {
            PlayerInputInfo playerInputInfo = _playerInputInfos[i];
            playerInputInfo.uiAxis = Vector2.zero;
        }
    }

    public bool IsUsingKeyboard(int playerID) {
        return GetCurrentController(playerID) is Keyboard;
    }

    /// <summary>
    /// Order of preference: the last active controller if it is a joystick, then the first enabled
    /// joystick, then the first joystick even if disabled. Only player 0 falls back to the
    /// keyboard, and other players with no joystick get null. Example: player 0 typing on the
    /// keyboard with a pad assigned still gets the pad.
    /// </summary>
    public Controller GetCurrentController(int playerID = 0) {
        Player player = _players.GetPlayer(playerID);
        if (player != null) {
            Controller controller = player.controllers.GetLastActiveController();
            if (controller is Joystick)
                return controller;

            IList<Joystick> joysticks = player.controllers.Joysticks;
            if (joysticks.Count > 0) {
                foreach (Joystick joystick in joysticks) {
                    if (joystick.enabled) {
                        return joystick;
                    }
                }
                return player.controllers.Joysticks[0];
            }
            if (playerID == 0)
                return player.controllers.Keyboard;
        }
        return null;
    }

    /// <summary>
    /// Looks up the joystick by Rewired controller id and reports true only if it exists and is
    /// connected.
    /// </summary>
    public bool IsJoystickInUse(int a_iJoystickNumber) {
        Controller controller = ReInput.controllers.GetController(ControllerType.Joystick, a_iJoystickNumber);
        return controller != null && controller.isConnected;
    }

	/// <summary>
	/// The first joystick is captured before clearing so it can be handed on. For player 0 the
	/// controller is re-resolved; for other players the pad goes to the first player without one,
	/// but only while player 0 is not on a joystick. Players are then recounted and maps saved.
	/// </summary>
	public void UnassignPlayerJoysticks(int a_playerID) {
		Player player = _players.GetPlayer(a_playerID);
		int count = player.controllers.Joysticks.Count;
		if(count == 0) { return; }
		Joystick joystick = player.controllers.Joysticks[0];

		player.controllers.ClearControllersOfType(ControllerType.Joystick);
		if(a_playerID == 0) {
			UpdateController1();
		} else if(!(currController1 is Joystick) && joystick != null) {
			AssignJoystickToNextOpenPlayer(joystick);
		}
		UpdatePlayerCount();
        SavePlayerInputData();
	}

	/// <summary>
	/// The flag is cleared by the next Update, which skips that frame entirely.
	/// </summary>
	public void IgnoreInputNextFrame() {
		isInputIgnoredThisFrame = true;
	}

    /// <summary>
    /// At most one message per action per frame, with down taking priority over held and held over
    /// up.
    /// </summary>
    private void TrySendInputButtonMessage(Player player, int actionID, MessageTypes downMessage, MessageTypes pressMessage, MessageTypes upMessage) {
        if (player.GetButtonDown(actionID)) {
            SendInputButtonMessage(downMessage, player.id);
        }
        else if (player.GetButton(actionID)) {
            SendInputButtonMessage(pressMessage, player.id);
        }
        else if (player.GetButtonUp(actionID)) {
            SendInputButtonMessage(upMessage, player.id);
        }
    }

	/// <summary>
	/// The message is built only when there is a subscriber.
	/// </summary>
	void SendInputButtonMessage(MessageTypes msgType, int playerID) {
		if(onTranslateMessage != null) {
			GameInputMessage message = new GameInputMessage();
			message.mType = msgType;
            message.player_id = playerID;
            onTranslateMessage(message);
		}
	}

	/// <summary>
	/// Reads player 0's keyboard only and returns false when it has none.
	/// </summary>
	public bool GetKeyDown(KeyCode keyCode) {
		Keyboard keyboard = player1.controllers.Keyboard;
		return keyboard != null && keyboard.GetKeyDown(keyCode);
	}

    /// <summary>
    /// These overloads all read player 0 only.
    /// </summary>
    public bool GetButtonDown(InputActionID actionID) { return player1.GetButtonDown((int)actionID); }
 	public bool GetButton(InputActionID actionID) { return player1.GetButton((int)actionID); }
	public bool GetButtonUp(InputActionID actionID) { return player1.GetButtonUp((int)actionID); }

    public bool GetButtonDown(string actionName) { return player1.GetButtonDown(actionName); }
    public bool GetButton(string actionName) { return player1.GetButton(actionName); }
    public bool GetButtonUp(string actionName) { return player1.GetButtonUp(actionName); }

    /// <summary>
    /// Per-player versions of the same button edges.
    /// </summary>
    public bool GetButtonDown(InputActionID actionID, int playerID) {
        Player player = _players.GetPlayer(playerID);
        return player.GetButtonDown((int)actionID);
    }
    public bool GetButton(InputActionID actionID, int playerID) {
        Player player = _players.GetPlayer(playerID);
        return player.GetButton((int)actionID);
    }
    public bool GetButtonUp(InputActionID actionID, int playerID) {
        Player player = _players.GetPlayer(playerID);
        return player.GetButtonUp((int)actionID);
    }

    public bool GetConfirmButton() {
		return player1.GetButtonDown((int)confirmActionID);
	}

	public bool GetCancelButton() {
		return player1.GetButtonDown((int)cancelActionID);
	}

	/// <summary>
	/// Player index 1 is consulted only while isConnectedPlayer2 is set.
	/// </summary>
	public bool GetConfirmButtonAnyPlayer() {
		if(player1.GetButtonDown((int)confirmActionID)) { return true; }
		if(isConnectedPlayer2) {
			Player player2 = _players.GetPlayer(1);
			return player2.GetButtonDown((int)confirmActionID);
		}
		return false;
	}

	public bool GetCancelButtonAnyPlayer() {
		if(player1.GetButtonDown((int)cancelActionID)) { return true; }
		if(isConnectedPlayer2) {
			Player player2 = _players.GetPlayer(1);
			return player2.GetButtonDown((int)cancelActionID);
		}
		return false;
	}

    /// <summary>
    /// True when any button of that player went down this frame.
    /// </summary>
    public bool GetAnyButtonDown(int playerID) {
        Player player = _players.GetPlayer(playerID);
        return player.GetAnyButtonDown();
    } 

	/// <summary>
	/// Only the first of player 0's joysticks that has a PS4GamepadExtension is checked; the loop
	/// stops after it whether or not a button was down.
	/// </summary>
	public bool GetDebugMenuButtonDown() {
		IEnumerable<Joystick> joysticks = player1.controllers.Joysticks;
		foreach(Joystick joystick in joysticks) {
			PS4GamepadExtension ps4Ext = joystick.GetExtension<PS4GamepadExtension>();
			if(ps4Ext == null) { continue; }

			if(joystick.GetButtonDownById((int)EPS4ButtonIDs.TOUCHPAD)) {
				Debug.Log("Touchpad button down");
				return true;
			} else if(joystick.GetButtonDownById((int)EPS4ButtonIDs.RIGHT_STICK)) {
				Debug.Log("Right stick button down");
				return true;
			}

			break;
		}
		return false;
	}

	/// <summary>
	/// Called through HeroManager.S.PlayerColorChangedEvent. A PS4GamepadExtension pad gets the
	/// color and ends the loop, while a DualShock4Extension pad gets it and the loop continues to
	/// the next joystick.
	/// </summary>
	public void SetPlayerColor(int playerID, Color color) {
		Player player = _players.GetPlayer(playerID);
		foreach(Joystick joystick in player.controllers.Joysticks) {
			PS4GamepadExtension ext = joystick.GetExtension<PS4GamepadExtension>();
			if(ext != null) {
				ext.SetLightColor(color);
				break;
			}

			DualShock4Extension ext4 = joystick.GetExtension<DualShock4Extension>();
			if(ext4 != null) {
				ext4.SetLightColor(color);
			}
		}
	}

    /// <summary>
    /// Resolves generic Confirm and Cancel to the UI submit and cancel ids; every other id is
    /// returned unchanged.
    /// </summary>
    public InputActionID GetActionIdAlias(InputActionID id) {
        if (id == InputActionID.Confirm) {
            return confirmActionID;
        }
        else if (id == InputActionID.Cancel) {
            return cancelActionID;
        }
        return id;
    }

    /// <summary>
    /// Finds the hardware GUID and element identifier bound to an action, defaulting to Guid.Empty
    /// and -1 when nothing matches. On consoles a player with no joystick borrows the other
    /// player's joystick, or failing that player 0's cached maps.
    /// </summary>
    public void GetActionElementIdentifierID(int playerID, InputActionID actionID, out System.Guid controllerGUID, out int elementIdentifierID) {
        controllerGUID = System.Guid.Empty;
        elementIdentifierID = -1;

        int actionIDInt = (int)actionID;
        
        Player player = _players.GetPlayer(playerID);
        if (player == null || player.controllers.Joysticks.Count == 0) {
            if (!PlatformManager.IsConsolePlatform()) {
                return;
            }
            // it's P1 using keyboard and P2's PS4 controller isn't initialized yet
            int otherPlayerID = (playerID == 0) ? 1 : 0;
            Joystick joystick = GetCurrentController(otherPlayerID) as Joystick;
            if (joystick != null) {
                player = _players.GetPlayer(otherPlayerID);
            }
            else {
                // find cached shell version of controller from when it was used by P2
                if (_currJoystickMapsP1 != null) {
                    // The first element map bound to the action wins, paired with the cached GUID
                    // rather than a live joystick's.
                    foreach (JoystickMap joystickMap in _currJoystickMapsP1) {
                        foreach (ActionElementMap curr in joystickMap.AllMaps) {
                            if (curr.actionId == actionIDInt) {
                                controllerGUID = _currJoystickGuidP1;
                                elementIdentifierID = curr.elementIdentifierId;
                                return;
                            }
                        }
                    }
                }

                return;
            }
        }

        // Only the player's first joystick is searched, and the first matching element map is
        // returned.
        Joystick joystick1 = player.controllers.Joysticks[0];
        JoystickMap[] maps = player.controllers.maps.GetMaps<JoystickMap>(joystick1.id);
        foreach (JoystickMap map in maps) {
            foreach (ActionElementMap curr in map.AllMaps) {
                if (curr.actionId == actionIDInt) {
                    controllerGUID = joystick1.hardwareTypeGuid;
                    elementIdentifierID = curr.elementIdentifierId;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Reads the one-shot UI step, so it is true only on the frame a step fires. For example, Up is
    /// true only when uiAxis.y is 1.
    /// </summary>
    public bool IsDirectionTriggered(int playerID, InputActionID id) {
        if (id == InputActionID.Up) { return GetPlayerAxisOffset(playerID).y > 0f; }
        else if (id == InputActionID.Down) { return GetPlayerAxisOffset(playerID).y < 0f; }
        else if (id == InputActionID.Left) { return GetPlayerAxisOffset(playerID).x < 0f; }
        else if (id == InputActionID.Right) { return GetPlayerAxisOffset(playerID).x > 0f; }
        return false;
    }

    /// <summary>
    /// Returns the element name bound to an action for the player's current controller, or null. On
    /// consoles a keyboard player borrows the other player's pad or player 0's cached maps.
    /// </summary>
    public string GetActionKeyName(InputActionID inputAction, int playerID) {
        Player player = _players.GetPlayer(playerID);
        if (player == null) {
            Debug.LogWarning("Player " + playerID + " not init yet");
            return null;
        }

        Controller controller = GetCurrentController(playerID);
        if (controller is Keyboard && PlatformManager.IsConsolePlatform()) {
            // it's P1 using keyboard and P2's PS4 controller isn't initialized yet
            int playerOtherID = (playerID == 0) ? 1 : 0;
            Joystick joystick = GetCurrentController(playerOtherID) as Joystick;
            if (joystick != null) {
                player = _players.GetPlayer(playerOtherID);
                controller = joystick;
            }
            else {
                // find cached shell version of controller from when it was used by P2
                if (_currJoystickMapsP1 != null) {
                    int actionInt = (int)inputAction;
                    foreach (JoystickMap joystickMap in _currJoystickMapsP1) {
                        foreach (ActionElementMap curr in joystickMap.AllMaps) {
                            if (curr.actionId == actionInt) {
                                return curr.elementIdentifierName; ;
                            }
                        }
                    }
                }
            }
        }

        // When the controller has no element mapped to the action, the result is null.
        ActionElementMap map = player.controllers.maps.GetFirstElementMapWithAction(controller, (int)inputAction, true);
        return (map != null) ? map.elementIdentifierName : null;
    }

    /// <summary>
    /// Finds the element name for one pole of an axis action. A player with no resolved controller
    /// falls back to the first joystick among its controllers, and null is returned if there is
    /// none.
    /// </summary>
    public string GetAxisActionKeyName(InputActionID inputAction, Pole axisContribution, int playerID) {
        Player player = _players.GetPlayer(playerID);
        if (player == null) {
            Debug.LogWarning("Player " + playerID + " not init yet");
            return null;
        }

        Controller controller = GetCurrentController(playerID);
        if (controller == null) {
            IEnumerator<Controller> coor = player.controllers.Controllers.GetEnumerator();
            while (coor.MoveNext()) {
                if (coor.Current.type == ControllerType.Joystick) {
                    controller = coor.Current;
                    break;
                }
            }
            if (controller == null) {
                Debug.LogWarning("Player " + playerID + " not assigned a controller yet");
                return null;
            }
        }

        IEnumerable<ActionElementMap> maps = player.controllers.maps.ElementMapsWithAction(controller, (int)inputAction, true);
        foreach (ActionElementMap map in maps) {
            // A full-range normal axis matches regardless of pole, so a single element serving
            // both directions is still named.
            if (map.axisContribution == axisContribution || 
                map.axisType == AxisType.Normal && map.axisRange == AxisRange.Full) { // left and right triggers
                return map.elementIdentifierName;
            }
        }
        return null;
    }

    #endregion

    #region Change Controls

    public bool UseCrossAsEnter() { return _useCrossAsEnter; }
    /// <summary>
    /// Stores the choice, rebinds the UI maps of matching pads and saves through
    /// UpdateUseCrossAsEnter.
    /// </summary>
    public void SetUseCrossAsEnter(bool useCrossAsEnter) {
        _useCrossAsEnter = useCrossAsEnter;
        Debug.Log("SetUseCrossAsEnter " + useCrossAsEnter);
        UpdateUseCrossAsEnter();
    }

    /// <summary>
    /// Rebinds the UI-category maps of joysticks whose hardwareTypeGuid equals ps4GUID. An empty
    /// GUID only logs a warning and is still processed; any other GUID is skipped. Afterwards all
    /// maps are saved.
    /// </summary>
    private void UpdateUseCrossAsEnter() {
        if (_players == null) {
            Debug.LogWarning("UpdateUseCrossAsEnter: InputManager not init");
            return;
        }

        System.Guid ps4GUID = new System.Guid("cd9718bf-a87a-44bc-8716-60a0def28a9f");
        // When true, the element named cross gets UISubmit and circle gets UICancel; when false
        // the two actions swap.
        InputActionID enterElement = _useCrossAsEnter ? InputActionID.UISubmit : InputActionID.UICancel;
        InputActionID cancelElement = _useCrossAsEnter ? InputActionID.UICancel : InputActionID.UISubmit;
        int crossElementID = 6;
        int circleElementID = 7;

        foreach (Player player in _players.Players) {
            IList<Joystick> joystickList = player.controllers.Joysticks;
            foreach (Joystick joystick in joystickList) {

                if (joystick.hardwareTypeGuid == System.Guid.Empty) {
                    Debug.LogWarning(joystick.name + " empty guid, hardwareGuid " + joystick.hardwareTypeGuid + ", hardwareName " + joystick.hardwareName + ", id " + joystick.id);
                }
                else if (joystick.hardwareTypeGuid != ps4GUID) {
                    Debug.Log(joystick.name + " is not a PS4 controller, hardwareGuid " + joystick.hardwareTypeGuid + ", hardwareName " + joystick.hardwareName + ", id " + joystick.id);
                    continue;
                }

                JoystickMap[] joystickMaps = player.controllers.maps.GetMaps<JoystickMap>(joystick.id);
                foreach (var curr in joystickMaps) {

                    if (curr.categoryId == kCategoryUI) {
                        Debug.Log(player.name + ": " + joystick.name + ", map category " + curr.categoryId);

                        TrySetElement(curr, crossElementID, (int)enterElement);
                        TrySetElement(curr, circleElementID, (int)cancelElement);
                    }
                }
            }
        }

        SavePlayerInputData();
    }

    /// <summary>
    /// True until preferences load saved data or a save creates it.
    /// </summary>
    public bool IsFirstRun() { return _inputData == null; }

    /// <summary>
    /// Raises ControllerChangedEvent immediately, unlike the one-frame delay used by
    /// UpdateController1.
    /// </summary>
    public void OnUIMapChanged(ControllerMap mapToMatch) {
        if (ControllerChangedEvent != null) {
            ControllerChangedEvent();
        }
    }

    /// <summary>
    /// Copies the submit and cancel button names from mapToMatch onto every other UI joystick map
    /// of players currently using a joystick. It stops early if either action is missing from
    /// mapToMatch and saves only when some map was changed.
    /// </summary>
    private void SyncUIConfirmToMap(ControllerMap mapToMatch) {
        int submitActionID = (int)InputActionID.UISubmit;
        int cancelActionID = (int)InputActionID.UICancel;

        ActionElementMap submitMap = mapToMatch.GetFirstButtonMapWithAction(submitActionID);
        if (submitMap == null) {
            Debug.LogWarning("UISubmit not found in map " + mapToMatch.name);
            return;
        }

        ActionElementMap cancelMap = mapToMatch.GetFirstButtonMapWithAction(cancelActionID);
        if (cancelMap == null) {
            Debug.LogWarning("UICancel not found in map " + mapToMatch.name);
            return;
        }

        string submitElementIdName = submitMap.elementIdentifierName;
        string cancelElementIdName = cancelMap.elementIdentifierName;
        Debug.Log("submitElementIdName " + submitElementIdName + ", cancelElementIdName " + cancelElementIdName);

        bool saveInputData = false;
        int elementIdentifierID;
        foreach (Player player in _players.Players) {
            Joystick joystick = GetCurrentController(player.id) as Joystick;
            if (joystick == null) {
                Debug.LogWarning("player " + player.name + ", not using joystick");
                continue;
            }

            IEnumerable<JoystickMap> playerMaps = player.controllers.maps.GetAllMapsInCategory<JoystickMap>(kCategoryUI);
            foreach (var playerMapCurr in playerMaps) {
                // The source map itself is skipped so it is never rewritten.
                if (playerMapCurr == mapToMatch) {
                    Debug.LogWarning("player " + player.name + ", ignore map " + playerMapCurr.name);
                    continue;
                }

                submitMap = playerMapCurr.GetFirstButtonMapWithAction(submitActionID);
                if (submitMap == null || submitElementIdName != submitMap.elementIdentifierName) {
                    // Element ids are looked up by name on each player's current joystick, so the
                    // same button name can resolve to different ids on different hardware.
                    elementIdentifierID = TryGetElementIdentifierID(joystick, submitElementIdName);
                    TrySetElement(playerMapCurr, elementIdentifierID, submitActionID);
                    saveInputData = true;
                }

                cancelMap = playerMapCurr.GetFirstButtonMapWithAction(cancelActionID);
                if (cancelMap == null || cancelElementIdName != cancelMap.elementIdentifierName) {
                    elementIdentifierID = TryGetElementIdentifierID(joystick, cancelElementIdName);
                    TrySetElement(playerMapCurr, elementIdentifierID, cancelActionID);
                    saveInputData = true;
                }
            }
        }

        if (saveInputData) {
            SavePlayerInputData();
        }
    }

    /// <summary>
    /// Linear search by element name over the joystick's identifiers; it returns -1 when no name
    /// matches.
    /// </summary>
    private int TryGetElementIdentifierID(Joystick joystick, string name) {
        IList<ControllerElementIdentifier> elementIDs = joystick.ElementIdentifiers;
        foreach (var currElement in elementIDs) {
            if (currElement.name == name) {
                return currElement.id;
            }
        }
        return -1;
    }

    /// <summary>
    /// Replace the button that matched actionID with the button that matches elementIdentifierID,
    /// or assign the button from elementIdentifierID to actionID
    /// </summary>
    private void TrySetElement(JoystickMap map, int elementIdentifierID, int actionID) {
        // Finds the button map currently bound to this element; if it is already bound to the
        // requested action, nothing changes.
        ActionElementMap existingPairing = map.GetFirstButtonMapMatch(p => p.elementIdentifierId == elementIdentifierID);
        if (existingPairing != null && existingPairing.actionId == actionID) {
            Debug.Log("Already using " + existingPairing.elementIdentifierName + " as " + (InputActionID)actionID);
            return;
        }
        ElementAssignment assignment;
        if(existingPairing != null) {
            // copy axisContribution and id
            assignment = new ElementAssignment(elementIdentifierID, (int)actionID, existingPairing.axisContribution, existingPairing.id);
        } else {
            assignment = new ElementAssignment(elementIdentifierID, (int)actionID, Pole.Positive);
        }

        bool success = map.ReplaceOrCreateElementMap(assignment);
        Debug.LogWarning("Using " + elementIdentifierID + " as " + (InputActionID)actionID + ", replacing with " + (InputActionID)actionID + ", result " + success);
    }

    #endregion

    #region Controller Helpers

    public void SetRumbleEnabled(bool enable) {
        // A no-op when unchanged, so DataManager.Instance is told only about real changes.
        if (isRumbleEnabled == enable)
            return;
        isRumbleEnabled = enable;

        DataManager.Instance.SetRumbleEnabled(enable);
    }

    public void StartControllerRumble(int playerID, float strength, float duration) {
        // Nothing happens when rumble is off or when strength or duration is zero or negative.
        if (!isRumbleEnabled || strength <= 0f || duration <= 0f)
            return;

        Joystick joystick = GetCurrentController(playerID) as Joystick;
        if (joystick == null || !joystick.supportsVibration)
            return;

        // At most two motors are driven. For example, a pad reporting four motors vibrates motors
        // 0 and 1, and a one-motor pad only motor 0.
        int c = Mathf.Min(joystick.vibrationMotorCount, 2);
        for (int i = 0; i < c; i++) {
            joystick.SetVibration(i, strength, duration);
        }
    }
    #endregion

    #region Controller Connections

    /// <summary>
    /// Logs the pad, resolves its owner and records it in _joystickToPlayerMap. When an owner is
    /// found, it restores saved maps, refreshes player 0 if needed, shows the alert and recounts
    /// players.
    /// </summary>
    private void OnControllerConnected(ControllerStatusChangedEventArgs args) {
        StringBuilder sb = GUIDebugMenuManager.GetStringBuilder();
        sb.Append(Time.frameCount+" A controller was connected! Name = " + args.name + ", Id = " + args.controllerId + ", Type = " + args.controllerType);

        if (args.controllerType == ControllerType.Joystick) {
            Joystick joystick = ReInput.controllers.GetJoystick(args.controllerId);
            
            sb.Append("\nsupportsVibration: "+joystick.supportsVibration);
            
            sb.Append("\nguid: " + joystick.hardwareTypeGuid + ", hardwareName " + joystick.hardwareName);
            foreach (ControllerElementIdentifier curr in joystick.ElementIdentifiers) {
                sb.Append("\n    " + curr.name + ", id " + curr.id + ", elementType " + curr.elementType);
            }

            if (_joystickToPlayerMap.ContainsKey(joystick.id)) {
                int previousPlayerID = _joystickToPlayerMap[joystick.id];
                Player player = _players.GetPlayer(previousPlayerID);
                sb.Append("\n"+joystick.name+" previously mapped to "+ player.name);
            }
            
            Player assignedPlayer = null;
            // An unowned pad goes to the first player without one; otherwise the loop finds the
            // player Rewired already gave it to and records that player.
            if (!ReInput.controllers.IsJoystickAssigned(joystick)) {
                Debug.LogWarning(joystick.name + ": joystick is unassigned");
                assignedPlayer = AssignJoystickToNextOpenPlayer(joystick);
            }
            else {
                // Rewired tries to reassign the joystick to its last known player
                for (int i = 0; i < _players.Players.Count; i++) {
                    Player player = _players.Players[i];
                    if (player.controllers.ContainsController(joystick)) {
                        sb.Append("\n" + args.name + " auto-assigned to " + player.name+" by Rewired");
                        if (_joystickToPlayerMap.ContainsKey(joystick.id)) {
                            _joystickToPlayerMap[joystick.id] = player.id;
                        }
                        else {
                            _joystickToPlayerMap.Add(joystick.id, player.id);
                        }
                        assignedPlayer = player;
                        break;
                    }
                }
            }

            // When every player already has a pad and Rewired assigned none, nothing beyond
            // logging happens.
            if(assignedPlayer != null) {

                // Check if there was previous button map for this joystick that was saved
                if (_inputData != null) {
                    // Saved maps for this pad are loaded only if saved data exists.
                    _inputData.LoadJoystickMaps(assignedPlayer, joystick);
                }

                // Using the joystick, change currController1
                if(assignedPlayer.id == 0) {
                    UpdateController1();
                }

                ShowControllerConnectedAlert(joystick, assignedPlayer);
                UpdatePlayerCount();
            }
        }

        Debug.Log(sb.ToString());
    }

    /// <summary>
    /// The localized template receives the controller name as {0} and the player name as {1}, and
    /// the text is faded in and out with 1f passed as its timing.
    /// </summary>
    private void ShowControllerConnectedAlert(Joystick joystick, Player p) {
        DialogController dc = DialogController.S;
        string controllerName = dc.GetLocalizedJoystickName(joystick);
        string playerName = dc.GetPlayerDisplayName(p.id);
        string controllerConnectedText = string.Format(dc.GetLocalizedText(controllerConnectedTextID), controllerName, playerName);
        MenuManager.S.GetSubtitleUI().FadeInOutTutorialText(controllerConnectedText, 1f);
    }

    /// <summary>
    /// Only joysticks present in the ownership record are handled, using their recorded owner. The
    /// record entry is kept so a reconnect can be recognized.
    /// </summary>
    private void OnControllerDisconnected(ControllerStatusChangedEventArgs args) {
        string msg = Time.frameCount+" A controller was disconnected! Name = " + args.name + ", Id = " + args.controllerId + ", Type = " + args.controllerType;

        if (args.controllerType == ControllerType.Joystick && _joystickToPlayerMap.ContainsKey(args.controllerId)) {
            int playerID = _joystickToPlayerMap[args.controllerId];
            msg += "\nPlayer[" + playerID + "] disconnected " + args.name;
            if(playerID == 0) {
                UpdateController1();
                msg += "\n"+player1.name+" now using "+currController1.name;
            }
            UpdatePlayerCount();
        }
        Debug.Log(msg);
    }

    /// <summary>
    /// Hands the joystick to the first player that has no joystick, and records the assignment.
    /// Returns that player, or null if every player already had a pad.
    /// </summary>
    private Player AssignJoystickToNextOpenPlayer(Joystick joystick) {
        // Players are tried in list order, so player 0 is preferred when it has no joystick; the
        // owner is recorded in _joystickToPlayerMap.
        Player next = null;
        foreach (Player player in _players.Players) {
            if (player.controllers.joystickCount > 0)
                continue;
            player.controllers.AddController(joystick, true);

            if (_joystickToPlayerMap.ContainsKey(joystick.id)) {
                _joystickToPlayerMap[joystick.id] = player.id;
            }
            else {
                _joystickToPlayerMap.Add(joystick.id, player.id);
            }
            Debug.Log(joystick.name + " assigned to " + player.name+" by InputManager");
            next = player;
            break;
        }
        return next;
    }

    /// <returns>true if playerCount changed</returns>
    public bool UpdatePlayerCount() {
        // The count depends only on player index 1 owning a connected joystick. For example, one
        // connected pad on it gives 2, and none gives 1.
        isConnectedPlayer2 = false;
        Player player2 = _players.GetPlayer(1);

        foreach (Joystick joystick in player2.controllers.Joysticks) {
            if (joystick.isConnected) {
                isConnectedPlayer2 = true;
                break;
            }
        }

        // isPlaying follows the same test, so Update skips player index 1 while it has no
        // connected pad.
        player2.isPlaying = isConnectedPlayer2;

        int prevPlayerCount = _playerCount;
        _playerCount = isConnectedPlayer2 ? 2 : 1;
        bool changed = prevPlayerCount != _playerCount;
        if(changed) {
            GUIDebugMenuManager.LogColor("cyan", "PlayerCount changed: " + playerCount+", previous "+prevPlayerCount+", Player2 connected? "+isConnectedPlayer2);

            if(PlayerCountChangedEvent != null) {
                PlayerCountChangedEvent();
            }

            // A drop from 2 to 1 while in game with no menu open shows the ControllerDisconnected
            // menu.
            if(_playerCount < prevPlayerCount) {
                // if we could tell whether player one or two disconnected, we could refocus the hero correctly
                // if controller 1 disconnected, controller 2 controlls the switched focus hero
                MenuManager menuManager = MenuManager.S;
                if (!menuManager.isMenuOpen && gameManager.currentGameStatus == GameStatuses.IN_GAME) {
                    MenuManager.MenuInfo info = menuManager.GetMenuInfo(MenuType.ControllerDisconnected);
                    menuManager.OpenMenu(info.GetInstance());
                }
            }
        }
        return changed;
    }
    #endregion

    /// <summary>
    /// Creates the data object if needed, re-records each player's first joystick as owned by that
    /// player, then saves every map.
    /// </summary>
    public void SavePlayerInputData() {
        if (_inputData == null) {
            _inputData = new PlayerInputData();
        }

        for (int i = 0; i < _players.Players.Count; i++) {
            Player player = _players.Players[i];
            if (player.controllers.joystickCount > 0) {
                Joystick joystick = player.controllers.Joysticks[0];
                if (_joystickToPlayerMap.ContainsKey(joystick.id)) {
                    _joystickToPlayerMap[joystick.id] = player.id;
                }
                else {
                    _joystickToPlayerMap.Add(joystick.id, player.id);
                }
            }
        }

        _inputData.SaveAllMaps();
    }

    /// <summary>
    /// Built once from localizedControllerNames; new Guid throws on a malformed string, and Add
    /// throws on a duplicate GUID.
    /// </summary>
    public Dictionary<System.Guid, LocalizedControllerName> GetControllerGuidToTextIDMap() {
        if (_controllerGuidToTextIdMap == null) {
            _controllerGuidToTextIdMap = new Dictionary<System.Guid, LocalizedControllerName>();
            for (int i = 0, imax = localizedControllerNames.Length; i < imax; i++) {
                LocalizedControllerName curr = localizedControllerNames[i];
                System.Guid guid = new System.Guid(curr.controllerGUID);
                _controllerGuidToTextIdMap.Add(guid, curr);
            }
        }

        return _controllerGuidToTextIdMap;
    }

    /// <returns>null if not mapped</returns>
    public string GetControllerTextID(Joystick joystick) {
        // Returns the text id for the pad's hardware GUID, or null when that GUID is not listed.
        Dictionary<System.Guid, LocalizedControllerName> map = GetControllerGuidToTextIDMap();
        if (map.ContainsKey(joystick.hardwareTypeGuid)) {
            return map[joystick.hardwareTypeGuid].textID;
        }
        return null;
    }

    /// <summary>
    /// Returns the text id for one element of the pad, building the per-controller element lookup
    /// on first request. It returns null when the GUID or the element id is not listed.
    /// </summary>
    public string GetControllerElementTextID(Joystick joystick, int elementID) {
        Dictionary<System.Guid, LocalizedControllerName> map = GetControllerGuidToTextIDMap();
        if (map.ContainsKey(joystick.hardwareTypeGuid)) {
            LocalizedControllerName controllerLocalizedName = map[joystick.hardwareTypeGuid];

            Dictionary<int, string> elementMap = controllerLocalizedName._elementNameMap;
            if (elementMap == null) {
                elementMap = new Dictionary<int, string>();
                controllerLocalizedName._elementNameMap = elementMap;
                foreach (ControllerLocalizedElementName name in controllerLocalizedName.elementNames) {
                    elementMap.Add(name.elementID, name.textID);
                }
            }        

            if (elementMap.ContainsKey(elementID)) {
                return elementMap[elementID];
            }
        }
        return null;
    }
}
