// Stand-in for Rewired's Player: action values are set from outside (stand-in-only SetButton / SetAxis) and read through Rewired's names.
//
// Stand-in-only setter, used by the host and tests:
//   player.SetButton(int actionId, bool pressed)   // the action's value becomes 1 or 0
//   player.SetAxis(int actionId, float value)      // the action's value becomes value
// Action ids are the game's InputActionID values. A change made between frames takes effect in the
// next frame run (Time.frameCount + 1): GetButtonDown / GetButtonUp report it during exactly that
// frame, GetButton / GetAxis from that frame on. Input counts as coming from the player's keyboard.
// A player that is not playing reads no input.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        class ActionValue
        {
            public float value;
            public float previous;
            public int changeFrame;
        }

        readonly Dictionary<int, ActionValue> _values = new Dictionary<int, ActionValue>();

        public int id { get; private set; }
        public string name { get; private set; }
        public bool isPlaying { get; set; }
        public ControllerHelper controllers { get; private set; }

        internal Player(int id, string name)
        {
            this.id = id;
            this.name = name;
            isPlaying = true;
            controllers = new ControllerHelper(this);
        }

        public void SetButton(int actionId, bool pressed)
        {
            SetAxis(actionId, pressed ? 1f : 0f);
        }

        public void SetAxis(int actionId, float value)
        {
            ActionValue v;
            if (!_values.TryGetValue(actionId, out v))
            {
                v = new ActionValue();
                _values.Add(actionId, v);
            }
            // A change still waiting for its frame keeps the value the last frame saw.
            if (Time.frameCount >= v.changeFrame)
                v.previous = v.value;
            v.value = value;
            v.changeFrame = Time.frameCount + 1;
            controllers.lastActive = controllers.Keyboard;
        }

        float Current(int actionId)
        {
            ActionValue v;
            if (!isPlaying || !_values.TryGetValue(actionId, out v))
                return 0f;
            return Time.frameCount >= v.changeFrame ? v.value : v.previous;
        }

        bool IsDown(ActionValue v)
        {
            return Time.frameCount == v.changeFrame && v.value > 0f && !(v.previous > 0f);
        }

        public bool GetButton(int actionId) { return Current(actionId) > 0f; }

        public bool GetButtonDown(int actionId)
        {
            ActionValue v;
            return isPlaying && _values.TryGetValue(actionId, out v) && IsDown(v);
        }

        public bool GetButtonUp(int actionId)
        {
            ActionValue v;
            return isPlaying && _values.TryGetValue(actionId, out v)
                && Time.frameCount == v.changeFrame && !(v.value > 0f) && v.previous > 0f;
        }

        public float GetAxis(int actionId) { return Current(actionId); }

        public bool GetButton(string actionName) { return GetButton(ActionId(actionName)); }
        public bool GetButtonDown(string actionName) { return GetButtonDown(ActionId(actionName)); }
        public bool GetButtonUp(string actionName) { return GetButtonUp(ActionId(actionName)); }

        public bool GetAnyButtonDown()
        {
            if (!isPlaying)
                return false;
            foreach (ActionValue v in _values.Values)
                if (IsDown(v))
                    return true;
            return false;
        }

        static int ActionId(string actionName)
        {
            int actionId = ReInput.GetActionId(actionName);
            if (actionId < 0)
                Debug.LogError("Rewired: no action named " + actionName);
            return actionId;
        }

        /// <summary>The player's controllers (its own keyboard, and any joysticks) and their maps.</summary>
        public class ControllerHelper
        {
            readonly Player _player;
            readonly List<Joystick> _joysticks = new List<Joystick>();
            readonly Keyboard _keyboard = new Keyboard();
            internal Controller lastActive;

            public MapHelper maps { get; private set; }
            public int joystickCount { get { return _joysticks.Count; } }
            /// <summary>
            /// Always true here, since each player's keyboard is never removed, whereas in Rewired
            /// hasKeyboard can be set and reads false for a player without the keyboard.
            /// </summary>
            public bool hasKeyboard { get { return _keyboard != null; } }
            public Keyboard Keyboard { get { return _keyboard; } }
            public IList<Joystick> Joysticks { get { return _joysticks.AsReadOnly(); } }

            public IEnumerable<Controller> Controllers
            {
                get
                {
                    yield return _keyboard;
                    foreach (Joystick joystick in _joysticks)
                        yield return joystick;
                }
            }

            internal ControllerHelper(Player player)
            {
                _player = player;
                maps = new MapHelper(this);
                maps.LoadDefaultMaps(_keyboard);
            }

            /// <returns>the controller the last input came from, null before any input</returns>
            public Controller GetLastActiveController() { return lastActive; }

            public bool ContainsController(Controller controller)
            {
                return controller != null && (controller == _keyboard || (controller is Joystick && _joysticks.Contains((Joystick)controller)));
            }

            public void AddController(Joystick joystick, bool removeFromOtherPlayers)
            {
                if (joystick == null || _joysticks.Contains(joystick))
                    return;
                if (removeFromOtherPlayers)
                    foreach (Player other in ReInput.players.Players)
                        if (other != _player)
                            other.controllers.RemoveJoystick(joystick);
                _joysticks.Add(joystick);
                maps.LoadDefaultMaps(joystick);
            }

            public void ClearControllersOfType(ControllerType controllerType)
            {
                if (controllerType != ControllerType.Joystick)
                    return; // the player's own keyboard stays
                foreach (Joystick joystick in _joysticks.ToArray())
                    RemoveJoystick(joystick);
            }

            internal void RemoveJoystick(Joystick joystick)
            {
                if (!_joysticks.Remove(joystick))
                    return;
                maps.list.RemoveAll(m => m.controller == joystick);
                if (lastActive == joystick)
                    lastActive = null;
            }

            /// <summary>The maps of the player's controllers.</summary>
            public class MapHelper
            {
                readonly ControllerHelper _controllers;
                internal readonly List<ControllerMap> list = new List<ControllerMap>();

                internal MapHelper(ControllerHelper controllers) { _controllers = controllers; }

                public IEnumerable<ControllerMap> GetAllMaps(ControllerType controllerType)
                {
                    return list.FindAll(m => m.controllerType == controllerType);
                }

                public IEnumerable<ControllerMap> GetAllMapsInCategory(int categoryId)
                {
                    return list.FindAll(m => m.categoryId == categoryId);
                }

                public IEnumerable<T> GetAllMapsInCategory<T>(int categoryId) where T : ControllerMap
                {
                    List<T> result = new List<T>();
                    foreach (ControllerMap m in list)
                        if (m is T && m.categoryId == categoryId)
                            result.Add((T)m);
                    return result;
                }

                public T[] GetMaps<T>(int controllerId) where T : ControllerMap
                {
                    List<T> result = new List<T>();
                    foreach (ControllerMap m in list)
                        if (m is T && m.controllerId == controllerId)
                            result.Add((T)m);
                    return result.ToArray();
                }

                /// <summary>Replaces the maps of every controller of that type the player has with copies of the defaults.</summary>
                public void LoadDefaultMaps(ControllerType controllerType)
                {
                    foreach (Controller controller in new List<Controller>(_controllers.Controllers))
                        if (controller.type == controllerType)
                            LoadDefaultMaps(controller);
                }

                internal void LoadDefaultMaps(Controller controller)
                {
                    list.RemoveAll(m => m.controller == controller);
                    foreach (ControllerMap template in ReInput.userData.defaultMaps)
                        if (template.controllerType == controller.type)
                            list.Add(template.CopyFor(controller));
                }

                public void SetAllMapsEnabled(bool state)
                {
                    foreach (ControllerMap m in list)
                        m.enabled = state;
                }

                public IEnumerable<ActionElementMap> ElementMapsWithAction(Controller controller, int actionId, bool skipDisabledMaps)
                {
                    List<ActionElementMap> result = new List<ActionElementMap>();
                    foreach (ControllerMap m in list)
                    {
                        if (m.controller != controller || (skipDisabledMaps && !m.enabled))
                            continue;
                        foreach (ActionElementMap aem in m.elementMaps)
                            if (aem.actionId == actionId)
                                result.Add(aem);
                    }
                    return result;
                }

                public ActionElementMap GetFirstElementMapWithAction(Controller controller, int actionId, bool skipDisabledMaps)
                {
                    foreach (ActionElementMap aem in ElementMapsWithAction(controller, actionId, skipDisabledMaps))
                        return aem;
                    return null;
                }

                /// <summary>
                /// Reads a map written by ControllerMap.ToXmlString and gives it to the player's controller
                /// of that type and id, replacing its map of the same category and layout.
                /// </summary>
                /// <returns>the new map's id, or -1 when the player has no such controller or the text is not a map</returns>
                public int AddMapFromXml(ControllerType controllerType, int controllerId, string xml)
                {
                    Controller controller = null;
                    foreach (Controller c in _controllers.Controllers)
                        if (c.type == controllerType && c.id == controllerId)
                            controller = c;
                    ControllerMap map = controller != null ? ControllerMap.FromXml(controllerType, xml) : null;
                    if (map == null)
                    {
                        Debug.LogError("Rewired: cannot add the " + controllerType + " map " + controllerId + " from XML");
                        return -1;
                    }
                    map.controller = controller;
                    list.RemoveAll(m => m.controller == controller && m.categoryId == map.categoryId && m.layoutId == map.layoutId);
                    list.Add(map);
                    return map.id;
                }
            }
        }
    }
}
