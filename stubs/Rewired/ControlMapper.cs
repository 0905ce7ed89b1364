// Stand-in for Rewired's Control Mapper UI (ControlMapper, LanguageData): a window that opens and closes on the cancel action; nothing is drawn.
using System;
using UnityEngine;

namespace Rewired.UI.ControlMapper
{
    /// <summary>The mapper's texts for one language; only referenced, never read by the stand-in.</summary>
    public class LanguageData : ScriptableObject
    {
    }

    /// <summary>
    /// Open() shows the mapping screen; ShowAssignControllerWindowExternal shows the window that
    /// hands a joystick to a player (no joystick is ever pressed, so it only closes). Either closes
    /// when any playing player presses the cancel action (named by cancelAction, as the real
    /// mapper's inspector setting): the screen raises ScreenClosedEvent, the assign window calls
    /// its callback.
    /// </summary>
    public class ControlMapper : MonoBehaviour
    {
        public Rewired.InputManager rewiredInputManager;
        public LanguageData language;
        public string cancelAction = "UICancel";

        public event Action ScreenClosedEvent;
        public event Action<ControllerMap> ActionAssignedEvent;
        public event Action RestoreDefaultsEvent;

        bool _isOpen;
        Action _assignWindowClosed;
        int _openedFrame;

        public bool isOpen { get { return _isOpen; } }

        public void Open()
        {
            _isOpen = true;
            _openedFrame = Time.frameCount;
        }

        public void Close(bool save)
        {
            if (!_isOpen)
                return;
            _isOpen = false;
            if (ScreenClosedEvent != null)
                ScreenClosedEvent();
        }

        public void ShowAssignControllerWindowExternal(Transform parent, Action onClose, int playerId)
        {
            _assignWindowClosed = onClose;
            _openedFrame = Time.frameCount;
        }

        void Update()
        {
            // A press in the frame that opened a window belongs to whatever opened it.
            if ((!_isOpen && _assignWindowClosed == null) || Time.frameCount == _openedFrame || !CancelPressed())
                return;
            if (_assignWindowClosed != null)
            {
                Action callback = _assignWindowClosed;
                _assignWindowClosed = null;
                callback();
            }
            else if (_isOpen)
            {
                Close(true);
            }
        }

        bool CancelPressed()
        {
            foreach (Player player in ReInput.players.Players)
                if (player.isPlaying && player.GetButtonDown(cancelAction))
                    return true;
            return false;
        }
    }
}
