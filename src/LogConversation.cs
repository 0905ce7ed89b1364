/*
 * An empty MonoBehaviour marked obsolete; it holds no fields or behaviour.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;

[System.Obsolete]
public class LogConversation : MonoBehaviour
{
}
