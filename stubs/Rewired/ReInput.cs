// Stand-in for Rewired's ReInput: the static entry to the players and the system's controllers.
//
// Stand-in-only calls, used by the host and tests, plug in and unplug a joystick as Rewired sees a
// pad come and go (no joystick is connected at the start):
//   ReInput.ConnectJoystick(string name)     // a new joystick (the next free id) joins the system's
//                                            // list, unassigned; ControllerConnectedEvent is raised
//   ReInput.DisconnectJoystick(int id)       // it leaves the system's list and every player, is no
//                                            // longer connected; ControllerDisconnectedEvent is raised
using System;
using System.Collections.Generic;
using Rewired.Data;

namespace Rewired
{
    /// <summary>
    /// Started by a Rewired.InputManager (and stopped when it is destroyed). Read before any
    /// InputManager woke, it starts itself with an empty UserData (two players, no actions, no maps).
    /// </summary>
    public static class ReInput
    {
        static PlayerHelper _players;
        static ControllerHelper _controllers;
        static UserData _userData;
        internal static InputManager owner;

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        public static PlayerHelper players { get { EnsureStarted(); return _players; } }
        public static ControllerHelper controllers { get { EnsureStarted(); return _controllers; } }

        internal static UserData userData { get { EnsureStarted(); return _userData; } }

        internal static void Initialize(UserData data, InputManager manager)
        {
            owner = manager;
            _userData = data ?? new UserData();
            ControllerConnectedEvent = null;
            ControllerDisconnectedEvent = null;
            _controllers = new ControllerHelper();
            _players = new PlayerHelper();
            for (int i = 0; i < _userData.players.Count; i++)
                _players.list.Add(new Player(i, _userData.players[i]));
        }

        internal static void Shutdown()
        {
            owner = null;
            _players = null;
            _controllers = null;
            _userData = null;
            ControllerConnectedEvent = null;
            ControllerDisconnectedEvent = null;
        }

        /// <summary>Stand-in only: a pad is plugged in. Returns the new joystick.</summary>
        public static Joystick ConnectJoystick(string name)
        {
            EnsureStarted();
            Joystick joystick = new Joystick(_controllers.nextJoystickId++, name, Guid.Empty, new List<ControllerElementIdentifier>());
            _controllers.joysticks.Add(joystick);
            if (ControllerConnectedEvent != null)
                ControllerConnectedEvent(new ControllerStatusChangedEventArgs(joystick.name, joystick.id, ControllerType.Joystick));
            return joystick;
        }

        /// <summary>Stand-in only: the pad with that id is unplugged. Returns false when no such pad is connected.</summary>
        public static bool DisconnectJoystick(int joystickId)
        {
            Joystick joystick = controllers.GetJoystick(joystickId);
            if (joystick == null)
                return false;
            _controllers.joysticks.Remove(joystick);
            joystick.isConnected = false;
            foreach (Player player in _players.list)
                player.controllers.RemoveJoystick(joystick);
            if (ControllerDisconnectedEvent != null)
                ControllerDisconnectedEvent(new ControllerStatusChangedEventArgs(joystick.name, joystick.id, ControllerType.Joystick));
            return true;
        }

        static void EnsureStarted()
        {
            if (_players == null)
                Initialize(null, null);
        }

        /// <returns>-1 when no action has that name</returns>
        internal static int GetActionId(string actionName)
        {
            foreach (InputAction action in userData.actions)
                if (action.name == actionName)
                    return action.id;
            return -1;
        }

        public class PlayerHelper
        {
            internal readonly List<Player> list = new List<Player>();

            public IList<Player> Players { get { return list.AsReadOnly(); } }

            /// <returns>null when there is no player with that id</returns>
            public Player GetPlayer(int playerId)
            {
                return playerId >= 0 && playerId < list.Count ? list[playerId] : null;
            }
        }

        public class ControllerHelper
        {
            internal readonly List<Joystick> joysticks = new List<Joystick>();
            internal int nextJoystickId;

            public IList<Joystick> Joysticks { get { return joysticks.AsReadOnly(); } }

            public Joystick GetJoystick(int joystickId)
            {
                return joysticks.Find(j => j.id == joystickId);
            }

            public Controller GetController(ControllerType controllerType, int controllerId)
            {
                if (controllerType == ControllerType.Joystick)
                    return GetJoystick(controllerId);
                foreach (Player player in _players.list)
                    foreach (Controller controller in player.controllers.Controllers)
                        if (controller.type == controllerType && controller.id == controllerId)
                            return controller;
                return null;
            }

            public bool IsJoystickAssigned(Joystick joystick)
            {
                foreach (Player player in _players.list)
                    if (player.controllers.ContainsController(joystick))
                        return true;
                return false;
            }
        }
    }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public string name { get; private set; }
        public int controllerId { get; private set; }
        public ControllerType controllerType { get; private set; }

        public ControllerStatusChangedEventArgs(string name, int controllerId, ControllerType controllerType)
        {
            this.name = name;
            this.controllerId = controllerId;
            this.controllerType = controllerType;
        }
    }
}
