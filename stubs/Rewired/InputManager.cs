// Stand-in for Rewired's InputManager component: when it wakes it starts ReInput from its user data; when destroyed it stops ReInput.
using UnityEngine;
using Rewired.Data;

namespace Rewired
{
    /// <summary>
    /// Set userData before the component wakes (add it to an inactive object, fill, activate), and
    /// before the game's InputManager wakes. Only the first live instance starts ReInput.
    /// </summary>
    public class InputManager : MonoBehaviour
    {
        public UserData userData = new UserData();

        void Awake()
        {
            if (ReInput.owner != null && ReInput.owner != this)
                return;
            ReInput.Initialize(userData, this);
        }

        void OnDestroy()
        {
            if (ReInput.owner == this)
                ReInput.Shutdown();
        }
    }
}
