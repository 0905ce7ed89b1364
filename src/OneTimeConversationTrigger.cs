/*
 * Empty MonoBehaviour with no fields or methods of its own.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class OneTimeConversationTrigger : MonoBehaviour {
}
