/*
 * In Awake, adds each database from a sibling ExtraDatabases component to DialogController.S, then
 * disables that component. It then registers conversation triggers under an anchor, falling back
 * to a child named ConversationTriggers. Focus points are registered later, in Start.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;

public class LevelDialogueManager : MonoBehaviour {
    public Transform conversationTriggerAnchor;
    public Transform focusPointAnchor;

    void Awake() {
        var extraDatabases = GetComponent<ExtraDatabases>();
        if (extraDatabases != null) {
            foreach (var db in extraDatabases.databases) {
                DialogController.S.TryAddDatabase(db);
            }
            extraDatabases.enabled = false;
        }
        if (conversationTriggerAnchor == null) conversationTriggerAnchor = transform.Find("ConversationTriggers");
        if (conversationTriggerAnchor != null) {
            DialogController.S.RegisterConversationTriggers(conversationTriggerAnchor);
        }
    }

    /// <summary>
    /// Start runs after Awake, so focus points are registered after the triggers.
    /// </summary>
    void Start() {
        if (focusPointAnchor != null) {
            DialogController.S.RegisterFocusPoints(focusPointAnchor);
        }
    }

}
