// Stand-in for Rewired's editor data (Rewired.Data.UserData): the players, actions and default maps a Rewired.InputManager is set up with.
using System.Collections.Generic;

namespace Rewired.Data
{
    /// <summary>
    /// Filled by whoever plays the scene's part (host, tests) before the Rewired.InputManager wakes:
    /// player names (one Player each, ids in order), the actions (ids are the game's InputActionID
    /// values) and the default maps, which every player gets a copy of for each controller of the
    /// map's type (KeyboardMap: elementIdentifierId is the UnityEngine.KeyCode value).
    /// </summary>
    public class UserData
    {
        public List<string> players = new List<string> { "Player0", "Player1" };
        public List<InputAction> actions = new List<InputAction>();
        public List<ControllerMap> defaultMaps = new List<ControllerMap>();
    }
}

namespace Rewired
{
    public class InputAction
    {
        public int id;
        public string name;

        public InputAction(int id, string name) { this.id = id; this.name = name; }
    }
}
