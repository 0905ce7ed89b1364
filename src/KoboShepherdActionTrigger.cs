/*
 * Obsolete component that only stores a layer mask.
 */
using UnityEngine;

[System.Obsolete]
public class KoboShepherdActionTrigger : MonoBehaviour
{
    public LayerMask triggerLayer;
}
